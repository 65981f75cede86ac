using System;
using System.Diagnostics;
using System.Threading.Tasks;

namespace Unity_Lite_Service
{
    /// <summary>
    /// Runs programs, shell scripts and shell commands and hands back their output. The capture
    /// itself is the screenshot service's Processes (stdout lines, then stderr lines; "" when the
    /// program cannot be started).
    /// </summary>
    public class Processes
    {
        /// <summary>
        /// What a run gave back: Message is its output, never null.
        /// </summary>
        public class ProcessResponse
        {
            public string Message = string.Empty;
        }

        /// <summary>
        /// Runs file with args and waits for its output. The third parameter is accepted for the
        /// callers' signature only: every caller passes "" and nothing gives it a use.
        /// </summary>
        public static ProcessResponse ExecuteProcessWithResponse(string file, string args, string unused)
        {
            ProcessResponse response = new ProcessResponse();
            try
            {
                response.Message = Unity_Screenshot_Service.Classes.General.Processes.ExecuteProcessWithResponse(file, args) ?? string.Empty;
            }
            catch (Exception ex)
            {
                Log.WriteException(ex, "Unable to execute process " + file);
            }
            return response;
        }

        /// <summary>
        /// Runs the shipped script (the linux or mac scripts folder + script + ".sh") with bash.
        /// </summary>
        public static ProcessResponse ExecuteBashScriptWithResponse(string script, string args = "")
        {
            string arguments = ScriptCallWrapper(script);
            if (!string.IsNullOrEmpty(args))
            {
                arguments += " " + args;
            }
            return ExecuteProcessWithResponse("/bin/bash", arguments, "");
        }

        /// <summary>
        /// Runs command with bash -c, so pipes and quotes in it work as in a shell.
        /// </summary>
        public static ProcessResponse ExecuteBashCommandWithResponse(string command)
        {
            // Inside the double quotes only \ and " need escaping for the argument splitter.
            string escaped = (command ?? "").Replace("\\", "\\\\").Replace("\"", "\\\"");
            return ExecuteProcessWithResponse("/bin/bash", "-c \"" + escaped + "\"", "");
        }

        /// <summary>
        /// The quoted path of a shipped script, as the argument string for /bin/bash; for example
        /// "read_pelreria_data" gives "(scripts folder)/linux/read_pelreria_data.sh" in quotes.
        /// </summary>
        public static string ScriptCallWrapper(string script)
        {
            string directory = Config.RootScriptsDirectoryLinux;
            try
            {
                if (UnityController.getInstance().OS.Equals(Common.OS_Type.mac))
                {
                    directory = Config.RootScriptsDirectoryMacOS;
                }
            }
            catch (Exception ex)
            {
                Log.WriteException(ex, "Unable to get the OS for script " + script);
            }
            return "\"" + directory + script + ".sh\"";
        }

        /// <summary>
        /// Windows only: runs exe with args, waits up to timeoutSeconds for it to exit and gives
        /// its output (stdout, then stderr). It runs in the service's own session:
        /// tokenProcessName and desktop name the session a caller wants it in ("explorer" /
        /// "default" for the logged-on user, "winlogon" / "winlogon" for the logon screen) and
        /// are only logged. False, with output "", elsewhere, on a timeout or on failure.
        /// </summary>
        public bool StartProcessWaitForExitAndOutputResultWinOnly(string exe, string args, out string output, int timeoutSeconds, string tokenProcessName, string desktop, bool hidden)
        {
            output = string.Empty;
            if (!Common.IsWindows)
            {
                return false;
            }
            try
            {
                Log.WriteToLog("Running " + exe + " " + args + " (session of " + tokenProcessName + ", desktop " + desktop + ")", Log.LogType.TRACE);
                using (Process process = new Process())
                {
                    process.StartInfo.FileName = exe;
                    process.StartInfo.Arguments = args;
                    process.StartInfo.UseShellExecute = false;
                    process.StartInfo.RedirectStandardOutput = true;
                    process.StartInfo.RedirectStandardError = true;
                    process.StartInfo.CreateNoWindow = hidden;
                    process.Start();

                    Task<string> stdout = process.StandardOutput.ReadToEndAsync();
                    Task<string> stderr = process.StandardError.ReadToEndAsync();
                    if (!process.WaitForExit(Math.Max(timeoutSeconds, 1) * 1000))
                    {
                        try { process.Kill(); } catch (Exception) { }
                        Log.WriteToLog("Process " + exe + " did not exit within " + timeoutSeconds + " s", Log.LogType.ERROR, true);
                        return false;
                    }
                    process.WaitForExit();

                    output = stdout.Result.Trim();
                    string errors = stderr.Result.Trim();
                    if (errors != "")
                    {
                        output = output == "" ? errors : output + Environment.NewLine + errors;
                    }
                    return true;
                }
            }
            catch (Exception ex)
            {
                Log.WriteException(ex, "Unable to run process " + exe);
            }
            return false;
        }
    }
}
