using Unity_Common_Lib;
using Unity_Lite_Service.Classes.SocketCommunicator.Local_Server;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace Unity_Lite_Service
{
    public class PluginsSend
    {

        public static void SendLoadedPluginsList(TcpClient client, bool forwardToGUI)
        {

            try
            {
                // Send list of loaded plugins
                List<IPlugin> list = UnityController.PluginManager.GetLoadedPlugins();
                List<String> temp = new List<string>();


                // add message id
                temp.Add(Request_Data.RequestTypes.PluginsMessageID);
                temp.Add(Request_Data.RequestTypes.RequestAvailablePluginsMessageID);

                // add plugins to message
                for(int i=0; i<list.Count; i++)
                {
                    IPlugin tempP = list[i];
                    string name = tempP.name;
                    string version = tempP.version;
                    bool enabled = tempP.enabled;

                    string plugin = name + "," + version + "," + enabled;
                    temp.Add(plugin);
                }

                string messageToSend = LocalOutgoingMessages.ParseOutgoingMessage(temp.ToArray());
                LocalOutgoingMessages.WriteMessageToClient(client, messageToSend, forwardToGUI);

            }
            catch (Exception ex)
            {
                // handle error
                Log.WriteToLog("Unable to send loaded plugins list to client: " + ex.Message, Log.LogType.ERROR, true);
            }

        }//SendRegistrationStatus


    }//OutgoingMsgs
} //Namespace
