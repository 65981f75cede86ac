/*
 * Console test program that runs outside commands to list installed software and probes serial
 * ports for a board. Main runs a PowerShell script through the three-argument RunCommand, and the
 * script's output lines arrive on Process_OutputDataReceived, which collects them in the static
 * programs list. Main then prints that list and its count. The static process field is shared
 * between RunCommand and the output handler, which calls Refresh on it. Bash runs a shell command
 * and counts lines marked "ii", ReadPelreriaData scans a text file for sensor headings, and
 * Read10SquaredBoard sends bracketed commands to each serial port until one reports the expected
 * serial number.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Dynamic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Specialized;

namespace ComPortTest
{
    class Program
    {
        /// <summary>
        /// Filled by Process_OutputDataReceived on a thread-pool thread while the script runs, and
        /// read by Main after its pause; holds converted or raw output lines.
        /// </summary>
        static List<string> programs = new List<string>();
        /// <summary>
        /// Holds the process started by the three-argument RunCommand so the output handler can
        /// reach it; each call to that overload replaces it.
        /// </summary>
        static Process process = null;
        static void Main(string[] args)
        {
            // Three arguments select the overload that runs the script by path with -file; the
            // second argument is the script path, and that overload does not read the third.
            RunCommand("powershell", @"D:\PS-Scripts\InstalledPrograms.ps1", "");
            // A WaitForExit with a timeout does not wait for asynchronous output to finish, so
            // lines may still be reaching the handler when RunCommand returns; the pause lets them
            // arrive before the list is printed.
            Thread.Sleep(1000);
            foreach (var item in programs)
                Console.WriteLine(item);
            Console.WriteLine(programs.Count + " Programs installed.");
            Console.ReadLine();
        }

        /// <summary>
        /// Running the powershell test
        /// </summary>
        private static void RunCommand(string cmd, string args="")
        {
            var results = new List<string>();
            process = new Process();
            process.StartInfo.FileName = cmd;
            process.StartInfo.Arguments = args;
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.RedirectStandardOutput = true;
            
            process.Start();
            
            
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit(10 * 1000);
            process.Dispose();
        }
        public static string Bash(string cmd)
        {
            // Each double quote becomes backslash-quote so the command can sit inside the
            // double-quoted -c argument; for example, echo "a b" is passed as -c "echo \"a b\"".
            // Other shell characters are left as they are.
            var escapedArgs = cmd.Replace("\"", "\\\"");

            var process = new Process()
            {
                StartInfo = new ProcessStartInfo
                {
                    FileName = "/bin/bash",
                    Arguments = "-c \"" + escapedArgs + "\"",
                    RedirectStandardOutput = true,
                    UseShellExecute = false,
                    CreateNoWindow = true,
                }
            };
            process.Start();
            // Output is read to the end before WaitForExit; waiting first could block if the child
            // fills the pipe buffer and stalls on writing.
            string result = process.StandardOutput.ReadToEnd();

            Console.WriteLine(result);

            // The element after the final line end is an empty string, which the five-part check
            // below drops.
            var splits = result.Split(new string[] { Environment.NewLine }, StringSplitOptions.None);
            int cnt = 0;
            foreach (var item in splits)
            {
                // A count of five keeps everything after the fourth column in the last part, so a
                // description with spaces stays whole, and RemoveEmptyEntries lets runs of spaces
                // act as one separator. For example, "ii curl 7.0 amd64 command line tool" gives
                // ii, curl, 7.0, amd64 and "command line tool".
                var parts = item.Split(new[] { ' ' }, 5, StringSplitOptions.RemoveEmptyEntries).ToList();
                // Only installed ("ii") lines of five space-aligned columns are counted, and
                // columns one and two (name and version) are printed for each.
                if (parts.Count == 5 && parts[0] == "ii")
                {
                    cnt++;
                    Console.WriteLine(parts[1] + " " + parts[2]);
                }
            }
            Console.WriteLine(cnt + " Packages Installed");

            process.WaitForExit();
            process.Dispose();

            // Returns the whole raw output, not only the filtered lines.
            return result;
        }
        /// <summary>
        /// Running the powershell test
        /// </summary>
        private static void RunCommand(string cmd, string path="", string args="")
        {
            var results = new List<string>();
            string script = File.ReadAllText(@"D:\PS-Scripts\InstalledPrograms.ps1");

            process = new Process();
            process.StartInfo.FileName = cmd;
            // The path is wrapped in double quotes so a path with spaces stays one argument;
            // -NoProfile skips the user's profile script, and the execution policy applies to this
            // PowerShell session only.
            process.StartInfo.Arguments = @"-NoProfile -ExecutionPolicy unrestricted -file """ + path + @"""";
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.RedirectStandardOutput = true;
            // The handler must be attached and redirection set before Start, and
            // BeginOutputReadLine must come after Start, or no lines are raised.
            process.OutputDataReceived += new DataReceivedEventHandler(Process_OutputDataReceived);
            process.Start();
            process.BeginOutputReadLine();
            // Returns when the script exits or after ten seconds. The process is left undisposed,
            // and the handler keeps using it through the static field.
            process.WaitForExit(10 * 1000);
        }

        public async Task RunScript(string scriptContents, Dictionary<string, object> scriptParameters)
        {
        }

        private static void Process_ErrorDataReceived(object sender, DataReceivedEventArgs e)
        {
            process.Refresh();
        }
        private static void Process_OutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            // Data is null once the output stream closes, which marks the end of lines from this
            // process.
            if (e.Data != null)
            {
                // Exact repeats of a string already in the list are skipped.
                if (programs.Find(x => x == e.Data) == null)
                {
                    try
                    {
                        // Splitting on single spaces keeps empty fields where spaces repeat, so
                        // the field count depends on exact spacing. For example, "ii pkg 2.1
                        // amd64" gives four fields and stores "2.1:amd64"; any other line,
                        // including an ii line of three fields or fewer, is stored unchanged.
                        var parts = e.Data.Split(' ').ToList();
                        if (parts.Count > 3 && parts[0] == "ii")
                        {
                            programs.Add(parts[2] + ":" + parts[3]);
                        }
                        else
                            programs.Add(e.Data);
                    }
                    catch (Exception er)
                    { }
                }
            }
            // Refresh runs on every event, including the final null one, through the shared static
            // process.
            process.Refresh();
        }

        static private void ErrorOutputHandler(object sendingProcess,
    DataReceivedEventArgs outLine)
        {
            Console.WriteLine(outLine.Data);
        }

        /// <summary>
        /// Read the sensor test results from the diagnostic data file.
        /// </summary>
        private void ReadPelreriaData()
        {
            var list = new List<string>();
            // Order matters: FirstOrDefault returns the first heading the line contains, so "BOARD
            // TEMPERATURE SENSOR TEST:" must come before the shorter "BOARD TEMPERATURE", which
            // matches the same lines.
            var SensorCols = new List<string> { "BOARD TEMPERATURE SENSOR TEST:", "DISPLAY TEMPERATURE SENSOR TEST:", 
            "ACCELEROMETER SENSOR TEST:", "BACKLIGHT PWM:", "LIGHT SENSOR1 TEST:", "LIGHT SENSOR2 TEST:", "BOARD TEMPERATURE" };

            NameValueCollection props = new NameValueCollection();
            // The file is read from the current working directory.
            var lines = File.ReadAllLines("pdbData.txt");
            for (int i = 0; i < lines.Length; i++)
            {
                var line = lines[i];
                // Each line is uppercased before matching, so headings match in any case; when no
                // heading matches, FirstOrDefault gives null and no case runs.
                switch (SensorCols.FirstOrDefault(s => line.ToUpper().Contains(s)))
                {
                    case "BOARD TEMPERATURE SENSOR TEST:":
                        // The result is the last space-separated token, so a line ending in a
                        // space stores an empty string.
                        var parts = line.Split(' ').ToList();
                        props.Add("Board Temp Sensor Test", parts[parts.Count - 1]);
                        break;
                    case "DISPLAY TEMPERATURE SENSOR TEST:":
                        break;
                    case "ACCELEROMETER SENSOR TEST:":
                        break;
                    case "BACKLIGHT PWM:":
                        break;
                    case "LIGHT SENSOR1 TEST:":
                        break;
                    case "LIGHT SENSOR2 TEST:":
                        break;
                    case "BOARD TEMPERATURE":
                        break;

                }
            }
        }
        /// <summary>
        /// Read the 10.Squared board for data when the serial number entered is the correct one,
        /// then we read: the Version, Hall effect, and temps.
        /// </summary>
        private static void Read10SquaredBoard()
        {
            // Ports are tried in the order GetPortNames returns them.
            string[] ports = SerialPort.GetPortNames();

            string serialNumber = "120040";
            foreach (string port in ports)
            {
                Console.WriteLine("Trying port : " + port);

                // The using block closes and disposes each port before the next one is tried,
                // including after the break or an exception.
                using (var serialPort = new SerialPort())
                {
                    serialPort.PortName = port;
                    // Every port is opened at 9600 baud, with 8 data bits, no parity and one stop
                    // bit.
                    serialPort.BaudRate = 9600;
                    serialPort.Parity = Parity.None;
                    serialPort.StopBits = StopBits.One;
                    serialPort.DataBits = 8;
                    try
                    {
                        serialPort.Open();
                        // WriteLine appends the port's NewLine after "<v>", while the later
                        // commands are sent with Write and no line end.
                        serialPort.WriteLine("<v>");
                        Thread.Sleep(100);
                        // ReadExisting returns only what reached the buffer during the pause, so
                        // any part of a slower reply is missed and the serial number check fails
                        // for that port.
                        var resp = serialPort.ReadExisting();

                        if (resp.Contains(serialNumber))
                        {
                            serialPort.Write("<t>");//temp
                            Thread.Sleep(200);
                            var temp = serialPort.ReadExisting();
                            // Removing angle brackets, carriage returns and spaces turns
                            // "<CON:BAT#54,13039;MOT1#34,29;MOT2#34,29>" into
                            // "CON:BAT#54,13039;MOT1#34,29;MOT2#34,29".
                            temp = temp.Replace("<", string.Empty).Replace(">", string.Empty).Replace("\r", string.Empty).Replace(" ", string.Empty);
                            //<CON:BAT#54,13039;MOT1#34,29;MOT2#34,29>					
                            Console.WriteLine(temp);
                            // Only items one to three (name#value) are stored, and only when the
                            // split gives exactly four items, so a reply that arrives in two reads
                            // or cut short adds nothing. Item zero, the reply's tag, is skipped.
                            var items = temp.Split(':', ';').ToList();//split
                            // NameValueCollection joins values added under one key with commas, so
                            // BAT, MOT1 and MOT2, which appear in both the temperature and ADC
                            // replies, end up as, for example, "54,13039,3638" for BAT.
                            NameValueCollection SensorData = new NameValueCollection();
                            if (items.Count == 4)
                            {
                                var splits = items[1].Split('#').ToList();
                                if (splits.Count == 2)
                                    SensorData.Add(splits[0], splits[1]);
                                splits = items[2].Split('#').ToList();
                                if (splits.Count == 2)
                                    SensorData.Add(splits[0], splits[1]);
                                splits = items[3].Split('#').ToList();
                                if (splits.Count == 2)
                                    SensorData.Add(splits[0], splits[1]);
                            }

                            serialPort.Write("<h>");//hal
                            Thread.Sleep(200);
                            var hal = serialPort.ReadExisting();
                            hal = hal.Replace("<", string.Empty).Replace(">", string.Empty).Replace("\r", string.Empty).Replace(" ", string.Empty);
                            //<HEF:LH#0.496;RH#0.437;sum#0.933>
                            Console.WriteLine(hal);
                            var itHal = hal.Split(':', ';').ToList();//split
                            // The hall and ADC replies must split into exactly four items. Each of
                            // items one to three is added only when it holds exactly one '#'.
                            if (itHal.Count == 4)
                            {
                                var splits = itHal[1].Split('#').ToList();
                                if (splits.Count == 2)
                                    SensorData.Add(splits[0], splits[1]);
                                splits = itHal[2].Split('#').ToList();
                                if (splits.Count == 2)
                                    SensorData.Add(splits[0], splits[1]);
                                splits = itHal[3].Split('#').ToList();
                                if (splits.Count == 2)
                                    SensorData.Add(splits[0], splits[1]);
                            }

                            // This reply uses the same BAT, MOT1 and MOT2 names as the temperature
                            // reply, so its values join theirs under those keys.
                            serialPort.Write("<D>");//adc
                            Thread.Sleep(200);
                            var adc = serialPort.ReadExisting();
                            adc = adc.Replace("<", string.Empty).Replace(">", string.Empty).Replace("\r", string.Empty).Replace(" ", string.Empty);
                            //<ADC:BAT#3638;MOT1#0;MOT2#0>
                            Console.WriteLine(adc);
                            var itAdc = adc.Split(':', ';').ToList();//split
                            if (itAdc.Count == 4)
                            {
                                var splits = itAdc[1].Split('#').ToList();
                                if (splits.Count == 2)
                                    SensorData.Add(splits[0], splits[1]);
                                splits = itAdc[2].Split('#').ToList();
                                if (splits.Count == 2)
                                    SensorData.Add(splits[0], splits[1]);
                                splits = itAdc[3].Split('#').ToList();
                                if (splits.Count == 2)
                                    SensorData.Add(splits[0], splits[1]);
                            }

                            // The left and right wheel readings get a 100 ms pause, half that of
                            // the three readings before them.
                            serialPort.Write("<LP1>");//reed
                            Thread.Sleep(100);
                            var reedL = serialPort.ReadExisting();
                            reedL = reedL.Replace("<", string.Empty).Replace(">", string.Empty).Replace("\r", string.Empty).Replace(" ", string.Empty);
                            //<RPM:A1,B1;A2,B2>
                            Console.WriteLine(reedL);
                            var itLeft = reedL.Split(':', ';').ToList();//split
                            // Same shape as the right-hand reading: three items after the ':' and
                            // ';' split, then the two comma-separated values of items one and two
                            // (A1,B1 and A2,B2), or nothing is stored for that side.
                            if (itLeft.Count == 3)
                            {
                                var splits = itLeft[1].Split(',').Concat(itLeft[2].Split(',')).ToList();
                                if (splits.Count == 4)
                                {
                                    // Values are stored by position: indices 0 and 2 are the A
                                    // values and 1 and 3 the B values, so "RPM:5,6;7,8" stores
                                    // A1=5, A2=7, B1=6 and B2=8.
                                    SensorData.Add("LeftRPMA1", splits[0]);
                                    SensorData.Add("LeftRPMA2", splits[2]);
                                    SensorData.Add("LeftRPMB1", splits[1]);
                                    SensorData.Add("LeftRPMB2", splits[3]);
                                }
                            }
                            serialPort.Write("<RP1>");//reed
                            Thread.Sleep(100);
                            var reedR = serialPort.ReadExisting();
                            reedR = reedR.Replace("<", string.Empty).Replace(">", string.Empty).Replace("\r", string.Empty).Replace(" ", string.Empty);
                            //<RPM:A1,B1;A2,B2>
                            Console.WriteLine(reedR);
                            var itRight = reedR.Split(':', ';').ToList();//split
                            // After the split on ':' and ';' the wheel reading is expected as
                            // exactly three items, and items one and two together must hold four
                            // comma-separated values, in the order A1, B1, A2, B2.
                            if (itRight.Count == 3)
                            {
                                var splits = itRight[1].Split(',').Concat(itRight[2].Split(',')).ToList();
                                if (splits.Count == 4)
                                {
                                    SensorData.Add("RightRPMA1", splits[0]);
                                    SensorData.Add("RightRPMA2", splits[2]);
                                    SensorData.Add("RightRPMB1", splits[1]);
                                    SensorData.Add("RightRPMB2", splits[3]);
                                }
                            }

                            // Enumerating a NameValueCollection yields its keys, so each key is
                            // cast back to string to fetch its comma-joined values.
                            foreach (var item in SensorData)
                                Console.WriteLine(item + " : " + SensorData.Get((string)item));

                            // Leaving the loop here means ports after the matching one are never
                            // opened.
                            break;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Failures, such as a port that is in use or cannot be opened, are
                        // printed, and the loop goes on to the next port.
                        Console.WriteLine("Exception : " + ex.Message);
                    }


                }
            }
        }
    }
}
