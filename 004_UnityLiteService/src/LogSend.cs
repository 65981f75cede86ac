using Unity_Common_Lib;
using Unity_Lite_Service.Classes.SocketCommunicator.Local_Server;
using System;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace Unity_Lite_Service
{
    public class LogSend
    {
        public static void SendLog(TcpClient client, string logText, string logType, bool forwardToGUI)
        {

            try
            {
                // Construct Data In Array
                string[] contents = { Request_Data.RequestTypes.LogMessageID, Request_Data.RequestTypes.LogOutputGUIMessageID, logText, logType };

                // Parse Contents
                string messageToSend = LocalOutgoingMessages.ParseOutgoingMessage(contents);

                // Send to client
                LocalOutgoingMessages.WriteMessageToClient(client, messageToSend, forwardToGUI);

            }
            catch (Exception ex)
            {
                // handle error
                Log.WriteToLog("Unable to send Log to local client: " + ex.Message, Log.LogType.ERROR, true);
            }



        }//sendStatus
    }//LogSend
}//namespace
