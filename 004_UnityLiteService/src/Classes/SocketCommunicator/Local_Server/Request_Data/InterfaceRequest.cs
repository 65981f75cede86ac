using System;
using System.Linq;
using System.Net.Sockets;
using System.Threading;

namespace Unity_Lite_Service.Classes.SocketCommunicator.Local_Server.Request_Data
{
    /// <summary>
    /// Takes the agent's answers to interface triggers, from within its constructor like
    /// NetworkRequest. The RGB answer mirrors InterfaceSend.TriggerRGB:
    /// "interface|request-rgb|&lt;true/false or 1/0&gt;|&lt;text&gt;". Exceptions are logged and never
    /// escape.
    /// </summary>
    class InterfaceRequest
    {
        public InterfaceRequest(TcpClient client, string[] messages)
        {
            try
            {
                if (messages.Count() > 0)
                {
                    if (messages[0].Equals(RequestTypes.RGBResponseMessageID, StringComparison.OrdinalIgnoreCase))
                    {
                        RGBResponse(messages.Skip(1).ToArray());
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteToLog("InterfaceRequest ERR: " + ex.Message, Log.LogType.ERROR, true);
            }
        }
        private void RGBResponse(string[] fields)
        {
            try
            {
                // A missing or unreadable result counts as a failure; the text may itself hold
                // '|', so the remaining fields are joined back.
                string result = (fields.Length > 0) ? fields[0].Trim() : "";
                Command_RGB.RGBResponseResult = result == "1" || result.Equals("true", StringComparison.OrdinalIgnoreCase);
                Command_RGB.RGBResponseResultText = (fields.Length > 1) ? String.Join("|", fields.Skip(1)) : "";
            }
            catch (Exception ex)
            {
                Log.WriteToLog("Unable to read RGB response: " + ex.Message, Log.LogType.ERROR, true);
            }
            // Set last, and always, so Command_RGB's waiting task sees the values above and never
            // waits out its timeout on an answer that did arrive.
            Volatile.Write(ref Command_RGB.RGBCallback, true);
        }
    }
}
