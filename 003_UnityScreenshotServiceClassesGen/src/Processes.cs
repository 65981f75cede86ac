using System.Diagnostics;
using Unity_Screenshot_Service.Classes.General;


namespace Unity_Screenshot_Service.Classes.General
{
    class Processes
    {
        public static string ExecuteProcessWithResponse(string filepath, string arguments)
        {
            //Create a Process to run our shell command
            try
            {
                Process process = new Process();
                // Shell execution must be off for the output and error streams to be redirected
                // below.
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.RedirectStandardOutput = true;
                process.StartInfo.RedirectStandardError = true;
                process.StartInfo.FileName = filepath;
                process.StartInfo.Arguments = arguments;

                //Start our process
                process.Start();

                string result = "";
                // Standard error is drained alongside standard output, so a child that fills the
                // error pipe first cannot block while its output is read.
                var errorOutput = process.StandardError.ReadToEndAsync();
                
                //Wait for our process to complete before exiting this method
                while (!process.StandardOutput.EndOfStream)
                {
                    // A separator is only added once something has been collected, so the result
                    // has no trailing newline. Empty leading lines add nothing.
                    if (result != "")
                    {
                        if (Common.IsWindows)   result += System.Environment.NewLine;
                        else if (Common.IsLinux) result += "\r\n";
                    }

                    result += process.StandardOutput.ReadLine();
                }

                // Error output is appended after all standard output, not interleaved in the order
                // it was written.
                var error = new System.IO.StringReader(errorOutput.Result);
                while (error.Peek() != -1)
                {
                    if (result != "")
                        result += System.Environment.NewLine;

                    result += error.ReadLine();
                }

                process.Dispose();

                // The exit code is not checked, so a failing program's messages come back like
                // normal output.
                return result;
            }
            catch (System.Exception ex)
            {
                // Any failure, such as an unstartable file path, is logged and yields an empty
                // string, indistinguishable from a silent process.
                Log.WriteToLog("Error executing process: " + filepath + " : " + ex.Message, Log.LogType.ERROR);
            }

            return string.Empty;
        }
    }
}
