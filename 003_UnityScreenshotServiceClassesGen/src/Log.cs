/*
 * Appends timestamped text to a log file under the service data directory, one file per local
 * calendar day, and reports write failures to the console instead of throwing.
 */
using System;
using System.IO;

using UnityConfig;

namespace Unity_Screenshot_Service.Classes.General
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
        
        public static string LOG_DIRECTORY_PATH = ConfigPaths.ServiceDataDirectory + "Logs" + Path.DirectorySeparatorChar;

        private System.Threading.Timer clearLogTimer;
        private int clearLogInterval = 43200;

        public static void WriteToLog(string text, LogType lType = LogType.INFO)
        {
            try
            {
                // The day-month-year name starts a new file at each local midnight.
                string date = DateTime.Now.ToString("dd-MM-yyyy");               
                string logFilePath = LOG_DIRECTORY_PATH + date + ".txt";

                string logText = "";
                // A separator goes in only when the file already exists, so a new day's file
                // starts without a blank line.
                if (File.Exists(logFilePath))
                    logText += Environment.NewLine;
  
                logText += DateTime.Now + " - " + text;
                Common.WriteTextToFile(logText, logFilePath, true);
            }
            catch (Exception ex)
            {
                // Swallowing the exception keeps logging from ever failing its caller.
                Console.WriteLine("Unable to Write To Log (Screenshot Service). ERR: " + ex.Message);
            }
        }
    }
}
