/*
 * Keeps a public list of frame records, each holding bundle and ad copy identifiers and names as
 * strings. The constructor is private, so instances can only be created from inside the class.
 */
using System.Collections.Generic;

namespace Unity_Lite_Service.Classes.BroadsignCtrl
{
    class BroadSignCtrl
    {
        public List<FrameData> CurrentFrameData = new List<FrameData>();
        private BroadSignCtrl()
        {

        }

        public void ReadFrameData()
        {
        }

        public void PostFrameData()
        {

        }

        /// <summary>
        /// Every property starts as an empty string, so a new record holds no null values.
        /// </summary>
        public class FrameData
        {
            public string ID { get; set; } = string.Empty;
            public string DayPartID { get; set; } = string.Empty;
            public string BundleID { get; set; } = string.Empty;
            public string BundleName { get; set; } = string.Empty;
            public string AdCopyID { get; set; } = string.Empty;
            public string AdCopyName { get; set; } = string.Empty;
            public string AdCopyOriginalFilename { get; set; } = string.Empty;
        }
    }
}
