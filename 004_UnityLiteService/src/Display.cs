using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Diagnostics;
using System.Windows.Forms;
using Unity_Common_Lib;
using Unity_Lite_Service.Classes.Screenshots;

namespace Unity_Lite_Service
{
    /// <summary>
    /// Screen geometry and capture helpers, chosen by UnityController's OS. Most Windows paths
    /// return null or an empty value.
    /// </summary>
    public class Display
    {
        private static string DISPLAY_RES_LINUX_SCRIPT = "screen_dimensions.sh";
        private static string MULTI_SCREEN_CAPTURE_SCRIPT = "screen_multi_capture.sh";
        private static string DISPLAY_TOTAL_RES_LINUX_SCRIPT = "screen_total_res.sh";
        private static string RX_RESOLUTION = @"resolution: (\d*)? x(\d*)?";
        /// <summary>
        /// Holds the last non-empty list found by GetDisplayDimensions. An empty or failed lookup
        /// never replaces it.
        /// </summary>
        public static List<Rectangle> Displays = new List<Rectangle>();

        public Display()
        {
            try
            {
                Log.WriteToLog("Display Resolution Script File: " + DISPLAY_RES_LINUX_SCRIPT, Log.LogType.INFO);
                GetDisplayDimensions();
            }
            catch (System.Exception e)
            {
                Log.WriteToLog("Unable to Initialize Display Class: " + e.Message, Log.LogType.ERROR);
            }
        }

        /// <summary>
        /// Returns null on Windows, on any exception, or when no line parses. Otherwise it returns
        /// the parsed list and stores it in Displays.
        /// </summary>
        public static List<Rectangle> GetDisplayDimensions()
        {
            try
            {
                List<Rectangle> dimentions = new List<Rectangle>();
                string result = string.Empty;
                switch (UnityController.getInstance().OS)
                {
                    case Common.OS_Type.windows:
                        { Log.WriteWarning("Get display dimentions not implemented on windows"); return null; }
                    case Common.OS_Type.mac:
                        {
                            result = Processes.ExecuteBashScriptWithResponse("resolution").Message;
                            Log.WriteWarning("resolution output :- " + result);
                            break;
                        }
                    case Common.OS_Type.linux:
                        { result = Processes.ExecuteBashScriptWithResponse("screen_dimensions").Message; break; }
                }

                // Each line must look like "WIDTHxHEIGHT+X+Y". For example, "1920x1080+1920+0"
                // gives Rectangle(1920, 0, 1920, 1080). Lines that do not parse, such as a
                // trailing empty line, are logged and skipped one at a time.
                string[] lines = result.Split(new string[] { "\n" }, StringSplitOptions.None);

                
                for(int i=0;i<lines.Length;i++)
                {
                    try
                    {
                        string line = lines[i];

                        string[] datasplit = line.Split(new string[] { "x" }, StringSplitOptions.None);
                        string part2 = datasplit[1];
                        string[] datasplit2 = part2.Split(new string[] { "+" }, StringSplitOptions.None);

                        int width = Convert.ToInt32(datasplit[0]);
                        int height = Convert.ToInt32(datasplit2[0]);
                        int x = Convert.ToInt32(datasplit2[1]);
                        int y = Convert.ToInt32(datasplit2[2]);

                        Log.WriteInfo("Display " + i.ToString() + ", X: " + x.ToString() + ", Y: " + y.ToString() + ", Width: " + width.ToString() + ", Height: " + height.ToString());

                        dimentions.Add(new Rectangle(x, y, width, height));
                    }
                    catch(Exception ex)
                    {
                        Log.WriteException(ex, "Error Screen Dimentionality");
                    }
                }

                if (dimentions.Count > 0)
                {
                    Log.WriteToLog(string.Format("got the displays : {0}", Displays), Log.LogType.INFO);
                    Displays = dimentions;
                    return dimentions; 
                }
            }
            catch (Exception e)
            {
                Log.WriteException(e, "Unable to get display resolutions...");
            }
            return null;
        }

        /// <summary>
        /// Returns the script's text output, not an image.
        /// </summary>
        public static string TakeMacScreenShot()
        {
            string ss = Processes.ExecuteBashScriptWithResponse("screenshot").Message;
            Log.WriteWarning("Screen shot output :- " + ss);

            return ss;

        }

        /// <summary>
        /// The script output is only logged. This method always returns null.
        /// </summary>
        public static string TakeMultiScreen()
        {
            string ss = Processes.ExecuteBashScriptWithResponse("screen_multi_capture").Message;
            Log.WriteInfo(ss);
            return null;
        }

        /// <summary>
        /// The caller owns the returned Bitmap and should dispose it. A Bitmap loaded from a file
        /// keeps that file locked until it is disposed.
        /// </summary>
        public static Image GetMultiScreen()
        {
            Image img = new Bitmap(Screenshot.ScreenshotPath);
            return img;
        }

