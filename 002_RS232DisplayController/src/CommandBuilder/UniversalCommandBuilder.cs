/*
 * Pass-through builder for screens without framing. Commands, complete commands and check codes
 * are returned as given, and parameter data is appended as a plain suffix. Its serial settings are
 * 9600 baud, no parity, 8 data bits, one stop bit and no handshake.
 */
using RS232_Display_Controller.COMController;
using System;
using System.Collections.Generic;
using System.IO.Ports;

namespace RS232_Display_Controller.CommandBuilder
{
    public class UniversalCommandBuilder : ScreenCommandBuilder
    {
        private static readonly SerialPortSpec portSpec =
                new SerialPortSpec(9600, Parity.None, 8, StopBits.One, Handshake.None);
        private String paramsData = "";
        public UniversalCommandBuilder()
        {

        }

        public override string BuildCommand(string command, string destinationId, bool stripSpaces)
        {
            return command;
        }

        /// <summary>
        /// Returns the enum's name, such as "POWER_ON", as the command text.
        /// </summary>
        public override string BuildCommand(ComController.Commands command, string destinationId, bool stripSpaces)
        {
            return command.ToString();
        }

        public override string BuildCommandNew(string command, string destinationId, bool stripSpaces)
        {
            return command;
        }

        /// <summary>
        /// Plain concatenation; no placeholder is searched for.
        /// </summary>
        public override string BuildCommandWithParamsData(string currentMessage, string paramsData)
        {
            return (currentMessage + paramsData);
        }

        public override string BuildCompleteCommand(string command)
        {
            return command;
        }

        /// <summary>
        /// Does nothing, so GetParamsData always returns the empty string.
        /// </summary>
        public override void BuildParamsData(List<string> args)
        {
        }

        /// <summary>
        /// One character per byte with the last byte left out, as in the NEC builder. dataBytes
        /// keeps the full buffer.
        /// </summary>
        public override CommandResponse BuildResponse(byte[] buff)
        {
            CommandResponse response = new CommandResponse();
            response.success = true;
            response.dataBytes = buff;
            List<string> bString = new List<string>();
            foreach (byte b in buff)
            {
                bString.Add(Convert.ToChar(b).ToString());
            }
            String data = "";
            for (int i = 0; i < bString.Count - 1; i++)
            {
                data += bString[i];
            }

            response.data = data;

            return response;
        }

        /// <summary>
        /// Formats the first byteLength bytes with BitConverter as upper-case pairs joined by
        /// dashes, so {0x0A, 0xFF} gives "0A-FF". If byteLength exceeds the buffer, the exception
        /// is swallowed and the response keeps success true with data and dataBytes unset.
        /// </summary>
        public override CommandResponse BuildResponseNew(byte[] buff, int byteLength)
        {
            CommandResponse response = new CommandResponse();
            response.success = true;
            try
            {
                string data = System.BitConverter.ToString(buff, 0, byteLength);
                response.dataBytes = buff;
                response.data = data;
            }
            catch (System.Exception) { }
            return response;
        }

        public override string GetParamsData()
        {
            return paramsData;
        }

        public override SerialPortSpec GetSerialPortSpec()
        {
            return portSpec;
        }

        protected override String CalculateCheckCode(String messageBody)
        {
            return messageBody;
        }
    }
}
