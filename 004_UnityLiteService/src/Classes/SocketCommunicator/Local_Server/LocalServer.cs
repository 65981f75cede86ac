using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Unity_Lite_Service.Classes.SocketCommunicator.Local_Server
{
    /// <summary>
    /// Listens on 127.0.0.1:LocalServicePort for the local agents, hands every line a client sends
    /// to LocalMessageReceived, and keeps the connected clients for messages forwarded to the GUI.
    /// </summary>
    class LocalServer
    {
        private static readonly List<TcpClient> clients = new List<TcpClient>();
        private readonly TcpListener listener;

        public LocalServer(int port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            new Thread(AcceptClients) { IsBackground = true }.Start();
            Log.WriteToLog("Local server listening on port " + port, Log.LogType.INFO);
        }

        public static TcpClient[] GetClients()
        {
            lock (clients)
            {
                return clients.ToArray();
            }
        }

        private void AcceptClients()
        {
            try
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    lock (clients)
                    {
                        clients.Add(client);
                    }
                    new Thread(() => ReadMessages(client)) { IsBackground = true }.Start();
                }
            }
            catch (Exception ex)
            {
                Log.WriteToLog("Local server stopped: " + ex.Message, Log.LogType.INFO);
            }
        }

        private void ReadMessages(TcpClient client)
        {
            try
            {
                using (StreamReader reader = new StreamReader(client.GetStream(), Encoding.UTF8))
                {
                    string message;
                    while ((message = reader.ReadLine()) != null)
                    {
                        new LocalMessageReceived(client, message.TrimEnd('\r'));
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteToLog("Local client disconnected: " + ex.Message, Log.LogType.TRACE);
            }
            lock (clients)
            {
                clients.Remove(client);
            }
            client.Close();
        }
    }
}
