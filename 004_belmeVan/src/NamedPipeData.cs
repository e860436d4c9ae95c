using System;
using System.Runtime.InteropServices;

namespace belmeVan
{
    /// <summary>
    /// Commands sent to the ePowerSvc service on its command pipe.
    /// </summary>
    public enum SERVICECOMMAND
    {
        EPWERPARSER_START,
        PROCESS_CLOSE
    }

    /// <summary>
    /// One command to the service, sent as its bytes: Command, then Value (for PROCESS_CLOSE the
    /// program's main window handle).
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct NAMEDPIPE_INFODATA
    {
        public Int32 Command;
        public Int32 Value;
    }

    /// <summary>
    /// The service's battery status answer; only its size is used.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct BATTERY_STATUS_INFO
    {
    }
}
