using System;
using System.Net;

namespace Unity_Lite_Service
{
    /// <summary>
    /// 002's WebUtils (postForResponse) plus the addresses of the configured server.
    /// </summary>
    class WebUtils : RS232_Display_Controller.Classes.General.WebUtils
    {
        /// <summary>
        /// The plugin repository: webServerRoot + "plugins/"; null when no server is configured.
        /// </summary>
        public static Uri PluginURL
        {
            get
            {
                try
                {
                    string root = ServerRoot();
                    if (root != "")
                        return new Uri(root + "plugins/");
                }
                catch (Exception ex)
                {
                    Log.WriteException(ex, "Invalid plugin repository address");
                }
                return null;
            }
        }

        /// <summary>
        /// True when the configured server answers an HTTP request (any status) within 5 s.
        /// </summary>
        public static bool CheckInternetConnection()
        {
            try
            {
                string root = ServerRoot();
                if (root == "")
                    return false;

                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(new Uri(root));
                request.Method = "GET";
                request.Timeout = 5000;
                request.ReadWriteTimeout = 5000;
                request.KeepAlive = false;
                request.ProtocolVersion = HttpVersion.Version10;
                using (WebResponse response = request.GetResponse())
                {
                    return true;
                }
            }
            catch (WebException ex)
            {
                // An HTTP error status is still an answer from the server.
                if (ex.Response != null)
                {
                    ex.Response.Close();
                    return true;
                }
            }
            catch (Exception ex)
            {
                Log.WriteException(ex, "Unable to check the connection to the server");
            }
            return false;
        }

        private static string ServerRoot()
        {
            string root = UnityController.Config?.ConfigBase?.webServerRoot;
            if (string.IsNullOrWhiteSpace(root))
                return "";
            root = root.Trim();
            return root.EndsWith("/") ? root : root + "/";
        }
    }
}
