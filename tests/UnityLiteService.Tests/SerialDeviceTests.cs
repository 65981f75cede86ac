using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using RS232_Display_Controller;
using RS232_Display_Controller.Classes;
using RS232_Display_Controller.Classes.Monitoring;
using RS232_Display_Controller.COMController;
using RS232_Display_Controller.CommandBuilder;
using Unity_Common_Lib;
using Unity_Lite_Service;
using Unity_Lite_Service.Classes.ControlBoard;
using Xunit;
using static UnityLiteService.Tests.ServiceFixture;
using static UnityLiteService.Tests.CentralServerTests;

namespace UnityLiteService.Tests
{
    /// <summary>
    /// Serial devices through the service: SerialManager and its commands, the agent's rs232
    /// requests, 002's ComController and builders, RS232 monitoring, the control boards and the PDB.
    /// Every device is a stand-in of stubs/devices.
    /// </summary>
    [Collection("service")]
    public class SerialDeviceTests : IDisposable
    {
        private readonly ServiceFixture service;
        private readonly ConfigBase config = UnityController.Config.ConfigBase;
        private readonly string[] saved;
        private readonly string savedManufacturer = UnityController.UnitInfo.unitInfoStructure.displayManufacturer;

        public SerialDeviceTests(ServiceFixture service)
        {
            this.service = service;
            saved = new[] { config.rs232Port, config.rs232ActiveInterface, config.rs232IPAddress, config.rs232IPPortNumber.ToString() };
        }

        public void Dispose()
        {
            config.rs232Port = saved[0];
            config.rs232ActiveInterface = saved[1];
            config.rs232IPAddress = saved[2];
            config.rs232IPPortNumber = int.Parse(saved[3]);
            UnityController.UnitInfo.unitInfoStructure.displayManufacturer = savedManufacturer;
            UnityController.Config.SaveConfigValues();
            UnityController.RS232Interface.SerialManager.SetUp(true);
        }

        private static Device Screen(string protocol, string manufacturer, string args = "")
        {
            var screen = Device.Serial("screen-" + Guid.NewGuid().ToString("N"), "screen.py", protocol + " " + args);
            UnityController.UnitInfo.unitInfoStructure.displayManufacturer = manufacturer;
            return screen;
        }

        [Fact]
        public void ChkSerialReportsConnectedFailedAndDisabled()
        {
            using (Device screen = Screen("samsung", "SAMSUNG"))
            {
                Run("serial_port_rs " + screen.Port, out _);
                Assert.Equal("Serial Port Connected on " + screen.Port, Run("chk_serial", out LOG_TYPE type));
                Assert.Equal(LOG_TYPE.SUCCESS, type);
            }
            Run("serial_port_rs /dev/ttyUSB97", out _);
            Assert.Equal("Serial Port failed to Connect on /dev/ttyUSB97", Run("chk_serial", out LOG_TYPE failed));
            Assert.Equal(LOG_TYPE.ERROR, failed);
            // A send there that waits for a reply fails, and its reader thread logs the error and ends.
            var ended = new ManualResetEvent(false);
            var unplugged = new ComController("/dev/ttyUSB97", ComController.ScreenType.SAMSUNG, m => { if (m.StartsWith("ComController - thread_ReadResponse")) ended.Set(); });
            string error = "";
            Assert.False(unplugged.SendCommand(ComController.Commands.STATUS, "1", r => { }, ref error));
            Assert.True(ended.WaitOne(5000), error);

            config.rs232Port = "";
            UnityController.RS232Interface.SerialManager.SetUp(true);
            Assert.Equal("Serial Port Communication disabled in preferences", Run("chk_serial", out LOG_TYPE disabled));
            Assert.Equal(LOG_TYPE.INFO, disabled);
        }

