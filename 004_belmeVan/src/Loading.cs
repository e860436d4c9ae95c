using belmeVan;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Markup;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using System.Windows.Media.Media3D;
using System.Windows.Media.TextFormatting;
using System.Windows.Threading;


namespace belmeVan {
    /// <summary>
    /// Loading
    /// </summary>
    public class Loading : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector {
        
        private int index;
        
        internal System.Windows.Controls.Image image1;
        
        internal System.Windows.Controls.Image image2;
        
        internal System.Windows.Controls.Image image3;
        
        internal System.Windows.Controls.Image image4;
        
        internal System.Windows.Controls.Image image5;
        
        internal System.Windows.Controls.Image image6;
        
        internal System.Windows.Controls.Image image7;
        
        internal System.Windows.Controls.Image image8;
        
        private bool _contentLoaded;
        
        private DispatcherTimer _timer = new DispatcherTimer();
        
        private List<Thickness> position = new List<Thickness>();
        
        private int speed = 100;
        
        private double currentDPI = 96d;
        
        public Loading() {
            string dpiSuffix = "";
            this.currentDPI = Win32Methods.GetDpiX;
            if (this.currentDPI >= 120d && this.currentDPI < 144d) {
                dpiSuffix = "_120";
            } else if (this.currentDPI >= 144d) {
                dpiSuffix = "_144";
            }
            this.position.Add(new Thickness(24.34, 0d, 0d, 0d));
            this.position.Add(new Thickness(41.55, 7.13, 0d, 0d));
            this.position.Add(new Thickness(48.68, 24.34, 0d, 0d));
            this.position.Add(new Thickness(41.55, 41.55, 0d, 0d));
            this.position.Add(new Thickness(24.34, 48.68, 0d, 0d));
            this.position.Add(new Thickness(7.13, 41.55, 0d, 0d));
            this.position.Add(new Thickness(0d, 24.34, 0d, 0d));
            this.position.Add(new Thickness(7.13, 7.13, 0d, 0d));
            this.InitializeComponent();
            string imageFolder = "/belmeVan;component/Images" + dpiSuffix + "/loading/";
            this.image1.Source = new BitmapImage(new Uri(imageFolder + "point_1.png", UriKind.Relative));
            this.image2.Source = new BitmapImage(new Uri(imageFolder + "point_8.png", UriKind.Relative));
            this.image3.Source = new BitmapImage(new Uri(imageFolder + "point_7.png", UriKind.Relative));
            this.image4.Source = new BitmapImage(new Uri(imageFolder + "point_6.png", UriKind.Relative));
            this.image5.Source = new BitmapImage(new Uri(imageFolder + "point_5.png", UriKind.Relative));
            this.image6.Source = new BitmapImage(new Uri(imageFolder + "point_4.png", UriKind.Relative));
            this.image7.Source = new BitmapImage(new Uri(imageFolder + "point_3.png", UriKind.Relative));
            this.image8.Source = new BitmapImage(new Uri(imageFolder + "point_2.png", UriKind.Relative));
            this._timer.IsEnabled = true;
            this._timer.Stop();
            this.Speed = this.speed;
            this._timer.Tick += (sender, e) => {
                this.image1.Margin = this.position[this.index];
                this.image2.Margin = this.position[(this.index + 1) % 8];
                this.image3.Margin = this.position[(this.index + 2) % 8];
                this.image4.Margin = this.position[(this.index + 3) % 8];
                this.image5.Margin = this.position[(this.index + 4) % 8];
                this.image6.Margin = this.position[(this.index + 5) % 8];
                this.image7.Margin = this.position[(this.index + 6) % 8];
                this.image8.Margin = this.position[(this.index + 7) % 8];
                this.index = (this.index + 1) % 8;
            };
        }
        
        public void Start() {
            this._timer.Start();
        }
        
        public void Stop() {
            this._timer.Stop();
        }
        
        public int Speed {
            get {
                return this.speed;
            }
            set {
                this.speed = value;
                this._timer.Interval = TimeSpan.FromMilliseconds(this.speed);
            }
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
            System.Uri resourceLocater = new System.Uri("/belmeVan;component/loading.xaml", System.UriKind.Relative);
            
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            this.image1 = ((System.Windows.Controls.Image)(target));
            return;
            case 2:
            this.image2 = ((System.Windows.Controls.Image)(target));
            return;
            case 3:
            this.image3 = ((System.Windows.Controls.Image)(target));
            return;
            case 4:
            this.image4 = ((System.Windows.Controls.Image)(target));
            return;
            case 5:
            this.image5 = ((System.Windows.Controls.Image)(target));
            return;
            case 6:
            this.image6 = ((System.Windows.Controls.Image)(target));
            return;
            case 7:
            this.image7 = ((System.Windows.Controls.Image)(target));
            return;
            case 8:
            this.image8 = ((System.Windows.Controls.Image)(target));
            return;
            }
            this._contentLoaded = true;
        }
    }
}
