using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace UnityLiteService.Tests
{
    public class ComPortTestTests
    {
        [Fact]
        public void ComPortTestPrintsEveryInstalledProgramAndTheCount()
        {
            // A powershell of the test's own, first on PATH.
            string bin = Path.Combine(Path.GetTempPath(), "comporttest-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(bin);
            File.WriteAllText(Path.Combine(bin, "powershell"), "#!/bin/sh\necho 'Alpha 1.0'\necho 'Beta 2.0'\n");
            Process.Start("chmod", "+x " + Path.Combine(bin, "powershell")).WaitForExit();

            // Started as the README says: from 001_ComPortTest, which holds D:/PS-Scripts/InstalledPrograms.ps1.
            var start = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ComPortTest.exe") + "\"")
            {
                WorkingDirectory = Path.Combine(SourceTree.Dir, "001_ComPortTest"),
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardInput = true
            };
            start.EnvironmentVariables["PATH"] = bin + ":" + Environment.GetEnvironmentVariable("PATH");
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (Process process = Process.Start(start))
            {
                process.StandardInput.Close();
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit(30000);
                Directory.Delete(bin, true);

                Assert.Equal("Alpha 1.0\nBeta 2.0\n2 Programs installed.\n", output);
            }
        }
    }
}
