using System;
using System.Collections.Specialized;
using Newtonsoft.Json.Linq;

namespace Unity_Lite_Service
{
    /// <summary>
    /// Fetches this unit's feed list from the configured server (webServerRoot + "feeds", next to RSMain's "rscommands"),
    /// with form fields named as RSMain posts them: unitID, mac, requestType=get.
    /// </summary>
    public class FeedManager
    {
        private const string FeedsEndpoint = "feeds";

        /// <summary>
        /// Returns the number of feeds the server lists for this unit, or -1 with the reason.
        /// The answer is a JSON array of feeds, or an object holding one under "feeds";
        /// {"success": false, "message": "..."} is a server error.
        /// </summary>
        public int ForceSync(out string error)
        {
            error = "";
            try
            {
                ConfigBase config = UnityController.Config.ConfigBase;
                string root = config.webServerRoot ?? "";
                if (string.IsNullOrWhiteSpace(root))
                {
                    error = "Unable to sync feeds: no web server configured.";
                    return -1;
                }
                if (!root.EndsWith("/"))
                    root += "/";

                NameValueCollection postData = new NameValueCollection();
                postData.Add("unitID", Convert.ToString(UnityController.UnitInfo.unitInfoStructure.unitId));
                postData.Add("mac", config.mac ?? "");
                postData.Add("requestType", "get");

                string resp = WebUtils.postForResponse(new Uri(root + FeedsEndpoint), postData, false, 0);
                if (string.IsNullOrWhiteSpace(resp))
                {
                    error = "Unable to sync feeds: no answer from " + root + FeedsEndpoint;
                    return -1;
                }

                JToken token = JToken.Parse(resp);
                if (token.Type == JTokenType.Array)
                    return ((JArray)token).Count;

                if (token.Type == JTokenType.Object)
                {
                    JObject o = (JObject)token;
                    JToken feeds = o["feeds"];
                    JToken success = o["success"];
                    if (success != null && success.ToString().Equals("false", StringComparison.OrdinalIgnoreCase))
                    {
                        JToken message = o["message"] ?? o["error"];
                        error = "Unable to sync feeds: " + (message != null ? message.ToString() : "server reported failure");
                        return -1;
                    }
                    if (feeds != null && feeds.Type == JTokenType.Array)
                        return ((JArray)feeds).Count;
                    if (feeds != null && feeds.Type == JTokenType.Null)
                        return 0;
                }

                error = "Unable to sync feeds: unexpected answer from server: " + resp;
            }
            catch (Exception ex)
            {
                error = "Unable to sync feeds: " + ex.Message;
                Log.WriteToLog(error, Log.LogType.ERROR, true);
            }
            return -1;
        }
    }
}
