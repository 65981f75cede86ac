using System;
using System.Threading;

namespace Unity_Lite_Service
{
    public class Command_Restart : Command
    {

        public Command_Restart() : base()
        {
            name = "Restart Unity";
            keyword = "restart_unity";
            description = keyword + " - Restarts Unity";
            tooltip = "Restarting Unity";
        }

        public override Unity_Common_Lib.LOG_TYPE Execute(string[] args, out string result, string ext, string replyTo = "")
        {
            try
            {
                Timer waiting = new Timer(restartCallback, null, 5000, -1);
                result = "Restarting Unity After 5 seconds.";
                return Unity_Common_Lib.LOG_TYPE.SUCCESS;
            }
            catch (Exception) { }

            result = "Unable to restart Unity!";
            return Unity_Common_Lib.LOG_TYPE.ERROR;
        }

        private void restartCallback(object param)
        {
            try
            {
                
                Environment.Exit(0);
            }
            catch (Exception ex)
            {
                Log.WriteToLog("Unable to Restart PC: " + ex.Message, Log.LogType.ERROR);
            }
            
        }
    }
}
