/*
 * Holds the serial command set and monitoring tasks for one display unit, and sends those commands
 * through ComController. At start the data is read from a JSON file in the data directory. One
 * timer then refreshes it from the server at RSURL every rs232CommandsInterval seconds, and
 * another writes it back to the file every 60 s. ExecuteRSCommand sends a command and polls for
 * about five seconds for the reply that RSCallback stores. The constructor also creates the
 * RSMonitor, which reads RSData and calls ExecuteRSCommand.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RS232_Display_Controller.Classes.General;
using RS232_Display_Controller.Classes.Monitoring;
using RS232_Display_Controller.Classes.Structure;
using RS232_Display_Controller.CommandBuilder;
using RS232_Display_Controller.COMController;
using UnityConfig;

namespace RS232_Display_Controller.Classes
{
    public class RSMain
    {
        public RSMonitor rsMonitor;
        private Timer downloadCommandsTimer;
        private Timer saveRSCommandsTimer;

        public string RSCommandsFile = "rscommands.json";
        public string RSCommandsFilePath = "";
        public string DataDirectory = "";
        public string RSURL = "";
        /// <summary>
        /// Replaced as a whole by file loads and downloads, so readers such as RSMonitor see
        /// whichever instance is current. Its lists can be null when the file or server supplied
        /// none.
        /// </summary>
        public RSMainStructure RSData = new RSMainStructure();

        public int unitId = 0;
        /// <summary>
        /// unitId and mac identify this unit in every server request; a unitId of 0 or less stops
        /// both command downloads and monitor-log uploads.
        /// </summary>
        public string mac = "";
        /// <summary>
        /// Seconds between server refreshes.
        /// </summary>
        public int rs232CommandsInterval = 3600;

        /// <summary>
        /// Last reply text stored by RSCallback and polled by ExecuteRSCommand; empty means no
        /// reply yet.
        /// </summary>
        private string rsresponse = "";

        public RSMain(string dataDirectory, string rsURL, int unitId, string mac, int rs232CommandsInterval, int rs232MonitoringMinInterval, int rs232MonitorLogUploadInterval)
        {
            try
            {
                this.DataDirectory = dataDirectory;
                // DataDirectory is joined by plain concatenation, so it must already end with a
                // path separator.
                this.RSCommandsFilePath = this.DataDirectory + this.RSCommandsFile;
                this.unitId = unitId;
                this.mac = mac;
                this.rs232CommandsInterval = rs232CommandsInterval;
                this.RSURL = rsURL;

                // Loaded before the timers and the monitor are created, so both start from the
                // saved data.
                this.LoadRSCommandsFromFile();

                // Both timers first fire 60 s after start and are re-armed at the end of each
                // callback, so no callback overlaps itself.
                this.downloadCommandsTimer = new Timer(new TimerCallback(this.DownloadRSCallback), null, 60000, Timeout.Infinite); // initial wait: 60s
                this.saveRSCommandsTimer = new Timer(new TimerCallback(this.SaveRSCallback), null, 60000, Timeout.Infinite); // initial wait: 60s

                // Created last because RSMonitor reads this instance's DataDirectory in its
                // constructor.
                this.rsMonitor = new RSMonitor(this, rs232MonitoringMinInterval, rs232MonitorLogUploadInterval);
            }
            catch (Exception ex)
            {
            }
        }

        public void LoadRSCommandsFromFile()
        {
            try
            {
                string json = this.GetRSDataFromFile();
                // DeserializeJSONString ignores the passed-in value and returns either the parsed
                // data or a new empty structure (also for empty text), never null.
                this.RSData = DeserializeJSONString(json, this.RSData);

                RS232_Display_Controller.Classes.General.Log.WriteToLog("RS232 Commands Loaded: " + json, Log.LogType.TRACE);
            }
            catch (Exception ex)
            {
                
            }
        }

        public void DownloadRSCallback(object param)
        {
            try
            {
                // When unitId is 0 or less the request is skipped, but the timer is still
                // re-armed.
                if (this.unitId > 0)
                {
                    string json = this.GetRSCommandsFromDB(this.unitId, this.mac, this.RSURL);
                    // An empty reply means the request failed, and the current data is kept.
                    if (json != "")
                    {
                        try
                        {
                            var data = JsonConvert.DeserializeObject<RSMainStructure>(json);

                             // Merge latest execution timestamps with current
                            if (data.rsMonitoringTasks != null)
                            {
                                // Tasks are matched by rsCommand in the current RSData, which is
                                // still the old one at this point. A refreshed task therefore
                                // keeps its last-run stamp and does not run again at once, while a
                                // new task has no stamp and runs at the monitor's next check.
                                foreach (RSMonitoringTask curTask in data.rsMonitoringTasks)
                                {
                                    RSMonitoringTask existingTask = GetRSMonitoringTask(curTask.rsCommand);
                                    if (existingTask != null)
                                    {
                                        curTask.lastRanTimestamp = existingTask.lastRanTimestamp;
                                    }
                                }
                            }

                            // The new structure replaces the old one in a single assignment.
                            this.RSData = data;

                            RS232_Display_Controller.Classes.General.Log.WriteToLog("RS Commands/Monitoring Tasks downloaded successfully!", Log.LogType.INFO);
                        }
                        catch (Exception ex)
                        {
                            RS232_Display_Controller.Classes.General.Log.WriteToLog("No RS Commands Available: ", Log.LogType.WARNING);
                            // Reached when the reply does not deserialize as a command structure.
                            // If it is a JSON object whose success field reads false, both lists
                            // are emptied in place, which stops all monitoring until a later
                            // download succeeds. Any other object leaves the data unchanged, and a
                            // non-JSON reply throws to the outer catch.
                            JObject o = JObject.Parse(json);
                            if (o["success"].ToString().Equals("false", StringComparison.OrdinalIgnoreCase) == true)
                            {
                                if (RSData != null)
                                {
                                    this.RSData.rsCommands?.Clear();
                                    this.RSData.rsMonitoringTasks?.Clear();
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }
            // Re-armed after every pass, whether or not it succeeded; the default 3600 becomes
            // 3,600,000 ms.
            this.downloadCommandsTimer.Change(this.rs232CommandsInterval * 1000, Timeout.Infinite); // default: 3600s
        }

        private void SaveRSCallback(object param)
        {
            try
            {
                // Overwrites the file with the current RSData. If serialization fails, the empty
                // string it returns is written instead, and the next load then starts from an
                // empty structure.
                WriteRSDataToFile(SerializeJSONToString(this.RSData));
            }
            catch (Exception ex)
            {
            }
            this.saveRSCommandsTimer.Change(60 * 1000, Timeout.Infinite); // 60s
        }

        /// <summary>
        /// Asks the server for all commands and tasks of this unit. Returns the reply text, or an
        /// empty string when the URL is invalid or the request fails.
        /// </summary>
        public string GetRSCommandsFromDB(int unitId, string mac, string rscommandsURL)
        {
            string resp = "";
            try
            {
                NameValueCollection postData = new NameValueCollection();
                postData.Add("unitID", Convert.ToString(unitId));
                postData.Add("mac", mac);
                postData.Add("requestType", "get");
                postData.Add("type", "all");

                resp = WebUtils.postForResponse(new Uri(rscommandsURL), postData);
            }
            catch(Exception ex)
            {
            }
            return resp;
        }

        /// <summary>
        /// Returns indented JSON, or an empty string if serialization throws.
        /// </summary>
        public static string SerializeJSONToString(object value)
        {
            try
            {
                return JsonConvert.SerializeObject(value, Formatting.Indented);
            }
            catch (System.Exception e) { }
            return String.Empty;
        }

        public static RSMainStructure DeserializeJSONString(string jsonData, RSMainStructure rsData)
        {
            try
            {
                rsData = JsonConvert.DeserializeObject<RSMainStructure>(jsonData) ?? new RSMainStructure();
                return rsData;
            }
            catch (System.Exception e) { }
            // A new empty structure has null lists, which GetRSCommand and GetRSMonitoringTask
            // answer with null.
            return new RSMainStructure();
        }


        ////////////////////////
        ///    FILE I/O    /////
        ////////////////////////

        private string GetRSDataFromFile()
        {
            try
            {
                // A missing or unreadable file yields an empty string, which DeserializeJSONString
                // turns into an empty structure.
                if (this.RSCommandsFilePath != null)
                    return File.ReadAllText(this.RSCommandsFilePath);
            }
            catch (System.Exception e) { }
            return "";
        }

        public void WriteRSDataToFile(string json)
        {
            try
            {
                // The last argument false makes this overwrite the file rather than append to it.
                Common.WriteTextToFile(json, this.RSCommandsFilePath, false);
				return;
            }
            catch (System.Exception e) { }
        }

        /// <summary>
        /// Finds the first command whose unityCommand equals command exactly and returns the field
        /// named by type; "FullorMessageCommand" maps to fullOrPartial. For example, type "message"
        /// returns that command's message. A null or unknown type, no match or a null list gives an
        /// empty string.
        /// </summary>
        public static string GetRSValueFromKey(string command, List<RSCommand> rsData, string type)
        {
            try
            {
                foreach (var rs in rsData)
                {
                    if (rs.unityCommand == command)
                    {
                        if(type != null)
                        {
                            switch (type)
                            {
                                case "displayName":
                                    return rs.displayName;
                                case "commandName":
                                    return rs.commandName;
                                case "unityCommand":
                                    return rs.unityCommand;
                                case "operation":
                                    return rs.operation;
                                case "message":
                                    return rs.message;
                                case "FullorMessageCommand":
                                    return rs.fullOrPartial;
                                default:
                                    break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }
            return "";
        }

        /// <summary>
        /// Returns the first command whose unityCommand matches exactly and case-sensitively.
        /// Returns null when none matches or rsCommands is null.
        /// </summary>
        public RSCommand GetRSCommand(string command)
        {
            try
            {
                foreach (RSCommand rs in RSData.rsCommands)
                {
                    if (rs.unityCommand == command)
                    {
                        return rs;
                    }
                }
            }
            catch (Exception ex)
            {
            }
            return null;
        }

        /// <summary>
        /// The same lookup over the monitoring tasks, keyed by rsCommand.
        /// </summary>
        public RSMonitoringTask GetRSMonitoringTask(string command)
        {
            try
            {
                foreach (RSMonitoringTask rs in RSData.rsMonitoringTasks)
                {
                    if (rs.rsCommand == command)
                    {
                        return rs;
                    }
                }
            }
            catch (Exception ex)
            {
            }
            return null;
        }

        /// <summary>
        /// Returns true only when a non-blank reply arrived, and response then holds it; otherwise
        /// response is empty.
        /// </summary>
        public bool ExecuteRSCommand(RSCommand rs, RSMonitoringTask task, out string response)
        {
            try
            {
                string message = rs.message;
                bool result = false;
                string error = "";
                // Cleared before sending, so a late reply to an earlier command is not taken for
                // this one and this one's reply, which RSCallback fills in from another thread, is
                // not wiped out.
                rsresponse = "";
                // A fullOrPartial of "Full", in any letter case, sends message as a complete
                // command. Anything else, including null, goes through SendCommandNew with the
                // task's monitorId, so that path needs a non-null task.
                if (rs.fullOrPartial != null && rs.fullOrPartial.Equals("Full", StringComparison.OrdinalIgnoreCase))
                {
                    result = ComController.comController.SendCompleteCommand(rs.message, this.RSCallback, ref error, ComController.comController.GetScreenBuilder().GetCommunicationsMessageType());
                }
                else
                {
                    result = ComController.comController.SendCommandNew(message, task.monitorId, this.RSCallback, ref error, ComController.comController.GetScreenBuilder().GetCommunicationsMessageType());
                }

                // The loop sleeps one second at a time and gives up after five sleeps, so a reply
                // is awaited for about five seconds. RSCallback ends the wait early by filling
                // rsresponse.
                if (result == true)
                {
                    int count = 0;
                    while (rsresponse == "")
                    {
                        if (count >= 5)
                            break;

                        System.Threading.Thread.Sleep(1000);
                        count++;
                    }

                    // A reply made only of whitespace counts as no reply.
                    if (!string.IsNullOrEmpty(rsresponse) && !string.IsNullOrWhiteSpace(rsresponse))
                    {
                        response = rsresponse;
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                RS232_Display_Controller.Classes.General.Log.WriteToLog("RSMain ExecuteRSCommand ERR: " + ex.Message, Log.LogType.INFO);
            }

            response = "";
            return false;
        }

        public void RSCallback(CommandResponse response)
        {
            try
            {
                // Storing the data here ends ExecuteRSCommand's polling loop at its next check.
                rsresponse = response.data;
                RS232_Display_Controller.Classes.General.Log.WriteToLog("RS232 Response Received (RSMain): " + rsresponse, Log.LogType.INFO);
            }
            catch (Exception ex)
            {
            }
        }
    }

    /// <summary>
    /// One command definition from the server: unityCommand is the lookup name, message is the text
    /// sent, and fullOrPartial chooses how ExecuteRSCommand sends it.
    /// </summary>
    public class RSCommand
    {
        public string displayName { get; set; }
        public string commandName { get; set; }
        public string unityCommand { get; set; }
        public string operation { get; set; }
        public string message { get; set; }
        public string fullOrPartial { get; set; }
    }
}
