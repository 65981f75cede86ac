using System;
using System.IO;
using System.Linq;
using System.Threading;
using RS232_Display_Controller.Classes;
using Unity_Common_Lib;
using Unity_Lite_Service;
using Xunit;
using static UnityLiteService.Tests.ServiceFixture;

namespace UnityLiteService.Tests
{
    /// <summary>
    /// The jobs that ask the central web server (the stand-in on 127.0.0.1:8085 knows MAC 00:11:22:33:44:55 as unit 7,
    /// with 3 feeds and 2 RS232 commands).
    /// </summary>
    [Collection("service")]
    public class CentralServerTests
    {
        public const string Mac = "00:11:22:33:44:55";
        public const string Down = "http://127.0.0.1:9/";
        private readonly ServiceFixture service;
        private readonly CentralServerFixture server;

        public CentralServerTests(ServiceFixture service, CentralServerFixture server)
        {
            this.service = service;
            this.server = server;
        }

        /// <summary>
        /// Runs the action as the unit with that MAC and id, configured for that server, then restores them.
        /// </summary>
        public static void AsUnit(string mac, int unitId, string root, Action action)
        {
            ConfigBase config = UnityController.Config.ConfigBase;
            UnitInfoStructure unit = UnityController.UnitInfo.unitInfoStructure;
            string oldMac = config.mac, oldRoot = config.webServerRoot;
            int oldId = unit.unitId;
            config.mac = mac;
            config.webServerRoot = root;
            unit.unitId = unitId;
            try
            {
                action();
            }
            finally
            {
                config.mac = oldMac;
                config.webServerRoot = oldRoot;
                unit.unitId = oldId;
            }
        }

        [Theory]
        [InlineData(CentralServerFixture.Url, "Network Connection OK!", LOG_TYPE.SUCCESS, "1")]
        [InlineData(Down, "Network Connection Lost!", LOG_TYPE.ERROR, "0")]
        public void ChkNetworkAndCentralStatusAskTheConfiguredServer(string root, string expected, LOG_TYPE expectedType, string status)
        {
            AsUnit("", 0, root, () =>
            {
                Assert.Equal(expected, Run("chk_network", out LOG_TYPE type));
                Assert.Equal(expectedType, type);
                using (Agent agent = service.Connect())
                {
                    agent.Send("connectivity|request-central-status");
                    Assert.Equal(status, agent.ReadUntil("connectivity", "request-central-status")?[2]);
                }
            });
        }

        [Theory]
        [InlineData(Mac, 7, CentralServerFixture.Url, LOG_TYPE.SUCCESS, "Feed List Synced! 3 feeds listed for this unit.")]
        [InlineData(Mac, 8, CentralServerFixture.Url, LOG_TYPE.FAIL, "Unable to sync feeds: Unit 8 is not registered with MAC '" + Mac + "'")]
        [InlineData(Mac, 7, Down, LOG_TYPE.FAIL, "Unable to sync feeds: no answer from " + Down + "feeds")]
        public void SyncFeedsCountsTheUnitsFeedList(string mac, int unitId, string root, LOG_TYPE expectedType, string expected)
        {
            AsUnit(mac, unitId, root, () =>
            {
                Assert.Equal(expected, Run("sync_feeds", out LOG_TYPE type));
                Assert.Equal(expectedType, type);
            });
        }

        [Theory]
        [InlineData(Mac, CentralServerFixture.Url, "True", "Unit has successfully registered itself as Unit Id: 7.")]
        [InlineData("", CentralServerFixture.Url, "False", "Unable to register: Registration needs the unit's MAC address")]
        [InlineData(Mac, Down, "False", "Unable to register: no answer from " + Down)]
        public void RegistrationRefreshRegistersTheUnitWithTheServer(string mac, string root, string status, string message)
        {
            AsUnit(mac, 0, root, () =>
            {
                using (Agent agent = service.Connect())
                {
                    agent.Send("registration|refresh-registration-status");
                    Assert.Equal(status, agent.ReadUntil("registration", "request-registration-status")?[2]);
                    Assert.Equal(message, agent.ReadUntil("registration", "request-registration-message")?[2]);
                }
            });
        }

        [Fact]
        public void RSMainDownloadsTheUnitsCommandsAndRSMonitorUploadsItsLog()
        {
            string dir = Path.Combine(server.Root, "unit") + "/";
            Directory.CreateDirectory(dir);
            File.WriteAllText(dir + "rs232Monitoring-log.json",
                "[{\"displayName\":\"NEC\",\"rsCommand\":\"power_status\",\"commandResponse\":\"\",\"status\":\"FAILED\",\"timestamp\":\"2026-01-01 10:00:00\"}]");

            RSMain rs = new RSMain(dir, CentralServerFixture.Url + "rscommands", 7, Mac, 3600, 60, 1);
            rs.DownloadRSCallback(null);

            Assert.Equal(new[] { "power_status", "power_on" }, rs.RSData.rsCommands.Select(c => c.unityCommand));
            Assert.Equal("power_on", rs.RSData.rsMonitoringTasks.Single().actionRSCommand);
            string uploaded = Path.Combine(server.Root, "monitor_log", "7.json");
            for (int i = 0; i < 100 && !File.Exists(uploaded); i++)
                Thread.Sleep(100);
            Assert.Contains("\"FAILED\"", File.ReadAllText(uploaded));
        }
    }
}
