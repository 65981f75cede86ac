using System;
using System.Reflection;
using System.IO;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Linq;
using Unity_Common_Lib;
using System.Windows.Forms;

namespace Unity_Lite_Service
{
    public class PluginManager : IPluginManager, IDisposable
    {
        // Logging
        LogDelegate logDelegate = null;
        // Locations we will use for plugins
        public static readonly String PLUGIN_STORE_PATH = Config.RootPluginsDirectory;
        public static readonly String PLUGIN_CACHE_PATH = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "cache");
        /// <summary>
        /// Plain concatenation, so RootDataDirectory must end with a path separator.
        /// </summary>
        public static string PluginDataFilePath = Config.RootDataDirectory + "plugins.json";
        // Set the initial plugin prefix, this can be changed
        public static String PLUGINS_PREFIX = "Plugins_";
        // List of plugins
        private List<PluginData> plugins = new List<PluginData>();
        // List of loaded plugins
        private List<IPlugin> loadedPlugins = new List<IPlugin>();
        // Plugins that subscribe and are interested in commands.
        private List<IPlugin> pluginsInterestedInCommands = new List<IPlugin>();
        // Path for this process.
        private String pluginPath = PLUGIN_STORE_PATH;
        private String cachePath = PLUGIN_CACHE_PATH;

        /// <summary>
        /// The logging delegate must exist before loadPlugins, because each plugin receives it in
        /// init.
        /// </summary>
        public PluginManager()
        {
            try 
            {
                // Create the Plugins directory if it doesn't exist.
                if (!Directory.Exists(PLUGIN_STORE_PATH)) {
                    Directory.CreateDirectory(PLUGIN_STORE_PATH);
                }

                // Setup the logging delegate
                logDelegate = new LogDelegate(Log);
                // Load the plugins
                loadPlugins();
            }
            catch (Exception e)
            {
                Unity_Lite_Service.Log.WriteToLog("Plugin Manager ERR: " + e.Message, Unity_Lite_Service.Log.LogType.ERROR, true);
            }
        }

        // Log function just in case plugins want to use it.
        private void Log(String message, LOG_TYPE type)
        {
            try
            {
                Unity_Lite_Service.Log.LogType logType = type == LOG_TYPE.WARNING ? Unity_Lite_Service.Log.LogType.WARNING
                    : type == LOG_TYPE.ERROR || type == LOG_TYPE.FAIL ? Unity_Lite_Service.Log.LogType.ERROR
                    : type == LOG_TYPE.SUCCESS ? Unity_Lite_Service.Log.LogType.SUCCESS : Unity_Lite_Service.Log.LogType.INFO;
                Unity_Lite_Service.Log.WriteToLog("Plugin Log: " + message, logType, true);
            }
            catch(Exception e)
            {
                Unity_Lite_Service.Log.WriteToLog("Plugin Manager ERR: " + e.Message, Unity_Lite_Service.Log.LogType.ERROR, true);
            }
        }

