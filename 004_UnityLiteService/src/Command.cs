using Unity_Common_Lib;

namespace Unity_Lite_Service
{
    /// <summary>
    /// One command of the service, run by CommandManager when a line starts with its keyword.
    /// </summary>
    public abstract class Command
    {
        public string name;
        public string keyword;
        public string description;
        public string tooltip;
        public string script;

        public Command()
        {
        }

        public abstract LOG_TYPE Execute(string[] args, out string result, string ext, string replyTo = "");

        /// <summary>
        /// The args from start up to (not including) end, joined by single spaces.
        /// </summary>
        public string ParseArgumentSpaces(string[] args, int start, int end)
        {
            return string.Join(" ", args, start, end - start);
        }
    }
}
