using System;
using System.Net.Sockets;
using Unity_Lite_Service.Classes.SocketCommunicator.Local_Server;
using Unity_Common_Lib;

namespace Unity_Lite_Service
{
    public class EnabledPlugins
    {
        public String name { get; set; }

        public EnabledPlugins()
        {

        }
    }

    public class PluginRemoteData
    {
        public String id { get; set; }
        public String name { get; set; }
        public bool hasInterface { get; set; }
        public bool active { get; set; }
        public String[] remoteFilepaths { get; set; }

        public PluginRemoteData()
        {

        }
    }

    public class PluginData
    {
        public String id { get; set; }
        public String name { get; set; }
        public bool hasInterface { get; set; }
        public bool active { get; set; }
        
        
        /// <summary>
        /// Holds the live plugin instance alongside its descriptive fields.
        /// </summary>
        public IPlugin pluginData { get; set; }

        public PluginData()
        {

        }
    }

    public class InterfaceSend
    {
        public static void SendTaskbarSetState(TcpClient client, bool taskbarState, bool forwardToGUI)
        {
            try
            {
                // Convert.ToString(bool) gives "True" or "False", so the receiver must parse that
                // casing.
                string state = Convert.ToString(taskbarState);
                // Element order is the interface message id, then the message type, then the
                // payload. ParseOutgoingMessage builds the wire string from that order.
                String[] elements = { Classes.SocketCommunicator.Local_Server.Request_Data.RequestTypes.InterfaceMessageID, Classes.SocketCommunicator.Local_Server.Request_Data.RequestTypes.TaskbarStateMessageID, state };
                String finalString = LocalOutgoingMessages.ParseOutgoingMessage(elements);
                LocalOutgoingMessages.WriteMessageToClient(client, finalString, forwardToGUI);
            }
            catch (Exception e)
            {
                Log.WriteToLog("Unable to send Set Taskbar State (Send) to client: " + e.Message, Log.LogType.ERROR, true);
            }
        }

        public static void TriggerRGB(TcpClient client, String arguments, bool forwardToGUI)
        {
            try
            {
                // The arguments are passed through unchanged as the payload, so the caller must
                // supply them already in the receiver's format.
                String[] elements = { Classes.SocketCommunicator.Local_Server.Request_Data.RequestTypes.InterfaceMessageID, Classes.SocketCommunicator.Local_Server.Request_Data.RequestTypes.RGBTriggerMessageID, arguments };
                String finalString = LocalOutgoingMessages.ParseOutgoingMessage(elements);
                LocalOutgoingMessages.WriteMessageToClient(client, finalString, forwardToGUI);
            }
            catch (Exception e)
            {
                Log.WriteToLog("Unable to send RGB Trigger to client: " + e.Message, Log.LogType.ERROR, true);
            }
        }
    }
}
