/*
 * Finds display controllers on serial ports and talks to them with binary frames that start with
 * 0x55 0xAA and end with checksum bytes taken from the sum of the other bytes plus 21845.
 * Initialise probes every port at two baud rates, keeps each port that answers the version
 * request, counts receiving cards on outputs 0 to 3, and records the port in the static
 * controllers list. GetMonitoringData, GetBrightness and SetBrightness take a ControllerPort such
 * as an entry of that list, reopen its port if it is closed, write one request frame and poll the
 * input buffer until a reply of the expected size arrives or about 1200 ms pass. The static state
 * (controllers, Initialised, BoardVersion, CurrentBrightness) is shared by every instance and by
 * the static methods, so Close on any instance empties the list for all callers.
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
    /// Instance and static members all work on the static fields below, and the constructor sets no
    /// state, so every instance sees the same controllers and status values.
    /// </summary>
    class NovastarCtrl
    {
        /// <summary>
        /// Set to true by either Initialise when at least one entry is in controllers after
        /// probing; set to false when none is, or when the scan throws.
        /// </summary>
        public static bool Initialised { get; set; } = false;
        /// <summary>
        /// Holds the last string read by GetVersion(SerialPort, bool), from whichever port was
        /// asked last; any failed read sets it to empty.
        /// </summary>
        public static string BoardVersion { get; set; } = string.Empty;
        /// <summary>
        /// Stays -1 until GetBrightness reads a value or SetBrightness gets an OK reply; after that
        /// it holds the last percentage, in the range 0 to 100.
        /// </summary>
        public static int CurrentBrightness { get; set; } = -1;

        #region Private Static Data
        private enum CodeType
        {
            ReadCommand = 0x00,
            WriteCommand = 0x01
        }

        /// <summary>
        /// These are the start bytes of every request frame. The checksum loops skip the first two
        /// bytes, so these two never count toward the sum.
        /// </summary>
        private static List<byte> Head = new List<byte>()
        {
            0x55,0xAA //Reserved Bytes
        };

        /// <summary>
        /// Written as byte 4 of every request frame, including the fixed GetVersion frame, and
        /// counted in the checksum.
        /// </summary>
        private static byte Source = 0xFE;

        /// <summary>
        /// Written as byte 5 of the frames built by GetCardCount, GetMonitoringData, GetBrightness
        /// and SetBrightness.
        /// </summary>
        private static byte ReceivingCardAddress = 0x00;

        /// <summary>
        /// Describes one detected controller: its port object, the version it reported, its
        /// position when it was added, and its per-output card counts.
        /// </summary>
        public class ControllerPort
        {
            public SerialPort port = null;
            public bool Initialised = false;
            public string Version = string.Empty;
            /// <summary>
            /// Set to the list count just before the entry is added, so the first controller gets 0
            /// and the second gets 1.
            /// </summary>
            public int Location = 0;
            /// <summary>
            /// Maps outputs 0 to 3 to the receiving-card count found on each. GetMonitoringData
            /// polls exactly these counts, so an output recorded with 0 cards is never asked for
            /// readings.
            /// </summary>
            public Dictionary<int, int> PortDetails = new Dictionary<int, int>();
        }
        #endregion

        /// <summary>
        /// Shared by all instances. Initialise adds to it and skips port names already listed, and
        /// Close empties it.
        /// </summary>
        public static List<ControllerPort> controllers = new List<ControllerPort>();

        private List<ControllerDetails> ControllersMonitoringData = null;

        /// <summary>
        /// Pairs a controller id, which starts at 0, with a list of per-card readings, which starts
        /// empty.
        /// </summary>
        public class ControllerDetails
        {
            public int Id { get; set; } = 0;
            public List<ReceivingCardData> CardData { get; set; } = new List<ReceivingCardData>();
        }

        public NovastarCtrl()
        {
        }

        /// <summary>
        /// Closes and disposes every open port after discarding both of its buffers, then clears
        /// the list. An exception stops the loop and is logged; the Clear is then skipped, so the
        /// list keeps every entry.
        /// </summary>
        public void Close()
        {
            try
            {
                if (controllers.Count > 0)
                {
                    foreach (ControllerPort c in controllers)
                    {
                        if (c.port.IsOpen)
                        {
                            // Discarding both buffers first means unsent output is not transmitted
                            // and unread input is not left behind on the port.
                            c.port.DiscardInBuffer();
                            c.port.DiscardOutBuffer();
                            c.port.Close();
                            c.port.Dispose();
                            c.port = null;
                            c.Initialised = false;
                            c.Version = string.Empty;
                        }
                    }
                    controllers.Clear();
                }
            }
            catch (Exception e)
            {
                Log.WriteToLog("NovaCtrl-Exception closing port : " + e.Message, Log.LogType.ERROR, true);
            }
        }



        #region Initialising Function
        /// <summary>
        /// Probes one port again by name. The object passed in supplies only its name and is
        /// disposed at once; the port is then reopened at 115200 and then 1048576 baud. On the
        /// first baud that returns a version, an entry with the same port name gets the new port
        /// object and keeps its version and card counts; otherwise a new entry is built, its four
        /// outputs are counted and it is added. When no baud answers, ports of entries already
        /// listed are reopened if they are closed, and the result is true whenever the list is not
        /// empty.
        /// </summary>
        private static bool Initialise(SerialPort sPort)
        {
            Log.WriteToLog("NovaCtrl-Entered Initialise(" + sPort.PortName + ")", Log.LogType.INFO, true);

            // Probe order is 115200 first, then 1048576; the first baud that yields a version
            // wins.
            List<int> bauds = new List<int>()
            {
                0x01C200, // 115200
                0x100000  // 1048576
            };

            string PortName = sPort.PortName;
            // Disposing the caller's object closes it if it is open, which frees the port name so
            // the probes below can open their own SerialPort on it.
            sPort.Dispose();


            foreach (var baud in bauds)
            {
                // The port is set to eight data bits, no parity, one stop bit and no handshake,
                // with DTR and RTS raised; reads and writes give up after 1000 ms.
                using (var sp = new SerialPort(PortName, baud, Parity.None, 8, StopBits.One))
                {
                    sp.ReadTimeout = 1000;
                    sp.WriteTimeout = 1000;
                    sp.Handshake = Handshake.None;
                    sp.DtrEnable = true;
                    sp.RtsEnable = true;
                    sp.NewLine = Environment.NewLine;

                    Log.WriteToLog("NovaCtrl-Checking " + PortName + " on baud " + baud.ToString(), Log.LogType.INFO, true);

                    try
                    {
                        // A new event for each probe, so a Set from an earlier probe cannot count
                        // as this port opening.
                        AutoResetEvent serialOpen = new AutoResetEvent(false);
                        // Open runs on a background thread, so a port that hangs while opening
                        // costs at most the 500 ms wait. A port that opens late is never used: the
                        // wait closes the event, so the late Set throws and the thread closes the port.
                        new Thread(new ThreadStart(delegate
                        {
                            // Marked as a background thread, so a thread stuck in Open does not
                            // keep the process alive.
                            Thread.CurrentThread.IsBackground = true;
                            try
                            {
                                sp.Open();
                                serialOpen.Set();
                            }
                            catch (System.Exception e)
                            {
                                Log.WriteToLog("NovaCtrl-Excep Opening Port : " + e.Message, Log.LogType.ERROR, true);
                                sp.Close();
                            }
                        })).Start();

                        // A false result also comes when Open threw, because the thread then
                        // closes the port without setting the event.
                        bool result = serialOpen.WaitOne(500);

                        if (!result)
                        {
                            Log.WriteToLog("NovaCtrl-Opening Port Timeout", Log.LogType.WARNING, true);
                            serialOpen.Close();
                            continue;
                        }
                    }
                    catch (TimeoutException e)
                    {
                        Log.WriteToLog("NovaCtrl-Excep Opening Port : " + e.Message, Log.LogType.ERROR, true);
                        continue;
                    }

                    // The version request serves as the identity check. A port that gives an empty
                    // string is disposed when the using block ends, and the next baud is tried.
                    string v = GetVersion(sp, false);

                    if (v != string.Empty)
                    {
                        Log.WriteToLog("NovaCtrl-Connected to " + PortName + " on Baud " + baud.ToString(), Log.LogType.INFO, true);

                        // Matching by name lets a port that is probed again replace the old object
                        // without counting the cards again.
                        ControllerPort cp = controllers.Find(x => x.port.PortName == PortName);
                        if (cp != null)
                        {
                            cp.port = sp;
                        }
                        else
                        {
                            ControllerPort c = new ControllerPort()
                            {
                                port = sp,
                                Initialised = true,
                                Version = v
                            };

                            Dictionary<int, int> PortDetails = new Dictionary<int, int>();

                            // Cards are counted on outputs 0 to 3 before the entry joins the list.
                            // When nothing answers, each output can take ten requests of about
                            // 1200 ms each.
                            for (int i = 0; i < 4; i++)
                            {
                                System.Console.WriteLine("Checking Port " + i.ToString() + " for Cards");
                                int count = GetCardCount(c, i);
                                PortDetails.Add(i, count);
                                System.Console.WriteLine("Found " + count.ToString() + " cards on port " + i.ToString());
                            }

                            c.PortDetails = PortDetails;
                            c.Location = controllers.Count;

                            controllers.Add(c);
                        }
                        Initialised = true;
                        return true;

                    }

                }

            }
            // we didn't find any

            if (controllers.Count > 0)
            {
                foreach (ControllerPort c in controllers)
                {
                    // This fallback runs only when no probe answered. A closed listed port is
                    // reopened with its stored settings, and an exception from Open here is not
                    // caught in this method.
                    if (!c.port.IsOpen)
                    {
                        Log.WriteToLog("NovaCtrl-Openning ComPort = " + c.port.PortName, Log.LogType.INFO, true);
                        c.port.Open();
                    }
                }

                Initialised = true;
                return true;
            }
            else
            {
                Log.WriteToLog("NovaCtrl-Novastar controller not found", Log.LogType.WARNING, true);
                Initialised = false;
                return false;
            }

        }



        /// <summary>
        /// Scans every serial port name the system reports and skips names already held by a listed
        /// controller. Each new port is tried at 115200 and then 1048576 baud; the first baud whose
        /// version request answers creates an entry, counts cards on outputs 0 to 3, appends the
        /// entry and moves on to the next port name. Afterwards, closed ports of entries flagged
        /// Initialised are reopened. Returns true when the list holds any controller, including
        /// ones from earlier calls. Any exception is logged and gives false.
        /// </summary>
        public static bool Initialise()
        {
            Log.WriteToLog("NovaCtrl-Entered Initialise()", Log.LogType.INFO, true);

            List<int> bauds = new List<int>()
            {
                0x01C200, // 115200
                0x100000  // 1048576
            };

            try
            {
                string[] coms = SerialPort.GetPortNames();

                for (int i = 0; i < coms.Length; i++)
                {
                    string Comport = coms[i];

                    // Entries whose port is null are ignored in this match, so their port name is
                    // probed again.
                    if (controllers.Find(x => x.port != null && x.port.PortName == Comport) == null)
                    {
                        foreach (var baud in bauds)
                        {
                            // Uses the same port settings as Initialise(SerialPort).
                            using (var sp = new SerialPort(Comport, baud, Parity.None, 8, StopBits.One))
                            {
                                sp.ReadTimeout = 1000;
                                sp.WriteTimeout = 1000;
                                sp.Handshake = Handshake.None;
                                sp.DtrEnable = true;
                                sp.RtsEnable = true;
                                sp.NewLine = Environment.NewLine;

                                Log.WriteToLog("NovaCtrl-Checking " + Comport + " on baud " + baud.ToString(), Log.LogType.INFO, true);

                                try
                                {
                                    // A new event for each probe; see Initialise(SerialPort).
                                    AutoResetEvent serialOpen = new AutoResetEvent(false);
                                    new Thread(new ThreadStart(delegate
                                    {
                                        Thread.CurrentThread.IsBackground = true;
                                        try
                                        {
                                            sp.Open();
                                            serialOpen.Set();
                                        }
                                        catch (System.Exception e)
                                        {
                                            Log.WriteToLog("NovaCtrl-Excep Opening Port No " + sp.PortName + " " + sp.BaudRate.ToString() + " : " + e.Message, Log.LogType.ERROR, true);
                                            sp.Close();
                                        }
                                    })).Start();

                                    // A false result means Open failed or took longer than 500 ms.
                                    // Either way the next baud is tried, and a late Set throws on the
                                    // closed event, so the thread closes the port it opened.
                                    bool result = serialOpen.WaitOne(500);

                                    if (!result)
                                    {
                                        Log.WriteToLog("NovaCtrl-Opening Port  No " + sp.PortName + " " + sp.BaudRate.ToString() + " Timeout", Log.LogType.WARNING, true);
                                        serialOpen.Close();
                                        continue;
                                    }
                                }
                                catch (TimeoutException e)
                                {
                                    Log.WriteToLog("NovaCtrl-Excep Opening Port No "+ sp.PortName + " " + sp.BaudRate.ToString() +" : " + e.Message, Log.LogType.ERROR, true);
                                    continue;
                                }

                                // Only a non-empty version from GetVersion(SerialPort, bool)
                                // counts as a controller; otherwise the port is disposed and the
                                // next baud is tried.
                                string v = GetVersion(sp, false);

                                if (v != string.Empty)
                                {
                                    Log.WriteToLog("NovaCtrl-Connected to " + Comport + " on Baud " + baud.ToString(), Log.LogType.INFO, true);
                                    
                                    ControllerPort c = new ControllerPort()
                                    {
                                        port = sp,
                                        Initialised = true,
                                        Version = v
                                    };

                                    Dictionary<int, int> PortDetails = new Dictionary<int, int>();

                                    for (int j = 0; j < 4; j++)
                                    {
                                        Log.WriteToLog("Checking Port " + j.ToString() + " for Cards", Log.LogType.INFO, true);
                                        int count = GetCardCount(c, j);
                                        PortDetails.Add(j, count);
                                        Log.WriteToLog("Found " + count.ToString() + " cards on port " + j.ToString(), Log.LogType.INFO, true);
                                    }

                                    c.PortDetails = PortDetails;
                                    c.Location = controllers.Count;

                                    controllers.Add(c);
                                    // Leaves the baud loop, so a port that answers at 115200 is
                                    // never probed at 1048576.
                                    break;

                                }

                            }

                        }
                    }

                }

                if (controllers.Count > 0)
                {
                    // The logged number counts only entries flagged Initialised, while the return
                    // value below is true for any entry at all.
                    Log.WriteToLog("NovaCtrl-Novastar controllers found = " + controllers.FindAll(x => x.Initialised).Count.ToString(), Log.LogType.INFO, true);
                    foreach (ControllerPort c in controllers)
                    {
                        // Entries flagged as not initialised stay closed. The request methods set
                        // that flag when reopening their port fails.
                        if(!c.port.IsOpen && c.Initialised)
                        {
                            Log.WriteToLog("NovaCtrl-Openning ComPort " + c.port.PortName + " " + c.port.BaudRate.ToString(), Log.LogType.INFO, true);
                            c.port.Open();
                        }
                    }

                    Initialised = true;
                    return true;

                }
                else
                {
                    Log.WriteToLog("NovaCtrl-Novastar controller not found", Log.LogType.WARNING, true);
                    Initialised = false;
                    return false;
                }
             
            }
            catch (Exception ex)
            {
                // An exception, including one from reopening a port, ends the whole scan, so ports
                // after the failing one are not probed. Initialised is cleared even when the list
                // still holds controllers.
                Log.WriteToLog("NovaCtrl-Exception Initialising Port : "+ ex.Message, Log.LogType.ERROR, true);
                
                Initialised = false;
                return false;
            }
            finally
            {
            }
        }

        /// <summary>
        /// Asks for card indexes 0 to receivingCards-1 on one output, in order. Counting stops
        /// early after three consecutive replies with status 0x01. On an exception it logs it and
        /// returns the cards counted so far.
        /// </summary>
        public static int GetCardCount(ControllerPort cPort, int port, int receivingCards = 10)
        {
            // Only OK replies raise this count, so the result is the number of card indexes that
            // answered OK, not the highest index asked.
            int cardcount = 0;

            try
            {
                if (cPort != null && cPort.port != null)
                {
                    if (!cPort.port.IsOpen)
                    {
                        // A failed reopen flags the entry as not initialised, if it is listed, and
                        // runs a full Initialise scan before the requests below are attempted.
                        try
                        {
                            cPort.port.Open();
                        }
                        catch (Exception e)
                        {
                            Log.WriteToLog("NovaCtrl-Excep opening port, reinitialising", Log.LogType.ERROR, true);
                            var c = controllers.Find(x => x == cPort);
                            if (c != null)
                                c.Initialised = false;
                            NovastarCtrl.Initialise();
                        }
                    }

                    // Counts Timeout replies in a row; each OK reply resets it to 0.
                    int NoResponse = 0;

                    for (int i = 0; i < receivingCards; i++)
                    {
                        // Builds a 20-byte frame: the start bytes, 0x00 0x32, source, destination,
                        // 0x01, the output in byte 7, the card index in byte 8, eight zero bytes
                        // with a data length of 2 in bytes 16–17, then two checksum bytes. Byte 7
                        // and byte 8 are casts to byte, so only values up to 255 are distinct.
                        List<byte> data = new List<byte>();
                        data.AddRange(Head);
                        data.Add(0x00);
                        data.Add(0x32); //receiving card.
                        data.Add(Source);  // source
                        data.Add(ReceivingCardAddress);    // dst addr
                        data.Add(0x01);
                        data.Add((byte)port);

                        data.AddRange(new List<byte>()
                        {
                            (byte)i,
                            0x00
                        });

                        data.Add(0x00);  // recv card count
                        data.Add(0x00);  // recv card count

                        data.AddRange(new List<byte>()
                        {
                            0x00,
                            0x00,
                            0x00,
                            0x00
                        });

                        data.Add(0x02);  // data len
                        data.Add(0x00);

                        // Sums every byte after the two start bytes. For output 0 and card 0 the
                        // sum is 0x32 + 0xFE + 0x01 + 0x02 = 307; adding 21845 gives 22152, which
                        // is 0x5688.
                        int Total = 0;
                        int x = 0;

                        foreach (byte b in data)
                        {
                            if (x >= 2)
                                Total += b;

                            x++;
                        }

                        Total = Total + 21845;  //Add maximum single byte addition 255*85

                        // BitConverter.GetBytes on an int gives four bytes; on a little-endian
                        // machine t[0] is the low byte, so 0x88 and then 0x56 are appended. These
                        // frames sum to at most 16 × 255 + 21845 = 25925, so the low two bytes
                        // hold the whole value.
                        List<byte> t = System.BitConverter.GetBytes(Total).ToList();

                        if (t.Count >= 2)
                        {
                            data.Add(t[0]);
                            data.Add(t[1]);
                        }
                        else
                        {
                            return 0;
                        }

                        cPort.port.Write(data.ToArray(), 0, data.Count);

                        System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
                        sw.Start();

                        // Polls every 50 ms until a whole reply without payload (header and
                        // checksum, 20 bytes) is buffered or 1200 ms pass. Only what is buffered
                        // at that moment is read.
                        while (cPort.port.BytesToRead < 20 &&  sw.ElapsedMilliseconds < 1200)
                        {
                            Thread.Sleep(50);
                        }
                        sw.Stop();

                        // The buffer is sized to whatever has arrived when the wait ends, which
                        // can be less than a full reply after the 1200 ms limit.
                        byte[] ret = new byte[cPort.port.BytesToRead];

                        // An empty buffer neither counts a card nor adds to the Timeout streak.
                        // With nothing attached, all receivingCards indexes are asked at about
                        // 1200 ms each, which is 12 s per output at the default of 10.
                        if (ret.Length != 0)
                        {
                            cPort.port.Read(ret, 0, ret.Length);

                            // Byte 2 of the reply carries the status. A reply shorter than three
                            // bytes throws here and the method returns the count so far.
                            switch ((ResponseCode)ret[2])
                            {
                                // The status byte maps to ResponseCode by declaration order: 0 is
                                // OK, 1 is Timeout, and 2 to 4 are the check and command errors.
                                // The error codes and values above 4 match no case and leave both
                                // counters unchanged.
                                case ResponseCode.OK:

                                    // Bytes 16–17 are read in machine byte order as the payload
                                    // length, and the payload starts after the 18-byte header. An
                                    // OK reply shorter than 18 bytes throws here and ends the
                                    // counting.
                                    short length = BitConverter.ToInt16(new byte[] { ret[16], ret[17] }, 0);

                                    List<byte> returned = ret.Skip(18).Take(length).ToList();

                                    //Received good reply for a receiving card
                                    ReceivingCardData rd = new ReceivingCardData();

                                    NoResponse = 0;
                                    cardcount++;
                                    break;

                                case ResponseCode.Timeout:

                                    NoResponse++;

                                    if (NoResponse >= 3)
                                    {
                                        return cardcount;
                                    }
                                    break;
                            }
                        }

                    }

                    // Reached after all receivingCards indexes have been asked without three
                    // Timeout replies in a row.
                    return cardcount;
                }
                else
                    return 0;
            }
            catch (Exception e)
            {
                Log.WriteToLog("NovaCtrl-Exception counting cards : " + e.Message, Log.LogType.ERROR, true);
                // Possible exceptions include a write to a closed port and a short reply; the
                // count reached before the exception is returned.
                return cardcount;
            }
            finally
            {
            }
        }

        /// <summary>
        /// Holds per-card temperature and voltage readings as floats, all starting at 0.
        /// </summary>
        public class MonitoringCardData
        {
            public float CardTemp { get; set; } = 0;
            public float CardTempReading { get; set; } = 0;
            public float CardVoltage { get; set; } = 0;
        }

        /// <summary>
        /// Holds readings for a list of attached cards and for one monitor card: presence, model
        /// and version strings, temperature, humidity, smoke, four fan speeds, voltages and door
        /// status. Every value defaults to false, empty or 0.
        /// </summary>
        public class MonitoringData
        { 
            public List<MonitoringCardData> AttachedCards { get; set; } = new List<MonitoringCardData>();

            public bool MonitorCardExists { get; set; } = false;
            public string MonitorCardModel { get; set; } = string.Empty;
            public string MonitorCardVersion { get; set; } = string.Empty;
            public float MonitorCardTemp { get; set; } = 0;
            public float MonitorCardHumidity { get; set; } = 0;
            public bool MonitorCardSmokeDetected { get; set; } = false;
            public int MonitorCardSpeedFan1 { get; set; } = 0;
            public int MonitorCardSpeedFan2 { get; set; } = 0;
            public int MonitorCardSpeedFan3 { get; set; } = 0;
            public int MonitorCardSpeedFan4 { get; set; } = 0;
            public float MonitorCardVoltage { get; set; } = 0;
            public float Monitor1CardVoltage1 { get; set; } = 0;
            public float Monitor1CardVoltage2 { get; set; } = 0;
            public float Monitor1CardVoltage3 { get; set; } = 0;
            public float Monitor1CardVoltage4 { get; set; } = 0;
            public float Monitor1CardVoltage5 { get; set; } = 0;
            public float Monitor1CardVoltage6 { get; set; } = 0;
            public float Monitor1CardVoltage7 { get; set; } = 0;
            public float Monitor1CardVoltage8 { get; set; } = 0;
            public bool MonitorCardDoorStatus { get; set; } = false;
        }

        /// <summary>
        /// The underlying values 0 to 4 follow declaration order and are compared with reply byte 2
        /// by casting that byte.
        /// </summary>
        private enum ResponseCode
        {
            OK,
            Timeout,
            CheckErrorOnDataSent,
            CheckErrorOnDataReceived,
            InvalidCommand
        }

        /// <summary>
        /// The strings default to "0", so an entry added for a missing reply reads "0" for
        /// location, temperature and voltage.
        /// </summary>
        public class ReceivingCardData
        {
            public string Location { get; set; } = "0";
            public string Temp { get; set; } = "0";
            public string Volt { get; set; } = "0";
        }

        private enum ControllerTypes
        {
            Controller,
            ReceivingCard,
            FunctionCard

        }

        /// <summary>
        /// These are masks over a status byte: bit 0 marks a negative temperature and bit 7 marks
        /// the reading as valid. GetMonitoringData also tests bit 7 on the voltage byte.
        /// </summary>
        [Flags]
        public enum DataCheckBits
        {
            TempPlusOrMinus = (1 << 0),
            TempValidity = (1 << 7),

        }

        /// <summary>
        /// Polls every card counted in cPort.PortDetails, output by output and index by index, and
        /// returns one entry for each OK, Timeout or empty reply, in that order. Returns null for a
        /// null cPort or port and for any exception, so the caller gets either the whole list or
        /// null, never part of a list.
        /// </summary>
        public static List<ReceivingCardData> GetMonitoringData(ControllerPort cPort)
        {
            List<ReceivingCardData> cards = new List<ReceivingCardData>();

            try
            {
                if (cPort != null && cPort.port != null)
                {
                    if (!cPort.port.IsOpen)
                    {
                        try
                        {
                            cPort.port.Open();
                        }
                        catch (Exception e)
                        {
                            Log.WriteToLog("NovaCtrl-Excep opening port, reinitialising", Log.LogType.ERROR, true);
                            var c = controllers.Find(x => x == cPort);
                            if (c != null)
                                c.Initialised = false;
                            NovastarCtrl.Initialise();
                        }
                    }

                    foreach (var r in cPort.PortDetails)
                    {
                        for (int i = 0; i < r.Value; i++)
                        {
                            List<byte> data = new List<byte>();
                            data.AddRange(Head);
                            data.Add(0x00);
                            data.Add(0x32); //receiving card.
                            data.Add(Source);  // source
                            data.Add(ReceivingCardAddress);    // dst addr
                            data.Add(0x01);
                            data.Add((byte)r.Key);

                            data.AddRange(new List<byte>()
                            {
                                (byte)i,
                                0x00
                            });

                            data.Add(0x00);  // recv card count
                            data.Add(0x00);  // recv card count

                            // This frame matches the GetCardCount request except that bytes 12–15
                            // end in 0x0A and the data length is 4.
                            data.AddRange(new List<byte>()
                            {
                                0x00,
                                0x00,
                                0x00,
                                0x0A
                            });

                            data.Add(0x04);  // data len
                            data.Add(0x00);

                            // For output 0 and card 0 the sum is 0x32 + 0xFE + 0x01 + 0x0A + 0x04
                            // = 319; adding 21845 gives 22164, which is 0x5694, so 0x94 and then
                            // 0x56 are appended.
                            int Total = 0;
                            int x = 0;

                            foreach (byte b in data)
                            {
                                if (x >= 2)
                                    Total += b;

                                x++;
                            }

                            Total = Total + 21845;  //Add maximum single byte addition 255*85

                            List<byte> t = System.BitConverter.GetBytes(Total).ToList();

                            if (t.Count >= 2)
                            {
                                data.Add(t[0]);
                                data.Add(t[1]);
                            }
                            else
                            {
                                return null;
                            }

                            cPort.port.Write(data.ToArray(), 0, data.Count);

                            System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
                            sw.Start();

                            // As in GetCardCount: until a whole reply without payload is buffered.
                            while (cPort.port.BytesToRead < 20 && sw.ElapsedMilliseconds < 1200)
                            {
                                Thread.Sleep(50);
                            }
                            sw.Stop();

                            // Everything in the buffer when the wait ends is read as one reply.
                            byte[] ret = new byte[cPort.port.BytesToRead];

                            if (ret.Length != 0)
                            {
                                cPort.port.Read(ret, 0, ret.Length);

                                // Only OK and Timeout replies add an entry. Error codes and other
                                // status values add nothing, so the list can have fewer entries
                                // than the counts in PortDetails.
                                switch ((ResponseCode)ret[2])
                                {
                                    case ResponseCode.OK:

                                        short length = BitConverter.ToInt16(new byte[] { ret[16], ret[17] }, 0);

                                        // Take stops at the end of the buffer when fewer payload
                                        // bytes arrived than the length field gives.
                                        List<byte> returned = ret.Skip(18).Take(length).ToList();

                                            //Received good reply for a receiving card
                                            ReceivingCardData rd = new ReceivingCardData();

                                            string temp = string.Empty;

                                            // Payload byte 0 is the temperature status, byte 1 is
                                            // scaled by 0.5, and byte 3 carries the voltage; byte
                                            // 2 is not read.
                                            byte RunStatus = returned[0];

                                            if ((RunStatus & (byte)DataCheckBits.TempValidity) == (byte)DataCheckBits.TempValidity)
                                            {
                                                if ((RunStatus & (byte)DataCheckBits.TempPlusOrMinus) == (byte)DataCheckBits.TempPlusOrMinus)
                                                    temp = "-";

                                                // With the format ".0", a byte of 70 gives "35.0"
                                                // and a byte of 1 gives ".5" with no leading zero.
                                                // With bit 0 set, 70 gives "-35.0". The decimal mark
                                                // follows the current culture.
                                                temp = temp + (returned[1] * 0.5f).ToString(".0");

                                                rd.Temp = temp;
                                            }

                                            byte VoltStatus = returned[3];

                                            // The voltage byte holds both the flag and the value:
                                            // with bit 7 set, 128 is removed and the rest is read
                                            // in tenths, so 0xB2 (178) gives 50 and then "5.0".
                                            // Without bit 7 set, the default "0" stays.
                                            if ((VoltStatus & (byte)DataCheckBits.TempValidity) == (byte)DataCheckBits.TempValidity)
                                            {
                                                int volt = VoltStatus - 128;
                                                string voltage = (volt / 10.0f).ToString(".0");

                                                rd.Volt = voltage;
                                            }

                                                // The location is the output and then the index, so
                                                // the fourth card on output 1 gives "1,3".
                                                rd.Location = r.Key.ToString() + "," + i.ToString();
                                                cards.Add(rd);
                                        break;

                                    case ResponseCode.Timeout:

                                        // A Timeout reply adds a default entry, so the card still
                                        // takes one place in the list.
                                        cards.Add(new ReceivingCardData());
                                        break;
                                }
                            }
                            else
                            {
                                // An empty buffer after the wait is treated the same as a Timeout.
                                cards.Add(new ReceivingCardData());
                            }
                        }
                    }

                    return cards;
                }
                else
                    return null;
            }
            catch (Exception e)
            {
                // Exceptions include a reply shorter than 3 bytes and an OK payload shorter than 4
                // bytes; any of them discards all readings gathered so far.
                return null;
            }
            finally
            {
            }
        }

        /// <summary>
        /// Reads the brightness from one controller and returns it as a percentage from 0 to 100.
        /// Returns -1 for a null cPort or port, a reply that is not exactly 21 bytes, a status
        /// other than OK, or an exception. A successful read also updates CurrentBrightness.
        /// </summary>
        public int GetBrightness(ControllerPort cPort = null)
        {
            try
            {
                if (cPort != null && cPort.port != null)
                {
                    if (!cPort.port.IsOpen)
                    {
                        try
                        {
                            cPort.port.Open();
                        }
                        catch (Exception e)
                        {
                            Log.WriteToLog("NovaCtrl-Excep opening port, reinitialising", Log.LogType.ERROR, true);
                            var c = controllers.Find(cp => cp == cPort);
                            if (c != null)
                                c.Initialised = false;
                            NovastarCtrl.Initialise();
                        }
                    }

                    // This frame holds only a header and checksum, 20 bytes in all: 0x00 0x14
                    // after the start bytes, zero output and index bytes, 0x01 0x00 0x00 0x02 in
                    // bytes 12–15, and a data length of 1.
                    List<byte> data = new List<byte>();
                    data.AddRange(Head);
                    data.Add(0x00);
                    data.Add(0x14); //receiving card.
                    data.Add(Source);  // source
                    data.Add(ReceivingCardAddress);    // dst addr
                    data.Add(0x01);

                    data.Add(0x00);
                    data.AddRange(new List<byte>()
                    {
                        0x00,
                        0x00
                    });

                    data.Add(0x00);  // recv card count
                    data.Add(0x00);  // recv card count

                    data.AddRange(new List<byte>()
                    {
                        0x01,
                        0x00,
                        0x00,
                        0x02
                    });

                    data.Add(0x01);  // data len
                    data.Add(0x00);

                    // The sum is 0x14 + 0xFE + 0x01 + 0x01 + 0x02 + 0x01 = 279; adding 21845 gives
                    // 22124, which is 0x566C, so 0x6C and then 0x56 are appended.
                    int Total = 0;
                    int x = 0;

                    foreach (byte b in data)
                    {
                        if (x >= 2)
                            Total += b;

                        x++;
                    }

                    Total = Total + 21845;  //Add maximum single byte addition 255*85

                    List<byte> t = System.BitConverter.GetBytes(Total).ToList();

                    if (t.Count >= 2)
                    {
                        data.Add(t[0]);
                        data.Add(t[1]);
                    }
                    else
                    {
                        return -1;
                    }

                    // Bytes left from an earlier reply (one that came after its wait, or had a
                    // wrong length) are dropped, so they cannot count as this reply.
                    cPort.port.DiscardInBuffer();
                    cPort.port.Write(data.ToArray(), 0, data.Count);

                    System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
                    sw.Start();

                    while (cPort.port.BytesToRead < 21 && sw.ElapsedMilliseconds < 1200)
                    {
                        Thread.Sleep(50);
                    }
                    sw.Stop();

                    byte[] ret = new byte[cPort.port.BytesToRead];

                    // Expects the 18-byte header, one brightness byte and two checksum bytes, 21
                    // in all. Any other count of buffered bytes gives -1; the next request drops them.
                    if (ret.Length == 21)
                    {
                        cPort.port.Read(ret, 0, ret.Length);

                        switch ((ResponseCode)ret[2])
                        {

                            case ResponseCode.OK:
                                // Scales the device byte from 0–255 to a percentage and rounds it.
                                // A byte of 128 gives 50.2, which rounds to 50. SetBrightness(50)
                                // sends 127, which reads back as 49.8 and rounds to 50.
                                int bright = (int)Math.Round((ret[18] * 100.0) / 255.0);

                                CurrentBrightness = bright;
                                return bright;

                            default:
                                break;
                        }
                    }
                    else
                        Log.WriteToLog("NovaCtrl-Incorrect Bytes Received : " + cPort.port.BytesToRead.ToString(), Log.LogType.WARNING, true);

                    return -1;
                }
                else
                {
                    if (cPort == null)
                        Log.WriteToLog("NovaCtrl-cPort = null", Log.LogType.WARNING, true);
                    else if (cPort.port == null)
                        Log.WriteToLog("NovaCtrl-cPort.port = null", Log.LogType.WARNING, true);

                    return -1;
                }

            }
            catch (Exception e)
            {
                Log.WriteToLog("NovaCtrl-Exception getting brightness : " + e.Message, Log.LogType.ERROR, true);
                // After any failure the port is closed; the next call reopens it through the
                // IsOpen check at the top.
                try
                {
                    Log.WriteToLog("NovaCtrl-Closing Port : " + cPort.port.PortName, Log.LogType.INFO, true);
                    cPort.port.Close();

                }
                catch (Exception ex)
                {
                    Log.WriteToLog("NovaCtrl-Exception Closing Port : " + ex.Message, Log.LogType.ERROR, true);
                }
                return -1;
            }
            finally
            {
            }

        }

        /// <summary>
        /// Sends one brightness percentage to the controller. Returns true only when a 20-byte OK
        /// reply comes back, which also updates CurrentBrightness. Values outside 0 to 100, a null
        /// cPort or port, any other reply and any exception give false.
        /// </summary>
        public bool SetBrightness(int brightness, ControllerPort cPort)
        {
            if (brightness < 0 || brightness > 100)
                return false;

            try
            {
                if (cPort != null && cPort.port != null)
                {
                    // Unlike GetBrightness, a failed Open here goes straight to the catch and
                    // returns false without running Initialise.
                    if (!cPort.port.IsOpen)
                        cPort.port.Open();

                    List<byte> data = new List<byte>();
                    data.AddRange(Head);
                    data.Add(0x00);
                    data.Add(0x15); //receiving card.
                    data.Add(Source);  // source
                    data.Add(ReceivingCardAddress);    // dst addr
                    data.Add(0x01);

                    // Bytes 7–9 are 0xFF and byte 10 is 0x01 here, where GetBrightness sends
                    // zeros.
                    data.Add(0xFF);
                    data.AddRange(new List<byte>()
                    {
                        0xFF,
                        0xFF
                    });

                    data.Add(0x01);  // recv card count
                    data.Add(0x00);  // recv card count

                    data.AddRange(new List<byte>()
                    {
                        0x01,
                        0x00,
                        0x00,
                        0x02
                    });
                    data.Add(0x01);  // data len
                    data.Add(0x00);

                    // Scales a percentage to a device byte, truncating. For example 50 gives
                    // 127.5 and sends 127, and 100 sends 255.
                    data.Add((byte)(brightness * 255 / 100));

                    // For brightness 50 the data byte is 127, and the bytes after the start bytes
                    // sum to 1173; adding 21845 gives 23018, which is 0x59EA.
                    int Total = 0;
                    int x = 0;

                    foreach (byte b in data)
                    {
                        if (x >= 2)
                            Total += b;

                        x++;
                    }

                    Total = Total + 21845;  //Add maximum single byte addition 255*85

                    List<byte> t = System.BitConverter.GetBytes(Total).ToList();
                    // Unlike the other requests, this keeps the nonzero bytes of the four-byte sum
                    // rather than picking bytes by position. For 0x59EA the bytes EA 59 00 00
                    // leave EA 59, which gives a 21-byte frame.
                    data.AddRange(t.FindAll(v => v != 0x00));

                    // As in GetBrightness, bytes left from an earlier reply are dropped first.
                    cPort.port.DiscardInBuffer();
                    cPort.port.Write(data.ToArray(), 0, data.Count);

                    System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
                    sw.Start();

                    // Polls every 50 ms until the whole reply is buffered or 1200 ms pass.
                    while (cPort.port.BytesToRead < 20 && sw.ElapsedMilliseconds < 1200)
                    {
                        Thread.Sleep(50);
                    }
                    sw.Stop();

                    byte[] ret = new byte[cPort.port.BytesToRead];

                    // A 20-byte reply is the header and checksum with no payload. Any other count
                    // gives false and leaves the bytes buffered until the next discard.
                    if (ret.Length == 20)
                    {
                        cPort.port.Read(ret, 0, ret.Length);

                        switch ((ResponseCode)ret[2])
                        {

                            case ResponseCode.OK:
                                CurrentBrightness = brightness;
                                return true;

                            default:
                                break;
                        }
                    }

                    return false;
                }
                else
                    return false;
            }
            catch (Exception e)
            {
                return false;
            }
            finally
            {
            }
        }



        /// <summary>
        /// Opens the port if it is closed and returns an empty string without writing anything;
        /// errors also give an empty string. A call with one argument binds to this overload,
        /// because C# prefers a candidate that leaves no optional parameter out. So
        /// GetVersion(port) returns empty, while GetVersion(port, false) sends the request.
        /// </summary>
        public static string GetVersion(SerialPort sPort)
        {
            string returnV = string.Empty;
            try
            {
                if (sPort != null)
                {
                    if (!sPort.IsOpen)
                        sPort.Open();

                    return returnV;
                }
                else
                    return string.Empty;
            }
            catch (Exception e)
            {
                return string.Empty;
            }
            finally
            {

            }

        }

        public static string GetVersion(SerialPort sp, bool init = true)
        {
            try
            {
                if (sp != null)
                {
                    if (!sp.IsOpen)
                        sp.Open();
                    // The last two bytes follow the same rule as the frames built elsewhere: 0x15
                    // + 0xFE + 0x04 + 0x10 + 0x04 + 0x04 = 303, plus 21845 gives 22148, which is
                    // 0x5684, sent low byte first.
                    List<byte> data = new List<byte>()
                    {
                        0x55, //Head
                        0xAA,
                        0x00, //Cmd
                        0x15,

                        Source, //Source
                        0x00, //DstAddr
                        0x00,
                        0x00,
                        0x00,
                        0x00,

                        0x00,
                        0x00,

                        0x04, //DataLen
                        0x00,

                        0x10,
                        0x04,
                        0x04,
                        0x00,

                        0x84, //CheckSum
                        0x56

                    };
                    sp.Write(data.ToArray(), 0, data.Count);

                    // This is a fixed 100 ms sleep, not a poll: a reply still arriving at that
                    // point has fewer than 24 bytes buffered and gives an empty version.
                    Thread.Sleep(100);

                    byte[] returned = new byte[sp.BytesToRead];
                    if (returned.Length == 24)
                    {
                        sp.Read(returned, 0, returned.Length);

                        int area = returned[18];
                        int mainVersion = returned[19];
                        int subVersion = returned[20];
                        int devVersion = returned[21];

                        BoardVersion = area.ToString() + "." + mainVersion.ToString() + "." + subVersion.ToString() + "." + devVersion.ToString();
                        return BoardVersion;
                    }
                    else
                    {
                        BoardVersion = string.Empty;
                        return BoardVersion;
                    }

                }
                else
                {
                    Log.WriteToLog("NovaCtrl-Serial Port is NULL", Log.LogType.WARNING, true);
                    BoardVersion = string.Empty;
                    return BoardVersion;
                }
            }
            catch (Exception e)
            {
                Log.WriteToLog("NovaCtrl-Exception getting Version : " + e.Message, Log.LogType.ERROR, true);
                BoardVersion = string.Empty;
                return BoardVersion;
            }
            finally
            {


            }

        }


        private enum ControllerCardTypes
        {
            ColourController = 0x00,
            ScanBoard = 0x01,
            FunctionCard = 0x02
        }


        #endregion

    }
}
