/*
 * Builds and runs a power-management window whose look depends on screen DPI, brand name and
 * platform type. The constructor picks style and image resources. Window_Loaded then hosts either
 * a notebook or a desktop user control and wires the matching PowerAwareWindow events. On
 * notebooks, one background worker listens on a named pipe for parser output and converts it
 * through XML2DATA, while another sends the service a start command. A DispatcherTimer refreshes
 * remaining battery time only while on battery and logged in. The file also defines DeviceInfo, a
 * plain data holder, and Partition, which pulls three quoted attributes out of a text line.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Threading;
using System.Reflection;
using System.Globalization;

namespace belmeVan
{
    public partial class MainWindow : PowerAwareWindow
    {
        #region Fields
        /// <summary>
        /// Decides which user control is built in Window_Loaded and which one is asked to close its
        /// process when the window closes.
        /// </summary>
        private PlatformType platformType;
        private string brandName;
        /// <summary>
        /// Used as the window title, the title label text and, trimmed, the caption searched for
        /// when bringing an open help window forward.
        /// </summary>
        private string productName;
        
        // Registry
        private const string HKEY_POWER_MANAGEMENT = @"SOFTWARE\OEM\Power Management";
        // Named Pipe
        private const string NAMEDPIPE_SERVICE_COMMAND = "ePowerSvcCommand";
        /// <summary>
        /// This window is the server on this pipe and only reads from it, while commands go out as
        /// a client on NAMEDPIPE_SERVICE_COMMAND.
        /// </summary>
        private const string NAMEDPIPE_PARSER_DATA = "belmeVanParserData";
        // Timer
        private const int time = 60;

        // Log
        private Log log;
        /// <summary>
        /// Created only by InitializeNotebook, so it stays null on desktops, where no handler that
        /// uses it is registered.
        /// </summary>
        private NotebookUC notebookUC;
        /// <summary>
        /// bkg_Powercfg only sends the start command, and bkg_XML2Data receives and converts the
        /// result that comes back over the data pipe.
        /// </summary>
        private BackgroundWorker bkg_Powercfg;
        private BackgroundWorker bkg_XML2Data;
        private XML2DATA xml2Data;
        private DispatcherTimer _timer;
        /// <summary>
        /// Cached AC state, read once in InitializeNotebook and then updated by
        /// Win_RunningOnBatteryChanged; the tick handler and Win_Logged branch on it.
        /// </summary>
        private System.Windows.Forms.PowerLineStatus pLineStatus;
        /// <summary>
        /// Starts true so the timer may run before the first session-change event arrives;
        /// Win_Logged overwrites it.
        /// </summary>
        private bool isLogged = true;
        /// <summary>
        /// Filled from progress reports while conversion runs and moved into notebookUC only when
        /// the worker completes.
        /// </summary>
        private List<ListViewItems> listViewItemsArray = new List<ListViewItems>();
        private DesktopUC desktopUC;
        /// <summary>
        /// Kept so a second Help click can switch to the running viewer instead of starting another
        /// one.
        /// </summary>
        private Process pHelpProcess;
        #endregion Fields

        #region Constructor

        /// <summary>
        /// Logging is on only when the current user's registry key under HKEY_POWER_MANAGEMENT\Log
        /// holds a value named after this assembly equal to 1; otherwise log stays null. The file
        /// goes to %PROGRAMDATA%\OEM\Power Management\Log\&lt;user&gt;_&lt;assembly&gt;.log.
        /// </summary>
        public MainWindow(PlatformType platformType, string brandName, string productName)
        {
            // Write debug message to log
            string assembly = Assembly.GetExecutingAssembly().FullName.Split(',')[0];
            string fileName = Environment.GetEnvironmentVariable("PROGRAMDATA") + @"\" + "OEM" + @"\" + "Power Management" + @"\" + "Log" + @"\" + Environment.UserName + "_" + assembly + ".log";
            RegistryKey rKey = Registry.CurrentUser.OpenSubKey(HKEY_POWER_MANAGEMENT + @"\Log", false);
            
            if (rKey != null)
            {
                // Convert.ToInt32 turns a missing (null) value into 0, so an absent value leaves
                // logging off.
                if(Convert.ToInt32(rKey.GetValue(assembly)) == 1)
                {
                    log = new Log(fileName, assembly);
                }
                rKey.Close();
            }

            this.platformType = platformType;
            this.brandName = brandName;
            this.productName = productName;
            
            // Must run before lable_Title, ePowerIcon and grid_Main are touched below, because
            // those elements are created here.
            InitializeComponent();
            
            // Refresh the Resource from the user setting
            string resolution = "";
            // DPI is bucketed into a folder suffix: below 120 uses the unsuffixed folders, 120–143
            // uses "_120", 144–191 uses "_144" and 192 or more uses "_192". For example, 168 DPI
            // loads from "Styles_144" and "Images_144".
            double dpiX = Win32Methods.GetDpiX;
            
            if (dpiX >= 120 && dpiX < 144)
            {
                resolution = "_120";
            }
            else if (dpiX >= 144 && dpiX < 192)
            {
                resolution = "_144";
            }
            else if (dpiX >= 192)
            {
                resolution = "_192";
            }

            ResourceDictionary resource = null;
            // The default style dictionary; if loading fails the exception is swallowed and
            // resource stays null, so no dictionary is merged later.
            try
            {
                resource = System.Windows.Application.LoadComponent(new Uri("/belmeVan;component/Styles" + resolution + "/AlririoStyles.xaml", UriKind.Relative)) as ResourceDictionary;
            }
            catch
            { }
            // logoIcon is the default title icon, and each branded branch except the last swaps it
            // for the darker logo image.
            ImageSource logo = new BitmapImage(new Uri("/belmeVan;component/Images" + resolution + "/black_icon.png", UriKind.Relative));
            ImageSource logoIcon = new BitmapImage(new Uri("/belmeVan;component/Images" + resolution + "/app_icon.png", UriKind.Relative));
            ImageBrush bd = new ImageBrush();

            Title = productName;
            lable_Title.Content = this.productName;

            // The background comes from a Notebook or Desktop image folder, and desktops also get
            // a fixed 584×495 window size.
            string platform = "/Notebook";
            string brand = "";

            if (platformType == PlatformType.Desktop)
            {
                platform = "/Desktop";
                this.Width = 584;
                this.Height = 495;
            }
            bd = new ImageBrush(new BitmapImage(new Uri("pack://application:,,,/belmeVan;component/Images" + resolution + platform + @"/bg.png", UriKind.Absolute)));

            // For notebooks the platform segment is now cleared, so branded images come straight
            // from the brand folder. Desktops keep "/Desktop", so a desktop at 120 DPI in the
            // first branch loads Images_120 + brand folder + "/Desktop/PB_bg.png".
            if (platformType == PlatformType.Notebook)
            {
                // PC
                platform = "";
            }

            // Calmelix Bell
            if (brandName.ToLower() == "calmelix bell")
            {
                // Brand names are compared in lower case, and only the first matching branch
                // applies. Two of the four branches also require a notebook, so a desktop with
                // those brands keeps the default background, icon and style.
                brand = "/Founder_CalmelixBell";
                bd = new ImageBrush(new BitmapImage(new Uri("pack://application:,,,/belmeVan;component/Images" + resolution + brand + platform + "/PB_bg.png", UriKind.Absolute)));
                // Branded variants show the darker logo and black title text.
                logoIcon = logo;
                lable_Title.Foreground = new SolidColorBrush(Colors.Black);
                
                // Set resource style
                try
                {
                    // On success this replaces the default dictionary; if loading throws, resource
                    // still holds the default dictionary loaded earlier.
                    resource = System.Windows.Application.LoadComponent(new Uri("/belmeVan;component/Styles" + resolution + "/RedStyles.xaml", UriKind.Relative)) as ResourceDictionary;
                }
                catch
                { }
            }
            // Founder
            else if (brandName.ToLower() == "founder" && platformType == PlatformType.Notebook)
            {
                brand = "/Founder_CalmelixBell";
                bd = new ImageBrush(new BitmapImage(new Uri("pack://application:,,,/belmeVan;component/Images" + resolution + brand + platform + "/F_bg.png", UriKind.Absolute)));
                logoIcon = logo;
                lable_Title.Foreground = new SolidColorBrush(Colors.Black);

                // Set resource style
                try
                {
                    resource = System.Windows.Application.LoadComponent(new Uri("/belmeVan;component/Styles" + resolution + "/RedStyles.xaml", UriKind.Relative)) as ResourceDictionary;
                }
                catch
                { }
            }
            // Gateway
            else if (brandName.ToLower() == "gateway")
            {
                brand = "/Gateway_pelraVo";
                bd = new ImageBrush(new BitmapImage(new Uri("pack://application:,,,/belmeVan;component/Images" + resolution + brand + platform + "/G_bg.png", UriKind.Absolute)));
                logoIcon = logo;
                lable_Title.Foreground = new SolidColorBrush(Colors.Black);

                // Set resource style
                try
                {
                    resource = System.Windows.Application.LoadComponent(new Uri("/belmeVan;component/Styles" + resolution + "/BlueStyles.xaml", UriKind.Relative)) as ResourceDictionary;
                }
                catch
                { }
            }
            // pelraVo
            else if (brandName.ToLower() == "pelravo" && platformType == PlatformType.Notebook)
            {
                brand = "/Gateway_pelraVo";
                // Unlike the other three branches, this one keeps the default icon and title
                // colour and changes only background and style.
                bd = new ImageBrush(new BitmapImage(new Uri("pack://application:,,,/belmeVan;component/Images" + resolution + brand + platform + "/eM_bg.png", UriKind.Absolute)));

                // Set resource style
                try
                {
                    resource = System.Windows.Application.LoadComponent(new Uri("/belmeVan;component/Styles" + resolution + "/BlueStyles.xaml", UriKind.Relative)) as ResourceDictionary;
                }
                catch
                { }
            }

            // An Alririo notebook below 120 DPI keeps the background and title icon defined in
            // XAML and styles. Every other combination gets the chosen brush and icon.
            if(!(dpiX < 120 && brandName.ToLower()=="alririo" && platformType == PlatformType.Notebook))
            {
                this.Background = bd;
                ePowerIcon.Source = logoIcon;
            }
            
            
            // Clearing removes any dictionaries merged from XAML, so only the one chosen above
            // applies, or none if resource is null.
            if (this.Resources.MergedDictionaries.Count > 0)
            {
                this.Resources.MergedDictionaries.Clear();
            }

            if (resource != null)
            {
                this.Resources.MergedDictionaries.Add(resource);
            }
            // At a DPI between buckets, such as 110 or 168, images are drawn from the next lower
            // bucket's set and scaled, so high-quality scaling is asked for there.
            if(dpiX != 96 && dpiX != 120 && dpiX != 144 && dpiX != 192)
            {
                RenderOptions.SetBitmapScalingMode(grid_Main, BitmapScalingMode.HighQuality);
            }
        }


        /// <summary>
        /// Runs from Window_Loaded, when the window already has an HWND, so the handle given to
        /// NotebookUC is non-zero. It must run before any use of _timer or the workers.
        /// </summary>
        private void InitializeNotebook()
        {
            bkg_Powercfg = new BackgroundWorker();
            bkg_XML2Data = new BackgroundWorker();
            xml2Data = new XML2DATA();

            _timer = new DispatcherTimer();
           
            // Logged is raised by PowerAwareWindow on session changes and drives starting and
            // stopping the timer.
            Logged += new RoutedEventHandler(Win_Logged);

            // Initial AC state, read once here; afterwards only Win_RunningOnBatteryChanged
            // updates it.
            pLineStatus = SystemInformation.PowerStatus.PowerLineStatus;

            // Register event handler
            RemainingBatteryChanged += new DependencyPropertyChangedEventHandler(Win_RemainingBatteryChanged);
            RunningOnBatteryChanged += new DependencyPropertyChangedEventHandler(Win_RunningOnBatteryChanged);
            bkg_Powercfg.DoWork += bkg_Powercfg_DoWork;
            bkg_XML2Data.DoWork += bkg_XML2Data_DoWork;
            bkg_XML2Data.RunWorkerCompleted += bkg_XML2Data_RunWorkerCompleted;
            bkg_XML2Data.ProgressChanged += bkg_XML2Data_ProgressChanged;
            // ProgressChanged is raised only when this is true, and ReportProgress on a worker
            // without it throws InvalidOperationException.
            bkg_XML2Data.WorkerReportsProgress = true;

            notebookUC = new NotebookUC(new WindowInteropHelper(this).Handle, log, brandName, productName);
            gridMain.Children.Add(notebookUC);
            _timer.IsEnabled = true;
            // The timer is left stopped here, and Window_Loaded, Win_Logged or
            // Win_RunningOnBatteryChanged start it.
            _timer.Stop();
            _timer.Interval = TimeSpan.FromSeconds(time);
            // Each tick does nothing while logged out. On battery it pushes BatteryLifeRemaining
            // (seconds, -1 when unknown) to the control, on AC it pushes 0, and then it resets the
            // interval to 60 seconds, replacing the zero or 50-second interval used to start the
            // timer.
            _timer.Tick += delegate(object s, EventArgs e)
            {
                if (!this.isLogged)
                    return;
                
                if (this.pLineStatus == System.Windows.Forms.PowerLineStatus.Offline)
                {
                    PowerStatus powerStatus = SystemInformation.PowerStatus;
                    notebookUC.BatteryLife = powerStatus.BatteryLifeRemaining;
                }
                // Doesn't need update
                else
                {
                    notebookUC.BatteryLife =  0;
                }
                _timer.Interval = TimeSpan.FromSeconds(time);
            };
            
            // The data-pipe listener is started here, before Window_Loaded starts bkg_Powercfg to
            // send the start command.
            bkg_XML2Data.RunWorkerAsync();
        }

        /// <summary>
        /// The desktop path wires three events and hosts DesktopUC, with no timer, pipes or
        /// workers.
        /// </summary>
        private void InitializeDesktop()
        {
            PowerPlanChanged += new DependencyPropertyChangedEventHandler(Win_PowerPlanChanged);
            ShowUI += new RoutedEventHandler(Win_ShowUI);
            VideoTimeoutChanged += new DependencyPropertyChangedEventHandler(Win_VideoTimeoutChanged);
            desktopUC = new DesktopUC(new WindowInteropHelper(this).Handle, log, brandName, productName);
            gridMain.Children.Add(desktopUC);
        }
        #endregion Constructor
        #region EventHandler
      
        /// <summary>
        /// The new state is read from the window that raised the event. On log-in while on battery
        /// the timer is restarted, and the zero interval set before Start is replaced with 50
        /// seconds before control returns to the dispatcher. On log-out the battery time is hidden
        /// and cleared and the timer stops.
        /// </summary>
        private void Win_Logged(object sender, RoutedEventArgs e)
        {
            isLogged = (e.OriginalSource as PowerAwareWindow).IsLogged;
            Log.LogWrite(log, LogType.Error, "Win_Logged", "Session change: " + isLogged.ToString());
            if (isLogged)
            {
                // if user don't remove AC power, prevent timer start
                if (this.pLineStatus == System.Windows.Forms.PowerLineStatus.Offline)
                {
                    _timer.Interval = TimeSpan.Zero;
                    _timer.Start();
                    _timer.Interval = TimeSpan.FromSeconds(50);    // because run firmware cost 10 sec
                }
            }
            else
            {
                notebookUC.BatteryLifeVisible(Visibility.Hidden);
                _timer.Stop();
                notebookUC.BatteryLife = 0;
            }   
        }

        /// <summary>
        /// Restores the window, toggles Topmost on and off to bring it in front without leaving it
        /// pinned, then activates it.
        /// </summary>
        private void Win_ShowUI(object sender, RoutedEventArgs e)
        {
            WindowState = System.Windows.WindowState.Normal;
            Topmost = true;
            Topmost = false;
            Activate();
        }

        /// <summary>
        /// Maps the two known plans to their GUIDs, and any other plan value is passed as
        /// Guid.Empty.
        /// </summary>
        private void Win_PowerPlanChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((PowerPlan)e.NewValue == PowerPlan._Maximum_Performance)
            {
                desktopUC.ApplyPowerPlan(Win32Methods.GUID_MAXIMUM_PERFORMANCE);
            }
            else if ((PowerPlan)e.NewValue == PowerPlan._Power_Saver)
            {
                desktopUC.ApplyPowerPlan(Win32Methods.GUID_POWER_SAVER);
            }
            else
            {
                desktopUC.ApplyPowerPlan(Guid.Empty);
            }
            Log.LogWrite(log, LogType.Error, "Win_PowerPlanChanged", (PowerPlan)e.NewValue + "");
        }

        /// <summary>
        /// True means the machine now runs on battery. pLineStatus is updated first because the
        /// tick handler and Win_Logged branch on it.
        /// </summary>
        private void Win_RunningOnBatteryChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            bool running = (bool)e.NewValue;

            if (running)
            {
                pLineStatus = System.Windows.Forms.PowerLineStatus.Offline;
                if (isLogged)
                {
                    _timer.Interval = TimeSpan.FromSeconds(50);    // because run firmware cost 10 sec
                    _timer.Start();
                }
            }
            else
            {
                notebookUC.BatteryLifeVisible(Visibility.Hidden);
                pLineStatus = System.Windows.Forms.PowerLineStatus.Online;
                if (isLogged)
                {
                    _timer.Stop();
                }
                notebookUC.BatteryLife = 0;
            }

            // BatteryLifePercent is a fraction from 0 to 1, so 0.57 becomes a level of 57.
            notebookUC.BatteryLevel = Convert.ToInt32(SystemInformation.PowerStatus.BatteryLifePercent * 100);
            Log.LogWrite(log, LogType.Error, "Win_RunningOnBatteryChanged", pLineStatus + "");
        }

        private void Win_RemainingBatteryChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The unboxing cast needs the new value to be a boxed int.
            notebookUC.BatteryLevel = (int)e.NewValue;
        }

        private void Win_VideoTimeoutChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            desktopUC.VideoTimeout = (int)e.NewValue;
        }

        /// <summary>
        /// For notebooks the timer and workers must exist before they are used, so
        /// InitializeNotebook comes first. On battery a zero-interval start gives an immediate
        /// first tick, whose handler then sets 60 seconds. IsLoading(true) stays until
        /// bkg_XML2Data_RunWorkerCompleted clears it.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (platformType == PlatformType.Notebook)
            {
                Log.LogWrite(log, LogType.Info, "Window_Loaded", "Platform is notbook");
                InitializeNotebook();
                if (pLineStatus == System.Windows.Forms.PowerLineStatus.Offline)
                {
                    _timer.Interval = TimeSpan.Zero;
                    _timer.Start();
                }
                else
                {
                    notebookUC.BatteryLifeVisible(Visibility.Hidden);
                }
                notebookUC.IsLoading(true);
                bkg_Powercfg.RunWorkerAsync();
            }
            else
            {
                Log.LogWrite(log, LogType.Info, "Window_Loaded", "Platform is desktop");
                InitializeDesktop();
            }
        }
        
        #endregion EventHandler
        
        #region BackgroundWorker
        
        /// <summary>
        /// Sends the parser-start command to the service as a client on the command pipe, and the
        /// parser's output comes back on NAMEDPIPE_PARSER_DATA to bkg_XML2Data.
        /// </summary>
        private void bkg_Powercfg_DoWork(object sender, DoWorkEventArgs e)
        {
            Log.LogWrite(log, LogType.Info, "bkg_Powercfg_DoWork", "Run powercfg");
            NAMEDPIPE_INFODATA commandInfo = new NAMEDPIPE_INFODATA();
            commandInfo.Command = Convert.ToInt32(SERVICECOMMAND.EPWERPARSER_START);
            ServiceNamedPipe namedPipe = new ServiceNamedPipe(NAMEDPIPE_SERVICE_COMMAND);
            namedPipe.Write(commandInfo);
        }

        /// <summary>
        /// Blocks with no timeout until a client connects, then reads byte by byte until the stream
        /// ends. The bytes are decoded as UTF-16 little-endian text and converted, and an exception
        /// here reaches the completed handler as e.Error.
        /// </summary>
        private void bkg_XML2Data_DoWork(object sender, DoWorkEventArgs e)
        {
            Log.LogWrite(log, LogType.Info, "bkg_Powercfg_DoWork", "Get analysis data");
            NamedPipeServerStream dataServerStream = new NamedPipeServerStream(NAMEDPIPE_PARSER_DATA, PipeDirection.In);
            dataServerStream.WaitForConnection();
            
            List<byte> buffer = new List<byte>();
            int temp;
            while ((temp = dataServerStream.ReadByte()) != -1)
            {
                buffer.Add(Convert.ToByte(temp));
            }
            dataServerStream.Close();

            byte[] byteData = buffer.ToArray();
            StringStruct _data = new StringStruct();
            _data.StreamData = Encoding.Unicode.GetString(byteData);
            e.Result = xml2Data.Conversion(_data, bkg_XML2Data, log);
        }
        /// <summary>
        /// Raised on the thread that started the worker, which here is the UI thread; items are
        /// only buffered and shown all at once on completion.
        /// </summary>
        private void bkg_XML2Data_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            listViewItemsArray.Add(e.UserState as ListViewItems);
        }

        /// <summary>
        /// Clears the loading state and adds every buffered item in report order, even when the
        /// conversion failed.
        /// </summary>
        private void bkg_XML2Data_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            notebookUC.IsLoading(false);
            foreach (var item in listViewItemsArray)
            {
                notebookUC.AddItem(item);
            }

            // If the conversion failed, the error is logged. If it reported no items, the "no issue"
            // view is shown instead of an empty list.
            if (e.Error != null)
            {
                Log.LogWrite(log, LogType.Error, "bkg_XML2Data_RunWorkerCompleted", e.Error.Message);
            }
            else if (notebookUC.ConsumptionListView.HasItems == false)
            {
                notebookUC.IsNoIssue(true);
            }
        }

        #endregion BackgroundWorker
        #region EventHandler

        private void btnHelp_Click(Object sender, RoutedEventArgs e)
        {
            buttonHelp_Click();
        }

        private void btnClose_Click(Object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        #endregion EventHandler

        #region Function

        /// <summary>
        /// If an earlier viewer is still running, finds its "HH Parent" window by the trimmed
        /// product name and switches to it. If it has exited, or any step throws, the reference is
        /// dropped and a new help file is opened.
        /// </summary>
        private void buttonHelp_Click()
        {
            if (pHelpProcess != null)
            {
                try
                {
                    IntPtr hwnd;

                    // Refresh discards cached process data so HasExited reflects the current
                    // state.
                    pHelpProcess.Refresh();
                    hwnd = new IntPtr(Win32Methods.FindWindow("HH Parent", productName.Trim()));

                    if (!pHelpProcess.HasExited)
                    {
                        Win32Methods.SwitchToThisWindow(hwnd, 1);
                        return;
                    }
                    else
                    {
                        pHelpProcess.Close();
                        pHelpProcess.Dispose();
                        pHelpProcess = null;
                    }

                }
                catch
                {
                    pHelpProcess = null;
                }
            }

            this.OpenHelpFile();
        }
        private void OpenHelpFile()
        {
            // Picks the help file from the UI culture's parent name, for example "de-DE" gives
            // "Help Files\de.chm", relative to the working directory. If that file is missing it
            // falls back to "en.chm", and if neither exists nothing opens.
            string fileName = string.Format("{0}{1}{2}{3}", "Help Files", @"\", CultureInfo.CurrentUICulture.Parent.Name, ".chm");
            if (!File.Exists(fileName))
            {
                fileName = string.Format("{0}{1}{2}", "Help Files", @"\", "en.chm");
            }

            if (File.Exists(fileName))
            {
                try
                {
                    // A .chm path is opened through its shell association, and Process.Start can
                    // return null when no new process is started.
                    this.pHelpProcess = System.Diagnostics.Process.Start(fileName);
                }
                catch
                {
                    if (this.pHelpProcess != null)
                    {
                        this.pHelpProcess.Close();
                        this.pHelpProcess.Dispose();
                    }
                    this.pHelpProcess = null;
                }
            }

        }
        #endregion Function

        /// <summary>
        /// Asks whichever user control was built to close its process, kills a still-running help
        /// viewer and closes the log file if logging was enabled.
        /// </summary>
        private void MainWin_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (platformType == PlatformType.Notebook)
            {
                notebookUC.CloseProcess();
            }
            else if (platformType == PlatformType.Desktop)
            {
                desktopUC.CloseProcess();
            }

            if (this.pHelpProcess != null && !this.pHelpProcess.HasExited)
            {
                this.pHelpProcess.Kill();
                this.pHelpProcess.Close();
                this.pHelpProcess = null;
            }

            if (log != null)
            {
                log.Close();
            }
        }

        /// <summary>
        /// DragMove must be called while the left mouse button is down, which holds inside this
        /// handler.
        /// </summary>
        private void bdrWindowTitle_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        /// <summary>
        /// Maximizing is undone at once, keeping the window at its normal size.
        /// </summary>
        private void MainWin_StateChanged(object sender, EventArgs e)
        {
            if (WindowState == System.Windows.WindowState.Maximized)
            {
                WindowState = System.Windows.WindowState.Normal;
            }
        }

        private void btnMinimize_Click(object sender, RoutedEventArgs e)
        {
            WindowState = System.Windows.WindowState.Minimized;
        }
    }

    /// <summary>
    /// Plain holder for one device's identifiers, its parsed partition, a handle and an Owner
    /// reference to another DeviceInfo.
    /// </summary>
    public class DeviceInfo
    {
        public string DeviceId;
        public string DeviceName;
        public string HardwareId;
        public string ClassGuid;
        public string Location;
        public Partition PartitionInfo;
        public IntPtr Handle;
        public DeviceInfo Owner;
    } //class DeviceInfo

    public class Partition
    {
        public string Information
        {
            get { return information; }
        }

        public string Disk
        {
            get { return disk; }
        }

        public string VolumeLabel
        {
            get { return volumelabel; }
        }

        /// <summary>
        /// Each property returns "" until a non-empty string is parsed.
        /// </summary>
        private string information = "", disk = "", volumelabel = "";

        /// <summary>
        /// An empty string leaves all three values "". For Partition="P1" Disk="D0"
        /// VolumeLabel="Data", information becomes P1, disk D0 and volumelabel Data.
        /// </summary>
        public Partition(string partition)
        {
            if (partition != "")
            {
                // information briefly holds the whole input, but the group value below overwrites
                // it, so a non-matching line leaves all three empty.
                information = partition;
                // The three attributes must appear in this order, values cannot contain a double
                // quote, and the greedy .* lets other text sit between them.
                Match m = Regex.Match(partition, @"Partition=""(?<information>[^""]*)"".*Disk=""(?<disk>[^""]*)"".*VolumeLabel=""(?<volumelabel>[^""]*)""");

                information = m.Groups["information"].Value;
                disk = m.Groups["disk"].Value;
                volumelabel = m.Groups["volumelabel"].Value;

            }
        }
    }
}
