// Stand-in for Topshelf (the Windows service host, not served by NuGet): the members the service calls, run in the console.
using System;
using System.Threading;

namespace Topshelf
{
    public class HostSettings
    {
    }

    public class ServiceConfigurator<T>
    {
        internal Func<HostSettings, T> Factory;
        internal Action<T> Started;
        internal Action<T> Stopped;

        public void ConstructUsing(Func<HostSettings, T> factory) { Factory = factory; }
        public void WhenStarted(Action<T> started) { Started = started; }
        public void WhenStopped(Action<T> stopped) { Stopped = stopped; }
    }

    public class HostConfigurator
    {
        internal Action<HostSettings, ManualResetEvent> Runner;
        public string ServiceName { get; private set; }
        public string DisplayName { get; private set; }
        public string Description { get; private set; }

        public void Service<T>(Action<ServiceConfigurator<T>> configure)
        {
            var service = new ServiceConfigurator<T>();
            configure(service);
            Runner = (settings, stop) =>
            {
                T instance = service.Factory(settings);
                service.Started?.Invoke(instance);
                stop.WaitOne();
                service.Stopped?.Invoke(instance);
            };
        }

        public void RunAsLocalSystem() { }
        public void SetServiceName(string name) { ServiceName = name; }
        public void SetDisplayName(string name) { DisplayName = name; }
        public void SetDescription(string description) { Description = description; }
    }

    public static class HostFactory
    {
        /// <summary>
        /// Constructs and starts the service, keeps it running until Ctrl+C or SIGTERM, then stops it.
        /// </summary>
        public static void Run(Action<HostConfigurator> configure)
        {
            var host = new HostConfigurator();
            configure(host);
            var stop = new ManualResetEvent(false);
            Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
            AppDomain.CurrentDomain.ProcessExit += (sender, e) => stop.Set();
            WatchSignal("SIGINT", stop);
            WatchSignal("SIGTERM", stop);
            host.Runner?.Invoke(new HostSettings(), stop);
        }

        // Mono raises neither ProcessExit on SIGTERM nor CancelKeyPress without a terminal; Mono.Posix's
        // signal handle sees both, where it is present.
        static void WatchSignal(string name, ManualResetEvent stop)
        {
            Type unixSignal = Type.GetType("Mono.Unix.UnixSignal, Mono.Posix, Version=4.0.0.0, Culture=neutral, PublicKeyToken=0738eb9f132ed756");
            Type signum = Type.GetType("Mono.Unix.Native.Signum, Mono.Posix, Version=4.0.0.0, Culture=neutral, PublicKeyToken=0738eb9f132ed756");
            if (unixSignal == null || signum == null) return;
            object signal = Activator.CreateInstance(unixSignal, Enum.Parse(signum, name));
            var thread = new Thread(() =>
            {
                unixSignal.GetMethod("WaitOne", Type.EmptyTypes).Invoke(signal, null);
                stop.Set();
            }) { IsBackground = true };
            thread.Start();
        }
    }
}
