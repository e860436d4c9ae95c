using System;
using System.Runtime.InteropServices;

namespace belmeVan
{
	//////////////////////////////////////////////////////////////////////////////
	// Windows functions, messages and power setting GUIDs used by belmeVan
	//////////////////////////////////////////////////////////////////////////////
	public class Win32Methods
	{
		#region "Screen DPI Logic"
		/// <summary>
		/// GetDeviceCaps index for horizontal pixels per logical inch.
		/// </summary>
		private const int LOGPIXELSX = 88;

		[DllImport("gdi32.dll")]
		public static extern int GetDeviceCaps(IntPtr hdc, int Index);

		[DllImport("user32.dll")]
		public static extern IntPtr GetDC(IntPtr Hwnd);

		[DllImport("user32.dll")]
		public static extern int ReleaseDC(IntPtr Hwnd, IntPtr hdc);

		/// <summary>
		/// System DPI of the screen: 96 at 100% scaling, 120 at 125%, 144 at 150% and 192 at 200%.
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
		#endregion

		#region "Windows"
		[DllImport("user32.dll")]
		public static extern bool ShowWindowAsync(IntPtr hWnd, int nCmdShow);

		[DllImport("user32.dll")]
		public static extern bool SetForegroundWindow(IntPtr hWnd);

		[DllImport("user32.dll")]
		public static extern IntPtr SetActiveWindow(IntPtr hWnd);

		/// <summary>
		/// Returns the window handle, or 0 when no window has that class and title.
		/// </summary>
		[DllImport("user32.dll", CharSet = CharSet.Unicode)]
		public static extern int FindWindow(string lpClassName, string lpWindowName);

		[DllImport("user32.dll")]
		public static extern void SwitchToThisWindow(IntPtr hWnd, int fAltTab);

		[DllImport("user32.dll")]
		public static extern bool PostMessage(int hWnd, int Msg, int wParam, int lParam);
		#endregion

		#region "Power schemes"
		[DllImport("powrprof.dll")]
		public static extern uint PowerReadACValueIndex(IntPtr RootPowerKey, ref Guid SchemeGuid, ref Guid SubGroupOfPowerSettingsGuid, ref Guid PowerSettingGuid, ref uint AcValueIndex);

		[DllImport("powrprof.dll")]
		public static extern uint PowerWriteACValueIndex(IntPtr RootPowerKey, ref Guid SchemeGuid, ref Guid SubGroupOfPowerSettingsGuid, ref Guid PowerSettingGuid, uint AcValueIndex);

		[DllImport("powrprof.dll")]
		public static extern uint PowerSetActiveScheme(IntPtr UserRootPowerKey, ref Guid SchemeGuid);

		[DllImport("powrprof.dll", EntryPoint = "PowerGetActiveScheme")]
		private static extern uint PowerGetActiveSchemePointer(IntPtr UserRootPowerKey, out IntPtr ActivePolicyGuid);

		[DllImport("kernel32.dll")]
		private static extern IntPtr LocalFree(IntPtr hMem);

		/// <summary>
		/// The API hands back a GUID that the caller frees: it is copied into ActivePolicyGuid and
		/// freed here.
		/// </summary>
		public static uint PowerGetActiveScheme(IntPtr UserRootPowerKey, ref Guid ActivePolicyGuid)
		{
			IntPtr pointer;
			uint result = PowerGetActiveSchemePointer(UserRootPowerKey, out pointer);
			if (result == 0)
			{
				ActivePolicyGuid = (Guid)Marshal.PtrToStructure(pointer, typeof(Guid));
				LocalFree(pointer);
			}
			return result;
		}
		#endregion

		#region "Power notifications"
		public const int WM_POWERBROADCAST = 0x0218;
		public const int PBT_APMSUSPEND = 0x0004;
		public const int PBT_APMRESUMESUSPEND = 0x0007;
		public const int PBT_POWERSETTINGCHANGE = 0x8013;

