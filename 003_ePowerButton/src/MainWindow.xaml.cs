/*
 * Builds and runs the power-action window. The constructor picks the title, the DPI-specific image
 * folder, the brand art and the style dictionaries from a machine registry value and the screen
 * DPI. It does this before and after InitializeComponent. Each button only records an ACTIONSTATE
 * and closes the window. Window_Closed then carries out the recorded action through Win32Methods,
 * so the window is gone before the system locks, sleeps or exits. Logging is optional and shared
 * through the log field.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using System.Windows.Controls;
using Forms = System.Windows.Forms;
using Microsoft.Win32;


namespace ePowerButton
{
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow : Window
	{
		/// <summary>
		/// None is the default, so closing the window with the close button performs no power
		/// action.
		/// </summary>
		private enum ACTIONSTATE { None, Lock, Sleep, Hibernate, Restart, Shutdown };
		private const string HKEY_POWER_MANAGEMENT = @"SOFTWARE\OEM\Power Management";
		private Log log;
		private ImageBrush bg_image_Expanded;
		private ImageBrush bg_image_Collapsed;
		private ACTIONSTATE actionState;

		public MainWindow()
		{
			InitializeLog();

			// Title of this program is based on OEM_NAME
			string OEM_NAME = "Alririo";
			string title = " Power Button";
			// The registry key is read-only and may be absent. In that case the default name and
			// title are kept.
			RegistryKey key = Registry.LocalMachine.OpenSubKey(HKEY_POWER_MANAGEMENT);
			if(key != null)
			{
				try
				{
					// If Manufacturer_Name is missing, GetValue returns null and ToString throws.
					// The empty catch then leaves the default name in place.
					OEM_NAME = key.GetValue("Manufacturer_Name").ToString();
				}
				catch
				{
				}
				key.Close();
			}
			// ToTitleCase capitalizes each word with the invariant-ish en-US rules, so a lowercase
			// name such as "acme corp" becomes "Acme Corp" before " Power Button" is appended.
			TextInfo ti = new CultureInfo("en-US", false).TextInfo;
			title = ti.ToTitleCase(OEM_NAME) + title;

			string folderName = "";
			string suffixLogo = "";
			// The raw DPI selects a resource-folder suffix. For example, 96 gives no suffix, 130
			// falls in 120–143 and gives "_120", and 200 gives "_192".
			double dpiX = Win32Methods.GetDpiX;
			if(dpiX >= 120 && dpiX < 144)  // 125%
			{
				suffixLogo = "_120";
			}
			else if(dpiX >= 144 && dpiX < 192)  // 150%
			{
				suffixLogo = "_144";
			}
			else if(dpiX >= 192)  // 200%
			{
				suffixLogo = "_192";
			}

			ResourceDictionary resourceDict = null;
			ResourceDictionary resourceDict_base = null;
			try
			{
				// Each LoadComponent is wrapped separately, so a missing dictionary leaves its
				// variable null and the others still load.
				resourceDict_base = Application.LoadComponent(new Uri("/ePowerButton;component/Styles" + suffixLogo + "/BaseStyles.xaml", UriKind.Relative)) as ResourceDictionary;
			}
			catch
			{
			}

			try
			{
				resourceDict = Application.LoadComponent(new Uri("/ePowerButton;component/Styles" + suffixLogo + "/AlririoStyles.xaml", UriKind.Relative)) as ResourceDictionary;
			}
			catch
			{
			}

			ResourceDictionary resourceDict_MUI = null;
			try
			{
				// English is loaded first as the fallback language dictionary. It is replaced
				// later only if a dictionary for the UI culture loads.
				resourceDict_MUI = Application.LoadComponent(new Uri("/ePowerButton;component/MUI/en.xaml", UriKind.Relative)) as ResourceDictionary;
			}
			catch
			{
			}

			ImageSource icon = new BitmapImage(new Uri("/ePowerButton;component/Images" + suffixLogo + "/black_icon.png", UriKind.Relative));
			ImageSource logo = new BitmapImage(new Uri("/ePowerButton;component/Images" + suffixLogo + "/logo.png", UriKind.Relative));
			double widthLogo = 90;

			// folderName is still empty here, so these are the generic backgrounds. The brand
			// branches below overwrite them.
			this.bg_image_Expanded = new ImageBrush(new BitmapImage(new Uri(@"pack://application:,,,/ePowerButton;component/Images" + suffixLogo + folderName + "/power-bg_1.png", UriKind.Absolute)));
			this.bg_image_Collapsed = new ImageBrush(new BitmapImage(new Uri(@"pack://application:,,,/ePowerButton;component/Images" + suffixLogo + folderName + "/power-bg_0.png", UriKind.Absolute)));
			SolidColorBrush lable_Title_Foreground = new SolidColorBrush(Colors.Black);

			// Three specific manufacturer names switch to their own background, logo width and
			// colour style. Any other name keeps the generic art, but gets a white title and the
			// app icon.
			if(OEM_NAME.ToLower() == "calmelix bell")
			{
				folderName = "/Founder_CalmelixBell";
				this.bg_image_Expanded = new ImageBrush(new BitmapImage(new Uri(@"pack://application:,,,/ePowerButton;component/Images" + suffixLogo + folderName + "/power-PB_bg_1.png", UriKind.Absolute)));
				this.bg_image_Collapsed = new ImageBrush(new BitmapImage(new Uri(@"pack://application:,,,/ePowerButton;component/Images" + suffixLogo + folderName + "/power-PB_bg_0.png", UriKind.Absolute)));
				logo = new BitmapImage(new Uri("/ePowerButton;component/Images" + suffixLogo + folderName + "/PB_logo.png", UriKind.Relative));
				widthLogo = 144;

				try
				{
					resourceDict = Application.LoadComponent(new Uri("/ePowerButton;component/Styles" + suffixLogo + "/RedStyles.xaml", UriKind.Relative)) as ResourceDictionary;
				}
				catch
				{
				}
			}
			else if(OEM_NAME.ToLower() == "founder")
			{
				folderName = "/Founder_CalmelixBell";
				this.bg_image_Expanded = new ImageBrush(new BitmapImage(new Uri(@"pack://application:,,,/ePowerButton;component/Images" + suffixLogo + folderName + "/power-founder_bg_1.png", UriKind.Absolute)));
				this.bg_image_Collapsed = new ImageBrush(new BitmapImage(new Uri(@"pack://application:,,,/ePowerButton;component/Images" + suffixLogo + folderName + "/power-founder_bg_0.png", UriKind.Absolute)));
				logo = new BitmapImage(new Uri("/ePowerButton;component/Images" + suffixLogo + folderName + "/F_logo.png", UriKind.Relative));
				widthLogo = 134;

				try
				{
					resourceDict = Application.LoadComponent(new Uri("/ePowerButton;component/Styles" + suffixLogo + "/RedStyles.xaml", UriKind.Relative)) as ResourceDictionary;
				}
				catch
				{
				}
			}
			else if(OEM_NAME.ToLower() == "gateway")
			{
				folderName = "/Gateway_pelraVo";
				this.bg_image_Expanded = new ImageBrush(new BitmapImage(new Uri(@"pack://application:,,,/ePowerButton;component/Images" + suffixLogo + folderName + "/power-gateway_bg_1.png", UriKind.Absolute)));
				this.bg_image_Collapsed = new ImageBrush(new BitmapImage(new Uri(@"pack://application:,,,/ePowerButton;component/Images" + suffixLogo + folderName + "/power-gateway_bg_0.png", UriKind.Absolute)));
				logo = new BitmapImage(new Uri("/ePowerButton;component/Images" + suffixLogo + folderName + "/G_logo.png", UriKind.Relative));
				widthLogo = 126;

				try
				{
					resourceDict = Application.LoadComponent(new Uri("/ePowerButton;component/Styles" + suffixLogo + "/BlueStyles.xaml", UriKind.Relative)) as ResourceDictionary;
				}
				catch
				{
				}
			}
			else
			{
				lable_Title_Foreground = new SolidColorBrush(Colors.White);
				icon = new BitmapImage(new Uri("/ePowerButton;component/Images" + suffixLogo + "/app_icon.png", UriKind.Relative));
			}

			// InitializeComponent must run before the named controls below are touched. Those
			// controls are null until the XAML has been loaded.
			InitializeComponent();

			expander_PWBSetting.IsExpanded = false;
			this.Title = title;
			lable_Title.Content = title;
			// At standard DPI with the default manufacturer name, the icon, title colour and logo
			// defined in XAML are kept. Every other case applies the values chosen above.
			if(dpiX < 120 && OEM_NAME.ToLower() == "alririo")
			{
			}
			else
			{
				ePowerIcon.Source = icon;
				lable_Title.Foreground = lable_Title_Foreground;
				image_Logo.Source = logo;
				image_Logo.Width = widthLogo;
			}

			try
			{
				// The parent culture gives the neutral name, for example fr-FR becomes "fr" and
				// loads MUI/fr.xaml. If loading throws, resourceDict_MUI keeps the English
				// dictionary.
				resourceDict_MUI = Application.LoadComponent(new Uri("/ePowerButton;component/MUI/" + CultureInfo.CurrentUICulture.Parent.Name + ".xaml", UriKind.Relative)) as ResourceDictionary;
			}
			catch
			{
			}
			finally
			{
				// Running in finally merges the dictionaries whether or not the culture lookup
				// succeeded. Added last wins on duplicate keys, so the order matters: language
				// strings override brand styles, and brand styles override base styles.
				if(this.Resources.MergedDictionaries.Count > 0)
				{
					this.Resources.MergedDictionaries.Clear();
				}
				if(resourceDict_base != null)
				{
					this.Resources.MergedDictionaries.Add(resourceDict_base);
				}
				if(resourceDict != null)
				{
					this.Resources.MergedDictionaries.Add(resourceDict);
				}
				if(resourceDict_MUI != null)
				{
					this.Resources.MergedDictionaries.Add(resourceDict_MUI);
				}
			}

			// Images exist only for 96, 120, 144 and 192 DPI. Any other value, such as 130, means
			// WPF stretches a bitmap, so high-quality scaling is turned on.
			if(dpiX != 96 && dpiX != 120 && dpiX != 144 && dpiX != 192)
			{
				RenderOptions.SetBitmapScalingMode(grid_Main, BitmapScalingMode.HighQuality);
			}

			Log.LogWrite(log, LogType.Info, "MainWindow", "Initialize: OK");
		}


		/// <summary>
		/// Returns true only when the RebootRequired key holds the notification-time value and the
		/// current time is later than that time minus 39 hours. A missing key or value, or a value
		/// that fails to parse, gives false.
		/// </summary>
		private bool DoShutdownAndUpdate()
		{
			RegistryKey key = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\WindowsUpdate\Auto Update\RebootRequired");
			if(key != null)
			{
				try
				{
					object value = key.GetValue("SecurityUpdatesRebootRequiredNotificationTime");
					if(value != null)
					{
						string strNotificationTime = value.ToString();
						// The value is parsed as "year-month-day hour:minute:second". Fewer parts
						// cause an IndexOutOfRangeException, and non-numbers cause a
						// FormatException. Both fall into the catch.
						string[] strTimes = strNotificationTime.Split(' ');
						string date = strTimes[0];
						string time = strTimes[1];
						string[] dates = date.Split('-');
						string[] times = time.Split(':');
						System.DateTime lastUpdateTime = new System.DateTime(int.Parse(dates[0]), int.Parse(dates[1]), int.Parse(dates[2]), int.Parse(times[0]), int.Parse(times[1]), int.Parse(times[2]));
						// One day plus 15 hours is subtracted. For a notification at time T, the
						// method returns true for any current time after T − 39 h.
						lastUpdateTime = lastUpdateTime.AddDays(-1);
						lastUpdateTime = lastUpdateTime.AddHours(-15);
						System.DateTime dt = System.DateTime.Now;
						long diff = dt.Ticks - lastUpdateTime.Ticks;
						return (diff > 0);
					}
				}
				catch(Exception ex)
				{
					// Errors are logged at Info level, and the method reports false so that
					// shutdown still proceeds.
					Log.LogWrite(log, LogType.Info, "DoShutdownAndUpdate()", ex.ToString());
					return false;
				}
				finally
				{
					key.Close();
				}
			}
			return false;
		}


		/// <summary>
		/// Logging is turned on per assembly name. The HKCU Log key must hold a value named after
		/// the assembly that converts to 1. Otherwise log stays null and every Log.LogWrite call
		/// does nothing.
		/// </summary>
		private void InitializeLog()
		{
			// Get Project Name
			string FullName = System.Reflection.Assembly.GetExecutingAssembly().FullName;
			string ProjectName = FullName.Split(',')[0];
			// The file goes to %PROGRAMDATA%\OEM\Power Management\Log\<user>_<assembly>.log, so
			// each user gets a separate file.
			string LogFileName = System.Environment.GetEnvironmentVariable("PROGRAMDATA")
				+ @"\OEM\Power Management\Log\" + System.Environment.UserName + "_" + ProjectName + ".log";
			RegistryKey key = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\OEM\Power Management\Log");
			if(key != null)
			{
				if(System.Convert.ToInt32(key.GetValue(ProjectName)) == 1)
				{
					log = new Log(LogFileName, ProjectName);
				}
				key.Close();
			}
		}


		/// <summary>
		/// The window has a fixed size, so any maximize request is immediately reverted to Normal.
		/// </summary>
		private void Window_StateChanged(object sender, EventArgs e)
		{
			if(this.WindowState == WindowState.Maximized)
			{
				this.WindowState = WindowState.Normal;
			}
		}


		private void bdrWindowTitle_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			this.DragMove();
		}


		/// <summary>
		/// Opens the Power Options system settings page through control.exe. Show command 1
		/// displays it normally.
		/// </summary>
		private void button_PWBSetting_Click(object sender, RoutedEventArgs e)
		{
			Win32Methods.ShellExecute(IntPtr.Zero, "open", System.Environment.GetEnvironmentVariable("WinDir") + @"\system32\" + @"control.exe",
					@"/name Microsoft.PowerOptions /page pageGlobalSettings", null, 1);
		}


		/// <summary>
		/// Each action button only records the choice and closes the window. The action itself runs
		/// in Window_Closed.
		/// </summary>
		private void button_Lock_Click(object sender, RoutedEventArgs e)
		{
			this.actionState = ACTIONSTATE.Lock;
			this.Close();
		}


		private void button_Sleep_Click(object sender, RoutedEventArgs e)
		{
			this.actionState = ACTIONSTATE.Sleep;
			this.Close();
		}


		private void button_Hibernate_Click(object sender, RoutedEventArgs e)
		{
			this.actionState = ACTIONSTATE.Hibernate;
			this.Close();
		}


		private void button_Restart_Click(object sender, RoutedEventArgs e)
		{
			this.actionState = ACTIONSTATE.Restart;
			this.Close();
		}


		private void button_Shutdown_Click(object sender, RoutedEventArgs e)
		{
			this.actionState = ACTIONSTATE.Shutdown;
			this.Close();
		}


		private void btnClose_Click(object sender, RoutedEventArgs e)
		{
			this.Close();
		}


		/// <summary>
		/// Expanding shows the settings area, so the window grows from 302 to 366 pixels high, and
		/// the matching background is swapped in.
		/// </summary>
		private void expander_PWBSetting_Expanded(object sender, RoutedEventArgs e)
		{
			Background = this.bg_image_Expanded;
			Width = 594;
			Height = 366;
		}


		private void expander_PWBSetting_Collapsed(object sender, RoutedEventArgs e)
		{
			Background = this.bg_image_Collapsed;
			Width = 594;
			Height = 302;
		}


		/// <summary>
		/// The log file is closed here, before Window_Closed performs the power action.
		/// </summary>
		private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			if(log != null)
			{
				log.Close();
			}
		}


		private void btnMinimize_Click(object sender, RoutedEventArgs e)
		{
			this.WindowState = WindowState.Minimized;
		}


		/// <summary>
		/// Runs after the window has closed. It maps the recorded choice to the system call. In the
		/// two SetSuspendState calls, true forces the suspend and false keeps wake events enabled.
		/// </summary>
		private void Window_Closed(object sender, EventArgs e)
		{
			bool blReboot;
			switch(actionState)
			{
				case ACTIONSTATE.Lock:
					Win32Methods.LockWorkStation();
					break;
				case ACTIONSTATE.Sleep:
					Forms.Application.SetSuspendState(System.Windows.Forms.PowerState.Suspend, true, false);
					break;
				case ACTIONSTATE.Hibernate:
					Forms.Application.SetSuspendState(System.Windows.Forms.PowerState.Hibernate, true, false);
					break;
				case ACTIONSTATE.Restart:
					Win32Methods.DoExitWin(Win32Methods.EWX_REBOOT);
					break;
				case ACTIONSTATE.Shutdown:
					blReboot = DoShutdownAndUpdate();
					if(blReboot)
					{
						Win32Methods.DoExitWin(Win32Methods.EWX_SHUTDOWN);
					}
					else
					{
						// When DoShutdownAndUpdate returns false, the hybrid flag is added. That
						// requests a fast-startup shutdown instead of a full one.
						Win32Methods.DoExitWin(Win32Methods.EWX_HYBRID_SHUTDOWN | Win32Methods.EWX_SHUTDOWN);
					}
					break;
			}
		}
	}
}
