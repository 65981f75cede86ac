/*
 * Runs /usr/sbin/pdbpowerutil against /dev/ttyUSB0 with two caller arguments and turns its text
 * output into a LOG_TYPE and a result message. Both arguments are filtered by character first. The
 * output is then split into lines. A single line is read as an "Exit,code" pair. Several lines are
 * scanned for a version or battery line and an exit line, depending on the first argument. Any
 * exception, including too few arguments, gives an error result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Runtime.InteropServices;
using Unity_Common_Lib;

namespace Unity_Lite_Service.Classes.Commands
{
    class Command_BT_PDB_Ctrl : Command
    {
        public Command_BT_PDB_Ctrl()
        {
            name = "Run BT PDB Cmd";
            keyword = "BT_PDB_CMD";
            description = keyword + " - runs BT PDB commands passed";
            tooltip = "Runing BT PDB Command";
        }

        /// <summary>
        /// Accepts only letters, digits, '-', '_' and '.', so a value cannot add spaces or extra
        /// options to the command line. Null or empty also passes and then adds nothing to the
        /// command line.
        /// </summary>
        private static bool IsSafeArgument(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return true;
            }
            return value.All(c => char.IsLetterOrDigit(c) || c == '-' || c == '_' || c == '.');
        }

        public override LOG_TYPE Execute(string[] args, out string result, string ext, string replyTo = "")
        {
            result = string.Empty;
            try
            {
                // Both args[0] and args[1] are read here. An array with fewer than two items
                // throws, and the catch block reports it.
                if (!IsSafeArgument(args[0]) || !IsSafeArgument(args[1]))
                {
                    result = $"Failed - invalid arguments";
                    return LOG_TYPE.ERROR;
                }

                var res = Processes.ExecuteProcessWithResponse("/usr/sbin/pdbpowerutil", $"/dev/ttyUSB0 {args[0]} {args[1]}", "");

                // The output is split on Environment.NewLine, and the number of lines decides
                // which branch parses it.
                List<string> returnValues = res.Message.Split(new[] { Environment.NewLine }, StringSplitOptions.None).ToList();
                if (returnValues.Count == 1)
                {
                    // For example, "Exit,0" splits into "Exit" and "0" and succeeds, while
                    // "Exit,1" fails. The code is compared without trimming, so "Exit, 0" would
                    // not count as success here.
                    var exitParts = returnValues[0].Split(new[] { ',' }).ToList();
                    if (exitParts.Count == 2)
                    {
                        if (exitParts[0] == "Exit")
                        {
                            if (exitParts[1] == "0")
                            {
                                result = $"Successfully called command";
                                return LOG_TYPE.SUCCESS;
                            }
                            else
                            {
                                result = $"Failed - Call command failed";
                                return LOG_TYPE.ERROR;
                            }
                        }
                        else
                        {
                            result = $"Failed - return data incorrect";
                            return LOG_TYPE.ERROR;
                        }
                    }
                    else
                    {
                        result = $"Failed - return data count incorrect";
                        return LOG_TYPE.ERROR;
                    }

                }
                else
                {
                    // Only "VN" and "BV" are parsed when several lines come back. Any other first
                    // argument falls through to the generic failure at the end.
                    switch (args[0])
                    {
                        case "VN":
                            // The loop returns at the first line containing "exit", so only a
                            // version line that comes before it is kept. The "version" test runs
                            // first, so a line containing both words counts as a version line.
                            foreach (var returnValue in returnValues)
                            {
                                if (returnValue.ToLower().Contains("version"))
                                {
                                    result = returnValue;
                                }
                                else if (returnValue.ToLower().Contains("exit"))
                                {
                                    // The last comma-separated field, trimmed, is the exit code.
                                    // "Exit, 0" gives "0" and success, and result then holds the
                                    // version line, or stays empty if none came first.
                                    if (returnValue.Split(',').Last().Trim() == "0")
                                    {
                                        //it exited ok
                                        return LOG_TYPE.SUCCESS;
                                    }
                                    else
                                    {
                                        if (result == string.Empty)
                                        {
                                            result = $"Failed - Call command failed";
                                        }
                                        return LOG_TYPE.ERROR;
                                    }

                                }
                            }
                            break;
                        case "BV":
                            // Works the same as the "VN" scan but keeps the line mentioning
                            // "battery". On a non-zero exit with no battery line, the message has
                            // no "Failed - " prefix.
                            foreach (var returnValue in returnValues)
                            {
                                if (returnValue.ToLower().Contains("battery"))
                                {
                                    result = returnValue;
                                }
                                else if (returnValue.ToLower().Contains("exit"))
                                {
                                    if (returnValue.Split(',').Last().Trim() == "0")
                                    {
                                        //it exited ok
                                        return LOG_TYPE.SUCCESS;
                                    }
                                    else
                                    {
                                        if (result == string.Empty)
                                        {
                                            result = $"Call command failed";
                                        }
                                        return LOG_TYPE.ERROR;
                                    }

                                }
                            }
                            break;
                    }
                }

            }
            catch (Exception)
            {
                result = $"Failed - Exception calling command";
                return LOG_TYPE.ERROR;
            }
            // Reached when the scan finds no exit line or the first argument is neither "VN" nor
            // "BV". Any captured line is replaced by this message.
            result = $"Failed - failed to run BT PDB Command";
            return LOG_TYPE.ERROR;
        }
    }
}
