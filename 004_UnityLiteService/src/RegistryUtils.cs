using System;
using Microsoft.Win32;

namespace Unity_Lite_Service
{
    /// <summary>
    /// Reads and writes the Windows registry; the callers use it on Windows only. The one-name
    /// forms work on the service's own key, HKLM\SOFTWARE\(CompanyName)\(AppRootName). A key path
    /// may start with a hive (HKLM\, HKCU\, HKU\, HKCR\ or the long HKEY_ names); without one it
    /// is under HKLM. Failures are logged and give null or false, never an exception.
    /// </summary>
    public class RegistryUtils
    {
        /// <summary>
        /// Local user startup data sent by the agent (RegistryRequest); only kept here.
        /// </summary>
        public string regStartupLocalUser;

        private static string DefaultKeyPath
        {
            get { return @"SOFTWARE\" + UnityConfig.ConfigPaths.CompanyName + @"\" + UnityConfig.ConfigPaths.AppRootName; }
        }

        // Service key values (read_reg, write_reg, del_reg)

        /// <summary>
        /// The value called name in the service key, or null when it or the key is missing.
        /// </summary>
        public object Read(string name)
        {
            return ReadLMOrCU(name, DefaultKeyPath, null);
        }

        public bool Write(string name, string value)
        {
            return Write(name, value, DefaultKeyPath);
        }

        /// <summary>
        /// Writes value (REG_SZ) as name in the key at path, creating the key if needed.
        /// </summary>
        public bool Write(string name, string value, string path)
        {
            return SetValue(name, value, RegistryValueKind.String, path);
        }

        /// <summary>
        /// Writes value (REG_DWORD) as name in the key at path, creating the key if needed.
        /// </summary>
        public bool Write(string name, int value, string path)
        {
            return SetValue(name, value, RegistryValueKind.DWord, path);
        }

        /// <summary>
        /// Deletes the value called name from the service key or, when there is no such value,
        /// its subkey called name. False when neither exists.
        /// </summary>
        public bool DeleteKey(string name)
        {
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(DefaultKeyPath, true))
                {
                    if (key == null) return false;
                    if (key.GetValue(name) != null)
                    {
                        key.DeleteValue(name, false);
                        return true;
                    }
                    using (RegistryKey sub = key.OpenSubKey(name))
                    {
                        if (sub == null) return false;
                    }
                    key.DeleteSubKeyTree(name);
                    return true;
                }
            }
            catch (Exception ex)
            {
                Log.WriteToLog("Unable to delete registry key " + name + ": " + ex.Message, Log.LogType.ERROR, true);
            }
            return false;
        }

        // Values of a given key in HKLM, falling back to HKCU, or in HKEY_USERS\user (startup entries)

