using System;
using System.Net.Sockets;
using Unity_Lite_Service.Classes.SocketCommunicator.Local_Server.Request_Data;

namespace Unity_Lite_Service.Classes.SocketCommunicator.Local_Server.Send_Data
{
    /// <summary>
    /// Builds Connectivity replies of three fields: the Connectivity type ID, the request ID, and
    /// the value. Failures are logged, not thrown.
    /// </summary>
    class ConnectivitySend
    {
        public static void SendCentralStatus(TcpClient client, bool status, bool forwardToGUI)
        {
            try
            {
                // Encoded as 1 or 0, e.g. true gives "1".
                int activeConnection = (status == true) ? 1 : 0;

                string[] message = {
                    RequestTypes.ConnectivityMessageID,
                    RequestTypes.RequestCentralStatusMessageID,
                    activeConnection.ToString()
                };
                string parsedmessage = LocalOutgoingMessages.ParseOutgoingMessage(message);
                LocalOutgoingMessages.WriteMessageToClient(client, parsedmessage, forwardToGUI);
            }
            catch (Exception ex)
            {
                Log.WriteToLog("Unable to request for central status: " + ex.Message, Log.LogType.ERROR, true);
            }
        }

        public static void SendRS232Status(TcpClient client, bool forwardToGUI)
        {
            try
            {
                bool rs232Connected = false;

                // The serial link is checked when the reply is built. Any status other than
                // CONNECTED is sent as 0.
                SerialManager.SerialStatus status = UnityController.RS232Interface.SerialManager.CheckSerial();
                if (status == SerialManager.SerialStatus.CONNECTED)
                {
                    rs232Connected = true;
                }

                int activeConnection = (rs232Connected == true) ? 1 : 0;

                string[] message = {
                    RequestTypes.ConnectivityMessageID,
                    RequestTypes.RequestRS232StatusMessageID,
                    activeConnection.ToString()
                };
                string parsedmessage = LocalOutgoingMessages.ParseOutgoingMessage(message);
                LocalOutgoingMessages.WriteMessageToClient(client, parsedmessage, forwardToGUI);
            }
            catch (Exception ex)
            {
                Log.WriteToLog("Unable to request for central status: " + ex.Message, Log.LogType.ERROR, true);
            }
        }

        public static void SendSerialPortsAvailable(TcpClient client, string[] serialPorts, bool forwardToGUI)
        {
            try
            {
                // Port names are comma-joined, e.g. {"COM1","COM3"} gives "COM1,COM3". An empty
                // array gives "". A null array throws and ends in the catch.
                string[] message = {
                    RequestTypes.ConnectivityMessageID,
                    RequestTypes.RequestSerialPortsAvailabilityMessageID,
                    String.Join(",", serialPorts)
                };
                string parsedmessage = LocalOutgoingMessages.ParseOutgoingMessage(message);
                LocalOutgoingMessages.WriteMessageToClient(client, parsedmessage, forwardToGUI);
            }
            catch (Exception ex)
            {
                Log.WriteToLog("Unable to send serial ports availability data to client: " + ex.Message, Log.LogType.ERROR, true);
            }
        }

        public static void SendWriteToRS232CommunicationsLog(TcpClient client, string message, bool forwardToGUI)
        {
            try
            {
                // The log text is sent as given as the third field.
                string[] messagedata = {
                    RequestTypes.ConnectivityMessageID,
                    RequestTypes.RequestWriteRS232LogMessageID,
                    message
                };
                string parsedmessage = LocalOutgoingMessages.ParseOutgoingMessage(messagedata);
                LocalOutgoingMessages.WriteMessageToClient(client, parsedmessage, forwardToGUI);
            }
            catch (Exception ex)
            {
                Log.WriteToLog("Unable to send serial ports availability data to client: " + ex.Message, Log.LogType.ERROR, true);
            }
        }

        public static void SendServiceStateRequest(TcpClient client, bool forwardToGUI)
        {
            try
            {
                // Only a startup mode of "automatic", in any letter case, reports True. Any other
                // text reports False. A null result throws on Equals and is logged.
                string state = ServiceManager.GetServiceStartupStatus(Config.GetAppName());
                bool serviceState = false;
                if (state.Equals("automatic", StringComparison.OrdinalIgnoreCase))
                {
                    serviceState = true;
                }

                // Sent as "True" or "False", unlike the 1/0 of the status replies above.
                string[] message = {
                    RequestTypes.ConnectivityMessageID,
                    RequestTypes.RequestServiceStateMessageID,
                    serviceState.ToString()
                };
                string parsedmessage = LocalOutgoingMessages.ParseOutgoingMessage(message);
                LocalOutgoingMessages.WriteMessageToClient(client, parsedmessage, forwardToGUI);
            }
            catch (Exception ex)
            {
                Log.WriteToLog("Unable to send service state request to client: " + ex.Message, Log.LogType.ERROR, true);
            }
        }
    }
}