        // Load all our plugins from the plugin path
        public void loadPlugins()
        {
            try
            {
                // Load the plugin datafile
                List<PluginDataFile> Data = LoadPluginDataFile();

                // Reload the loaded plugins in memory
                loadedPlugins.Clear();

                // Output status.
                Unity_Lite_Service.Log.WriteToLog("Loading Plugins ...", Unity_Lite_Service.Log.LogType.INFO, true);

                // Make sure the directories exist.
                if (!Directory.Exists(pluginPath)) { Directory.CreateDirectory(pluginPath); }
                if (!Directory.Exists(cachePath)) { Directory.CreateDirectory(cachePath); }

                Unity_Lite_Service.Log.WriteToLog("Plugin Root Path: " + pluginPath, Unity_Lite_Service.Log.LogType.INFO, true);

                List<Assembly> pluginAsses = new List<Assembly>();
                // Search the plugin DLLs for classes implementing the "Plugin" interface.
                foreach (string file in Directory.EnumerateFiles(pluginPath, PLUGINS_PREFIX + "*.dll"))
                {
                    Unity_Lite_Service.Log.WriteToLog("Assembly Path: " + file, Unity_Lite_Service.Log.LogType.INFO, true);

                    // Loading from a byte array leaves the DLL file unlocked, so DeletePlugin can
                    // remove it while the service runs. If any one file fails to load, the outer
                    // catch ends the whole load and no plugin is created.
                    Assembly ass = Assembly.Load(File.ReadAllBytes(file));
                    pluginAsses.Add(ass);
                    Unity_Lite_Service.Log.WriteToLog("Plugin Found: " + file, Unity_Lite_Service.Log.LogType.INFO, true);
                }

                Type interfaceType = typeof(IPlugin);
                // GetExportedTypes only yields public types, so a plugin class must be public,
                // concrete and have a parameterless constructor for Activator.CreateInstance.
                IEnumerable<Type> types = pluginAsses.SelectMany(x => x.GetExportedTypes()).Where(x => interfaceType.IsAssignableFrom(x) &&
                        !x.IsInterface && !x.IsAbstract);

                foreach (Type p in types)
                {
                    try
                    {
                        // Create an instance of the plugin type.
                        Unity_Lite_Service.Log.WriteToLog("Loading Plugin: " + p.AssemblyQualifiedName, Unity_Lite_Service.Log.LogType.INFO, true);
                        IPlugin pluginHandler = (IPlugin)Activator.CreateInstance(p);

                        // If the data file was missing or unreadable, Data is null and the lookup
                        // returns false through its catch, so every plugin starts disabled.
                        bool enable = IsPluginEnabledInDataFile(Data, pluginHandler.name);
                        pluginHandler.enabled = enable;

                        // Add the plugin to the loaded list of plugins
                        loadedPlugins.Add(pluginHandler);

                        // Init this plugin.
                        pluginHandler.init(this, logDelegate);

                        Unity_Lite_Service.Log.WriteToLog("Loaded Plugin: " + pluginHandler.name, Unity_Lite_Service.Log.LogType.SUCCESS, true);
                    }
                    catch (Exception e)
                    {
                        Unity_Lite_Service.Log.WriteToLog("Error loading Plugins: " + e.Message, Unity_Lite_Service.Log.LogType.INFO, true);
                    }
                }

                // Save plugin file.
                SavePlugins();

                RunEnabledPlugins();
            }
            catch(Exception e)
            {
                Unity_Lite_Service.Log.WriteToLog("Error loading Plugins: " + e.Message, Unity_Lite_Service.Log.LogType.INFO, true);
            }
        }

        public void RunEnabledPlugins()
        {
            try
            {
                foreach (IPlugin p in loadedPlugins)
                {
                    // This reads the in-memory flag set from the data file, not the file itself.
                    // An exception from one execute is logged, and later plugins still run.
                    bool enabled = IsPluginEnabled(p.name);

                    Unity_Lite_Service.Log.WriteToLog("enabled: " + enabled.ToString(), Unity_Lite_Service.Log.LogType.INFO, true);

                    if (enabled)
                    {
                        p.enabled = true;
                        try
                        {
                            p.execute();
                        }
                        catch (Exception e)
                        {
                            Unity_Lite_Service.Log.WriteToLog("Error running plugin " + p.name + ": " + e.Message, Unity_Lite_Service.Log.LogType.ERROR, true);
                        }
                    }
                }
            }
            catch(Exception e)
            {
                Unity_Lite_Service.Log.WriteToLog("Error running plugins: " + e.Message, Unity_Lite_Service.Log.LogType.ERROR, true);
            }
        }

        public void EnablePlugin(IPlugin plugin)
        {
            try
            {
                
                // Guards against calling execute twice on a plugin that is already running.
                if (!IsPluginEnabled(plugin.name))
                {
                    Unity_Lite_Service.Log.WriteToLog("Enabling Plugin: " + plugin.name, Unity_Lite_Service.Log.LogType.WARNING, true);
                    plugin.enabled = true;
                    plugin.execute();
                }
                
            }
            catch (Exception e)
            {
                Unity_Lite_Service.Log.WriteToLog("Error enabling plugins: " + e.Message, Unity_Lite_Service.Log.LogType.ERROR, true);
            }
        }

        public void DisableAllPlugins()
        {
            try
            {
                foreach (IPlugin ip in loadedPlugins)
                {
                    DisablePlugin(ip);
                }
            }
            catch (Exception e)
            {
                Unity_Lite_Service.Log.WriteToLog("Error disabling all plugins: " + e.Message, Unity_Lite_Service.Log.LogType.ERROR, true);
            }
        }

