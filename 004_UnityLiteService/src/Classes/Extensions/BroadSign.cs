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
        /// useBroadSignExternalID flag: the prompt of the player's console (127.0.0.1:2323, the
        /// one push talks to) without its closing '$' or '>'; "" when the console is not reached
        /// or shows no prompt.
        /// </summary>
        public string BroadSignName
        {
            get
            {
                try
                {
                    TelnetConnection tc = new TelnetConnection("127.0.0.1", 2323);
                    string s = tc.Read().TrimEnd();
                    s = s.Substring(s.LastIndexOf('\n') + 1).Trim();
                    if (s.EndsWith("$") || s.EndsWith(">"))
                    {
                        return s.Substring(0, s.Length - 1).Trim();
                    }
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
