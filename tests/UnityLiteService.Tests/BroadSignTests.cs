using System;
using System.Diagnostics;
using System.IO;
using Unity_Common_Lib;
using Unity_Lite_Service;
using Xunit;
using static UnityLiteService.Tests.ServiceFixture;

namespace UnityLiteService.Tests
{
    /// <summary>
    /// The BroadSign player's console stand-in (stubs/broadsign/console.py) on 127.0.0.1:2323 while it lives.
    /// </summary>
    public sealed class BroadSignConsole : IDisposable
    {
        private readonly Process process;

        public BroadSignConsole(string args)
        {
            process = Process.Start(new ProcessStartInfo("python3", "\"" + Path.Combine(SourceTree.Dir, "stubs", "broadsign", "console.py") + "\" " + args)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            process.StandardOutput.ReadLine(); // "listening on ..."
        }

        public void Dispose()
        {
            process.Kill();
            process.WaitForExit();
        }
    }

    public static class SourceTree
    {
        /// <summary>The repository's folder, found upwards from the test binaries.</summary>
        public static readonly string Dir = Find(AppDomain.CurrentDomain.BaseDirectory);

        private static string Find(string dir)
        {
            while (!Directory.Exists(Path.Combine(dir, "stubs", "broadsign")))
                dir = Path.GetDirectoryName(dir.TrimEnd('/'));
            return dir;
        }
    }

    [Collection("service")]
    public class BroadSignConsoleTests
    {
        private readonly ServiceFixture service;

        public BroadSignConsoleTests(ServiceFixture service)
        {
            this.service = service;
        }

        [Fact]
        public void PushClearsAndPushesTheConsolesRequests()
        {
            using (new BroadSignConsole("old-request"))
            {
                Assert.Equal("BroadSign Pushed", Run("push", out LOG_TYPE type));
                Assert.Equal(LOG_TYPE.INFO, type);
            }
        }

        [Theory]
        [InlineData(null, "Unable to connect to BroadSign Player")]
        [InlineData("--password secret", "Connection failed")]
        [InlineData("--offline", "Unable to push requests")]
        public void PushAnswersWhyItDidNotPush(string console, string expected)
        {
            using (console == null ? null : new BroadSignConsole(console))
                Assert.Equal(expected, Run("push", out _));
        }

        [Theory]
        [InlineData("--name PLAYER-7", "PLAYER-7")]
        [InlineData(null, "")]
        public void AgentGetsTheBroadSignNameFromTheConsolesPrompt(string console, string expected)
        {
            using (console == null ? null : new BroadSignConsole(console))
            using (Agent agent = service.Connect())
            {
                agent.Send("unit-info|request-broadsign-name");
                string[] answer = agent.ReadUntil("unit-info", "request-broadsign-name");

                Assert.NotNull(answer);
                Assert.Equal(new[] { expected, "False" }, new[] { answer[2], answer[3] });
            }
        }
    }

    /// <summary>
    /// Puts the trigger binary's stand-in at the player's Linux path (removed again if it was not there).
    /// </summary>
    public sealed class BroadSignTriggerBinary : IDisposable
    {
        public const string Path = "/opt/broadsign/suite/bsp/bin/bsp";
        /// <summary>The binary, or its highest folder that was not there.</summary>
        private readonly string placed;

        public BroadSignTriggerBinary()
        {
            if (File.Exists(Path)) return;
            placed = Path;
            while (!Directory.Exists(System.IO.Path.GetDirectoryName(placed)))
                placed = System.IO.Path.GetDirectoryName(placed);
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(Path));
            File.Copy(System.IO.Path.Combine(SourceTree.Dir, "stubs", "broadsign", "bsp"), Path);
            Process.Start("chmod", "+x " + Path).WaitForExit();
        }

        public void Dispose()
        {
            if (placed != null) Process.Start("rm", "-rf " + placed).WaitForExit();
        }
    }

    [Collection("service")]
    public class BroadSignTriggerTests : IClassFixture<BroadSignTriggerBinary>
    {
        public BroadSignTriggerTests(ServiceFixture service)
        {
        }

        [Fact]
        public void TriggerRunsThePlayersBinaryWithTriggerAndDuration()
        {
            Assert.Equal("Trigger \"LOBBY\" sent, response: bsp [LOBBY] [-s] [UNITY-TRIGGER] [-r] [1] [-d] [1500]\n",
                Run("b_trigger LOBBY 1500", out LOG_TYPE type));
            Assert.Equal(LOG_TYPE.INFO, type);
        }

        [Theory]
        [InlineData("a\"b")]
        [InlineData("a\\\"b")]
        [InlineData("dir\\")]
        [InlineData("a\\b")]
        public void TriggerReachesTheBinaryAsOneUnchangedArgument(string trigger)
        {
            Assert.StartsWith("bsp [" + trigger + "] [-s]", Run("b_trigger " + trigger, out _).Split(new[] { "response: " }, 2, StringSplitOptions.None)[1]);
        }

        [Fact]
        public void TriggerWithoutBroadSignSaysItIsNotInstalled()
        {
            File.Move(BroadSignTriggerBinary.Path, BroadSignTriggerBinary.Path + ".away");
            try
            {
                Assert.Equal("BroadSign does not appear to be installed, cannot send trigger", Run("b_trigger LOBBY", out LOG_TYPE type));
                Assert.Equal(LOG_TYPE.ERROR, type);
            }
            finally
            {
                File.Move(BroadSignTriggerBinary.Path + ".away", BroadSignTriggerBinary.Path);
            }
        }
    }
}
