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
    /// The commands and requests that ask the central web server (the stand-in on 127.0.0.1:8085 knows MAC 00:11:22:33:44:55 as unit 7,
    /// with its record, 3 feeds and 2 RS232 commands).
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
        /// Runs the action as the unit with that MAC and id, configured for that server, then restores them and the
        /// unit's record and external address.
        /// </summary>
        public static void AsUnit(string mac, int unitId, string root, Action action)
        {
            ConfigBase config = UnityController.Config.ConfigBase;
            UnitInfo info = UnityController.UnitInfo;
            UnitInfoStructure unit = info.unitInfoStructure;
            string oldMac = config.mac, oldRoot = config.webServerRoot, oldIp = info.externalip;
            config.mac = mac;
            config.webServerRoot = root;
            info.unitInfoStructure = new UnitInfoStructure { pcname = unit.pcname, unitId = unitId };
            try
            {
                action();
            }
            finally
            {
                config.mac = oldMac;
                config.webServerRoot = oldRoot;
                info.unitInfoStructure = unit;
                info.externalip = oldIp;
            }
        }

        [Theory]
        [InlineData(CentralServerFixture.Url, "Network Connection OK!", LOG_TYPE.SUCCESS, "1")]
        [InlineData(Down, "Network Connection Lost!", LOG_TYPE.ERROR, "0")]
        public void ChkNetworkAndCentralAndNetworkStatusAskTheConfiguredServer(string root, string expected, LOG_TYPE expectedType, string status)
        {
            AsUnit("", 0, root, () =>
            {
                Assert.Equal(expected, Run("chk_network", out LOG_TYPE type));
                Assert.Equal(expectedType, type);
                using (Agent agent = service.Connect())
                {
                    agent.Send("connectivity|request-central-status");
                    Assert.Equal(status, agent.ReadUntil("connectivity", "request-central-status")?[2]);
                    agent.Send("network|request-network-status");
                    Assert.Equal(status, agent.ReadUntil("network", "request-network-status")?[2]);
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
        [InlineData("", CentralServerFixture.Url, "Unable to register: Registration needs the unit's MAC address")]
        [InlineData(Mac, Down, "Unable to register: no answer from " + Down)]
        public void RegistrationRefreshFailsWithoutMacOrServer(string mac, string root, string message)
        {
            AsUnit(mac, 0, root, () =>
            {
                using (Agent agent = service.Connect())
                {
                    agent.Send("registration|refresh-registration-status");
                    Assert.Equal("False", agent.ReadUntil("registration", "request-registration-status")?[2]);
                    Assert.Equal(message, agent.ReadUntil("registration", "request-registration-message")?[2]);
                }
            });
        }

        /// <summary>
        /// The stand-in server's record of unit 7 and the address it saw reach the agent's answers; the unit keeps its
        /// own PC name.
        /// </summary>
        [Fact]
        public void RegistrationBringsTheUnitsRecordAndExternalAddressToTheAgent()
        {
            AsUnit(Mac, 0, CentralServerFixture.Url, () =>
            {
                string pcname = UnityController.UnitInfo.unitInfoStructure.pcname;
                using (Agent agent = service.Connect())
                {
                    agent.Send("registration|refresh-registration-status");
                    Assert.Equal("True", agent.ReadUntil("registration", "request-registration-status")?[2]);
                    agent.Send("registration|request-registration-status");
                    Assert.Equal("True", agent.ReadUntil("registration", "request-registration-status")?[2]);
                    Assert.Equal("Unit has successfully registered itself as Unit Id: 7.", agent.ReadUntil("registration", "request-registration-message")?[2]);
                    foreach (string[] answer in new[]
                    {
                        new[] { "unit-info", "request-unit-id", "7" },
                        new[] { "unit-info", "request-location", "Main Street 12" },
                        new[] { "unit-info", "request-display-model", "NEC P554" },
                        new[] { "unit-info", "request-unit-type", "LCD" },
                        new[] { "unit-info", "request-mac", Mac },
                        new[] { "unit-info", "request-pc-name", pcname },
                        new[] { "network", "request-external-ip", "127.0.0.1" },
                    })
                    {
                        agent.Send(answer[0] + "|" + answer[1]);
                        Assert.Equal(answer, agent.ReadUntil(answer[0], answer[1])?.Take(3));
                    }
                }
            });
        }

        [Fact]
        public void RSMonitorUploadsItsLog()
        {
            string dir = Path.Combine(server.Root, "unit") + "/";
            Directory.CreateDirectory(dir);
            File.WriteAllText(dir + "rs232Monitoring-log.json",
                "[{\"displayName\":\"NEC\",\"rsCommand\":\"power_status\",\"commandResponse\":\"\",\"status\":\"FAILED\",\"timestamp\":\"2026-01-01 10:00:00\"}]");

            new RSMain(dir, CentralServerFixture.Url + "rscommands", 7, Mac, 3600, 60, 1);
            string uploaded = Path.Combine(server.Root, "monitor_log", "7.json");
            for (int i = 0; i < 100 && !File.Exists(uploaded); i++)
                Thread.Sleep(100);
            Assert.Contains("\"FAILED\"", File.ReadAllText(uploaded));
        }
    }
}
