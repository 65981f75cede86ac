using Unity_Common_Lib;
using Unity_Lite_Service.Classes.SocketCommunicator.Local_Server;
using System;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace Unity_Lite_Service
{
    public class RegistrationSend
    {
        public static void SendRegistrationStatus( TcpClient client, bool status, bool forwardToGUI)
        {

            try
            {
                // Construct Data In Array
                string boolAsStr = Convert.ToString(status);
                string[] contents = { Request_Data.RequestTypes.RegistrationMessageID, Request_Data.RequestTypes.RequestRegistrationStatusMessageID, boolAsStr };
                string messageToSend = LocalOutgoingMessages.ParseOutgoingMessage(contents);

                LocalOutgoingMessages.WriteMessageToClient(client, messageToSend, forwardToGUI);

            }
            catch (Exception ex)
            {
                // handle error
                Log.WriteToLog("Unable to send registration status to client: " + ex.Message, Log.LogType.ERROR, false);
            }

        }//SendRegistrationStatus

        public static void SendRegistrationMessage(TcpClient client, string message, bool forwardToGUI)
        {

            try
            {
                // Construct Data In Array
                string[] contents = { Request_Data.RequestTypes.RegistrationMessageID, Request_Data.RequestTypes.RequestRegistrationMessageMessageID, message };
                string messageToSend = LocalOutgoingMessages.ParseOutgoingMessage(contents);

                LocalOutgoingMessages.WriteMessageToClient(client, messageToSend, forwardToGUI);

            }
            catch (Exception ex)
            {
                // handle error
                Log.WriteToLog("Unable to send registration status to client: " + ex.Message, Log.LogType.ERROR, false);
            }



        }//SendRegistrationStatus


    }//OutgoingMsgs
} //Namespace
