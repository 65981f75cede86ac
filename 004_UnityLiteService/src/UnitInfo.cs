using System;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace Unity_Lite_Service
{
    /// <summary>
    /// What the service knows about this unit. localip is read once when created; the unit's record
    /// and externalip come with its registration (post_info register_only).
    /// </summary>
    public class UnitInfo
    {
        public UnitInfoStructure unitInfoStructure = new UnitInfoStructure { pcname = Environment.MachineName };
        public string localip = "";
        public string externalip = "";
        public UnitRegistration UnitRegistration = new UnitRegistration();

        public UnitInfo()
        {
            localip = GetLocalIP();
        }

        public string GetDefaultPCName()
        {
            return Environment.MachineName;
        }

        /// <summary>
        /// The first IPv4 address of an interface that is up and not loopback (an interface whose
        /// state the runtime cannot tell is taken only when none is reported up); "" when none.
        /// </summary>
        private static string GetLocalIP()
        {
            try
            {
                string fallback = "";
                foreach (NetworkInterface ni in NetworkInterface.GetAllNetworkInterfaces())
                {
                    if (ni.NetworkInterfaceType == NetworkInterfaceType.Loopback)
                        continue;
                    if (ni.OperationalStatus != OperationalStatus.Up && ni.OperationalStatus != OperationalStatus.Unknown)
                        continue;

                    foreach (UnicastIPAddressInformation addr in ni.GetIPProperties().UnicastAddresses)
                    {
                        if (addr.Address.AddressFamily != AddressFamily.InterNetwork || System.Net.IPAddress.IsLoopback(addr.Address))
                            continue;
                        if (ni.OperationalStatus == OperationalStatus.Up)
                            return addr.Address.ToString();
                        if (fallback == "")
                            fallback = addr.Address.ToString();
                    }
                }
                return fallback;
            }
            catch (Exception ex)
            {
                Log.WriteException(ex, "Unable to read the local IP address");
            }
            return "";
        }
    }
}
