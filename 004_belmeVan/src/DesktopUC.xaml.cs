/*
 * Builds the power-settings panel and keeps it in step with the Windows power schemes and a
 * separate tray process. The constructor reads a registry flag, picks DPI- and brand-specific
 * styles and images, and fills the dim-monitor list. It then reads the power-saver scheme's AC
 * display-off timeout and finds or launches the tray window. Last, it mirrors the active scheme in
 * the radio buttons. Radio clicks and Restore default post numbered window messages to the tray
 * window held in PowerMgrTray_HWND, while a user pick in the combo box writes the timeout straight
 * into the power-saver scheme.
 */
using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Diagnostics;
using Microsoft.Win32;
using System.Threading;

namespace belmeVan
{
    public partial class DesktopUC : UserControl
    {
        /// <summary>
        /// One combo-box entry: Text is the localized label and Value the display-off timeout in
        /// seconds, the unit that is read from and written to the power scheme.
        /// </summary>
        public class ComboBoxItems
        {
            public String Text { get; set; }
            public Int32 Value { get; set; }

            public ComboBoxItems()
            { }
        }

        /// <summary>
        /// Registry path under HKEY_LOCAL_MACHINE that the constructor opens read-only, once, to
        /// set TurboEnable.
        /// </summary>
        private const String HKEY_POWER_MANAGEMENT = @"SOFTWARE\OEM\Power Management";
        /// <summary>
        /// Handle passed in by the host; its integer value is sent to the tray window, and it is
        /// the target of the messages the constructor posts to itself.
        /// </summary>
        private IntPtr m_handle;
        /// <summary>
        /// Zero means no tray window was found; ApplyPowerPlan and the radio handlers post nothing
        /// while it is zero.
        /// </summary>
        public Int32 PowerMgrTray_HWND { get; set; }
        private Log log;
        private String brandName;
        private String productName;
        /// <summary>
        /// True when the registry value TurboEnable is nonzero; decides whether Restore default
        /// selects maximum performance or power saver.
        /// </summary>
        private Boolean TurboEnable;

        /// <summary>
        /// Backing list of the combo box; RefreshComboBox can insert extra entries, so it may grow
        /// beyond the sixteen built in the constructor.
        /// </summary>
        private ArrayList DIM_MONITOR_LIST;
        /// <summary>
        /// These field initializers run before the constructor body, so the localized unit strings
        /// must already be in the application resources; FindResource throws when a key is missing.
        /// </summary>
        private String s_minute = Application.Current.FindResource("MUI_Minute").ToString();
        private String s_minutes = Application.Current.FindResource("MUI_Minutes").ToString();
        private String s_hour = Application.Current.FindResource("MUI_Hour").ToString();
        private String s_hours = Application.Current.FindResource("MUI_Hours").ToString();
        private String s_never = Application.Current.FindResource("MUI_Never").ToString();

