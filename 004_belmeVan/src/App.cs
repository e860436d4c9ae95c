using belmeVan;
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.Diagnostics.Eventing;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Threading;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Media.Animation;


namespace belmeVan {
    /// <summary>
    /// App
    /// </summary>
    public class App : System.Windows.Application, System.Windows.Markup.IComponentConnector {
        
        public const int ANYSIZE_ARRAY = 100;
        
        private const string HKEY_POWER_MANAGEMENT = "SOFTWARE\\OEM\\Power Management";
        
        private bool _contentLoaded;
        
        [DllImport("advapi32.dll", EntryPoint = "ConvertSidToStringSid", SetLastError = true)]
        private static extern bool externConvertSidToStringSid(IntPtr lpSid, ref IntPtr lpStringSid);
        
        [DllImport("advapi32.dll", EntryPoint = "GetTokenInformation", SetLastError = true)]
        private static extern bool GetTokenInformation(IntPtr TokenHandle, TOKEN_INFORMATION_CLASS TokenInformationClass, IntPtr TokenInformation, uint TokenInformationLength, out uint ReturnLength);
        
        [STAThread]
        public static void Main(string[] args) {
            App app = new App();
            app.InitializeComponent();
            Process current = Process.GetCurrentProcess();
            Process[] processes = Process.GetProcessesByName(current.ProcessName);
            if (processes.Length == 1) {
                RunWindow(ref args, ref app);
                return;
            }
            bool runNew = false;
            for (int n = 0; n < processes.Length; n++) {
                if (processes[n].Id != current.Id) {
                    if (processes[n].SessionId == current.SessionId) {
                        Win32Methods.ShowWindowAsync(processes[n].MainWindowHandle, 1);
                        Win32Methods.SetForegroundWindow(processes[n].MainWindowHandle);
                        Win32Methods.SetActiveWindow(processes[n].MainWindowHandle);
                        runNew = false;
                        break;
                    }
                    runNew = true;
                }
            }
            if (runNew) {
                RunWindow(ref args, ref app);
            }
        }
        
        private static void RunWindow(ref string[] args, ref App app) {
            PlatformType platform = PlatformType.Notebook;
            string manufacturer = "Alririo";
            string productName = "Alririo ePower Management ";
            RegistryKey key = Registry.LocalMachine.OpenSubKey(HKEY_POWER_MANAGEMENT, false);
            if (key != null) {
                try {
                    platform = Convert.ToInt32(key.GetValue("PMPlatform")) == 0 ? PlatformType.Notebook : PlatformType.Desktop;
                } catch {
                }
                try {
                    manufacturer = key.GetValue("Manufacturer_Name").ToString();
                } catch {
                }
                try {
                    productName = key.GetValue("Product_Name").ToString() + " ";
                } catch {
                }
                key.Close();
            }
            ResourceDictionary language = Application.Current.Resources.MergedDictionaries[0];
            try {
                language = Application.LoadComponent(new Uri("/belmeVan.MUI;component/" + CultureInfo.CurrentUICulture.Parent.Name + ".xaml", UriKind.Relative)) as ResourceDictionary;
            } catch {
            }
            if (language != null) {
                if (Application.Current.Resources.MergedDictionaries.Count > 0) {
                    Application.Current.Resources.MergedDictionaries.Clear();
                }
                Application.Current.Resources.MergedDictionaries.Add(language);
            }
            if (args.Length > 0 || IsGuest() || IsDomainGuest) {
                app.Run(new ePowerMessageBox(language["MUI_Guest_Msg"].ToString().Replace("%ProductName%", productName), productName, BUTTON_EPOWER.OK, manufacturer, BUTTON_STATE.EXCLAMATION));
                return;
            }
            if (Process.GetProcessesByName("ePowerSvc").Length == 0) {
                EventProvider provider = new EventProvider(new Guid("7aa8e6f6-9325-44fc-8cd2-ac020320e074"));
                if (provider.IsEnabled()) {
                    EventDescriptor descriptor = new EventDescriptor(1214, 1, 16, 2, 2, 3, long.MinValue);
                    provider.WriteEvent(ref descriptor, new object[] { 0 });
                    Thread.Sleep(500);
                    app.Run(new MainWindow(platform, manufacturer, productName));
                } else {
                    app.Run(new ePowerMessageBox(language["MUI_ePowerSvc_Msg"].ToString(), productName, BUTTON_EPOWER.OK, manufacturer, BUTTON_STATE.EXCLAMATION));
                }
                provider.Close();
                return;
            }
            app.Run(new MainWindow(platform, manufacturer, productName));
        }
        
