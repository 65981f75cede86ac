using Unity_Common_Lib;

namespace Unity_Lite_Service
{
    class Command_CheckNetwork : Command
    {
        public Command_CheckNetwork()
        {
            name = "Check Network Connection";
            keyword = "chk_network";
            description = keyword + " - Checks network connectivity";
            tooltip = "Checking network connection";
        }

        /// <summary>
        /// Takes no arguments. Returns SUCCES only when WebUtils.CheckInternetConnection returns
        /// true, otherwise ERROR.
        /// </summary>
        public override LOG_TYPE Execute(string[] args, out string result, string ext, string replyTo = "")
        {
            if (WebUtils.CheckInternetConnection())
            {
                result = "Network Connection OK!";
                return LOG_TYPE.SUCCES;
            }

            result = "Network Connection Lost!";
            return LOG_TYPE.ERROR;
        }
    }
}
