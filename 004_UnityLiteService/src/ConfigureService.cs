using Topshelf;

namespace Unity_Lite_Service
{
    static class ConfigureService
    {
        static internal void Configure()
        {
            // Run blocks until the Topshelf host exits. It handles install, uninstall and start
            // from the command line.
            HostFactory.Run(configure =>
            {
                configure.Service<ServiceHome>(service =>
                {
                    service.ConstructUsing(s => new ServiceHome());
                    service.WhenStarted(s => s.Start());
                    service.WhenStopped(s => s.Stop());
                });

                //Setup Account that window service use to run.  
                configure.RunAsLocalSystem();

                // This name identifies the installed Windows service. Renaming it makes it a
                // different service to the service manager.
                configure.SetServiceName("Unity_Service");
                configure.SetDisplayName("Unity_Service");
                configure.SetDescription("Unity Service");
            });
        }
    }
}
