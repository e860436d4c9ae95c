/*
 * A command-line tool that sets the keyboard backlight or a battery value through firmware WMI
 * classes. Main reads a switch and a value. For -l on or -l off it first runs the SMBIOS scan for
 * the keyboard light handle, then sends the state through Library.WMIControl. For -b it sends a
 * number to the BatteryControl class. Logging is decided once at start-up from the registry; when
 * logging is off, the static log stays null and every LogWrite call does nothing.
 */
using System;
using System.Linq;
using System.Diagnostics.Contracts;
using System.Management;
using Library;
using Microsoft.Win32;

namespace WMIControl
{
    class Program
    {
        private const string HKEY_POWER_MANAGEMENT = @"SOFTWARE\OEM\Power Management";
        private static Log log;

        static void Main(string[] args)
        {
            // This must run first because the branches below log through the static log field.
            InitializeLog();

            // A missing switch or value exits with code 1, and an unknown switch falls through to exit.
            if (args.Length < 2)
            {
                Environment.ExitCode = 1;
            }
            else if (args[0] == "-l")
            {
                // A second argument other than on or off still runs the scan but sends nothing and
                // leaves the exit code at 0.
                Library.WMIControl wmiControl = new Library.WMIControl();
                // The BIOS table scan runs before either on or off. If no keyboard entry is found,
                // the handle stays -1, nothing is sent and the exit code is 1.
                WMI_BIOS_Info value = wmiControl.GetBIOSSupport();

                if (value.KeyboardLightHandle == -1)
                {
                    Environment.ExitCode = 1;
                }
                else if (args[1] == "on")
                {
                    Log.LogWrite(log, LogType.Info, "MainWindow", "KeyboardLightOn");
                    if (!wmiControl.SetKeyboardLightStatus(value.KeyboardLightHandle, true))
                    {
                        Environment.ExitCode = 1;
                    }
                }
                else if (args[1] == "off")
                {
                    Log.LogWrite(log, LogType.Info, "MainWindow", "KeyboardLightOff");
                    if (!wmiControl.SetKeyboardLightStatus(value.KeyboardLightHandle, false))
                    {
                        Environment.ExitCode = 1;
                    }
                }
            }
            else if (args[0] == "-b")
            {
                Log.LogWrite(log, LogType.Info, "MainWindow", "CriticalBatterySetting");

                // The exit code is not set from this call, because CriticalBatterySetting catches
                // its own WMI errors and only logs them.
                CriticalBatterySetting(Convert.ToInt32(args[1]));
            }

            // The process exits with the current ExitCode: 1 for a missing argument or a keyboard light
            // that could not be set.
            Environment.Exit(Environment.ExitCode);
        }

        /// <summary>
        /// The log is on when HKCU\SOFTWARE\OEM\Power Management\Log holds the value named after
        /// the assembly (WMIControl) equal to 1. There is no registry off Windows: the log stays off.
        /// </summary>
        private static void InitializeLog()
        {
            if (!OperatingSystem.IsWindows())
                return;

            // The simple assembly name is the text before the first comma of FullName. It names
            // both the registry value and the log file.
            string ProjectName = System.Reflection.Assembly.GetExecutingAssembly().FullName.Split(',')[0];
            // The log path is %PROGRAMDATA%\OEM\Power Management\Log\<user>_<name>.log, so each
            // user gets a separate file.
            string LogFileName = Environment.GetEnvironmentVariable("PROGRAMDATA")
                + @"\OEM\Power Management\Log\" + Environment.UserName + "_" + ProjectName + ".log";
            RegistryKey key = Registry.CurrentUser.OpenSubKey(HKEY_POWER_MANAGEMENT + @"\Log");
            if (key != null)
            {
                // Convert.ToInt32 turns a missing value (null) into 0, so logging stays off unless
                // the value is exactly 1.
                if (Convert.ToInt32(key.GetValue(ProjectName)) == 1)
                {
                    log = new Log(LogFileName, ProjectName);
                }
                key.Close();
            }
        }

