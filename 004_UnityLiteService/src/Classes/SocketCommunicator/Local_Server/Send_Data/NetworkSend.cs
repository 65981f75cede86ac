using System;
using System.Net.Sockets;
using Unity_Lite_Service.Classes.SocketCommunicator.Local_Server.Request_Data;

namespace Unity_Lite_Service.Classes.SocketCommunicator.Local_Server.Send_Data
{
    /// <summary>
    /// Builds Network replies of three fields: the Network type ID, the request ID, and the value.
    /// Each method logs failures instead of throwing.
    /// </summary>
    class NetworkSend
    {
        /// <summary>
        /// The address is sent as given. This method does not check or reformat it.
        /// </summary>
        public static void SendLocalIP(TcpClient client, string ip, bool forwardToGUI)
        {
            try
            {
                string[] message = { RequestTypes.NetworkMessageID, RequestTypes.RequestLocalIPMessageID, ip };
                string parsedmessage = LocalOutgoingMessages.ParseOutgoingMessage(message);
                LocalOutgoingMessages.WriteMessageToClient(client, parsedmessage, forwardToGUI);
            }
            catch (Exception ex)
            {
                Log.WriteToLog("Unable to send local ip to client: " + ex.Message, Log.LogType.ERROR, true);
            }
        }

        public static void SendExternalIP(TcpClient client, string ip, bool forwardToGUI)
        {
            try
            {
                // Same shape as the local address reply, but uses the external address request ID
                // so the client can tell the two apart.
                string[] message = { RequestTypes.NetworkMessageID, RequestTypes.RequestExternalIPMessageID, ip };
                string parsedmessage = LocalOutgoingMessages.ParseOutgoingMessage(message);
                LocalOutgoingMessages.WriteMessageToClient(client, parsedmessage, forwardToGUI);
            }
            catch (Exception ex)
            {
                Log.WriteToLog("Unable to send local ip to client: " + ex.Message, Log.LogType.ERROR, true);
            }
        }

        public static void SendNetworkStatus(TcpClient client, bool networkstatus, bool forwardToGUI)
        {
            try
            {
                // Encoded as 1 or 0, e.g. false gives "0", matching the central and RS232 status
                // replies.
                int status = (networkstatus == true) ? 1 : 0;

                string[] message = { RequestTypes.NetworkMessageID, RequestTypes.RequestNetworkStatusMessageID, status.ToString() };
                string parsedmessage = LocalOutgoingMessages.ParseOutgoingMessage(message);
                LocalOutgoingMessages.WriteMessageToClient(client, parsedmessage, forwardToGUI);
            }
            catch (Exception ex)
            {
                Log.WriteToLog("Unable to send local ip to client: " + ex.Message, Log.LogType.ERROR, true);
            }
        }
    }
}
