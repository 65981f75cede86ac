using System;
using Microsoft.Win32;

namespace Unity_Lite_Service
{
    /// <summary>
    /// The start-up mode of an installed service.
    /// </summary>
    public static class ServiceManager
    {
        /// <summary>
        /// "automatic" when the service starts with the system. On Windows, from
        /// HKLM\SYSTEM\CurrentControlSet\Services\(name)\Start: "automatic", "manual", "disabled"
        /// (or "boot" / "system" for drivers). Elsewhere, from systemctl is-enabled: "enabled"
        /// gives "automatic", any other state (disabled, static, masked, ...) is given as it is.
        /// "unknown" when there is no state (no such service, no systemctl).
        /// </summary>
        public static string GetServiceStartupStatus(string serviceName)
        {
            try
            {
                if (Common.IsWindows)
                {
                    string start = RegistryUtils.Read("Start", @"SYSTEM\CurrentControlSet\Services\" + serviceName, Registry.LocalMachine);
                    switch (start)
                    {
                        case "0": return "boot";
                        case "1": return "system";
                        case "2": return "automatic";
                        case "3": return "manual";
                        case "4": return "disabled";
                        default: return "unknown";
                    }
                }

                string answer = Processes.ExecuteProcessWithResponse("systemctl", "is-enabled \"" + serviceName + "\"", "").Message;
                // Only the first line: stderr lines may follow.
                string[] lines = answer.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                answer = lines.Length > 0 ? lines[0].Trim() : "";
                if (answer.Equals("enabled", StringComparison.OrdinalIgnoreCase)) return "automatic";
                // A state is one word (disabled, static, masked, ...); an error message is not.
                return answer == "" || answer.Contains(" ") ? "unknown" : answer;
            }
            catch (Exception ex)
            {
                Log.WriteException(ex, "Unable to get the startup status of service " + serviceName);
            }
            return "unknown";
        }
    }
}
