/*
 * Carries one command reply's outcome: a success flag, an error code, decoded text and the raw
 * reply bytes.
 */
namespace RS232_Display_Controller.CommandBuilder
{
	public class CommandResponse
	{
		public bool success
        {
            get; set;
        }
        public int errorCode
        {
            get; set;
        }
        public string data
        {
            get; set;
        }
        public byte[] dataBytes
        {
            get; set;
        }

        public override string ToString()
		{
		    // Success shows data and failure shows only errorCode, e.g. "Command Failed: -1".
		    return (success ? "Command Successful" : "Command Failed") + ": " + (success ? this.data : errorCode.ToString());
        }
	}
}
