using System;

namespace Unity_Lite_Service
{
    /// <summary>
    /// Holds no state, and constructing it has no effect.
    /// </summary>
    public class Scripts
    {
        public Scripts()
        {
            try
            {
            }
            catch (Exception ex)
            {
                Log.WriteToLog("Scripts() ERR: " + ex.Message, Log.LogType.ERROR, true);
            }
        }
    }
}
