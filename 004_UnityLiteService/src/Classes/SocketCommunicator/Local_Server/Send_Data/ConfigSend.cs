using System;
using System.Net.Sockets;
using Unity_Lite_Service.Classes.SocketCommunicator.Local_Server.Request_Data;

namespace Unity_Lite_Service.Classes.SocketCommunicator.Local_Server.Send_Data
{
    /// <summary>
    /// Builds Config replies of three fields: the Config type ID, the setting's request ID, and the
    /// value. The result is written to the client. Every method catches and logs its own
    /// exceptions, so a failed send never reaches the caller.
    /// </summary>
    class ConfigSend
    {
        /// <summary>
        /// The root string is sent as given, as the third field. forwardToGUI is handed to
        /// WriteMessageToClient unchanged.
        /// </summary>
        public static void SendWebServerRoot(TcpClient client, string webserverRoot, bool forwardToGUI)
        {
            try {
                string[] message = { RequestTypes.ConfigMessageID, RequestTypes.RequestWebServerRootMessageID, webserverRoot };
                string parsedmessage = LocalOutgoingMessages.ParseOutgoingMessage(message);
                LocalOutgoingMessages.WriteMessageToClient(client, parsedmessage, forwardToGUI);
            } catch (Exception ex) {
                Log.WriteToLog("Unable to send WebServerRoot Config to client: " + ex.Message, Log.LogType.ERROR, true);
            }
        }

        public static void SendWebServerRoot2(TcpClient client, string webserverRoot2, bool forwardToGUI)
        {
            try {
                string[] message = { RequestTypes.ConfigMessageID, RequestTypes.RequestWebServerRoot2MessageID, webserverRoot2 };
                string parsedmessage = LocalOutgoingMessages.ParseOutgoingMessage(message);
                LocalOutgoingMessages.WriteMessageToClient(client, parsedmessage, forwardToGUI);
            } catch (Exception ex) {
                Log.WriteToLog("Unable to send WebServerRoot2 Config to client: " + ex.Message, Log.LogType.ERROR, true);
            }
        }

        public static void SendWebServerAPI(TcpClient client, string webserverAPI, bool forwardToGUI)
        {
            try {
                string[] message = { RequestTypes.ConfigMessageID, RequestTypes.RequestWebServerAPIMessageID, webserverAPI };
                string parsedmessage = LocalOutgoingMessages.ParseOutgoingMessage(message);
                LocalOutgoingMessages.WriteMessageToClient(client, parsedmessage, forwardToGUI);
            } catch (Exception ex) {
                Log.WriteToLog("Unable to send WebServerAPI Config to client: " + ex.Message, Log.LogType.ERROR, true);
            }
        }

        public static void SendWebServerAPI2(TcpClient client, string webserverAPI2, bool forwardToGUI)
        {
            try {
                string[] message = { RequestTypes.ConfigMessageID, RequestTypes.RequestWebServerAPI2MessageID, webserverAPI2 };
                string parsedmessage = LocalOutgoingMessages.ParseOutgoingMessage(message);
                LocalOutgoingMessages.WriteMessageToClient(client, parsedmessage, forwardToGUI);
            } catch (Exception ex) {
                Log.WriteToLog("Unable to send WebServerAPI2 Config to client: " + ex.Message, Log.LogType.ERROR, true);
            }
        }

        public static void SendAPIPath(TcpClient client, string apiPath, bool forwardToGUI)
        {
            try {
                string[] message = { RequestTypes.ConfigMessageID, RequestTypes.RequestAPIPathMessageID, apiPath };
                string parsedmessage = LocalOutgoingMessages.ParseOutgoingMessage(message);
                LocalOutgoingMessages.WriteMessageToClient(client, parsedmessage, forwardToGUI);
            } catch (Exception ex) {
                Log.WriteToLog("Unable to send API Path Config to client: " + ex.Message, Log.LogType.ERROR, true);
            }
        }

