/*
 * Plain settings record with no logic: an id, a name, a file name list, batch script, file and
 * timeout values, a command string, a download path and a restart flag, all as get/set properties.
 */
using System.Collections.Generic;

namespace Unity_Lite_Service.Classes.Components
{
    public class ComponentData
    {
        public int id { get; set; }
        public string name { get; set; }
        public List<string> filenames { get; set; }
        public string batch_script { get; set; }
        public string batch_file { get; set; }
        public int batch_timeout { get; set; }
        public string unity_command { get; set; }
        public string download_path { get; set; }
        public bool restart { get; set; }


    }
}
