#region

using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using Unity_Common_Lib;

#endregion

namespace Unity_Lite_Service
{
    /// <summary>
    /// Sends a trigger by running the BroadSign trigger binary. args[0] is the trigger, and the
    /// optional args[1] is the duration passed as -d.
    /// </summary>
    internal class Command_BroadsignTrigger : Command
    {
        private static readonly string BroadsignTriggerWin64Exe = @"C:\Program Files\BroadSign\bsp\bin\trigger.exe";
        private static readonly string BroadsignTriggerWin32Exe = @"C:\Program Files (x86)\BroadSign\bsp\bin\trigger.exe";
        private static readonly string BroadsignTriggerLinux = @"/opt/broadsign/suite/bsp/bin/bsp";

        public Command_BroadsignTrigger()
        {
            name = "Send trigger to a BroadSign Player";
            keyword = "b_trigger";
            description = keyword + " trigger [duration] - Send a trigger to a BroadSign player. Duration is in ms and defaults to no duration.";
            tooltip = "Sending BroadSign Trigger";
        }

        public override LOG_TYPE Execute(string[] args, out string result, string ext, string replyTo = "")
        {
            try
            {
                // Empty args throws here, and the catch turns it into an ERROR that names the
                // exception type.
                var trigger = args[0];
                string duration = null;
                if (args.Length > 1)
                    duration = args[1];


                // This stays empty on mac, or when neither Windows path exists, so File.Exists
                // below fails and the not-installed error is returned.
                var broadsignBinary = "";
                switch (UnityController.getInstance().OS)
                {
                    case Common.OS_Type.windows:
                        // The 64-bit install path is tried before the x86 one.
                        if (File.Exists(BroadsignTriggerWin64Exe))
                            broadsignBinary = BroadsignTriggerWin64Exe;
                        else if (File.Exists(BroadsignTriggerWin32Exe))
                            broadsignBinary = BroadsignTriggerWin32Exe;
                        break;

                    case Common.OS_Type.mac:
                        Log.WriteToLog("ERROR broadsign is not compatable with the MacOSX platform!", Log.LogType.ERROR);
                        break;

                    case Common.OS_Type.linux:
                        broadsignBinary = BroadsignTriggerLinux;
                        break;
                }

                if (File.Exists(broadsignBinary))
                {
                    // Both values are quoted so that spaces or quotes inside them stay a single
                    // argument.
                    var processInfo = new ProcessStartInfo(broadsignBinary, QuoteArgument(trigger) + " -s UNITY-TRIGGER -r 1" + (duration != null ? " -d " + QuoteArgument(duration) : ""));
                    processInfo.CreateNoWindow = true;
                    processInfo.RedirectStandardOutput = true;
                    // This must be false for standard output redirection to work.
                    processInfo.UseShellExecute = false;
                    processInfo.WindowStyle = ProcessWindowStyle.Hidden;

                    var process = new Process();
                    process.StartInfo = processInfo;
                    process.Start();
                    var stdOut = process.StandardOutput;
                    // This blocks until the binary closes its output, with no timeout.
                    var response = stdOut.ReadToEnd();
                    result = "Trigger \"" + trigger + "\" sent, response: " + response;

                    return LOG_TYPE.INFO;
                }

                result = "BroadSign does not appear to be installed, cannot send trigger";
                return LOG_TYPE.ERROR;
            }
            catch (Exception ex)
            {
                result = ex.GetType().Name + " - " + ex.Message;
                Log.WriteToLog("Error Triggering BroadSign: " + ex.Message, Log.LogType.ERROR);
                return LOG_TYPE.ERROR;
            }
        }

        /// <summary>
        /// Quotes a value by the Windows command-line parsing rules. Backslashes stay literal
        /// unless they come before a quote or the closing quote, where they are doubled. Example:
        /// a\"b becomes "a\\\"b", dir\ becomes "dir\\", and null becomes "".
        /// </summary>
        private static string QuoteArgument(string value)
        {
            var quoted = new StringBuilder("\"");
            var backslashes = 0;
            foreach (var c in value ?? "")
            {
                if (c == '\\')
                {
                    backslashes++;
                    continue;
                }

                // The backslashes are doubled and one more is added, so the quote is taken as a
                // literal character.
                if (c == '"')
                    quoted.Append('\\', backslashes * 2 + 1);
                else
                    quoted.Append('\\', backslashes);
                quoted.Append(c);
                backslashes = 0;
            }

            // Trailing backslashes are doubled so the closing quote is not escaped.
            quoted.Append('\\', backslashes * 2);
            return quoted.Append('"').ToString();
        }
    }
}