        /// <summary>
        /// This has no enabled check, so dispose runs on every call. A null plugin ends in the
        /// catch after logging.
        /// </summary>
        public void DisablePlugin(IPlugin plugin)
        {
            try
            {
                Unity_Lite_Service.Log.WriteToLog("Deactivated Plugin: " + plugin.name, Unity_Lite_Service.Log.LogType.WARNING, true);
                plugin.enabled = false;
                plugin.dispose(this);
            }
            catch (Exception e)
            {
                Unity_Lite_Service.Log.WriteToLog("Error disabling plugin: " + e.Message, Unity_Lite_Service.Log.LogType.ERROR, true);
            }
        }

        public IPlugin GetPluginByName(String name)
        {
            IPlugin returnPlugin = null;
            try
            {
                foreach (IPlugin plugin in loadedPlugins)
                {
                    // Name match is case-sensitive here but case-insensitive in IsPluginEnabled
                    // and IsPluginLoaded. Returns null when nothing matches.
                    if (plugin.name.Equals(name))
                        return plugin;
                }
            }
            catch (Exception e)
            {
                Unity_Lite_Service.Log.WriteToLog("Unable to get Plugin by Name: " + e.Message, Unity_Lite_Service.Log.LogType.ERROR, true);
            }

            return returnPlugin;
        }

        /// <summary>
        /// Returns the live list, so callers that change it change the manager's state.
        /// </summary>
        public List<IPlugin> GetLoadedPlugins()
        {
            return loadedPlugins;
        }

        public String executeCommand(String commandString)
        {
            try
            {
                // Splits on single spaces, so "a  b" gives "a", "", "b".
                String[] command = commandString.Split(' ');
                String returnString = null;
                // A plugin registered twice is asked twice, because RegisterCommandInterest does
                // not check for duplicates.
                foreach (IPlugin p in pluginsInterestedInCommands)
                {
                    if (p.enabled)
                    {
                        String retString = p.executeCommand(command);
                        if (retString != null)
                        {
                            if (returnString == null)
                            {
                                returnString = "\n" + retString;
                            }
                            else
                            {
                                returnString = returnString + "\n" + retString;
                            }
                        }
                    }
                }
                // Null when no enabled plugin answered. Otherwise every answer sits on its own
                // line after a leading newline: answers "x" and "y" give "\nx\ny".
                return returnString;
            }
            catch (Exception e)
            {
                // An empty string, unlike null, marks a failure while dispatching.
                return String.Empty;
            }
        }

        public void RegisterCommandInterest(IPlugin plugin)
        {
            try
            {
                // Duplicates are kept. DeRegisterCommandInterest removes only one occurrence per
                // call.
                pluginsInterestedInCommands.Add(plugin);
            }
            catch (Exception e)
            {
            }
        }

        public void DeRegisterCommandInterest(IPlugin plugin)
        {
            try
            {
                pluginsInterestedInCommands.Remove(plugin);
            }
            catch (Exception e)
            {
            }
        }

        public String GetEnabledPluginsList()
        {
            try
            {
                JArray response = new JArray();

                foreach (IPlugin ip in loadedPlugins)
                {
                    bool en = IsPluginEnabled(ip.name);
                    JObject obj = new JObject();
                    obj.Add("name", ip.name);
                    obj.Add("version", ip.version);
                    // enabled is sent as the string "1" or "0", not as a JSON boolean.
                    obj.Add("enabled", en?"1":"0");

                    response.Add(obj);
                }

                // Carriage returns and line feeds are stripped so the list goes out on one line,
                // including any inside names or versions.
                string retVal = response.ToString().Replace("\r", "").Replace("\n", "");

                return retVal;
            }
            catch (Exception e)
            {
                
            }

            return String.Empty;
        }

