using System;

namespace Unity_Lite_Service
{
    /// <summary>
    /// Holds the service's SerialManager, set up from the config when created.
    /// </summary>
    public class RS232Interface
    {
        public SerialManager SerialManager;

        public RS232Interface()
        {
            SerialManager = new SerialManager();
            try
            {
                SerialManager.SetUp(false);
            }
            catch (Exception ex)
            {
                Log.WriteException(ex, "Unable to set up RS232 interface");
            }
        }
    }
}
