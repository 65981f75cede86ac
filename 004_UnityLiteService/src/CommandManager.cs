using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using Unity_Common_Lib;

namespace Unity_Lite_Service
{
    /// <summary>
    /// Holds one instance of every command and runs command lines: the first word is the keyword,
    /// the rest, split on spaces, the arguments.
    /// </summary>
    public class CommandManager
    {
        private readonly List<Command> commands = new List<Command>();

        public CommandManager()
        {
            foreach (Type type in Assembly.GetExecutingAssembly().GetTypes()
                .Where(t => t.IsSubclassOf(typeof(Command)) && !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null))
            {
                try
                {
                    commands.Add((Command)Activator.CreateInstance(type));
                }
                catch (Exception ex)
                {
                    Log.WriteException(ex, "Unable to load command " + type.Name);
                }
            }
        }

        public void ExecuteBlockingCommand(string line, out string result, out LOG_TYPE type, string replyTo, string ext = "")
        {
            try
            {
                string[] words = (line ?? "").Trim().Split(' ');
                string[] args = words.Skip(1).ToArray();
                Command command = commands.FirstOrDefault(c => c.keyword.Equals(words[0], StringComparison.OrdinalIgnoreCase));
                if (command != null)
                {
                    Log.WriteToLog("Executing command: " + line, Log.LogType.INFO);
                    type = command.Execute(args, out result, ext, replyTo);
                    return;
                }

                result = UnityController.PluginManager?.executeCommand(line.Trim());
                if (!string.IsNullOrEmpty(result))
                {
                    type = LOG_TYPE.SUCCESS;
                    return;
                }
                result = "Unknown command: " + words[0];
                type = LOG_TYPE.FAIL;
            }
            catch (Exception ex)
            {
                Log.WriteException(ex, "Unable to execute command " + line);
                result = "Error executing command: " + ex.Message;
                type = LOG_TYPE.ERROR;
            }
        }

        /// <summary>
        /// Runs the line on its own thread, then hands its outcome to the callback.
        /// </summary>
        public void ExecuteCommand(string line, string replyTo, string ext, Action<bool, string, LOG_TYPE> callback)
        {
            new Thread(() =>
            {
                ExecuteBlockingCommand(line, out string result, out LOG_TYPE type, replyTo, ext);
                callback?.Invoke(type != LOG_TYPE.FAIL && type != LOG_TYPE.ERROR, result, type);
            }) { IsBackground = true }.Start();
        }

        public string GetCommandHelp()
        {
            return string.Join("\n", commands.OrderBy(c => c.keyword).Select(c => c.description));
        }

        public string GetCommandKeyword(Type type)
        {
            return commands.FirstOrDefault(c => c.GetType() == type)?.keyword;
        }
    }
}
