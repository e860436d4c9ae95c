/*
 * Wraps the Win32 calls the window needs: screen DPI, launching control.exe, locking the
 * workstation and exiting Windows. DoExitWin chains the token calls to enable the shutdown
 * privilege on this process, and only then calls ExitWindowsEx.
 */
using System;
using System.Runtime.InteropServices;


namespace ePowerButton
{
	//////////////////////////////////////////////////////////////////////////////
	// Generic Operating System Services functionality for Win32
	//
	//////////////////////////////////////////////////////////////////////////////
	class Win32Methods
	{
		/// <summary>
		/// Mirrors a token-privileges block holding exactly one privilege. Pack = 1 lays out Count,
		/// Luid and Attr back to back in 16 bytes, the form AdjustTokenPrivileges reads.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 1)]
		internal struct TokPriv1Luid
		{
			public int Count;
			public long Luid;
			public int Attr;
		}

		internal const int SE_PRIVILEGE_ENABLED = 0x00000002;
		internal const int TOKEN_QUERY = 0x00000008;
		internal const int TOKEN_ADJUST_PRIVILEGES = 0x00000020;
		internal const string SE_SHUTDOWN_NAME = "SeShutdownPrivilege";
		internal const int EWX_LOGOFF = 0x00000000;
		internal const int EWX_SHUTDOWN = 0x00000001;
		internal const int EWX_REBOOT = 0x00000002;
		internal const int EWX_FORCE = 0x00000004;
		internal const int EWX_POWEROFF = 0x00000008;
		internal const int EWX_RESTARTAPPS = 0x00000040;
		internal const int EWX_HYBRID_SHUTDOWN = 0x00400000;


		/// <summary>
		/// These are the GetDeviceCaps indexes for logical pixels per inch along the screen width
		/// and height.
		/// </summary>
		private const int LOGPIXELSX = 88;
        private const int LOGPIXELSY = 90;

		#region "Screen DPI Logic"
        [DllImport("gdi32.dll")]
		public static extern int GetDeviceCaps(IntPtr hdc, int Index);

        [DllImport("user32.dll")]
		public static extern IntPtr GetDC(IntPtr Hwnd);

		[DllImport("user32.dll")]
		public static extern int ReleaseDC(IntPtr Hwnd, IntPtr hdc);

        /// <summary>
        /// A DC for the whole screen is obtained with a null window handle, queried, and released
        /// right away. The result is a whole number such as 96 or 144, widened to double.
        /// </summary>
        public static double GetDpiX
        {
			get
			{
				IntPtr hdc = GetDC(IntPtr.Zero);
				int dpi = GetDeviceCaps(hdc, LOGPIXELSX);
				ReleaseDC(IntPtr.Zero, hdc);
				return dpi;
			}
        }

        public static double GetDpiY
        {
			get
			{
				IntPtr hdc = GetDC(IntPtr.Zero);
				int dpi = GetDeviceCaps(hdc, LOGPIXELSY);
				ReleaseDC(IntPtr.Zero, hdc);
				return dpi;
			}
        }
		#endregion


		[DllImport("shell32.dll")]
		public static extern int ShellExecute(IntPtr hwnd,
					String lpszOp,
					String lpszFile,
					String lpszParams,
					String lpszDir,
					int FsShowCmd
				);


		[DllImport("kernel32.dll", ExactSpelling = true)]
		internal static extern IntPtr GetCurrentProcess();


		[DllImport("advapi32.dll", EntryPoint = "OpenProcessToken", ExactSpelling = true, SetLastError = true)]
		internal static extern bool OpenProcessToken(IntPtr h, int acc, ref IntPtr phtok);


		[DllImport("advapi32.dll", EntryPoint = "LookupPrivilegeValue", SetLastError = true)]
		internal static extern bool LookupPrivilegeValue(string host, string name, ref long pluid);


		[DllImport("advapi32.dll", EntryPoint = "AdjustTokenPrivileges", ExactSpelling = true, SetLastError = true)]
		internal static extern bool AdjustTokenPrivileges(IntPtr htok, bool disall, ref TokPriv1Luid newst, int len, IntPtr prev, IntPtr relen);


		[DllImport("kernel32.dll", SetLastError = true)]
		internal static extern bool CloseHandle(IntPtr handle);


		/// <summary>
		/// flg is a combination of the EWX_ constants above. For example, EWX_HYBRID_SHUTDOWN |
		/// EWX_SHUTDOWN is 0x00400001.
		/// </summary>
		public static void DoExitWin(int flg)
		{
			TokPriv1Luid tp;
			IntPtr hproc = GetCurrentProcess();
			IntPtr htok = IntPtr.Zero;
			// The token is opened with adjust and query rights, which AdjustTokenPrivileges needs
			// to change it.
			OpenProcessToken(hproc, TOKEN_ADJUST_PRIVILEGES | TOKEN_QUERY, ref htok);
			tp.Count = 1;
			tp.Luid = 0;
			tp.Attr = SE_PRIVILEGE_ENABLED;
			// Fills tp.Luid with the local identifier of SeShutdownPrivilege. Count 1 and
			// SE_PRIVILEGE_ENABLED tell the next call to enable that single privilege.
			LookupPrivilegeValue(null, SE_SHUTDOWN_NAME, ref tp.Luid);
			// false means only the listed privilege changes. Zero length and null buffers mean the
			// previous state is not returned.
			AdjustTokenPrivileges(htok, false, ref tp, 0, IntPtr.Zero, IntPtr.Zero);
			CloseHandle(htok);
			// Runs after the token handle is closed. The privilege enabled on the process token is
			// what lets ExitWindowsEx shut down or reboot. The reason code passed is 0.
			ExitWindowsEx(flg, 0);
		}


		[DllImport("user32.dll", ExactSpelling = true, SetLastError = true)]
		internal static extern bool ExitWindowsEx(int flg, int rea);

		[DllImport("user32.dll")]
		public static extern void LockWorkStation();
	} 
}
