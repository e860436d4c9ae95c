/*
 * Carries the keyboard light handle found by the SMBIOS scan, or -1 when none is found.
 */
namespace Library
{
    public class WMI_BIOS_Info
    {
        public int KeyboardLightHandle
        {
            get;
            set;
        }

        public WMI_BIOS_Info()
        {
            KeyboardLightHandle = -1;
        }
    }
}
