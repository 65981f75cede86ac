/*
 * Frames commands for one screen type as space-separated hex. Each frame is the head AA, then the
 * command bytes with their ID placeholder replaced by the target's hex id, then a check code: the
 * low byte of the sum of every byte after the head. The constructor fills the command table and an
 * id table from decimal text to two-digit hex, and unknown destinations fall back to the "*" id.
 * BuildParamsData stores hex-encoded parameters in a field that GetParamsData returns and
 * BuildCommandWithParamsData can append. Replies are decoded with an ACK or NAK marker at index 4,
 * and any decoding failure is reported as errorCode -1.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Text;
using RS232_Display_Controller.Classes;
using RS232_Display_Controller.COMController;

namespace RS232_Display_Controller.CommandBuilder
{
	/// <summary>
	/// Command builder for Samsung Screens
	/// </summary>
	public class SamsungScreenCommandBuilder : ScreenCommandBuilder
	{
        /// <summary>
        /// Head of the message frame
        /// </summary>
		private static readonly string HEAD = "AA";

		/// <summary>
		/// One shared instance: 9600 baud, no parity, 8 data bits, one stop bit, no handshaking.
		/// </summary>
		static readonly SerialPortSpec portSpec = new SerialPortSpec(
			9600, Parity.None, 8, StopBits.One, Handshake.None);

	    /// <summary>
	    /// Rewritten by each BuildParamsData call and read back by GetParamsData; it starts empty.
	    /// </summary>
	    private string paramsData = "";

        /// <summary>
        /// Constructor
        /// </summary>
        public SamsungScreenCommandBuilder()
		{
			// The ID placeholder is always the second byte and is replaced on each call with the
			// entry from screenIds.
			this.commandValues.Add(ComController.Commands.POWER_OFF, "11 ID 01 00");
			this.commandValues.Add(ComController.Commands.POWER_ON, "11 ID 01 01");
			this.commandValues.Add(ComController.Commands.INPUT_VGA, "14 ID 01 14");
			this.commandValues.Add(ComController.Commands.INPUT_RGB, "14 ID 01 08");
			this.commandValues.Add(ComController.Commands.INPUT_DVI, "14 ID 01 18");
            this.commandValues.Add(ComController.Commands.INPUT_HDMI, "14 ID 01 21");
            this.commandValues.Add(ComController.Commands.STATUS, "00 ID 00");
            this.commandValues.Add(ComController.Commands.SERIAL, "0B ID 00");

            /*Command builders contain a lookup table which translates the decimal screen ids to hex representations for each brand.
              Fill this out here to support all Samsung screen IDs from 1 - 99 */
            for (int i = 1; i <= 99; i++)
            {
                // Keys are decimal text and values are two-digit hex: 10 maps to "0A" and 99 to
                // "63". Only exact keys match, so "07" is not found and falls back to "*".
                string hexId = i.ToString("X");
                if (hexId.Length == 1)
                {
                    hexId = "0" + hexId;
                }
                screenIds.Add(i.ToString(), hexId);
            }
            //Samsung Screens have special IDs for setting to ALL, and 0
            screenIds.Add("*", "FE");
            // The loop starts at 1, so this key does not collide with one it added.
            screenIds.Add("0", "FF");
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
            //Overload to send a string command to specific screen. Throw exception because we don't support this on Samsungs
            throw new InvalidOperationException("String commands not yet implemented for Samsung devices");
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

		    if (this.commandValues.TryGetValue(command, out commandValue) == true)
			{
                // For POWER_ON sent to "1", the text is "AA 11 01 01 01 " and the check code over
                // 11 01 01 01 is 0x14. The result is "AA 11 01 01 01 14", or "AA1101010114" with
                // stripSpaces.
                StringBuilder message = new StringBuilder();

                message.Append(HEAD + " ");
                message.Append(commandValue.Replace("ID", screenId) + " ");
                // Replace strips every occurrence of "AA", not only the head, so the check code
                // covers exactly the bytes after the head only while no body byte is AA.
                message.Append(this.CalculateCheckCode(message.ToString().Replace(HEAD, "")));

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

	    /// <summary>
	    /// The caller supplies hex bytes, optionally with an ID placeholder. An empty command, or
	    /// one whose check code fails to parse, comes back exactly as passed, unframed.
	    /// </summary>
	    public override string BuildCommandNew(string command, string destinationId, bool stripSpaces)
	    {
	        try
	        {
                string screenId = "";
                //Get the correct screenId.
                if (!screenIds.TryGetValue(destinationId, out screenId))
                {
                    screenId = screenIds["*"];
                }

                if (command != "")
	            {
	                StringBuilder message = new StringBuilder();

	                message.Append(HEAD + " ");
	                message.Append(command.Replace("ID", screenId) + " ");
	                // Substring(HEAD.Length) drops only the leading "AA". For "11 ID 01 01" sent
	                // to "*", the body " 11 FE 01 01 " sums to 273, so the frame ends in "11".
	                message.Append(this.CalculateCheckCode(message.ToString().Substring(HEAD.Length)));

	                if (stripSpaces)
	                {
	                    message.Replace(" ", "");
	                }

	                return message.ToString();
                }
	        }
	        catch (Exception ee)
	        {

	        }

	        return command;
	    }

	    public override string BuildCompleteCommand(string command)
	    {
	        return command;
	    }

	    /// <summary>
	    /// Sums the hex bytes and keeps the low byte, without inverting: 273 is "111" and gives
	    /// "11", 20 gives "14", and 5 gives "05". Odd-length or non-hex text throws a plain
	    /// Exception.
	    /// </summary>
	    protected override string CalculateCheckCode(string messageBody)
		{
			int intCs = 0;

			messageBody = messageBody.Replace(" ", "");

			//Iterate through the messageBody
			for (int i = 0; i < messageBody.Length; i += 2)
			{
				try
				{
					int currentInt = Convert.ToInt32(messageBody.Substring(i, 2), 16); 
					intCs += currentInt;
				}
				catch (Exception ex)
				{
					throw new Exception("Error calculating checkcode: " + ex.Message);
				}
			}

			//Convert to a hex value, and take the least significant byte
			string hexCs = intCs.ToString("X");

			if (hexCs.Length >= 3)
			{
				return hexCs.Substring(hexCs.Length - 2, 2);
			}
			else if (hexCs.Length == 2)
			{
				return hexCs;
			}
			else
			{
				return "0" + hexCs;
			}
		}

        /// <summary>
        /// dataBytes is not set. A reply under five bytes, a NAK under seven bytes, or an unknown
        /// marker all end in the catch with success false and errorCode -1.
        /// </summary>
        public override CommandResponse BuildResponse(byte[] buff)
        {
            CommandResponse response = new CommandResponse();

            try
            {
                List<string> hexValues = new List<string>();

                foreach (byte currentByte in buff)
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
                    throw new Exception("Invalid ACK/NACK byte");
                }

                if (response.success)
                {
                    // -2 marks a successful reply. data holds the bytes from index 6 up to but not
                    // including the last, joined by dashes.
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
                    response.errorCode = Int32.Parse(hexValues[6], System.Globalization.NumberStyles.HexNumber);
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
	    /// Reads only the first byteLength bytes; a byteLength outside buff throws inside the try
	    /// and ends as errorCode -1.
	    /// </summary>
	    public override CommandResponse BuildResponseNew(byte[] buff, int byteLength)
	    {
            CommandResponse response = new CommandResponse();

            try
            {
                List<string> hexValues = new List<string>();

                // Only the byteLength bytes received are read, not the rest of the buffer.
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
                    throw new Exception("Invalid ACK/NACK byte");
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
                    response.errorCode = Int32.Parse(hexValues[6], System.Globalization.NumberStyles.HexNumber);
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
	    /// Each argument must be decimal text. Convert.ToInt32 throws on anything else and nothing
	    /// here catches it, leaving paramsData holding only the values already added.
	    /// </summary>
	    public override void BuildParamsData(List<string> args)
	    {
	        paramsData = "";
            for (int i = 0; i < args.Count; i++)
            {
                var current = System.Convert.ToInt32(args[i]);
                var hexValue = Calculations.DecToHex(current);
                // An odd-length result such as "ABC" becomes "0ABC", so the values concatenated
                // below stay whole bytes, with no separator between them.
                if (hexValue.Length % 2 != 0)
                {
                    //Need even number of bytes. Insert 0 in front
                    hexValue = "0" + hexValue;
                }
                 this.paramsData += hexValue;
            }
	    }

	    /// <summary>
	    /// Appends the paramsData argument, not the stored field, with no space or check code
	    /// added.
	    /// </summary>
	    public override string BuildCommandWithParamsData(string currentMessage, string paramsData)
	    {
	        return currentMessage + paramsData;
	    }

	    public override string GetParamsData()
	    {
	        return this.paramsData;
	    }
	}
}
