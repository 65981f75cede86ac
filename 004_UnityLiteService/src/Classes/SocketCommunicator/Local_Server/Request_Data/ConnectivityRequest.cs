using System;
using System.IO.Ports;
using System.Linq;
using System.Net.Sockets;
using Unity_Lite_Service.Classes.SocketCommunicator.Local_Server.Send_Data;

namespace Unity_Lite_Service.Classes.SocketCommunicator.Local_Server.Request_Data
{
    /// <summary>
    /// Answers connectivity queries (central server, RS232 link, serial ports, service state) from
    /// within its constructor, like NetworkRequest. Exceptions are logged and never escape.
    /// </summary>
    class ConnectivityRequest
    {
        public ConnectivityRequest(TcpClient client, string[] messages)
        {
            try
            {
                if (messages.Count() > 0)
                {
                    if (messages[0].Equals(RequestTypes.RequestCentralStatusMessageID, StringComparison.OrdinalIgnoreCase))
                    {
                        RequestCentralStatus(client);
                    }
                    else if (messages[0].Equals(RequestTypes.RequestRS232StatusMessageID, StringComparison.OrdinalIgnoreCase))
                    {
                        RequestRS232Status(client);
                    }
                    else if (messages[0].Equals(RequestTypes.RequestSerialPortsAvailabilityMessageID, StringComparison.OrdinalIgnoreCase))
                    {
                        RequestSerialPortsAvailable(client);
                    }
                    else if (messages[0].Equals(RequestTypes.RequestRefreshRS232MessageID, StringComparison.OrdinalIgnoreCase))
                    {
                        RequestRefreshRS232(client);
                    }
                    else if (messages[0].Equals(RequestTypes.RequestSendRS232MessageID, StringComparison.OrdinalIgnoreCase))
                    {
                        // The text is everything after the ID; a '|' inside it was split off by
                        // LocalMessageReceived, so the fields are joined back.
                        RequestSendRS232Message(client, String.Join("|", messages.Skip(1)));
                    }
                    else if (messages[0].Equals(RequestTypes.RequestServiceStateMessageID, StringComparison.OrdinalIgnoreCase))
                    {
                        RequestServiceState(client);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteToLog("ConnectivityRequest ERR: " + ex.Message, Log.LogType.ERROR, true);
            }
        }
        private void RequestCentralStatus(TcpClient client)
        {
            try
            {
                bool status = WebUtils.CheckInternetConnection();
                ConnectivitySend.SendCentralStatus(client, status, false);
            }
            catch (Exception ex)
            {
                Log.WriteToLog("Unable to request for central status: " + ex.Message, Log.LogType.ERROR, true);
            }
        }
        private void RequestRS232Status(TcpClient client)
        {
            try
            {
                ConnectivitySend.SendRS232Status(client, false);
            }
            catch (Exception ex)
            {
                Log.WriteToLog("Unable to request for rs232 status: " + ex.Message, Log.LogType.ERROR, true);
            }
        }
        private void RequestSerialPortsAvailable(TcpClient client)
        {
            try
            {
                ConnectivitySend.SendSerialPortsAvailable(client, SerialPort.GetPortNames(), false);
            }
            catch (Exception ex)
            {
                Log.WriteToLog("Unable to request for serial ports availability: " + ex.Message, Log.LogType.ERROR, true);
            }
        }
        private void RequestRefreshRS232(TcpClient client)
        {
            try
            {
                // Rebuilds the serial link from the current config, then reports its state.
                UnityController.RS232Interface.SerialManager.SetUp(true);
                ConnectivitySend.SendRS232Status(client, false);
            }
            catch (Exception ex)
            {
                Log.WriteToLog("Unable to request for rs232 refresh: " + ex.Message, Log.LogType.ERROR, true);
            }
        }
        private void RequestSendRS232Message(TcpClient client, string text)
        {
            string outcome;
            try
            {
                // The serial manager keeps its port closed between uses, so a closed port is
                // opened for this write and closed again; no port (disabled or LAN) is a failure.
                SerialPort port = UnityController.RS232Interface.SerialManager.GetPort();
                if (port == null)
                {
                    outcome = "Unable to send RS232 message (" + text + "): no serial port.";
                }
                else
                {
                    bool opened = !port.IsOpen;
                    if (opened) port.Open();
                    port.WriteLine(text);
                    if (opened) port.Close();
                    outcome = "RS232 message (" + text + ") successfully written to " + port.PortName + ".";
                }
            }
            catch (Exception ex)
            {
                outcome = "Unable to send RS232 message (" + text + "): " + ex.Message;
                Log.WriteToLog("Unable to request for rs232 message: " + ex.Message, Log.LogType.ERROR, true);
            }
            ConnectivitySend.SendWriteToRS232CommunicationsLog(client, outcome, false);
        }
        private void RequestServiceState(TcpClient client)
        {
            try
            {
                ConnectivitySend.SendServiceStateRequest(client, false);
            }
            catch (Exception ex)
            {
                Log.WriteToLog("Unable to request for service state: " + ex.Message, Log.LogType.ERROR, true);
            }
        }
    }
}
