/*
 * Sends "clear" and then "push" to a BroadSign player's telnet console on the local machine, and
 * reports the outcome as text. Execute is the command entry point. PushBroadSign runs the session
 * and turns each failure, thrown or detected, into a message string.
 */
using System;
using Unity_Lite_Service;

namespace Unity_Lite_Service
{
    class Command_BroadsignPush : Command
    {
        public Command_BroadsignPush()
        {
            name = "Force Broadsign to push request";
            keyword = "push";
            description = keyword + " - Force Broadsign to push request.";
            tooltip = "Sending BroadSign Trigger";
        }

        /// <summary>
        /// PushBroadSign catches its own exceptions, so an unreachable or misbehaving player still
        /// returns a message here and is reported as INFO. The ERROR path needs an exception to
        /// escape PushBroadSign.
        /// </summary>
        public override Unity_Common_Lib.LOG_TYPE Execute(string[] args, out string result, string ext, string replyTo = "")
        {
            try
            {
                result = PushBroadSign();
                return Unity_Common_Lib.LOG_TYPE.INFO;
            }
            catch (Exception ex)
            {
                result = ex.GetType().Name + " - " + ex.Message;
                Log.WriteToLog("Unable to execute Push BroadSign command:" + ex.Message, Log.LogType.ERROR, true);
            }
            return Unity_Common_Lib.LOG_TYPE.ERROR;
        }

        private static string PushBroadSign()
        {
            try
            {
                TelnetConnection tc = new TelnetConnection("127.0.0.1", 2323);


                if (tc.IsConnected)
                {
                    // The last non-blank character of the greeting must be a "$" or ">" prompt. An
                    // empty greeting makes Substring throw, and that ends up as "Unable to Push
                    // BroadSign: ...".
                    string s = tc.Read().TrimEnd();
                    s = s.Substring(s.Length - 1, 1);
                    if (s != "$" && s != ">")
                    {
                        return "Connection failed";
                    }
                    // Pending requests are cleared before pushing, and each reply is matched
                    // case-insensitively against its completion text.
                    tc.WriteLine("clear");
                    s = tc.Read();
                    if (!s.ToLower().Contains("clear requests command completed"))
                    {
                        return "Unable to clear existing requests";
                    }
                    tc.WriteLine("push");
                    s = tc.Read();
                    if (!s.ToLower().Contains("push requests command completed"))
                    {
                        return "Unable to push requests";
                    }
                }
                else
                {
                    return "Unable to connect to BroadSign Player";
                }
            }
            catch (Exception ex)
            {
                return "Unable to Push BroadSign: " + ex.Message;
            }
            return "BroadSign Pushed";
        }
    }

}
