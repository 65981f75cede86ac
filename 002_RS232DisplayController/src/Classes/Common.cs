/*
 * Static helpers that detect the host operating system and write text to a file, creating the
 * folder and the file when they are missing.
 */
using System;
using System.IO;

namespace RS232_Display_Controller.Classes
{
    class Common
    {
        #region OS Check

        /// <summary>
        /// From http://stackoverflow.com/questions/5116977/how-to-check-the-os-version-at-runtime-eg-windows-or-linux-without-using-a-con
        /// </summary>
        public static bool IsWindows
        {
            // True only for the three Windows platform IDs compared below.
            get
            {
                OperatingSystem os = Environment.OSVersion;
                return (os.Platform == PlatformID.Win32NT || os.Platform == PlatformID.WinCE || os.Platform == PlatformID.Win32S);
            }
        }
        public static bool IsLinux
        {
            get
            {
                // Compares the platform's integer value against three fixed values instead of
                // named PlatformID members.
                int p = (int)Environment.OSVersion.Platform;
                return (p == 4) || (p == 6) || (p == 128);
            }
        }
        #endregion

        #region Common
        /// <summary>
        /// With append false, an existing file is overwritten. Failures are printed to the console
        /// and swallowed, so callers cannot tell whether the write happened.
        /// </summary>
        public static void WriteTextToFile(string text, string path, bool append)
        {
            try
            {
                string dirPath = Path.GetDirectoryName(path);
                if (!Directory.Exists(dirPath))
                {
                    Directory.CreateDirectory(dirPath);
                }
                if (!File.Exists(path))
                {
                    // Creates the file empty and releases the handle at once, so the StreamWriter
                    // below can open it.
                    File.Create(path).Dispose();
                }
                using (StreamWriter fileWriter = new StreamWriter(path, append))
                {
                    fileWriter.Write(text);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Unable to write text to file.\nText:" + text + "\nPath:" + path + "\nERR: " + e.Message);
                return;
            }
        }
        #endregion
    }
}
