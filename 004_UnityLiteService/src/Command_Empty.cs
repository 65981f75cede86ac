using System;
using System.IO;


namespace Unity_Lite_Service
{
    class Command_Empty : Command
    {
        public Command_Empty() : base()
        {
            name = "Empty Files";
            keyword = "empty_content";
            description = "empty_content FILEPATH - Empty all files and directories in the specified folder. E.g empty_content C:\\TELVEFEN\\test";
            tooltip = "Deleting Files...";
        }

        public override Unity_Common_Lib.LOG_TYPE Execute(string[] args, out string result, string ext, string replyTo = "")
        {
            bool isSuccess = false;

            try
            {
                if (args.Length > 0)
                {
                    string directoryToEmpty = ParseArgumentSpaces(args, 0, args.Length);
                    DirectoryInfo DI = new DirectoryInfo(directoryToEmpty);

                    isSuccess = DI.EmptyAll();
                }
            }
            catch (Exception ex)
            {
                Log.WriteToLog("Unable to delete Files: " + ex.Message, Log.LogType.ERROR);
            }

            if (isSuccess)
            {
                result = "1Files have been deleted successfully!";
                return Unity_Common_Lib.LOG_TYPE.SUCCESS;
            }
            else
            {
                result = "0Unable to delete files!";
                return Unity_Common_Lib.LOG_TYPE.INFO;
            }
        }
    }
}
