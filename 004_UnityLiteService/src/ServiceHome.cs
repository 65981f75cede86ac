using System;
using System.ServiceProcess;

namespace Unity_Lite_Service
{
    public class ServiceHome
    {
        public void Start()
        {
            Console.WriteLine("Unity Service Started ...");
            // Start only calls getInstance. Stop does nothing beyond console output.
            UnityController.getInstance();
        }

        public void Stop()
        {
            Console.WriteLine("Unity Service Stopped ...");
        }
    }
}
