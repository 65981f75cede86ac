/*
 * Maps commands for one screen type onto bare text codes and decodes its replies as plain
 * characters. Only POWER_OFF and POWER_ON have codes. String commands, complete commands and
 * params messages come back exactly as passed, with no screen id, framing or check code. Replies
 * are marked successful without any check, and their bytes are turned into characters with the
 * final byte dropped.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using RS232_Display_Controller.COMController;

namespace RS232_Display_Controller.CommandBuilder
{
	/// <summary>
	/// Command builder for Esprit Screens
	/// </summary>
	public class EspritScreenCommandBuilder : ScreenCommandBuilder
	{
		/// <summary>
		/// One instance is shared by every builder of this type, and its properties are settable,
		/// so a change made through GetSerialPortSpec is seen by all callers.
		/// </summary>
		static readonly SerialPortSpec portSpec = new SerialPortSpec(
			9600, Parity.None, 8, StopBits.One, Handshake.None);

	    /// <summary>
	    /// Never assigned in this class, so GetParamsData returns an empty string.
	    /// </summary>
	    private string paramsData = "";

        /// <summary>
        /// Constructor
        /// </summary>
		public EspritScreenCommandBuilder()
		{
			// Any Commands value not added here makes the enum BuildCommand throw.
			this.commandValues.Add(ComController.Commands.POWER_OFF, "b0");
			this.commandValues.Add(ComController.Commands.POWER_ON, "b1");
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
            return command;
        }

		public override string BuildCommandNew(string command, string destinationId, bool stripSpaces)
		{
		    return command;
		}

        /// <summary>
        /// Builds a command to be sent via the serial port
        /// </summary>
        public override string BuildCommand(ComController.Commands command, string destinationId, bool stripSpaces)
		{
			string commandValue = null;

			// destinationId and stripSpaces play no part, so the result is the stored code alone;
			// for example, POWER_ON gives "b1".
			if (this.commandValues.TryGetValue(command, out commandValue) == true)
			{
				return commandValue;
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

	    protected override string CalculateCheckCode(string messageBody)
		{
		    return "";
		}

	    public override CommandResponse BuildResponse(byte[] buff)
	    {
            CommandResponse response = new CommandResponse();
            response.success = true;
            response.dataBytes = buff;

            //Convert byte array to string message
            List<string> chars = new List<string>();
            foreach (byte currentByte in buff)
            {
                chars.Add(Convert.ToChar(currentByte).ToString());
            }
            string data = "";
            // Stops one short of the end, so the last byte is left out: bytes for 'O', 'K', '\r'
            // give "OK", and an empty buffer gives "".
            for (int i = 0; i < chars.Count - 1; i++)
            {
                data += chars[i];
            }
            response.data = data;

            return response;
        }

	    public override CommandResponse BuildResponseNew(byte[] buff, int byteLength)
	    {
	        CommandResponse response = new CommandResponse();
            response.success = true;
            response.dataBytes = buff;

            //Convert byte array to string message
            List<string> chars = new List<string>();
            // The ArraySegment throws if byteLength is negative or larger than buff, and nothing
            // here catches it; dataBytes still holds the whole buffer.
            foreach (byte currentByte in new ArraySegment<byte>(buff, 0, byteLength))
            {
                chars.Add(Convert.ToChar(currentByte).ToString());
            }
            string data = "";
            for (int i = 0; i < chars.Count - 1; i++)
            {
                data += chars[i];
            }
            response.data = data;

            return response;
        }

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
