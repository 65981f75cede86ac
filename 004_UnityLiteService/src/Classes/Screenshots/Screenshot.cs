using UnityConfig;

namespace Unity_Lite_Service.Classes.Screenshots
{
    /// <summary>
    /// Where a capture is left.
    /// </summary>
    public class Screenshot
    {
        /// <summary>
        /// The image the screenshot and screen_multi_capture scripts write, in the service's
        /// screenshots folder.
        /// </summary>
        public static string ScreenshotPath
        {
            get { return ConfigPaths.ServiceScreenshotsDirectory + "screenshot.png"; }
        }
    }
}
