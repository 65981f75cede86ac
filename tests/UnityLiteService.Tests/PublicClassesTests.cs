using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Microsoft.Win32;
using Unity_Lite_Service;
using Unity_Lite_Service.Classes.Screenshots;
using UnityConfig;
using Xunit;
using ScreenshotLog = Unity_Screenshot_Service.Classes.General.Log;
using ScreenshotProcesses = Unity_Screenshot_Service.Classes.General.Processes;

namespace UnityLiteService.Tests
{
    internal static class TestFiles
    {
        /// <summary>
        /// A new empty folder of this test run.
        /// </summary>
        public static string NewFolder()
        {
            string dir = Path.Combine(Path.GetTempPath(), "unity-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        public static string Run(string file, string args)
        {
            return ScreenshotProcesses.ExecuteProcessWithResponse(file, args);
        }
    }

    [Collection("service")]
    public class OSTests
    {
        public OSTests(ServiceFixture service)
        {
        }

        [Fact]
        public void NameVersionAndBuildComeFromOsInfo()
        {
            string[] release = File.ReadAllLines("/etc/os-release");
            string Value(string key) => release.First(l => l.StartsWith(key + "=")).Substring(key.Length + 1);

            OS os = new OS();

            Assert.Equal(Value("PRETTY_NAME").Replace("\"", ""), os.OSName());
            Assert.Equal(Value("VERSION_ID"), os.OSVersion());
            Assert.Equal("", os.OSBuild());
        }

        [Fact]
        public void LoggedInUserIsTheFirstOfWho()
        {
            ServiceFixture.WithCommand("who", "echo 'kiosk    tty7   2026-12-13 08:00 (:0)'; echo 'admin    pts/0  2026-12-13 09:00'", () =>
            {
                Assert.Equal("kiosk", OS.GetLoggedInUsername());
                Assert.True(OS.IsUserLoggedOn());
            });
        }

        [Fact]
        public void AgentProcessUserIsTheUserItRunsAs()
        {
            using (Process agent = Process.Start(new ProcessStartInfo("/bin/sh", "-c \"sleep 30; : Unity_Agent\"") { UseShellExecute = false }))
            {
                try
                {
                    Assert.Equal(Environment.UserName, OS.GetUsernameAssociatedWithAgentProcess());
                }
                finally
                {
                    agent.Kill();
                }
            }
        }
    }

    [Collection("service")]
    public class DisplayTests
    {
        public DisplayTests(ServiceFixture service)
        {
        }

        [Fact]
        public void TotalResolutionIsTheXScreenSize()
        {
            ServiceFixture.WithDisplay("-screen 0 1280x720x24", () => Assert.Equal("1280x720", Display.GetTotalDisplayResolution()));
        }

        [Fact]
        public void MultiScreenCaptureLeavesTheWholeScreenForGetMultiScreen()
        {
            File.Delete(Screenshot.ScreenshotPath);

            Display.TakeMultiScreen();
            using (Image img = Display.GetMultiScreen())
            {
                Assert.Equal(Display.GetTotalDisplayResolution(), img.Width + "x" + img.Height);
            }
            File.Delete(Screenshot.ScreenshotPath);
        }
    }

    public class VariousInfoTests
    {
        [Fact]
        public void LastRebootedTimeIsNowLessTheUptime()
        {
            double uptime = double.Parse(File.ReadAllText("/proc/uptime").Split(' ')[0], CultureInfo.InvariantCulture);
            DateTime boot = DateTime.Now.AddSeconds(-uptime);

            DateTime rebooted = DateTime.ParseExact(VariousInfo.LastRebootedTime(), "dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture);

            Assert.InRange((rebooted - boot).TotalSeconds, -5, 5);
        }
    }

    public class IOUtilsTests
    {
        private static Bitmap Noise(int width, int height)
        {
            Bitmap bmp = new Bitmap(width, height);
            Random random = new Random(1);
            for (int x = 0; x < width; x++)
                for (int y = 0; y < height; y++)
                    bmp.SetPixel(x, y, Color.FromArgb(random.Next(256), random.Next(256), random.Next(256)));
            return bmp;
        }

        [Fact]
        public void ChangeQualitySavesJpegsOfThatQuality()
        {
            string dir = TestFiles.NewFolder();
            string low = Path.Combine(dir, "low.jpg"), high = Path.Combine(dir, "high.jpg"), bad = Path.Combine(dir, "bad.jpg");

            IOUtils.changeQuality(low, Noise(120, 80), 10);
            IOUtils.changeQuality(high, Noise(120, 80), 90);
            IOUtils.changeQuality(bad, Noise(120, 80), 101);

            using (Image img = Image.FromFile(low))
                Assert.Equal(ImageFormat.Jpeg, img.RawFormat);
            Assert.True(new FileInfo(low).Length < new FileInfo(high).Length);
            Assert.False(File.Exists(bad));
        }

        [Fact]
        public void ScaleImageFitsBothSidesKeepingTheRatio()
        {
            using (Bitmap original = new Bitmap(1920, 1080))
            using (Image scaled = IOUtils.ScaleImage(original, 800, 600))
            {
                Assert.Equal(new Size(800, 450), scaled.Size);
            }
        }
    }

    [Collection("service")]
    public class PermissionsTests
    {
        public PermissionsTests(ServiceFixture service)
        {
        }

        [Fact]
        public void ShellScriptBecomesExecutableByAll()
        {
            string file = Path.Combine(TestFiles.NewFolder(), "job.sh");
            File.WriteAllText(file, "#!/bin/sh\necho ran\n");
            TestFiles.Run("chmod", "644 " + file);

            Permissions.SetShellScriptAsExecutable(file);

            Assert.Equal("777", TestFiles.Run("stat", "-c %a " + file));
            Assert.Equal("ran", TestFiles.Run(file, ""));
        }
    }

    public class FileExtensionsTests
    {
        [Fact]
        public void EmptyAllRemovesFilesAndFoldersButNotTheFolder()
        {
            string dir = TestFiles.NewFolder();
            File.WriteAllText(Path.Combine(dir, "a.txt"), "a");
            Directory.CreateDirectory(Path.Combine(dir, "sub", "deeper"));
            File.WriteAllText(Path.Combine(dir, "sub", "b.txt"), "b");

            Assert.True(new DirectoryInfo(dir).EmptyAll());
            Assert.Empty(Directory.GetFileSystemEntries(dir));
            Assert.False(new DirectoryInfo(Path.Combine(dir, "missing")).EmptyAll());
        }

        [Fact]
        public void ClearReadOnlyClearsEveryFileBelow()
        {
            string dir = TestFiles.NewFolder();
            string top = Path.Combine(dir, "a.txt"), below = Path.Combine(dir, "sub", "b.txt");
            Directory.CreateDirectory(Path.GetDirectoryName(below));
            foreach (string file in new[] { top, below })
            {
                File.WriteAllText(file, "x");
                File.SetAttributes(file, FileAttributes.ReadOnly);
            }

            FileExtensions.ClearReadOnly(new DirectoryInfo(dir));

            Assert.False(new FileInfo(top).IsReadOnly);
            Assert.False(new FileInfo(below).IsReadOnly);
        }
    }

    /// <summary>
    /// What read_reg / write_reg / del_reg and the agent's startup entry rest on, in Mono's registry.
    /// </summary>
    public class RegistryUtilsTests
    {
        [Fact]
        public void ValuesAreWrittenReadAndDeleted()
        {
            RegistryUtils registry = new RegistryUtils();
            string name = "test-" + Guid.NewGuid().ToString("N");
            const string run = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run";
            string[] created = { Created(@"SOFTWARE\TELVEFEN\Unity"), Created(run) };
            try
            {
                Assert.True(registry.Write(name, "2"));
                Assert.Equal("2", registry.Read(name));
                Assert.True(registry.DeleteKey(name));
                Assert.Null(registry.Read(name));
                Assert.False(registry.DeleteKey(name));

                Assert.True(registry.WriteLMOrCU(name, "/opt/agent.exe", run, ""));
                Assert.Equal("/opt/agent.exe", registry.ReadLMOrCU(name, run, ""));
            }
            finally
            {
                registry.DeleteKey(name);
                registry.DeleteKey(name, run, "");
                foreach (string key in created.Where(key => key != null))
                    Registry.LocalMachine.DeleteSubKeyTree(key);
            }
        }

        /// <summary>
        /// The highest key of the path in HKLM that is not there yet, or null.
        /// </summary>
        private static string Created(string path)
        {
            string created = null;
            for (string key = path; key != ""; key = key.Contains("\\") ? key.Substring(0, key.LastIndexOf('\\')) : "")
            {
                using (RegistryKey existing = Registry.LocalMachine.OpenSubKey(key))
                    if (existing != null) break;
                created = key;
            }
            return created;
        }
    }

    public class ConfigBaseTests
    {
        [Theory]
        [InlineData(599, false)]
        [InlineData(600, true)]
        public void ScreenshotIntervalUnderTenMinutesIsRefused(int seconds, bool taken)
        {
            ConfigBase config = new ConfigBase();
            int before = config.screenshotPostInterval;

            config.UpdateScreenshotInterval(seconds);

            Assert.Equal(taken ? seconds : before, config.screenshotPostInterval);
        }
    }

    public class BroadSignXmlTests
    {
        private static T Read<T>(string sample)
        {
            using (StreamReader reader = new StreamReader(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "BroadSignSamples", sample)))
                return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
        }

        [Fact]
        public void CurrentlyPlayingReadsEachFrameAndItsAd()
        {
            CurrentlyPlaying.Playing playing = Read<CurrentlyPlaying.Playing>("current_item.xml");

            Assert.Equal("request_current_item", playing.Action);
            Assert.Equal(new[] { "Main", "Ticker" }, playing.Frame.Select(f => f.Name));
            CurrentlyPlaying.CurrentItem item = playing.Frame[0].Current_Item;
            Assert.Equal(4200, item.RemainingMs);
            Assert.Equal("Coffee promo", item.Bundle.Name);
            Assert.Equal("coffee_1080p.mp4", item.Bundle.Ad_Copy.OriginalFilename);
            Assert.Equal("text/html", playing.Frame[1].Current_Item.Bundle.Ad_Copy.Mime);
        }

        [Fact]
        public void IncidentDataReadsEveryIncident()
        {
            IncidentData.CurrentIncidents current = Read<IncidentData.CurrentIncidents>("incidents.xml");

            Assert.Equal(8, current.Id);
            Assert.Equal(2, current.Incidents.Incident.Count);
            IncidentData.Incident first = current.Incidents.Incident[0];
            Assert.Equal("Display 1 disconnected", first.ProblemDescription);
            Assert.Equal(new DateTime(2026, 12, 13, 8, 15, 30), first.OccurredOnUtc);
            Assert.Equal("6001", current.Incidents.Incident[1].TargetResourceId);
        }
    }

    public class ConfigPathsTests
    {
        [Theory]
        [InlineData("ServiceRootPath", "{data}/TELVEFEN/Unity/Unity_Service/")]
        [InlineData("AgentInstallatedEXE", "/opt/TELVEFEN/Unity/Unity_Agent/Unity_Agent.exe")]
        public void EachPathIsBuiltFromItsParts(string property, string expected)
        {
            string data = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);

            string path = (string)typeof(ConfigPaths).GetProperty(property).GetValue(null);

            Assert.Equal(expected.Replace("{data}", data), path);
        }
    }

