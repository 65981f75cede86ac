using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Unity_Lite_Service;
using Xunit;
using static UnityLiteService.Tests.ServiceFixture;

namespace UnityLiteService.Tests
{
    /// <summary>
    /// The agent's requests of every group over the local listener, as the agent sends them.
    /// </summary>
    [Collection("service")]
    public class AgentRequestTests
    {
        private readonly ServiceFixture service;

        public AgentRequestTests(ServiceFixture service)
        {
            this.service = service;
        }

        /// <summary>
        /// Sends the request and returns the answer whose first fields are the given ones (by default
        /// the request's group and ID).
        /// </summary>
        private static string[] Ask(Agent agent, string request, params string[] answer)
        {
            agent.Send(request);
            string[] fields = agent.ReadUntil(answer.Length > 0 ? answer : request.Split('|').Take(2).ToArray());
            Assert.NotNull(fields);
            return fields;
        }

        private static TcpListener Listen()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            return listener;
        }

        private static int PortOf(TcpListener listener)
        {
            return ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        [Fact]
        public void ConnectivityRs232FollowsTheLanDeviceAndReportsASendWithoutSerialPort()
        {
            TcpListener device = Listen();
            using (Agent agent = service.Connect())
            {
                string[] saved = new[] { "ip", "ip-port", "active-interface" }
                    .Select(id => id + "|" + Ask(agent, "config|request-rs232-" + id)[2]).ToArray();
                try
                {
                    Ask(agent, "config|update-rs232-ip|127.0.0.1", "config", "request-rs232-ip", "127.0.0.1");
                    Ask(agent, "config|update-rs232-ip-port|" + PortOf(device), "config", "request-rs232-ip-port");
                    Ask(agent, "config|update-rs232-active-interface|LAN", "config", "request-rs232-active-interface", "LAN");
                    Assert.Equal("1", Ask(agent, "connectivity|request-rs232-status")[2]);

                    // The update rebuilds the link, so the status follows the new (closed) port.
                    TcpListener closed = Listen();
                    int closedPort = PortOf(closed);
                    closed.Stop();
                    Ask(agent, "config|update-rs232-ip-port|" + closedPort, "config", "request-rs232-ip-port", closedPort.ToString());
                    Assert.Equal("0", Ask(agent, "connectivity|request-rs232-status")[2]);
                    Assert.Equal("0", Ask(agent, "connectivity|request-refresh-rs232", "connectivity", "request-rs232-status")[2]);

                    agent.Send("connectivity|request-send-rs232-message|hi there");
                    string[] log = agent.ReadUntil(f => f.Length > 2 && f[1] == "request-write-rs232-log" && f[2].Contains("(hi there)"));
                    Assert.Equal("Unable to send RS232 message (hi there): no serial port.", log[2]);
                }
                finally
                {
                    foreach (string s in saved)
                        Ask(agent, "config|update-rs232-" + s, "config", "request-rs232-" + s.Split('|')[0]);
                    device.Stop();
                }
            }
        }

        [Fact]
        public void UnitInfoUpdatesAreReadBack()
        {
            using (Agent agent = service.Connect())
            {
                string pcname = Ask(agent, "unit-info|request-pc-name")[2];
                string filters = Ask(agent, "unit-info|request-mac-filter-list")[2];
                try
                {
                    Assert.Equal("AA11,BB22", Ask(agent, "unit-info|update-mac-filter-list|AA11,BB22", "unit-info", "request-mac-filter-list")[2]);
                    Assert.Equal("AA11,BB22", Ask(agent, "unit-info|request-mac-filter-list")[2]);
                    Assert.Equal("unit-7", Ask(agent, "unit-info|request-pcname-update|unit-7", "unit-info", "request-pc-name")[2]);
                    Assert.Equal("unit-7", Ask(agent, "unit-info|request-pc-name")[2]);
                    Assert.Equal(Environment.MachineName, Ask(agent, "unit-info|request-default-pcname")[2]);
                }
                finally
                {
                    Ask(agent, "unit-info|update-mac-filter-list|" + filters, "unit-info", "request-mac-filter-list");
                    Ask(agent, "unit-info|request-pcname-update|" + pcname, "unit-info", "request-pc-name");
                }
            }
        }

        [Theory]
        [InlineData("enabled", "True")]
        [InlineData("disabled", "False")]
        public void ServiceStateIsTrueWhenTheServiceStartsWithTheSystem(string systemctl, string expected)
        {
            WithCommand("systemctl", "[ \"$*\" = 'is-enabled Unity_Service' ] && echo " + systemctl, () =>
            {
                using (Agent agent = service.Connect())
                    Assert.Equal(expected, Ask(agent, "connectivity|request-service-state")[2]);
            });
        }

        [Fact]
        public void AvailableMacAddressesAreThoseOfTheInterfaces()
        {
            string[] macs = Directory.GetDirectories("/sys/class/net")
                .Select(dir => File.ReadAllText(Path.Combine(dir, "address")).Trim().Replace(":", "").ToUpper())
                .Where(mac => mac.Trim('0') != "").Distinct().OrderBy(mac => mac).ToArray();
            using (Agent agent = service.Connect())
                Assert.Equal(macs, Ask(agent, "unit-info|request-available-mac-addresses")[2].Split(',').OrderBy(mac => mac));
        }

        [Fact]
        public void LocalIpIsAnAddressOfThisMachine()
        {
            string[] addresses = TestFiles.Run("hostname", "-I").Split(new[] { ' ', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            using (Agent agent = service.Connect())
                Assert.Contains(Ask(agent, "network|request-local-ip")[2], addresses);
        }

        [Fact]
        public void ConfigAnswersTheSettingsOfTheConfig()
        {
            ConfigBase config = UnityController.Config.ConfigBase;
            string root = config.webServerRoot, sudo = config.linuxGraphicalSudoCommand;
            int interval = config.jobInterval;
            config.webServerRoot = "http://127.0.0.1:9999/";
            config.jobInterval = 45;
            config.linuxGraphicalSudoCommand = "pkexec";
            try
            {
                using (Agent agent = service.Connect())
                {
                    Assert.Equal("http://127.0.0.1:9999/", Ask(agent, "config|request-config-webserver-root")[2]);
                    Assert.Equal("45", Ask(agent, "config|request-config-job-interval")[2]);
                    Assert.Equal("pkexec", Ask(agent, "config|request-linux-gui-sudo")[2]);
                }
            }
            finally
            {
                config.webServerRoot = root;
                config.jobInterval = interval;
                config.linuxGraphicalSudoCommand = sudo;
            }
        }

        [Theory]
        [InlineData("taskbar-start", "True", "True")]
        [InlineData("screenshot-interval", "1200", "1200")]
        [InlineData("screenshot-interval", "300", null)]
        [InlineData("rs232-serial-port", "/dev/ttyTEST", "/dev/ttyTEST")]
        public void ConfigUpdateIsReadBackAndAScreenshotIntervalUnder600Refused(string setting, string value, string expected)
        {
            using (Agent agent = service.Connect())
            {
                string original = Ask(agent, "config|request-" + setting)[2];
                try
                {
                    Assert.Equal(expected ?? original, Ask(agent, "config|update-" + setting + "|" + value, "config", "request-" + setting)[2]);
                    Assert.Equal(expected ?? original, Ask(agent, "config|request-" + setting)[2]);
                }
                finally
                {
                    Ask(agent, "config|update-" + setting + "|" + original, "config", "request-" + setting, original);
                }
            }
        }

        [Fact]
        public void ConfigSaveWritesTheSettingsFile()
        {
            using (Agent agent = service.Connect())
            {
                string original = Ask(agent, "config|request-screenshot-interval")[2];
                try
                {
                    Ask(agent, "config|update-screenshot-interval|1300", "config", "request-screenshot-interval", "1300");
                    agent.Send("config|request-config-save");
                    Ask(agent, "config|request-config-webserver-root");
                    Assert.Contains("\"screenshotPostInterval\": 1300", File.ReadAllText(Config.ConfigFilePath));
                }
                finally
                {
                    Ask(agent, "config|update-screenshot-interval|" + original, "config", "request-screenshot-interval", original);
                    agent.Send("config|request-config-save");
                    Ask(agent, "config|request-config-webserver-root");
                }
            }
        }

        [Theory]
        [InlineData("0", "no helper", "FAIL")]
        public void InterfaceRgbAnswerIsTheResultOfTheRgbCommand(string result, string text, string type)
        {
            using (Agent agent = service.Connect())
            {
                agent.Send("unity-commmand|rgb");
                Assert.NotNull(agent.ReadUntil("interface", "request-rgb"));
                string[] answer = Ask(agent, "interface|request-rgb|" + result + "|" + text, "log", "log-output-gui", text);
                Assert.Equal(type, answer[3]);
            }
        }

        [Fact]
        public void RegistryStoresTheLocalUserStartupData()
        {
            string saved = UnityController.RegistryUtils.regStartupLocalUser;
            try
            {
                using (Agent agent = service.Connect())
                {
                    agent.Send("registry|local-user-startup-registry|user-data-1");
                    Ask(agent, "unit-info|request-pc-name");
                    Assert.Equal("user-data-1", UnityController.RegistryUtils.regStartupLocalUser);
                }
            }
            finally
            {
                UnityController.RegistryUtils.regStartupLocalUser = saved;
            }
        }

        [Fact]
        public void VerboseSwitchesTraceLinesOnAndOff()
        {
            string file = Log.LOG_DIRECTORY_PATH + "log" + DateTime.Now.ToString("yyyyMMdd") + ".txt";
            string on = "trace-on-" + Guid.NewGuid(), off = "trace-off-" + Guid.NewGuid();
            using (Agent agent = service.Connect())
            {
                agent.Send("verbose|request-verbose-enable");
                Ask(agent, "unit-info|request-pc-name");
                Log.WriteToLog(on, Log.LogType.TRACE);
                agent.Send("verbose|request-verbose-disable");
                Ask(agent, "unit-info|request-pc-name");
                Log.WriteToLog(off, Log.LogType.TRACE);
            }
            string text = File.ReadAllText(file);
            Assert.Contains(" - TRACE - " + on, text);
            Assert.DoesNotContain(off, text);
        }

        [Fact]
        public void TwoAgentsAreAnsweredAndBothGetForwardedLogLines()
        {
            using (Agent a = service.Connect())
            using (Agent b = service.Connect())
            {
                a.Send("config|request-config-webserver-root");
                b.Send("unit-info|request-pc-name");
                Assert.NotNull(b.ReadUntil("unit-info", "request-pc-name"));
                Assert.NotNull(a.ReadUntil("config", "request-config-webserver-root"));

                string marker = "forwarded-" + Guid.NewGuid();
                Log.WriteToLog(marker, Log.LogType.WARNING, true);
                Assert.Equal("WARNING", a.ReadUntil("log", "log-output-gui", marker)[3]);
                Assert.Equal("WARNING", b.ReadUntil("log", "log-output-gui", marker)[3]);
            }
        }

        [Fact]
        public void UnknownGroupOrIdGetsNoAnswerAndTheListenerGoesOn()
        {
            using (Agent agent = service.Connect())
            {
                foreach (string request in new[] { "bogus|request-pc-name", "config|no-such-id", "unit-info", "", "unit-info|request-pc-name" })
                    agent.Send(request);
                string[] first = agent.ReadUntil(f => f[0] == "bogus" || f[0] == "config" || f[0] == "unit-info");
                Assert.Equal(new[] { "unit-info", "request-pc-name" }, first.Take(2));
            }
        }
    }
}
