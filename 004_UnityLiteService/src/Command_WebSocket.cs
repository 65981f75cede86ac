using System;
using Unity_Common_Lib;

namespace Unity_Lite_Service
{
    class Command_WebSocket : Command
    {
        public Command_WebSocket()
        {
            this.name = "Websockets";
            this.keyword = "ws";
            this.description = "";
            this.tooltip = "";
        }
        /// <summary>
        /// Expects "disconnect &lt;replyTo&gt;". It ends live screenshots and the shell session for
        /// that replyTo. It always returns INFO with an empty result, and errors are only logged.
        /// </summary>
        public override LOG_TYPE Execute(string[] args, out string result, string ext, string replyTo = "")
        {
            try
            {
                string action = args[0];

                if (action.Equals("disconnect", StringComparison.OrdinalIgnoreCase))
                {

                    string replTo = args[1];

                    // The outcomes of both commands are ignored through empty callbacks.
                    UnityController.CommandManager.ExecuteCommand("screenshot_live off",
                        replTo,
                        "",
                        delegate (bool success2, string result2, LOG_TYPE type2)
                        {

                        });

                    UnityController.CommandManager.ExecuteCommand("cmd exit",
                        replTo,
                        "",
                        delegate (bool success2, string result2, LOG_TYPE type2)
                        {

                        });
                }
            }
            catch (Exception e)
            {
                Log.WriteToLog("Websocket Error: " + e.Message, Log.LogType.ERROR);
            }
            result = "";

            return LOG_TYPE.INFO;
        }
    }
}
