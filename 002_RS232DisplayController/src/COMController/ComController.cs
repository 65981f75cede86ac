/*
 * Drives a display over either a serial port or a LAN socket. The constructor picks a
 * ScreenCommandBuilder by ScreenType, then either prepares a SerialPort from that builder's line
 * settings or records the LAN address. Commands are framed by the builder, converted to bytes
 * according to the message type and written to the port. The port is opened on demand and closed
 * after each exchange. When a response callback is given, the port is left open and a separate
 * listener thread polls for the reply, parses it through the builder and hands it to the callback.
 * Every serial operation, the listeners included, locks on the SerialPort object, so writes and
 * reads run one at a time.
 */
using RS232_Display_Controller.CommandBuilder;
using RS232_Display_Controller.Classes;
using System;

using System.IO.Ports;
using System.Threading;

namespace RS232_Display_Controller.COMController
{
    public class ComController
    {
        /// <summary>
        /// Keys for the builders' commandValues tables. The NEC builder fills entries only for the
        /// power and input values, so building STATUS or SERIAL with it throws
        /// InvalidOperationException.
        /// </summary>
        public enum Commands
        {
            POWER_ON, POWER_OFF,
            INPUT_VGA, INPUT_RGB, INPUT_DVI, INPUT_HDMI, INPUT_OPTION, INPUT_DP,
            STATUS,
            SERIAL
        }

        /// <summary>
        /// Each value is mapped to exactly one builder subclass in the constructor's switch.
        /// </summary>
        public enum ScreenType
        {
            NEC, SAMSUNG, MITSUBISHI, ESPRIT, LG,
            UNIVERSAL
        }

        /// <summary>
        /// Status, SendCommandNew and SendCompleteCommand branch on this to choose between the
        /// serial port and SocketCommunicator. The public SendCommand overloads use the serial port
        /// whatever this holds.
        /// </summary>
        public enum CommunicationType
        {
            Serial,
            LAN
        }

        public enum CommandMessageType
        {
            NONE, ASCII, HEX, UNICODE
        }

        public delegate void LogDelegate(String message);

        /// <summary>
        /// Invoked on the listener thread, not the caller's thread. It receives the parsed
        /// response, or null when nothing arrived before the timeout.
        /// </summary>
        public delegate void ResponseReceivedDelegate(CommandResponse response);
        /// <summary>
        /// Set to the most recently constructed instance, so constructing a second ComController
        /// replaces the first here.
        /// </summary>
        public static ComController comController;
        public ScreenType screenType;

        /// <summary>
        /// Chosen once in the constructor. It stays null when the constructor's switch reaches its
        /// default case.
        /// </summary>
        private ScreenCommandBuilder builder = null;
        /// <summary>
        /// Null when the controller was built for LAN. Otherwise it is also the lock object for
        /// every serial operation.
        /// </summary>
        private SerialPort port = null;
        /// <summary>
        /// Set only on the LAN path of the constructor.
        /// </summary>
        private LANPort lanPort;

        public SerialPort Port
        {
            get
            {
                return port;
            }
        }
        public LANPort LANPort
        {
            get
            {
                return lanPort;
            }
        }
        CommunicationType communicationTypeActive = CommunicationType.Serial;
        /// <summary>
        /// Changing this after construction does not create the port or the LAN address that the
        /// other mode needs, because those are made only in the constructor.
        /// </summary>
        public CommunicationType CommunicationTypeActive
        {
            get
            {
                return communicationTypeActive;
            }
            set
            {
                communicationTypeActive = value;
            }
        }

