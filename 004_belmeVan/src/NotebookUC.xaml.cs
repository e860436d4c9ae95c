using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace belmeVan
{
    public class NotebookUC : UserControl, IComponentConnector, IStyleConnector
    {
        private IntPtr m_handle;

        private Log log;

        private string brandName;

        private string productName;

        private ImageSource btnCloseItem_p;

        private ImageSource btnCloseItem_h;

        private ImageSource btnCloseItem_n;

        private ImageSource btnEjectItem_p;

        private ImageSource btnEjectItem_h;

        private ImageSource btnEjectItem_n;

        private ePowerMessageBox message;

        internal Label Label_BatteryLevel;

        internal Label Label_BatteryLevelValue;

        internal Label Label_BatteryLife;

        internal Label Label_BatteryLifeValue;

        internal Image image_infobox_title;

        internal Label label_infobox_title;

        internal ListView ConsumptionListView;

        internal FixedWidthColumn fixedColumn1;

        internal FixedWidthColumn fixedColumn2;

        internal FixedWidthColumn fixedColumn3;

        internal Grid lodingAnime;

        internal Loading loadingControl;

        internal TextBlock Text_Loading;

        internal Grid noIssues;

        internal TextBlock Text_NoIssues;

        internal Image image_Logo;

        internal Button button_Close;

        internal Image image_Battery;

        internal Label Lable_Source;

        internal Image image_Line;

        private bool _contentLoaded;

        private string DPIDir = "";

        public NotebookUC(IntPtr handle, Log log, string brandName, string productName)
        {
            m_handle = handle;
            this.log = log;
            this.brandName = brandName;
            this.productName = productName;
            string posDir = "/Notebook";
            InitializeComponent();
            double dpiX = Win32Methods.GetDpiX;
            if (dpiX >= 120.0 && dpiX < 144.0)
            {
                DPIDir = "_120";
                ConsumptionListView.BorderThickness = new Thickness(0.8);
            }
            else if (dpiX >= 144.0 && dpiX < 192.0)
            {
                DPIDir = "_144";
                button_Close.Height = 23.34;
                ConsumptionListView.BorderThickness = new Thickness(0.66);
            }
            else if (dpiX >= 192.0)
            {
                DPIDir = "_192";
                ConsumptionListView.BorderThickness = new Thickness(0.45);
            }
            if (!(dpiX < 120.0) || brandName.ToLower() != "alririo")
            {
                image_infobox_title.Source = new BitmapImage(new Uri("/belmeVan;component/Images" + DPIDir + "/Notebook/infobox/infobox_title.png", UriKind.Relative));
                image_Logo.Source = new BitmapImage(new Uri("/belmeVan;component/Images" + DPIDir + "/logo.png", UriKind.Relative));
            }
            ResourceDictionary resources = null;
            try
            {
                resources = (System.Windows.Application.LoadComponent(new Uri("/belmeVan;component/Styles" + DPIDir + "/AlririoStyles.xaml", UriKind.Relative)) as ResourceDictionary);
            }
            catch
            {
            }
            if (brandName.ToLower() == "calmelix bell")
            {
                posDir = "/Founder_CalmelixBell";
                image_Logo.Source = new BitmapImage(new Uri("/belmeVan;component/Images" + DPIDir + posDir + "/PB_logo.png", UriKind.Relative));
                image_Logo.Height = 23.0;
                image_Logo.Width = 144.0;
                try
                {
                    resources = (System.Windows.Application.LoadComponent(new Uri("/belmeVan;component/Styles" + DPIDir + "/RedStyles.xaml", UriKind.Relative)) as ResourceDictionary);
                }
                catch
                {
                }
            }
            else if (brandName.ToLower() == "founder")
            {
                posDir = "/Founder_CalmelixBell";
                image_Logo.Source = new BitmapImage(new Uri("/belmeVan;component/Images" + DPIDir + posDir + "/F_logo.png", UriKind.Relative));
                image_Logo.Height = 23.0;
                image_Logo.Width = 134.0;
                try
                {
                    resources = (System.Windows.Application.LoadComponent(new Uri("/belmeVan;component/Styles" + DPIDir + "/RedStyles.xaml", UriKind.Relative)) as ResourceDictionary);
                }
                catch
                {
                }
            }
            else if (brandName.ToLower() == "gateway")
            {
                posDir = "/Gateway_pelraVo";
                image_Logo.Source = new BitmapImage(new Uri("/belmeVan;component/Images" + DPIDir + posDir + "/G_logo.png", UriKind.Relative));
                image_Logo.Height = 23.0;
                image_Logo.Width = 126.0;
                try
                {
                    resources = (System.Windows.Application.LoadComponent(new Uri("/belmeVan;component/Styles" + DPIDir + "/BlueStyles.xaml", UriKind.Relative)) as ResourceDictionary);
                }
                catch
                {
                }
            }
            else if (brandName.ToLower() == "pelravo")
            {
                posDir = "/Gateway_pelraVo";
                image_Logo.Source = new BitmapImage(new Uri("/belmeVan;component/Images" + DPIDir + posDir + "/eM_logo.png", UriKind.Relative));
                image_Logo.Height = 23.0;
                image_Logo.Width = 134.0;
                try
                {
                    resources = (System.Windows.Application.LoadComponent(new Uri("/belmeVan;component/Styles" + DPIDir + "/BlueStyles.xaml", UriKind.Relative)) as ResourceDictionary);
                }
                catch
                {
                }
            }
            Resources.MergedDictionaries[0] = resources;
            if (dpiX != 96.0 && dpiX != 120.0 && dpiX != 144.0 && dpiX != 192.0)
            {
                RenderOptions.SetBitmapScalingMode(this, BitmapScalingMode.HighQuality);
            }
            btnCloseItem_p = new BitmapImage(new Uri("/belmeVan;component/Images" + DPIDir + posDir + "/btn/close03/btn_close03_p.png", UriKind.Relative));
            btnCloseItem_h = new BitmapImage(new Uri("/belmeVan;component/Images" + DPIDir + posDir + "/btn/close03/btn_close03_h.png", UriKind.Relative));
            btnCloseItem_n = new BitmapImage(new Uri("/belmeVan;component/Images" + DPIDir + posDir + "/btn/close03/btn_close03_n.png", UriKind.Relative));
            btnEjectItem_p = new BitmapImage(new Uri("/belmeVan;component/Images" + DPIDir + posDir + "/btn/Eject/btn_eject01_p.png", UriKind.Relative));
            btnEjectItem_h = new BitmapImage(new Uri("/belmeVan;component/Images" + DPIDir + posDir + "/btn/Eject/btn_eject01_h.png", UriKind.Relative));
            btnEjectItem_n = new BitmapImage(new Uri("/belmeVan;component/Images" + DPIDir + posDir + "/btn/Eject/btn_eject01_n.png", UriKind.Relative));
            int trayWindow = Win32Methods.FindWindow("ePower_DMC", null);
            if (trayWindow != 0)
            {
                Win32Methods.PostMessage(trayWindow, 1792, 1, m_handle.ToInt32());
            }
            BatteryLife = 0;
            noIssues.Visibility = Visibility.Hidden;
            noIssues.IsEnabled = false;
            BatteryLifeVisible(Visibility.Hidden);
        }

        public void NotebookUC_MouseEnter(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                ConsumptionListView.SelectedItem = (sender as ListViewItem).Content;
            }
        }

        public void AddItem(ListViewItems item)
        {
            FixedWidthColumn.hasitems = true;
            if (ConsumptionListView.Dispatcher.CheckAccess())
            {
                ConsumptionListView.Items.Add(item);
                return;
            }

            ConsumptionListView.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(delegate
            {
                ConsumptionListView.Items.Add(item);
            }));

        }

        public int BatteryLevel
        {
            set
            {
                string appendString = "";
                string str;
                if (System.Windows.Forms.SystemInformation.PowerStatus.PowerLineStatus == System.Windows.Forms.PowerLineStatus.Online)
                {
                    str = Application.Current.FindResource("MUI_PluggedIn").ToString();
                    appendString = "ac/";
                    BatteryLife = 0;
                }
                else
                {
                    str = Application.Current.FindResource("MUI_OnBattery").ToString();
                    appendString = "";
                    BatteryLife = System.Windows.Forms.SystemInformation.PowerStatus.BatteryLifeRemaining;
                }
                Lable_Source.Content = str;
                Label_BatteryLevelValue.Content = value.ToString() + "%";
                int roundedLevel = value / 10 * 10;
                image_Battery.Source = new BitmapImage(new Uri("/belmeVan;component/Images" + DPIDir + "/Notebook/battery/" + appendString + roundedLevel.ToString() + ".png", UriKind.Relative));
            }
        }

        public int BatteryLife
        {
            set
            {
                if (value <= 0)
                {
                    BatteryLifeVisible(Visibility.Hidden);
                    Label_BatteryLifeValue.Content = "";
                    return;
                }
                BatteryLifeVisible(Visibility.Visible);
                TimeSpan timeSpan = new TimeSpan(0, 0, value);
                Label_BatteryLifeValue.Content = timeSpan.Hours.ToString("D2") + ":" + timeSpan.Minutes.ToString("D2");
            }
        }

        public void BatteryLifeVisible(Visibility visible)
        {
            Label_BatteryLife.Visibility = visible;
            Label_BatteryLifeValue.Visibility = visible;
        }

        public void IsLoading(bool state)
        {
            Visibility vis = (Visibility)Convert.ToInt32(!state);
            bool viewstate = !state;
            if (state)
            {
                loadingControl.Start();
            }
            else
            {
                loadingControl.Stop();
            }
            if (lodingAnime.Dispatcher.CheckAccess())
            {
                lodingAnime.Visibility = vis;
                lodingAnime.IsEnabled = state;
            }
            else
            {
                lodingAnime.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(delegate
                {
                    lodingAnime.Visibility = vis;
                    lodingAnime.IsEnabled = state;
                }));
            }
            if (ConsumptionListView.Dispatcher.CheckAccess())
            {
                ConsumptionListView.IsEnabled = viewstate;
                return;
            }
            ConsumptionListView.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(delegate
            {
                ConsumptionListView.IsEnabled = viewstate;
            }));
        }

        public void IsNoIssue(bool state)
        {
            Visibility vis = (Visibility)Convert.ToInt32(!state);
            bool viewstate = !state;
            if (noIssues.Dispatcher.CheckAccess())
            {
                noIssues.Visibility = vis;
                noIssues.IsEnabled = state;
            }
            else
            {
                noIssues.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(delegate
                {
                    noIssues.Visibility = vis;
                    noIssues.IsEnabled = state;
                }));
            }
            if (ConsumptionListView.Dispatcher.CheckAccess())
            {
                ConsumptionListView.IsEnabled = viewstate;
                return;
            }
            ConsumptionListView.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(delegate
            {
                ConsumptionListView.IsEnabled = viewstate;
            }));
        }

        private void buttonImage_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            ListViewItems listViewItems = ConsumptionListView.SelectedItem as ListViewItems;
            if (listViewItems == null)
            {
                return;
            }
            if (listViewItems.ItemType == ItemTypes.Process)
            {
                (sender as Image).Source = btnCloseItem_h;
                message = new ePowerMessageBox(Application.Current.FindResource("MUI_Close_Msg").ToString().Replace("%ApplicationName%", listViewItems.col2.Text), listViewItems.col2.Text, BUTTON_EPOWER.CLOSE_CANCEL, brandName, BUTTON_STATE.EXCLAMATION);
                if (message.ShowDialog().Value)
                {
                    try
                    {
                        NAMEDPIPE_INFODATA commandInfo = default(NAMEDPIPE_INFODATA);
                        commandInfo.Command = Convert.ToInt32(SERVICECOMMAND.PROCESS_CLOSE);
                        commandInfo.Value = listViewItems.ItemProcess.Handle;
                        ServiceNamedPipe serviceNamedPipe = new ServiceNamedPipe("ePowerSvcCommand");
                        serviceNamedPipe.Write(commandInfo);
                        ConsumptionListView.Items.RemoveAt(ConsumptionListView.SelectedIndex);
                    }
                    catch (Exception ex)
                    {
                        Log.LogWrite(log, LogType.Warning, "NotebookUC.buttonImage_MouseLeftButtonUp", "Can not close this process: " + ex.Message);
                    }
                }

            }
            else if (listViewItems.ItemType == ItemTypes.Device)
            {
                (sender as Image).Source = btnEjectItem_h;
                message = new ePowerMessageBox(Application.Current.FindResource("MUI_Eject_Msg").ToString().Replace("%DeviceName%", listViewItems.col2.Text), listViewItems.col2.Text, BUTTON_EPOWER.EJECT_CANCEL, brandName, BUTTON_STATE.EXCLAMATION);
                if (message.ShowDialog().Value)
                {
                    try
                    {
                        string text = UsbTopology.Eject(listViewItems.ItemHandle);
                        ConsumptionListView.Items.RemoveAt(ConsumptionListView.SelectedIndex);
                        Log.LogWrite(log, LogType.Warning, "NotebookUC.buttonImage_MouseLeftButtonUp", "Eject this device: " + text);
                    }
                    catch (System.ComponentModel.Win32Exception ex)
                    {
                        Log.LogWrite(log, LogType.Warning, "NotebookUC.buttonImage_MouseLeftButtonUp", "Can not eject this device: " + ex.Message);
                        Log.LogWrite(log, LogType.Warning, "NotebookUC.buttonImage_MouseLeftButtonUp", "Can not eject this device: " + ex.NativeErrorCode);
                        if (ex.NativeErrorCode == 5)
                        {
                            ConsumptionListView.Items.RemoveAt(ConsumptionListView.SelectedIndex);
                        }
                        else
                        {
                            message = new ePowerMessageBox(Application.Current.FindResource("MUI_EjectFailed_Msg").ToString().Replace("%DeviceName%", listViewItems.col2.Text), listViewItems.col2.Text, BUTTON_EPOWER.OK, brandName, BUTTON_STATE.EXCLAMATION);
                            message.ShowDialog();
                        }
                    }
                }
            }
            if (!ConsumptionListView.HasItems)
            {
                FixedWidthColumn.hasitems = false;
                fixedColumn1.Width = fixedColumn1.FixedWidth;
                fixedColumn2.Width = fixedColumn2.FixedWidth;
                fixedColumn3.Width = fixedColumn3.FixedWidth;
                IsNoIssue(true);
            }
        }

        public void CloseProcess()
        {
            if (message != null)
            {
                message.Close();
            }
        }

        private void button_Close_Click(object sender, RoutedEventArgs e)
        {
            Win32Methods.PostMessage(m_handle.ToInt32(), 16, 0, 0);
        }

        private void buttonImage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ImageSource source = (sender as Image).Source;
            if (source.ToString().IndexOf("close") != -1)
            {
                (sender as Image).Source = btnCloseItem_p;
            }
            else if (source.ToString().IndexOf("eject") != -1)
            {
                (sender as Image).Source = btnEjectItem_p;
            }
        }

        private void buttonImage_MouseEnter(object sender, MouseEventArgs e)
        {
            ImageSource source = (sender as Image).Source;
            if (source.ToString().IndexOf("close") != -1)
            {
                if (e.LeftButton == MouseButtonState.Pressed)
                {
                    (sender as Image).Source = btnCloseItem_p;
                }
                else
                {
                    (sender as Image).Source = btnCloseItem_h;
                }
            }
            else if (source.ToString().IndexOf("eject") != -1)
            {
                if (e.LeftButton == MouseButtonState.Pressed)
                {
                    (sender as Image).Source = btnEjectItem_p;
                }
                else
                {
                    (sender as Image).Source = btnEjectItem_h;
                }
            }
        }

        private void buttonImage_MouseLeave(object sender, MouseEventArgs e)
        {
            ImageSource source = (sender as Image).Source;
            if (source.ToString().IndexOf("close") != -1)
            {
                (sender as Image).Source = btnCloseItem_n;
            }
            else if (source.ToString().IndexOf("eject") != -1)
            {
                (sender as Image).Source = btnEjectItem_n;
            }
        }

        [DebuggerNonUserCode]
        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent()
        {
            if (_contentLoaded)
            {
                return;
            }
            _contentLoaded = true;
            Uri resourceLocator = new Uri("/belmeVan;component/notebookuc.xaml", UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocator);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        [DebuggerNonUserCode]
        internal Delegate _CreateDelegate(Type delegateType, string handler)
        {
            return Delegate.CreateDelegate(delegateType, this, handler);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [DebuggerNonUserCode]
        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        void IComponentConnector.Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
                case 2:
                    Label_BatteryLevel = (Label)target;
                    break;
                case 3:
                    Label_BatteryLevelValue = (Label)target;
                    break;
                case 4:
                    Label_BatteryLife = (Label)target;
                    break;
                case 5:
                    Label_BatteryLifeValue = (Label)target;
                    break;
                case 6:
                    image_infobox_title = (Image)target;
                    break;
                case 7:
                    label_infobox_title = (Label)target;
                    break;
                case 8:
                    ConsumptionListView = (ListView)target;
                    break;
                case 10:
                    fixedColumn1 = (FixedWidthColumn)target;
                    break;
                case 11:
                    fixedColumn2 = (FixedWidthColumn)target;
                    break;
                case 12:
                    fixedColumn3 = (FixedWidthColumn)target;
                    break;
                case 13:
                    lodingAnime = (Grid)target;
                    break;
                case 14:
                    loadingControl = (Loading)target;
                    break;
                case 15:
                    Text_Loading = (TextBlock)target;
                    break;
                case 16:
                    noIssues = (Grid)target;
                    break;
                case 17:
                    Text_NoIssues = (TextBlock)target;
                    break;
                case 18:
                    image_Logo = (Image)target;
                    break;
                case 19:
                    button_Close = (Button)target;
                    button_Close.Click += button_Close_Click;
                    break;
                case 20:
                    image_Battery = (Image)target;
                    break;
                case 21:
                    Lable_Source = (Label)target;
                    break;
                case 22:
                    image_Line = (Image)target;
                    break;
                default:
                    _contentLoaded = true;
                    break;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [DebuggerNonUserCode]
        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        void IStyleConnector.Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
                case 1:
                    {
                        Image image = (Image)target;
                        image.MouseLeftButtonUp += buttonImage_MouseLeftButtonUp;
                        image.MouseLeftButtonDown += buttonImage_MouseLeftButtonDown;
                        image.MouseEnter += buttonImage_MouseEnter;
                        image.MouseLeave += buttonImage_MouseLeave;
                        break;
                    }
                case 9:
                    {
                        EventSetter eventSetter = new EventSetter();
                        eventSetter.Event = Mouse.MouseEnterEvent;
                        eventSetter.Handler = new MouseEventHandler(NotebookUC_MouseEnter);
                        ((Style)target).Setters.Add(eventSetter);
                        break;
                    }
            }
        }
    }
}
