using System;
using System.IO;
using Newtonsoft.Json;
using UnityConfig;

namespace Unity_Lite_Service
{
    /// <summary>
    /// The service's folders and its settings, kept in RootDataDirectory + "config.json"; the
    /// default config.json shipped beside the exe is copied there when it is absent.
    /// </summary>
    public class Config
    {
        public static string RootDataDirectory { get { return ConfigPaths.ServiceDataDirectory; } }
        public static string RootDownloadsDirectory { get { return ConfigPaths.ServiceDownloadsDirectory; } }
        public static string RootPluginsDirectory { get { return ConfigPaths.ServicePluginDirectory; } }
        public static string RootScriptsDirectory { get { return ConfigPaths.ServiceScriptsDirectory; } }
        public static string RootAppsDirectory { get { return ConfigPaths.ServiceRootPath + "apps" + Path.DirectorySeparatorChar; } }
        public static string RootScriptsDirectoryLinux { get { return Path.Combine(Common.GetExecutingDirectoryName(), "scripts", "linux") + Path.DirectorySeparatorChar; } }
        public static string RootScriptsDirectoryMacOS { get { return Path.Combine(Common.GetExecutingDirectoryName(), "scripts", "mac") + Path.DirectorySeparatorChar; } }
        public static string AgentEXEPath { get { return ConfigPaths.AgentInstallatedEXE; } }
        public static string ConfigFilePath { get { return RootDataDirectory + "config.json"; } }

        public ConfigBase ConfigBase { get; set; }

        public Config()
        {
            try
            {
                if (!File.Exists(ConfigFilePath))
                {
                    Directory.CreateDirectory(RootDataDirectory);
                    File.Copy(Path.Combine(Common.GetExecutingDirectoryName(), "config.json"), ConfigFilePath);
                }
                ConfigBase = JsonConvert.DeserializeObject<ConfigBase>(File.ReadAllText(ConfigFilePath));
            }
            catch (Exception ex)
            {
                Log.WriteException(ex, "Unable to load the settings from " + ConfigFilePath);
            }
            if (ConfigBase == null) ConfigBase = new ConfigBase();
        }

        public static string GetAppName()
        {
            return ConfigPaths.AppServiceName;
        }

        public static string GetAgentAppName()
        {
            return ConfigPaths.AppAgentName;
        }

        public void SaveConfigValues()
        {
            Common.SaveDataToFile(JsonConvert.SerializeObject(ConfigBase, Formatting.Indented), ConfigFilePath);
        }
    }
}
