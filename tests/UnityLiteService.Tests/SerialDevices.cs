using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace UnityLiteService.Tests
{
    /// <summary>
    /// A device stand-in of stubs/devices, on a socat pty (serial) or on 127.0.0.1 (LAN), stopped on
    /// Dispose. Serial ports need the serial driver stand-in preloaded (bash .ci/run does it); the
    /// ports the service scans are those in SERIAL_DEVICES_DIR, never the machine's.
    /// </summary>
    public sealed class Device : IDisposable
    {
        private static readonly string Stubs = FindStubs();
        private readonly Process process;

        /// <summary>The serial port name (a pty link) or "" on LAN.</summary>
        public string Port { get; } = "";
        public string LogFile { get; }

        private Device(string script, string args, string link)
        {
            LogFile = Path.Combine(WorkDir, Guid.NewGuid().ToString("N") + ".log");
            File.WriteAllText(LogFile, "");
            if (script != "sensorboard.py") args += " --log " + LogFile;
            string command = (Path.Combine(Stubs, "devices", script) + " " + args).Trim();
            var info = link == null
                ? new ProcessStartInfo("python3", command)
                : new ProcessStartInfo("socat", "pty,raw,echo=0,link=" + link + " \"EXEC:python3 " + command.Replace(",", "\\,") + "\"");
            info.UseShellExecute = false;
            process = Process.Start(info);
            Port = link ?? "";
        }

        /// <summary>A device on a serial port. In the scanned folder when name is ttyS*/ttyUSB*, else apart.</summary>
        public static Device Serial(string name, string script, string args = "")
        {
            Assert.True(File.ReadAllText("/proc/self/maps").Contains("libserialdriver"),
                "The serial driver stand-in is not preloaded: run the tests through bash .ci/run.");
            string link = Path.Combine(name.StartsWith("tty") ? DevicesDir : WorkDir, name);
            var device = new Device(script, args, link);
            Assert.True(Wait(() => File.Exists(link)), "no pty for " + script);
            return device;
        }

        public static Device Lan(int port, string args)
        {
            var device = new Device("screen.py", args + " --tcp " + port, null);
            Assert.True(Wait(() => { try { new TcpClient("127.0.0.1", port).Close(); return true; } catch (SocketException) { return false; } }));
            return device;
        }

        /// <summary>The "/dev/NAME" the service sees for a device in the scanned folder.</summary>
        public string DevName => "/dev/" + Path.GetFileName(Port);

        /// <summary>Every byte the device received (hex) and sent, from its log.</summary>
        public string Received => Lines("rx ");
        public string Sent => Lines("tx ");
        public string[] LogLines => File.ReadAllLines(LogFile);

        private string Lines(string prefix) =>
            string.Concat(File.ReadAllLines(LogFile).Where(l => l.StartsWith(prefix)).Select(l => l.Substring(3)));

        public static int FreePort()
        {
            var l = new TcpListener(System.Net.IPAddress.Loopback, 0);
            l.Start();
            int port = ((System.Net.IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        public static bool Wait(Func<bool> done, int ms = 10000)
        {
            var sw = Stopwatch.StartNew();
            while (!done())
            {
                if (sw.ElapsedMilliseconds > ms) return false;
                Thread.Sleep(100);
            }
            return true;
        }

        public void Dispose()
        {
            try
            {
                // SIGTERM, so socat removes its link and ends the stand-in.
                Process.Start("kill", process.Id.ToString()).WaitForExit();
                process.WaitForExit(5000);
            }
            catch (Exception)
            {
            }
            if (Port != "" && File.Exists(Port)) File.Delete(Port);
        }

        private static string devicesDir;

        private static string DevicesDir
        {
            get
            {
                if (devicesDir != null) return devicesDir;
                devicesDir = Environment.GetEnvironmentVariable("SERIAL_DEVICES_DIR");
                if (string.IsNullOrEmpty(devicesDir))
                {
                    devicesDir = Directory.CreateDirectory(Path.Combine(WorkDir, "dev")).FullName;
                    Environment.SetEnvironmentVariable("SERIAL_DEVICES_DIR", devicesDir);
                }
                return devicesDir;
            }
        }

        /// <summary>Beside the scanned folder when .ci/run made it (and removes it), else in the temp folder.</summary>
        public static readonly string WorkDir = Directory.CreateDirectory(Path.Combine(
            string.IsNullOrEmpty(Environment.GetEnvironmentVariable("SERIAL_DEVICES_DIR")) ? Path.GetTempPath()
                : Path.GetDirectoryName(Environment.GetEnvironmentVariable("SERIAL_DEVICES_DIR").TrimEnd('/')),
            "unity-serial-" + Process.GetCurrentProcess().Id)).FullName;

        private static string FindStubs()
        {
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (dir != null && !Directory.Exists(Path.Combine(dir.FullName, "stubs", "devices"))) dir = dir.Parent;
            return Path.Combine(dir?.FullName ?? ".", "stubs");
        }
    }
}
