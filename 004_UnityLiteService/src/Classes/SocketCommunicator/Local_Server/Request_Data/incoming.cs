/*
 * Acts on a local client's request as soon as a handler object is constructed. Each constructor
 * checks the first element of the messages array against RequestTypes constants, ignoring case,
 * and calls a private handler. VerboseRequest turns the service's verbose logging on or off
 * through Log. NetworkRequest gets the local IP, the external IP or a live connectivity check and
 * passes it to NetworkSend to write back to the same TcpClient. RequestTypes holds the identifier
 * strings used both for this matching and, in UnitInfoSend, for labelling replies. Errors are
 * caught in each constructor and in each handler, so no exception reaches the caller.
 */
using System;
using System.Linq;
using System.Net.Sockets;
using Unity_Lite_Service.Classes.SocketCommunicator.Local_Server.Send_Data;

namespace Unity_Lite_Service.Classes.SocketCommunicator.Local_Server.Request_Data
{
    /// <summary>
    /// All the work runs inside the constructor. The class keeps no fields, so creating the object
    /// is the whole request.
    /// </summary>
    class VerboseRequest
    {
        public VerboseRequest(TcpClient client, string[] messages)
        {
            try
            {
                // An empty array does nothing, and messages[0] is read only after this check. A
                // null array makes Count() throw, and the catch below logs it.
                if (messages.Count() > 0)
                {
                    // The comparison ignores case, so "REQUEST-VERBOSE-ENABLE" also matches. A
                    // first element that matches neither constant is ignored, and elements after
                    // the first are never read.
                    if (messages[0].Equals(RequestTypes.RequestEnableVerboseMessageID, StringComparison.OrdinalIgnoreCase))
                    {
                        RequestEnable(client);
                    }
                    else if (messages[0].Equals(RequestTypes.RequestDisableVerboseMessageID, StringComparison.OrdinalIgnoreCase))
                    {
                        RequestDisable(client);
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches anything thrown by the checks or by a handler, so the constructor always
                // returns normally.
                Log.WriteException(ex, "Connectivity ERR...");
            }
        }
        /// <summary>
        /// Writes the success line first and then switches verbose logging on in Log. Nothing is
        /// written back to the client.
        /// </summary>
        private void RequestEnable(TcpClient client)
        {
            try
            {
                Log.WriteSucess("Service Enable Verbose Logs");
                Log.EnabledVerbose();
            }
            catch (Exception ex)
            {
                Log.WriteException(ex, "Unable to request for Enable Verbose Logs...");
            }
        }
        /// <summary>
        /// Mirrors RequestEnable: logs the change, then switches verbose logging off in Log. No
        /// reply is sent.
        /// </summary>
        private void RequestDisable(TcpClient client)
        {
            try
            {
                Log.WriteSucess("Service Disable Verbose Logs");
                Log.DisableVerbose();
            }
            catch (Exception ex)
            {
                Log.WriteException(ex, "Unable to request for Disable Verbose Logs...");
            }
        }
    }
    /// <summary>
    /// Answers network queries from within its constructor, like VerboseRequest. Exceptions are
    /// logged and never escape.
    /// </summary>
    class NetworkRequest
    {
        /// <summary>
        /// Follows the same dispatch as VerboseRequest, with three possible matches. Any other
        /// first element, or an empty array, sends no reply.
        /// </summary>
        public NetworkRequest(TcpClient client, string[] messages)
        {
            try
            {
                if (messages.Count() > 0)
                {
                    if (messages[0].Equals(RequestTypes.RequestLocalIPMessageID, StringComparison.OrdinalIgnoreCase))
                    {
                        RequestLocalIP(client);
                    }
                    else if (messages[0].Equals(RequestTypes.RequestExternalIPMessageID, StringComparison.OrdinalIgnoreCase))
                    {
                        RequestExternalIP(client);
                    }
                    else if (messages[0].Equals(RequestTypes.RequestNetworkStatusMessageID, StringComparison.OrdinalIgnoreCase))
                    {
                        RequestNetworkStatus(client);
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors here go to WriteToLog with the ERROR type, unlike VerboseRequest, which
                // uses WriteException.
                Log.WriteToLog("NetworkRequest ERR: " + ex.Message, Log.LogType.ERROR, true);
            }
        }
        private void RequestLocalIP(TcpClient client)
        {
            try
            {
                // Sends the value already stored in UnitInfo. No address lookup happens during the
                // request.
                string localip = UnityController.UnitInfo.localip;
                // Every reply in this class passes false as the last argument to NetworkSend.
                NetworkSend.SendLocalIP(client, localip,false);
            }
            catch (Exception ex)
            {
                Log.WriteToLog("Unable to request for local ip: " + ex.Message, Log.LogType.ERROR, true);
            }
        }
        private void RequestExternalIP(TcpClient client)
        {
            try
            {
                string externalip = UnityController.UnitInfo.externalip;
                NetworkSend.SendExternalIP(client, externalip, false);
            }
            catch (Exception ex)
            {
                Log.WriteToLog("Unable to request for external ip: " + ex.Message, Log.LogType.ERROR, true);
            }
        }
        private void RequestNetworkStatus(TcpClient client)
        {
            try
            {
                // Unlike the two IP values, connectivity is checked at the moment of the request,
                // so this reply can take as long as the check does.
                bool status = WebUtils.CheckInternetConnection();
                NetworkSend.SendNetworkStatus(client, status, false);
            }
            catch (Exception ex)
            {
                Log.WriteToLog("Unable to request for external ip: " + ex.Message, Log.LogType.ERROR, true);
            }
        }
    }

    /// <summary>
    /// Every identifier is a public static string, and the instance constructor does nothing.
    /// Incoming handlers compare against these values, and outgoing senders use them as reply
    /// labels.
    /// </summary>
    class RequestTypes
    {
        public RequestTypes()
        {
        }

        //Socket Communication ID
        public static string ID = "Unity-Agent-GUI";

        //Connectivity Requests
        public static string ConnectivityMessageID = "connectivity";

        //Central Requests
        public static string RequestCentralStatusMessageID = "request-central-status";

        //RS232 Requests
        public static string RequestRS232StatusMessageID = "request-rs232-status";
        /// <summary>
        /// Each string below is a plain literal. A request matches one only when its text is the
        /// same, compared without regard to case where the handlers above do the comparing.
        /// </summary>
        public static string RequestSerialPortsAvailabilityMessageID = "request-serial-ports-availability";
        public static string RequestRefreshRS232MessageID = "request-refresh-rs232";
        public static string RequestSendRS232MessageID = "request-send-rs232-message";
        public static string RequestWriteRS232LogMessageID = "request-write-rs232-log";
        //GUI Controller Requests
        public static string RequestServiceStateMessageID = "request-service-state";

        //Unit Info Requests
        public static string UnitInfoMessageID = "unit-info";

        /// <summary>
        /// UnitInfoSend places each of these as the second field of a reply, after
        /// UnitInfoMessageID.
        /// </summary>
        public static string RequestPCNameMessageID = "request-pc-name";
        public static string RequestMACMessageID = "request-mac";
        public static string RequestLocationMessageID = "request-location";
        public static string RequestDisplayModelMessageID = "request-display-model";
        public static string RequestUnitTypeMessageID = "request-unit-type";
        public static string RequestDeploymentCodeMessageID = "request-deployment-code";
        public static string RequestUnitIDMessageID = "request-unit-id";

        /// <summary>
        /// These three lack the MessageID suffix but fill the same role. UnitInfoSend labels its
        /// MAC list replies with RequestAvailableMACAddresses and RequestMACFilterList.
        /// </summary>
        public static string RequestAvailableMACAddresses = "request-available-mac-addresses";
        public static string UpdateMACFilterList = "update-mac-filter-list";
        public static string RequestMACFilterList = "request-mac-filter-list";

        /// <summary>
        /// UnitInfoSend uses RequestBroadSignName and RequestDefaultPCName as reply labels.
        /// </summary>
        public static string RequestPCNameUpdate = "request-pcname-update";
        public static string RequestBroadSignName = "request-broadsign-name";
        public static string RequestDefaultPCName = "request-default-pcname";

        //Network Requests
        public static string NetworkMessageID = "network";

        /// <summary>
        /// NetworkRequest matches against these three.
        /// </summary>
        public static string RequestNetworkStatusMessageID = "request-network-status";
        public static string RequestLocalIPMessageID = "request-local-ip";
        public static string RequestExternalIPMessageID = "request-external-ip";

        //Config Requests
        public static string ConfigMessageID = "config";

        public static string RequestWebServerRootMessageID = "request-config-webserver-root";
        public static string RequestWebServerAPIMessageID = "request-config-webserver-api";
        public static string RequestWebServerRoot2MessageID = "request-config-webserver-root2";
        public static string RequestWebServerAPI2MessageID = "request-config-webserver-api2";
        public static string RequestAPIPathMessageID = "request-config-api-path";
        public static string RequestJobsURLMessageID = "request-config-jobs-url";
        public static string RequestComponentsURLMessageID = "request-config-components-url";
        public static string RequestComponentsPathMessageID = "request-config-component-api";
        public static string RequestJobIntervalMessageID = "request-config-job-interval";
        public static string RequestAgentAppNameMessageID = "agent-app-name";
        public static string RequestTaskbarStartupStatusMessageID = "request-taskbar-start";
        public static string RequestTaskbarStartupUpdateMessageID = "update-taskbar-start";
        public static string RequestScreenshotIntervalMessageID = "request-screenshot-interval";
        public static string RequestScreenshotIntervalUpdateMessageID = "update-screenshot-interval";

        public static string RequestRS232SerialPortUpdateMessageID = "update-rs232-serial-port";
        public static string RequestRS232IPAddressUpdateMessageID = "update-rs232-ip";
        public static string RequestRS232SerialPortMessageID = "request-rs232-serial-port";
        public static string RequestRS232IPAddressMessageID = "request-rs232-ip";

        public static string RequestRS232IPPortMessageID = "request-rs232-ip-port";
        public static string RequestRS232IPPortUpdateMessageID = "update-rs232-ip-port";

        public static string RequestRS232ActiveInterfaceMessageID = "request-rs232-active-interface";
        public static string RequestRS232UpdateInterfaceMessageID = "update-rs232-active-interface";
        public static string RequestConfigSaveMessageID = "request-config-save";

        public static string RequestLinuxGraphicalSudoCommandID = "request-linux-gui-sudo";

        //Interface Requests
        public static string InterfaceMessageID = "interface";

        public static string TaskbarStateMessageID = "request-taskbar-state";
        public static string ScreenshotTriggerMessageID = "request-screenshot";

        //RGB Requests
        public static string RGBTriggerMessageID = "request-rgb";

        /// <summary>
        /// Holds the same string as RGBTriggerMessageID.
        /// </summary>
        public static string RGBResponseMessageID = "request-rgb";

        //Unity Command Request
        public static string UnityCommandMessageID = "unity-commmand";

        //Log Requests
        public static string LogMessageID = "log";

        public static string LogOutputGUIMessageID = "log-output-gui";

        //Registry Requests
        public static string RegistryMessageID = "registry";

        public static string AgentStartupRegistryMessageID = "agent-startup-registry";
        public static string LocalUserStartupRegistryMessageID = "local-user-startup-registry";

        //Registration Requests
        public static string RegistrationMessageID = "registration";

        public static string RequestRegistrationStatusMessageID = "request-registration-status";
        public static string RequestRegistrationMessageMessageID = "request-registration-message";
        public static string RequestRefreshRegistrationStatusMessageID = "refresh-registration-status";

        public static string PluginsMessageID = "plugins";
        public static string RequestAvailablePluginsMessageID = "request-plugins-available";
        public static string RequestPluginUpdateMessageID = "request-plugins-update";
        public static string RequestPluginDeleteMessageID = "request-plugins-delete";

        //Verbose Messages
        public static string VerboseMessageID = "verbose";
        /// <summary>
        /// VerboseRequest compares these against the first message element. The two values differ,
        /// so at most one branch can match.
        /// </summary>
        public static string RequestDisableVerboseMessageID = "request-verbose-disable";
        public static string RequestEnableVerboseMessageID = "request-verbose-enable";
    }
}
