using System;
using System.Linq;
using System.Net.Sockets;
using Unity_Lite_Service.Classes.SocketCommunicator.Local_Server.Send_Data;

namespace Unity_Lite_Service.Classes.SocketCommunicator.Local_Server.Request_Data
{
    /// <summary>
    /// Answers config queries and applies config updates, from within its constructor like
    /// NetworkRequest. Each update is answered with the setting as it then stands, so a refused or
    /// unreadable value shows the unchanged setting. Updates stay in memory until
    /// request-config-save. IDs with no setting behind them (webserver api/root2/api2, api path,
    /// jobs/components URLs, component api, agent app name) get no reply. Exceptions are logged and
    /// never escape.
    /// </summary>
    class ConfigRequest
    {
        public ConfigRequest(TcpClient client, string[] messages)
        {
            try
            {
                if (messages.Count() > 0)
                {
                    if (messages[0].Equals(RequestTypes.RequestWebServerRootMessageID, StringComparison.OrdinalIgnoreCase))
                    {
                        RequestWebServerRoot(client);
                    }
                    else if (messages[0].Equals(RequestTypes.RequestJobIntervalMessageID, StringComparison.OrdinalIgnoreCase))
                    {
                        RequestJobInterval(client);
                    }
                    else if (messages[0].Equals(RequestTypes.RequestTaskbarStartupStatusMessageID, StringComparison.OrdinalIgnoreCase))
                    {
                        RequestTaskbarStart(client);
                    }
                    else if (messages[0].Equals(RequestTypes.RequestTaskbarStartupUpdateMessageID, StringComparison.OrdinalIgnoreCase))
                    {
                        UpdateTaskbarStart(client, messages[1]);
                    }
                    else if (messages[0].Equals(RequestTypes.RequestScreenshotIntervalMessageID, StringComparison.OrdinalIgnoreCase))
                    {
                        RequestScreenshotInterval(client);
                    }
                    else if (messages[0].Equals(RequestTypes.RequestScreenshotIntervalUpdateMessageID, StringComparison.OrdinalIgnoreCase))
                    {
                        UpdateScreenshotInterval(client, messages[1]);
                    }
                    else if (messages[0].Equals(RequestTypes.RequestRS232SerialPortMessageID, StringComparison.OrdinalIgnoreCase))
                    {
                        RequestRS232SerialPort(client);
                    }
                    else if (messages[0].Equals(RequestTypes.RequestRS232SerialPortUpdateMessageID, StringComparison.OrdinalIgnoreCase))
                    {
                        UpdateRS232SerialPort(client, messages[1]);
                    }
                    else if (messages[0].Equals(RequestTypes.RequestRS232IPAddressMessageID, StringComparison.OrdinalIgnoreCase))
                    {
                        RequestRS232IP(client);
                    }
                    else if (messages[0].Equals(RequestTypes.RequestRS232IPAddressUpdateMessageID, StringComparison.OrdinalIgnoreCase))
                    {
                        UpdateRS232IP(client, messages[1]);
                    }
                    else if (messages[0].Equals(RequestTypes.RequestRS232IPPortMessageID, StringComparison.OrdinalIgnoreCase))
                    {
                        RequestRS232IPPort(client);
                    }
                    else if (messages[0].Equals(RequestTypes.RequestRS232IPPortUpdateMessageID, StringComparison.OrdinalIgnoreCase))
                    {
                        UpdateRS232IPPort(client, messages[1]);
                    }
                    else if (messages[0].Equals(RequestTypes.RequestRS232ActiveInterfaceMessageID, StringComparison.OrdinalIgnoreCase))
                    {
                        RequestRS232ActiveInterface(client);
                    }
                    else if (messages[0].Equals(RequestTypes.RequestRS232UpdateInterfaceMessageID, StringComparison.OrdinalIgnoreCase))
                    {
                        UpdateRS232ActiveInterface(client, messages[1]);
                    }
                    else if (messages[0].Equals(RequestTypes.RequestConfigSaveMessageID, StringComparison.OrdinalIgnoreCase))
                    {
                        RequestConfigSave(client);
                    }
                    else if (messages[0].Equals(RequestTypes.RequestLinuxGraphicalSudoCommandID, StringComparison.OrdinalIgnoreCase))
                    {
                        RequestLinuxGraphicalSudoCommand(client);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteToLog("ConfigRequest ERR: " + ex.Message, Log.LogType.ERROR, true);
            }
        }
        private void RequestWebServerRoot(TcpClient client)
        {
            try
            {
                ConfigSend.SendWebServerRoot(client, UnityController.Config.ConfigBase.webServerRoot, false);
            }
            catch (Exception ex)
            {
                Log.WriteToLog("Unable to request for webserver root: " + ex.Message, Log.LogType.ERROR, true);
            }
        }
        private void RequestJobInterval(TcpClient client)
        {
            try
            {
                ConfigSend.SendJobInterval(client, UnityController.Config.ConfigBase.jobInterval, false);
            }
            catch (Exception ex)
            {
                Log.WriteToLog("Unable to request for job interval: " + ex.Message, Log.LogType.ERROR, true);
            }
        }
        private void RequestTaskbarStart(TcpClient client)
        {
            try
            {
                ConfigSend.SendStealthStartStatus(client, UnityController.Config.ConfigBase.stealthStart, false);
            }
            catch (Exception ex)
            {
                Log.WriteToLog("Unable to request for taskbar start: " + ex.Message, Log.LogType.ERROR, true);
            }
        }
        private void UpdateTaskbarStart(TcpClient client, string value)
        {
            try
            {
                // "true"/"false" in any case, or "1"/"0"; anything else is refused.
                string v = value.Trim();
                bool status = (v == "1") ? true : (v == "0") ? false : Convert.ToBoolean(v);
                UnityController.Config.ConfigBase.stealthStart = status;
            }
            catch (Exception ex)
            {
                Log.WriteToLog("Unable to update taskbar start: " + ex.Message, Log.LogType.ERROR, true);
            }
            RequestTaskbarStart(client);
        }
        private void RequestScreenshotInterval(TcpClient client)
        {
            try
            {
                ConfigSend.SendScreenshotInterval(client, UnityController.Config.ConfigBase.screenshotPostInterval, false);
            }
            catch (Exception ex)
            {
                Log.WriteToLog("Unable to request for screenshot interval: " + ex.Message, Log.LogType.ERROR, true);
            }
        }
        private void UpdateScreenshotInterval(TcpClient client, string value)
        {
            try
            {
                // ConfigBase itself refuses intervals under 600 seconds.
                UnityController.Config.ConfigBase.UpdateScreenshotInterval(Convert.ToInt32(value.Trim()));
            }
            catch (Exception ex)
            {
                Log.WriteToLog("Unable to update screenshot interval: " + ex.Message, Log.LogType.ERROR, true);
            }
            RequestScreenshotInterval(client);
        }
        private void UpdateRS232SerialPort(TcpClient client, string value)
        {
            try
            {
                UnityController.Config.ConfigBase.rs232Port = value;
                UnityController.RS232Interface.SerialManager.SetUp(true);
            }
            catch (Exception ex)
            {
                Log.WriteToLog("Unable to update rs232 serial port: " + ex.Message, Log.LogType.ERROR, true);
            }
            RequestRS232SerialPort(client);
        }
        private void UpdateRS232IP(TcpClient client, string value)
        {
            try
            {
                UnityController.Config.ConfigBase.rs232IPAddress = value;
                UnityController.RS232Interface.SerialManager.SetUp(true);
            }
            catch (Exception ex)
            {
                Log.WriteToLog("Unable to update rs232 ip: " + ex.Message, Log.LogType.ERROR, true);
            }
            RequestRS232IP(client);
        }
        private void UpdateRS232IPPort(TcpClient client, string value)
        {
            try
            {
                UnityController.Config.ConfigBase.rs232IPPortNumber = Convert.ToInt32(value.Trim());
                UnityController.RS232Interface.SerialManager.SetUp(true);
            }
            catch (Exception ex)
            {
                Log.WriteToLog("Unable to update rs232 ip port: " + ex.Message, Log.LogType.ERROR, true);
            }
            RequestRS232IPPort(client);
        }
        private void UpdateRS232ActiveInterface(TcpClient client, string value)
        {
            try
            {
                UnityController.Config.ConfigBase.rs232ActiveInterface = value;
                UnityController.RS232Interface.SerialManager.SetUp(true);
            }
            catch (Exception ex)
            {
                Log.WriteToLog("Unable to update rs232 active interface: " + ex.Message, Log.LogType.ERROR, true);
            }
            RequestRS232ActiveInterface(client);
        }
        private void RequestRS232SerialPort(TcpClient client)
        {
            try
            {
                ConfigSend.SendRS232Port(client, false);
            }
            catch (Exception ex)
            {
                Log.WriteToLog("Unable to request for rs232 serial port: " + ex.Message, Log.LogType.ERROR, true);
            }
        }
        private void RequestRS232IP(TcpClient client)
        {
            try
            {
                ConfigSend.SendRS232IP(client, false);
            }
            catch (Exception ex)
            {
                Log.WriteToLog("Unable to request for rs232 ip: " + ex.Message, Log.LogType.ERROR, true);
            }
        }
        private void RequestRS232IPPort(TcpClient client)
        {
            try
            {
                ConfigSend.SendRS232IPPortNumber(client, false);
            }
            catch (Exception ex)
            {
                Log.WriteToLog("Unable to request for rs232 ip port: " + ex.Message, Log.LogType.ERROR, true);
            }
        }
        private void RequestRS232ActiveInterface(TcpClient client)
        {
            try
            {
                ConfigSend.SendRS232ActiveInterface(client, false);
            }
            catch (Exception ex)
            {
                Log.WriteToLog("Unable to request for rs232 active interface: " + ex.Message, Log.LogType.ERROR, true);
            }
        }
        private void RequestLinuxGraphicalSudoCommand(TcpClient client)
        {
            try
            {
                ConfigSend.SendLinuxGraphicalSudoCommand(client, false);
            }
            catch (Exception ex)
            {
                Log.WriteToLog("Unable to request for linux graphical sudo command: " + ex.Message, Log.LogType.ERROR, true);
            }
        }
        private void RequestConfigSave(TcpClient client)
        {
            try
            {
                // No reply: ConfigSend has no message for it.
                UnityController.Config.SaveConfigValues();
                Log.WriteToLog("Config saved on agent request", Log.LogType.INFO, false);
            }
            catch (Exception ex)
            {
                Log.WriteToLog("Unable to request for config save: " + ex.Message, Log.LogType.ERROR, true);
            }
        }
    }
}