        [Fact]
        public void SerialPortRsSavesThePortAndSetsUpAgain()
        {
            using (Device screen = Screen("samsung", "SAMSUNG"))
            {
                Assert.Equal("Changed Serial PORT to: " + screen.Port, Run("serial_port_rs " + screen.Port, out LOG_TYPE type));
                Assert.Equal(LOG_TYPE.SUCCESS, type);
                Assert.Contains(screen.Port, File.ReadAllText(Config.ConfigFilePath));
                Assert.Equal(screen.Port, UnityController.RS232Interface.SerialManager.GetPort().PortName);
                Assert.Equal(ComController.ScreenType.SAMSUNG, ComController.comController.screenType);
            }
            Assert.Equal("Unable to Change Serial Port. No Serial Port Specified!", Run("serial_port_rs", out LOG_TYPE none));
            Assert.Equal(LOG_TYPE.ERROR, none);
        }

        [Fact]
        public void WriteSerialSendsTextLinesAndHexBytesInMode2()
        {
            using (Device screen = Screen("samsung", "SAMSUNG"))
            {
                Run("serial_port_rs " + screen.Port, out _);
                // Mode 2: the hex frame goes out as bytes (a Samsung power query) and the screen answers it.
                Assert.Equal("Message (AA11010012 2) successfully written to Serial Port!", Run("write_serial AA11010012 2", out LOG_TYPE type));
                Assert.Equal(LOG_TYPE.INFO, type);
                Assert.True(Device.Wait(() => screen.Sent == "AAFF010341110156"), screen.Sent);
                Run("write_serial hello screen", out _);
                Assert.True(Device.Wait(() => screen.Received == "AA11010012" + "68656C6C6F2073637265656E0A"), screen.Received);
                Assert.False(UnityController.RS232Interface.SerialManager.GetPort().IsOpen);

                Assert.Equal("Unable to Send Serial Command! Reason: :ERR HexToByte: ERR HexToByte. Invalid Command Length!",
                    Run("write_serial AA1 2", out LOG_TYPE bad));
                Assert.Equal(LOG_TYPE.ERROR, bad);
            }
        }

        [Fact]
        public void AgentRs232RequestsReportStatusPortsAndSendMessages()
        {
            using (Device screen = Screen("samsung", "SAMSUNG"))
            using (Device board = Device.Serial("ttyUSB5", "sensorboard.py"))
            using (Agent agent = service.Connect())
            {
                config.rs232Port = screen.Port;
                agent.Send("connectivity|request-refresh-rs232");
                Assert.Equal("1", agent.ReadUntil("connectivity", "request-rs232-status")[2]);

                agent.Send("connectivity|request-serial-ports-availability");
                Assert.Equal(board.DevName, agent.ReadUntil("connectivity", "request-serial-ports-availability")[2]);

                agent.Send("connectivity|request-send-rs232-message|hello screen");
                Assert.Equal("RS232 message (hello screen) successfully written to " + screen.Port + ".",
                    agent.ReadUntil(f => f.Length > 2 && f[1] == "request-write-rs232-log" && f[2].StartsWith("RS232 message ("))[2]);
                Assert.True(Device.Wait(() => screen.Received == "68656C6C6F2073637265656E0A"), screen.Received);

                config.rs232Port = "/dev/ttyS0";
                agent.Send("connectivity|request-refresh-rs232");
                Assert.Equal("0", agent.ReadUntil("connectivity", "request-rs232-status")[2]);
            }
        }

        [Fact]
        public void LanModeReachesTheScreenThroughSocketCommunicator()
        {
            int port = Device.FreePort();
            using (Device screen = Device.Lan(port, "samsung"))
            {
                config.rs232ActiveInterface = "LAN";
                config.rs232IPAddress = "127.0.0.1";
                config.rs232IPPortNumber = port;
                UnityController.UnitInfo.unitInfoStructure.displayManufacturer = "SAMSUNG";
                UnityController.RS232Interface.SerialManager.SetUp(true);
                Assert.Equal("Serial Port Connected on 127.0.0.1:" + port, Run("chk_serial", out _));
                // The probe closes its connection, so the screen (one connection at a time) takes the next.
                Assert.True(ComController.comController.Status);

                string error = "";
                Assert.True(ComController.comController.SendCommandNew("11 ID 01 01", "1", null, ref error));
                Assert.True(Device.Wait(() => screen.Received.Contains("AA1101010114")), screen.Received);
                CommandResponse status = SocketCommunicator.SendSocketMessage("127.0.0.1", port, "AA 00 01 00 01", ComController.comController, m => { });
                Assert.True(status.success);
                Assert.Equal("01-0A-00-01-10", status.data);
            }
            Assert.Equal("Serial Port failed to Connect on 127.0.0.1:" + port, Run("chk_serial", out _));
        }

