using System;
using System.IO;
using Unity_Common_Lib;

namespace Unity_Lite_Service
{
    /// <summary>
    /// Downloads a file into Config.RootDownloadsDirectory under the file name of its URL, where
    /// install and plugin install pick it up.
    /// </summary>
    public class Command_DownloadFile : Command
    {
        public Command_DownloadFile() : base()
        {
            name = "Download File";
            keyword = "download";
            description = keyword + " URL END - Downloads the file at URL into the downloads folder. END marks the end of the URL, which may contain spaces.";
            tooltip = "Downloading file";
        }

        public override LOG_TYPE Execute(string[] args, out string result, string ext, string replyTo = "")
        {
            string target = "";
            string partial = "";
            try
            {
                // The URL is every word before the last END (or all of them when END is left out).
                int end = Array.LastIndexOf(args, "END");
                if (end < 0)
                    end = args.Length;
                string url = ParseArgumentSpaces(args, 0, end).Trim();

                Uri uri;
                if (url == "" || !Uri.TryCreate(url, UriKind.Absolute, out uri))
                {
                    result = "Unable to download file: invalid URL (" + url + ")";
                    return LOG_TYPE.FAIL;
                }

                string fileName = Path.GetFileName(uri.LocalPath);
                if (string.IsNullOrEmpty(fileName))
                {
                    result = "Unable to download file: no file name in URL (" + url + ")";
                    return LOG_TYPE.FAIL;
                }

                if (!Directory.Exists(Config.RootDownloadsDirectory))
                    Directory.CreateDirectory(Config.RootDownloadsDirectory);

                target = Config.RootDownloadsDirectory + fileName;
                partial = target + ".part";
                using (var wc = new RS232_Display_Controller.Classes.General.WebClientCustom())
                {
                    wc.DownloadFile(uri, partial);
                }
                if (File.Exists(target))
                    File.Delete(target);
                File.Move(partial, target);

                result = "Downloaded " + url + " to " + target;
                Log.WriteToLog(result, Log.LogType.INFO);
                return LOG_TYPE.SUCCESS;
            }
            catch (Exception ex)
            {
                try
                {
                    if (partial != "" && File.Exists(partial))
                        File.Delete(partial);
                }
                catch (Exception)
                {
                }
                result = "Unable to download file: " + ex.Message;
                Log.WriteToLog(result, Log.LogType.ERROR, true);
            }
            return LOG_TYPE.FAIL;
        }
    }
}
