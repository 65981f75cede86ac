using System;
using System.Collections.Generic;
using Unity_Common_Lib;

namespace Unity_Lite_Service
{ 
    public class Command_SyncFeeds : Command
    {
        public Command_SyncFeeds()
        {
            name = "Sync Feed List";
            keyword = "sync_feeds";
            description = this.keyword + " - Forces Unity to sync it's list of feeds with the server";
            tooltip = "Syncing feed list with server";
        }

        public override LOG_TYPE Execute(string[] args, out string result, string ext="", string replyTo ="")
        {
            try
            {
                string error;
                int res = UnityController.FeedManager.ForceSync(out error);
                if (res >= 0)
                {
                    result = "Feed List Synced! " + res + " feeds listed for this unit.";
                    return LOG_TYPE.SUCCESS;
                }
                else
                {
                    result = error;
                    return LOG_TYPE.FAIL;
                }
            }
            catch (Exception)
            {
                result = "Error when attempting to sync the feeds list";
                return LOG_TYPE.FAIL;
            }
        }

    }
}