        /// <summary>
        /// Last message box shown, kept so that CloseProcess can close it if it is still open.
        /// </summary>
        private ePowerMessageBox message;
        /// <summary>
        /// Set only when the drop-down opens, so that SelectionChanged writes the power setting for
        /// user picks and not for selections made in code by RefreshComboBox, which clears it.
        /// </summary>
        private Boolean IsDropComboBox;
        /// <summary>
        /// InitializeComponent must run before any named element is touched. The tray lookup runs
        /// last so that ApplyPowerPlan finds the combo list already filled.
        /// </summary>
        public DesktopUC(IntPtr handle, Log log, String brandName, String productName)
        {
            m_handle = handle;
            this.log = log;
            this.brandName = brandName;
            this.productName = productName;
            this.PowerMgrTray_HWND = 0;
            this.TurboEnable = false;

            String style_path = "/Notebook";

            InitializeComponent();

            #region Check Turbo Feature
            RegistryKey KEY_POWER_MANAGEMENT = Registry.LocalMachine.OpenSubKey(HKEY_POWER_MANAGEMENT, false);
            if (KEY_POWER_MANAGEMENT != null)
            {
                try
                {
                    // Convert.ToInt32 returns 0 for a missing (null) value, giving false; a value
                    // that cannot be converted throws, is swallowed and also leaves false.
                    TurboEnable = (Convert.ToInt32(KEY_POWER_MANAGEMENT.GetValue("TurboEnable")) == 0) ? false : true;
                }
                catch{}
                KEY_POWER_MANAGEMENT.Close();
            }
            #endregion

            #region Change DPI
            String DPIDir = "";
            // The DPI picks the asset folder suffix: below 120 none, 120 to 143 "_120", 144 to 191
            // "_144", 192 and up "_192". For example, 168 falls in the "_144" bucket, which also
            // gets its own layout tweaks.
            double currentDPI = Win32Methods.GetDpiX;
            if (currentDPI >= 120d && currentDPI < 144d)
            {
                DPIDir = "_120";
                this.infobox_Down_Height.Height = new GridLength(5.6);
                restoreDefault.Margin = new Thickness(1, 0, 1, 0);
            }
            else if (currentDPI >= 144d && currentDPI < 192d)
            {
                DPIDir = "_144";
                this.infobox_Down_Height.Height = new GridLength(6.0);
                restoreDefault.Height = 23.34;
            }
            else if (currentDPI >= 192d)
            {
                DPIDir = "_192";
            }

            #region Loca DPI Style
            ResourceDictionary resourceDPI = null;
            try
            {
                // If loading throws, resourceDPI stays null unless a brand theme below loads.
                resourceDPI = Application.LoadComponent(new Uri("/belmeVan;component/Styles" + DPIDir + "/AlririoStyles.xaml",
                    UriKind.Relative)) as ResourceDictionary;
            }
            catch (Exception) { }
            #endregion

            // At base DPI with the alririo brand, this code sets no image sources.
            if (!(currentDPI < 120d && brandName.ToLower() == "alririo"))
            {
                image_infobox_title.Source = new BitmapImage(new Uri("/belmeVan;component/Images" + DPIDir + "/Desktop/infobox/powersacer_window_title_bar.png", UriKind.Relative));
                image_infobox_mid.Source = new BitmapImage(new Uri("/belmeVan;component/Images" + DPIDir + "/Desktop/infobox/powersacer_window_bg_mid.png", UriKind.Relative));
                image_infobox_down.Source = new BitmapImage(new Uri("/belmeVan;component/Images" + DPIDir + "/Desktop/infobox/powersacer_window_bg_end.png", UriKind.Relative));

                image_Performance.Source = new BitmapImage(new Uri("/belmeVan;component/Images" + DPIDir + "/Desktop/Performance.png", UriKind.Relative));
                image_PowerSaver.Source = new BitmapImage(new Uri("/belmeVan;component/Images" + DPIDir + "/Desktop/Power%20on%20Demand.png", UriKind.Relative));

                image_Logo.Source = new BitmapImage(new Uri("/belmeVan;component/Images" + DPIDir + "/logo.png", UriKind.Relative));
            }

            // The brand is compared case-insensitively through ToLower. Two brand names get their
            // own logo, logo size and theme dictionary; if a theme load throws, the dictionary
            // loaded above is kept.
            if (brandName.ToLower() == "calmelix bell")
            {
                style_path = "/Founder_CalmelixBell";
                //Change Logo
                image_Logo.Source = new BitmapImage(new Uri("/belmeVan;component/Images" + DPIDir + style_path + "/PB_logo.png", UriKind.Relative));
                image_Logo.Height = 23;
                image_Logo.Width = 144;

                //change theme
                try
                {
                    resourceDPI = Application.LoadComponent(new Uri("/belmeVan;component/Styles" + DPIDir + "/RedStyles.xaml",
                        UriKind.Relative)) as ResourceDictionary;
                }
                catch (Exception) { }
            }
            else if (brandName.ToLower() == "gateway")
            {
                style_path = "/Gateway_pelraVo";
                //Change Logo
                image_Logo.Source = new BitmapImage(new Uri("/belmeVan;component/Images" + DPIDir + style_path + "/G_logo.png", UriKind.Relative));
                image_Logo.Height = 23;
                image_Logo.Width = 126;

                //change theme
                try
                {
                    resourceDPI = Application.LoadComponent(new Uri("/belmeVan;component/Styles" + DPIDir + "/BlueStyles.xaml",
                        UriKind.Relative)) as ResourceDictionary;
                }
                catch (Exception) { }
            }
            //Change Theme Dynamically
            this.Resources.MergedDictionaries[0] = resourceDPI;

            // DPIs other than the four exact values the asset sets are drawn for, such as 110 or
            // 168, get high-quality bitmap scaling for the stretched images.
            if (currentDPI != 96d && currentDPI != 120d && currentDPI != 144d && currentDPI != 192d)
            {
                RenderOptions.SetBitmapScalingMode(this, BitmapScalingMode.HighQuality);
            }
            #endregion

            #region Set LanguageText

            //Start to Initilize ComboBox
            DIM_MONITOR_LIST = new ArrayList();
            // Entries stay in ascending order of seconds, with Never (0) last. RefreshComboBox
            // depends on this order to insert an unlisted value in the right place.
            DIM_MONITOR_LIST.Add(new ComboBoxItems() { Text = ("1 " + s_minute), Value = 60 });
            DIM_MONITOR_LIST.Add(new ComboBoxItems() { Text = ("2 " + s_minutes), Value = 120 });
            DIM_MONITOR_LIST.Add(new ComboBoxItems() { Text = ("3 " + s_minutes), Value = 180 });
            DIM_MONITOR_LIST.Add(new ComboBoxItems() { Text = ("5 " + s_minutes), Value = 300 });
            DIM_MONITOR_LIST.Add(new ComboBoxItems() { Text = ("10 " + s_minutes), Value = 600 });
            DIM_MONITOR_LIST.Add(new ComboBoxItems() { Text = ("15 " + s_minutes), Value = 900 });
            DIM_MONITOR_LIST.Add(new ComboBoxItems() { Text = ("20 " + s_minutes), Value = 1200 });
            DIM_MONITOR_LIST.Add(new ComboBoxItems() { Text = ("25 " + s_minutes), Value = 1500 });
            DIM_MONITOR_LIST.Add(new ComboBoxItems() { Text = ("30 " + s_minutes), Value = 1800 });
            DIM_MONITOR_LIST.Add(new ComboBoxItems() { Text = ("45 " + s_minutes), Value = 2700 });
            DIM_MONITOR_LIST.Add(new ComboBoxItems() { Text = ("1 " + s_hour), Value = 3600 });
            DIM_MONITOR_LIST.Add(new ComboBoxItems() { Text = ("2 " + s_hours), Value = 7200 });
            DIM_MONITOR_LIST.Add(new ComboBoxItems() { Text = ("3 " + s_hours), Value = 10800 });
            DIM_MONITOR_LIST.Add(new ComboBoxItems() { Text = ("4 " + s_hours), Value = 14400 });
            DIM_MONITOR_LIST.Add(new ComboBoxItems() { Text = ("5 " + s_hours), Value = 18000 });
            DIM_MONITOR_LIST.Add(new ComboBoxItems() { Text = s_never, Value = 0 });


            comboBoxDimMonitor.ItemsSource = DIM_MONITOR_LIST;

            //RefreshAllLanguageText
            this.text_Introduction.Text = Application.Current.FindResource("MUI_Introduction_Text").ToString().Replace("%ProductName%",productName);
            #endregion

            #region UpdateDimValue
            UInt32 dwValue = 0;
            //get dim monitor value
            Win32Methods.PowerReadACValueIndex(IntPtr.Zero, ref Win32Methods.GUID_POWER_SAVER, ref Win32Methods.GUID_VIDEO_SUBGROUP, ref Win32Methods.GUID_VIDEO_POWERDOWN_TIMEOUT, ref dwValue);
            // The value is in seconds; because IsDropComboBox is still false here, selecting it in
            // the combo box writes nothing back.
            RefreshComboBox((Int32)dwValue);
            #endregion

            #region SyncUpdatePowerMgrTray_HWND
            // With a tray window, the radios mirror the active scheme. For the two known schemes,
            // message 2049 with wParam 5 and lParam 1 or 2 is posted to this control's own handle;
            // any other scheme clears both radios.
            if (PowerMgr_InitCommunication())
            {
                //get current power scheme
                if (GetActiveSchemeGuid() == Win32Methods.GUID_MAXIMUM_PERFORMANCE)
                {
                    ApplyPowerPlan(Win32Methods.GUID_MAXIMUM_PERFORMANCE);
                    Win32Methods.PostMessage(m_handle.ToInt32(), 2049, 5, 1);
                }
                else if (GetActiveSchemeGuid() == Win32Methods.GUID_POWER_SAVER)
                {
                    ApplyPowerPlan(Win32Methods.GUID_POWER_SAVER);
                    Win32Methods.PostMessage(m_handle.ToInt32(), 2049, 5, 2);
                }
                else
                    ApplyPowerPlan(new Guid());
            }
            else
            {
                // Without a tray window, the radios, the combo box and Restore default are all
                // disabled, so none of their handlers can be triggered by the user.
                radioMaximumPerformance.IsEnabled = false;
                radioPowerSaver.IsEnabled = false;
                comboBoxDimMonitor.IsEnabled = false;
                this.restoreDefault.IsEnabled = false;
            }
            #endregion
        }

