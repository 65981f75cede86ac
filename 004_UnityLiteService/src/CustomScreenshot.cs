namespace Unity_Lite_Service
{
    public class CustomScreenshot
    {
        public bool customScreenshotImageUpload { get; set; }
        public string customScreenshotImageFilename { get; set; }
    }
}
