#region

using System;
using System.Linq;
using Unity_Common_Lib;

#endregion

namespace Unity_Lite_Service
{
    public class Command_SerialPort : Command
    {
        public Command_SerialPort()
        {
            name = "Change Serial Port";
            keyword = "serial_port_rs";
            description = keyword + " serialport - Change Serial Port number for RS232 connections. E.g serial_port_rs COM1 -> Will set the active COM port as 1. OR on linux use, serial_port_rs /dev/ttyUSB0 to set the serial port.";
            tooltip = "Change Serial Port";
        }

        /// <summary>
        /// Only args[0] is used, and it is stored as given, such as COM1 or /dev/ttyUSB0.
        /// </summary>
        public override LOG_TYPE Execute(string[] args, out string result, string ext, string replyTo = "")
        {
            try
            {
                // This is logged at WARNING level even when no port is given.
                Log.WriteToLog("Changing Active Serial Port.", Log.LogType.WARNING);

                // The port is saved to config before SetUp runs, so if SetUp throws, the new port
                // stays saved while the result still reports failure.
                if (args.Count() > 0)
                {
                    //Set new port number.
                    UnityController.Config.ConfigBase.rs232Port = args[0];

                    //Save to config.
                    UnityController.Config.SaveConfigValues();

                    //Re-setup serial port.
                    UnityController.RS232Interface.SerialManager.SetUp(true);

                    // Reports the value read back from config.
                    result = "Changed Serial PORT to: " + UnityController.Config.ConfigBase.rs232Port;
                    return LOG_TYPE.SUCCES;
                }

                result = "Unable to Change Serial Port. No Serial Port Specified!";
                return LOG_TYPE.ERROR;
            }
            catch (Exception ex)
            {
                // The exception details are dropped and only this fixed message is returned.
                result = "Unable to Change COM Port!";
            }

            return LOG_TYPE.ERROR;
        }
    }
}
