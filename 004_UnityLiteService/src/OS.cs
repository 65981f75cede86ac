/*
 * Collects operating-system identity details (name, version, build, edition, product ID) and login
 * state for whichever platform the UnityController singleton reports. On Windows each value is
 * read on demand from the registry key SOFTWARE\Microsoft\Windows NT\CurrentVersion under
 * LocalMachine. On mac and linux the constructor runs the os_info script once, parses its
 * key/value lines into a dictionary, and the getters look values up there. The constructor also
 * starts a timer that checks every second whether a user is logged on. Every getter catches its
 * own exceptions, logs them, and returns an empty string (or false), so callers never see a throw.
 */
using System;
using System.Collections.Generic;
using System.Security.Principal;
using System.Threading;
using Unity_Common_Lib;
using Unity_Lite_Service.Networking;

namespace Unity_Lite_Service {
    public class OS
    {
        
        /// <summary>
        /// Both paths are built by plain concatenation, so each configured scripts directory has to
        /// end with its own path separator for these to name a file inside it.
        /// </summary>
        private static string OS_INFO_LINUX = Config.RootScriptsDirectoryLinux + "os_info.sh";
        private static string OS_INFO_MACOSX = Config.RootScriptsDirectoryMacOS + "os.sh";

        /// <summary>
        /// Stays null on Windows, on unknown platforms, or if the script call throws before
        /// allocation; a lookup on null then throws inside a getter and becomes an empty string.
        /// </summary>
        private Dictionary<string, string> _osInfo = null;

        //Checks for a user to be logged in
        private Timer _osLoginTimer = null;

