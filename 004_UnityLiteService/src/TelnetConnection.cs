using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Unity_Lite_Service
{
    /// <summary>
    /// Minimal telnet client for a local console such as the BroadSign player's: connect, read
    /// what the other end sends, write a line. Every option the server offers or asks for is
    /// refused, so the session stays plain text. Nothing here throws.
    /// </summary>
    public class TelnetConnection
    {
        private const byte IAC = 255, DONT = 254, DO = 253, WONT = 252, WILL = 251, SB = 250, SE = 240;

        private const int ConnectTimeoutMs = 2000;
        // Read: wait this long for the first byte, stop once the line is quiet this long, and
        // never take longer than the cap in total.
        private const int FirstDataTimeoutMs = 500;
        private const int QuietTimeMs = 200;
        private const int MaxReadMs = 5000;

        private TcpClient client;

        public TelnetConnection(string host, int port)
        {
            try
            {
                client = new TcpClient();
                if (!client.ConnectAsync(host, port).Wait(ConnectTimeoutMs))
                {
                    throw new TimeoutException("no answer within " + ConnectTimeoutMs + " ms");
                }
                // Bounds the blocking byte reads inside a telnet command.
                client.GetStream().ReadTimeout = 1000;
            }
            catch (Exception ex)
            {
                Exception cause = ex is AggregateException && ex.InnerException != null ? ex.InnerException : ex;
                Log.WriteToLog("Unable to connect to telnet " + host + ":" + port + ": " + cause.Message, Log.LogType.ERROR, true);
                try { client?.Close(); } catch (Exception) { }
                client = null;
            }
        }

        public bool IsConnected
        {
            get { return client != null && client.Connected; }
        }

        /// <summary>
        /// The text the server sends until it goes quiet (telnet commands removed); "" when
        /// nothing comes or not connected.
        /// </summary>
        public string Read()
        {
            if (!IsConnected) return string.Empty;

            List<byte> text = new List<byte>();
            try
            {
                NetworkStream stream = client.GetStream();
                int start = Environment.TickCount;
                int lastData = start;
                bool gotData = false;
                while (true)
                {
                    if (client.Available > 0)
                    {
                        ParseTelnet(stream, text);
                        gotData = true;
                        lastData = Environment.TickCount;
                        continue;
                    }
                    int now = Environment.TickCount;
                    if (now - start >= MaxReadMs) break;
                    if (gotData ? now - lastData >= QuietTimeMs : now - start >= FirstDataTimeoutMs) break;
                    Thread.Sleep(10);
                }
            }
            catch (Exception ex)
            {
                Log.WriteToLog("Telnet read failed: " + ex.Message, Log.LogType.ERROR, true);
            }
            return Encoding.UTF8.GetString(text.ToArray());
        }

        /// <summary>
        /// Sends cmd followed by "\n".
        /// </summary>
        public void WriteLine(string cmd)
        {
            if (!IsConnected) return;
            try
            {
                byte[] data = Encoding.UTF8.GetBytes((cmd ?? "") + "\n");
                client.GetStream().Write(data, 0, data.Length);
            }
            catch (Exception ex)
            {
                Log.WriteToLog("Telnet write failed: " + ex.Message, Log.LogType.ERROR, true);
            }
        }

        /// <summary>
        /// Takes the bytes waiting now: data goes to text, telnet commands are answered or
        /// skipped. DO is answered WONT and WILL is answered DONT; DONT and WONT need no answer.
        /// </summary>
        private void ParseTelnet(NetworkStream stream, List<byte> text)
        {
            while (client.Available > 0)
            {
                int input = stream.ReadByte();
                if (input < 0) return;
                if (input != IAC)
                {
                    // NUL follows a bare CR in telnet and is not text.
                    if (input != 0) text.Add((byte)input);
                    continue;
                }

                int verb = stream.ReadByte();
                switch (verb)
                {
                    case IAC:
                        // An escaped data byte 255.
                        text.Add(IAC);
                        break;
                    case DO:
                    case WILL:
                        int option = stream.ReadByte();
                        if (option < 0) return;
                        stream.Write(new byte[] { IAC, verb == DO ? WONT : DONT, (byte)option }, 0, 3);
                        break;
                    case DONT:
                    case WONT:
                        stream.ReadByte();
                        break;
                    case SB:
                        // Subnegotiation: skip up to IAC SE.
                        int previous = 0, current;
                        while ((current = stream.ReadByte()) >= 0 && !(previous == IAC && current == SE))
                        {
                            previous = current;
                        }
                        break;
                    default:
                        // Other commands (NOP, GA, ...) are two bytes and carry no data.
                        if (verb < 0) return;
                        break;
                }
            }
        }
    }
}