        /// <summary>
        /// For serial, an open port counts as available. A closed port is probed by opening and
        /// closing it under the port lock, and any exception from Open yields false. A null port
        /// yields false.
        /// </summary>
        public bool Status
        {
            get
            {
                if (communicationTypeActive == CommunicationType.Serial)
                {
                    bool serialIsOpen = (this.port != null && this.port.IsOpen);

                    if (!serialIsOpen && this.port != null)
                    {
                        try
                        {
                            lock (port)
                            {
                                this.port.Open();

                                if (this.port.IsOpen)
                                {
                                    this.port.Close();
                                    return true;
                                }
                                return false;
                            }
                        }
                        catch
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return this.port == null ? false : serialIsOpen;
                    }
                }
                else
                {
                    // For LAN, lanPort is set only when the controller was built for LAN, so
                    // switching CommunicationTypeActive afterwards makes this throw.
                    return SocketCommunicator.IsPortOpenOnIP(lanPort.IP, lanPort.Port, logger);
                }
            }
        }

        /// <summary>
        /// Called directly from every path, including the listener threads, so it receives calls
        /// from threads other than the constructing one.
        /// </summary>
        private LogDelegate logger = null;

        /// <summary>
        /// portName is used only for serial, and ip and portNum only for LAN; the arguments for the
        /// other mode are ignored.
        /// </summary>
        public ComController(String portName, ScreenType screenType, LogDelegate logger, CommunicationType communicationType = CommunicationType.Serial, string ip = "", int portNum = 0)
        {
            comController = this;
            this.screenType = screenType;
            this.communicationTypeActive = communicationType;
            this.logger = logger;

            switch (screenType)
            {
                case ScreenType.NEC:
                    builder = new NECScreenCommandBuilder();
                    break;

                case ScreenType.SAMSUNG:
                    builder = new SamsungScreenCommandBuilder();
                    break;
                case ScreenType.MITSUBISHI:
                    builder = new MitsubishiScreenCommandBuilder();
                    break;
                case ScreenType.ESPRIT:
                    builder = new EspritScreenCommandBuilder();
                    break;
                case ScreenType.LG:
                    builder = new LGCommandBuilder();
                    break;
                case ScreenType.UNIVERSAL:
                    builder = new UniversalCommandBuilder();
                    break;
                // Returns with builder, port and lanPort all still null.
                default:
                    this.logger("Unknown manufacturer, cannot continue!");
                    return;
            }

            logger("Communications Type Active: " + communicationType.ToString());

            if (communicationTypeActive == CommunicationType.Serial)
            {
                // The builder's spec supplies baud rate, parity, data bits, stop bits and
                // handshake, so each screen type gets its own line settings.
                RS232_Display_Controller.CommandBuilder.SerialPortSpec spec = builder.GetSerialPortSpec();

                port = new SerialPort(portName, spec.BaudRate, spec.Parity, spec.DataBits, spec.StopBits);
                // The listener threads overwrite this before waiting (10000 in
                // thread_ReadResponse, 3000 in thread_ReadResponseNew) and use it as their polling
                // budget rather than for a blocking read.
                port.ReadTimeout = 10000;

                lock (port)
                {
                    port.Handshake = spec.FlowControl;

                    // The open-and-close only checks that the port can be opened and logs its
                    // settings. A failure is logged and the port object is kept, so later sends
                    // try to open it again.
                    try
                    {
                        port.Open();
                        logger("Prepared " + portName + " for " + screenType.ToString() + " (BaudRate: " + spec.BaudRate + ", Parity: " + spec.Parity.ToString() + ", DataBits: " + spec.DataBits.ToString() + ", StopBits: " + spec.StopBits + ", Handshake: " + spec.FlowControl.ToString() + ")");
                        port.Close();
                    }
                    catch (Exception e)
                    {
                        logger("Unable to open " + portName + ": " + e.GetType().Name + " - " + e.Message);
                    }
                }
            }
            else
            {
                lanPort = new LANPort(ip, portNum);
                logger("RS232 LAN IP: " + ip + ", Port: " + portNum);
            }
        }
        public void InitializeCommands()
        {
        }

