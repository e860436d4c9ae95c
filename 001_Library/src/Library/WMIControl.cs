/*
 * Controls a keyboard backlight through firmware WMI classes under root\WMI. GetBIOSSupport walks
 * the raw SMBIOS tables to find the one-byte keyboard light handle. Callers pass that handle to
 * SetKeyboardLightStatus or GetKeyboardLightStatus, which pack it into a request word for
 * WMISetDeviceStatus or WMIGetDeviceStatus. Those two look up the APGeAction instance through
 * GetInstance on every call and invoke its SetFunction or GetFunction method. WMI failures are
 * caught and come back as false, or for the scan as the handle found so far (-1 if none).
 */
using System;
using System.Linq;
using System.Management;

namespace Library
{
    public class WMIControl
    {
        /// <summary>
        /// The request word has the on or off code in the low bits and the handle in bits 8 to 15.
        /// Handle 5 gives 0x80002 | 0x500 = 0x80502 for on and 0x502 for off. A one-byte handle
        /// from GetBIOSSupport never reaches bit 16.
        /// </summary>
        public bool SetKeyboardLightStatus(int handle, bool bOn)
        {
            int Input = 0;

            // on
            if (bOn == true)
            {
                Input = 0x80002; // power on
            }
            else
            {
                Input = 0x2; // power off
            }

            // [HANDLE]
            Input = Input | (handle << 8);

            // 0x80002 = 控制電源, 0x2 = 關閉, 0x80002 = 開啟

            return WMISetDeviceStatus(Input);
        }

        /// <summary>
        /// Sends 0x80001 with the handle in bits 8 to 15, so handle 3 gives 0x80301. bOn is written
        /// only when true is returned.
        /// </summary>
        public bool GetKeyboardLightStatus(int handle, ref bool bOn)
        {
            int Input = 0;

            // Get KB status
            Input = 0x80001 | (handle << 8);

            long value = 0x0;
            bool returnResult = false;

            returnResult = WMIGetDeviceStatus(Input, ref value);

            // 需要判斷是否為anykey，如果不是KB device則會有不同的calling output
            int _AnykeyFlagMASK = 0x80000;
            // parse byte 1 - byte 2
            // byte 1 - KB light status
            // byte 2 - AnyKey
            if (!returnResult || (value & 0xFFFF) > 0)
            {
                // Reached when the call threw or any of the low 16 bits of the output is set, as
                // with output 0x80001.
                returnResult = false;
            }
            else
            {
                // Only bit 0x80000 decides the state: output 0x80000 means on and output 0 means
                // off.
                bOn = ((value & _AnykeyFlagMASK) > 0);

                returnResult = true;
            }

            return returnResult;
        }

