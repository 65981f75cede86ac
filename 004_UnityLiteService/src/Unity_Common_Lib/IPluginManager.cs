using System.Windows.Forms;

namespace Unity_Common_Lib
{
    /// <summary>
    /// What the plugin manager offers the plugins it hands itself to.
    /// </summary>
    public interface IPluginManager
    {
        void RegisterCommandInterest(IPlugin plugin);
        void DeRegisterCommandInterest(IPlugin plugin);
        void RegisterGUI(IPlugin plugin, Form form);
        void DeRegisterGUI(IPlugin plugin, Form form);
    }
}
