/*
 * Pairs a host address string with a port number; the constructor stores both as given, without
 * parsing or range checks.
 */
using System;

namespace RS232_Display_Controller
{
	public class LANPort
	{
		public LANPort(string ip, int port)
		{
            try
            {
                this.IP = ip;
                this.Port = port;
            }
            catch (Exception ee)
            {

            }
		}

        public string IP { get; set; }
        public int Port { get; set; }
	}
}
