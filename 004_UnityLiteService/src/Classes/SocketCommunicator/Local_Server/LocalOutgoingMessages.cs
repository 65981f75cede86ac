using System;
using System.Net.Sockets;
using System.Text;

namespace Unity_Lite_Service.Classes.SocketCommunicator.Local_Server
{
    /// <summary>
    /// Writes messages to the agents, one message a line (a line break inside one is sent as the
    /// two characters \n), fields joined by '|' as LocalMessageReceived splits them.
    /// </summary>
    class LocalOutgoingMessages
    {
        public static string ParseOutgoingMessage(string[] fields)
        {
            return string.Join("|", fields);
        }

        /// <summary>
        /// Writes to client, and with forwardToGUI to every other connected agent too. Never throws.
        /// </summary>
        public static void WriteMessageToClient(TcpClient client, string message, bool forwardToGUI)
        {
            byte[] data = Encoding.UTF8.GetBytes(message.Replace("\r", "").Replace("\n", "\\n") + "\n");
            if (client != null)
                Write(client, data);
            if (forwardToGUI)
            {
                foreach (TcpClient agent in LocalServer.GetClients())
                {
                    if (agent != client)
                        Write(agent, data);
                }
            }
        }

        private static void Write(TcpClient client, byte[] data)
        {
            try
            {
                NetworkStream stream = client.GetStream();
                lock (stream)
                {
                    stream.Write(data, 0, data.Length);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Unable to write to local client: " + ex.Message);
            }
        }
    }
}
