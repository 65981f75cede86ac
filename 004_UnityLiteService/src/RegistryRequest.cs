using Unity_Common_Lib;
using Unity_Lite_Service.Classes.SocketCommunicator.Local_Server;
using System;
using System.Linq;
using System.Net.Sockets;

namespace Unity_Lite_Service
{
    public class RegistryRequest
    {
        public RegistryRequest(TcpClient client, string[] messages)
        {

            try
            {

                // Validate
                if (messages.Count() > 0)
                {
                    if (messages[0].Equals(Request_Data.RequestTypes.AgentStartupRegistryMessageID, StringComparison.OrdinalIgnoreCase))
                    {
                        // Add or remove agent from startup
                        bool registryStatus = Convert.ToBoolean(messages[1]);
                        this.AgentRegistryChangesRequest(registryStatus);

                    } else if (messages[0].Equals(Request_Data.RequestTypes.LocalUserStartupRegistryMessageID, StringComparison.OrdinalIgnoreCase))
                    {
                        // Store local user startup data from agent
                        UnityController.RegistryUtils.regStartupLocalUser = messages[1];
                    }

                }//If validate

            }
            catch (Exception ex)
            {
                // handle error
                Log.WriteToLog("RegistryRequest ERR: " + ex.Message, Log.LogType.ERROR, true);
            }


        }//

        public void AgentRegistryChangesRequest(bool registryStatus)
        {

            try
            {
                if (registryStatus)
                {
                    StartupRegistry.AddUnityAgentToStartupRegistry();
                }
                else
                {
                    StartupRegistry.RemoveUnityAgentFromStartupRegistry();
                }
            }
            catch (Exception)
            {

            }

        }//AgentRegistryChangesRequest

    }//RegistryRequest
}//Namespace
