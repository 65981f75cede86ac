/*
 * Reads Flash Player version strings from the registry, checking the WOW6432Node key before the
 * native key and turning any exception into an empty string.
 */
using System;
using System.Windows;

namespace Unity_Lite_Service
{
    class Flash
    {
        public static string GetFlashVersion()
        {
            try
            {
                string sFlashVersion = RegistryUtils.ReadSZ("CurrentVersion",
                        @"SOFTWARE\WOW6432Node\Macromedia\FlashPlayer\");
                // The native key is tried only when the WOW6432Node read gives null or empty.
                if (String.IsNullOrEmpty(sFlashVersion))
                    sFlashVersion = RegistryUtils.ReadSZ("CurrentVersion",
                        @"SOFTWARE\Macromedia\FlashPlayer\");

                sFlashVersion = sFlashVersion.Replace(',', '.');

                return sFlashVersion;
            }
            catch (Exception)
            {
            }
            return "";
        }

        public static string GetFlashActiveXVersion()
        {
            try
            {
                string sFlashVersion = RegistryUtils.ReadSZ("Version",
                        @"SOFTWARE\WOW6432Node\Macromedia\FlashPlayerActiveX\");
                if (String.IsNullOrEmpty(sFlashVersion))
                    sFlashVersion = RegistryUtils.ReadSZ("Version",
                        @"SOFTWARE\Macromedia\FlashPlayerActiveX\");

                // Returned without comma conversion, so a null from both reads is passed through.
                return sFlashVersion;
            }
            catch (Exception)
            {
            }
            return "";
        }
    }
}
