using Unity_Common_Lib;
using Unity_Lite_Service.Classes.SocketCommunicator.Local_Server;
using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace Unity_Lite_Service
{
    public class RegistrationRequest
    {
        public RegistrationRequest(TcpClient client, string[] messages)
        {

            try
            {

                // Validate
                if (messages.Count() > 0)
                {
                    if (messages[0].Equals(Request_Data.RequestTypes.RequestRegistrationStatusMessageID, StringComparison.OrdinalIgnoreCase))
                    {
                        // Request Regisistration Status
                        this.RequestRegistrationStatus(client);

                    } else if (messages[0].Equals(Request_Data.RequestTypes.RequestRefreshRegistrationStatusMessageID, StringComparison.OrdinalIgnoreCase))
                    {
                        // Request Regisistration Refresh
                        this.RefreshRegistrationStatus(client);
                    }

                }//If validate


                
            }
            catch (Exception ex)
            {
                // handle error
                Log.WriteToLog("RegistrationRequest ERR: " + ex.Message, Log.LogType.ERROR, true);
            }


        }//





        private void RequestRegistrationStatus(TcpClient client)
        {

            try
            {
                // Get services current registration status and send to client
                bool registrationStatus = UnityController.UnitInfo.UnitRegistration.GetRegistrationStatus();
                
                // Send 
                RegistrationSend.SendRegistrationStatus(client, registrationStatus, false);
                RegistrationSend.SendRegistrationMessage(client, UnityController.UnitInfo.UnitRegistration.GetMessage(), false);


            }
            catch (Exception ex)
            {
                // handle error
                Log.WriteToLog("Unable to request for registration status: " + ex.Message, Log.LogType.ERROR, true);
            }



        }//sendStatus

        private void RefreshRegistrationStatus(TcpClient client)
        {

            try
            {
                // Register the unit
                UnityController.CommandManager.ExecuteCommand("post_info register_only", "", "", (success, result, type) => {
                    // Nothing to do here...
                });

                // Register status are sent to client via events

            }
            catch (Exception ex)
            {
                // handle error
                Log.WriteToLog("Unable to request for registration refresh: " + ex.Message, Log.LogType.ERROR, true);
            }
            


        }//RefreshRegistrationStatus

    }//RegistrationRequest
}//Namespace
