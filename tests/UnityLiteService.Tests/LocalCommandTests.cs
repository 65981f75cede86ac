using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Unity_Common_Lib;
using Unity_Lite_Service;
using Xunit;
using Log = Unity_Lite_Service.Log;
using static UnityLiteService.Tests.ServiceFixture;

namespace UnityLiteService.Tests
{
    /// <summary>
    /// The commands that need only this machine, through CommandManager or an agent.
    /// </summary>
    [Collection("service")]
    public class LocalCommandTests
    {
        private readonly ServiceFixture service;

        public LocalCommandTests(ServiceFixture service)
        {
            this.service = service;
        }

        private static bool Within(int seconds, Func<bool> done)
        {
            for (int i = 0; i < seconds * 10 && !done(); i++) Thread.Sleep(100);
            return done();
        }

        [Theory]
        [InlineData("empty_content", "0Unable to delete files!", LOG_TYPE.INFO)]
        [InlineData("chk_process", "Missing process name argument", LOG_TYPE.WARNING)]
        [InlineData("read_log date-31022017 start-2", "Read Log - Invalid Arguments", LOG_TYPE.ERROR)]
        [InlineData("read_log today", "Read Log - Invalid Arguments", LOG_TYPE.ERROR)]
        [InlineData("socket 127.0.0.1", "", LOG_TYPE.ERROR)]
        [InlineData("taskbar maybe", "Unknown parameter. Must be \"on\" or \"off\"", LOG_TYPE.WARNING)]
        [InlineData("download", "Unable to download file: invalid URL ()", LOG_TYPE.FAIL)]
        [InlineData("datadisplay_led led_show hi", "0Unable to Load Data Display Plugin!", LOG_TYPE.FAIL)]
        [InlineData("plugin reload DataDisplay", "Error executing plugin command!", LOG_TYPE.FAIL)]
        public void MistakesGetTheirAnswer(string line, string expected, LOG_TYPE expectedType)
        {
            Assert.Equal(expected, Run(line, out LOG_TYPE type));
            Assert.Equal(expectedType, type);
        }

        [Theory]
        [InlineData("read_reg Version", "Error Reading Registry.")]
        [InlineData("write_reg Version 2", "Error writing to registry")]
        [InlineData("del_reg Version", "Error deleting registry key.")]
        [InlineData("splashtop restart", "Splashtop not supported on OS!")]
        public void WindowsOnlyCommandsGiveTheirAnswerHere(string line, string expected)
        {
            Assert.Equal(expected, Run(line, out LOG_TYPE type));
            Assert.Equal(LOG_TYPE.ERROR, type);
        }

        [Fact]
        public void EmptyContentEmptiesTheFolderAndNotAMissingOne()
        {
            string dir = Path.Combine(Path.GetTempPath(), "empty content " + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(dir, "sub"));
            File.WriteAllText(Path.Combine(dir, "a.txt"), "a");
            File.WriteAllText(Path.Combine(dir, "sub", "b.txt"), "b");

            Assert.Equal("1Files have been deleted successfully!", Run("empty_content " + dir, out LOG_TYPE type));
            Assert.Equal(LOG_TYPE.SUCCESS, type);
            Assert.Empty(Directory.GetFileSystemEntries(dir));

            Directory.Delete(dir);
            Assert.Equal("0Unable to delete files!", Run("empty_content " + dir, out type));
            Assert.Equal(LOG_TYPE.INFO, type);
        }

        [Fact]
        public void ChkProcessTellsRunningFromNot()
        {
            using (Process sleep = Process.Start(new ProcessStartInfo("sleep", "30") { UseShellExecute = false }))
            {
                try
                {
                    Assert.Equal("Process sleep is running", Run("chk_process sleep", out LOG_TYPE type));
                    Assert.Equal("Process no_such_process_4 is not running", Run("chk_process no_such_process_4", out type));
                    Assert.Equal(LOG_TYPE.INFO, type);
                }
                finally
                {
                    sleep.Kill();
                }
            }
        }

        [Fact]
        public void ReadLogReadsTheDayFileLogWrites()
        {
            string marker = "read_log marker " + Guid.NewGuid();
            Log.WriteToLog(marker, Log.LogType.INFO);

            string text = Run("read_log date-" + DateTime.Now.ToString("ddMMyyyy") + " start-1000000", out LOG_TYPE type);

            Assert.Equal(LOG_TYPE.INFO, type);
            Assert.Contains(" - INFO - " + marker, text);
        }

        [Theory]
        [InlineData("start-3", new[] { "line 1", "line 2", "line 3" })]
        [InlineData("end-3", new[] { "line 8", "line 9", "line 10", "" })]
        public void ReadLogCountsLinesFromStartOrEnd(string count, string[] expected)
        {
            Directory.CreateDirectory(Log.LOG_DIRECTORY_PATH);
            var lines = new StringBuilder();
            for (int i = 1; i <= 10; i++) lines.Append("line " + i + "\n");
            File.WriteAllText(Log.LOG_DIRECTORY_PATH + "log20170201.txt", lines.ToString());
            try
            {
                Assert.Equal(string.Join(Environment.NewLine, expected), Run("read_log date-01022017 " + count, out LOG_TYPE type));
                Assert.Equal(LOG_TYPE.INFO, type);
            }
            finally
            {
                File.Delete(Log.LOG_DIRECTORY_PATH + "log20170201.txt");
            }
        }

