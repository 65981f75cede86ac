using System;

namespace Unity_Lite_Service
{
    class Command_Taskbar : Command
    {
        public Command_Taskbar() : base()
        {
            name = "Show/Hide the taskbar";
            keyword = "taskbar";
            description = keyword + " on/off - Show (\"on\") or Hide (\"off\") the taskbar";
            tooltip = "Showing/Hiding Taskbar";
        }

        public override Unity_Common_Lib.LOG_TYPE Execute(string[] args, out string result, string ext, string replyTo = "")
        {
            args[0] = args[0].ToLower();

            if (args[0] == "on")
            {
                InterfaceSend.SendTaskbarSetState(null, true, true);
                result = "Taskbar Visible";
                return Unity_Common_Lib.LOG_TYPE.SUCCESS;
            }
            else if (args[0] == "off")
            {
                InterfaceSend.SendTaskbarSetState(null, false, true);
                result = "Taskbar Hidden";
                return Unity_Common_Lib.LOG_TYPE.SUCCESS;
            }
            else
            {
                result = "Unknown parameter. Must be \"on\" or \"off\"";
                return Unity_Common_Lib.LOG_TYPE.WARNING;
            }
        }
    }
}