        /// <summary>
        /// Parsing runs before the timer starts, so the dictionary is built before the first login
        /// check; any exception here is swallowed, so construction never fails.
        /// </summary>
        public OS() {
            try
            {
                ParseOSInfo();
                //Check to see if User Logged On
                _osLoginTimer = new Timer(OSLoginCallback);
                // The due time of 0 fires the first check at once, but the callback switches the
                // timer to one-shot, so after that each run schedules the next rather than firing
                // on a fixed period.
                _osLoginTimer.Change(0, 1000);
            }
            catch (Exception)
            {
 
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread; the login check sits in its own try so a failure there
        /// cannot stop the rescheduling below.
        /// </summary>
        private void OSLoginCallback(Object param)
        {
            try{
                if(IsUserLoggedOn()){
                }
            }
            catch (Exception)
            {

            }
            if(_osLoginTimer != null){
                // A 1000 ms due time with period -1 (Timeout.Infinite) fires exactly once more, so
                // checks never overlap even when a check takes longer than a second.
                _osLoginTimer.Change(1000, -1);
            }
        }
        
        private void ParseOSInfo() {
            try {
                // Windows needs no parsing because every Windows value is read from the registry
                // when asked for.
                switch ((Common.OS_Type)UnityController.getInstance().OS) {
                    case Common.OS_Type.windows:
                        break;
                    case Common.OS_Type.mac:
                        ParseOSInfoMacOS();
                        break;
                    case Common.OS_Type.linux:
                        ParseOSInfoLinux();
                        break;
                    default:
                        break;
                }

            } catch (Exception e) {

                Unity_Common_Lib.Log.WriteException(e, "Unable to parse OS Info...");
            }
        }

        /// <summary>
        /// Splits the script output into lines and each line at ':', keeping the trimmed first two
        /// pieces; "ProductName: Sample OS" gives key "ProductName" and value "Sample OS".
        /// </summary>
        private void ParseOSInfoMacOS() {

            string response = string.Empty;
            response = Processes.ExecuteBashScriptWithResponse("os_info", "").Message;
            _osInfo = new Dictionary<string, string>();

            string[] items = response.Split(new string[] { "\n" }, StringSplitOptions.None);

            foreach (string item in items) {
                // Text after a second ':' is dropped, since only pieces 0 and 1 are kept.
                string[] os_info = item.Split(new string[] { ":" }, StringSplitOptions.None);
                try { 
                  // A line with no ':' (such as the empty piece after a trailing newline) throws
                  // IndexOutOfRangeException, and a repeated key throws ArgumentException that
                  // keeps the first value; both are logged and the loop goes on.
                  _osInfo.Add(os_info[0].Trim(), os_info[1].Trim());
                } catch (Exception e) {
                    Unity_Common_Lib.Log.WriteException(e, "Failed to parse os info line...");
                }
            }
        }

        /// <summary>
        /// Same flow as the mac parser but splits on '='; PRETTY_NAME="Some Linux" gives key
        /// PRETTY_NAME with the quotes kept in the value, "\"Some Linux\"".
        /// </summary>
        private void ParseOSInfoLinux() {

            string response = string.Empty;
            response = Processes.ExecuteBashScriptWithResponse("os_info", "").Message;
            _osInfo = new Dictionary<string, string>();

            string[] items = response.Split(new string[] { "\n" }, StringSplitOptions.None);


            foreach (string item in items) {
                // Text after a second '=' is dropped, since only pieces 0 and 1 are kept.
                string[] os_info = item.Split(new string[] { "=" }, StringSplitOptions.None);
                try {
                    _osInfo.Add(os_info[0].Trim(), os_info[1].Trim());
                } catch (Exception e) {
                    Unity_Common_Lib.Log.WriteException(e, "Failed to parse os info line...");
                }
            }
        }

        /// <summary>
        /// Windows reads CurrentVersion, mac uses ProductVersion and linux VERSION_ID from the
        /// parsed dictionary; a missing key throws KeyNotFoundException, which is logged and turns
        /// into an empty string.
        /// </summary>
        public string OSVersion() {
            try
            {
                switch ((Common.OS_Type)UnityController.getInstance().OS)
                {
                    case Common.OS_Type.windows:
                        return RegistryUtils.Read("CurrentVersion", @"SOFTWARE\Microsoft\Windows NT\CurrentVersion",Microsoft.Win32.Registry.LocalMachine);
                    case Common.OS_Type.mac:
                        return _osInfo["ProductVersion"];
                    case Common.OS_Type.linux:
                        // Returned exactly as parsed; only OSName strips double quotes.
                        return _osInfo["VERSION_ID"];
                    default:
                        break;
                }

            }
            catch (Exception e)
            {

                Unity_Common_Lib.Log.WriteException(e, "Unable to get OS Version...");

            }
            return string.Empty;
        }

        /// <summary>
        /// Only Windows has a source for this value; mac, linux and unknown platforms fall through
        /// to the empty string.
        /// </summary>
        public string OSBuildLab() {
            try {
                switch ((Common.OS_Type)UnityController.getInstance().OS) {
                    case Common.OS_Type.windows:
                        return RegistryUtils.Read("BuildLab", @"SOFTWARE\Microsoft\Windows NT\CurrentVersion", Microsoft.Win32.Registry.LocalMachine);
                    case Common.OS_Type.mac:
                        break;
                    case Common.OS_Type.linux:
                        break;
                    default:
                        break;
                }

            }
            catch (Exception e)
            {

                Unity_Common_Lib.Log.WriteException(e, "Unable to get OS BuildLab...");

            }
            return string.Empty;
        }


        /// <summary>
        /// Windows-only like OSBuildLab: other platforms break out of the switch and get an empty
        /// string.
        /// </summary>
        public string OSCSDVersion()
        {
            try
            {
                switch ((Common.OS_Type)UnityController.getInstance().OS)
                {
                    case Common.OS_Type.windows:
                        return RegistryUtils.Read("CSDVersion",@"SOFTWARE\Microsoft\Windows NT\CurrentVersion", Microsoft.Win32.Registry.LocalMachine);
                    case Common.OS_Type.mac:
                        break;
                    case Common.OS_Type.linux:
                        break;
                    default:
                        break;
                }

            }
            catch (Exception e)
            {

                Unity_Common_Lib.Log.WriteException(e, "Unable to get OS CSDVersion...");

            }
            return string.Empty;
        }

        /// <summary>
        /// Mac reads BuildVersion from the dictionary; linux has no build entry here and returns an
        /// empty string.
        /// </summary>
        public string OSBuild() {
            try {
                switch ((Common.OS_Type)UnityController.getInstance().OS) {
                    case Common.OS_Type.windows:
                        return RegistryUtils.Read("CurrentBuild", @"SOFTWARE\Microsoft\Windows NT\CurrentVersion", Microsoft.Win32.Registry.LocalMachine);
                    case Common.OS_Type.mac:
                        return _osInfo["BuildVersion"];
                    case Common.OS_Type.linux:
                        break;
                    default:
                        break;
                }

            } catch (Exception e) {

                Unity_Common_Lib.Log.WriteException(e, "Unable to get OS Build...");
            }
            return string.Empty;
        }

        /// <summary>
        /// Windows-only; the EditionID registry value is returned, every other platform gets an
        /// empty string.
        /// </summary>
        public string OSEdition()
        {
            try
            {
                switch ((Common.OS_Type)UnityController.getInstance().OS)
                {
                    case Common.OS_Type.windows:
                        return RegistryUtils.Read("EditionID", @"SOFTWARE\Microsoft\Windows NT\CurrentVersion", Microsoft.Win32.Registry.LocalMachine);
                    case Common.OS_Type.mac:
                        break;
                    case Common.OS_Type.linux:
                        break;
                    default:
                        break;
                }

            }
            catch (Exception e)
            {

                Unity_Common_Lib.Log.WriteException(e, "Unable to get OS Edition...");

            }
            return string.Empty;
        }

        /// <summary>
        /// Windows-only; the ProductID registry value is returned, every other platform gets an
        /// empty string.
        /// </summary>
        public string OSProductID()
        {
            try
            {
                switch ((Common.OS_Type)UnityController.getInstance().OS)
                {
                    case Common.OS_Type.windows:
                        return RegistryUtils.Read("ProductID", @"SOFTWARE\Microsoft\Windows NT\CurrentVersion", Microsoft.Win32.Registry.LocalMachine);
                    case Common.OS_Type.mac:
                        break;
                    case Common.OS_Type.linux:
                        break;
                    default:
                        break;
                }

            }
            catch (Exception e)
            {

                Unity_Common_Lib.Log.WriteException(e, "Unable to get OS Product ID...");

            }
            return string.Empty;
        }

        /// <summary>
        /// Windows reads ProductName from the registry; mac and linux look up their own keys and
        /// remove every double quote, so "\"Some Linux\"" becomes "Some Linux".
        /// </summary>
        public string OSName() {
            try
            {

                switch ((Common.OS_Type)UnityController.getInstance().OS)
                {
                    case Common.OS_Type.windows:
                        return RegistryUtils.Read("ProductName", @"SOFTWARE\Microsoft\Windows NT\CurrentVersion", Microsoft.Win32.Registry.LocalMachine);
                    case Common.OS_Type.mac:
                        return _osInfo["ProductName"].Replace("\"", "");
                    case Common.OS_Type.linux:
                        return _osInfo["PRETTY_NAME"].Replace("\"", "");
                    default:
                        break;
                }

            } catch (Exception e) {

                // Unlike the other getters, this logs only the exception message through
                // WriteToLog rather than WriteException.
                Unity_Common_Lib.Log.WriteToLog("Unable to get OS Name: " + e.Message, Unity_Common_Lib.Log.LogType.ERROR, true);
            }
            return string.Empty;
        }

        /// <summary>
        /// Static, so it runs without an instance; the timer callback in this class calls it.
        /// Unknown platforms and any exception give false.
        /// </summary>
        public static Boolean IsUserLoggedOn()
        {
            try
            {
                string response;

                switch ((Common.OS_Type)UnityController.getInstance().OS)
                {

                    case Common.OS_Type.windows:
                        return WinProcess.IsUserLoggedOn();
                    case Common.OS_Type.mac:
                       // who
                        response = Processes.ExecuteBashCommandWithResponse("who").Message;
                        // IsNullOrWhiteSpace already covers the empty case; any non-blank output
                        // from who, meaning at least one session, counts as logged on.
                        if (!String.IsNullOrEmpty(response) && !String.IsNullOrWhiteSpace(response))
                        {
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    case Common.OS_Type.linux:
                        // who | awk 'NR==1{print $1}'
                        response = Processes.ExecuteBashCommandWithResponse("who | awk 'NR==1{print $1}'").Message;
                        if (!String.IsNullOrEmpty(response) && !String.IsNullOrWhiteSpace(response))
                        {
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    default:
                        break;
                }

            }
            catch (Exception e)
            {
                Unity_Common_Lib.Log.WriteException(e, "Error Checking user is logged in...");
            }
            return false;
        }

        public static string GetLoggedInUsername()
        {
            // Starts empty so that Windows, unknown platforms and a thrown script call all return
            // an empty string.
            String Whoami="";
            try
            {
                switch ((Common.OS_Type)UnityController.getInstance().OS)
                {
                    case Common.OS_Type.windows:
                        break;
                    case Common.OS_Type.mac:
                        // Mac and linux both run the same logged_in_username script and log its
                        // raw output before returning it.
                        Whoami = Processes.ExecuteBashScriptWithResponse("logged_in_username", "").Message;
                        Log.WriteToLog("Username (response): " + Whoami, Log.LogType.INFO, true);
                        break;
                    case Common.OS_Type.linux:
                        Whoami = Processes.ExecuteBashScriptWithResponse("logged_in_username", "").Message;
                        Log.WriteToLog("Username (response): " + Whoami, Log.LogType.INFO, true);
                        break;
                    default:
                        break;
                }

            }
            catch (Exception e)
            {
                Unity_Common_Lib.Log.WriteException(e, "Error Getting Username...");
            }
            // Output that is only whitespace is turned into an empty string; other output is
            // returned as-is, without trimming.
            return (String.IsNullOrEmpty(Whoami) || String.IsNullOrWhiteSpace(Whoami) ? String.Empty : Whoami);
        }
        /// <summary>
        /// No platform switch: it always runs the unity_agent_username.sh script through sh from
        /// the common scripts directory.
        /// </summary>
        public static string GetUsernameAssociatedWithAgentProcess()
        {
            try
            {
                string whoami = Processes.ExecuteProcessWithResponse("sh", Config.RootScriptsDirectory + "unity_agent_username.sh","").Message;
                Log.WriteToLog("Username associated with Agent Process: " + whoami, Log.LogType.INFO, true);
                // Blank or whitespace-only output, like a thrown error, yields an empty string;
                // other output is returned untrimmed.
                if (String.IsNullOrEmpty(whoami) || String.IsNullOrWhiteSpace(whoami))
                    return string.Empty;
                return whoami; 
                
            }
            catch (Exception e)
            {
                Unity_Common_Lib.Log.WriteException(e, "Error Could not get Agent Process User");
            }
            return string.Empty;
        }

    }

}
