using Unity_Common_Lib;
using Unity_Lite_Service.Classes.SocketCommunicator.Local_Server;
using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace Unity_Lite_Service
{
    public class PluginsRequest
    {
        public PluginsRequest(TcpClient client, string[] messages)
        {

            try
            {

                // Validate
                if (messages.Count() > 0)
                {
                    if (messages[0].Equals(Request_Data.RequestTypes.RequestAvailablePluginsMessageID, StringComparison.OrdinalIgnoreCase))
                    {
                        // Request Available Plugins
                        this.RequestAvailablePlugins(client);

                    }else if (messages[0].Equals(Request_Data.RequestTypes.RequestPluginUpdateMessageID, StringComparison.OrdinalIgnoreCase))
                    {
                        // Request Plugins Update
                        Log.WriteToLog("Update Plugins", Log.LogType.INFO, true);
                        this.RequestUpdatedPlugins(client, messages.Skip(1).ToArray());

                    } else if (messages[0].Equals(Request_Data.RequestTypes.RequestPluginDeleteMessageID, StringComparison.OrdinalIgnoreCase))
                    {
                        // Delete Plugin
                        Log.WriteToLog("Delete Plugin: " + messages[1], Log.LogType.INFO, true);
                        UnityController.PluginManager.DeletePlugin(messages[1]);

                    }




                }//If validate


                
            }
            catch (Exception ex)
            {
                // handle error
                Log.WriteToLog("RegistrationRequest ERR: " + ex.Message, Log.LogType.ERROR, true);
            }


        }//

        private void RequestAvailablePlugins(TcpClient client)
        {

            try
            {
                // Request for available plugins
                PluginsSend.SendLoadedPluginsList(client, false);

            }
            catch (Exception ex)
            {
                // handle error
                Log.WriteToLog("Unable to request for available plugins: " + ex.Message, Log.LogType.ERROR, true);
            }



        }//sendStatus

        private void RequestUpdatedPlugins(TcpClient client, string[] plugins)
        {

            try
            {

                for (int i = 0; i < plugins.Count(); i++)
                {
                    string p = plugins[i];
                    string[] plugin = p.Split(',');

                    Log.WriteToLog("Plugin"
                                    +", Name: " + plugin[0] 
                                    +", Version: " + plugin[1]
                                    +", Enabled: " + plugin[2], Log.LogType.INFO, false);

                    string name = plugin[0];
                    bool status = Convert.ToBoolean(plugin[2]);

                    UnityController.PluginManager.UpdateStatusPlugin(name, status);

                }

            }
            catch (Exception ex)
            {
                // handle error
                Log.WriteToLog("Unable to update plugins (PluginsRequest): " + ex.Message, Log.LogType.ERROR, true);
            }



        }//sendStatus

    }//PluginsRequest
}//Namespace