		[DllImport("user32.dll")]
		public static extern IntPtr RegisterPowerSettingNotification(IntPtr hRecipient, ref Guid PowerSettingGuid, int Flags);

		[DllImport("user32.dll")]
		public static extern bool UnregisterPowerSettingNotification(IntPtr Handle);

		/// <summary>
		/// The header of the lParam of PBT_POWERSETTINGCHANGE, 20 bytes; the data follows it.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct POWERBROADCAST_SETTING
		{
			public Guid PowerSetting;
			public uint DataLength;
		}

		/// <summary>
		/// What MessageProc copies out of a WM_POWERBROADCAST for OnPowerBroadcast.
		/// </summary>
		public struct my_POWERBROADCAST_SETTING
		{
			public IntPtr wParam;
			public Guid PowerSetting;
			public int PowerChangeData;
			public Guid PowerPlanGuid;
		}
		#endregion

		#region "Power setting and scheme GUIDs"
		public static Guid GUID_ACDC_POWER_SOURCE = new Guid("5D3E9A59-E9D5-4B00-A6BD-FF34FF516548");
		public static Guid GUID_BATTERY_PERCENTAGE_REMAINING = new Guid("A7AD8041-B45A-4CAE-87A3-EECBB468A9E1");
		public static Guid GUID_MONITOR_POWER_ON = new Guid("02731015-4510-4526-99E6-E5A17EBD1AEA");
		public static Guid GUID_ACTIVE_POWERSCHEME = new Guid("31F9F286-5084-42FE-B720-2B0264993763");
		public static Guid GUID_VIDEO_SUBGROUP = new Guid("7516B95F-F776-4464-8C53-06167F40CC99");
		public static Guid GUID_VIDEO_POWERDOWN_TIMEOUT = new Guid("3C0BC021-C8A8-4E07-A973-6B14CBCB2B7E");
		public static Guid GUID_MAX_POWER_SAVINGS = new Guid("A1841308-3541-4FAB-BC81-F71556F20B4A");
		public static Guid GUID_MIN_POWER_SAVINGS = new Guid("8C5E7FDA-E8BF-4A96-9A85-A6E23A8C635C");
		public static Guid GUID_TYPICAL_POWER_SAVINGS = new Guid("381B4222-F694-41F0-9685-FF5BB260DF2E");

		// This suite's own two plans.
		public static Guid GUID_MAXIMUM_PERFORMANCE = new Guid("6B2E6C39-0D4E-4F8A-9B51-3C7A2E81D940");
		public static Guid GUID_POWER_SAVER = new Guid("C4F1A7D2-58B3-4E69-A0C8-91D2F6E3B157");
		#endregion
	}

	#region "Shell and device types"
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
	public struct SHFILEINFOW
	{
		public IntPtr hIcon;
		public int iIcon;
		public uint dwAttributes;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
		public string szDisplayName;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
		public string szTypeName;
	}

	[Flags]
	public enum FileAttributesFlags : uint
	{
		FILE_ATTRIBUTE_NORMAL = 0x00000080
	}

	[Flags]
	public enum ShellFileInfoFlags : uint
	{
		SHGFI_ICON = 0x000000100,
		SHGFI_DISPLAYNAME = 0x000000200,
		SHGFI_TYPENAME = 0x000000400
	}

	/// <summary>
	/// Why a device removal was refused; Ok (the SDK's PNP_VetoTypeUnknown) when it was not.
	/// </summary>
	public enum PNP_VETO_TYPE
	{
		Ok = 0,
		LegacyDevice = 1,
		PendingClose = 2,
		WindowsApp = 3,
		WindowsService = 4,
		OutstandingOpen = 5,
		Device = 6,
		Driver = 7,
		IllegalDeviceRequest = 8,
		InsufficientPower = 9,
		NonDisableable = 10,
		LegacyDriver = 11,
		InsufficientRights = 12,
		AlreadyRemoved = 13
	}
	#endregion
}
