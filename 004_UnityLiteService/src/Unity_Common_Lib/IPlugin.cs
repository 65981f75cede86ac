namespace Unity_Common_Lib
{
    /// <summary>
    /// What a Plugins_*.dll exports for PluginManager to load.
    /// </summary>
    public interface IPlugin
    {
        string name { get; }
        string version { get; }
        bool enabled { get; set; }
        void init(IPluginManager manager, LogDelegate log);
        void execute();
        void dispose(IPluginManager manager);
        string executeCommand(string[] command);
    }
}
