using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace Unity_Lite_Service
{
    /// <summary>
    /// Downloads the files of a specified plugin
    ///                  and moves them into the plugin store.
    /// </summary>
    public class Command_InstallPlugin : Command
    {
        public Command_InstallPlugin() : base()
        {
            name = "Install Plugin";
            keyword = "install";
            description = keyword + " - Downloads and installs a specified plugin";
            tooltip = "Installing plugin";
        }

        public override Unity_Common_Lib.LOG_TYPE Execute(string[] args, out string result, string ext, string replyTo = "")
        {
            if (!Directory.Exists(PluginManager.PLUGIN_STORE_PATH))
                Directory.CreateDirectory(PluginManager.PLUGIN_STORE_PATH);
            if (Directory.Exists(PluginManager.PLUGIN_STORE_PATH))
            {
                string pluginDefJSON = WebUtils.postForResponse(new Uri(WebUtils.PluginURL?.ToString() + args[0] + ".plugin"), null, false, 0);
                Unity.Plugins.PluginDef def = Unity.Plugins.PluginDef.BuildFromJSON(pluginDefJSON);
                var filesToDownload = new List<string>();
                var iteration = def.Iterations.Last();
                filesToDownload.Add(iteration.BasePath);
                foreach (var dependancy in iteration.Dependencies)
                {
                    filesToDownload.Add(dependancy.Path);
                }
                foreach (var fileURL in filesToDownload)
                {
                    string downloadOutput;
                    Unity_Common_Lib.LOG_TYPE downloadType;
                    var fullFileURL = WebUtils.PluginURL?.ToString() + fileURL;
                    var downloadCommand =
                        UnityController.CommandManager.GetCommandKeyword(typeof(Command_DownloadFile)) + " " +
                        fullFileURL +
                        " END";
                    UnityController.CommandManager.ExecuteBlockingCommand(downloadCommand, out downloadOutput, out downloadType, replyTo);
                    var fileName = Path.GetFileName(fileURL);
                    if (downloadType == Unity_Common_Lib.LOG_TYPE.OPERATION_SUCCESS)
                    {
                        if (File.Exists(PluginManager.PLUGIN_STORE_PATH + fileName))
                        {
                            File.Delete(PluginManager.PLUGIN_STORE_PATH + fileName);
                        }
                        File.Move(Config.RootDownloadsDirectory + fileName, PluginManager.PLUGIN_STORE_PATH + fileName);
                    }
                    else
                    {
                        result = "There was a problem downloading required file: " + fileName + "\n" + downloadOutput;
                        return Unity_Common_Lib.LOG_TYPE.OPERATION_FAILURE;
                    }
                }
                UnityController.PluginManager.ReloadPlugins(false);
                result = "Plugin Installed Successfully! Restarting now.";
                return Unity_Common_Lib.LOG_TYPE.OPERATION_SUCCESS;
            }
            else
            {
                result = "Failed to create plugin directory";
                return Unity_Common_Lib.LOG_TYPE.OPERATION_FAILURE;
            }
        }
    }
}
