using Unity_Common_Lib;

namespace Unity_Lite_Service
{
    class Command_Help : Command
    {
        public Command_Help() : base()
        {
            name = "Get Command Help";
            keyword = "help";
            description = keyword + " - Provides help for all loaded commands";
            tooltip = "Generating help files";
        }

        public override LOG_TYPE Execute(string[] args, out string result, string ext, string replyTo = "")
        {
            result = "\n" + UnityController.CommandManager.GetCommandHelp();
            return LOG_TYPE.INFO;
        }
    }
}
