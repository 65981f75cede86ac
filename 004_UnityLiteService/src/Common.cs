using System;
using System.IO;
using System.Reflection;

namespace Unity_Lite_Service
{
    class Common : RS232_Display_Controller.Classes.Common
    {
        public enum OS_Type
        {
            windows,
            mac,
            linux
        }

        public static string GetExecutingDirectoryName()
        {
            return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        }

        /// <summary>
        /// Replaces the file's contents with data. Failures are logged, never thrown.
        /// </summary>
        public static void SaveDataToFile(string data, string path)
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, data);
            }
            catch (Exception ex)
            {
                Log.WriteException(ex, "Unable to save data to " + path);
            }
        }
    }
}
