// Stand-in for the notebook firmware behind WMI's root\wmi: the classes MSSMBios_RawSMBiosTables,
// APGeAction and BatteryControl. Its state lives in one folder, WMI_STUB_DIR (default: the temp
// folder's wmi-stub), as plain files, so each run of a program sees what the last one left:
//   smbios.bin   the raw SMBIOS table that MSSMBios_RawSMBiosTables serves (no instance without it)
//   devices.txt  "<handle> <device bits>" per device that APGeAction.SetFunction set, in hex
//   battery.txt  the last BatteryControl.GetBattInfoInterface call's index and battery number
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace System.Management
{
    internal static class Firmware
    {
        public const string StateFolderVariable = "WMI_STUB_DIR";
        private const string InstanceName = @"ACPI\PNP0C14\0_0";
        private const uint FUNCTION_GET = 1;
        private const uint FUNCTION_SET = 2;
        private const uint ERROR_UNSUPPORTED_FUNCTION = 0xFF;

        private static string Folder
        {
            get
            {
                string folder = Environment.GetEnvironmentVariable(StateFolderVariable);
                if (string.IsNullOrEmpty(folder))
                {
                    folder = Path.Combine(Path.GetTempPath(), "wmi-stub");
                }
                Directory.CreateDirectory(folder);
                return folder;
            }
        }

        private static string DevicesFile
        {
            get { return Path.Combine(Folder, "devices.txt"); }
        }

        public static List<ManagementObject> Instances(string className)
        {
            List<ManagementObject> instances = new List<ManagementObject>();
            ManagementObject instance;
            switch (className.ToLowerInvariant())
            {
                case "mssmbios_rawsmbiostables":
                    string table = Path.Combine(Folder, "smbios.bin");
                    if (File.Exists(table))
                    {
                        byte[] data = File.ReadAllBytes(table);
                        instance = new ManagementObject("MSSMBios_RawSMBiosTables", "InstanceName", "Size", "SMBiosData");
                        instance.values["Size"] = (uint)data.Length;
                        instance.values["SMBiosData"] = data;
                        instances.Add(instance);
                    }
                    return instances;
                case "apgeaction":
                    instance = new ManagementObject("APGeAction", "InstanceName");
                    break;
                case "batterycontrol":
                    instance = new ManagementObject("BatteryControl", "InstanceName");
                    break;
                default:
                    return instances;
            }
            instance.values["InstanceName"] = InstanceName;
            instances.Add(instance);
            return instances;
        }

        /// <summary>
        /// The method's input parameter names; throws for an object bound to no instance or a
        /// method its class lacks.
        /// </summary>
        public static string[] Method(string className, string methodName)
        {
            switch (className + "." + methodName)
            {
                case "APGeAction.SetFunction":
                case "APGeAction.GetFunction":
                    return new[] { "uiInput" };
                case "BatteryControl.GetBattInfoInterface":
                    return new[] { "uBatteryInfoIndex", "uBatteryNo" };
            }
            if (className == null)
            {
                throw new InvalidOperationException("The object is not bound to a WMI instance.");
            }
            throw new InvalidOperationException("Method not found: " + className + "." + methodName);
        }

        public static ManagementBaseObject Invoke(string className, string methodName, ManagementBaseObject inParameters)
        {
            if (className == "BatteryControl")
            {
                uint index = Convert.ToUInt32(inParameters["uBatteryInfoIndex"], CultureInfo.InvariantCulture);
                uint number = Convert.ToUInt32(inParameters["uBatteryNo"], CultureInfo.InvariantCulture);
                File.WriteAllText(Path.Combine(Folder, "battery.txt"), "uBatteryInfoIndex " + index + "\nuBatteryNo " + number + "\n");
                return Result("uReturn", 0u);
            }

            // uiInput: bits 0-7 the function, bits 8-15 the device handle, bits 16-31 the device bits.
            uint input = (uint)(Convert.ToInt64(inParameters["uiInput"], CultureInfo.InvariantCulture) & 0xFFFFFFFF);
            uint function = input & 0xFF;
            uint handle = (input >> 8) & 0xFF;
            SortedDictionary<uint, uint> devices = ReadDevices();
            if (function == FUNCTION_SET)
            {
                devices[handle] = input >> 16;
                File.WriteAllLines(DevicesFile, devices.Select(d => string.Format("0x{0:X2} 0x{1:X4}", d.Key, d.Value)));
                return Result("uiOutput", 0u);
            }
            if (function == FUNCTION_GET)
            {
                devices.TryGetValue(handle, out uint bits);
                return Result("uiOutput", bits << 16);
            }
            return Result("uiOutput", ERROR_UNSUPPORTED_FUNCTION);
        }

        private static SortedDictionary<uint, uint> ReadDevices()
        {
            SortedDictionary<uint, uint> devices = new SortedDictionary<uint, uint>();
            if (File.Exists(DevicesFile))
            {
                foreach (string line in File.ReadAllLines(DevicesFile))
                {
                    string[] parts = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                    if (parts.Length == 2)
                    {
                        devices[Convert.ToUInt32(parts[0], 16)] = Convert.ToUInt32(parts[1], 16);
                    }
                }
            }
            return devices;
        }

        private static ManagementBaseObject Result(string name, uint value)
        {
            ManagementBaseObject result = new ManagementBaseObject(name);
            result.values[name] = value;
            return result;
        }
    }
}
