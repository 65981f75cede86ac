using System;
using Unity_Common_Lib;

namespace Unity_Lite_Service
{
    class Command_WriteReg : Command
    {
        public Command_WriteReg()
        {
            name = "Write Registry Value";
            keyword = "write_reg";
            description = keyword + " key value - Writes the value to the registry using the passed key";
            tooltip = "Writing to registry";
        }

        public override LOG_TYPE Execute(string[] args, out string result, string ext, string replyTo = "")
        {
            try
            {
                if (Common.IsWindows)
                {
                    // With exactly three args, args[2] goes to the three-parameter Write. Any
                    // other count uses the two-argument Write, and fewer than two args throws into
                    // the generic error.
                    if (args.Length == 3)
                    {
                        int intval;
                        // A value that parses as Int32 is written through the int overload. "42"
                        // is written as the int 42, while "4.2" or "3000000000" (out of Int32
                        // range) stay strings.
                        bool isint = Int32.TryParse(args[1], out intval);
                        if (isint)
                        {
                            if (new RegistryUtils().Write(args[0], intval, args[2]))
                            {
                                // The message echoes the raw args[1] text, not the parsed number.
                                result = "Successfully written KEY: " + args[0] + ", VALUE: " + args[1];
                                return LOG_TYPE.SUCCES;
                            }
                        }
                        else
                        {
                            RegistryUtils utils = new RegistryUtils();
                            if (utils.Write(args[0], args[1], args[2]))
                            {
                                result = "Successfully written KEY: " + args[0] + ", VALUE: " + args[1];
                                return LOG_TYPE.SUCCES;
                            }
                        }
                    }
                    else
                    {
                        // Args beyond the second are ignored on this path.
                        RegistryUtils utils = new RegistryUtils();
                        if (utils.Write(args[0], args[1]))
                        {
                            result = "Successfully written KEY: " + args[0] + ", VALUE: " + args[1];
                            return LOG_TYPE.SUCCES;
                        }
                    }

                }
            }
            catch (Exception ex)
            {//Do nothing.
            }

            result = "Error writing to registry";
            return LOG_TYPE.ERROR;
        }
    }
}
