using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Net.NetworkInformation;
using Unity_Common_Lib;
using Unity_Lite_Service;

namespace Unity_Lite_Service
{
    /// <summary>
    /// Holds no state and no behaviour. The constructor is empty.
    /// </summary>
    public class Scheduler
    {
        public Scheduler()
        {
            
        }      
    }
}