        private static void KeyboardLightOn()
        {   
            KeyboardLightControl(0x88902);
        }

        private static void KeyboardLightOff()
        {
            KeyboardLightControl(0x8902);
        }

        private static void KeyboardLightControl(ulong input)
        {
            try
            {
                ManagementObject attributeInstance = new ManagementObject();
                ManagementScope scope = null;
                ConnectionOptions options = null;
                InvokeMethodOptions methodOptions = new InvokeMethodOptions();
                options = new ConnectionOptions();
                options.Impersonation = ImpersonationLevel.Impersonate;
                options.EnablePrivileges = true;
                scope = new ManagementScope("\\root\\WMI", options);
                scope.Connect();
                WqlObjectQuery q = new WqlObjectQuery("select * from APGeAction");
                ManagementObjectSearcher s = new ManagementObjectSearcher(scope, q);
                foreach (ManagementObject m in s.Get())
                {
                    if (m != null)
                    {
                        if (m["InstanceName"] != null)
                        {
                            attributeInstance = m;
                            break;
                        }
                    }
                }
                s.Dispose();

                if (attributeInstance != null)
                {

                    ManagementBaseObject attributeInput = null;

                    attributeInput = attributeInstance.GetMethodParameters("SetFunction");
                    attributeInput.SetPropertyValue("uiInput", input);
                    ManagementBaseObject result = attributeInstance.InvokeMethod("SetFunction",
                        attributeInput,
                        methodOptions);

                    Log.LogWrite(log, LogType.Info, "KeyboardLightControl", "Return code: " + result["uiOutput"].ToString());
                }
            }
            catch (Exception genEx)
            {
                Log.LogWrite(log, LogType.Info, "KeyboardLightControl", "Exception: " + genEx.Message);
            }
        }

        /// <summary>
        /// Finds the first BatteryControl instance with an InstanceName and calls
        /// GetBattInfoInterface. It passes index 176 and the value packed with 1 in the low byte,
        /// both as strings. The return code and any exception are only logged, at Info level.
        /// </summary>
        private static void CriticalBatterySetting(int value)
        {
            try
            {
                ManagementObject attributeInstance = new ManagementObject();
                ManagementScope scope = null;
                ConnectionOptions options = null;
                InvokeMethodOptions methodOptions = new InvokeMethodOptions();
                options = new ConnectionOptions();
                options.Impersonation = ImpersonationLevel.Impersonate;
                options.EnablePrivileges = true;
                scope = new ManagementScope("\\root\\WMI", options);
                scope.Connect();
                WqlObjectQuery q = new WqlObjectQuery("select * from BatteryControl");
                ManagementObjectSearcher s = new ManagementObjectSearcher(scope, q);
                foreach (ManagementObject m in s.Get())
                {
                    if (m != null)
                    {
                        if (m["InstanceName"] != null)
                        {
                            attributeInstance = m;
                            break;
                        }
                    }
                }
                s.Dispose();

                if (attributeInstance != null)
                {
                    ManagementBaseObject attributeInput = null;

                    attributeInput = attributeInstance.GetMethodParameters("GetBattInfoInterface");

                    // The value goes into bits 8 and up, so value 10 gives (10 << 8) | 1 = 2561
                    // (0xA01).
                    Int32 iInput = ((value << 8) | 0x01);
                    Log.LogWrite(log, LogType.Info, "BatterySetting", "iInput: " + iInput.ToString());
                    attributeInput.SetPropertyValue("uBatteryInfoIndex", "176");
                    attributeInput.SetPropertyValue("uBatteryNo", iInput.ToString());
                    ManagementBaseObject result = attributeInstance.InvokeMethod("GetBattInfoInterface",
                        attributeInput,
                        methodOptions);

                    Log.LogWrite(log, LogType.Info, "CriticalBatterySetting", "Return code: " + result["uReturn"].ToString());
                }
            }
            catch (Exception ex)
            {
                Log.LogWrite(log, LogType.Info, "CriticalBatterySetting", "Exception: " + ex.Message);
            }
        }
    }
}
