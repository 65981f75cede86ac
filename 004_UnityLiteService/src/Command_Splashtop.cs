using System;

namespace Unity_Lite_Service
{
    class Command_Splashtop : Command
    {
        public Command_Splashtop() : base()
        {
            name = "Splashtop Management";
            keyword = "splashtop";
            description = keyword + " [reinstall] [restart] - Reinstall/ Restart splashtop.";
            tooltip = "Reinstall or Restart Splashtop.";
        }

        public override Unity_Common_Lib.LOG_TYPE Execute(string[] args, out string result, string ext, string replyTo = "")
        {
            if (Common.IsWindows)
            {
                if (args[0].Equals("reinstall", StringComparison.OrdinalIgnoreCase))
                {
                    string response = "";
                    Unity_Common_Lib.LOG_TYPE logType = Unity_Common_Lib.LOG_TYPE.SUCCESS;
                    try
                    {
                        UnityController.Extensions.Splashtop.ReinstallSplashtop(true);
                        response = "Reinstalling Splashtop ...";

                    }
                    catch (Exception) { response = "Error Reinstalling Splashtop!"; logType = Unity_Common_Lib.LOG_TYPE.ERROR; }

                    result = response;
                    return logType;
                }
                else if (args[0].Equals("uninstall", StringComparison.OrdinalIgnoreCase))
                {
                    string response = "";
                    Unity_Common_Lib.LOG_TYPE logType = Unity_Common_Lib.LOG_TYPE.SUCCESS;
                    try
                    {
                        UnityController.Extensions.Splashtop.UninstallSplashtop();
                        response = "Uninstalling Splashtop ...";

                    }
                    catch (Exception) { response = "Error Uninstalling Splashtop!"; logType = Unity_Common_Lib.LOG_TYPE.ERROR; }

                    result = response;
                    return logType;
                }
                else if (args[0].Equals("restart", StringComparison.OrdinalIgnoreCase))
                {
                    string response = "";
                    Unity_Common_Lib.LOG_TYPE logType = Unity_Common_Lib.LOG_TYPE.SUCCESS;
                    try
                    {
                        UnityController.Extensions.Splashtop.RestartSplashtop();
                        response = "Restarting Splashtop ...";

                    }
                    catch (Exception) { response = "Error Restarting Splashtop!"; logType = Unity_Common_Lib.LOG_TYPE.ERROR; }

                    result = response;
                    return logType;
                }
                else
                {
                    result = "Invalid Splashtop Parameters given!";
                    return Unity_Common_Lib.LOG_TYPE.ERROR;
                }
            }
            else
            {
                result = "Splashtop not supported on OS!";
                return Unity_Common_Lib.LOG_TYPE.ERROR;
            }



        }
    }
}
