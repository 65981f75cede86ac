using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Unity.Plugins
{
    /// <summary>
    /// A plugin's .plugin file from the repository, e.g.
    /// {"Iterations":[{"BasePath":"DataDisplay/Plugins_DataDisplay.dll","Dependencies":[{"Path":"DataDisplay/lib.dll"}]}]}.
    /// The last iteration is the one installed; paths are relative to the repository.
    /// </summary>
    public class PluginDef
    {
        public List<PluginIteration> Iterations { get; set; }

        /// <summary>
        /// Throws FormatException when the text is empty (e.g. no such plugin on the server), not
        /// JSON, or holds no iteration.
        /// </summary>
        public static PluginDef BuildFromJSON(string json)
        {
            if (string.IsNullOrWhiteSpace(json))
                throw new FormatException("Plugin definition is empty (plugin not found on the server?)");

            PluginDef def;
            try
            {
                def = JsonConvert.DeserializeObject<PluginDef>(json);
            }
            catch (Exception ex)
            {
                Unity_Lite_Service.Log.WriteException(ex, "Invalid plugin definition");
                throw new FormatException("Invalid plugin definition: " + ex.Message, ex);
            }

            if (def == null || def.Iterations == null || def.Iterations.Count == 0)
                throw new FormatException("Plugin definition holds no iterations");

            foreach (PluginIteration iteration in def.Iterations)
            {
                if (iteration.Dependencies == null)
                    iteration.Dependencies = new List<PluginDependency>();
            }
            return def;
        }
    }

    public class PluginIteration
    {
        public string BasePath { get; set; }
        public List<PluginDependency> Dependencies { get; set; }
    }

    public class PluginDependency
    {
        public string Path { get; set; }
    }
}
