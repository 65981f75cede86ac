/*
 * Keeps each display controller's brightness matched to the unit's configured value, and reads
 * diagnostic values from two sources. Construction creates a stopped one-shot timer and runs its
 * callback once straight away. Each pass stops the timer, writes displayBrightnessCurrent to any
 * controller in NovastarCtrl.controllers that reports a different value, removes ports that are
 * not initialised, and rearms the timer 30 s ahead. A static flag, shared across instances, makes
 * a pass skip its work while another is running. ReadPelreriaPdb turns a shell script's text
 * output into display-name/value pairs. Read10SquaredBoard probes free serial ports for a device
 * whose reply carries a marker, then collects labelled integers from five further commands.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Threading;

namespace Unity_Lite_Service.Classes.ControlBoard
{
    /// <summary>
    /// Each instance owns its own timer and NovastarCtrl helper, but the re-entry flag and the
    /// BrightnessTimings holder are static, so every instance of this class shares them.
    /// </summary>
    public class ControlBoardInfo
    {
        /// <summary>
        /// Holds a sunrise setting and a sunset setting, each made of a time kept as text and a
        /// brightness number.
        /// </summary>
        public class BrightnessTimings
        {
            public string SunriseTime { get; set; } = string.Empty;
            /// <summary>
            /// Until a value is assigned, each brightness stays at -1 and each time stays an empty
            /// string.
            /// </summary>
            public int SunriseBrightness { get; set; } = -1;

            public string SunsetTime { get; set; } = string.Empty;
            public int SunsetBrightness { get; set; } = -1;
        }

        /// <summary>
        /// One instance shared by every ControlBoardInfo object, created with the defaults above
        /// when the class is first used.
        /// </summary>
        private static BrightnessTimings brightnessSettings = new BrightnessTimings();
        /// <summary>
        /// Re-entry guard for daylightTimerCallback. It is set at the start of a pass and cleared
        /// in the finally block. Because it is static, a pass on one instance makes an overlapping
        /// call on any other instance skip its work.
        /// </summary>
        private static bool CheckingBrightness = false;
        /// <summary>
        /// One-shot timer that drives daylightTimerCallback. It is never given a period, and each
        /// pass schedules it once, 30 s ahead. So passes are spaced 30 s from the end of one to the
        /// start of the next, not at a fixed rate.
        /// </summary>
        System.Threading.Timer daylightTimer = null;
        /// <summary>
        /// Does the per-port brightness reads and writes. The list of ports it works on lives
        /// statically in NovastarCtrl.controllers.
        /// </summary>
        NovastarCtrl novastarCtrl = new NovastarCtrl();

        public ControlBoardInfo()
        {
            Log.WriteToLog("Entered ControlBoardInfo Constructor", Log.LogType.INFO, true);
            try
            {
                // The Timer constructor without a due time leaves the timer stopped, so it does
                // not fire until the callback's finally block arms it.
                daylightTimer = new System.Threading.Timer(daylightTimerCallback);
                // Runs the first brightness pass synchronously on the constructing thread, so
                // construction waits for a full pass over the controllers. The finally block of
                // that call then starts the 30 s cycle.
                daylightTimerCallback(null);
            }
            catch (Exception ex)
            {
                // The callback catches its own exceptions, so this mainly covers creating the
                // timer. If that fails, daylightTimer stays null and the callback never rearms
                // anything, so no periodic check runs.
                Log.WriteException(ex, "Exception, unable to read brightness.json, daylightTimer is not running");
            }
        }

        /// <summary>
        /// The state argument is not read; the constructor passes null. The finally block runs on
        /// every exit path, including a skipped pass and an exception, so the timer is always
        /// rearmed and the cycle continues after a failure.
        /// </summary>
        public void daylightTimerCallback(object sender)
        {
            try
            {

                // Skips the whole pass while another pass, on this or any other instance, holds
                // the flag.
                if (!CheckingBrightness)
                {
                    CheckingBrightness = true;
                    if (daylightTimer != null)
                    {
                        // Stops the timer for the length of the pass, so it cannot fire again
                        // while controllers are still being read and written. The finally block
                        // restarts it.
                        daylightTimer.Change(-1, -1);
                        // With brightness control disabled, a pass only rearms the timer, so
                        // turning the setting on takes effect on the next pass, at most about 30 s
                        // later.
                        if (UnityController.UnitInfo.unitInfoStructure.displayBrightnessEnabled)
                        {
                            // An empty list, whether on first use or after the clean-up below
                            // removed every port, triggers NovastarCtrl.Initialise before the
                            // ports are walked.
                            if (NovastarCtrl.controllers.Count <= 0)
                                NovastarCtrl.Initialise();
                            // Counts controllers from 1 and is used only to number them in the log
                            // messages.
                            int i = 1;
                            foreach (NovastarCtrl.ControllerPort port in NovastarCtrl.controllers)
                            {
                                // Worked case with a configured value of 80: a reading of 60 leads
                                // to SetBrightness(80), and a reading of 80 writes nothing. A
                                // reading of -1 is skipped, so that port is left untouched on this
                                // pass.
                                int Brightness = novastarCtrl.GetBrightness(port);
                                Log.WriteToLog("Current Brightness = " + Brightness.ToString(), Log.LogType.INFO, true);
                                if (Brightness != -1 && Brightness != UnityController.UnitInfo.unitInfoStructure.displayBrightnessCurrent)
                                {
                                    // The configured value is cast to int for the call. The
                                    // success line below is logged only when SetBrightness returns
                                    // true; a false return is not logged.
                                    if (novastarCtrl.SetBrightness((int)UnityController.UnitInfo.unitInfoStructure.displayBrightnessCurrent, port))
                                    {
                                        Log.WriteToLog("Novastar Controller " + i.ToString() + " Brightness changed to " + UnityController.UnitInfo.unitInfoStructure.displayBrightnessCurrent.ToString(), Log.LogType.INFO, true);
                                    }
                                }
                                i++;
                            }
                            // Removes every port whose Initialised flag is false once all ports
                            // have been visited. If this empties the list, the next pass calls
                            // Initialise again.
                            if (NovastarCtrl.controllers.Count > 0)
                            {
                                NovastarCtrl.controllers.RemoveAll(x=>!x.Initialised);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception ends the pass early. Ports after the failing one are not checked
                // until the next pass, and the clean-up above is skipped for this pass.
                Log.WriteException(ex, "Exception");
            }
            finally
            {
                // Rearms as a single 30 000 ms delay with no repeat period.
                if (daylightTimer != null)
                    daylightTimer.Change(30000, -1);
                // Cleared last, after rearming, so the next pass is allowed to run. It is also
                // cleared when this call skipped its work.
                CheckingBrightness = false;
            }
        }

        /// <summary>
        /// Runs the read_pelreria_data script and maps each recognised output line to a display
        /// name. The value is the line's last space-separated token. On any exception the entries
        /// read so far are returned.
        /// </summary>
        public Dictionary<string, string> ReadPelreriaPdb()
        {
            // Keys are the display names chosen in the switch below, not the labels the script
            // prints.
            Dictionary<string, string> pelreriaPdb = new Dictionary<string, string>();

            // Read the current information into a list of key/value pair from the message sent back.
            try
            {
                // Create the list of keys in the dictionary
                List<string> keys = new List<string>()
                {
                    // Sensor Tests
                    "ETHERNET TEST:",
                    "WIFI TEST:",
                    "EEPROM TEST:",
                    "EMMC TEST:",
                    "BOARD TEMPERATURE SENSOR TEST:",
                    "DISPLAY TEMPERATURE SENSOR TEST:",
                    "ACCELEROMETER SENSOR TEST:",
                    "BACKLIGHT PWM:",
                    "LIGHT SENSOR1 TEST:",
                    "LIGHT SENSOR2 TEST:",

                    // PDB Sensor Readings
                    "BOARD TEMPERATURE",
                    "USB CURRENT LEVEL",
                    "24V INPUT VOLTAGE",
                    "LEFT DISPLAY BACKLIGHT CURRENT LEVEL",
                    "ACCELEROMETER",
                    "RIGHT DISPLAY BACKLIGHT CURRENT LEVEL",

                    // The fan Energy and duty cycles

                    // Fan group 1 contains fans 1-7
                    "FAN GROUP 1 FAN 1",
                    "FAN GROUP 1 FAN 2",
                    "FAN GROUP 1 FAN 3",
                    "FAN GROUP 1 FAN 4",
                    "FAN GROUP 1 FAN 5",
                    "FAN GROUP 1 FAN 6",
                    "FAN GROUP 1 FAN 7",
                    // Fan Group 2 contains fans 1-7
                    "FAN GROUP 2 FAN 1",
                    "FAN GROUP 2 FAN 2",
                    "FAN GROUP 2 FAN 3",
                    "FAN GROUP 2 FAN 4",
                    "FAN GROUP 2 FAN 5",
                    "FAN GROUP 2 FAN 6",
                    "FAN GROUP 2 FAN 7",
                    // Fan Group 3 contains fans 1-7
                    "FAN GROUP 3 FAN 1",
                    "FAN GROUP 3 FAN 2",
                    "FAN GROUP 3 FAN 3",
                    "FAN GROUP 3 FAN 4",
                    "FAN GROUP 3 FAN 5",
                    "FAN GROUP 3 FAN 6",
                    "FAN GROUP 3 FAN 7",
                    // Fan Group 4 contains fans 1-7
                    "FAN GROUP 4 FAN 1",
                    "FAN GROUP 4 FAN 2",
                    "FAN GROUP 4 FAN 3",
                    "FAN GROUP 4 FAN 4",
                    "FAN GROUP 4 FAN 5",
                    "FAN GROUP 4 FAN 6",
                    "FAN GROUP 4 FAN 7",
                    // Fan Group 5 contains fans 1-7
                    "FAN GROUP 5 FAN 1",
                    "FAN GROUP 5 FAN 2",
                    "FAN GROUP 5 FAN 3",
                    "FAN GROUP 5 FAN 4",
                    "FAN GROUP 5 FAN 5",
                    "FAN GROUP 5 FAN 6",
                    "FAN GROUP 5 FAN 7",
                    
                    // PDB Reading Continued
                    "12V DC VOLTAGE LEFT",
                    "12V DC VOLTAGE RIGHT",
                    "LEFT DISPLAY SBC CURRENT LEVEL",
                    "12V SPARE (CN7)",
                    "12V SPARE (CN6)",
                    "RIGHT DISPLAY SBC CURRENT LEVEL",
                    "12V SPARE (CN13)",
                    "LOGO/WIFI CURRENT LEVEL",
                    "12V HIGH CURRENT SPARE",
                    "NETWORK SWITCH",
                    "SMALL CELL",
                    "12V LOW CURRENT SPARE3",
                    "12V LOW CURRENT SPARE4",
                    "LEFT DC POWER SUPPLY",
                    "RIGHT DC POWER SUPPLY",
                    "AC INPUT VOLTAGE",
                    "AC INPUT CURRENT",

                    // The state of the GPIO pins
                    "BAY DOOR SWITCH 1 STATE",
                    "BAY DOOR SWITCH 2 STATE",
                    "DISPLAY LEFT DOOR SWITCH",
                    "DISPLAY RIGHT DOOR SWITCH",
                    "TOP CAP DOOR SWITCH",
                    "MANUFACTURING MODE",

                    // The current charging voltages
                    "BATTERY VOLTAGE",
                    "SOLAR POWER VOLTAGE",
                    
                    // The temperatures of the tablets and intake
                    "TABLET SBC CURRENT LEVEL",
                    "LEFT TOP DISPLAY TEMPERATURE",
                    "RIGHT TOP DISPLAY TEMPERATURE",
                    "INTAKE TEMPERATURE",
                    "ELECTRONICS BAY TEMPERATURE",
                    "24V CHARGER ENABLE",
                    "24V CHARGER POWER GOOD",
                    "SOLAR CHARGER ENABLE",
                    "SOLAR CHARGER POWER GOOD",
                    "911 TABLET POWER ENABLE"
                };

                // List of data read back
                string data = Processes.ExecuteProcessWithResponse("/bin/bash", Processes.ScriptCallWrapper("read_pelreria_data"), "").Message;
                // Reused for each matching line.
                List<string> lineData = new List<string>();
        
                // Split up by strings (the captured output's lines end in "\r\n" on Linux)
                string[] lines = data.Split(new string[] { "\r\n", Environment.NewLine }, StringSplitOptions.None);

                // Loop through the lines and assign to the key
                for(int i = 0; i < lines.Length; i++)
                {
                    // Get the key
                    string line=lines[i];
                    // The first key in list order that appears anywhere in the upper-cased line
                    // wins. That is why keys that contain shorter keys are listed first. A line
                    // "Board Temperature Sensor Test: PASS" contains both "BOARD TEMPERATURE
                    // SENSOR TEST:" and "BOARD TEMPERATURE", and the test key is chosen because it
                    // comes earlier. Any new key that is part of an existing key must be placed
                    // after it.
                    string key = keys.FirstOrDefault(s => line.ToUpper().Contains(s));

                    // Only interested if contains the key
                    if( key != null && key != string.Empty )
                    {   
                        // Split each line into a list
                        lineData = line.Split(new char[] { ' ' }).ToList();
                                            
                        // The split is on single spaces and keeps empty entries. "BOARD
                        // TEMPERATURE: 42" gives three tokens and the value "42", but a trailing
                        // space leaves an empty last token and stores an empty value. A line with
                        // no space at all is skipped.
                        if( lineData != null && lineData.Count > 1 )
                        {
                            // Each key has its own case, which maps it to a display name.
                            // Dictionary.Add throws if a display name is added twice, so a line
                            // printed twice by the script ends the loop there, and the catch
                            // returns what was gathered before it.
                            switch(key)
                            {
                                // Sensors and tests
                                case "ETHERNET TEST:":
                                    // Every case except ACCELEROMETER stores only the line's last
                                    // token, as text, with no unit handling or number parsing.
                                    pelreriaPdb.Add("Ethernet Test", lineData[lineData.Count - 1]);
                                    break;
                                case "WIFI TEST:":
                                    pelreriaPdb.Add("Wifi Test", lineData[lineData.Count - 1]);
                                    break;
                                case "EEPROM TEST:":
                                    pelreriaPdb.Add("EEPROM Test", lineData[lineData.Count - 1]);
                                    break;
                                case "EMMC TEST:":
                                    pelreriaPdb.Add("EEMC Test", lineData[lineData.Count - 1]);
                                    break;
                                case "BOARD TEMPERATURE SENSOR TEST:":
                                    pelreriaPdb.Add("Board Temp Sensor Test", lineData[lineData.Count - 1]);
                                    break;
                                case "DISPLAY TEMPERATURE SENSOR TEST:":
                                    pelreriaPdb.Add("Display Temp Sensor Test", lineData[lineData.Count - 1]);
                                    break;
                                case "ACCELEROMETER SENSOR TEST:":
                                    pelreriaPdb.Add("Accelerometer Sensor Test", lineData[lineData.Count - 1]);
                                    break;
                                case "BACKLIGHT PWM:":
                                    pelreriaPdb.Add("Backlight PWM", lineData[lineData.Count - 1]);
                                    break;
                                case "LIGHT SENSOR1 TEST:":
                                    pelreriaPdb.Add("Light Sensor1 Test", lineData[lineData.Count - 1]);
                                    break;
                                case "LIGHT SENSOR2 TEST:":
                                    pelreriaPdb.Add("Light Sensor2 Test", lineData[lineData.Count - 1]);
                                    break;

                                // Temperatures and other sensors
                                case "BOARD TEMPERATURE":
                                    pelreriaPdb.Add("Board Temp", lineData[lineData.Count - 1]);
                                    break;
                                case "USB CURRENT LEVEL":
                                    pelreriaPdb.Add("USB Current Level", lineData[lineData.Count - 1]);
                                    break;
                                case "24V INPUT VOLTAGE":
                                    pelreriaPdb.Add("24v Input Voltage", lineData[lineData.Count - 1]);
                                    break;
                                case "LEFT DISPLAY BACKLIGHT CURRENT LEVEL":
                                    pelreriaPdb.Add("Left Display Backlight Level", lineData[lineData.Count - 1]);
                                    break;
                                case "ACCELEROMETER":
                                    // Joins the last three tokens with colons, so "ACCELEROMETER:
                                    // 1 -2 9" is stored as "1:-2:9". Lines holding the sensor test
                                    // key never reach this case, because that longer key matches
                                    // first. With only two tokens, the index Count-3 is negative,
                                    // and the exception ends parsing through the catch.
                                    pelreriaPdb.Add("Accelerometer", lineData[lineData.Count-3] + ":" + lineData[lineData.Count - 2] + ":" + lineData[lineData.Count - 1]);
                                    break;
                                case "RIGHT DISPLAY BACKLIGHT CURRENT LEVEL":
                                    pelreriaPdb.Add("Right Display Backlight Level", lineData[lineData.Count - 1]);
                                    break;

                                // Fan1
                                case "FAN GROUP 1 FAN 1":
                                    // Fan entries use short display names of the form FGnFm,
                                    // meaning group n, fan m. There is one case for each of the 35
                                    // group and fan pairs.
                                    pelreriaPdb.Add("FG1F1", lineData[lineData.Count - 1]);
                                    break;
                                case "FAN GROUP 1 FAN 2":
                                    pelreriaPdb.Add("FG1F2", lineData[lineData.Count - 1]);
                                    break;
                                case "FAN GROUP 1 FAN 3":
                                    pelreriaPdb.Add("FG1F3", lineData[lineData.Count - 1]);
                                    break;
                                case "FAN GROUP 1 FAN 4":
                                    pelreriaPdb.Add("FG1F4", lineData[lineData.Count - 1]);
                                    break;
                                case "FAN GROUP 1 FAN 5":
                                    pelreriaPdb.Add("FG1F5", lineData[lineData.Count - 1]);
                                    break;
                                case "FAN GROUP 1 FAN 6":
                                    pelreriaPdb.Add("FG1F6", lineData[lineData.Count - 1]);
                                    break;
                                case "FAN GROUP 1 FAN 7":
                                    pelreriaPdb.Add("FG1F7", lineData[lineData.Count - 1]);
                                    break;

                                // Fan2
                                case "FAN GROUP 2 FAN 1":
                                    pelreriaPdb.Add("FG2F1", lineData[lineData.Count - 1]);
                                    break;
                                case "FAN GROUP 2 FAN 2":
                                    pelreriaPdb.Add("FG2F2", lineData[lineData.Count - 1]);
                                    break;
                                case "FAN GROUP 2 FAN 3":
                                    pelreriaPdb.Add("FG2F3", lineData[lineData.Count - 1]);
                                    break;
                                case "FAN GROUP 2 FAN 4":
                                    pelreriaPdb.Add("FG2F4", lineData[lineData.Count - 1]);
                                    break;
                                case "FAN GROUP 2 FAN 5":
                                    pelreriaPdb.Add("FG2F5", lineData[lineData.Count - 1]);
                                    break;
                                case "FAN GROUP 2 FAN 6":
                                    pelreriaPdb.Add("FG2F6", lineData[lineData.Count - 1]);
                                    break;
                                case "FAN GROUP 2 FAN 7":
                                    pelreriaPdb.Add("FG2F7", lineData[lineData.Count - 1]);
                                    break;

                                // Fan3
                                case "FAN GROUP 3 FAN 1":
                                    pelreriaPdb.Add("FG3F1", lineData[lineData.Count - 1]);
                                    break;
                                case "FAN GROUP 3 FAN 2":
                                    pelreriaPdb.Add("FG3F2", lineData[lineData.Count - 1]);
                                    break;
                                case "FAN GROUP 3 FAN 3":
                                    pelreriaPdb.Add("FG3F3", lineData[lineData.Count - 1]);
                                    break;
                                case "FAN GROUP 3 FAN 4":
                                    pelreriaPdb.Add("FG3F4", lineData[lineData.Count - 1]);
                                    break;
                                case "FAN GROUP 3 FAN 5":
                                    pelreriaPdb.Add("FG3F5", lineData[lineData.Count - 1]);
                                    break;
                                case "FAN GROUP 3 FAN 6":
                                    pelreriaPdb.Add("FG3F6", lineData[lineData.Count - 1]);
                                    break;
                                case "FAN GROUP 3 FAN 7":
                                    pelreriaPdb.Add("FG3F7", lineData[lineData.Count - 1]);
                                    break;

                                // Fan4
                                case "FAN GROUP 4 FAN 1":
                                    pelreriaPdb.Add("FG4F1", lineData[lineData.Count - 1]);
                                    break;
                                case "FAN GROUP 4 FAN 2":
                                    pelreriaPdb.Add("FG4F2", lineData[lineData.Count - 1]);
                                    break;
                                case "FAN GROUP 4 FAN 3":
                                    pelreriaPdb.Add("FG4F3", lineData[lineData.Count - 1]);
                                    break;
                                case "FAN GROUP 4 FAN 4":
                                    pelreriaPdb.Add("FG4F4", lineData[lineData.Count - 1]);
                                    break;
                                case "FAN GROUP 4 FAN 5":
                                    pelreriaPdb.Add("FG4F5", lineData[lineData.Count - 1]);
                                    break;
                                case "FAN GROUP 4 FAN 6":
                                    pelreriaPdb.Add("FG4F6", lineData[lineData.Count - 1]);
                                    break;
                                case "FAN GROUP 4 FAN 7":
                                    pelreriaPdb.Add("FG4F7", lineData[lineData.Count - 1]);
                                    break;

                                // Fan5
                                case "FAN GROUP 5 FAN 1":
                                    pelreriaPdb.Add("FG5F1", lineData[lineData.Count - 1]);
                                    break;
                                case "FAN GROUP 5 FAN 2":
                                    pelreriaPdb.Add("FG5F2", lineData[lineData.Count - 1]);
                                    break;
                                case "FAN GROUP 5 FAN 3":
                                    pelreriaPdb.Add("FG5F3", lineData[lineData.Count - 1]);
                                    break;
                                case "FAN GROUP 5 FAN 4":
                                    pelreriaPdb.Add("FG5F4", lineData[lineData.Count - 1]);
                                    break;
                                case "FAN GROUP 5 FAN 5":
                                    pelreriaPdb.Add("FG5F5", lineData[lineData.Count - 1]);
                                    break;
                                case "FAN GROUP 5 FAN 6":
                                    pelreriaPdb.Add("FG5F6", lineData[lineData.Count - 1]);
                                    break;
                                case "FAN GROUP 5 FAN 7":
                                    pelreriaPdb.Add("FG5F7", lineData[lineData.Count - 1]);
                                    break;


                                case "12V DC VOLTAGE LEFT":
                                    pelreriaPdb.Add("12v DC Left", lineData[lineData.Count - 1]);
                                    break;
                                case "12V DC VOLTAGE RIGHT":
                                    pelreriaPdb.Add("12v DC Right", lineData[lineData.Count - 1]);
                                    break;
                                case "LEFT DISPLAY SBC CURRENT LEVEL":
                                    pelreriaPdb.Add("Left Display SBC Level", lineData[lineData.Count - 1]);
                                    break;
                                // Contains is a literal match, so the script's line must include
                                // the parentheses exactly as written in this key.
                                case "12V SPARE (CN7)":
                                    pelreriaPdb.Add("12v Spare CN7", lineData[lineData.Count - 1]);
                                    break;
                                case "12V SPARE (CN6)":
                                    pelreriaPdb.Add("12v Spare CN6", lineData[lineData.Count - 1]);
                                    break;
                                case "RIGHT DISPLAY SBC CURRENT LEVEL":
                                    pelreriaPdb.Add("Right Display SBC Level", lineData[lineData.Count - 1]);
                                    break;
                                case "12V SPARE (CN13)":
                                    pelreriaPdb.Add("12v Spare CN13", lineData[lineData.Count - 1]);
                                    break;
                                case "LOGO/WIFI CURRENT LEVEL":
                                    pelreriaPdb.Add("Logo-Wifi Level", lineData[lineData.Count - 1]);
                                    break;
                                case "12V HIGH CURRENT SPARE":
                                    pelreriaPdb.Add("12v High Spare", lineData[lineData.Count - 1]);
                                    break;
                                case "NETWORK SWITCH":
                                    pelreriaPdb.Add("Network Switch", lineData[lineData.Count - 1]);
                                    break;
                                case "SMALL CELL":
                                    pelreriaPdb.Add("Small Cell", lineData[lineData.Count - 1]);
                                    break;
                                case "12V LOW CURRENT SPARE3":
                                    pelreriaPdb.Add("12v Low Spare3", lineData[lineData.Count - 1]);
                                    break;
                                case "12V LOW CURRENT SPARE4":
                                    pelreriaPdb.Add("12v Low Spare4", lineData[lineData.Count - 1]);
                                    break;
                                case "LEFT DC POWER SUPPLY":
                                    pelreriaPdb.Add("Lef DC Power Supply", lineData[lineData.Count - 1]);
                                    break;
                                case "RIGHT DC POWER SUPPLY":
                                    pelreriaPdb.Add("Right DC Power Supply", lineData[lineData.Count - 1]);
                                    break;
                                case "AC INPUT VOLTAGE":
                                    pelreriaPdb.Add("AC Input Voltage", lineData[lineData.Count - 1]);
                                    break;
                                case "AC INPUT CURRENT":
                                    pelreriaPdb.Add("AC Input Current", lineData[lineData.Count - 1]);
                                    break;

                                // GPIO Inputs
                                case "BAY DOOR SWITCH 1 STATE":
                                    // Door switch and mode states are stored as the raw last
                                    // token; nothing here turns them into a boolean.
                                    pelreriaPdb.Add("Bay Door Switch1", lineData[lineData.Count - 1]);
                                    break;
                                case "BAY DOOR SWITCH 2 STATE":
                                    pelreriaPdb.Add("Bay Door Switch2", lineData[lineData.Count - 1]);
                                    break;
                                case "DISPLAY LEFT DOOR SWITCH":
                                    pelreriaPdb.Add("Display Left Door Switch", lineData[lineData.Count - 1]);
                                    break;
                                case "DISPLAY RIGHT DOOR SWITCH":
                                    pelreriaPdb.Add("Display Right Door Switch", lineData[lineData.Count - 1]);
                                    break;
                                case "TOP CAP DOOR SWITCH":
                                    pelreriaPdb.Add("Top Cap Door Switch", lineData[lineData.Count - 1]);
                                    break;
                                case "MANUFACTURING MODE":
                                    // The display name for the manufacturing mode key is the short
                                    // form MMode.
                                    pelreriaPdb.Add("MMode", lineData[lineData.Count - 1]);
                                    break;

                                // The voltage figures
                                case "BATTERY VOLTAGE":
                                    pelreriaPdb.Add("Batt Voltage", lineData[lineData.Count - 1]);
                                    break;
                                case "SOLAR POWER VOLTAGE":
                                    pelreriaPdb.Add("Solar Voltage", lineData[lineData.Count - 1]);
                                    break;
                                case "TABLET SBC CURRENT LEVEL":
                                    pelreriaPdb.Add("Tablet SBC Level", lineData[lineData.Count - 1]);
                                    break;
                                case "LEFT TOP DISPLAY TEMPERATURE":
                                    pelreriaPdb.Add("LT Display Temp", lineData[lineData.Count - 1]);
                                    break;
                                case "RIGHT TOP DISPLAY TEMPERATURE":
                                    pelreriaPdb.Add("RT Display Temp", lineData[lineData.Count - 1]);
                                    break;
                                case "INTAKE TEMPERATURE":
                                    pelreriaPdb.Add("Intake Temp", lineData[lineData.Count - 1]);
                                    break;
                                case "ELECTRONICS BAY TEMPERATURE":
                                    pelreriaPdb.Add("Elec Bay Temp", lineData[lineData.Count - 1]);
                                    break;
                                case "24V CHARGER ENABLE":
                                    pelreriaPdb.Add("24v Charger", lineData[lineData.Count - 1]);
                                    break;
                                case "24V CHARGER POWER GOOD":
                                    pelreriaPdb.Add("24v Charger Power", lineData[lineData.Count - 1]);
                                    break;
                                case "SOLAR CHARGER ENABLE":
                                    pelreriaPdb.Add("Solar Charger", lineData[lineData.Count - 1]);
                                    break;
                                case "SOLAR CHARGER POWER GOOD":
                                    pelreriaPdb.Add("Solar Charger Power", lineData[lineData.Count - 1]);
                                    break;
                                case "911 TABLET POWER ENABLE":
                                    pelreriaPdb.Add("911 Tablet Power", lineData[lineData.Count - 1]);
                                    break;

                            }
                        }
                    }
                }
            }
            catch(System.Exception ex)
            {
                // Logs only the exception message, not the stack trace. Lines after the failing
                // one are never examined.
                Log.WriteToLog("Exception Reading Pelreria Data : " + ex.Message, Log.LogType.ERROR, true);
                return pelreriaPdb;
            }
            // Normal end: one entry per distinct recognised line that had at least two tokens.
            // Lines that match no key add nothing.
            return pelreriaPdb;
        }

        /// <summary>
        /// Sends "&lt;v&gt;" to candidate serial ports, one at a time, until one replies with text
        /// containing "120040". It then sends that port five query commands and gathers the
        /// labelled integers from the replies. Scanning stops at the first such port. An empty
        /// result means no port matched, or every reply from the matching port had the wrong shape.
        /// </summary>
        public Dictionary<string,string> Read10SquaredBoard()
        {
            Log.WriteToLog("Entered Read10SquaredBoard()",Log.LogType.INFO,true);
            // One dictionary serves every port, and values are added as each reply is parsed.
            // Entries added before a port throws therefore stay in the result.
            Dictionary<string, string> returnDic = new Dictionary<string, string>();
            try
            {
                // Get the list of com ports available to see if we are on this port...
                string[] comPorts = SerialPort.GetPortNames();
                // Ports are tried in the order GetPortNames returns them. A port already held by
                // an entry in NovastarCtrl.controllers is skipped, so this probe never opens it.
                for (int i = 0; i < comPorts.Length; i++)
                {
                    string name = comPorts[i];
                    // If not already checked and identified
                    if (NovastarCtrl.controllers.Count == 0 || NovastarCtrl.controllers.Find(x => x.port != null && x.port.PortName == name) == null)
                    {
                        Log.WriteToLog("Trying port " + name, Log.LogType.INFO, true);
                        Console.WriteLine("Trying port : " + name);
                        // The using block disposes the port on every way out of the iteration,
                        // including the continue after a timeout and the break after a match.
                        using (SerialPort sp = new SerialPort())
                        {
                            sp.PortName = name;
                            // Fixed line settings: 9600 baud, 8 data bits, no parity and one stop
                            // bit.
                            sp.BaudRate = 9600;
                            sp.Parity = Parity.None;
                            sp.StopBits = StopBits.One;
                            sp.DataBits = 8;
                            // A write that blocks for longer than 1000 ms throws.
                            sp.WriteTimeout = 1000;
                            sp.WriteTimeout = 1000;

                            // Exceptions from here on are limited to this port; the catch below
                            // handles them and the scan moves on to the next port.
                            try
                            {
                                // A new event for each port, so a probe thread of an earlier port
                                // that finishes late cannot satisfy the wait below.
                                AutoResetEvent serialOpen = new AutoResetEvent(false);
                                // Open and the first write run on their own thread, so a port that
                                // hangs there costs at most the 500 ms wait. The thread signals
                                // only on success, so an exception also lands in the timeout
                                // branch. The timeout closes the event, so a late signal throws
                                // and the thread closes the port it opened.
                                new Thread(() =>
                                {
                                    // A background thread does not keep the process alive, so a
                                    // probe stuck inside Open cannot hold up shutdown.
                                    Thread.CurrentThread.IsBackground = true;
                                    // try talking to it
                                    try
                                    {
                                        Log.WriteToLog("Opening Port", Log.LogType.INFO, true);
                                        sp.Open();
                                        Log.WriteToLog("Writing <v> to port", Log.LogType.INFO, true);
                                        // The first command sent to every candidate port; the
                                        // marker check below looks at its reply.
                                        sp.Write("<v>");
                                        // Gives the device 100 ms to start answering before
                                        // success is signalled. This pause counts against the 500
                                        // ms the calling thread waits.
                                        Thread.Sleep(100);
                                        Log.WriteToLog("Bytes to read back from port : " + sp.BytesToRead.ToString(), Log.LogType.INFO, true);
                                        // Reached only after both the open and the write succeed.
                                        serialOpen.Set();
                                    }
                                    catch (Exception ex)
                                    {
                                        Log.WriteToLog("Exception Reading from port : " + ex.Message, Log.LogType.WARNING, true);
                                        sp.Close();
                                    }
                                }).Start();
                                // The 500 ms must cover opening the port, the write and the 100 ms
                                // pause together.
                                if(!serialOpen.WaitOne(500))
                                {
                                    Log.WriteToLog("Unable to read data so Closing Port", Log.LogType.INFO, true);
                                    serialOpen.Close();
                                    sp.Close();
                                    continue;
                                }
                                // Sized to the bytes waiting at this moment, which can be more
                                // than the thread logged if more arrived after its count.
                                byte[] buffer = new byte[sp.BytesToRead];
                                // A port that sent nothing back is treated as not the device, and
                                // the else branch closes it.
                                if (buffer.Length > 0)
                                {
                                    Log.WriteToLog("Reading data back from port", Log.LogType.INFO, true);
                                    sp.Read(buffer, 0, buffer.Length);
                                    Log.WriteToLog("Check data contains Controller Data", Log.LogType.INFO, true);
                                    // Decodes the reply as ASCII and looks for the literal
                                    // "120040" anywhere in it. Only a port whose reply contains it
                                    // is queried further.
                                    if (Encoding.ASCII.GetString(buffer, 0, buffer.Length).Contains("120040"))
                                    {
                                        // Each command from here on is followed by a fixed wait
                                        // and ReadExisting. Only bytes that arrive within the wait
                                        // are parsed; later bytes stay buffered and become part of
                                        // the next command's reply.
                                        sp.Write("<t>");
                                        Thread.Sleep(200);
                                        // Removes angle brackets, carriage returns and spaces
                                        // before splitting. All other characters, line feeds
                                        // included, are kept.
                                        string temperatureReply = sp.ReadExisting().Replace("<", string.Empty).Replace(">", string.Empty).Replace("\r", string.Empty).Replace(" ", string.Empty);
                                        List<string> temperature = temperatureReply.Split(';').ToList();
                                        // Reused for every field. int.TryParse sets it to 0 when a
                                        // field is not a whole number, so "x:21.5" or "x:abc" is
                                        // stored as "0".
                                        int iTemp = 0;
                                        // The reply must split into exactly five ';' parts, and
                                        // only parts 1 to 3 are used. "a;b:21;c:22;d:23;" gives
                                        // five parts because of the trailing ';', and stores b=21,
                                        // c=22 and d=23. Any other part count adds nothing.
                                        if (temperature.Count == 5)
                                        {
                                            // Each used part must hold one label and one value
                                            // around a single ':'. The label, exactly as the
                                            // device sent it, becomes the dictionary key.
                                            string[] split = temperature[1].Split(':');
                                            if (split.Length == 2 && split[1] != null)
                                            {
                                                int.TryParse(split[1], out iTemp);
                                                // Dictionary.Add throws if the same label already
                                                // came from an earlier reply. That ends the queries
                                                // on this port through the per-port catch.
                                                returnDic.Add(split[0], iTemp.ToString());
                                            }
                                            split = temperature[2].Split(':');
                                            if (split.Length == 2 && split[1] != null)
                                            {
                                                int.TryParse(split[1], out iTemp);
                                                returnDic.Add(split[0], iTemp.ToString());
                                            }
                                            split = temperature[3].Split(':');
                                            if (split.Length == 2 && split[1] != null)
                                            {
                                                int.TryParse(split[1], out iTemp);
                                                returnDic.Add(split[0], iTemp.ToString());
                                            }
                                        }
                                        // Parsed the same way as the reply above, but the reply
                                        // must split into exactly four parts, for example
                                        // "a;b:40;c:41;d:42" with no trailing ';'.
                                        sp.Write("<h>");
                                        Thread.Sleep(200);
                                        string humidityReply = sp.ReadExisting().Replace("<", string.Empty).Replace(">", string.Empty).Replace("\r", string.Empty).Replace(" ", string.Empty);
                                        List<string> humidity = humidityReply.Split(';').ToList();
                                        if (humidity.Count == 4)
                                        {
                                            string[] split = humidity[1].Split(':');
                                            if (split.Length == 2 && split[1] != null)
                                            {
                                                int.TryParse(split[1], out iTemp);
                                                returnDic.Add(split[0], iTemp.ToString());
                                            }
                                            split = humidity[2].Split(':');
                                            if (split.Length == 2 && split[1] != null)
                                            {
                                                int.TryParse(split[1], out iTemp);
                                                returnDic.Add(split[0], iTemp.ToString());
                                            }
                                            split = humidity[3].Split(':');
                                            if (split.Length == 2 && split[1] != null)
                                            {
                                                int.TryParse(split[1], out iTemp);
                                                returnDic.Add(split[0], iTemp.ToString());
                                            }
                                        }
                                        // Third query, parsed like the one before: four parts, of
                                        // which parts 1 to 3 are used.
                                        sp.Write("<D>");
                                        Thread.Sleep(200);
                                        string distanceReply = sp.ReadExisting().Replace("<", string.Empty).Replace(">", string.Empty).Replace("\r", string.Empty).Replace(" ", string.Empty);
                                        List<string> distance = distanceReply.Split(';').ToList();
                                        if (distance.Count == 4)
                                        {
                                            string[] split = distance[1].Split(':');
                                            if (split.Length == 2 && split[1] != null)
                                            {
                                                int.TryParse(split[1], out iTemp);
                                                returnDic.Add(split[0], iTemp.ToString());
                                            }
                                            split = distance[2].Split(':');
                                            if (split.Length == 2 && split[1] != null)
                                            {
                                                int.TryParse(split[1], out iTemp);
                                                returnDic.Add(split[0], iTemp.ToString());
                                            }
                                            split = distance[3].Split(':');
                                            if (split.Length == 2 && split[1] != null)
                                            {
                                                int.TryParse(split[1], out iTemp);
                                                returnDic.Add(split[0], iTemp.ToString());
                                            }
                                        }
                                        // Waits 100 ms here, shorter than the 200 ms used for the
                                        // three queries before it.
                                        sp.Write("<LP1>");
                                        Thread.Sleep(100);
                                        string leftRpmReply = sp.ReadExisting().Replace("<", string.Empty).Replace(">", string.Empty).Replace("\r", string.Empty).Replace(" ", string.Empty);
                                        Console.WriteLine(leftRpmReply);
                                        List<string> leftRpm = leftRpmReply.Split(';').ToList();
                                        // The reply needs three ';' parts, with the middle part
                                        // holding exactly four comma-separated numbers.
                                        // "p;1200,1210,1190,1205;" stores LeftRPMA1=1200,
                                        // LeftRPMA2=1210, LeftRPMB1=1190 and LeftRPMB2=1205.
                                        // Unlike the earlier replies, the keys are fixed here and
                                        // not taken from the device.
                                        if (leftRpm.Count == 3)
                                        {
                                            string[] split = leftRpm[1].Split(',');
                                            if (split.Length == 4)
                                            {
                                                if (split[0] != null)
                                                {
                                                    int.TryParse(split[0], out iTemp);
                                                    returnDic.Add("LeftRPMA1", iTemp.ToString());
                                                }
                                                if (split[1] != null)
                                                {
                                                    int.TryParse(split[1], out iTemp);
                                                    returnDic.Add("LeftRPMA2", iTemp.ToString());
                                                }
                                                if (split[2] != null)
                                                {
                                                    int.TryParse(split[2], out iTemp);
                                                    returnDic.Add("LeftRPMB1", iTemp.ToString());
                                                }
                                                if (split[3] != null)
                                                {
                                                    int.TryParse(split[3], out iTemp);
                                                    returnDic.Add("LeftRPMB2", iTemp.ToString());
                                                }
                                            }
                                        }
                                        // Same parsing as the previous query, storing the four
                                        // numbers under fixed keys with the Right prefix.
                                        sp.Write("<RP1>");
                                        Thread.Sleep(100);
                                        string rightRpmReply = sp.ReadExisting().Replace("<", string.Empty).Replace(">", string.Empty).Replace("\r", string.Empty).Replace(" ", string.Empty);
                                        Console.WriteLine(rightRpmReply);
                                        List<string> rightRpm = rightRpmReply.Split(';').ToList();
                                        if (rightRpm.Count == 3)
                                        {
                                            string[] split = rightRpm[1].Split(',');
                                            if (split.Length == 4)
                                            {
                                                if (split[0] != null)
                                                {
                                                    int.TryParse(split[0], out iTemp);
                                                    returnDic.Add("RightRPMA1", iTemp.ToString());
                                                }
                                                if (split[1] != null)
                                                {
                                                    int.TryParse(split[1], out iTemp);
                                                    returnDic.Add("RightRPMA2", iTemp.ToString());
                                                }
                                                if (split[2] != null)
                                                {
                                                    int.TryParse(split[2], out iTemp);
                                                    returnDic.Add("RightRPMB1", iTemp.ToString());
                                                }
                                                if (split[3] != null)
                                                {
                                                    int.TryParse(split[3], out iTemp);
                                                    returnDic.Add("RightRPMB2", iTemp.ToString());
                                                }
                                            }
                                        }
                                        // Print out what we got back
                                        foreach(KeyValuePair<string,string> kvp in returnDic)
                                            Log.WriteToLog(kvp.Key + " : " + kvp.Value, Log.LogType.INFO, true);

                                        // Stops the scan after the first port that passed the
                                        // marker check, even if none of its replies could be
                                        // parsed.
                                        break;
                                    }
                                    else
                                    {
                                        // Not a controller so close
                                        Log.WriteToLog("Not 10 Squared Controller so Closing Port", Log.LogType.INFO, true);
                                        // The reply had no marker, so this port is closed and the
                                        // scan moves on.
                                        sp.Close();
                                    }
                                }
                                else
                                {
                                    // Not a controller so close
                                    Log.WriteToLog("Not 10 Squared Controller so Closing Port", Log.LogType.INFO, true);
                                    sp.Close();
                                }
                            }
                            catch (Exception ex)
                            {
                                // Goes to the console only, not to the log. Values already in
                                // returnDic stay there, and the next port is still tried, so its
                                // labels can collide with them.
                                Console.WriteLine("Exception : " + ex.Message);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Covers failures outside the per-port try, such as listing the ports. Whatever
                // returnDic holds is still returned.
                Log.WriteToLog("Exception talking to 10 Squared Board " + ex, Log.LogType.ERROR, true);
            }
            finally
            {
                // Runs on every exit path, whether the method succeeded or failed.
                Log.WriteToLog("Exiting Read10SquaredBoard()", Log.LogType.ERROR, true);
            }
            return returnDic;

        }
    }
}