        /// <summary>
        /// The value called name in the key at path: in HKEY_USERS\user when user is given,
        /// otherwise in HKLM and then HKCU (where WriteLMOrCU falls back to). Null when missing.
        /// </summary>
        public object ReadLMOrCU(string name, string path, string user)
        {
            try
            {
                foreach (RegistryKey hive in Hives(user))
                {
                    using (RegistryKey key = hive.OpenSubKey(KeyPath(path)))
                    {
                        object value = key?.GetValue(name);
                        if (value != null) return value;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteToLog("Unable to read registry value " + name + " in " + path + ": " + ex.Message, Log.LogType.ERROR, true);
            }
            return null;
        }

        /// <summary>
        /// Writes value as name in the key at path: in HKEY_USERS\user when user is given,
        /// otherwise in HKLM, or in HKCU when HKLM cannot be written.
        /// </summary>
        public bool WriteLMOrCU(string name, string value, string path, string user)
        {
            foreach (RegistryKey hive in Hives(user))
            {
                try
                {
                    using (RegistryKey key = hive.CreateSubKey(KeyPath(path)))
                    {
                        key.SetValue(name, value, RegistryValueKind.String);
                        return true;
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteToLog("Unable to write registry value " + name + " in " + hive.Name + @"\" + path + ": " + ex.Message, Log.LogType.ERROR, true);
                }
            }
            return false;
        }

        /// <summary>
        /// Deletes the value called name from the key at path in the same hives as ReadLMOrCU. True when
        /// it was deleted from at least one.
        /// </summary>
        public bool DeleteKey(string name, string path, string user)
        {
            bool deleted = false;
            foreach (RegistryKey hive in Hives(user))
            {
                try
                {
                    using (RegistryKey key = hive.OpenSubKey(KeyPath(path), true))
                    {
                        if (key != null && key.GetValue(name) != null)
                        {
                            key.DeleteValue(name, false);
                            deleted = true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteToLog("Unable to delete registry value " + name + " in " + hive.Name + @"\" + path + ": " + ex.Message, Log.LogType.ERROR, true);
                }
            }
            return deleted;
        }

        // Static reads

        /// <summary>
        /// The value called name in hive\path as text, or null when it is missing.
        /// </summary>
        public static string Read(string name, string path, RegistryKey hive)
        {
            try
            {
                using (RegistryKey key = hive.OpenSubKey(path))
                {
                    return key?.GetValue(name)?.ToString();
                }
            }
            catch (Exception ex)
            {
                Log.WriteToLog("Unable to read registry value " + name + " in " + path + ": " + ex.Message, Log.LogType.ERROR, true);
            }
            return null;
        }

        /// <summary>
        /// The string (REG_SZ) value called name in HKLM\path, or null when it is missing or not
        /// a string.
        /// </summary>
        public static string ReadSZ(string name, string path)
        {
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(path))
                {
                    return key?.GetValue(name) as string;
                }
            }
            catch (Exception ex)
            {
                Log.WriteToLog("Unable to read registry value " + name + " in " + path + ": " + ex.Message, Log.LogType.ERROR, true);
            }
            return null;
        }

        // Helpers

        private bool SetValue(string name, object value, RegistryValueKind kind, string path)
        {
            try
            {
                using (RegistryKey key = HiveOf(path).CreateSubKey(KeyPath(path)))
                {
                    key.SetValue(name, value, kind);
                    return true;
                }
            }
            catch (Exception ex)
            {
                Log.WriteToLog("Unable to write registry value " + name + " in " + path + ": " + ex.Message, Log.LogType.ERROR, true);
            }
            return false;
        }

        /// <summary>
        /// The hives to work in: HKEY_USERS\user when user is given (none when that hive is not
        /// loaded), otherwise HKLM then HKCU.
        /// </summary>
        private static RegistryKey[] Hives(string user)
        {
            if (string.IsNullOrWhiteSpace(user))
            {
                return new RegistryKey[] { Registry.LocalMachine, Registry.CurrentUser };
            }
            try
            {
                RegistryKey userHive = Registry.Users.OpenSubKey(user.Trim(), true);
                if (userHive != null) return new RegistryKey[] { userHive };
                Log.WriteToLog("No registry hive loaded for user " + user, Log.LogType.ERROR, true);
            }
            catch (Exception ex)
            {
                Log.WriteToLog("Unable to open the registry hive of user " + user + ": " + ex.Message, Log.LogType.ERROR, true);
            }
            return new RegistryKey[0];
        }

        private static readonly string[][] HiveNames =
        {
            new[] { "HKLM", "HKEY_LOCAL_MACHINE" },
            new[] { "HKCU", "HKEY_CURRENT_USER" },
            new[] { "HKU", "HKEY_USERS" },
            new[] { "HKCR", "HKEY_CLASSES_ROOT" },
        };

        private static RegistryKey HiveOf(string path)
        {
            switch (HiveIndex(path))
            {
                case 1: return Registry.CurrentUser;
                case 2: return Registry.Users;
                case 3: return Registry.ClassesRoot;
                default: return Registry.LocalMachine;
            }
        }

        /// <summary>
        /// The path without its hive prefix, e.g. "HKCU\Software\X" gives "Software\X".
        /// </summary>
        private static string KeyPath(string path)
        {
            path = (path ?? "").Trim().Trim('\\');
            if (HiveIndex(path) >= 0)
            {
                int slash = path.IndexOf('\\');
                path = slash < 0 ? "" : path.Substring(slash + 1);
            }
            return path;
        }

        private static int HiveIndex(string path)
        {
            string first = (path ?? "").Trim().TrimStart('\\').Split('\\')[0];
            for (int i = 0; i < HiveNames.Length; i++)
            {
                foreach (string hiveName in HiveNames[i])
                {
                    if (first.Equals(hiveName, StringComparison.OrdinalIgnoreCase)) return i;
                }
            }
            return -1;
        }
    }
}
