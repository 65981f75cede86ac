using System;
using Unity_Common_Lib;

namespace Unity_Lite_Service
{
    class Command_ReadReg : Command
    {
        public Command_ReadReg()
        {
            name = "Read Registry Value";
            keyword = "read_reg";
            description = keyword + " key - Reads the value stored in the registry using the passed key";
            tooltip = "Reading from registry";
        }

        /// <summary>
        /// Non-Windows hosts, a missing key argument and any exception all fall through to the
        /// generic read error.
        /// </summary>
        public override LOG_TYPE Execute(string[] args, out string result, string ext, string replyTo = "")
        {
            try
            {
                if (Common.IsWindows)
                {
                    var regutils = new RegistryUtils();
                    var value = regutils.Read(args[0]);
                    // A null value means the key was not found, and it gets its own error message.
                    if (value == null)
                    {
                        result = "Could not find VALUE for KEY: " + args[0];
                        return LOG_TYPE.ERROR;
                    }

                    // A non-string value makes this cast throw, which ends in the generic read
                    // error below.
                    result = (string)value;
                    return LOG_TYPE.INFO;
                }
            }
            catch (Exception ex)
            {//Do nothing.
            }

            result = "Error Reading Registry.";
            return LOG_TYPE.ERROR;
        }
    }
}
