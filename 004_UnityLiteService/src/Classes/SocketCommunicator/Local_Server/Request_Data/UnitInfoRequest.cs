using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Unity_Lite_Service.Classes.SocketCommunicator.Local_Server.Send_Data;

namespace Unity_Lite_Service.Classes.SocketCommunicator.Local_Server.Request_Data
{
    /// <summary>
    /// Answers unit-info queries and applies the MAC filter list and PC name updates, from within
    /// its constructor like NetworkRequest. Exceptions are logged and never escape.
    /// </summary>
    class UnitInfoRequest
    {
        public UnitInfoRequest(TcpClient client, string[] messages)
        {
            try
            {
                if (messages.Count() > 0)
                {
                    if (messages[0].Equals(RequestTypes.RequestPCNameMessageID, StringComparison.OrdinalIgnoreCase))
                    {
                        RequestPCName(client);
                    }
                    else if (messages[0].Equals(RequestTypes.RequestMACMessageID, StringComparison.OrdinalIgnoreCase))
                    {
                        RequestMAC(client);
                    }
                    else if (messages[0].Equals(RequestTypes.RequestLocationMessageID, StringComparison.OrdinalIgnoreCase))
                    {
                        RequestLocation(client);
                    }
                    else if (messages[0].Equals(RequestTypes.RequestDisplayModelMessageID, StringComparison.OrdinalIgnoreCase))
                    {
                        RequestDisplayModel(client);
                    }
                    else if (messages[0].Equals(RequestTypes.RequestUnitTypeMessageID, StringComparison.OrdinalIgnoreCase))
                    {
                        RequestUnitType(client);
                    }
                    else if (messages[0].Equals(RequestTypes.RequestUnitIDMessageID, StringComparison.OrdinalIgnoreCase))
                    {
                        RequestUnitID(client);
                    }
                    else if (messages[0].Equals(RequestTypes.RequestAvailableMACAddresses, StringComparison.OrdinalIgnoreCase))
                    {
                        RequestAvailableMACAddresses(client);
                    }
                    else if (messages[0].Equals(RequestTypes.RequestMACFilterList, StringComparison.OrdinalIgnoreCase))
                    {
                        RequestMACFilterList(client);
                    }
                    else if (messages[0].Equals(RequestTypes.UpdateMACFilterList, StringComparison.OrdinalIgnoreCase))
                    {
                        UpdateMACFilterList(client, messages.Skip(1).ToArray());
                    }
                    else if (messages[0].Equals(RequestTypes.RequestPCNameUpdate, StringComparison.OrdinalIgnoreCase))
                    {
                        UpdatePCName(client, messages[1]);
                    }
                    else if (messages[0].Equals(RequestTypes.RequestBroadSignName, StringComparison.OrdinalIgnoreCase))
                    {
                        RequestBroadSignName(client);
                    }
                    else if (messages[0].Equals(RequestTypes.RequestDefaultPCName, StringComparison.OrdinalIgnoreCase))
                    {
                        RequestDefaultPCName(client);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteToLog("UnitInfoRequest ERR: " + ex.Message, Log.LogType.ERROR, true);
            }
        }
        private void RequestPCName(TcpClient client)
        {
            try
            {
                UnitInfoSend.SendPCName(client, UnityController.UnitInfo.unitInfoStructure.pcname, false);
            }
            catch (Exception ex)
            {
                Log.WriteToLog("Unable to request for pc name: " + ex.Message, Log.LogType.ERROR, true);
            }
        }
        private void RequestMAC(TcpClient client)
        {
            try
            {
                UnitInfoSend.SendMAC(client, UnityController.Config.ConfigBase.mac, false);
            }
            catch (Exception ex)
            {
                Log.WriteToLog("Unable to request for mac: " + ex.Message, Log.LogType.ERROR, true);
            }
        }
        private void RequestLocation(TcpClient client)
        {
            try
            {
                UnitInfoSend.SendLocation(client, UnityController.UnitInfo.unitInfoStructure.location, false);
            }
            catch (Exception ex)
            {
                Log.WriteToLog("Unable to request for location: " + ex.Message, Log.LogType.ERROR, true);
            }
        }
        private void RequestDisplayModel(TcpClient client)
        {
            try
            {
                UnitInfoSend.SendDisplayModel(client, UnityController.UnitInfo.unitInfoStructure.displayName, false);
            }
            catch (Exception ex)
            {
                Log.WriteToLog("Unable to request for display model: " + ex.Message, Log.LogType.ERROR, true);
            }
        }
        private void RequestUnitType(TcpClient client)
        {
            try
            {
                UnitInfoSend.SendUnitType(client, UnityController.UnitInfo.unitInfoStructure.displayType, false);
            }
            catch (Exception ex)
            {
                Log.WriteToLog("Unable to request for unit type: " + ex.Message, Log.LogType.ERROR, true);
            }
        }
        private void RequestUnitID(TcpClient client)
        {
            try
            {
                UnitInfoSend.SendUnitID(client, UnityController.UnitInfo.unitInfoStructure.unitId.ToString(), false);
            }
            catch (Exception ex)
            {
                Log.WriteToLog("Unable to request for unit id: " + ex.Message, Log.LogType.ERROR, true);
            }
        }
        private void RequestAvailableMACAddresses(TcpClient client)
        {
            try
            {
                // Every interface with a hardware address (loopback's all-zero one left out), as
                // PhysicalAddress text, e.g. "0011223344AA".
                string[] macs = NetworkInterface.GetAllNetworkInterfaces()
                    .Where(n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                    .Select(n => n.GetPhysicalAddress().ToString())
                    .Where(m => m.Length > 0 && m.Trim('0').Length > 0)
                    .Distinct()
                    .ToArray();
                UnitInfoSend.SendAvailableMACAddresses(client, macs, false);
            }
            catch (Exception ex)
            {
                Log.WriteToLog("Unable to request for available mac addresses: " + ex.Message, Log.LogType.ERROR, true);
            }
        }
        private void RequestMACFilterList(TcpClient client)
        {
            try
            {
                List<string> filters = UnityController.Config.ConfigBase.macFilters ?? new List<string>();
                UnitInfoSend.SendFilteredMACList(client, filters.ToArray(), false);
            }
            catch (Exception ex)
            {
                Log.WriteToLog("Unable to request for mac filter list: " + ex.Message, Log.LogType.ERROR, true);
            }
        }
        private void UpdateMACFilterList(TcpClient client, string[] macs)
        {
            try
            {
                // Accepts the list the way SendFilteredMACList sends it ("AA,BB" in one field) as
                // well as one MAC per field; empty entries are dropped.
                UnityController.Config.ConfigBase.macFilters = macs
                    .SelectMany(m => m.Split(','))
                    .Select(m => m.Trim())
                    .Where(m => m.Length > 0)
                    .ToList();
            }
            catch (Exception ex)
            {
                Log.WriteToLog("Unable to update mac filter list: " + ex.Message, Log.LogType.ERROR, true);
            }
            RequestMACFilterList(client);
        }
        private void UpdatePCName(TcpClient client, string pcname)
        {
            try
            {
                UnityController.UnitInfo.unitInfoStructure.pcname = pcname;
            }
            catch (Exception ex)
            {
                Log.WriteToLog("Unable to update pc name: " + ex.Message, Log.LogType.ERROR, true);
            }
            RequestPCName(client);
        }
        private void RequestBroadSignName(TcpClient client)
        {
            try
            {
                UnitInfoSend.SendBroadSignName(client, false);
            }
            catch (Exception ex)
            {
                Log.WriteToLog("Unable to request for broadsign name: " + ex.Message, Log.LogType.ERROR, true);
            }
        }
        private void RequestDefaultPCName(TcpClient client)
        {
            try
            {
                UnitInfoSend.SendDefaultPCName(client, false);
            }
            catch (Exception ex)
            {
                Log.WriteToLog("Unable to request for default pc name: " + ex.Message, Log.LogType.ERROR, true);
            }
        }
    }
}
