using belmeVan;
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using System.Windows.Media.Media3D;
using System.Windows.Media.TextFormatting;
using System.Windows.Shell;


namespace belmeVan {
    /// <summary>
    /// ePowerMessageBox
    /// </summary>
    public class ePowerMessageBox : System.Windows.Window, System.Windows.Markup.IComponentConnector {
        
        internal System.Windows.Controls.Grid grid_Main;
        
        internal System.Windows.Controls.Border bdrWindowTitl3;
        
        internal System.Windows.Controls.Grid grdTitleContent3;
        
        internal System.Windows.Controls.StackPanel stkTitleBar;
        
        internal System.Windows.Controls.Image ePowerIcon;
        
        internal System.Windows.Controls.Label lable_Title;
        
        internal System.Windows.Controls.Border bdrWindowTitle2;
        
        internal System.Windows.Controls.Border bdrWindowTitle;
        
        internal System.Windows.Controls.Grid grdTitleContent;
        
        internal System.Windows.Controls.StackPanel stkButtonBar;
        
        internal System.Windows.Controls.Button btnClose;
        
        internal System.Windows.Controls.Button Button1;
        
        internal System.Windows.Controls.Grid grid1;
        
        internal System.Windows.Controls.TextBlock TextBlock_Message;
        
        internal System.Windows.Controls.Image image_exclamation;
        
        internal System.Windows.Controls.Button Button2;
        
        private bool _contentLoaded;
        
        public ePowerMessageBox(string message, string title, BUTTON_EPOWER btntype, string brandName, BUTTON_STATE btnstate = BUTTON_STATE.EXCLAMATION) {
            this.InitializeComponent();
            string dpiSuffix = "";
            double dpi = Win32Methods.GetDpiX;
            if (dpi >= 120d && dpi < 144d) {
                dpiSuffix = "_120";
            } else if (dpi >= 144d) {
                dpiSuffix = "_144";
                this.Button1.Height = 23.34;
                this.Button2.Height = 23.34;
            }
            ResourceDictionary styles = null;
            try {
                styles = Application.LoadComponent(new Uri("/belmeVan;component/Styles" + dpiSuffix + "/AlririoStyles.xaml", UriKind.Relative)) as ResourceDictionary;
            } catch {
            }
            string brand = brandName.ToLower();
            if (brand == "calmelix bell" || brand == "founder") {
                try {
                    styles = Application.LoadComponent(new Uri("/belmeVan;component/Styles" + dpiSuffix + "/RedStyles.xaml", UriKind.Relative)) as ResourceDictionary;
                } catch {
                }
            } else if (brand == "gateway" || brand == "pelravo") {
                try {
                    styles = Application.LoadComponent(new Uri("/belmeVan;component/Styles" + dpiSuffix + "/BlueStyles.xaml", UriKind.Relative)) as ResourceDictionary;
                } catch {
                }
            }
            if (this.Resources.MergedDictionaries.Count > 0) {
                this.Resources.MergedDictionaries.Clear();
            }
            if (styles != null) {
                this.Resources.MergedDictionaries.Add(styles);
            }
            ImageBrush background = new ImageBrush(new BitmapImage(new Uri("pack://application:,,,/belmeVan;component/Images" + dpiSuffix + "/dialog_bg.png", UriKind.Absolute)));
            ImageSource stateIcon;
            if (btnstate == BUTTON_STATE.INFO) {
                stateIcon = new BitmapImage(new Uri("/belmeVan;component/Images" + dpiSuffix + "/Info_icon.png", UriKind.Relative));
            } else {
                stateIcon = new BitmapImage(new Uri("/belmeVan;component/Images" + dpiSuffix + "/exclamation_point.png", UriKind.Relative));
            }
            if (dpi >= 120d || brand != "alririo") {
                this.Background = background;
                this.ePowerIcon.Source = new BitmapImage(new Uri("/belmeVan;component/Images" + dpiSuffix + "/small_icon.png", UriKind.Relative));
            }
            this.image_exclamation.Source = stateIcon;
            this.TextBlock_Message.Text = message;
            this.lable_Title.Content = title;
            string textOk = Application.Current.FindResource("MUI_OK").ToString();
            string textCancel = Application.Current.FindResource("MUI_Cancel").ToString();
            string textClose = Application.Current.FindResource("MUI_Close").ToString();
            string textEject = Application.Current.FindResource("MUI_Eject").ToString();
            if (btntype == BUTTON_EPOWER.OK) {
                this.Button1.Content = textOk;
                this.Button2.IsEnabled = false;
                this.Button2.Visibility = Visibility.Hidden;
                return;
            }
            if (btntype == BUTTON_EPOWER.CLOSE_CANCEL) {
                this.Button1.Content = textCancel;
                this.Button2.Content = textClose;
                return;
            }
            if (btntype == BUTTON_EPOWER.EJECT_CANCEL) {
                this.Button1.Content = textCancel;
                this.Button2.Content = textEject;
            }
        }
        