        /// <summary>
        /// Checks the in-memory flag on loaded plugins only. An unloaded name is reported as
        /// disabled.
        /// </summary>
        public bool IsPluginEnabled(String name)
        {
            try
            {
                foreach (IPlugin plugin in loadedPlugins)
                {
                    if (plugin.enabled)
                    {
                        if (plugin.name.Equals(name, StringComparison.OrdinalIgnoreCase))
                        {
                            return true;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Unity_Lite_Service.Log.WriteToLog("Error checking if plugin is enabled: " + e.Message, Unity_Lite_Service.Log.LogType.ERROR, true);
            }

            return false;
        }

        /// <summary>
        /// Looks up the stored flag in the data file entries. A null list ends in the catch and
        /// gives false.
        /// </summary>
        public bool IsPluginEnabledInDataFile(List<PluginDataFile> plugins, String name)
        {
            try
            {
                foreach (PluginDataFile plugin in plugins)
                {
                    if (plugin.name.Equals(name, StringComparison.OrdinalIgnoreCase))
                    {
                        if (plugin.enabled)
                        {
                            return true;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Unity_Lite_Service.Log.WriteToLog("Error checking if plugin is enabled: " + e.Message, Unity_Lite_Service.Log.LogType.ERROR, true);
            }

            return false;
        }

        public bool IsPluginLoaded(String name)
        {
            try
            {
                foreach (IPlugin plugin in loadedPlugins)
                {
                    if (plugin.name.Equals(name, StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }
                }
            }
            catch (Exception e)
            {
                Unity_Lite_Service.Log.WriteToLog("Error checking if plugin has been loaded: " + e.Message, Unity_Lite_Service.Log.LogType.ERROR, true);
            }

            return false;
        }

        public void ReloadPlugins(bool fullrefresh)
        {
            try {
                Unity_Lite_Service.Log.WriteToLog("Reloading Plugins ...", Unity_Lite_Service.Log.LogType.WARNING, true);

                if (fullrefresh)
                {
                    // Each loaded plugin is stopped; its DLL stays, so the scan below loads it
                    // again.
                    for (int i = loadedPlugins.Count - 1; i >= 0; --i)
                    {
                        IPlugin entry = loadedPlugins[i];
                        DisablePlugin(entry);
                    }

                    loadedPlugins.Clear();

                    Unity_Lite_Service.Log.WriteToLog("Loaded plugins cleared from memory.", Unity_Lite_Service.Log.LogType.WARNING, true);
                }

                List<Assembly> pluginAsses = new List<Assembly>();
                // Search the plugin DLLs for classes implementing the "Plugin" interface.
                foreach (string file in Directory.EnumerateFiles(pluginPath, PLUGINS_PREFIX + "*.dll"))
                {
                    Assembly ass = Assembly.Load(File.ReadAllBytes(file));
                    pluginAsses.Add(ass);
                    Unity_Lite_Service.Log.WriteToLog("Plugin Found: " + file, Unity_Lite_Service.Log.LogType.INFO, true);
                }

                Type interfaceType = typeof(IPlugin);
                IEnumerable<Type> types = pluginAsses.SelectMany(x => x.GetExportedTypes()).Where(x => interfaceType.IsAssignableFrom(x) &&
                        !x.IsInterface && !x.IsAbstract);

                foreach (Type p in types)
                {
                    try
                    {
                        // Create an instance of the plugin type.
                        Unity_Lite_Service.Log.WriteToLog("Loading Plugin: " + p.AssemblyQualifiedName, Unity_Lite_Service.Log.LogType.TRACE, true);
                        IPlugin pluginHandler = (IPlugin)Activator.CreateInstance(p);
                        Unity_Lite_Service.Log.WriteToLog("p: " + pluginHandler.name, Unity_Lite_Service.Log.LogType.INFO, true);
                        // Without a full refresh only names not yet loaded are added. The new
                        // instances are initialised but not enabled or executed here.
                        if (!fullrefresh)
                        {
                            if (!IsPluginLoaded(pluginHandler.name))
                            {
                                // Add the plugin to the loaded list of plugins
                                loadedPlugins.Add(pluginHandler);

                                // Init this plugin.
                                pluginHandler.init(this, logDelegate);

                                Unity_Lite_Service.Log.WriteToLog("Loaded Plugin: " + pluginHandler.name, Unity_Lite_Service.Log.LogType.SUCCESS, true);
                            }
                        }
                        else
                        {
                            // Add the plugin to the loaded list of plugins
                            loadedPlugins.Add(pluginHandler);

                            // Init this plugin.
                            pluginHandler.init(this, logDelegate);

                            Unity_Lite_Service.Log.WriteToLog("Loaded Plugin: " + pluginHandler.name, Unity_Lite_Service.Log.LogType.SUCCESS, true);
                        }
                    }
                    catch (Exception e)
                    {
                        Unity_Lite_Service.Log.WriteToLog("Error loading Plugins: " + e.Message, Unity_Lite_Service.Log.LogType.INFO, true);
                    }
                }

                // Save plugin file.
                SavePlugins();
                // Sends the refreshed list to local clients after the file is saved.
                PluginsSend.SendLoadedPluginsList(null, true);

                Unity_Lite_Service.Log.WriteToLog("Reloaded Plugins!", Unity_Lite_Service.Log.LogType.INFO, true);
            }
            catch(Exception e)
            {
                Unity_Lite_Service.Log.WriteToLog("UnabLe to load Plugin: " + e.Message, Unity_Lite_Service.Log.LogType.ERROR, true);
            }
        }

        public void UpdateStatusPlugin(String pluginName, bool status)
        {
            try
            {
                // An unknown or differently cased name changes nothing, but the file is still
                // saved.
                IPlugin plugin = GetPluginByName(pluginName);
                if (plugin != null)
                {
                    if (status)
                    {
                        bool isEnabled = IsPluginEnabled(pluginName);
                        if (!isEnabled)
                        {
                            EnablePlugin(plugin);
                        }
                    }
                    else
                    {
                        bool isEnabled = IsPluginEnabled(pluginName);
                        if (isEnabled)
                        {
                            DisablePlugin(plugin);
                        }
                    }
                }

                SavePlugins();
            }
            catch (Exception)
            {
            }
        }

        public void DeletePlugin(string name)
        {
            try
            {
                // With no plugin of that name, DisablePlugin just logs and Remove(null) does
                // nothing. The DLL path is still built and deleted if it exists.
                IPlugin plugin = GetPluginByName(name);
                DisablePlugin(plugin);
                try
                {
                    loadedPlugins.Remove(GetPluginByName(name));

                }
                catch (Exception)
                {

                }
                // Remove the DLL
                String removefile = Config.RootPluginsDirectory + PLUGINS_PREFIX + name + ".dll";
                Unity_Lite_Service.Log.WriteToLog("Delete Plugin File: " + removefile, Unity_Lite_Service.Log.LogType.ERROR, true);
                if (File.Exists(removefile)) { File.Delete(removefile); }

                SavePlugins();

            }
            catch (Exception)
            {

            }
        }

        public void RegisterGUI(IPlugin plugin, Form form)
        {
            try
            {

            }
            catch (Exception)
            {

            }
        }

        public void DeRegisterGUI(IPlugin plugin, Form form)
        {
            try
            {

            }
            catch (Exception)
            {

            }
        }

        public void SavePlugins()
        {
            try {
                // Serialize it
                String json = JsonConvert.SerializeObject(loadedPlugins, Formatting.Indented);
                Common.SaveDataToFile(json, PluginDataFilePath);
            }
            catch (Exception e)
            {
                Unity_Lite_Service.Log.WriteToLog("Unable to save plugins: " + e.Message, Unity_Lite_Service.Log.LogType.ERROR, true);
            }
        }

        public List<PluginDataFile> LoadPluginDataFile()
        {
            try
            {
                String json = File.ReadAllText(PluginDataFilePath);

                Unity_Lite_Service.Log.WriteToLog("Plugin JSON: " + json, Unity_Lite_Service.Log.LogType.INFO, true);

                // A file containing only "null" deserialises to null, and tmp.Count then throws,
                // so that case also returns null.
                List<PluginDataFile> tmp = JsonConvert.DeserializeObject<List<PluginDataFile>>(json);

                Unity_Lite_Service.Log.WriteToLog("Plugin Loaded Data Count: " + tmp.Count.ToString(), Unity_Lite_Service.Log.LogType.INFO, true);

                return tmp;
            }
            catch (Exception e)
            {

            }

            // Null means missing, unreadable or invalid data. Callers must tolerate it.
            return null;
        }

        public void Dispose()
        {
            try
            {

            }
            catch (Exception) {}
        }

        public void EnableAllPlugins()
        {

        }
    }
}
