/*
 * Builds text commands for one screen type. The caller's command text has its ID placeholder
 * replaced by a two-digit decimal screen id, parameters are appended as space-separated hex
 * values, and the message ends with a carriage return. GetCommunicationsMessageType reports ASCII,
 * which SocketCommunicator encodes with ASCII instead of parsing as hex. No check code is added,
 * and the enum BuildCommand returns an empty string. Replies are marked successful and read as
 * characters with the last byte dropped.
 */
using System.Collections.Generic;
using System.IO.Ports;
using RS232_Display_Controller.Classes;
using RS232_Display_Controller.COMController;
using RS232_Display_Controller.CommandBuilder;

namespace RS232_Display_Controller
{
	/// <summary>
	/// Command builder for LG Screens
	/// </summary>
	public class LGCommandBuilder : ScreenCommandBuilder
	{

	    /// <summary>
	    /// Reset and filled by BuildParamsData, and read back by GetParamsData.
	    /// </summary>
	    private string paramsData = "";

        /// <summary>
        /// Constructor
        /// </summary>
		public LGCommandBuilder()
		{
            try
            {
                //Create two-digit strings for each screen ID
                for (int i = 0; i <= 99; i++)
                {
                    // Ids "0" to "9" get a leading zero, e.g. "7" maps to "07"; "*" later maps to
                    // "00", the same text as id 0.
                    string screenId = System.Convert.ToString(i);
                    if (screenId.Length == 1)
                    {
                        screenId = "0" + screenId;
                    }
                    screenIds.Add(System.Convert.ToString(i), screenId);
                }

                screenIds.Add("*", "00");
            }
            catch (System.Exception ee)
            {

            }
		}

        static readonly SerialPortSpec portSpec = new SerialPortSpec(
            9600, Parity.None, 8, StopBits.One, Handshake.None);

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
        /// <param name="command"></param>
        /// <param name="destinationId"></param>
        public override string BuildCommand(string command, string destinationId, bool stripSpaces)
		{
			// Returned unchanged; destinationId and stripSpaces are ignored.
			return command;
		}

        /// <summary>
        /// Builds a command to be sent via the serial port
        /// </summary>
        /// <param name="command"></param>
        /// <param name="destinationId"></param>
        public override string BuildCommand(ComController.Commands command, string destinationId, bool stripSpaces)
		{
			return "";
		}

		/// <summary>
		/// For "xx ID 01" sent to "5", the result is "xx 05 01". stripSpaces is ignored, an empty
		/// command is returned as is, and a failure is written to the console with the command
		/// returned unsubstituted.
		/// </summary>
		public override string BuildCommandNew(string command, string destinationId, bool stripSpaces)
		{
		    try
            {
                string screenId;
                if (!screenIds.TryGetValue(destinationId, out screenId))
                {
                    screenId = screenIds["*"];
                }
                if (!command.Equals(""))
                {
                    // Every "ID" in the text is replaced, not just a single placeholder.
                    command = command.Replace("ID", screenId);
                }

            }
            catch (System.Exception ee)
            {
                System.Console.WriteLine("Unable to build LG command: " + ee.Message);
            }

            return command;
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
            // dataBytes holds the buffer as given, and success is set with no check of the
            // content.
            response.dataBytes = buff;

            //Convert byte array to string message
            List<string> chars = new List<string>();
            foreach (byte currentByte in buff)
            {
                chars.Add(System.Convert.ToChar(currentByte).ToString());
            }
            string data = "";
            // Stops before the final byte, so a reply ending in a carriage return loses it; an
            // empty buffer gives "".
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
            // An ArraySegment with byteLength beyond buff throws, and nothing here catches it.
            foreach (byte currentByte in new System.ArraySegment<byte>(buff, 0, byteLength))
            {
                // Only the byteLength bytes received are read, not the rest of the buffer.
                chars.Add(System.Convert.ToChar(currentByte).ToString());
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
            try
            {
                // Reset first so earlier arguments do not carry over. A non-numeric argument
                // throws inside the try and leaves only the values before it.
                paramsData = "";
                foreach (var t in args)
                {
                    int current = System.Convert.ToInt32(t);
                    string hexValue = Calculations.DecToHex(current);
                    // Each value is prefixed with a space and not padded, so the result already
                    // starts with the separator that follows the command text.
                    paramsData += " " + hexValue;
                }
            }
            catch(System.Exception ee)
            {
                
            }
        }

	    public override string BuildCommandWithParamsData(string currentMessage, string paramsData)
	    {
	        // The carriage return ends the message; e.g. "xx 05" with " 1E" gives "xx 05 1E\r".
	        return currentMessage + paramsData + "\r";
	    }

	    public override string GetParamsData()
	    {
	        return paramsData;
	    }

	    public override CommunicationsMessageType GetCommunicationsMessageType()
	    {
	        return CommunicationsMessageType.ASCII;
	    }
	}
}