        public static IEnumerable<object[]> Screens => new[]
        {
            new object[] { ComController.ScreenType.NEC, "nec", "C203D60001" },
            new object[] { ComController.ScreenType.SAMSUNG, "samsung", "01" },
            new object[] { ComController.ScreenType.MITSUBISHI, "mitsubishi", "01" },
            new object[] { ComController.ScreenType.ESPRIT, "esprit", "ON" },
            new object[] { ComController.ScreenType.LG, "lg", "a 01 OK01" },
            new object[] { ComController.ScreenType.UNIVERSAL, "samsung", "AA-FF-01-03-41-11-01-56" },
        };

        [Theory]
        [MemberData(nameof(Screens))]
        public void BuildersPowerTheScreenOnAndParseItsReply(ComController.ScreenType type, string protocol, string expected)
        {
            using (Device screen = Device.Serial("screen-" + protocol + type, "screen.py", protocol + " --power off"))
            {
                var controller = new ComController(screen.Port, type, m => { });
                var reply = new ManualResetEvent(false);
                CommandResponse response = null;
                ComController.ResponseReceivedDelegate done = r => { response = r; reply.Set(); };
                string error = "";
                bool sent;
                if (type == ComController.ScreenType.LG)
                    sent = controller.SendCommandNew("ka ID 01\r", "1", done, ref error, ScreenCommandBuilder.CommunicationsMessageType.ASCII);
                else if (type == ComController.ScreenType.UNIVERSAL)
                    sent = controller.SendCompleteCommand("AA 11 01 01 01 14", done, ref error);
                else
                    sent = controller.SendCommand(ComController.Commands.POWER_ON, "1", done, ref error);

                Assert.True(sent, error);
                Assert.True(reply.WaitOne(12000));
                Assert.True(response.success);
                Assert.Contains(expected, response.data);
                // In a larger buffer (as a socket reads it), read by its length, the reply reads the same.
                if (response.dataBytes != null)
                {
                    byte[] buffer = new byte[4096];
                    response.dataBytes.CopyTo(buffer, 0);
                    Assert.Equal(controller.GetScreenBuilder().BuildResponseNew(response.dataBytes, response.dataBytes.Length).data,
                        controller.GetScreenBuilder().BuildResponseNew(buffer, response.dataBytes.Length).data);
                }
            }
        }

        [Theory]
        [InlineData(ComController.ScreenType.NEC, ComController.Commands.POWER_ON, "1", "01304130413043024332303344363030303103730D")]
        [InlineData(ComController.ScreenType.NEC, ComController.Commands.INPUT_HDMI, "*", "01302A30453041023030363030303034031D0D")]
        [InlineData(ComController.ScreenType.SAMSUNG, ComController.Commands.POWER_OFF, "12", "AA110C01001E")]
        [InlineData(ComController.ScreenType.SAMSUNG, ComController.Commands.STATUS, "*", "AA00FE00FE")]
        [InlineData(ComController.ScreenType.MITSUBISHI, ComController.Commands.POWER_ON, "1", "DF8070F802000135")]
        [InlineData(ComController.ScreenType.ESPRIT, ComController.Commands.POWER_OFF, "1", "b0")]
        public void BuildersAddTheScreenIdAndCheckCode(ComController.ScreenType type, ComController.Commands command, string id, string frame)
        {
            Assert.Equal(frame, new ComController("", type, m => { }, ComController.CommunicationType.LAN).BuildCommand(command, id));
        }

