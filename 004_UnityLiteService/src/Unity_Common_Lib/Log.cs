using System;
using System.IO;
using UnityConfig;

namespace Unity_Common_Lib
{
    /// <summary>
    /// The service's daily log file, LOG_DIRECTORY_PATH + "log" + yyyyMMdd + ".txt", one entry a line.
    /// Never throws.
    /// </summary>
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

        public static string LOG_DIRECTORY_PATH = ConfigPaths.ServiceRootPath + "logs" + Path.DirectorySeparatorChar;

        private static bool verbose = false;
        private static readonly object fileLock = new object();

        public static void WriteToLog(string text, LogType type, bool forwardToGUI = false)
        {
            try
            {
                if (type == LogType.TRACE && !verbose) return;
                string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " - " + type + " - " + text;
                lock (fileLock)
                {
                    Directory.CreateDirectory(LOG_DIRECTORY_PATH);
                    File.AppendAllText(LOG_DIRECTORY_PATH + "log" + DateTime.Now.ToString("yyyyMMdd") + ".txt", line + "\n");
                }
                if (forwardToGUI)
                    Unity_Lite_Service.LogSend.SendLog(null, text, type.ToString(), true);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Unable to Write To Log. ERR: " + ex.Message);
            }
        }

        public static void WriteException(Exception ex, string message)
        {
            WriteToLog(message + " ERR: " + ex?.Message, LogType.ERROR, true);
        }

        public static void WriteInfo(string message)
        {
            WriteToLog(message, LogType.INFO, true);
        }

        public static void WriteWarning(string message)
        {
            WriteToLog(message, LogType.WARNING, true);
        }

        public static void WriteSucess(string message)
        {
            WriteToLog(message, LogType.SUCCESS, true);
        }

        public static void EnabledVerbose()
        {
            verbose = true;
        }

        public static void DisableVerbose()
        {
            verbose = false;
        }
    }
}
