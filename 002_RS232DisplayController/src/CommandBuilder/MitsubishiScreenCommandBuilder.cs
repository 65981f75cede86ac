/*
 * Frames commands for one screen type as space-separated hex. Each frame is the head with its ID
 * placeholder replaced by the screen id, then the command bytes, then a one-byte check code: the
 * inverted low byte of the sum of all preceding bytes. The enum BuildCommand takes its bytes from
 * the table filled in the constructor, BuildCommandNew takes them straight from the caller, and
 * the string BuildCommand throws. The response methods read a reply as two-digit hex values, with
 * index 4 choosing ACK, NAK or broadcast, and every decoding failure reported as errorCode -1.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO.Ports;
using System.Text;
using RS232_Display_Controller.COMController;

namespace RS232_Display_Controller.CommandBuilder
{
	/// <summary>
	/// Command builder for Mitsubishi screens
	/// </summary>
	public class MitsubishiScreenCommandBuilder : ScreenCommandBuilder
	{
		/// <summary>
		/// Head of the message frame with ID placeholder
		/// </summary>
		private static readonly string HEAD = "DF 80 ID F8";

		/// <summary>
		/// Odd parity, unlike the other builders' specs; this is one shared instance whose setters
		/// affect every caller.
		/// </summary>
		static readonly SerialPortSpec portSpec = new SerialPortSpec(
			9600, Parity.Odd, 8, StopBits.One, Handshake.None);
        /// <summary>
        /// Never assigned here, so GetParamsData returns an empty string.
        /// </summary>
        private string paramsData = "";

        /// <summary>
        /// Constructor
        /// </summary>
		public MitsubishiScreenCommandBuilder()
		{
			// Each value is a run of two-digit hex bytes. CalculateCheckCode parses two characters
			// at a time after removing spaces, so a one-digit byte would shift every later byte.
			this.commandValues.Add(ComController.Commands.POWER_OFF, "02 00 00");
			this.commandValues.Add(ComController.Commands.POWER_ON, "02 00 01");
			this.commandValues.Add(ComController.Commands.INPUT_VGA, "03 01 00 20");
			this.commandValues.Add(ComController.Commands.INPUT_RGB, "03 01 00 09");
			this.commandValues.Add(ComController.Commands.INPUT_DVI, "03 01 00 23");

            // Only the wildcard id exists, so every destinationId resolves to "70" and the head
            // becomes "DF 80 70 F8".
            screenIds.Add("*", "70");
		}

        /// <summary>
        /// Gets the serial port spec
        /// </summary>
        public override SerialPortSpec GetSerialPortSpec()
		{
			return portSpec;
		}

        /// <summary>
        /// Builds a command to be sent via the serial port
        /// </summary>
        public override string BuildCommand(string command, string destinationId, bool stripSpaces)
        {
            //Overload to send a string command to specific screen. Throw exception because we don't support this on Mitsubishis
            throw new InvalidOperationException("String commands not yet implemented for Mitsubishi devices");
        }

        /// <summary>
        /// command is taken as a hex body. For "02 00 01", the text before the check code is "DF 80
        /// 70 F8 02 00 01 ", giving "DF 80 70 F8 02 00 01 35", or "DF8070F802000135" with
        /// stripSpaces.
        /// </summary>
        public override string BuildCommandNew(string command, string destinationId, bool stripSpaces)
        {
            string messageBody = command;

            string screenId = "";
            //Get the correct screenId.
            if (!screenIds.TryGetValue(destinationId, out screenId))
            {
                screenId = screenIds["*"];
            }

            StringBuilder message = new StringBuilder();

            message.Append(HEAD.Replace("ID", screenId) + " ");
            message.Append(messageBody + " ");
            // The check code covers the head and body together, including the substituted screen
            // id; the trailing space is removed inside CalculateCheckCode.
            message.Append(this.CalculateCheckCode(message.ToString()));

            if (stripSpaces)
            {
                message.Replace(" ", "");
            }

            return message.ToString();
        }

        /// <summary>
        /// Builds a command to be sent via the serial port
        /// </summary>
        public override string BuildCommand(ComController.Commands command, string destinationId, bool stripSpaces)
		{
			string commandValue = null;

            string screenId = "";
            //Get the correct screenId.
            if (!screenIds.TryGetValue(destinationId, out screenId))
            {
                screenId = screenIds["*"];
            }


            // An unmapped command such as INPUT_HDMI, STATUS or SERIAL raises
            // InvalidOperationException.
            if (this.commandValues.TryGetValue(command, out commandValue) == true)
			{
                StringBuilder message = new StringBuilder();

                message.Append(HEAD.Replace("ID", screenId) + " ");
                message.Append(commandValue + " ");
                message.Append(this.CalculateCheckCode(message.ToString()));

                if (stripSpaces)
                {
                    message.Replace(" ", "");
                }

                return message.ToString();
			}
			else
			{
				throw new InvalidOperationException("This command is not available on this device");
			}
		}

	    public override string BuildCompleteCommand(string command)
	    {
	        return command;
	    }

	    /// <summary>
	    /// Sums the bytes written as hex text, keeps the low eight bits and returns their bitwise
	    /// inverse as two hex digits. Odd-length or non-hex text throws a plain Exception carrying
	    /// the parse error message.
	    /// </summary>
	    protected override string CalculateCheckCode(string messageBody)
		{
			int intCs = 0;

			messageBody = messageBody.Replace(" ", "");

			//Iterate through the messageBody and add the sum of each byte
			for (int i = 0; i < messageBody.Length; i += 2)
			{
				try
				{
					int currentInt =  Convert.ToInt32(messageBody.Substring(i, 2), 16);
					intCs += currentInt;
                }
				catch (Exception ex)
				{
					throw new System.Exception("Error calculating checkcode: " + ex.Message);
				}
            }

			//convert the final value of the CS to a binary string
            string binCs = Convert.ToString(intCs, 2);

			//Remove any overflow bits
		    while (binCs.Length > 8)
		    {
                // Dropping leading binary digits until eight remain is the same as taking the sum
                // modulo 256: 714 is 1011001010, which becomes 11001010, i.e. 202.
                binCs = binCs.Substring(1);
		    }

			//Invert the Checksum
            int finalCheckCode = ~Convert.ToInt32(binCs, 2);
			// ~202 is -203, whose hex form is the eight digits FFFFFF35. The inverted value is
			// always negative, so the trim below keeps the last two, "35", which is 255 minus the
			// low byte.
			string hexCs = finalCheckCode.ToString("X");
            
		    if (hexCs.Length > 1)
		    {
		        while (hexCs.Length > 2)
		        {
                    hexCs = hexCs.Substring(1);
		        }
                return hexCs;
            }
		    return "0" + hexCs;
		}

        /// <summary>
        /// Decodes a reply with an ACK or NAK marker at index 4 and a payload or error code from
        /// index 6. dataBytes is not set here.
        /// </summary>
        public override CommandResponse BuildResponse(byte[] buff)
		{
			CommandResponse response = new CommandResponse();

			try
			{
				List<string> hexValues = new List<string>();
                
				// A buffer shorter than five bytes makes the index-4 checks below throw, and the
				// catch turns that into success false and errorCode -1.
				foreach (byte currentByte in buff)
				{
					// ToString("X") gives uppercase digits without padding, so single-digit values
					// get a leading zero to match "4E" and the other comparisons.
					string currentHex = currentByte.ToString("X");

					if(currentHex.Length == 1)
					{
						currentHex = "0" + currentHex;
					}
					hexValues.Add(currentHex);
				}

				//ACK
				if (hexValues[4] == "41")
				{
					response.success = true;
				}
				//NAK
				else if (hexValues[4] == "4E")
				{
					response.success = false;
				}
				//Sent to all, no response expected
				else if (hexValues[0] == "00")
				{
					// Reached only when index 4 is neither marker and the first byte is zero; it
					// returns without setting errorCode.
					response.success = true;
					response.data = "Sent to all, no response expected";
					return response;
				}
				//Some error occurred
				else
				{
					throw new System.Exception("Invalid ACK/NACK byte");
				}

				if (response.success)
				{
					// -2 marks a successful decoded reply; the catch uses -1 for failures.
					response.errorCode = -2;
					string data = "";
					bool first = true;
					// Collects indices 6 through Count-2 joined by dashes, leaving out the last
					// byte. A 9-byte reply yields the values at 6 and 7 as "xx-yy", and a reply of
					// 7 bytes or fewer yields "".
					for (int i = 6; i <= hexValues.Count - 2; i++)
					{
						if (!first)
							data += "-";

						first = false;
						data += hexValues[i];
					}

					response.data = data;
				}
				else
				{
					// A NAK reply shorter than seven bytes throws here and is reported as
					// errorCode -1 instead.
					response.errorCode = Int32.Parse(hexValues[6], NumberStyles.HexNumber);
				}
			}
			catch (Exception ex)
			{
				response.success = false;
				response.errorCode = -1;	
			}
			return response;
		}

	    /// <summary>
	    /// Decodes the same way as BuildResponse, but only over the first byteLength bytes. A
	    /// byteLength outside buff throws inside the try and also ends as errorCode -1.
	    /// </summary>
	    public override CommandResponse BuildResponseNew(byte[] buff, int byteLength)
	    {
	        CommandResponse response = new CommandResponse();

	        try
	        {
                List<string> hexValues = new List<string>();

                // Only the byteLength bytes received are scanned, not the rest of the buffer.
                foreach (byte currentByte in new ArraySegment<byte>(buff, 0, byteLength))
                {
                    string currentHex = currentByte.ToString("X");

                    if (currentHex.Length == 1)
                    {
                        currentHex = "0" + currentHex;
                    }
                    hexValues.Add(currentHex);
                }

                //ACK
                if (hexValues[4] == "41")
                {
                    response.success = true;
                }
                //NAK
                else if (hexValues[4] == "4E")
                {
                    response.success = false;
                }
                //Sent to all, no response expected
                else if (hexValues[0] == "00")
                {
                    response.success = true;
                    response.data = "Sent to all, no response expected";
                    return response;
                }
                //Some error occurred
                else
                {
                    throw new System.Exception("Invalid ACK/NACK byte");
                }

                if (response.success)
                {
                    response.errorCode = -2;
                    string data = "";
                    bool first = true;
                    for (int i = 6; i <= hexValues.Count - 2; i++)
                    {
                        if (!first)
                            data += "-";

                        first = false;
                        data += hexValues[i];
                    }

                    response.data = data;
                }
                else
                {
                    response.errorCode = Int32.Parse(hexValues[6], NumberStyles.HexNumber);
                }
            }
	        catch (Exception ex)
	        {
	            response.success = false;
	            response.errorCode = -1;
	        }
	        return response;
	    }

	    /// <summary>
	    /// Does nothing, so parameters have no effect for this screen type, and
	    /// BuildCommandWithParamsData below ignores its paramsData argument.
	    /// </summary>
	    public override void BuildParamsData(List<string> args)
	    {
	    }


	    public override string BuildCommandWithParamsData(string currentMessage, string paramsData)
	    {
	        return currentMessage;
	    }

	    public override string GetParamsData()
	    {
	        return paramsData;
	    }
	}
}
