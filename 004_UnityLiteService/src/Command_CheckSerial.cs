using System;
using Unity_Common_Lib;

namespace Unity_Lite_Service
{
    class Command_CheckSerial : Command
    {
        public Command_CheckSerial()
        {
            name = "Check Serial Connection";
            keyword = "chk_serial";
            description = keyword + " - Checks serial connectivity";
            tooltip = "Checking serial connection";
        }

        public override LOG_TYPE Execute(string[] args, out string result, string ext, string replyTo = "")
        {
            try
            {
                // Any exception from here on is swallowed, and the generic error at the end is
                // returned.
                SerialManager mgr = UnityController.RS232Interface.SerialManager;
                SerialManager.SerialStatus connectionStatus = mgr.CheckSerial();

                // The port name is read once so that both the connected and the failed messages
                // can show it.
                string portName = mgr.GetPortName();
                if (connectionStatus == SerialManager.SerialStatus.CONNECTED)
                {
                    result = "Serial Port Connected on " + portName;
                    return LOG_TYPE.SUCCES;
                }

                if (connectionStatus == SerialManager.SerialStatus.DISCONNECTED)
                {
                    result = "Serial Port failed to Connect on " + portName;
                    return LOG_TYPE.ERROR;
                }

                // Any status other than CONNECTED or DISCONNECTED is reported as disabled in
                // preferences.
                result = @"Serial Port Communication disabled in preferences";
                return LOG_TYPE.INFO;
            }
            catch (Exception ex)
            {//Do nothing.
            }

            result = "Error checking active Serial Port!";
            return LOG_TYPE.ERROR;
        }
    }
}