        /// <summary>
        /// Selects the entry whose Value equals value. If none matches, a new entry is inserted
        /// before the first larger Value, labelled in whole minutes below 3600 seconds and in whole
        /// hours otherwise, both with the plural unit. For example, 240 goes before 300 as "4
        /// minutes", and 5400 goes before 7200 as "1 hours" because of integer division.
        /// </summary>
        private void RefreshComboBox(Int32 value)
        {
            // Cleared first so that the selection changes made below are not taken as user picks.
            IsDropComboBox = false;
            this.comboBoxDimMonitor.SelectedValue = value;
            if (comboBoxDimMonitor.SelectedIndex == -1)//can't find it, insert it
            {
                for (Int32 i = 0; i < DIM_MONITOR_LIST.Count; i++)
                {
                    // Never (0) is last and is never larger, so a value above 18000 finds no
                    // place, is not inserted and leaves the combo box with no selection.
                    if (value < (DIM_MONITOR_LIST[i] as ComboBoxItems).Value)//smallest value
                    {
                        if (value < 3600)//less than 1 hour, (minute)
                        {
                            DIM_MONITOR_LIST.Insert(i, new ComboBoxItems() { Text = ((value / 60).ToString() + " " + s_minutes), Value = value });
                            break;
                        }
                        else//more than 1 hour (hour)
                        {
                            DIM_MONITOR_LIST.Insert(i, new ComboBoxItems() { Text = ((value / 3600).ToString() + " " + s_hours), Value = value });
                            break;
                        }
                    }
                }
                // ArrayList raises no change notifications, so the source is reassigned and the
                // view refreshed before the new entry is selected.
                comboBoxDimMonitor.ItemsSource = DIM_MONITOR_LIST;
                comboBoxDimMonitor.Items.Refresh();
                comboBoxDimMonitor.SelectedValue = value;
            }
        }

