using System;

namespace Unity_Lite_Service.Classes.Extensions
{
    /// <summary>
    /// The BroadSign player on this unit.
    /// </summary>
    public class BroadSign
    {
        /// <summary>
        /// The name of the unit's BroadSign player, sent to the agent beside the
        /// useBroadSignExternalID flag. The service keeps no name of the player's own, so this is
        /// the host name of the PC the player runs on; "" when that cannot be read.
        /// </summary>
        public string BroadSignName
        {
            get
            {
                try
                {
                    return Environment.MachineName;
                }
                catch (Exception ex)
                {
                    Log.WriteException(ex, "Unable to get the BroadSign name");
                }
                return string.Empty;
            }
        }
    }
}
