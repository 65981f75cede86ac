using System;
using RS232_Display_Controller.Classes;
using Unity_Lite_Service.Classes.ControlBoard;
using Unity_Lite_Service.Classes.Extensions;
using Unity_Lite_Service.Classes.SocketCommunicator.Local_Server;

namespace Unity_Lite_Service
{
    /// <summary>
    /// Creates every part of the service once, on the first getInstance, and holds them.
    /// </summary>
    public class UnityController
    {
        private static UnityController instance;
        private static readonly object instanceLock = new object();

        public static Config Config;
        public static CommandManager CommandManager;
        public static PluginManager PluginManager;
        public static RS232Interface RS232Interface;
        public static FeedManager FeedManager;
        public static Extensions Extensions;
        public static UnitInfo UnitInfo;
        public static RegistryUtils RegistryUtils;

        public Enum OS;

        private UnityController()
        {
            if (Common.IsWindows) OS = Common.OS_Type.windows;
            else if (Environment.OSVersion.Platform == PlatformID.MacOSX || System.IO.Directory.Exists("/System/Library/CoreServices")) OS = Common.OS_Type.mac;
            else OS = Common.OS_Type.linux;
        }

        public static UnityController getInstance()
        {
            lock (instanceLock)
            {
                if (instance == null)
                {
                    instance = new UnityController();
                    instance.Start();
                }
                return instance;
            }
        }

        private void Start()
        {
            Log.WriteToLog("Unity Service starting ...", Log.LogType.INFO);
            Config = new Config();
            UnitInfo = new UnitInfo();
            RegistryUtils = new RegistryUtils();
            Extensions = new Extensions();
            CommandManager = new CommandManager();
            PluginManager = new PluginManager();
            PluginManager.RunEnabledPlugins();
            RS232Interface = new RS232Interface();
            FeedManager = new FeedManager();
            try
            {
                new LocalServer(Config.ConfigBase.LocalServicePort);
            }
            catch (Exception ex)
            {
                Log.WriteException(ex, "Unable to start the local server");
            }
            new Scripts();
            new Apps();
            new ControlBoardInfo();
            // RSMain works only for a registered unit: it gets the unit id the registration brings.
            CommandManager.ExecuteCommand("post_info register_only", "", "", (success, result, type) =>
                new RSMain(Config.RootDataDirectory, Config.ConfigBase.webServerRoot + "rscommands", UnitInfo.unitInfoStructure.unitId, Config.ConfigBase.mac, 3600, 60, 3600));
            Log.WriteToLog("Unity Service started", Log.LogType.SUCCESS);
        }
    }
}
