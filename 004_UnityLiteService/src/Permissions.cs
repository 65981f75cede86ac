/*
 * Grants read, write and execute to owner, group and others (mode 0777) on a file, choosing by the
 * OS that UnityController reports. On macOS and Linux it calls chmod through Mono.Posix. Other
 * systems are left untouched, and exceptions are logged rather than thrown.
 */
using Mono.Unix.Native;
using System;


namespace Unity_Lite_Service
{
    public class Permissions
    {
        public Permissions()
        {
        }

        public static void SetShellScriptAsExecutable(string filepath)
        {
            try
            {
                switch (UnityController.getInstance().OS)
                {
                    case Common.OS_Type.mac:
                        Log.WriteWarning("Changing File Executable Permissions on: " + filepath + " .");
                        Log.WriteWarning("May not be nessicery on MacOSX");
                        // Same mode as the Linux branch; only the extra warning differs.
                        Syscall.chmod(filepath, FilePermissions.S_IRWXU | FilePermissions.S_IRWXG | FilePermissions.S_IRWXO);
                        break;
                    case Common.OS_Type.linux:
                        Log.WriteWarning("Changing File Executable Permissions on: " + filepath + " .");
                        Syscall.chmod(filepath, FilePermissions.S_IRWXU | FilePermissions.S_IRWXG | FilePermissions.S_IRWXO);
                        break;
                    default:
                        break;
                }

            }
            catch (Exception ex)
            {
                Log.WriteException(ex, "Unable to set File as executable...");
            }
        }
    }
}