        public static void SendJobURL(TcpClient client, string jobURL, bool forwardToGUI)
        {
            try {
                string[] message = { RequestTypes.ConfigMessageID, RequestTypes.RequestJobsURLMessageID, jobURL };
                string parsedmessage = LocalOutgoingMessages.ParseOutgoingMessage(message);
                LocalOutgoingMessages.WriteMessageToClient(client, parsedmessage, forwardToGUI);
            } catch (Exception ex) {
                Log.WriteToLog("Unable to send Job URL Config to client: " + ex.Message, Log.LogType.ERROR, true);
            }
        }

        public static void SendComponentsURL(TcpClient client, string compURL, bool forwardToGUI)
        {
            try {
                string[] message = { RequestTypes.ConfigMessageID, RequestTypes.RequestComponentsURLMessageID, compURL };
                string parsedmessage = LocalOutgoingMessages.ParseOutgoingMessage(message);
                LocalOutgoingMessages.WriteMessageToClient(client, parsedmessage, forwardToGUI);
            } catch (Exception ex) {
                Log.WriteToLog("Unable to send Components URL Config to client: " + ex.Message, Log.LogType.ERROR, true);
            }
        }

        public static void SendComponentsPath(TcpClient client, string compPath, bool forwardToGUI)
        {
            try {
                string[] message = { RequestTypes.ConfigMessageID, RequestTypes.RequestComponentsPathMessageID, compPath };
                string parsedmessage = LocalOutgoingMessages.ParseOutgoingMessage(message);
                LocalOutgoingMessages.WriteMessageToClient(client, parsedmessage, forwardToGUI);
            } catch (Exception ex) {
                Log.WriteToLog("Unable to send Components Path Config to client: " + ex.Message, Log.LogType.ERROR, true);
            }
        }

        public static void SendJobInterval(TcpClient client, int interval, bool forwardToGUI)
        {
            try {
                // The int becomes decimal text, e.g. 300 gives "300".
                string[] message = { RequestTypes.ConfigMessageID, RequestTypes.RequestJobIntervalMessageID, interval.ToString() };
                string parsedmessage = LocalOutgoingMessages.ParseOutgoingMessage(message);
                LocalOutgoingMessages.WriteMessageToClient(client, parsedmessage, forwardToGUI);
            } catch (Exception ex) {
                Log.WriteToLog("Unable to send Job Interval Config to client: " + ex.Message, Log.LogType.ERROR, true);
            }
        }

        /// <summary>
        /// Despite the method name, the reply carries the taskbar startup request ID.
        /// </summary>
        public static void SendStealthStartStatus(TcpClient client, bool status, bool forwardToGUI)
        {
            try {
                // Convert.ToString(bool) produces "True" or "False". This differs from the 1/0
                // used by the connectivity and network status replies, so the client must parse
                // this field as a boolean word.
                string[] message = { RequestTypes.ConfigMessageID, RequestTypes.RequestTaskbarStartupStatusMessageID, Convert.ToString(status) };
                string parsedmessage = LocalOutgoingMessages.ParseOutgoingMessage(message);
                LocalOutgoingMessages.WriteMessageToClient(client, parsedmessage, forwardToGUI);
            } catch (Exception ex) {
                Log.WriteToLog("Unable to send Stealth Status Config to client: " + ex.Message, Log.LogType.ERROR, true);
            }
        }

        public static void SendScreenshotInterval(TcpClient client, int interval, bool forwardToGUI)
        {
            try {
                // Convert.ToString(int) gives the same text as ToString() in SendJobInterval, e.g.
                // 60 gives "60".
                string[] message = { RequestTypes.ConfigMessageID, RequestTypes.RequestScreenshotIntervalMessageID, Convert.ToString(interval) };
                string parsedmessage = LocalOutgoingMessages.ParseOutgoingMessage(message);
                LocalOutgoingMessages.WriteMessageToClient(client, parsedmessage, forwardToGUI);
            } catch (Exception ex) {
                Log.WriteToLog("Unable to send Screenshot Interval Config to client: " + ex.Message, Log.LogType.ERROR, true);
            }
        }

