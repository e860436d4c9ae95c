/*
 * Enforces one window per user session. Main checks whether other processes share this one's name.
 * If this is the only one, it shows a MainWindow. Otherwise it brings a same-session instance to
 * the front and exits without opening a window. It opens its own window only when every other copy
 * is in a different session.
 */
using System;
using System.Windows;
using System.Runtime.InteropServices;
using System.Diagnostics;


namespace ePowerButton
{
	/// <summary>
	/// Interaction logic for App.xaml
	/// </summary>
	public partial class App : Application
	{
		[DllImport("User32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
		public static extern int SetForegroundWindow(IntPtr hwnd);

		[DllImport("User32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
		public static extern int SetActiveWindow(IntPtr hwnd);

		[DllImport("user32.dll", SetLastError = false, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
		public static extern bool ShowWindowAsync(IntPtr hWnd, int nCmdShow);

		[STAThread]
		public static void Main(string[] args)
		{
			App app = new App();
			app.InitializeComponent();

			Process current = Process.GetCurrentProcess();
			Process[] processList = Process.GetProcessesByName(current.ProcessName);
			if(processList.Length == 1)  // first instance
			{
				app.Run(new MainWindow());
			}
			else  // 2nd instance
			{
				bool blNew = false;
				// blNew ends true only when no other same-named process shares this session. A
				// match in the current session activates that process's main window and breaks
				// with blNew false, so Main returns without running the app.
				for(int i = 0; i < processList.Length; i++)  // try to active the 1st window
				{
					if(processList[i].Id != current.Id)
					{
						if(processList[i].SessionId == current.SessionId)
						{
							// Command 1 shows the window in its normal state, restoring it if
							// minimized, before it is brought to the foreground and activated.
							ShowWindowAsync(processList[i].MainWindowHandle, 1);
							SetForegroundWindow(processList[i].MainWindowHandle);
							SetActiveWindow(processList[i].MainWindowHandle);
							blNew = false;
							break;
						}
						else
						{
							blNew = true;
						}
					}
				}
				if(blNew)
				{
					app.Run(new MainWindow());
				}
			}
		}


		protected override void OnStartup(StartupEventArgs e)
		{
			base.OnStartup(e);
		}
	}
}
