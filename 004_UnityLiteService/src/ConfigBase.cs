/*
 * Holds the service's settings as plain get/set properties, with one method that replaces the
 * screenshot posting interval only when the new value is at least 600.
 */
using System.Collections.Generic;

namespace Unity_Lite_Service
{

    public class ConfigBase
    {
        public string rs232Port { get; set; }
        public string rs232IPAddress { get; set; }
        public int rs232IPPortNumber { get; set; }
        public string rs232ActiveInterface { get; set; }
        public string mac { get; set; }
        public string secondaryMAC { get; set; }
        /// <summary>
        /// No initializer is given, so this list stays null until something assigns it.
        /// </summary>
        public List<string> macFilters { get; set; }
        public bool stealthStart { get; set; }
        public bool customScreenshot { get; set; }
        public bool printSerialResponse { get; set; }
        public int feedCheckInterval { get; set; }
        public int brightnessCheckInterval { get; set; }
        /// <summary>
        /// UpdateScreenshotInterval is the only code here that writes this value, and it passes in
        /// a count named seconds.
        /// </summary>
        public int screenshotPostInterval { get; set; }
        public int uptimeHour { get; set; }
        public int uptimeOffDuration { get; set; }
	public string commandServerHost { get; set; }
        public int commandServerPort { get; set; }
        public string webServerRoot { get; set; }
        public int pingInterval { get; set; }
        public int maxPingAttempts { get; set; }        
        public int reconnectionTimeLow { get; set; }
        public int reconnectionTimeHigh { get; set; }
        public int infoPostInterval { get; set; }
        public int alertsInterval { get; set; }
        public int jobInterval { get; set; }        
        public int LocalServicePort { get; set; }
        public bool useBroadSignExternalID { get; set; }
        public string linuxGraphicalSudoCommand { get; set; }
        
        /// <summary>
        /// Callers get no signal whether the value was taken, so they should read
        /// screenshotPostInterval back if they need to know.
        /// </summary>
        public void UpdateScreenshotInterval(int seconds)
        {
            try
            {
                // A value of 599 is dropped and the old interval stays, while 600 or 3600 replace
                // it.
                if (seconds < 600) return;
                this.screenshotPostInterval = seconds;
            }
            catch (System.Exception)
            {
                // ignored
            }
        }
    }
}
