/*
 * Builds NEC display frames as hex text and parses their replies. A frame is SOH, a reserved byte,
 * the destination byte from screenIds, a source byte, the command body, ETX, an XOR check code and
 * a delimiter. Bytes are written as space-separated pairs, and spaces are stripped by default
 * before ComController converts the frame to bytes. Parameters are produced by BuildParamsData as
 * ASCII hex digits and spliced into an "H<n>" placeholder by BuildCommandWithParamsData. Replies
 * are turned either into character text or into lower-case hex.
 */
using RS232_Display_Controller.COMController;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO.Ports;

namespace RS232_Display_Controller.CommandBuilder
{
    public class NECScreenCommandBuilder : ScreenCommandBuilder
    {
        /// <summary>
        /// Each constant is one byte as two hex digits, so it can sit in the frame string and be
        /// paired by CalculateCheckCode.
        /// </summary>
        private static readonly String SOH = "01";
        private static readonly String RESERVED = "30";
        private static readonly String SOURCE = "30";
        private static readonly String STX = "02";
        private static readonly String ETX = "03";
        private static readonly String DELIM = "0D";

        private static readonly String DISPLAY = "NEC";

        private static readonly SerialPortSpec portSpec =
                new SerialPortSpec(9600, Parity.None, 8, StopBits.One, Handshake.None);

        /// <summary>
        /// Overwritten by each BuildParamsData call and read back through GetParamsData.
        /// </summary>
        private String paramsData = "";

        public NECScreenCommandBuilder()
        {
            // The literal STX inside each entry is a placeholder that BuildCommand replaces with
            // the STX byte.
            commandValues.Add(ComController.Commands.POWER_OFF, "41 30 43 STX 43 32 30 33 44 36 30 30 30 34");
            commandValues.Add(ComController.Commands.POWER_ON, "41 30 43 STX 43 32 30 33 44 36 30 30 30 31");

            commandValues.Add(ComController.Commands.INPUT_VGA, "45 30 41 STX 30 30 36 30 30 30 30 31");
            commandValues.Add(ComController.Commands.INPUT_RGB, "45 30 41 STX 30 30 36 30 30 30 30 32");
            commandValues.Add(ComController.Commands.INPUT_DVI, "45 30 41 STX 30 30 36 30 30 30 30 33");
            commandValues.Add(ComController.Commands.INPUT_HDMI, "45 30 41 STX 30 30 36 30 30 30 30 34");
            commandValues.Add(ComController.Commands.INPUT_OPTION, "45 30 41 STX 30 30 36 30 30 30 30 44");
            commandValues.Add(ComController.Commands.INPUT_DP, "45 30 41 STX 30 30 36 30 30 30 30 46");

            // Ids "1" to "100" map to 64 plus the id in hex, so "1" gives "41" and "100" gives
            // "A4".
            for (int i = 1; i <= 100; i++)
            {
                this.screenIds.Add(i.ToString(), ((64 + i).ToString("X")));
            }

            // Letters "A" to "J" map to 48 plus their position in hex, so "A" gives "31" and "J"
            // gives "3A". They do not collide with the numeric keys.
            for (int i = 1; i <= 10; i++)
            {
                this.screenIds.Add(((char)(64 + i)).ToString(), ((48 + i).ToString("X")));
            }

            // Fallback used by every build method when destinationId has no entry.
            this.screenIds.Add("*", "2A");
        }

        public override SerialPortSpec GetSerialPortSpec()
        {
            return portSpec;
        }

        /// <summary>
        /// Frames a caller-supplied body and replaces its STX placeholder, as for the table
        /// entries. The check code covers everything after SOH up to and including ETX, because it
        /// is computed before the delimiter is appended.
        /// </summary>
        public override string BuildCommand(string command, string destinationId, bool stripSpaces)
        {
            String screenId = "";
            if (!screenIds.TryGetValue(destinationId, out screenId))
            {
                screenId = this.screenIds["*"];
            }

            StringBuilder builder = new StringBuilder();
            builder.Append(SOH + " ");
            builder.Append(RESERVED + " ");
            builder.Append(screenId + " ");
            builder.Append(SOURCE + " ");

            builder.Append(command.Replace("STX", STX));

            builder.Append(ETX + " ");
            // Spaces are still present here. CalculateCheckCode removes them before pairing
            // digits, so a body with no space before ETX still splits into the correct bytes.
            builder.Append(CalculateCheckCode(builder.ToString().Replace(NECScreenCommandBuilder.SOH, "")) + " ");
            builder.Append(DELIM);
            if (stripSpaces)
            {
                builder.Replace(" ", "");
            }

            return builder.ToString();
        }

        /// <summary>
        /// Same frame as the string overload, but the body comes from commandValues. A command
        /// without an entry throws InvalidOperationException.
        /// </summary>
        public override string BuildCommand(ComController.Commands command, string destinationId, bool stripSpaces)
        {
            String commandVal = null;
            String screenId = "";
            if (!screenIds.TryGetValue(destinationId, out screenId))
            {
                screenId = this.screenIds["*"];
            }
            if (commandValues.TryGetValue(command, out commandVal))
            {
                StringBuilder builder = new StringBuilder();
                builder.Append(SOH + " ");
                builder.Append(RESERVED + " ");
                builder.Append(screenId + " ");
                builder.Append(SOURCE + " ");

                builder.Append(commandVal.Replace("STX", STX));

                builder.Append(ETX + " ");
                builder.Append(CalculateCheckCode(builder.ToString().Replace(NECScreenCommandBuilder.SOH, "")) + " ");
                builder.Append(DELIM);
                if (stripSpaces)
                {
                    builder.Replace(" ", "");
                }


                return builder.ToString();
            }
            else
            {
                throw new InvalidOperationException("This command is not available on this device");
            }
        }

