/*
 * Returns relative pack URIs for four notebook icons, choosing an image folder by screen DPI. The
 * DPI is read once, when the class initializes. Each getter picks the suffix "_120" for 120 to 143
 * and "_144" for 144 and up, so 192 also uses "_144"; below 120, the base folder is used.
 */
using System;

namespace belmeVan
{
    public static class ICON_TYPE
    {
        /// <summary>
        /// Shared by all getters and only ever set to the same suffix, since currentDPI does not
        /// change after initialization.
        /// </summary>
        private static String DPIDir = "";
        private static double currentDPI = Win32Methods.GetDpiX;

        public static String CloseIcon
        {
            get
            {
                if (currentDPI >= 120d && currentDPI < 144d)
                    DPIDir = "_120";
                else if (currentDPI >= 144d)
                    DPIDir = "_144";
                return ("/belmeVan;component/Images" + DPIDir + "/Notebook/btn/close03/btn_close03_n.png");
            }
        }

        public static String EjectIcon
        {
            get
            {
                if (currentDPI >= 120d && currentDPI < 144d)
                    DPIDir = "_120";
                else if (currentDPI >= 144d)
                    DPIDir = "_144";
                return ("/belmeVan;component/Images" + DPIDir + "/Notebook/btn/eject/btn_eject01_n.png");
            }
        }

        public static String RedIcon
        {
            get
            {
                if (currentDPI >= 120d && currentDPI < 144d)
                    DPIDir = "_120";
                else if (currentDPI >= 144d)
                    DPIDir = "_144";
                return ("/belmeVan;component/Images" + DPIDir + "/Notebook/light_red.png");
            }
        }

        public static String YellowIcon
        {
            get
            {
                if (currentDPI >= 120d && currentDPI < 144d)
                    DPIDir = "_120";
                else if (currentDPI >= 144d)
                    DPIDir = "_144";
                return ("/belmeVan;component/Images" + DPIDir + "/Notebook/light_orange.png");
            }
        }
    }
}
