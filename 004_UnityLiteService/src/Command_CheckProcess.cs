using System.Diagnostics;
using Unity_Common_Lib;

namespace Unity_Lite_Service
{
    class Command_CheckProcess : Command
    {
        public Command_CheckProcess()
        {
            name = "Check If Process Is Running";
            keyword = "chk_process";
            description = keyword + " - Checks if the process is currently running";
            tooltip = "Looking for running process";
        }

        public override LOG_TYPE Execute(string[] args, out string result, string ext, string replyTo = "")
        {
            if (args.Length > 0)
            {
                // The name is matched without the .exe extension, so "notepad" matches but
                // "notepad.exe" does not.
                Process[] processes = Process.GetProcessesByName(args[0]);
                if (processes.Length == 0)
                {
                    result = "Process " + args[0] + " is not running";
                    // Running and not running both return INFO, so callers must read the text to
                    // tell them apart.
                    return LOG_TYPE.INFO;
                }

                result = "Process " + args[0] +" is running";
                return LOG_TYPE.INFO;
            }

            result = "Missing process name argument";
            return LOG_TYPE.WARNING;
        }
    }
}