    public class ScreenshotServiceGeneralTests
    {
        [Fact]
        public void LogWritesToTheDailyFile()
        {
            string first = "first " + Guid.NewGuid(), second = "second " + Guid.NewGuid();

            ScreenshotLog.WriteToLog(first);
            ScreenshotLog.WriteToLog(second, ScreenshotLog.LogType.ERROR);

            string file = ConfigPaths.ServiceDataDirectory + "Logs/" + DateTime.Now.ToString("dd-MM-yyyy") + ".txt";
            string[] lines = File.ReadAllLines(file);
            Assert.Contains(lines, l => l.EndsWith(" - " + first));
            Assert.Contains(lines, l => l.EndsWith(" - " + second));
        }

        [Fact]
        public void ProcessGivesItsOutputThenItsErrors()
        {
            string result = TestFiles.Run("/bin/sh", "-c \"echo one; echo oops >&2; echo two\"");

            Assert.Equal("one\r\ntwo" + Environment.NewLine + "oops", result);

            // More errors than the pipe holds, written before the output ends.
            var flood = System.Threading.Tasks.Task.Run(() => TestFiles.Run("/bin/sh", "-c \"printf %100000s x >&2; echo done\""));
            Assert.True(flood.Wait(20000), "the call hangs");
            Assert.Equal("done" + Environment.NewLine + new string(' ', 99999) + "x", flood.Result);
        }

        [Fact]
        public void FileThatCannotStartGivesNothingAndIsLogged()
        {
            string missing = "/nonexistent/" + Guid.NewGuid();

            Assert.Equal("", TestFiles.Run(missing, ""));

            string file = ConfigPaths.ServiceDataDirectory + "Logs/" + DateTime.Now.ToString("dd-MM-yyyy") + ".txt";
            Assert.Contains("Error executing process: " + missing, File.ReadAllText(file));
        }
    }
}