        /// <summary>
        /// Any exception stops the scan silently and returns whatever handle has been set so far.
        /// </summary>
        public WMI_BIOS_Info GetBIOSSupport()
        {
            WMI_BIOS_Info value = new WMI_BIOS_Info();

            try
            {
                ManagementScope scope = null;
                ConnectionOptions options = null;
                options = new ConnectionOptions();
                options.Impersonation = ImpersonationLevel.Impersonate;
                options.EnablePrivileges = true;
                scope = new ManagementScope(@"\root\wmi", options);
                scope.Connect();
                WqlObjectQuery q = new WqlObjectQuery("select * from MSSMBios_RawSMBiosTables");
                ManagementObjectSearcher s = new ManagementObjectSearcher(scope, q);
                Int32 TableDataLength = 0;

                // The Size of the first non-null result bounds the walk below.
                foreach (ManagementObject m in s.Get())
                {
                    if (m != null)
                    {
                        TableDataLength = Convert.ToInt32(m.Properties["Size"].Value.ToString());
                        break;
                    }
                }
                if (TableDataLength > 0)
                {
                    byte[] sSMBIOSDataBuffer = new byte[TableDataLength];

                    // The query runs again for the bytes, and the array allocated above is
                    // replaced by the array WMI returns.
                    foreach (ManagementObject m in s.Get())
                    {
                        if (m != null)
                        {
                            sSMBIOSDataBuffer = m.Properties["SMBiosData"].Value as byte[];
                            break;
                        }
                    }
                    // Each pass drops one structure from the front of sSMBIOSDataBuffer, so the
                    // current structure always starts at index 0 with its formatted length at
                    // index 1. tblLength totals the bytes dropped.
                    int tblLength = 0;
                    while (tblLength < TableDataLength)
                    {
                        int j = 0;
                        byte structLength = sSMBIOSDataBuffer[1];
                        byte[] buffer = new byte[TableDataLength + 1];

                        Array.Copy(sSMBIOSDataBuffer, structLength, buffer, 0, TableDataLength - structLength);

                        // j counts string bytes up to the double zero. With no strings, both
                        // leading bytes are zero and j stays 0.
                        while (buffer[j] != 0x0 || buffer[j + 1] != 0x0)
                        {
                            j++;
                        }
                        // A formatted length of 24 with 10 string bytes advances 24 + 10 + 2 = 36.
                        tblLength = tblLength + structLength + j + 2;
                        // Array.Copy treats the overlapping ranges as if they were copied through
                        // a temporary buffer.
                        Array.Copy(sSMBIOSDataBuffer, structLength + j + 2, sSMBIOSDataBuffer, 0, TableDataLength - (structLength + j + 2));

                        if (0xAA == sSMBIOSDataBuffer[0])
                        {
                            // Four-byte elements (type, on-board flag, device type, handle) start
                            // at byte 14 and run until an element type of zero.
                            int elementOffset = 14;
                            while (true)
                            {
                                // element type
                                int elementType = sSMBIOSDataBuffer[elementOffset];
                                if (elementType == 0)
                                {
                                    break;
                                }

                                // is on board
                                int elementIsOnBoard = sSMBIOSDataBuffer[elementOffset + 1];
                                // PowerSource number
                                int deviceType = sSMBIOSDataBuffer[elementOffset + 2];
                                // handle
                                int deviceHandle = sSMBIOSDataBuffer[elementOffset + 3];

                                // type = 0x81~0x9F
                                if (((elementType >= 0x81) && (elementType <= 0x9F)) && (0x8 == deviceType))
                                {
                                    // The stored value is the element's handle byte. If several
                                    // elements match, the last one wins. If none match, the value
                                    // stays -1.
                                    value.KeyboardLightHandle = deviceHandle;
                                }

                                elementOffset = elementOffset + 4;
                            }
                        }
                    }
                }

                s.Dispose();
            }
            catch
            {
            }

            return value;
        }

        /// <summary>
        /// Parses uiOutput through its string form. iOut is written only if that parse succeeds,
        /// and any exception returns false.
        /// </summary>
        public bool WMIGetDeviceStatus(int input, ref long iOut)
        {
            try
            {

                ManagementObject m = GetInstance();

                InvokeMethodOptions options = new InvokeMethodOptions();

                ManagementBaseObject parameter = null;
                ManagementBaseObject result = null;
                parameter = m.GetMethodParameters("GetFunction");
                parameter.SetPropertyValue("uiInput", input);
                result = m.InvokeMethod("GetFunction", parameter, options);
                iOut = Convert.ToInt64(result["uiOutput"].ToString());

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Returns true only when uiOutput has zero low 16 bits and is not positive. Output 0
        /// passes, 0x10000 fails the second test, and any exception gives false.
        /// </summary>
        public bool WMISetDeviceStatus(long input)
        {
            try
            {
                ManagementObject m = GetInstance();
                InvokeMethodOptions options = new InvokeMethodOptions();

                ManagementBaseObject parameter = null;
                ManagementBaseObject result = null;

                parameter = m.GetMethodParameters("SetFunction");
                parameter.SetPropertyValue("uiInput", input);
                result = m.InvokeMethod("SetFunction", parameter, options);

                long retVal = Convert.ToInt64(result["uiOutput"].ToString());

                // KB Error
                if ((retVal & 0xFFFF) > 0)
                {
                    return false;
                }

                if (retVal > 0)
                {
                    return false;
                }

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Connects anew on each call and returns the first APGeAction instance with an
        /// InstanceName. If none has one, it returns the empty object made at the start. Errors
        /// propagate, and both callers call this inside try.
        /// </summary>
        private ManagementObject GetInstance()
        {
            ManagementObject attributeInstance = new ManagementObject();
            ConnectionOptions options = new ConnectionOptions();
            ManagementScope scope = new ManagementScope("\\root\\WMI", options);
            options.Impersonation = ImpersonationLevel.Impersonate;
            options.EnablePrivileges = true;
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

            return attributeInstance;
        }
    }
}
