using System;
using System.Linq;
using System.Net.Sockets;
using Unity_Lite_Service.Classes.SocketCommunicator.Local_Server.Request_Data;

namespace Unity_Lite_Service.Classes.SocketCommunicator.Local_Server
{
    /// <summary>
    /// Parses one pipe-delimited request and hands it to the handler for its type. All work happens
    /// in this constructor, so the instance is not kept.
    /// </summary>
    class LocalMessageReceived
    {
        public LocalMessageReceived(TcpClient client, string message)
        {
            try
            {                
                // A null message throws here and ends in the catch below. That catch logs it at
                // INFO level and sends no reply.
                string[] splitmsg = message.Split('|');
                // Split always returns at least one element for a non-null string, so this holds
                // even for an empty message, whose only field is "". IDs are compared
                // case-insensitively and the first matching branch wins. A type matching no branch
                // is dropped without reply or log entry.
                if (splitmsg.Count() > 0)
                {
                    //Check if the request is Conectivity request
                    if (splitmsg[0].Equals(RequestTypes.ConnectivityMessageID, StringComparison.OrdinalIgnoreCase))
                    {
                        // The type ID is dropped so each handler gets only its own fields.
                        // "<type>|a|b" reaches the handler as {"a","b"}, and a bare "<type>"
                        // reaches it as an empty array.
                        splitmsg = splitmsg.Skip(1).ToArray();
                        // The handler does its work in its constructor. Any exception it lets
                        // escape lands in the catch below.
                        new ConnectivityRequest(client, splitmsg);
                    }
                    else if (splitmsg[0].Equals(RequestTypes.UnitInfoMessageID, StringComparison.OrdinalIgnoreCase))
                    {
                        splitmsg = splitmsg.Skip(1).ToArray();
                        new UnitInfoRequest(client, splitmsg);
                    }
                    else if (splitmsg[0].Equals(RequestTypes.NetworkMessageID, StringComparison.OrdinalIgnoreCase))
                    {
                        splitmsg = splitmsg.Skip(1).ToArray();
                        new NetworkRequest(client, splitmsg);
                    }
                    else if (splitmsg[0].Equals(RequestTypes.ConfigMessageID, StringComparison.OrdinalIgnoreCase))
                    {
                        splitmsg = splitmsg.Skip(1).ToArray();
                        new ConfigRequest(client, splitmsg);
                    }
                    else if (splitmsg[0].Equals(RequestTypes.UnityCommandMessageID, StringComparison.OrdinalIgnoreCase))
                    {
                        splitmsg = splitmsg.Skip(1).ToArray();
                        new UnityCommandRequest(client, splitmsg);
                    }
                    else if (splitmsg[0].Equals(RequestTypes.InterfaceMessageID, StringComparison.OrdinalIgnoreCase))
                    {
                        splitmsg = splitmsg.Skip(1).ToArray();
                        new InterfaceRequest(client, splitmsg);
                    }
                    else if (splitmsg[0].Equals(RequestTypes.RegistryMessageID, StringComparison.OrdinalIgnoreCase))
                    {
                        splitmsg = splitmsg.Skip(1).ToArray();
                        new RegistryRequest(client, splitmsg);
                    }
                    else if (splitmsg[0].Equals(RequestTypes.RegistrationMessageID, StringComparison.OrdinalIgnoreCase))
                    {
                        splitmsg = splitmsg.Skip(1).ToArray();
                        new RegistrationRequest(client, splitmsg);
                    }
                    else if (splitmsg[0].Equals(RequestTypes.PluginsMessageID, StringComparison.OrdinalIgnoreCase))
                    {
                        splitmsg = splitmsg.Skip(1).ToArray();
                        new PluginsRequest(client, splitmsg);
                    }
                    else if (splitmsg[0].Equals(RequestTypes.VerboseMessageID, StringComparison.OrdinalIgnoreCase))
                    {
                        splitmsg = splitmsg.Skip(1).ToArray();
                        new VerboseRequest(client, splitmsg);
                    }
                }
            }
            catch (Exception ex)
            {
                //Ignore. 
                Log.WriteToLog("ERR LocalIncomingMessage: " + ex.Message, Log.LogType.INFO, true);
            }
        }
    }
}
