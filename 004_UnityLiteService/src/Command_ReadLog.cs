using System;
using System.Linq;
using Unity_Lite_Service.Classes.Screenshots;
using Unity_Common_Lib;
using Unity_Lite_Service;
using System.IO.Ports;

namespace Unity_Lite_Service
{
    class Command_ReadLog : Command
    {

        public Command_ReadLog()
        {
            this.name = "Read Log File";
            this.keyword = "read_log";
            this.description = keyword + " [date-ddMMyyyy] [start-No.Of.Lines] [end-No.Of.Lines] - Displays log from current session. Or, will display specified number of lines from current session or a previous log specified by date e.g. 01/01/2017. E.g read_log [ddMMyyyy] [start-5] = Will Display first 5 lines of the 01/01/2017 log file.";
            this.tooltip = "Reading log file";
        }
        /// <summary>
        /// Expects args[0] as "date-ddMMyyyy" and args[1] as "start-N" or "end-N". Any other shape,
        /// and any exception, falls through to the invalid-arguments error.
        /// </summary>
        public override LOG_TYPE Execute(string[] args, out string result, string ext, string replyTo = "")
        {
            try
            {
                if (args.Count() > 0)
                {
                    if (args[0].StartsWith("date", StringComparison.OrdinalIgnoreCase))
                    {
                        string dateString = args[0].Split('-')[1];
                        DateTime date = DateTime.ParseExact(dateString, "ddMMyyyy", System.Globalization.CultureInfo.InvariantCulture);

                        Log.WriteToLog("Date: " + date.ToShortDateString(), Log.LogType.INFO);

                        // The file name uses yyyyMMdd order, so "date-01022017" reads
                        // log20170201.txt from LOG_DIRECTORY_PATH.
                        string logFilePath = Log.LOG_DIRECTORY_PATH + "log" + date.ToString("yyyyMMdd") + ".txt";

                        Log.WriteToLog("Log Path: " + logFilePath, Log.LogType.INFO);

                        string logText = System.IO.File.ReadAllText(logFilePath);

                        // This splits on '\n' only, so lines from a CRLF file keep a trailing
                        // '\r'.
                        string[] lines = logText.Split(new char[] { '\n' });
                        
                        if (args[1].StartsWith("start", StringComparison.OrdinalIgnoreCase))
                        {
                            int startLines = Convert.ToInt32(args[1].Split('-')[1]);

                            // If N is larger than the line count, Take returns every line without
                            // error.
                            var start_lines = lines.Take(startLines);

                            result = MergeLogs(start_lines.ToArray());

                            return LOG_TYPE.INFO;

                            
                        }
                        else if (args[1].StartsWith("end", StringComparison.OrdinalIgnoreCase))
                        {
                            int endLines = Convert.ToInt32(args[1].Split('-')[1]);

                            // The skip count is Count - N - 1, so N+1 lines come back. For
                            // example, 10 lines with "end-3" skips 6 and returns the last 4. A
                            // negative skip count returns all lines.
                            var end_lines = lines.Skip(lines.Count() - endLines-1);

                            result = MergeLogs(end_lines.ToArray());

                            return LOG_TYPE.INFO;

                          
                        }

                    }
                }
            }
            catch (Exception ex)
            {

            }
            result = "Read Log - Invalid Arguments";
            return LOG_TYPE.ERROR;
        }

        /// <summary>
        /// Joins lines with Environment.NewLine, putting a separator only between lines. An empty
        /// array gives "".
        /// </summary>
        private string MergeLogs(string[] lines)
        {
            try
            {
                string result_string = "";

                int index = 0;

                foreach (string str in lines)
                {
                    if (index > 0)
                    {
                        result_string += Environment.NewLine;
                    }

                    result_string += str;

                    index++;
                }

                return result_string;
            }
            catch (Exception e)
            {

            }
            return "";
        }
    }
}