        /// <summary>
        /// Returns the raw text output of the tool or script. It returns an empty string on an
        /// exception or for an OS with no case.
        /// </summary>
        public static string GetTotalDisplayResolution()
        {
            try
            {
                string res = string.Empty;
                switch (UnityController.getInstance().OS)
                {
                    case Common.OS_Type.windows:
                        {
                            Processes p = new Processes();
                            // The arguments passed to the tool depend on whether a user is logged
                            // on. The result is logged only in the logged-on branch.
                            if (OS.IsUserLoggedOn())
                            {
                                p.StartProcessWaitForExitAndOutputResultWinOnly(ConfigFixed.ScreenshotEXEPath, "resolution", out res, 2, "explorer", "default", true);
                                Log.WriteToLog("Current Resolution (Windows): " + res, Log.LogType.INFO);
                            }
                            else
                            {
                                p.StartProcessWaitForExitAndOutputResultWinOnly(ConfigFixed.ScreenshotEXEPath, "resolution", out res, 2, "winlogon", "winlogon", true);
                            }

                            break;
                        }
                    case Common.OS_Type.mac:
                        {
                            res = Processes.ExecuteBashScriptWithResponse("resolution").Message;
                            break;
                        }
                    case Common.OS_Type.linux:
                        {
                            res = Processes.ExecuteBashScriptWithResponse("screen_total_res").Message;
                            break;
                        }
                }
                return res;
            }
            catch (Exception e)
            {
                Log.WriteException(e, "Unable to get total display resolution");
            }
            return string.Empty;
        }

        /// <summary>
        /// Returns an empty Rectangle on Windows, on an exception, or when no displays are found.
        /// </summary>
        public static Rectangle GetTotalDisplayBounds()
        {
            try
            {
                switch (UnityController.getInstance().OS)
                {
                    case Common.OS_Type.windows:
                        {
                            return new Rectangle();
                        }
                    case Common.OS_Type.mac:
                        {
                            var dimentions = GetDisplayDimensions();

                            var byX = dimentions.OrderBy((x) => x.Left).ToArray();
                            var byY = dimentions.OrderBy((y) => y.Top).ToArray();


                            if (byX.Count() > 0)
                            {
                                int width = 0;
                                int height = 0;

                                for (int i = 0; i < byX.Count(); i++)
                                {
                                    width += byX[i].Width;
                                    height += byX[i].Height;
                                }

                                // The origin is the smallest left and top, while width and height
                                // are sums over all displays. For example, two 1920x1080 screens
                                // at (0,0) and (1920,0) give Rectangle(0, 0, 3840, 2160).
                                var displayBounds = new Rectangle(byX[0].X, byY[0].Y, width, height);

                                return displayBounds;
                            }
                            break;
                        }
                    case Common.OS_Type.linux:
                        {
                            var dimentions = GetDisplayDimensions();

                            var byX = dimentions.OrderBy((x) => x.Left).ToArray();
                            var byY = dimentions.OrderBy((y) => y.Top).ToArray();


                            if (byX.Count() > 0)
                            {
                                int width = 0;
                                int height = 0;

                                for(int i = 0; i<byX.Count();i++)
                                {
                                    width += byX[i].Width;
                                    height += byX[i].Height;
                                }

                                // Uses the same bounds rule as the mac case above.
                                var displayBounds = new Rectangle(byX[0].X, byY[0].Y, width, height);

                                return displayBounds;
                            }
                           break;
                        }
                }
            }
            catch (Exception e)
            {
                Log.WriteException(e, "Unable to get Display bounds...");
            }
            return new Rectangle();
        }

        /// <summary>
        /// Executes a shell script at the given filepath.
        /// </summary>
        /// <param name="filepath">Filepath to shell script.</param>
        public static string ExecuteSH(string filepath)
        {
            try
            {
                System.Diagnostics.Process process = new System.Diagnostics.Process();
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.RedirectStandardOutput = true;
                process.StartInfo.RedirectStandardError = true;

                process.StartInfo.FileName = filepath;
                process.Start();

                string result = string.Empty;

                // Reads all of standard output first, then all of standard error, and returns them
                // as one string. Any exception gives an empty string.
                while (!process.StandardOutput.EndOfStream)
                {
                    // Separators go only between lines, never before the first. On Windows, stdout
                    // lines are joined with no separator, while elsewhere they are joined with
                    // "\r\n".
                    if (result != "")
                    {
                        if (!Common.IsWindows)
                        {
                            result += "\r\n";
                        }

                    }
                    result += process.StandardOutput.ReadLine();

                }

                while (!process.StandardError.EndOfStream)
                {
                    if (result != "")
                    {
                        // Standard error lines always use Environment.NewLine, including between
                        // the stdout and stderr parts.
                        result += Environment.NewLine;
                    }

                    result += process.StandardError.ReadLine();
                }

                process.Dispose();

                return result;
            }
            catch (Exception)
            {

            }

            return string.Empty;
        }
    }
}
