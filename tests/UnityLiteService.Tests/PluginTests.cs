using System;
using System.IO;
using Unity_Common_Lib;
using Unity_Lite_Service;
using Xunit;
using static UnityLiteService.Tests.ServiceFixture;
using static UnityLiteService.Tests.CentralServerTests;

namespace UnityLiteService.Tests
{
    /// <summary>
    /// Plugins from the stand-in server's repository: the DataDisplay stand-in (Plugins_DataDisplay.dll, keyword led_show).
    /// </summary>
    [Collection("service")]
    public class PluginTests : IDisposable
    {
        private static readonly string Dll = PluginManager.PLUGIN_STORE_PATH + "Plugins_DataDisplay.dll";
        private readonly ServiceFixture service;
        private readonly CentralServerFixture server;

        public PluginTests(ServiceFixture service, CentralServerFixture server)
        {
            this.service = service;
            this.server = server;
        }

        public void Dispose()
        {
            Run("plugin uninstall DataDisplay", out _);
        }

        private static void Install(bool enabled)
        {
            Assert.Equal("Plugin Installed Successfully! Restarting now.", Run("install DataDisplay", out LOG_TYPE type));
            Assert.Equal(LOG_TYPE.SUCCESS, type);
            Run("plugin " + (enabled ? "enable" : "disable") + " DataDisplay", out type);
            Assert.Equal(LOG_TYPE.SUCCESS, type);
        }

        [Theory]
        [InlineData("install DataDisplay")]
        [InlineData("plugin install DataDisplay")]
        public void InstallBringsThePluginFromTheServer(string line)
        {
            Assert.Equal("Plugin uninstall done: DataDisplay", Run("plugin uninstall DataDisplay", out LOG_TYPE type));
            Assert.False(File.Exists(Dll));
            Assert.Null(UnityController.PluginManager.GetPluginByName("DataDisplay"));

            Assert.Equal("Plugin Installed Successfully! Restarting now.", Run(line, out type));
            Assert.Equal(LOG_TYPE.SUCCESS, type);
            Assert.True(File.Exists(Dll));
            Assert.Equal("1.0", UnityController.PluginManager.GetPluginByName("DataDisplay").version);

            UnityController.PluginManager.ReloadPlugins(true);
            Assert.True(File.Exists(Dll));
            Assert.Equal("1.0", UnityController.PluginManager.GetPluginByName("DataDisplay").version);
        }

        [Theory]
        [InlineData("install Nope", CentralServerFixture.Url, "Plugin definition is empty (plugin not found on the server?)")]
        [InlineData("plugin install DataDisplay", Down, "Plugin definition is empty (plugin not found on the server?)")]
        [InlineData("install Broken", CentralServerFixture.Url, "There was a problem downloading required file: Plugins_Broken.dll\nUnable to download file: The remote server returned an error: (404)")]
        [InlineData("plugin install Broken", CentralServerFixture.Url, "There was a problem downloading required file: Plugins_Broken.dll")]
        public void InstallFailsWithoutThePluginOrItsFiles(string line, string root, string expected)
        {
            File.WriteAllText(Path.Combine(server.Root, "plugins", "Broken.plugin"),
                "{\"Iterations\":[{\"BasePath\":\"Broken/Plugins_Broken.dll\",\"Dependencies\":[]}]}");
            AsUnit("", 0, root, () =>
            {
                Assert.Contains(expected, Run(line, out LOG_TYPE type));
                Assert.NotEqual(LOG_TYPE.SUCCESS, type);
            });
        }

        [Fact]
        public void EnabledPluginAnswersItsOwnUnknownKeywordsOnly()
        {
            Install(true);
            Assert.Equal("\n1HELLO WORLD", Run("led_show hello world", out LOG_TYPE type));
            Assert.Equal(LOG_TYPE.SUCCESS, type);
            Assert.Equal("Unknown command: foo", Run("foo bar", out type));
            Assert.Equal(LOG_TYPE.FAIL, type);

            Run("plugin disable DataDisplay", out type);
            Assert.Equal("Unknown command: led_show", Run("led_show hello world", out type));
        }

        [Theory]
        [InlineData("led_show hello world", LOG_TYPE.SUCCESS, "1HELLO WORLD")]
        [InlineData("led_show the quick brown fox jumps over the lazy dog", LOG_TYPE.FAIL, "0Text needs 3 rows, the display has 2 of 16")]
        [InlineData("hello", LOG_TYPE.FAIL, "0No Message specified!")]
        public void DataDisplayLedSendsTheMessageToThePlugin(string message, LOG_TYPE expectedType, string expected)
        {
            Install(false);
            Assert.Equal(expected, Run("datadisplay_led " + message, out LOG_TYPE type));
            Assert.Equal(expectedType, type);
        }

        [Fact]
        public void AgentListsFlagsAndDeletesPlugins()
        {
            Install(false);
            using (Agent agent = service.Connect())
            {
                agent.Send("plugins|request-plugins-available");
                Assert.Equal("DataDisplay,1.0,False", agent.ReadUntil("plugins", "request-plugins-available")?[2]);

                agent.Send("plugins|request-plugins-update|DataDisplay,1.0,true");
                agent.Send("plugins|request-plugins-available");
                Assert.Equal("DataDisplay,1.0,True", agent.ReadUntil("plugins", "request-plugins-available")?[2]);

                agent.Send("plugins|request-plugins-delete|DataDisplay");
                agent.Send("plugins|request-plugins-available");
                Assert.Equal(2, agent.ReadUntil("plugins", "request-plugins-available")?.Length);
                Assert.False(File.Exists(Dll));
            }
        }

        [Theory]
        [InlineData(true, "\n1HI")]
        [InlineData(false, null)]
        public void StartUpLoadsThePluginsAndRunsTheEnabledOnes(bool enabled, string answer)
        {
            Install(enabled);
            PluginManager started = new PluginManager();

            Assert.Equal(enabled, started.GetPluginByName("DataDisplay").enabled);
            Assert.Equal(answer, started.executeCommand("led_show hi"));
            Run("plugin disable DataDisplay", out LOG_TYPE type);
        }

        /// <summary>An enabled plugin whose start fails.</summary>
        private class Failing : IPlugin
        {
            public string name => "Failing";
            public string version => "1.0";
            public bool enabled { get; set; } = true;
            public void init(IPluginManager manager, LogDelegate log) { }
            public void execute() => throw new InvalidOperationException("no display");
            public void dispose(IPluginManager manager) { }
            public string executeCommand(string[] command) => null;
        }

        [Fact]
        public void EnabledPluginsRunWhenAnEarlierOneFails()
        {
            Install(true);
            IPlugin plugin = UnityController.PluginManager.GetPluginByName("DataDisplay");
            UnityController.PluginManager.DisablePlugin(plugin);
            plugin.enabled = true;
            UnityController.PluginManager.GetLoadedPlugins().Insert(0, new Failing());
            try
            {
                UnityController.PluginManager.RunEnabledPlugins();
            }
            finally
            {
                UnityController.PluginManager.GetLoadedPlugins().RemoveAt(0);
            }
            Assert.Equal("\n1HI", UnityController.PluginManager.executeCommand("led_show hi"));
        }
    }
}