        protected override void OnStartup(StartupEventArgs e) {
            base.OnStartup(e);
        }
        
        public static bool IsDomainGuest {
            get {
                AppDomain.CurrentDomain.SetPrincipalPolicy(PrincipalPolicy.WindowsPrincipal);
                using (WindowsIdentity identity = WindowsIdentity.GetCurrent()) {
                    uint length = 0u;
                    bool succeeded = GetTokenInformation(identity.Token, TOKEN_INFORMATION_CLASS.TokenGroups, IntPtr.Zero, length, out length);
                    IntPtr buffer = Marshal.AllocHGlobal((int)length);
                    succeeded = GetTokenInformation(identity.Token, TOKEN_INFORMATION_CLASS.TokenGroups, buffer, length, out length);
                    if (succeeded) {
                        uint groupCount = (uint)Marshal.ReadInt32(buffer);
                        IntPtr groupPtr = new IntPtr(buffer.ToInt64() + Marshal.OffsetOf(typeof(TOKEN_GROUPS), "Groups").ToInt64());
                        for (uint n = 0u; n < groupCount; n++) {
                            SID_AND_ATTRIBUTES group = (SID_AND_ATTRIBUTES)Marshal.PtrToStructure(groupPtr, typeof(SID_AND_ATTRIBUTES));
                            string sid = ConvertSidToStringSid(ref group.Sid);
                            if (sid.EndsWith("-514") && sid.StartsWith("S-1-5-21")) {
                                Marshal.FreeHGlobal(buffer);
                                return true;
                            }
                            groupPtr = new IntPtr(groupPtr.ToInt64() + Marshal.SizeOf(typeof(SID_AND_ATTRIBUTES)));
                        }
                    }
                    Marshal.FreeHGlobal(buffer);
                }
                return false;
            }
        }
        
        private static string ConvertSidToStringSid(ref IntPtr Sid) {
            string result = "";
            IntPtr stringSid = IntPtr.Zero;
            bool succeeded = externConvertSidToStringSid(Sid, ref stringSid);
            if (succeeded) {
                result = Marshal.PtrToStringAnsi(stringSid);
            }
            Marshal.FreeHGlobal(stringSid);
            return result;
        }
        
        public static bool IsGuest() {
            using (WindowsIdentity identity = WindowsIdentity.GetCurrent()) {
                WindowsPrincipal principal = new WindowsPrincipal(identity);
                if (principal.IsInRole(WindowsBuiltInRole.Guest)) {
                    return true;
                }
            }
            return false;
        }
        
        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/belmeVan;component/app.xaml", System.UriKind.Relative);
            
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            this._contentLoaded = true;
        }
        
        public struct SID_AND_ATTRIBUTES {
            public IntPtr Sid;
            public int Attributes;
        }
        
        public struct TOKEN_GROUPS {
            [MarshalAs(UnmanagedType.U4)]
            public uint GroupCount;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = ANYSIZE_ARRAY)]
            public SID_AND_ATTRIBUTES[] Groups;
        }
        
        private enum TOKEN_INFORMATION_CLASS : int {
            TokenUser = 1,
            TokenGroups = 2,
            TokenPrivileges = 3,
            TokenOwner = 4,
            TokenPrimaryGroup = 5,
            TokenDefaultDacl = 6,
            TokenSource = 7,
            TokenType = 8,
            TokenImpersonationLevel = 9,
            TokenStatistics = 10,
            TokenRestrictedSids = 11,
            TokenSessionId = 12,
            TokenGroupsAndPrivileges = 13,
            TokenSessionReference = 14,
            TokenSandBoxInert = 15,
            TokenAuditPolicy = 16,
            TokenOrigin = 17,
        }
    }
}
