using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;

namespace UnityLiteService.Tests
{
    public class ComPortTestTests
    {
        /// <summary>
        /// Started as the README says: from 001_ComPortTest, standing for drive D:, with the powershell stand-in first
        /// on PATH (pwsh, the dotnet tool, runs PS-Scripts/InstalledPrograms.ps1).
        /// </summary>
        [Fact]
        public void ComPortTestPrintsEveryInstalledProgramAndTheCount()
        {
            string dir = Path.Combine(SourceTree.Dir, "001_ComPortTest"), drive = Path.Combine(dir, "D:");
            bool linked = !File.Exists(drive) && !Directory.Exists(drive);
            if (linked) Process.Start("ln", "-s . \"" + drive + "\"").WaitForExit();
            var start = new ProcessStartInfo("mono", "bin/Debug/net48/ComPortTest.exe")
            {
                WorkingDirectory = dir,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardInput = true
            };
            start.EnvironmentVariables["PATH"] = Path.Combine(SourceTree.Dir, "stubs", "bin") + ":" + Environment.GetEnvironmentVariable("PATH");
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            try
            {
                using (Process process = Process.Start(start))
                {
                    process.StandardInput.Close();
                    string output = process.StandardOutput.ReadToEnd();
                    process.WaitForExit(30000);

                    string[] packages = TestFiles.Run("dpkg-query", "-W").Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries)
                        .Select(line => line.Replace('\t', ' ')).ToArray();
                    Assert.Equal(string.Concat(packages.Select(p => p + "\n")) + packages.Length + " Programs installed.\n", output);
                }
            }
            finally
            {
                if (linked) Process.Start("rm", "\"" + drive + "\"").WaitForExit();
            }
        }

        [Fact]
        public void BashRunsTheCommandAndCountsTheInstalledPackagesItLists()
        {
            string version = TestFiles.Run("dpkg-query", "-W -f ${Version} socat");

            Assert.EndsWith("\nsocat " + version + "\n1 Packages Installed\n", Printed("Bash", "dpkg-query -l socat"));
        }

        /// <summary>A sensor board answering in the format of the notes beside the parsing (&lt;CON:BAT#54,13039;...&gt;).</summary>
        [Fact]
        public void Read10SquaredBoardStoresEveryReading()
        {
            using (Device.Serial("ttyS6", "sensorboard.py", "--documented --left-fans 1200,1180,10,20"))
            {
                // Scanned again until the stand-in, just started, answers within the scan's 100 ms.
                string printed = "";
                Assert.True(Device.Wait(() => (printed = Printed("Read10SquaredBoard")).Contains("CON:BAT")), printed);
                string[] lines = printed.Split('\n');

                foreach (string reading in new[] { "BAT : 21,100", "MOT2 : 23,102", "LH : 40", "sum : 42", "LeftRPMA1 : 1200",
                    "LeftRPMA2 : 1180", "LeftRPMB1 : 10", "LeftRPMB2 : 20", "RightRPMA2 : 1190", "RightRPMB1 : 0" })
                    Assert.Contains(reading, lines);
            }
        }

        private static string Printed(string method, params object[] args)
        {
            var printed = new StringWriter();
            TextWriter console = Console.Out;
            Console.SetOut(printed);
            try
            {
                Type.GetType("ComPortTest.Program, ComPortTest").GetMethod(method, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).Invoke(null, args);
            }
            finally
            {
                Console.SetOut(console);
            }
            return printed.ToString();
        }
    }
}
