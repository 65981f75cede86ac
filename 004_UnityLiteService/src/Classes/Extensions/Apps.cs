/*
 * Makes sure the root apps directory exists, then copies every file from the "apps" folder beside
 * the running executable into it, replacing older copies.
 */
using System;
using System.IO;

namespace Unity_Lite_Service.Classes.Extensions
{
    public class Apps
    {
        /// <summary>
        /// The directory is created before copying because File.Copy into a missing directory
        /// fails. Anything that escapes either step is swallowed here.
        /// </summary>
        public Apps()
        {
            try
            {
                CreateAppsDirectory();
                CopyAllAppsToDataAppsDir();
            }
            catch (System.Exception)
            {
            }
        }

        private void CreateAppsDirectory()
        {
            try
            {
                if (!Directory.Exists(Config.RootAppsDirectory))
                {
                    Directory.CreateDirectory(Config.RootAppsDirectory);
                }
            }
            catch (System.Exception e)
            {
                Log.WriteToLog("Unable to create apps directory: " + e.Message, Log.LogType.ERROR, true);
            }
        }

        public void CopyAllAppsToDataAppsDir()
        {
            try
            {
                string executingDir = Common.GetExecutingDirectoryName();
                string sourceAppsDir = executingDir + Path.DirectorySeparatorChar + "apps" + Path.DirectorySeparatorChar;
                // Only files directly inside that folder are copied; subfolders are not searched.
                string[] appFiles = Directory.GetFiles(sourceAppsDir);

                foreach (string appFile in appFiles)
                {
                    string newAppFile = Path.Combine(Config.RootAppsDirectory, Path.GetFileName(appFile));
                    // Overwrite is on, so each construction refreshes the copies. One failed copy
                    // ends the loop and leaves the remaining files uncopied.
                    File.Copy(appFile, newAppFile, true);
                    Log.WriteToLog("Copied App: " + appFile + " to; " + newAppFile, Log.LogType.INFO, true);
                }
            }
            catch (Exception e)
            {
                Log.WriteToLog("Unable to copy all apps to directory " + Config.RootScriptsDirectory + ". ERR: " + e.Message, Log.LogType.ERROR, true);
            }
        }
    }
}
