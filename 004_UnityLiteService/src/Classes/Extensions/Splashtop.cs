using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using Microsoft.Win32;

namespace Unity_Lite_Service.Classes.Extensions
{
    /// <summary>
    /// The Splashtop remote-access software (Windows only). Every action logs its failures and
    /// returns false instead of throwing.
    /// </summary>
    public class Splashtop
    {
        private const string NAME = "Splashtop";
        private static readonly string[] UninstallKeys =
        {
            @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall",
            @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall"
        };
        private static readonly TimeSpan ServiceTimeout = TimeSpan.FromSeconds(30);
        private const int SetupTimeoutMs = 10 * 60 * 1000;

        /// <summary>
        /// Uninstalls Splashtop, then installs it again from the Splashtop installer (.msi or
        /// .exe) in the apps folder; silent runs the installer without its user interface.
        /// </summary>
        public bool ReinstallSplashtop(bool silent)
        {
            try
            {
                string installer = Directory.Exists(Config.RootAppsDirectory)
                    ? Directory.GetFiles(Config.RootAppsDirectory)
                        .Where(f => Path.GetFileName(f).IndexOf(NAME, StringComparison.OrdinalIgnoreCase) >= 0
                            && (f.EndsWith(".msi", StringComparison.OrdinalIgnoreCase) || f.EndsWith(".exe", StringComparison.OrdinalIgnoreCase)))
                        .OrderBy(f => f).FirstOrDefault()
                    : null;
                if (installer == null)
                {
                    Log.WriteToLog("No Splashtop installer in " + Config.RootAppsDirectory, Log.LogType.ERROR, true);
                    return false;
                }

                UninstallSplashtop();

                bool installed = installer.EndsWith(".msi", StringComparison.OrdinalIgnoreCase)
                    ? Run("msiexec.exe", "/i \"" + installer + "\"" + (silent ? " /qn /norestart" : ""))
                    : Run(installer, silent ? "/s" : "");
                Log.WriteToLog(installed ? "Splashtop installed from " + installer : "Splashtop install failed: " + installer,
                    installed ? Log.LogType.SUCCESS : Log.LogType.ERROR, true);
                return installed;
            }
            catch (Exception ex)
            {
                Log.WriteException(ex, "Unable to reinstall Splashtop");
            }
            return false;
        }

        /// <summary>
        /// Runs the uninstaller of every program called Splashtop in the registry's Uninstall
        /// keys: MSI products quietly by their product code, others by their (quiet) uninstall
        /// command. False when none is found or one fails.
        /// </summary>
        public bool UninstallSplashtop()
        {
            try
            {
                bool found = false, ok = true;
                foreach (string uninstallKey in UninstallKeys)
                {
                    foreach (string product in SubKeyNames(uninstallKey))
                    {
                        string productKey = uninstallKey + @"\" + product;
                        string displayName = RegistryUtils.Read("DisplayName", productKey, Registry.LocalMachine);
                        if (displayName == null || displayName.IndexOf(NAME, StringComparison.OrdinalIgnoreCase) < 0) continue;

                        string command = RegistryUtils.Read("QuietUninstallString", productKey, Registry.LocalMachine)
                            ?? RegistryUtils.Read("UninstallString", productKey, Registry.LocalMachine);
                        if (string.IsNullOrWhiteSpace(command)) continue;

                        found = true;
                        Log.WriteInfo("Uninstalling " + displayName);
                        bool done = command.TrimStart().StartsWith("MsiExec", StringComparison.OrdinalIgnoreCase) && product.StartsWith("{")
                            ? Run("msiexec.exe", "/x " + product + " /qn /norestart")
                            // cmd /c drops the outer quotes and runs the command line as written.
                            : Run("cmd.exe", "/c \"" + command + "\"");
                        ok &= done;
                    }
                }
                if (!found)
                {
                    Log.WriteToLog("Splashtop is not installed", Log.LogType.WARNING, true);
                }
                return found && ok;
            }
            catch (Exception ex)
            {
                Log.WriteException(ex, "Unable to uninstall Splashtop");
            }
            return false;
        }

        /// <summary>
        /// Restarts every Windows service of Splashtop (by service or display name). False when
        /// there is none or one does not come back up.
        /// </summary>
        public bool RestartSplashtop()
        {
            bool found = false, ok = true;
            try
            {
                foreach (ServiceController service in ServiceController.GetServices())
                {
                    using (service)
                    {
                        try
                        {
                            if (service.ServiceName.IndexOf(NAME, StringComparison.OrdinalIgnoreCase) < 0
                                && service.DisplayName.IndexOf(NAME, StringComparison.OrdinalIgnoreCase) < 0) continue;

                            found = true;
                            if (service.Status != ServiceControllerStatus.Stopped)
                            {
                                service.Stop();
                                service.WaitForStatus(ServiceControllerStatus.Stopped, ServiceTimeout);
                            }
                            service.Start();
                            service.WaitForStatus(ServiceControllerStatus.Running, ServiceTimeout);
                            Log.WriteInfo("Restarted service " + service.ServiceName);
                        }
                        catch (Exception ex)
                        {
                            ok = false;
                            Log.WriteException(ex, "Unable to restart service " + service.ServiceName);
                        }
                    }
                }
                if (!found)
                {
                    Log.WriteToLog("No Splashtop service found", Log.LogType.WARNING, true);
                }
            }
            catch (Exception ex)
            {
                Log.WriteException(ex, "Unable to restart Splashtop");
                ok = false;
            }
            return found && ok;
        }

        private static IEnumerable<string> SubKeyNames(string path)
        {
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(path))
                {
                    if (key != null) return key.GetSubKeyNames();
                }
            }
            catch (Exception ex)
            {
                Log.WriteException(ex, "Unable to list registry key " + path);
            }
            return new string[0];
        }

        /// <summary>
        /// Runs file hidden and waits for it; true on exit code 0 or 3010 (done, reboot needed).
        /// </summary>
        private static bool Run(string file, string args)
        {
            try
            {
                using (Process process = new Process())
                {
                    process.StartInfo.FileName = file;
                    process.StartInfo.Arguments = args;
                    process.StartInfo.UseShellExecute = false;
                    process.StartInfo.CreateNoWindow = true;
                    process.Start();
                    if (!process.WaitForExit(SetupTimeoutMs))
                    {
                        Log.WriteToLog(file + " " + args + " did not finish in time", Log.LogType.ERROR, true);
                        return false;
                    }
                    if (process.ExitCode == 0 || process.ExitCode == 3010) return true;
                    Log.WriteToLog(file + " " + args + " ended with code " + process.ExitCode, Log.LogType.ERROR, true);
                }
            }
            catch (Exception ex)
            {
                Log.WriteException(ex, "Unable to run " + file);
            }
            return false;
        }
    }
}
