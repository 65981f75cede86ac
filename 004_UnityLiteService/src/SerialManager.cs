using System;
using System.IO.Ports;
using System.Net.Sockets;
using RS232_Display_Controller;
using RS232_Display_Controller.COMController;
using Unity_Lite_Service.Classes.SocketCommunicator.Local_Server.Send_Data;

namespace Unity_Lite_Service
{
    /// <summary>
    /// Keeps the one ComController of the service (serial or LAN, from ConfigBase rs232Port /
    /// rs232ActiveInterface / rs232IPAddress / rs232IPPortNumber). The serial port is opened only
    /// for each use, as ComController does, and closed again afterwards.
    /// </summary>
    public class SerialManager
    {
        public enum SerialStatus
        {
            CONNECTED,
            DISCONNECTED,
            DISABLED
        }

        private readonly object setUpLock = new object();
        private ComController comController = null;

        /// <summary>
        /// Builds the controller from the config. With reinitialise false an existing controller is
        /// kept; with true (the port or interface was changed) it is disposed and built again.
        /// </summary>
        public void SetUp(bool reinitialise)
        {
            try
            {
                lock (setUpLock)
                {
                    if (comController != null && !reinitialise)
                        return;

                    if (comController != null)
                    {
                        comController.Dispose();
                        comController = null;
                    }

                    ConfigBase config = UnityController.Config.ConfigBase;
                    if (!IsEnabled(config))
                    {
                        Log.WriteToLog("RS232 communication disabled: no serial port or LAN address configured.", Log.LogType.INFO);
                        return;
                    }

                    ComController.ScreenType screenType = GetScreenType();
                    if (GetInterface(config) == ComController.CommunicationType.LAN)
                    {
                        comController = new ComController("", screenType, WriteRS232Log, ComController.CommunicationType.LAN, config.rs232IPAddress.Trim(), config.rs232IPPortNumber);
                    }
                    else
                    {
                        comController = new ComController(config.rs232Port.Trim(), screenType, WriteRS232Log, ComController.CommunicationType.Serial);
                    }
                }
            }
            catch (Exception ex)
            {
                comController = null;
                Log.WriteException(ex, "Unable to set up RS232 communication");
            }
        }

        /// <summary>
        /// DISABLED when nothing is configured, CONNECTED when the serial port can be opened (or
        /// is open) or the LAN address accepts a connection, otherwise DISCONNECTED.
        /// </summary>
        public SerialStatus CheckSerial()
        {
            try
            {
                if (!IsEnabled(UnityController.Config.ConfigBase))
                    return SerialStatus.DISABLED;

                if (comController == null)
                    SetUp(false);

                ComController controller = comController;
                if (controller == null)
                    return SerialStatus.DISCONNECTED;

                if (controller.CommunicationTypeActive == ComController.CommunicationType.LAN)
                    return IsLANReachable(controller.LANPort) ? SerialStatus.CONNECTED : SerialStatus.DISCONNECTED;

                return controller.Status ? SerialStatus.CONNECTED : SerialStatus.DISCONNECTED;
            }
            catch (Exception ex)
            {
                Log.WriteException(ex, "Unable to check RS232 connection");
            }
            return SerialStatus.DISCONNECTED;
        }

        /// <summary>
        /// The serial port name (e.g. /dev/ttyUSB0), or "ip:port" when the LAN interface is active.
        /// </summary>
        public string GetPortName()
        {
            try
            {
                ConfigBase config = UnityController.Config.ConfigBase;
                if (GetInterface(config) == ComController.CommunicationType.LAN)
                    return config.rs232IPAddress + ":" + config.rs232IPPortNumber;
                return config.rs232Port ?? "";
            }
            catch (Exception ex)
            {
                Log.WriteException(ex, "Unable to read RS232 port name");
            }
            return "";
        }

        /// <summary>
        /// The controller's serial port (closed between uses), or null when disabled or on LAN.
        /// </summary>
        public SerialPort GetPort()
        {
            try
            {
                if (comController == null)
                    SetUp(false);
                return comController?.Port;
            }
            catch (Exception ex)
            {
                Log.WriteException(ex, "Unable to get RS232 port");
            }
            return null;
        }

        private static ComController.CommunicationType GetInterface(ConfigBase config)
        {
            if (config != null && config.rs232ActiveInterface != null &&
                config.rs232ActiveInterface.Trim().Equals("LAN", StringComparison.OrdinalIgnoreCase))
                return ComController.CommunicationType.LAN;
            return ComController.CommunicationType.Serial;
        }

        private static bool IsEnabled(ConfigBase config)
        {
            if (config == null)
                return false;
            if (GetInterface(config) == ComController.CommunicationType.LAN)
                return !string.IsNullOrWhiteSpace(config.rs232IPAddress) && config.rs232IPPortNumber > 0 && config.rs232IPPortNumber <= 65535;
            return !string.IsNullOrWhiteSpace(config.rs232Port);
        }

        /// <summary>
        /// The builder follows the unit's display manufacturer (NEC, SAMSUNG, ...); UNIVERSAL otherwise.
        /// </summary>
        private static ComController.ScreenType GetScreenType()
        {
            try
            {
                string manufacturer = UnityController.UnitInfo?.unitInfoStructure?.displayManufacturer;
                ComController.ScreenType screenType;
                if (!string.IsNullOrWhiteSpace(manufacturer) && Enum.TryParse(manufacturer.Trim(), true, out screenType)
                    && Enum.IsDefined(typeof(ComController.ScreenType), screenType))
                    return screenType;
            }
            catch (Exception)
            {
            }
            return ComController.ScreenType.UNIVERSAL;
        }

        /// <summary>
        /// A bounded connect that is closed again (SocketCommunicator.IsPortOpenOnIP has no timeout).
        /// </summary>
        private static bool IsLANReachable(LANPort lanPort)
        {
            try
            {
                using (TcpClient client = new TcpClient())
                {
                    IAsyncResult ar = client.BeginConnect(lanPort.IP, lanPort.Port, null, null);
                    if (!ar.AsyncWaitHandle.WaitOne(3000))
                        return false;
                    client.EndConnect(ar);
                    return client.Connected;
                }
            }
            catch (Exception)
            {
            }
            return false;
        }

        private static void WriteRS232Log(string message)
        {
            Log.WriteToLog("RS232: " + message, Log.LogType.INFO);
            ConnectivitySend.SendWriteToRS232CommunicationsLog(null, message, true);
        }
    }
}
