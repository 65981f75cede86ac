using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Unity.Plugins;
using Unity_Common_Lib;

namespace Unity_Lite_Service
{
    public class Command_Plugin : Command
    {
        public Command_Plugin()
        {
            name = "Plugin Manager";
            keyword = "plugin";
            description = this.keyword + " install/uninstall plugin-name";
            tooltip = "Installing/Uninstalling plugin";
        }

        public override LOG_TYPE Execute(string[] args, out string result, string ext, string replyTo = "")
        {
            //Ensure Plugin Dir Exists. 
            if (!Directory.Exists(PluginManager.PLUGIN_STORE_PATH)) Directory.CreateDirectory(PluginManager.PLUGIN_STORE_PATH);

            if (args[0].Equals("install", StringComparison.OrdinalIgnoreCase))
            {
                if (Directory.Exists(PluginManager.PLUGIN_STORE_PATH))
                {
                    //Download the PluginDef file from our Plugin Repository
                    string pluginDef = WebUtils.postForResponse(new Uri(WebUtils.PluginURL + args[1] + ".plugin"), null, false);

                    //Get the PLugins individual files to download. 
                    PluginDef pDef = PluginDef.BuildFromJSON(pluginDef);
                    List<string> files = new List<string>();

                    PluginIteration lastPDef = pDef.Iterations.Last();

                    //Add the BasePath file
                    files.Add(lastPDef.BasePath);

                    foreach (PluginDependency pDependency in lastPDef.Dependencies)
                    {
                        files.Add(pDependency.Path);
                    }

                    foreach (string file in files)
                    {
                        //Download these files.
                        string downloadResult;
                        LOG_TYPE res;
                        string filepath = WebUtils.PluginURL + file;
                        string command = UnityController.CommandManager.GetCommandKeyword(typeof(Command_DownloadFile)) + " " + filepath + " END";
                        UnityController.CommandManager.ExecuteBlockingCommand(command, out downloadResult, out res, replyTo, "");

                        string pluginFile = Path.GetFileName(file);
                        if (res == LOG_TYPE.SUCCESS)
                        {
                            if (File.Exists(PluginManager.PLUGIN_STORE_PATH + pluginFile))
                            {
                                File.Delete(PluginManager.PLUGIN_STORE_PATH + pluginFile);
                            }
                            File.Move(Config.RootDownloadsDirectory + pluginFile, PluginManager.PLUGIN_STORE_PATH + pluginFile);
                        }
                        else
                        {
                            result = "There was a problem downloading required file: " + pluginFile + "\n" + downloadResult;
                            return LOG_TYPE.FAIL;
                        }
                    }


                    //Turn them into a valid Assembly
                    UnityController.PluginManager.ReloadPlugins(false);

                    result = "Plugin Installed Successfully! Restarting now.";
                    return LOG_TYPE.SUCCESS;
                }
                else
                {
                    result = "Failed to create plugin directory";
                    return LOG_TYPE.FAIL;
                }

            }
            else if (args[0].Equals("uninstall", StringComparison.OrdinalIgnoreCase))
            {
                Log.WriteToLog("Uninstalling Plugin", Log.LogType.INFO, true);
                Log.WriteToLog("Uninstalling Plugin: "+ args[1], Log.LogType.INFO, true);
                UnityController.PluginManager.DeletePlugin(args[1]);
            } else if (args[0].Equals("enable", StringComparison.OrdinalIgnoreCase))
            {
                UnityController.PluginManager.UpdateStatusPlugin(args[1], true);
                PluginsSend.SendLoadedPluginsList(null, true);

            } else if (args[0].Equals("disable", StringComparison.OrdinalIgnoreCase))
            {
                UnityController.PluginManager.UpdateStatusPlugin(args[1], false);
                PluginsSend.SendLoadedPluginsList(null, true);
            }
            else
            {
                result = "Error executing plugin command!";
                return LOG_TYPE.FAIL;
            }

            result = "Plugin " + args[0] + " done: " + args[1];
            return LOG_TYPE.SUCCESS;
        }
    }
}
