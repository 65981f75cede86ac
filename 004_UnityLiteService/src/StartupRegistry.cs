using Unity_Common_Lib;
using System;

namespace Unity_Lite_Service
{
    public class StartupRegistry
    {

        private static string StartupRegistryPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run";

        // Register Agent Startup
        public static void AddUnityAgentToStartupRegistry()
        {
            try
            {

                if (Common.IsWindows)
                {

                    if (!string.IsNullOrEmpty(Config.GetAgentAppName()) && !string.IsNullOrWhiteSpace(Config.GetAgentAppName()))
                    {
                        // Get agent exe path
                        string agentExePath = Config.AgentEXEPath;

                        new RegistryUtils().WriteLMOrCU(Config.GetAgentAppName(), agentExePath, StartupRegistryPath, "");
                    }
                }
            }
            catch (Exception)
            {
            }
        }//AddUnityAgentToStartupRegistry

        // Check Agent Startup
        public static bool DoesUnityAgentExistInStartupRegistry()
        {
            try
            {
                string agentRegistryKey = Config.GetAgentAppName();
                if (!string.IsNullOrEmpty(agentRegistryKey) && !string.IsNullOrWhiteSpace(agentRegistryKey))
                {
                    // Read Registry
                    object StartupReg = new RegistryUtils().ReadLMOrCU(agentRegistryKey, StartupRegistryPath, "");

                    if (StartupReg != null)
                    {
                        return true;
                    }
                }
                return false;
            }
            catch (Exception e)
            {
                Log.WriteToLog("ERR Checking if Unity Agent exist in Startup Registry: " + e.Message, Log.LogType.ERROR, true);
            }
            return false;
        }//DoesUnityAgentExistInStartupRegistry

        // Delete Agent Startup
        public static void RemoveUnityAgentFromStartupRegistry()
        {
            try
            {

                if (Common.IsWindows)
                {

                    if (!string.IsNullOrEmpty(Config.GetAgentAppName()) && !string.IsNullOrWhiteSpace(Config.GetAgentAppName()))
                    {

                        new RegistryUtils().DeleteKey(Config.GetAgentAppName(), StartupRegistryPath, "");
                    }
                }
            }
            catch (Exception)
            {
            }
        }//RemoveUnityAgentFromStartupRegistry
    }
}