        /// <summary>
        /// Looks up the tray window by class name and, while it is missing, starts the tray
        /// executable up to 10 times with 300 ms waits, so the constructor can block for about 3
        /// seconds. A failed start ends the retries. On success it posts message 1792 with wParam 1
        /// and this control's handle as lParam, then returns true; any exception returns false.
        /// </summary>
        private Boolean PowerMgr_InitCommunication()
        {
            try
            {
                //scan the effective window
                this.PowerMgrTray_HWND = Win32Methods.FindWindow("ePower_DMC", null);
                for (Int32 RetryCount = 0; PowerMgrTray_HWND == 0 && RetryCount < 10; RetryCount++)
                {
                    Process process = new Process();
                    process.StartInfo.FileName = "ePowerTray.exe";
                    try
                    {
                        process.Start();
                    }
                    catch
                    {
                        break;
                    }
                    finally
                    {
                        // Dispose frees only the Process object; the started process keeps
                        // running.
                        process.Dispose();
                    }
                    Thread.Sleep(300);
                    PowerMgrTray_HWND = Win32Methods.FindWindow("ePower_DMC", null);
                }

                if (PowerMgrTray_HWND == 0)
                    return false;

                Win32Methods.PostMessage(PowerMgrTray_HWND, 1792, 1, m_handle.ToInt32());

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Public write-only hook taking a timeout in seconds. It is shown only while power saver
        /// is selected, and RefreshComboBox keeps it from being written back to the scheme.
        /// </summary>
        public Int32 VideoTimeout
        {
            set
            {
                if (radioPowerSaver.IsChecked.Value)
                {
                    this.RefreshComboBox(value);
                }
            }
        }

        private Guid GetActiveSchemeGuid()
        {
            Guid activeschemeguid = new Guid();
            Win32Methods.PowerGetActiveScheme(IntPtr.Zero, ref activeschemeguid);
            return activeschemeguid;
        }

        /// <summary>
        /// Updates only the controls, never the power scheme, and does nothing while no tray window
        /// is known. Maximum performance checks its radio and locks the combo box. Power saver
        /// checks its radio, unlocks the combo box and reloads the timeout. Any other GUID clears
        /// both radios.
        /// </summary>
        public void ApplyPowerPlan(Guid POWERPLAN)
        {
            if (PowerMgrTray_HWND == 0)
                return;

            if (POWERPLAN == Win32Methods.GUID_MAXIMUM_PERFORMANCE)
            {
                radioMaximumPerformance.IsChecked = true;
                comboBoxDimMonitor.IsEnabled = false;           
            }
            else if (POWERPLAN == Win32Methods.GUID_POWER_SAVER)
            {
                radioPowerSaver.IsChecked = true;
                comboBoxDimMonitor.IsEnabled = true;
                //refresh power value
                UInt32 dwValue = 0;
                //get dim monitor value
                Win32Methods.PowerReadACValueIndex(IntPtr.Zero, ref Win32Methods.GUID_POWER_SAVER, ref Win32Methods.GUID_VIDEO_SUBGROUP, ref Win32Methods.GUID_VIDEO_POWERDOWN_TIMEOUT, ref dwValue);
                RefreshComboBox((Int32)dwValue);
            }
            else
            {
                radioPowerSaver.IsChecked = false;
                radioMaximumPerformance.IsChecked = false;
                comboBoxDimMonitor.IsEnabled = false;
            }
        }

        /// <summary>
        /// Posts message 1799 to the tray twice, with wParam 1 and then 2. It then selects the
        /// default plan by TurboEnable, shows 10 minutes and ends with a modal notice.
        /// </summary>
        private void restoreDefault_Click(object sender, RoutedEventArgs e)
        {
            //restore auto-detech and screen timeout
            Win32Methods.PostMessage(PowerMgrTray_HWND, 1799, 1, 0);
            Win32Methods.PostMessage(PowerMgrTray_HWND, 1799, 2, 0);
            
            if (TurboEnable)
            {
                this.radioMaximumPerformance.IsChecked = true;
                // Setting IsChecked in code does not raise Click, so the handler is called
                // directly; it posts to the tray only if that scheme is not already active.
                radioMaximumPerformance_Click(radioMaximumPerformance, null);
            }
            else
            {
                this.radioPowerSaver.IsChecked = true;
                radioPowerSaver_Click(radioPowerSaver, null);
            }
            // Only the display changes here: RefreshComboBox clears IsDropComboBox, so the
            // selection handler writes nothing.
            RefreshComboBox(600);

            // ShowDialog blocks until the box closes; the box is stored in message so that
            // CloseProcess can close it.
            message = new ePowerMessageBox(Application.Current.FindResource("MUI_Restored_Msg").ToString(),
                productName, BUTTON_EPOWER.OK, this.brandName, BUTTON_STATE.INFO);
            message.ShowDialog();
        }

        private void comboBoxDimMonitor_DropDownOpened(object sender, EventArgs e)
        {
            IsDropComboBox = true;
        }

        /// <summary>
        /// Acts once per opened drop-down: a user pick writes the chosen seconds as the power-saver
        /// scheme's AC display-off timeout and then re-activates that scheme. The flag is cleared
        /// even when nothing is selected, and write failures are swallowed.
        /// </summary>
        private void comboBoxDimMonitor_SelectionChanged(object sender, SelectionChangedEventArgs e)
        { 
            if (IsDropComboBox)
            {
                if (comboBoxDimMonitor.SelectedIndex != -1)
                {
                    try
                    {
                        UInt32 value = Convert.ToUInt32(comboBoxDimMonitor.SelectedValue);
                        //Update Power Scheme
                        Win32Methods.PowerWriteACValueIndex(IntPtr.Zero, ref Win32Methods.GUID_POWER_SAVER, ref Win32Methods.GUID_VIDEO_SUBGROUP, ref Win32Methods.GUID_VIDEO_POWERDOWN_TIMEOUT, value);
                        // Setting the scheme active again makes the written value take effect; it
                        // also switches to power saver if another scheme was active.
                        Win32Methods.PowerSetActiveScheme(IntPtr.Zero, ref Win32Methods.GUID_POWER_SAVER);
                    }
                    catch
                    { }
                }
                IsDropComboBox = false;
            }
        }
        /// <summary>
        /// Acts only when the radio is checked and that scheme is not already active: it locks the
        /// combo box and posts message 2048 with wParam 3 and lParam 1 to the tray. The scheme
        /// itself is not changed here.
        /// </summary>
        private void radioMaximumPerformance_Click(object sender, RoutedEventArgs e)
        {
            if ((bool)radioMaximumPerformance.IsChecked && GetActiveSchemeGuid() != Win32Methods.GUID_MAXIMUM_PERFORMANCE)
            {
                comboBoxDimMonitor.IsEnabled = false;
                if (this.PowerMgrTray_HWND != 0)
                    Win32Methods.PostMessage(PowerMgrTray_HWND, 2048, 3, 1);
            }
        }

        /// <summary>
        /// Follows the same pattern for power saver with lParam 2, but first reloads and shows the
        /// saved timeout and unlocks the combo box.
        /// </summary>
        private void radioPowerSaver_Click(object sender, RoutedEventArgs e)
        {
            if ((bool)radioPowerSaver.IsChecked && GetActiveSchemeGuid() != Win32Methods.GUID_POWER_SAVER)
            {
                UInt32 dwValue = 0;
                //get dim monitor value
                Win32Methods.PowerReadACValueIndex(IntPtr.Zero, ref Win32Methods.GUID_POWER_SAVER, ref Win32Methods.GUID_VIDEO_SUBGROUP, ref Win32Methods.GUID_VIDEO_POWERDOWN_TIMEOUT, ref dwValue);
                RefreshComboBox((Int32)dwValue);
                comboBoxDimMonitor.IsEnabled = true;
                if (this.PowerMgrTray_HWND != 0)
                    Win32Methods.PostMessage(PowerMgrTray_HWND, 2048, 3, 2);
            }
        }

        /// <summary>
        /// Closes a message box left open, and posts message 1793 with wParam 2 to the tray when
        /// one is known.
        /// </summary>
        public void CloseProcess()
        {
            if (message != null)
                message.Close();
            if (this.PowerMgrTray_HWND != 0)
                Win32Methods.PostMessage(PowerMgrTray_HWND, 1793, 2, 0);
        }
    }
}
