using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;
using Unity_Common_Lib;
using Unity_Lite_Service;
using Xunit;

namespace UnityLiteService.Tests
{
    /// <summary>
    /// Starts the service once, as Main's host does, for every test in the "service" collection.
    /// </summary>
    public class ServiceFixture
    {
        public int Port { get; }

        public ServiceFixture()
        {
            new ServiceHome().Start();
            Port = UnityController.Config.ConfigBase.LocalServicePort;
        }

        /// <summary>
        /// Runs the action with a command of the test's own (a shell script) first on PATH.
        /// </summary>
        public static void WithCommand(string name, string script, Action action)
        {
            string bin = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "unity-bin-" + Guid.NewGuid().ToString("N"))).FullName;
            File.WriteAllText(Path.Combine(bin, name), "#!/bin/sh\n" + script + "\n");
            Process.Start("chmod", "+x " + Path.Combine(bin, name)).WaitForExit();
            string path = Environment.GetEnvironmentVariable("PATH");
            Environment.SetEnvironmentVariable("PATH", bin + ":" + path);
            try
            {
                action();
            }
            finally
            {
                Environment.SetEnvironmentVariable("PATH", path);
                Directory.Delete(bin, true);
            }
        }

        /// <summary>
        /// Runs the action on an X display of the test's own with these screens (Xvfb's -screen arguments).
        /// </summary>
        public static void WithDisplay(string screens, Action action)
        {
            string display = Environment.GetEnvironmentVariable("DISPLAY");
            using (Process xvfb = Process.Start(new ProcessStartInfo("Xvfb", "-displayfd 1 " + screens)
            { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true }))
            {
                try
                {
                    Environment.SetEnvironmentVariable("DISPLAY", ":" + xvfb.StandardOutput.ReadLine().Trim());
                    action();
                }
                finally
                {
                    Environment.SetEnvironmentVariable("DISPLAY", display);
                    xvfb.Kill();
                }
            }
        }

        /// <summary>
        /// A service of its own, started as `mono Unity_Service.exe` on a free port, and an agent
        /// connected to it (null when it did not start listening within 30 s).
        /// </summary>
        public static Process StartOwnService(out Agent agent)
        {
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            string saved = File.ReadAllText(Config.ConfigFilePath);
            JObject config = JObject.Parse(saved);
            config["LocalServicePort"] = port;
            File.WriteAllText(Config.ConfigFilePath, config.ToString());
            Process other = Process.Start(new ProcessStartInfo("mono", "\"" + typeof(UnityController).Assembly.Location + "\"")
            { UseShellExecute = false, RedirectStandardOutput = true });
            agent = null;
            try
            {
                for (int i = 0; i < 300 && agent == null; i++)
                {
                    try { agent = new Agent(port); }
                    catch (SocketException) { Thread.Sleep(100); }
                }
            }
            finally
            {
                File.WriteAllText(Config.ConfigFilePath, saved);
            }
            return other;
        }

        /// <summary>
        /// Runs a command line through the service's CommandManager.
        /// </summary>
        public static string Run(string line, out LOG_TYPE type)
        {
            UnityController.CommandManager.ExecuteBlockingCommand(line, out string result, out type, "");
            return result;
        }

        /// <summary>
        /// An agent connected to the service's local listener.
        /// </summary>
        public Agent Connect()
        {
            return new Agent(Port);
        }
    }

    [CollectionDefinition("service")]
    public class ServiceCollection : ICollectionFixture<ServiceFixture>, ICollectionFixture<CentralServerFixture>
    {
    }

    public class Agent : IDisposable
    {
        private readonly TcpClient client;
        private readonly StreamReader reader;

        public Agent(int port)
        {
            client = new TcpClient("127.0.0.1", port);
            client.ReceiveTimeout = 15000;
            reader = new StreamReader(client.GetStream(), Encoding.UTF8);
        }

        public void Send(string message)
        {
            byte[] data = Encoding.UTF8.GetBytes(message + "\n");
            client.GetStream().Write(data, 0, data.Length);
        }

        /// <summary>
        /// The next line whose fields start with the given ones, skipping others (such as
        /// forwarded log lines); null when none comes before the timeout.
        /// </summary>
        public string[] ReadUntil(params string[] prefix)
        {
            return ReadUntil(fields => fields.Length >= prefix.Length && Match(fields, prefix));
        }

        public string[] ReadUntil(Func<string[], bool> wanted)
        {
            try
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    string[] fields = line.Split('|');
                    if (wanted(fields))
                        return fields;
                }
            }
            catch (IOException)
            {
            }
            return null;
        }

        private static bool Match(string[] fields, string[] prefix)
        {
            for (int i = 0; i < prefix.Length; i++)
                if (!fields[i].Equals(prefix[i], StringComparison.OrdinalIgnoreCase)) return false;
            return true;
        }

        public void Dispose()
        {
            client.Close();
        }
    }
}
