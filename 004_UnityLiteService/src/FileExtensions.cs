using System;
using System.IO;

public static class FileExtensions
{

    public static bool EmptyAll(this DirectoryInfo directory)
    {
        try
        {
            foreach (FileInfo file in directory.GetFiles())
                file.Delete();

            foreach (DirectoryInfo subDirectory in directory.GetDirectories())
                subDirectory.Delete(true);
        }
        catch (Exception ex)
        {
            Unity_Lite_Service.Log.WriteToLog("Directory. EmptyAll Extension Exception: " + ex.Message, Unity_Lite_Service.Log.LogType.ERROR);
            return false;
        }

        return true;
    }

    public static void ClearReadOnly(DirectoryInfo parentDirectory)
    {
        try
        {
          
            if (parentDirectory != null)
            {             
                parentDirectory.Attributes &= ~FileAttributes.ReadOnly;

                foreach (FileInfo file in parentDirectory.GetFiles())
                {
                    file.Attributes = FileAttributes.Normal;
                }
                foreach (var childDirectory in parentDirectory.GetDirectories())
                {
                    ClearReadOnly(childDirectory);
                }
            }
        }
        catch (Exception ex)
        {
            Unity_Lite_Service.Log.WriteToLog("ClearReadOnly Exception: " + ex.Message, Unity_Lite_Service.Log.LogType.ERROR);
        }
    }

    public static void ClearReadOnlyFiles(string path)
    {
        DirectoryInfo directory = new DirectoryInfo(path);

        // Get all files
        FileInfo[] files = directory.GetFiles("*", SearchOption.AllDirectories);

        // clear readonly
        foreach (FileInfo file in files)
            file.Attributes &= ~FileAttributes.ReadOnly;
    }

    
}
