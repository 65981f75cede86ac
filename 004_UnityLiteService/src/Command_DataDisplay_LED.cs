using System;
using Unity_Common_Lib;

namespace Unity_Lite_Service
{
    class Command_DataDisplay_LED : Command
    {
        public Command_DataDisplay_LED()
        {
            name = "Data Display Command";
            keyword = "datadisplay_led";
            description = this.keyword  + " [message] - Send Message to Data Display Plugin.";
            tooltip = "Checking network connection";
        }


        public override LOG_TYPE Execute(string[] args, out string result, string ext, string replyTo = "")
        {
            if (args.Length == 0)
            {
                result = "0Unable to parse data display message!";
                return LOG_TYPE.FAIL;
            } 

            try
            {
                // Get plugin
                IPlugin plugin = UnityController.PluginManager.GetPluginByName("DataDisplay");

                if (plugin != null)
                {

                    Log.WriteToLog("Found Data Display Plugin!", Log.LogType.INFO, true);
                    string r = plugin.executeCommand(args);

                    if (r.Substring(0, 1).Equals("1", StringComparison.OrdinalIgnoreCase))
                    {
                        result = r;
                        return LOG_TYPE.SUCCESS;
                    }
                    else
                    {
                        result = r;
                        return LOG_TYPE.FAIL;
                    }
                }
                else
                {
                    result = "0Unable to Load Data Display Plugin!";
                    return LOG_TYPE.FAIL;
                }
            }
            catch (Exception)
            {
                result = "0No Message specified!";
                return LOG_TYPE.FAIL;
            }
        }
    }
}