        private void bdrWindowTitle_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            this.DragMove();
        }
        
        private void btnClose_Click(object sender, RoutedEventArgs e) {
            this.Close();
        }
        
        private void Button2_Click(object sender, RoutedEventArgs e) {
            this.DialogResult = true;
        }
        
        private void Button1_Click(object sender, RoutedEventArgs e) {
            this.Close();
        }
        
        private void Window_StateChanged(object sender, EventArgs e) {
            this.WindowState = WindowState.Normal;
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
            System.Uri resourceLocater = new System.Uri("/belmeVan;component/epowermessagebox.xaml", System.UriKind.Relative);
            
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            
            ((belmeVan.ePowerMessageBox)(target)).StateChanged += new System.EventHandler(this.Window_StateChanged);
            
            return;
            case 2:
            this.grid_Main = ((System.Windows.Controls.Grid)(target));
            return;
            case 3:
            this.bdrWindowTitl3 = ((System.Windows.Controls.Border)(target));
            return;
            case 4:
            this.grdTitleContent3 = ((System.Windows.Controls.Grid)(target));
            return;
            case 5:
            this.stkTitleBar = ((System.Windows.Controls.StackPanel)(target));
            return;
            case 6:
            this.ePowerIcon = ((System.Windows.Controls.Image)(target));
            return;
            case 7:
            this.lable_Title = ((System.Windows.Controls.Label)(target));
            return;
            case 8:
            this.bdrWindowTitle2 = ((System.Windows.Controls.Border)(target));
            
            this.bdrWindowTitle2.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.bdrWindowTitle_MouseLeftButtonDown);
            
            return;
            case 9:
            this.bdrWindowTitle = ((System.Windows.Controls.Border)(target));
            return;
            case 10:
            this.grdTitleContent = ((System.Windows.Controls.Grid)(target));
            return;
            case 11:
            this.stkButtonBar = ((System.Windows.Controls.StackPanel)(target));
            return;
            case 12:
            this.btnClose = ((System.Windows.Controls.Button)(target));
            
            this.btnClose.Click += new System.Windows.RoutedEventHandler(this.btnClose_Click);
            
            return;
            case 13:
            this.Button1 = ((System.Windows.Controls.Button)(target));
            
            this.Button1.Click += new System.Windows.RoutedEventHandler(this.Button1_Click);
            
            return;
            case 14:
            this.grid1 = ((System.Windows.Controls.Grid)(target));
            return;
            case 15:
            this.TextBlock_Message = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 16:
            this.image_exclamation = ((System.Windows.Controls.Image)(target));
            return;
            case 17:
            this.Button2 = ((System.Windows.Controls.Button)(target));
            
            this.Button2.Click += new System.Windows.RoutedEventHandler(this.Button2_Click);
            
            return;
            }
            this._contentLoaded = true;
        }
    }
}
