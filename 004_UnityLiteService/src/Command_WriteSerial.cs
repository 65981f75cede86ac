using System;
using Unity_Lite_Service.Classes.Screenshots;
using Unity_Common_Lib;
using Unity_Lite_Service;
using System.IO.Ports;
using RS232_Display_Controller.Classes;

namespace Unity_Lite_Service
{
    class Command_WriteSerial : Command
    {

        public Command_WriteSerial()
        {
            this.name = "Write Serial Command";
            this.keyword = "write_serial";
            this.description = keyword + " message [mode] - Writes a message to the currently open serial (RS232) port. If mode=2 the message is converted to bytes before being sent, leave blank if not.";
            this.tooltip = "Writing serial command";
        }
        /// <summary>
        /// Opens the port if it is closed and closes it after a successful write. If an exception
        /// is thrown, the port is left in whatever state it reached.
        /// </summary>
        public override LOG_TYPE Execute(string[] args, out string result, string ext, string replyTo = "")
        {
            SerialPort activeSerialPort = UnityController.RS232Interface.SerialManager.GetPort();
            
            try
            {
                if (!activeSerialPort.IsOpen)
                {
                    activeSerialPort.Open();
                }

                string serial_message = "";

                foreach (string word in args)
                {
                    serial_message = serial_message + " " + word;
                }
                // Drops the leading space added by the join loop. With no args the message is ""
                // and Substring(1) throws, which is reported as an error.
                serial_message = serial_message.Substring(1);

                // Hex mode applies only when the second word is "2" and the first is neither
                // "00\"" nor "00!". The whole joined message, including that "2", is passed to
                // HexToByte.
                if ((args.Length > 1) && (args[1]=="2") && (!args[0].Equals("00\"")) && (!args[0].Equals("00!")))
                {
                    // this mode requires the hex bytes to be converted to bytes before being sent
                    byte[] hex_bytes = RS232_Display_Controller.Classes.Calculations.HexToByte(serial_message);
                    // Raw bytes are written with no line terminator, unlike the WriteLine branch.
                    activeSerialPort.Write(hex_bytes, 0, hex_bytes.Length);
                }
                else
                {
                    // all other commands are just sent straight, as message strings
                    activeSerialPort.WriteLine(serial_message);
                }

                result = "Message (" + serial_message + ") successfully written to Serial Port!";

                activeSerialPort.Close();

                return LOG_TYPE.INFO;
            }
            catch (Exception e)
            {
                result = "Unable to Send Serial Command! Reason: :" + e.Message;
                return LOG_TYPE.ERROR;
            }
        }
    }
}
