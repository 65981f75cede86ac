using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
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
