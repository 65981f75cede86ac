using System;

namespace Unity_Lite_Service
{
    class Command_Socket : Command
    {
        /// <summary>
        /// Class that runs a socket array (Used to run One off socket commands)
        /// </summary>
        public Command_Socket() : base()
        {
            name = "Write Socket Command.";
            keyword = "socket";
            description = keyword + " [ip] [port] [message] - Writes a socket message to the stated IP + Port. ";
            tooltip = "Writing socket command";
        }

        /// <summary>
        /// Exceutes the message in the same thread 
        /// </summary>
        /// <returns></returns>
        public static Unity_Common_Lib.LOG_TYPE ExecuteNoThread(string[] args, out string result)
        {
            Command_Socket CS = new Command_Socket();

            return CS.Execute(args, out result, "", "");
        }

        public override Unity_Common_Lib.LOG_TYPE Execute(string[] args, out string result, string ext, string replyTo = "")
        {
            bool success = false;
            string response = "";
            try
            {
                if (args.Length > 2)
                {
                    Log.WriteToLog("Sending a Socket Command to: " + args[0], Log.LogType.WARNING);
                    bool Err;
                    response = SynchronousSocketClient.SendSocketMessage(args[0], Convert.ToInt32(args[1]), args[2], out Err);

                    if (response != "" && !Err)
                    {
                        success = true;
                    }
                }
            }
            catch (Exception) { }


            if (success)
            {
                result = response;
                return Unity_Common_Lib.LOG_TYPE.SUCCESS;
            }
            else
            {            
                result = response;
                return Unity_Common_Lib.LOG_TYPE.ERROR;
            }
        }
    }
}
