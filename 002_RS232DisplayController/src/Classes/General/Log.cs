/*
 * Appends timestamped lines to one text file per local calendar date under the service's logs
 * folder. Any write failure is printed to the console instead of being thrown.
 */
using System;
using System.IO;
using UnityConfig;


namespace RS232_Display_Controller.Classes.General
{
    public class Log
    {
        public enum LogType
        {
            TRACE,
            INFO,
            WARNING,
            ERROR,
            SUCCESS
        }

        /// <summary>
        /// Each call joins this with the local date in yyyy-MM-dd form plus .txt to name that day's
        /// file.
        /// </summary>
        public static string LOG_DIRECTORY_PATH = ConfigPaths.ServiceRootPath + "logs" + Path.DirectorySeparatorChar;

        public static void WriteToLog(string text, LogType lType)
        {
            try
            {
                String strDate = DateTime.Now.ToString("yyyy-MM-dd");

                String filePath = LOG_DIRECTORY_PATH + strDate + ".txt";

                String strLine = "";

                // only add new line between last line and current one if file already exists
                if (File.Exists(filePath))
                {
                    strLine += Environment.NewLine;
                }

                // DateTime.Now.ToString() uses the current culture's format, so the layout of the
                // stamp depends on machine settings.
                strLine += DateTime.Now.ToString() + " - " + text;

                Common.WriteTextToFile(strLine, filePath, true);
            }
            catch (Exception e)
            {
                Console.WriteLine("Unable to Write To Log. ERR: " + e.Message);
            }
        }
    }
}
