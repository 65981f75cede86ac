using System;
using Unity_Common_Lib;

namespace Unity_Lite_Service
{
    public class Command_DeleteReg : Command
    {
        public Command_DeleteReg()
        {
            name = "Delete Registry Value";
            keyword = "del_reg";
            description = keyword + " key - Deletes the passed registry key";
            tooltip = "Deleting Registry key";
        }

        /// <summary>
        /// Non-Windows hosts, a missing key argument, a failed delete and any exception all end in
        /// the same error result.
        /// </summary>
        public override LOG_TYPE Execute(string[] args, out string result, string ext, string replyTo = "")
        {
            try
            {
                if (Common.IsWindows)
                {
                    RegistryUtils utils = new RegistryUtils();
                    // Only a true return from DeleteKey counts as success.
                    if (utils.DeleteKey(args[0]))
                    {
                        result = "Successfully deleted KEY: " + args[0];
                        return LOG_TYPE.SUCCES;
                    }

                }
            }
            catch (Exception ex)
            {//Do nothing.
            }

            result = "Error deleting registry key.";
            return LOG_TYPE.ERROR;
        }
    }
}