        /// <summary>
        /// Closes and disposes the serial port. Any exception is swallowed, so Dispose never
        /// throws.
        /// </summary>
        public void Dispose()
        {
            try
            {
                lock (port)
                {
                    if (port != null)
                    {
                        if (port.IsOpen)
                        {
                            port.Close();
                        }
                        port.Dispose();
                        logger("Port closed");
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Forwards to the builder's two-argument overload, which strips spaces from the frame.
        /// </summary>
        public String BuildCommand(ComController.Commands command, String destinationId)
        {
            return builder.BuildCommand(command, destinationId);
        }


        public String BuildCommand(String command, String destinationId)
        {
            return builder.BuildCommand(command, destinationId);
        }

        /// <summary>
        /// Uses the builder's free-form framing with spaces stripped. For NEC this path does not
        /// replace an STX placeholder in the body.
        /// </summary>
        public String BuildCommandNew(String command, String destinationId)
        {
            return builder.BuildCommandNew(command, destinationId, true);

        }

        /// <summary>
        /// Always uses the serial port. The frame is built before anything is sent, so a command
        /// the builder has no entry for throws here and nothing is written.
        /// </summary>
        public bool SendCommand(ComController.Commands command, String destinationId, ResponseReceivedDelegate responseCallback, ref String error, ScreenCommandBuilder.CommunicationsMessageType messageType = ScreenCommandBuilder.CommunicationsMessageType.HEX)
        {
            string builtCommand = BuildCommand(command, destinationId);

            return SendCommand(builtCommand, responseCallback, ref error, messageType);
        }

        public bool SendCommand(String command, String destinationId, ResponseReceivedDelegate responseCallback, ref String error, ScreenCommandBuilder.CommunicationsMessageType messageType = ScreenCommandBuilder.CommunicationsMessageType.HEX)
        {
            String builtCommand = BuildCommand(command, destinationId);

            return SendCommand(builtCommand, responseCallback, ref error, messageType);
        }

        /// <summary>
        /// The listener thread starts whenever a callback is given, whether or not the write
        /// succeeded. After a failed write the port has been closed, so the listener reopens it and
        /// waits out its timeout.
        /// </summary>
        private bool SendCommand(String builtCommand, ResponseReceivedDelegate responseCallback, ref String error, ScreenCommandBuilder.CommunicationsMessageType messageType = ScreenCommandBuilder.CommunicationsMessageType.HEX)
        {
            bool success = SendCommand(builtCommand, responseCallback != null, ref error, messageType);

            if (responseCallback != null)
            {
                Thread responseListener = new Thread(thread_ReadResponse);
                responseListener.Name = "Response Listener";
                responseListener.Start(responseCallback);
            }
            return success;
        }

        /// <summary>
        /// Core serial write. Returns true once the bytes are written, and false for a null command
        /// or any exception, which also closes the port. With waitForResponse true the port is left
        /// open, and the listener thread closes it after reading.
        /// </summary>
        private bool SendCommand(String command, bool waitForResponse, ref String error, ScreenCommandBuilder.CommunicationsMessageType messageType = ScreenCommandBuilder.CommunicationsMessageType.HEX)
        {
            if (command != null)
            {
                try
                {
                    lock (port)
                    {
                        try
                        {
                            if (!port.IsOpen)
                            {
                                port.Open();
                                logger("Port opened");
                            }

                            byte[] data = null;
                            //convert string into byte format
                            if (messageType == ScreenCommandBuilder.CommunicationsMessageType.HEX)
                            {
                                // Spaces are removed here because HexToByte checks for an even
                                // length before it strips them. For example, "0A 0B" has five
                                // characters and would be rejected.
                                command = command.Replace(" ", "");
                                data = Calculations.HexToByte(command);
                            }
                            else if (messageType == ScreenCommandBuilder.CommunicationsMessageType.ASCII)
                            {
                                data = System.Text.Encoding.ASCII.GetBytes(command);
                            }
                            else if (messageType == ScreenCommandBuilder.CommunicationsMessageType.UNICODE)
                            {
                                data = System.Text.Encoding.Unicode.GetBytes(command);
                            }
                            else
                            {
                                // NONE and any other value fall back to hex but skip the space
                                // removal. A spaced string of odd length therefore throws and
                                // lands in the catch below.
                                data = Calculations.HexToByte(command);
                            }

                            logger("Sent: " + command);
                            logger("Communication Type: " + messageType.ToString());

                            port.Write(data, 0, data.Length);

                            if (!waitForResponse)
                            {
                                port.Close();
                                logger("Port Closed");
                            }

                            return true;
                        }
                        catch (Exception e)
                        {
                            // error is written only when the caller passes a non-null string.
                            // Passing null leaves it null, and the message goes only to the
                            // logger.
                            if (error != null)
                                error = "Error: " + e.GetType().Name + " - " + e.Message;
                            logger("Error: " + e.GetType().Name + " - " + e.Message);

                            try
                            {
                                port.Close();
                                logger("Port Closed");
                            }
                            catch { }

                            return false;
                        }
                    }
                }
                catch (Exception e)
                {
                    // Catches exceptions raised outside the inner try. Examples are the lock
                    // statement on a null port in a LAN-built controller, or the logger throwing
                    // inside the inner catch.
                    logger("Unable to send command! Exception: " + e.Message);
                }
                return false;
            }
            else
            {
                logger("Error: Cannot send command, No command passed");
            }
            return false;
        }

        /// <summary>
        /// Serial replies go through thread_ReadResponseNew, with its 3000 ms wait and hex parsing.
        /// On LAN, only the success flag of SocketCommunicator's result is used; the callback is
        /// never invoked and error is not set.
        /// </summary>
        private bool SendCommandNew(String builtCommand, ResponseReceivedDelegate responseCallback, ref String error, ScreenCommandBuilder.CommunicationsMessageType messageType = ScreenCommandBuilder.CommunicationsMessageType.HEX)
        {
            bool success;
            if (communicationTypeActive == CommunicationType.Serial)
            {
                success = SendCommand(builtCommand, responseCallback != null, ref error, messageType);

                if (responseCallback != null)
                {
                    Thread responseListener = new Thread(thread_ReadResponseNew);
                    responseListener.Name = "Response Listener";
                    responseListener.Start(responseCallback);
                }
            }
            else
            {
                success = SocketCommunicator.SendSocketMessage(lanPort.IP, lanPort.Port, builtCommand, this, logger, messageType).success;
            }
            return success;
        }

        /// <summary>
        /// The frame comes from BuildCommandNew, so the command body is appended exactly as given.
        /// </summary>
        public bool SendCommandNew(String command, String destinationId, ResponseReceivedDelegate responseCallback, ref String error, ScreenCommandBuilder.CommunicationsMessageType messageType = ScreenCommandBuilder.CommunicationsMessageType.HEX)
        {
            String builtCommand = BuildCommandNew(command, destinationId);

            return SendCommandNew(builtCommand, responseCallback, ref error, messageType);
        }

        /// <summary>
        /// Unlike the other senders, this does not frame the command for a destination. On serial
        /// the builder only normalises it: NEC strips spaces and the universal builder returns it
        /// unchanged. On LAN it is sent exactly as passed. Exceptions are logged and reported as
        /// false.
        /// </summary>
        public bool SendCompleteCommand(String command, ResponseReceivedDelegate responseCallback, ref String error, ScreenCommandBuilder.CommunicationsMessageType messageType = ScreenCommandBuilder.CommunicationsMessageType.HEX)
        {
            bool success = false;
            try
            {
                if (communicationTypeActive == CommunicationType.Serial)
                {
                    command = builder.BuildCompleteCommand(command);
                    success = SendCommand(command, responseCallback != null, ref error, messageType);

                    if (responseCallback != null)
                    {
                        Thread responseListener = new Thread(thread_ReadResponseNew);
                        responseListener.Name = "Response Listener";
                        responseListener.Start(responseCallback);
                    }
                }
                else
                {
                    success = SocketCommunicator.SendSocketMessage(lanPort.IP, lanPort.Port, command, this, logger, messageType).success;

                }
            }
            catch (Exception)
            {
                logger("Unable to Send Complete Command!");
            }
            return success;
        }

        
        
        /// <summary>
        /// Waits for the port lock, then polls every 200 ms until bytes arrive, the port closes or
        /// ReadTimeout elapses. Only the bytes already buffered at the first non-empty poll are
        /// read and parsed.
        /// </summary>
        private void thread_ReadResponse(object param)
        {
            ResponseReceivedDelegate responseCallback = (ResponseReceivedDelegate)param;
            // An exception, e.g. from Open or a null port, is logged and ends the thread without
            // calling the callback.
            try
            {
            lock (port)
            {
                if (!port.IsOpen)
                {
                    port.Open();
                    logger("Port opened");
                }

                // With 10000 ms and 200 ms sleeps, the loop polls about 50 times before giving up
                // and passing null to the callback.
                port.ReadTimeout = 10000;
                System.Diagnostics.Stopwatch timeoutWatch = new System.Diagnostics.Stopwatch();
                timeoutWatch.Start();
                while (port.IsOpen && port.BytesToRead <= 0 && timeoutWatch.ElapsedMilliseconds < port.ReadTimeout)
                {
                    Thread.Sleep(200);
                }

                if (port.IsOpen && port.BytesToRead > 0)
                {
                    // The buffer is sized from BytesToRead at this moment.
                    byte[] buff = new byte[port.BytesToRead];
                    port.Read(buff, 0, buff.Length);

                    // BuildResponse produces character text. The NEC and universal builders both
                    // drop the last received byte.
                    RS232_Display_Controller.CommandBuilder.CommandResponse response = builder.BuildResponse(buff);
                    responseCallback(response);
                }
                else
                {
                    logger("No response read");
                    responseCallback(null);
                }

                // The port is closed after every listener run, with or without a response, so the
                // next send reopens it.
                try
                {
                    port.Close();
                    logger("Port Closed");
                }
                catch { }
            }
            }
            catch (Exception e)
            {
                logger("ComController - thread_ReadResponse Exception: " + e.Message);
            }
        }

        /// <summary>
        /// Same flow as thread_ReadResponse, but it waits 3000 ms (about 15 polls of 200 ms) and
        /// parses with BuildResponseNew, which gives hex text for the received bytes.
        /// </summary>
        private void thread_ReadResponseNew(object param)
        {
            ResponseReceivedDelegate responseCallback = (ResponseReceivedDelegate)param;

            try
            {
                lock (port)
                {
                    if (!port.IsOpen)
                    {
                        port.Open();
                        logger("Port opened");
                    }

                    port.ReadTimeout = 3000;
                    System.Diagnostics.Stopwatch timeoutWatch = new System.Diagnostics.Stopwatch();
                    timeoutWatch.Start();
                    while (port.IsOpen && port.BytesToRead <= 0 && timeoutWatch.ElapsedMilliseconds < port.ReadTimeout)
                    {
                        Thread.Sleep(200);
                    }

                    if (port.IsOpen && port.BytesToRead > 0)
                    {
                        byte[] buff = new byte[port.BytesToRead];
                        port.Read(buff, 0, buff.Length);

                        RS232_Display_Controller.CommandBuilder.CommandResponse response = builder.BuildResponseNew(buff, buff.Length);
                        responseCallback(response);
                    }
                    else
                    {
                        logger("No response read");
                        responseCallback(null);
                    }

                    try
                    {
                        port.Close();
                        logger("Port Closed");
                    }
                    catch { }
                }
            }
            catch
            (Exception e)
            {
                logger("ComController - thread_ReadResponse Exception: " + e.Message);
            }
        }

        /// <summary>
        /// Gives callers the builder for operations ComController does not wrap, such as
        /// BuildParamsData and BuildCommandWithParamsData.
        /// </summary>
        public ScreenCommandBuilder GetScreenBuilder()
        {
            return builder;
        }
    }
}