        /// <summary>
        /// Unlike BuildCommand, the body is appended unchanged, so an STX placeholder is not
        /// replaced and the caller must supply the STX byte itself.
        /// </summary>
        public override String BuildCommandNew(String command, String destinationId, bool stripSpaces)
        {
            String screenId = "";
            if (!screenIds.TryGetValue(destinationId, out screenId))
            {
                screenId = this.screenIds["*"];
            }

            StringBuilder builder = new StringBuilder();
            builder.Append(NECScreenCommandBuilder.SOH + " ");
            builder.Append(NECScreenCommandBuilder.RESERVED + " ");
            builder.Append(screenId + " ");
            builder.Append(NECScreenCommandBuilder.SOURCE + " ");

            builder.Append(command);
            builder.Append(NECScreenCommandBuilder.ETX + " ");
            builder.Append(CalculateCheckCode(builder.ToString().Replace(NECScreenCommandBuilder.SOH, "")) + " ");
            builder.Append(NECScreenCommandBuilder.DELIM);
            if (stripSpaces)
            {
                builder.Replace(" ", "");
            }

            return builder.ToString();
        }

        /// <summary>
        /// Only removes spaces; the command is expected to be a full frame with its own header,
        /// check code and delimiter.
        /// </summary>
        public override string BuildCompleteCommand(string command)
        {
            command = command.Replace(" ", "");
            return command;
        }

        /// <summary>
        /// XORs every two-digit byte of the space-free body and returns upper-case hex padded to
        /// two digits. For example, 30, 41, 30 gives 30^41 = 71, then 71^30 = 41, so "41". A
        /// non-hex pair or a trailing odd digit throws with a prefixed message.
        /// </summary>
        protected override String CalculateCheckCode(String messageBody)
        {
            int cd = 0;
            messageBody = messageBody.Replace(" ", "");

            for (int i = 0; i < messageBody.Length; i += 2)
            {
                try
                {
                    int parsedInt = Convert.ToInt32(messageBody.Substring(i, 2), 16);
                    cd ^= parsedInt;
                }
                catch (Exception e)
                {
                    throw new Exception("Error calculating checkcode: " + e.Message);
                }
            }
            return cd.ToString("X").PadLeft(2, '0');
        }

        /// <summary>
        /// Turns each byte into one character and leaves out the last byte, so three bytes give two
        /// characters and an empty buffer gives "". dataBytes keeps the full buffer.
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
        /// The byteLength bytes received, not the rest of the buffer, are turned into lower-case hex.
        /// </summary>
        public override CommandResponse BuildResponseNew(byte[] buff, int byteLength)
        {
            CommandResponse response = new CommandResponse();
            response.success = true;
            response.dataBytes = buff;
            response.data = RS232_Display_Controller.Classes.Calculations.ByteArrayToHexaString(buff.Take(byteLength).ToArray());
            return response;
        }

        /// <summary>
        /// Each decimal argument becomes upper-case hex padded to two digits, whose characters are
        /// then encoded as ASCII codes. For example, "10" becomes "A", then "0A", then "3041", and
        /// "255" gives "4646". A non-numeric argument ends the loop silently, keeping the values
        /// already added.
        /// </summary>
        public override void BuildParamsData(List<string> args)
        {
            try
            {
                paramsData = "";
                for (int i = 0; i < args.Count; i++)
                {
                    var hexNum = RS232_Display_Controller.Classes.Calculations.DecToHex(Convert.ToInt32(args[i]));
                    if (hexNum.Length == 1)
                    {
                        hexNum = "0" + hexNum;
                    }
                    hexNum = hexNum.ToUpper();
                    paramsData += RS232_Display_Controller.Classes.Calculations.ConvertStringToHex(hexNum);
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Replaces the "H&lt;n&gt;" placeholder with n parameter bytes, left-padded with 30 bytes.
        /// For example, "0102H4" with "3041" gives chunks 30 and 41 plus two pads, so
        /// "010230303041". More chunks than n are all appended without padding. The text after the
        /// first H must parse as an integer, otherwise the message comes back unchanged. The
        /// paramsData argument is used, not the field.
        /// </summary>
        public override string BuildCommandWithParamsData(string currentMessage, string paramsData)
        {
            var message = currentMessage;
            try
            {
                var arrayToAdd = "";
                var sections = currentMessage.Split(new char[] { 'H' });
                var currentSize = 0;
                if (sections.Length > 1)
                {
                    currentSize = Convert.ToInt32(sections[1]);
                }
                var paramsDataChunks = RS232_Display_Controller.Classes.Calculations.GetChunks(paramsData, 2);
                var diff = currentSize - paramsDataChunks.Count;
                for (int i = 0; i < diff; i++)
                {
                    arrayToAdd += "30";
                }

                for (int i = 0; i < paramsDataChunks.Count; i++)
                {
                    arrayToAdd += paramsDataChunks[i];
                }

                message = message.Replace("H" + currentSize, arrayToAdd);
            }
            catch (Exception)
            {

            }
            return message;
        }

        public override string GetParamsData()
        {
            return paramsData;
        }
    }
}
