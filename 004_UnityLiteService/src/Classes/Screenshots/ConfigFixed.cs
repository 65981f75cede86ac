using System.IO;

namespace Unity_Lite_Service.Classes.Screenshots
{
    /// <summary>
    /// Fixed locations of the screenshot tool.
    /// </summary>
    public class ConfigFixed
    {
        /// <summary>
        /// The Windows screenshot tool (the screenshot service's exe), installed beside this
        /// service's exe; run with "resolution" it prints the screen resolution.
        /// </summary>
        public static string ScreenshotEXEPath
        {
            get { return Path.Combine(Common.GetExecutingDirectoryName(), "Unity_Screenshot_Service.exe"); }
        }
    }
}