        /// <summary>
        /// Unlike the methods above, the RS232 and Linux senders take no value parameter. They read
        /// UnityController.Config.ConfigBase when the reply is built, so the client sees the
        /// setting as it stands at send time.
        /// </summary>
        public static void SendRS232Port(TcpClient client, bool forwardToGUI)
        {
            try {
                string rs232Port = UnityController.Config.ConfigBase.rs232Port;
                string[] message = { RequestTypes.ConfigMessageID, RequestTypes.RequestRS232SerialPortMessageID, rs232Port };
                string parsedmessage = LocalOutgoingMessages.ParseOutgoingMessage(message);
                LocalOutgoingMessages.WriteMessageToClient(client, parsedmessage, forwardToGUI);
            } catch (Exception ex) {
                Log.WriteToLog("Unable to send RS232 Serial Port Config to client: " + ex.Message, Log.LogType.ERROR, true);
            }
        }

        public static void SendRS232IP(TcpClient client, bool forwardToGUI)
        {
            try {
                string rs232IP = UnityController.Config.ConfigBase.rs232IPAddress;
                string[] message = { RequestTypes.ConfigMessageID, RequestTypes.RequestRS232IPAddressMessageID, rs232IP };
                string parsedmessage = LocalOutgoingMessages.ParseOutgoingMessage(message);
                LocalOutgoingMessages.WriteMessageToClient(client, parsedmessage, forwardToGUI);
            } catch (Exception ex) {
                Log.WriteToLog("Unable to send RS232 IP Address Config to client: " + ex.Message, Log.LogType.ERROR, true);
            }
        }

        public static void SendRS232IPPortNumber(TcpClient client, bool forwardToGUI)
        {
            try {
                // The stored port number is sent as decimal text, e.g. 9100 gives "9100".
                string rs232IPPort = Convert.ToString(UnityController.Config.ConfigBase.rs232IPPortNumber);
                string[] message = { RequestTypes.ConfigMessageID, RequestTypes.RequestRS232IPPortMessageID, rs232IPPort };
                string parsedmessage = LocalOutgoingMessages.ParseOutgoingMessage(message);
                LocalOutgoingMessages.WriteMessageToClient(client, parsedmessage, forwardToGUI);
            } catch (Exception ex) {
                Log.WriteToLog("Unable to send RS232 IP Port Number to client: " + ex.Message, Log.LogType.ERROR, true);
            }
        }

        /// <summary>
        /// The active interface name is sent exactly as stored in the config.
        /// </summary>
        public static void SendRS232ActiveInterface(TcpClient client, bool forwardToGUI)
        {
            try {
                string rs232ActiveInterface = UnityController.Config.ConfigBase.rs232ActiveInterface;
                string[] message = { RequestTypes.ConfigMessageID, RequestTypes.RequestRS232ActiveInterfaceMessageID, rs232ActiveInterface };
                string parsedmessage = LocalOutgoingMessages.ParseOutgoingMessage(message);
                LocalOutgoingMessages.WriteMessageToClient(client, parsedmessage, forwardToGUI);
            } catch (Exception ex) {
                Log.WriteToLog("Unable to send RS232 Active Interface to client: " + ex.Message, Log.LogType.ERROR, true);
            }
        }

        /// <summary>
        /// Same three-field shape as the other config replies. The stored command text is the
        /// value.
        /// </summary>
        public static void SendLinuxGraphicalSudoCommand(TcpClient client, bool forwardToGUI)
        {
            try
            {
                string linuxGraphicalSudoCommand = UnityController.Config.ConfigBase.linuxGraphicalSudoCommand;
                string[] message = { RequestTypes.ConfigMessageID, RequestTypes.RequestLinuxGraphicalSudoCommandID, linuxGraphicalSudoCommand };
                string parsedmessage = LocalOutgoingMessages.ParseOutgoingMessage(message);
                LocalOutgoingMessages.WriteMessageToClient(client, parsedmessage, forwardToGUI);
            }
            catch (Exception ex) {
                Log.WriteToLog("Unable to send LINUX Graphical Sudo command to client: " + ex.Message, Log.LogType.ERROR, true);
            }
        }
    }
}
