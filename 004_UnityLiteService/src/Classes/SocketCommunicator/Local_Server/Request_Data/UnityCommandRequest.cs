using System;
using System.Linq;
using System.Net.Sockets;

namespace Unity_Lite_Service.Classes.SocketCommunicator.Local_Server.Request_Data
{
    /// <summary>
    /// Runs one command line from the agent through CommandManager and answers the requesting
    /// client with the result as a log line. All work starts in the constructor; the command itself
    /// runs on CommandManager's thread. Exceptions are logged and never escape.
    /// </summary>
    class UnityCommandRequest
    {
        public UnityCommandRequest(TcpClient client, string[] messages)
        {
            try
            {
                if (messages.Count() > 0)
                {
                    // The whole message is the command line; a '|' inside it was split off by
                    // LocalMessageReceived, so the fields are joined back.
                    RequestUnityCommand(client, String.Join("|", messages));
                }
            }
            catch (Exception ex)
            {
                Log.WriteToLog("UnityCommandRequest ERR: " + ex.Message, Log.LogType.ERROR, true);
            }
        }
        private void RequestUnityCommand(TcpClient client, string line)
        {
            try
            {
                UnityController.CommandManager.ExecuteCommand(line, "", "", (success, result, type) =>
                    LogSend.SendLog(client, result, type.ToString(), false));
            }
            catch (Exception ex)
            {
                Log.WriteToLog("Unable to request for unity command: " + ex.Message, Log.LogType.ERROR, true);
            }
        }
    }
}
