/*
 * Builds unit-information replies and writes them to a local TcpClient. Every method follows the
 * same path. It fills a string array whose first field is RequestTypes.UnitInfoMessageID and whose
 * second names the kind of value, then adds the value itself. It passes the array to
 * LocalOutgoingMessages.ParseOutgoingMessage to get one outgoing string, and hands that string to
 * WriteMessageToClient along with forwardToGUI. Most values come from the caller, but two methods
 * read theirs from UnityController. Any exception from building or writing is logged as an error
 * and not rethrown.
 */
using System;
using System.Net.Sockets;

namespace Unity_Lite_Service.Classes.SocketCommunicator.Local_Server.Send_Data
{
    /// <summary>
    /// Holds only static methods, so callers never create an instance.
    /// </summary>
    class UnitInfoSend
    {
        public static void SendPCName(TcpClient client, string pcname, bool forwardToGUI)
        {
            try
            {
                // The field order is category, then kind, then value. The pcname argument is sent
                // unchanged.
                string[] outputMessages = { Request_Data.RequestTypes.UnitInfoMessageID, Request_Data.RequestTypes.RequestPCNameMessageID , pcname};
                string outputMessage = LocalOutgoingMessages.ParseOutgoingMessage(outputMessages);
                // forwardToGUI is passed straight through. This class never reads it itself.
                LocalOutgoingMessages.WriteMessageToClient(client, outputMessage, forwardToGUI);
            }
            catch (Exception ex)
            {
                Log.WriteToLog("Unable to send PC Name to client: " + ex.Message, Log.LogType.ERROR, true);
            }
        }

        public static void SendBroadSignName(TcpClient client, bool forwardToGUI)
        {
            try
            {
                // This reply carries four fields instead of three. The third is a name read from
                // the extensions settings. The fourth is a config value turned into text with
                // Convert.ToString.
                string[] outputMessages = { Request_Data.RequestTypes.UnitInfoMessageID, Request_Data.RequestTypes.RequestBroadSignName, UnityController.Extensions.BroadSign.BroadSignName, Convert.ToString(UnityController.Config.ConfigBase.useBroadSignExternalID) };
                string outputMessage = LocalOutgoingMessages.ParseOutgoingMessage(outputMessages);
                LocalOutgoingMessages.WriteMessageToClient(client, outputMessage, forwardToGUI);
            }
            catch (Exception ex)
            {
                Log.WriteToLog("Unable to send BroadSign Name to client: " + ex.Message, Log.LogType.ERROR, true);
            }
        }

        public static void SendDefaultPCName(TcpClient client, bool forwardToGUI)
        {
            try
            {
                // The default name is computed when this method runs. If GetDefaultPCName throws,
                // the catch logs the error and nothing is written.
                string[] outputMessages = { Request_Data.RequestTypes.UnitInfoMessageID, Request_Data.RequestTypes.RequestDefaultPCName, UnityController.UnitInfo.GetDefaultPCName() };
                string outputMessage = LocalOutgoingMessages.ParseOutgoingMessage(outputMessages);
                LocalOutgoingMessages.WriteMessageToClient(client, outputMessage, forwardToGUI);
            }
            catch (Exception ex)
            {
                Log.WriteToLog("Unable to send Default PC Name to client: " + ex.Message, Log.LogType.ERROR, true);
            }
        }

