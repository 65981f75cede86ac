/*
 * Groups the serial line settings that each command builder returns for opening its port: baud
 * rate, parity, data bits, stop bits and handshaking. All properties stay settable after
 * construction.
 */
using System.IO.Ports;

namespace RS232_Display_Controller.CommandBuilder
{
	public class SerialPortSpec
	{
		public SerialPortSpec(int baudRate, Parity parity, 
			int dataBits, StopBits stopBits, Handshake flowControl)
		{
			this.BaudRate = baudRate;
			this.Parity = parity;
			this.DataBits = dataBits;
			this.StopBits = stopBits;
			this.FlowControl = flowControl;
		}

		public int BaudRate { get; set; }
		public Parity Parity { get; set; }
		public int DataBits { get; set; }
		public StopBits StopBits { get; set; }
		public Handshake FlowControl { get; set; }
	}
}
