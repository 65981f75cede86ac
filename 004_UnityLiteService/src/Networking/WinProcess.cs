using System;
using System.Diagnostics;

namespace Unity_Lite_Service.Networking
{
    /// <summary>
    /// Windows process checks.
    /// </summary>
    public static class WinProcess
    {
        /// <summary>
        /// True when a user is logged on to Windows, that is when a desktop shell (explorer.exe)
        /// runs. False when none runs or the process list cannot be read.
        /// </summary>
        public static bool IsUserLoggedOn()
        {
            try
            {
                Process[] shells = Process.GetProcessesByName("explorer");
                bool loggedOn = shells.Length > 0;
                foreach (Process shell in shells)
                {
                    shell.Dispose();
                }
                return loggedOn;
            }
            catch (Exception ex)
            {
                Log.WriteException(ex, "Unable to check for a logged on user");
            }
            return false;
        }
    }
}