        /// <summary>
        /// The mac argument is sent unchanged, with no format check.
        /// </summary>
        public static void SendMAC(TcpClient client, string mac, bool forwardToGUI)
        {
            try
            {
                string[] outputMessages = { Request_Data.RequestTypes.UnitInfoMessageID, Request_Data.RequestTypes.RequestMACMessageID, mac };
                string outputMessage = LocalOutgoingMessages.ParseOutgoingMessage(outputMessages);
                LocalOutgoingMessages.WriteMessageToClient(client, outputMessage, forwardToGUI);
            }
            catch (Exception ex)
            {
                Log.WriteToLog("Unable to send MAC address to client: " + ex.Message, Log.LogType.ERROR, true);
            }
        }
        /// <summary>
        /// Whatever string arrives as location is sent unchanged. No lookup happens here.
        /// </summary>
        public static void SendLocation(TcpClient client, string location, bool forwardToGUI)
        {
            try
            {
                string[] outputMessages = { Request_Data.RequestTypes.UnitInfoMessageID, Request_Data.RequestTypes.RequestLocationMessageID, location };
                string outputMessage = LocalOutgoingMessages.ParseOutgoingMessage(outputMessages);
                LocalOutgoingMessages.WriteMessageToClient(client, outputMessage, forwardToGUI);
            }
            catch (Exception ex)
            {
                Log.WriteToLog("Unable to send Location to client: " + ex.Message, Log.LogType.ERROR, true);
            }
        }
        /// <summary>
        /// As with location, the displayModel argument is sent unchanged.
        /// </summary>
        public static void SendDisplayModel(TcpClient client, string displayModel, bool forwardToGUI)
        {
            try
            {
                string[] outputMessages = { Request_Data.RequestTypes.UnitInfoMessageID, Request_Data.RequestTypes.RequestDisplayModelMessageID, displayModel };
                string outputMessage = LocalOutgoingMessages.ParseOutgoingMessage(outputMessages);
                LocalOutgoingMessages.WriteMessageToClient(client, outputMessage, forwardToGUI);
            }
            catch (Exception ex)
            {
                Log.WriteToLog("Unable to send Display Model to client: " + ex.Message, Log.LogType.ERROR, true);
            }
        }
        /// <summary>
        /// The unitType argument is sent unchanged.
        /// </summary>
        public static void SendUnitType(TcpClient client, string unitType, bool forwardToGUI)
        {
            try
            {
                string[] outputMessages = { Request_Data.RequestTypes.UnitInfoMessageID, Request_Data.RequestTypes.RequestUnitTypeMessageID, unitType };
                string outputMessage = LocalOutgoingMessages.ParseOutgoingMessage(outputMessages);
                LocalOutgoingMessages.WriteMessageToClient(client, outputMessage, forwardToGUI);
            }
            catch (Exception ex)
            {
                Log.WriteToLog("Unable to send Unit Type to client: " + ex.Message, Log.LogType.ERROR, true);
            }
        }
        /// <summary>
        /// The unitid argument is sent unchanged.
        /// </summary>
        public static void SendUnitID(TcpClient client, string unitid, bool forwardToGUI)
        {
            try
            {
                string[] outputMessages = { Request_Data.RequestTypes.UnitInfoMessageID, Request_Data.RequestTypes.RequestUnitIDMessageID, unitid };
                string outputMessage = LocalOutgoingMessages.ParseOutgoingMessage(outputMessages);
                LocalOutgoingMessages.WriteMessageToClient(client, outputMessage, forwardToGUI);
            }
            catch (Exception ex)
            {
                Log.WriteToLog("Unable to send Unit ID to client: " + ex.Message, Log.LogType.ERROR, true);
            }
        }

        public static void SendAvailableMACAddresses(TcpClient client, string[] macs, bool forwardToGUI)
        {
            try
            {
                // All addresses are joined with commas into one field, so {"AA","BB"} becomes
                // "AA,BB" and an empty array becomes an empty string. A null array makes
                // String.Join throw, and the catch logs it without sending anything.
                string[] outputMessages = { Request_Data.RequestTypes.UnitInfoMessageID, Request_Data.RequestTypes.RequestAvailableMACAddresses, String.Join(",", macs) };
                string outputMessage = LocalOutgoingMessages.ParseOutgoingMessage(outputMessages);
                LocalOutgoingMessages.WriteMessageToClient(client, outputMessage, forwardToGUI);
            }
            catch (Exception ex)
            {
                Log.WriteToLog("Unable to send Available MAC Addresses to client: " + ex.Message, Log.LogType.ERROR, true);
            }
        }

        public static void SendFilteredMACList(TcpClient client, string[] macs, bool forwardToGUI)
        {
            try
            {
                // Joins the addresses the same way as SendAvailableMACAddresses, but labels the
                // reply with RequestMACFilterList.
                string[] outputMessages = { Request_Data.RequestTypes.UnitInfoMessageID, Request_Data.RequestTypes.RequestMACFilterList, String.Join(",", macs) };
                string outputMessage = LocalOutgoingMessages.ParseOutgoingMessage(outputMessages);
                LocalOutgoingMessages.WriteMessageToClient(client, outputMessage, forwardToGUI);
            }
            catch (Exception ex)
            {
                Log.WriteToLog("Unable to send Filtered MAC Address List to client: " + ex.Message, Log.LogType.ERROR, true);
            }
        }

    }
}