        [Theory]
        [InlineData("AAFF0103411101" + "57", true, -2, "01")]
        [InlineData("AAFF0103 4E1102" + "5F", false, 2, null)]
        [InlineData("AAFF0103" + "5811", false, -1, null)]
        [InlineData("00000000000000", true, 0, "Sent to all, no response expected")]
        public void SamsungAndMitsubishiRepliesAreReadAsAckOrNak(string hex, bool success, int errorCode, string data)
        {
            byte[] bytes = Calculations.HexToByte(hex.Replace(" ", ""));
            // BuildResponseNew gets the reply in a socket's 4096-byte buffer with its length.
            byte[] buffer = new byte[4096];
            bytes.CopyTo(buffer, 0);
            foreach (ScreenCommandBuilder builder in new ScreenCommandBuilder[] { new SamsungScreenCommandBuilder(), new MitsubishiScreenCommandBuilder() })
            foreach (CommandResponse r in new[] { builder.BuildResponse(bytes), builder.BuildResponseNew(buffer, bytes.Length) })
            {
                Assert.Equal(success, r.success);
                Assert.Equal(errorCode, r.errorCode);
                Assert.Equal(data, r.data);
            }
        }

        /// <summary>
        /// Registration brings unit 7's record (an NEC display), so the link speaks NEC; RSMain downloads the unit's
        /// power_status task, which finds the screen off, logs it and runs the power_on action, then finds it on.
        /// </summary>
        [Fact]
        public void MonitoringTaskFromTheServerReachesTheRecordsScreen()
        {
            using (Device screen = Device.Serial("screen-" + Guid.NewGuid().ToString("N"), "screen.py", "nec --power off"))
            {
                config.rs232Port = screen.Port;
                string dataDir = Directory.CreateDirectory(Path.Combine(Device.WorkDir, "rs" + Guid.NewGuid().ToString("N"))).FullName + "/";
                List<RSMonitoringLog> log = null;
                AsUnit(Mac, 0, CentralServerFixture.Url, () =>
                {
                    Assert.Equal(LOG_TYPE.SUCCESS, Register());
                    var rsMain = new RSMain(dataDir, CentralServerFixture.Url + "rscommands", UnityController.UnitInfo.unitInfoStructure.unitId, Mac, 3600, 60, 3600);
                    // No rscommands.json yet: an empty structure until the download.
                    Assert.Null(rsMain.RSData.rsMonitoringTasks);
                    try
                    {
                        rsMain.DownloadRSCallback(null);
                        rsMain.rsMonitor.RunRSTask(rsMain.RSData.rsMonitoringTasks[0]);
                        rsMain.rsMonitor.RunRSTask(rsMain.RSData.rsMonitoringTasks[0]);
                    }
                    finally
                    {
                        rsMain.rsMonitor.Dispose();
                    }
                    // A monitor pass that ends after Dispose runs the due task and stops there.
                    typeof(RSMonitor).GetMethod("monitorTimer_Callback", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                        .Invoke(rsMain.rsMonitor, new object[] { null });
                    log = (List<RSMonitoringLog>)typeof(RSMonitor)
                        .GetField("rsMonitorLog", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(rsMain.rsMonitor);
                });

                Assert.Equal(new[] { "NEC FAILED", "NEC OK", "NEC OK" }, log.ConvertAll(l => l.displayName + " " + l.status));
                Assert.Contains("01304130413043024332303344363030303103730D", screen.Received);
            }
        }

        private static LOG_TYPE Register()
        {
            Run("post_info register_only", out LOG_TYPE type);
            return type;
        }

        /// <summary>
        /// A slow controller: a write's reply after 300 ms, one after SetBrightness gives up (left for the next
        /// request), and card replies that come in two parts.
        /// </summary>
        [Theory]
        [InlineData("", true)]
        [InlineData("--late 300", true)]
        [InlineData("--late 1500", false)]
        [InlineData("--split 300", true)]
        public void ControlBoardKeepsTheNovastarControllerAtTheRecordsBrightness(string slow, bool setAnswered)
        {
            using (Device novastar = Device.Serial("ttyUSB3", "novastar.py", "--brightness 255 " + slow))
            {
                try
                {
                    AsUnit(Mac, 0, CentralServerFixture.Url, () =>
                    {
                        Assert.Equal(LOG_TYPE.SUCCESS, Register());
                        var board = new ControlBoardInfo();
                        Assert.True(Device.Wait(() => novastar.LogLines.Length > 0 || RunAgain(board), 15000));
                    });
                    Assert.Equal(new[] { "brightness 153" }, novastar.LogLines);
                    Assert.Equal(60, new NovastarCtrl().GetBrightness(NovastarCtrl.controllers[0]));
                    Assert.Equal(1, NovastarCtrl.controllers[0].PortDetails[0]);

                    Assert.Equal(setAnswered, new NovastarCtrl().SetBrightness(50, NovastarCtrl.controllers[0]));
                    Assert.True(Device.Wait(() => novastar.LogLines.Length == 2));
                    Assert.Equal(50, new NovastarCtrl().GetBrightness(NovastarCtrl.controllers[0]));
                }
                finally
                {
                    new NovastarCtrl().Close();
                }
            }
        }

        private static bool RunAgain(ControlBoardInfo board)
        {
            board.daylightTimerCallback(null);
            return false;
        }

        [Fact]
        public void Read10SquaredBoardReadsTheSensorBoard()
        {
            using (Device board = Device.Serial("ttyS7", "sensorboard.py", "--temps 21.5,22,23 --humidity 40,41,42 --left-fans 1200,1180,0,0"))
            {
                Dictionary<string, string> readings = new ControlBoardInfo().Read10SquaredBoard();
                // Whole numbers only: 21.5 is read as 0.
                AssertHas(readings, "Temp1=0", "Temp3=23", "Humidity3=42", "Distance2=101", "LeftRPMA2=1180", "RightRPMA1=1210");
                Assert.Equal(17, readings.Count);
            }
        }

        [Fact]
        public void BtPdbCmdSwitchesAnOutputThatThePelreriaReadingShows()
        {
            Environment.SetEnvironmentVariable("PDB_STATE", Path.Combine(Device.WorkDir, "pdb" + Guid.NewGuid().ToString("N")));
            Assert.Equal("Successfully called command", Run("BT_PDB_CMD OF 1", out LOG_TYPE type));
            Assert.Equal(LOG_TYPE.SUCCESS, type);

            AssertHas(new ControlBoardInfo().ReadPelreriaPdb(), "Network Switch=0.0", "Small Cell=2.5", "Board Temp=41",
                "Board Temp Sensor Test=PASS", "Accelerometer=3:-1:98", "FG5F7=1270", "Batt Voltage=12.25");
        }

        private static void AssertHas(Dictionary<string, string> actual, params string[] pairs)
        {
            foreach (string pair in pairs)
                Assert.Equal(pair, pair.Split('=')[0] + "=" + (actual.TryGetValue(pair.Split('=')[0], out string v) ? v : "(none)"));
        }

        [Theory]
        [InlineData("BT_PDB_CMD VN 0", "PDB firmware version 3.2.7", LOG_TYPE.SUCCESS)]
        [InlineData("BT_PDB_CMD BV 0", "Battery voltage: 12.20", LOG_TYPE.SUCCESS)]
        [InlineData("BT_PDB_CMD VN 0", "Failed - Call command failed", LOG_TYPE.ERROR, "10")]
        [InlineData("BT_PDB_CMD BV 0", "Call command failed", LOG_TYPE.ERROR, "10")]
        [InlineData("BT_PDB_CMD ON 12", "Failed - Call command failed", LOG_TYPE.ERROR)]
        [InlineData("BT_PDB_CMD ZZ 0", "Failed - failed to run BT PDB Command", LOG_TYPE.ERROR)]
        [InlineData("BT_PDB_CMD ON;reboot 1", "Failed - invalid arguments", LOG_TYPE.ERROR)]
        [InlineData("BT_PDB_CMD VN", "Failed - Exception calling command", LOG_TYPE.ERROR)]
        public void BtPdbCmdReadsTheExitCodeAndTheValueLines(string line, string result, LOG_TYPE type, string exit = null)
        {
            Environment.SetEnvironmentVariable("PDB_STATE", Path.Combine(Device.WorkDir, "pdb" + Guid.NewGuid().ToString("N")));
            Environment.SetEnvironmentVariable("PDB_EXIT", exit);
            string answer = Run(line, out LOG_TYPE actual).TrimEnd('\r');
            Environment.SetEnvironmentVariable("PDB_EXIT", null);
            Assert.Equal(result, answer);
            Assert.Equal(type, actual);
        }
    }
}
