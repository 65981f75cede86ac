using System;
using System.IO;

namespace Unity_Lite_Service
{
    /// <summary>
    /// Copies the shared scripts shipped beside the exe (the top-level files of scripts/, such as
    /// unity_agent_username.sh) into Config.RootScriptsDirectory when constructed.
    /// </summary>
    public class Scripts
    {
        public Scripts()
        {
            try
            {
                Directory.CreateDirectory(Config.RootScriptsDirectory);
                foreach (string scriptFile in Directory.GetFiles(Path.Combine(Common.GetExecutingDirectoryName(), "scripts")))
                {
                    File.Copy(scriptFile, Path.Combine(Config.RootScriptsDirectory, Path.GetFileName(scriptFile)), true);
                }
            }
            catch (Exception ex)
            {
                Log.WriteToLog("Scripts() ERR: " + ex.Message, Log.LogType.ERROR, true);
            }
        }
    }
}
