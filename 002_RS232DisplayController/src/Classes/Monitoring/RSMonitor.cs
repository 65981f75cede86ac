/*
 * Runs the display's monitoring tasks on a schedule and keeps a short history of their results. A
 * one-shot monitor timer checks about once a second, sends each task whose interval has passed
 * through RSMain, records OK or FAILED in rsMonitorLog, and runs the recovery command on failure.
 * A second timer writes that list to a JSON file in rsMain's data directory. A third timer posts
 * it to rsMain.RSURL and clears it when the server reports success. Each timer is re-armed only at
 * the end of its own callback, so a callback never overlaps itself.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Threading;
using RS232_Display_Controller.COMController;
using RS232_Display_Controller.CommandBuilder;
using RS232_Display_Controller.Classes.Structure;
using RS232_Display_Controller.Classes.General;
using Newtonsoft.Json;
using System.IO;
using System.Collections.Specialized;
using Newtonsoft.Json.Linq;

namespace RS232_Display_Controller.Classes.Monitoring
{
    public class RSMonitor
    {
        RSMain rsMain = null;

        /// <summary>
        /// In-memory history, shared by the monitor, save and upload callbacks; it is null until it
        /// is loaded from file or until the first entry is added.
        /// </summary>
        private List<RSMonitoringLog> rsMonitorLog = null;

        private static string monitoringLogFile = "rs232Monitoring-log.json";
        /// <summary>
        /// This field is static, so every instance uses the path set by the most recently
        /// constructed monitor.
        /// </summary>
        private static string monitoringLogFullFilePath = "";

        private Timer monitorTimer;
        private Timer saveLogTimer;
        private Timer uploadMonitorLogTimer;

        /// <summary>
        /// Interval fields are in seconds; tasks whose interval is below monitoringMinimumInterval
        /// are never run.
        /// </summary>
        private int monitoringMinimumInterval = 60;
        private int saveLogInterval = 60;
        private int monitoringLogUploadInterval = 3600;

        /// <summary>
        /// Trimming threshold used by AddToMonitorLog; the list can hold one entry more than this.
        /// </summary>
        public int MAX_LOG_THRESHOLD = 10;

        public RSMonitor(RSMain rsMain, int monitoringMinimumInterval, int monitoringLogUploadInterval)
        {
            try
            {
                this.rsMain = rsMain;
                this.monitoringMinimumInterval = monitoringMinimumInterval;
                this.monitoringLogUploadInterval = monitoringLogUploadInterval;

                monitoringLogFullFilePath = rsMain.DataDirectory + monitoringLogFile;

                // Loaded before any timer exists, so entries saved by an earlier run are kept and
                // later uploaded.
                LoadMonitorLog();

                monitorTimer = new Timer(new TimerCallback(monitorTimer_Callback), null, 60000, Timeout.Infinite); // initial wait: 60s
                saveLogTimer = new Timer(new TimerCallback(saveLogTimer_Callback), null, 60000, Timeout.Infinite); // initial wait: 60s
                // Due times are in milliseconds and the period is Infinite, so each timer fires
                // once until re-armed. The first upload comes one full upload interval after
                // start, e.g. 3600 s becomes 3,600,000 ms.
                uploadMonitorLogTimer = new Timer(new TimerCallback(uploadMonitorTimer_Callback), null, monitoringLogUploadInterval*1000, Timeout.Infinite);
            }
            catch (Exception ex)
            {
            }
        }

        private void monitorTimer_Callback(object param)
        {
            try
            {
                if(this.rsMain.RSData.rsMonitoringTasks != null && this.rsMain.RSData.rsMonitoringTasks.Count > 0)
                {
                    for(int i=0; i < this.rsMain.RSData.rsMonitoringTasks.Count; i++)
                    {
                        RSMonitoringTask task = this.rsMain.RSData.rsMonitoringTasks[i];
                        // Tasks with an interval below the configured minimum are skipped on every
                        // pass.
                        if (task.interval >= monitoringMinimumInterval)
                        {
                            if(!string.IsNullOrEmpty(task.lastRanTimestamp) || !string.IsNullOrEmpty(task.lastRanTimestamp))
                            {
                                // The stored stamp ends in Z, so Parse reads it as UTC and returns
                                // local time; ToUniversalTime brings it back to UTC for the
                                // comparison.
                                DateTime taskstamp = DateTime.Parse(task.lastRanTimestamp).ToUniversalTime();
                                DateTime nextTaskStamp = taskstamp.AddSeconds(task.interval);
                                // Example: an interval of 300 and a last run at 10:00:00 UTC give
                                // a next stamp of 10:05:00, and the task runs on the first check
                                // after that.
                                if(DateTime.UtcNow > nextTaskStamp)
                                {
                                    RS232_Display_Controller.Classes.General.Log.WriteToLog("Running RS232 Monitor Task: " + task.rsCommand + ", Interval: " + task.interval, Log.LogType.INFO);
                                    RunRSTask(task);
                                    // Stamped after RunRSTask returns, which can take several
                                    // seconds while RSMain waits for a reply, so the next run is
                                    // measured from the end of this one.
                                    task.lastRanTimestamp = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ssZ");
                                }
                            }
                            else
                            {
                                // A task with no recorded run, such as one newly downloaded, runs
                                // at the first check.
                                RS232_Display_Controller.Classes.General.Log.WriteToLog("Running RS232 Monitor Task: " + task.rsCommand + ", Interval: " + task.interval, Log.LogType.INFO);
                                RunRSTask(task);
                                task.lastRanTimestamp = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ssZ");
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }
            // Checks again 1 s after this pass ends, unless Dispose has stopped the monitor; the task
            // intervals set the real schedule.
            monitorTimer?.Change(1000, Timeout.Infinite); // 1s
        }

        private void saveLogTimer_Callback(object param)
        {
            try
            {
                if(this.rsMonitorLog != null && this.rsMonitorLog.Count > 0)
                {
                    // Overwrites the file with the whole list each time rather than appending.
                    Common.WriteTextToFile(JsonConvert.SerializeObject(this.rsMonitorLog, Formatting.Indented), monitoringLogFullFilePath, false);
                }
                else
                {
                    // An empty or null list empties the file, so a log cleared after upload is not
                    // reloaded on the next start.
                    Common.WriteTextToFile("", monitoringLogFullFilePath, false);
                }
            }
            catch (Exception ex)
            {
            }
            saveLogTimer?.Change(saveLogInterval * 1000, Timeout.Infinite); // saveLogInterval
        }

        private void uploadMonitorTimer_Callback(object param)
        {
            try
            {
                // Nothing is sent while the list is empty or null.
                if (this.rsMonitorLog != null && this.rsMonitorLog.Count > 0)
                {
                    this.PostLogToDB();
                }
            }
            catch (Exception ex)
            {
            }
            uploadMonitorLogTimer?.Change(monitoringLogUploadInterval * 1000, Timeout.Infinite); // monitoringLogUploadInterval
        }

        public void RunRSTask(RSMonitoringTask task)
        {
            try
            {
                // Commands are looked up by their unityCommand name. An unknown name gives null,
                // which ExecuteRSCommand turns into a false result and so a FAILED entry.
                RSCommand cmd = this.rsMain.GetRSCommand(task.rsCommand);
                string response;
                // false means the send failed or no non-blank reply came within RSMain's wait of
                // about five seconds.
                bool result = this.rsMain.ExecuteRSCommand(cmd, task, out response);
                if (result == false)
                {
                    //no response, add to monitor log
                    //execute action rs command, if present, to recover
                    RS232_Display_Controller.Classes.General.Log.WriteToLog("RS232 Command failed to execute!", Log.LogType.ERROR);
                    this.AddToMonitorLog(task.rsCommand, response, false);
                    // Recovery runs only when an action command is named; its result is written to
                    // the text log but not to the monitor log.
                    if(task.actionRSCommand.Equals("", StringComparison.OrdinalIgnoreCase) == false)
                    {
                        RSCommand actioncmd = this.rsMain.GetRSCommand(task.actionRSCommand);
                        result = this.rsMain.ExecuteRSCommand(actioncmd, task, out response);
                        RS232_Display_Controller.Classes.General.Log.WriteToLog("RS232 Action Command result: " + result, Log.LogType.INFO);
                    }
                }
                else
                {
                    //check if response doesn't match expected, add to monitor log
                    //execute action rs command to recover
                    if (response.Equals(task.expectedResponse, StringComparison.OrdinalIgnoreCase) == true)
                    {
                        this.AddToMonitorLog(task.rsCommand, response, true);
                    }
                    else
                    {
                        this.AddToMonitorLog(task.rsCommand, response, false);
                        if (string.IsNullOrEmpty(task.actionRSCommand) == false)
                        {
                            RSCommand actioncmd = this.rsMain.GetRSCommand(task.actionRSCommand);
                            result = this.rsMain.ExecuteRSCommand(actioncmd, task, out response);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        public void AddToMonitorLog(string command, string response, bool status)
        {
            try
            {
                if(this.rsMonitorLog == null)
                {
                    this.rsMonitorLog = new List<RSMonitoringLog>();
                }

                // displayName comes from the serial controller's current screen type, and the
                // timestamp is UTC in yyyy-MM-dd HH:mm:ss form with no zone suffix.
                RSMonitoringLog log = new RSMonitoringLog()
                {
                    displayName = RS232_Display_Controller.COMController.ComController.comController.screenType.ToString(),
                    rsCommand = command,
                    commandResponse = response,
                    status = status  == true ? RSMonitoringLog.Status.OK.ToString() : RSMonitoringLog.Status.FAILED.ToString(),
                    timestamp = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss")
                };

                // The oldest entry is dropped first. With the default threshold of 10, the list
                // grows to 11 entries; after that each add removes one and adds one, so the count
                // stays 11.
                if(rsMonitorLog.Count > MAX_LOG_THRESHOLD)
                {
                    rsMonitorLog.RemoveAt(0); // delete first
                }
                rsMonitorLog.Add(log);
            }
            catch (Exception ex)
            {

            }
        }

        public void LoadMonitorLog()
        {
            try
            {
                // A missing or unreadable file ends in the catch and leaves the list null. An
                // empty file, as written after a cleared log, also deserializes to null.
                string strlog = File.ReadAllText(monitoringLogFullFilePath);
                this.rsMonitorLog = JsonConvert.DeserializeObject<List<RSMonitoringLog>>(strlog);
            }
            catch (Exception ex)
            {
                RS232_Display_Controller.Classes.General.Log.WriteToLog("Error loading RS232 Monitoring Log: " + ex.Message, Log.LogType.ERROR);
            }
        }

        private void PostLogToDB()
        {
            try
            {
                // Posting needs a positive unitId and a non-empty mac; otherwise the log is kept
                // for a later attempt.
                if (this.rsMain.unitId > 0 && !this.rsMain.mac.Equals(""))
                {
                    string json = JsonConvert.SerializeObject(this.rsMonitorLog, Formatting.Indented);

                    NameValueCollection postData = new NameValueCollection();
                    postData.Add("requestType", "update");
                    postData.Add("type", "monitor_log");
                    postData.Add("unitID", Convert.ToString(this.rsMain.unitId));
                    postData.Add("mac", this.rsMain.mac);
                    // The whole list is sent as one indented JSON string in the rsMonitorJSON form
                    // field.
                    postData.Add("rsMonitorJSON", json);

                    Log.WriteToLog("mac: " + this.rsMain.mac, Log.LogType.INFO);
                    Log.WriteToLog("unit_id: " + Convert.ToString(this.rsMain.unitId), Log.LogType.INFO);

                    string resp = WebUtils.postForResponse(new Uri(this.rsMain.RSURL), postData);
                    // postForResponse returns an empty reply on any failure, and that leaves the
                    // list untouched for the next upload.
                    if(resp != "")
                    {
                        JObject o = JObject.Parse(resp);
                        // A reply that is not JSON or has no success field throws and is logged by
                        // the catch below. Only a success value of true, in any letter case,
                        // clears the list.
                        if(o["success"].ToString().Equals("true", StringComparison.OrdinalIgnoreCase) == true)
                        {
                            this.rsMonitorLog.Clear();
                            RS232_Display_Controller.Classes.General.Log.WriteToLog("RS232 Monitor log POSTED successfully & cleared!", Log.LogType.SUCCESS);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                RS232_Display_Controller.Classes.General.Log.WriteToLog("Unable to POST RS232 Monitor Log to DB: " + ex.Message, Log.LogType.ERROR);
            }
        }

        /// <summary>
        /// The monitor, save and upload timers are stopped.
        /// </summary>
        public void Dispose()
        {
            try
            {
                // Each timer field is nulled after disposal, so a callback that is already running
                // skips its final ?.Change re-arm.
                if (monitorTimer != null)
                {
                    monitorTimer.Dispose();
                    monitorTimer = null;
                }
                saveLogTimer?.Dispose();
                saveLogTimer = null;
                uploadMonitorLogTimer?.Dispose();
                uploadMonitorLogTimer = null;
            }
            catch (Exception ex)
            {
            }
        }
    }

    /// <summary>
    /// One monitoring result as stored in the JSON file and sent to the server; status holds the
    /// name of an OK or FAILED value.
    /// </summary>
    class RSMonitoringLog
    {
        public string displayName { get; set; }
        public string rsCommand { get; set; }
        public string commandResponse { get; set; }
        public string status { get; set; }
        public string timestamp { get; set; }

        public enum Status
        {
            OK,
            FAILED
        }
    }
}
