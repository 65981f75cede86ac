using System;
using System.Collections.Specialized;
using Newtonsoft.Json.Linq;
using Unity_Common_Lib;

namespace Unity_Lite_Service
{
    /// <summary>
    /// post_info register_only (the registration refresh): registers this unit with the configured server
    /// (webServerRoot + "register", form fields mac, secondaryMAC, pcname, localip, requestType=register). The
    /// server answers {"success": true, "unitId": N, ...the unit's record..., "externalIP": "..."} or
    /// {"success": false, "message": "..."}; the record and address go to UnitInfo, the outcome to
    /// UnitInfo.UnitRegistration, and the RS232 link is set up again for the record's display manufacturer.
    /// </summary>
    public class Command_PostInfo : Command
    {
        public Command_PostInfo()
        {
            name = "Post Unit Info";
            keyword = "post_info";
            description = keyword + " register_only - Registers this unit with the server";
            tooltip = "Registering unit";
        }

        public override LOG_TYPE Execute(string[] args, out string result, string ext, string replyTo = "")
        {
            if (args.Length == 0 || !args[0].Equals("register_only", StringComparison.OrdinalIgnoreCase))
            {
                result = "Usage: " + description;
                return LOG_TYPE.FAIL;
            }

            UnitRegistration registration = UnityController.UnitInfo.UnitRegistration;
            try
            {
                ConfigBase config = UnityController.Config.ConfigBase;
                string root = config.webServerRoot ?? "";
                NameValueCollection postData = new NameValueCollection();
                postData.Add("mac", config.mac ?? "");
                postData.Add("secondaryMAC", config.secondaryMAC ?? "");
                postData.Add("pcname", UnityController.UnitInfo.unitInfoStructure.pcname ?? "");
                postData.Add("localip", UnityController.UnitInfo.localip ?? "");
                postData.Add("requestType", "register");

                string resp = WebUtils.postForResponse(new Uri((root.EndsWith("/") ? root : root + "/") + "register"), postData, false, 0);
                if (string.IsNullOrWhiteSpace(resp))
                    result = "Unable to register: no answer from " + root;
                else
                {
                    JObject o = JObject.Parse(resp);
                    int unitId = (int?)o["unitId"] ?? 0;
                    if ((bool?)o["success"] == true && unitId > 0)
                    {
                        UnitInfoStructure unit = o.ToObject<UnitInfoStructure>();
                        unit.pcname = UnityController.UnitInfo.unitInfoStructure.pcname;
                        UnityController.UnitInfo.unitInfoStructure = unit;
                        UnityController.UnitInfo.externalip = (string)o["externalIP"] ?? "";
                        registration.SetRegistered(true);
                        UnityController.RS232Interface.SerialManager.SetUp(true);
                        result = registration.GetMessage();
                        return LOG_TYPE.SUCCESS;
                    }
                    result = "Unable to register: " + (o["message"] ?? resp);
                }
            }
            catch (Exception ex)
            {
                result = "Unable to register: " + ex.Message;
            }
            Log.WriteToLog(result, Log.LogType.ERROR, true);
            registration.SetRegistered(false);
            registration.SetErrorMessage(result);
            return LOG_TYPE.FAIL;
        }
    }
}
