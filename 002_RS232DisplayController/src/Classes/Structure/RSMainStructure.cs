/*
 * Shapes of the command set and monitoring tasks that RSMain reads from and writes to JSON.
 */
using System.Collections.Generic;

namespace RS232_Display_Controller.Classes.Structure
{
    public class RSMainStructure
    {
        public List<RSCommand> rsCommands { get; set; }
        public List<RSMonitoringTask> rsMonitoringTasks { get; set; }
    }

    public class RSMonitoringTask
    {
        public string rsCommand { get; set; }
        public string monitorId { get; set; }
        /// <summary>
        /// Interval is in seconds; lastRanTimestamp is a UTC stamp that stays empty until the first
        /// run.
        /// </summary>
        public int interval { get; set; }
        public string actionRSCommand { get; set; }
        public string lastRanTimestamp { get; set; }
        public string expectedResponse { get; set; }
    }
}
