using Unity_Common_Lib;
using Unity_Lite_Service.Classes.SocketCommunicator.Local_Server;
using System;

namespace Unity_Lite_Service
{
    public class RegistrySend
    {
        public static void GetLocalUserStartupDataFromAgent()
        {

            try
            {
                // Construct Data In Array
                string[] contents = { Request_Data.RequestTypes.RegistryMessageID, Request_Data.RequestTypes.LocalUserStartupRegistryMessageID };
                string messageToSend = LocalOutgoingMessages.ParseOutgoingMessage(contents);

                LocalOutgoingMessages.WriteMessageToClient(null, messageToSend, true);

            }
            catch (Exception ex)
            {
                // handle error
                Log.WriteToLog("Unable to request for Local User registry data: " + ex.Message, Log.LogType.ERROR, true);
            }

        }//GetLocalUserStartupDataFromAgent

    }//RegistrySend
} //Namespace
