namespace Unity_Lite_Service
{
    public class PluginDataFile
    {
        public string name { get; set; }
        public string version { get; set; }
        public bool enabled { get; set; }
    }
}
