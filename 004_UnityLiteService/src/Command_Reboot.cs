using System;
using System.Threading;
using System.Management;
using System.Management.Automation;

namespace Unity_Lite_Service
{
    public class Command_Reboot : Command
    {
        public Command_Reboot() : base()
        {
          
            name = "Reboot PC";
            keyword = "sys_reboot";
            description = keyword + " - Reboots the PC";
            tooltip = "Rebooting PC";
            script = "reboot.sh";
        }

        public override Unity_Common_Lib.LOG_TYPE Execute(string[] args, out string result, string ext, string replyTo = "")
        {
            try
            {
                Log.WriteToLog("Rebooting System After 5 seconds", Log.LogType.INFO);

                Timer waiting = new Timer(restartCallback, null, 5000, -1);
                result = "Restarting PC After 5 seconds.";
                return Unity_Common_Lib.LOG_TYPE.SUCCESS;
            }
            catch (Exception) { }

            result = "Unable to restart PC!";
            return Unity_Common_Lib.LOG_TYPE.ERROR;
        }

        private void restartCallback(object param)
        {
            try
            {
                Enum os = UnityController.getInstance().OS;
                if (os is Common.OS_Type)
                {
                    switch ((Common.OS_Type)os)
                    {
                        case Common.OS_Type.windows:
                            Log.WriteInfo("Rebooting System ...");
                            System.Diagnostics.Process.Start("shutdown.exe", "-r -f -t 2");

                            break;

                        case Common.OS_Type.mac:
                            Log.WriteInfo("Rebooting System ...");
                            Processes.ExecuteBashScriptWithResponse("reboot", "");
                            break;

                        case Common.OS_Type.linux:
                            Log.WriteInfo("Rebooting System ...");
                            Processes.ExecuteBashScriptWithResponse("reboot", "");

                            break;

                    }
                }
            }
            catch (Exception ex)
            {

                Log.WriteException(ex, "Unable to Restart PC...");
            }

        }
    }
}