        [Fact]
        public void SocketSendsTheMessageAndReturnsTheAnswer()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            var peer = new Thread(() =>
            {
                using (TcpClient client = listener.AcceptTcpClient())
                {
                    byte[] buffer = new byte[100];
                    int n = client.GetStream().Read(buffer, 0, buffer.Length);
                    byte[] answer = Encoding.ASCII.GetBytes("got " + Encoding.ASCII.GetString(buffer, 0, n));
                    client.GetStream().Write(answer, 0, answer.Length);
                }
            });
            peer.Start();

            string result = Run("socket 127.0.0.1 " + port + " ping", out LOG_TYPE type);
            peer.Join(5000);
            listener.Stop();

            Assert.Equal("got ping", result);
            Assert.Equal(LOG_TYPE.SUCCESS, type);
        }

        [Fact]
        public void DownloadSavesTheFileOrFails()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            string root = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/";
            listener.Stop();
            using (var http = new HttpListener())
            {
                http.Prefixes.Add(root);
                http.Start();
                new Thread(() =>
                {
                    try
                    {
                        while (true)
                        {
                            HttpListenerContext context = http.GetContext();
                            string file = Uri.UnescapeDataString(context.Request.Url.AbsolutePath);
                            byte[] body = Encoding.UTF8.GetBytes("content of " + file);
                            context.Response.StatusCode = file == "/unit file.txt" ? 200 : 404;
                            context.Response.ContentLength64 = body.Length;
                            context.Response.OutputStream.Write(body, 0, body.Length);
                            context.Response.Close();
                        }
                    }
                    catch (Exception) { }
                }) { IsBackground = true }.Start();

                string target = Config.RootDownloadsDirectory + "unit file.txt";
                Assert.Equal("Downloaded " + root + "unit file.txt to " + target, Run("download " + root + "unit file.txt END", out LOG_TYPE type));
                Assert.Equal(LOG_TYPE.SUCCESS, type);
                Assert.Equal("content of /unit file.txt", File.ReadAllText(target));
                File.Delete(target);

                Assert.Contains("(404)", Run("download " + root + "missing.txt END", out type));
                Assert.Equal(LOG_TYPE.FAIL, type);
                Assert.False(File.Exists(Config.RootDownloadsDirectory + "missing.txt.part"));
            }
        }

        [Fact]
        public void TaskbarReachesTheAgent()
        {
            using (Agent agent = service.Connect())
            {
                agent.Send("unity-commmand|taskbar OFF");
                Assert.Equal("False", agent.ReadUntil("interface", "request-taskbar-state")?[2]);
                Assert.NotNull(agent.ReadUntil("log", "log-output-gui", "Taskbar Hidden", "SUCCESS"));

                agent.Send("unity-commmand|taskbar on");
                Assert.Equal("True", agent.ReadUntil("interface", "request-taskbar-state")?[2]);
                Assert.NotNull(agent.ReadUntil("log", "log-output-gui", "Taskbar Visible", "SUCCESS"));
            }
        }

        /// <summary>
        /// Two screens of 1920x1080 and 1280x1024 on a display of the test's own: the bounds start at
        /// the smallest left and top and add up the widths and the heights.
        /// </summary>
        [Fact]
        public void RgbSendsTheBoundsOfTwoScreensAndReturnsTheAgentsAnswer()
        {
            WithDisplay("-screen 0 1920x1080x24 -screen 1 1280x1024x24", () =>
            {
                using (Agent agent = service.Connect())
                {
                    agent.Send("unity-commmand|rgb bsp on 120");
                    string[] trigger = agent.ReadUntil("interface", "request-rgb");
                    Assert.Equal("0 0 3200 2104 bsp on 120", trigger?[2]);

                    agent.Send("interface|request-rgb|true|RGB shown on " + trigger[2]);
                    Assert.NotNull(agent.ReadUntil("log", "log-output-gui", "RGB shown on 0 0 3200 2104 bsp on 120", "SUCCESS"));
                }
            });
        }

        private class CommandListener : IPlugin
        {
            public readonly List<string> Commands = new List<string>();
            public string name => "command listener";
            public string version => "1";
            public bool enabled { get; set; } = true;
            public void init(IPluginManager manager, LogDelegate log) { }
            public void execute() { }
            public void dispose(IPluginManager manager) { }

            public string executeCommand(string[] command)
            {
                lock (Commands) Commands.Add(string.Join(" ", command));
                return null;
            }
        }

        [Fact]
        public void WsDisconnectEndsLiveScreenshotsAndTheShell()
        {
            var listener = new CommandListener();
            UnityController.PluginManager.RegisterCommandInterest(listener);
            try
            {
                Assert.Equal("", Run("ws disconnect client-4", out LOG_TYPE type));
                Assert.Equal(LOG_TYPE.INFO, type);
                Assert.True(Within(5, () => { lock (listener.Commands) return listener.Commands.Count == 2; }));
                Assert.Contains("screenshot_live off", listener.Commands);
                Assert.Contains("cmd exit", listener.Commands);
            }
            finally
            {
                UnityController.PluginManager.DeRegisterCommandInterest(listener);
            }
        }

        /// <summary>
        /// The stand-in shutdown of stubs/bin, put first on PATH here too, records the call.
        /// </summary>
        [Fact]
        public void SysRebootCallsShutdownAfterFiveSeconds()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "stubs", "bin", "shutdown")))
                dir = Path.GetDirectoryName(dir.TrimEnd('/'));
            string path = Environment.GetEnvironmentVariable("PATH");
            string record = Path.GetTempFileName();
            File.Delete(record);
            Environment.SetEnvironmentVariable("PATH", Path.Combine(dir, "stubs", "bin") + ":" + path);
            Environment.SetEnvironmentVariable("SHUTDOWN_RECORD", record);
            try
            {
                Assert.Equal("Restarting PC After 5 seconds.", Run("sys_reboot", out LOG_TYPE type));
                Assert.Equal(LOG_TYPE.SUCCESS, type);
                Thread.Sleep(4000);
                Assert.False(File.Exists(record));
                Assert.True(Within(10, () => File.Exists(record)));
                Assert.Equal("shutdown -r now\n", File.ReadAllText(record));
            }
            finally
            {
                Environment.SetEnvironmentVariable("PATH", path);
                Environment.SetEnvironmentVariable("SHUTDOWN_RECORD", null);
                File.Delete(record);
            }
        }

        /// <summary>
        /// restart_unity ends its process, so it runs in a service of its own.
        /// </summary>
        [Fact]
        public void RestartUnityAnswersThenEndsTheServiceAfterFiveSeconds()
        {
            using (Process other = StartOwnService(out Agent agent))
            {
                try
                {
                    Assert.NotNull(agent);
                    using (agent)
                    {
                        agent.Send("unity-commmand|restart_unity");
                        Assert.NotNull(agent.ReadUntil("log", "log-output-gui", "Restarting Unity After 5 seconds.", "SUCCESS"));
                        Stopwatch waited = Stopwatch.StartNew();
                        Assert.True(other.WaitForExit(15000));
                        Assert.InRange(waited.ElapsedMilliseconds, 4000, 15000);
                        Assert.Equal(0, other.ExitCode);
                    }
                }
                finally
                {
                    if (!other.HasExited) other.Kill();
                }
            }
        }

        [Fact]
        public void SigtermStopsTheService()
        {
            using (Process other = StartOwnService(out Agent agent))
            {
                try
                {
                    Assert.NotNull(agent);
                    agent.Dispose();
                    Process.Start("kill", other.Id.ToString()).WaitForExit();
                    Assert.True(other.WaitForExit(15000));
                    Assert.Contains("Unity Service Stopped", other.StandardOutput.ReadToEnd());
                }
                finally
                {
                    if (!other.HasExited) other.Kill();
                }
            }
        }

        [Fact]
        public void RgbFailsWhenNoAgentAnswers()
        {
            try
            {
                Assert.Equal("Failed to run RGB", Run("rgb", out LOG_TYPE type));
                Assert.Equal(LOG_TYPE.FAIL, type);
            }
            finally
            {
                // Ends the command's wait for an answer.
                using (Agent agent = service.Connect())
                {
                    agent.Send("interface|request-rgb|0|late");
                    agent.Send("unit-info|request-pc-name");
                    agent.ReadUntil("unit-info", "request-pc-name");
                }
            }
        }

        [Fact]
        public void PushStopsWhenTheConsoleCannotClear()
        {
            var console = new TcpListener(IPAddress.Loopback, 2323);
            console.Start();
            var peer = new Thread(() =>
            {
                using (TcpClient client = console.AcceptTcpClient())
                using (var reader = new StreamReader(client.GetStream()))
                {
                    byte[] prompt = Encoding.ASCII.GetBytes("player> ");
                    client.GetStream().Write(prompt, 0, prompt.Length);
                    reader.ReadLine();
                    byte[] answer = Encoding.ASCII.GetBytes("Clear requests command failed\r\nplayer> ");
                    client.GetStream().Write(answer, 0, answer.Length);
                }
            }) { IsBackground = true };
            peer.Start();
            try
            {
                Assert.Equal("Unable to clear existing requests", Run("push", out LOG_TYPE type));
                Assert.Equal(LOG_TYPE.INFO, type);
            }
            finally
            {
                console.Stop();
                peer.Join(5000);
            }
        }
    }
}
