using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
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
    }
}
