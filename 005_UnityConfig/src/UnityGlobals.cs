using System;
using System.IO;
namespace UnityConfig
{
    /// <summary>
    /// Provides common functions
    /// </summary>
    internal class Common
    {
        /// <summary>
        /// Returns True if running on a Windows OS
        /// </summary>
        public static bool IsWindows
        {
            get
            {
                // The platform is read on every access and never cached, so repeated calls always
                // give the same answer for the process.
                OperatingSystem os = Environment.OSVersion;

                // Win32Windows (the 9x family) is not listed, so on that platform both IsWindows
                // and IsLinux return false.
                return ((os.Platform == PlatformID.Win32NT) || 
                    (os.Platform == PlatformID.WinCE) || 
                    (os.Platform == PlatformID.Win32S) );
            }
        }

        /// <summary>
        /// Returns True if running on a Unix based OS
        /// </summary>
        public static bool IsLinux
        {
            get
            {
                // Casts to int so that the value 128 can be matched, since no PlatformID member
                // has it; Unix and MacOSX are compared by their numeric values 4 and 6 for the
                // same reason.
                switch ((int)Environment.OSVersion.Platform)
                {
                    case 4: //PlatformID.Unix:
                    case 6: //PlatformID.MacOSX:
                    // Older Mono runtimes report Unix as 128, so without this case those hosts
                    // would fall through to false and be given Windows install paths.
                    case 128: //Unix on older Mono runtimes
                        return true;
                    default:
                        return false;
                }
            }
        }
    }
    
    /// <summary>
    /// This class is for the paths values that are used by the services. Each Unity
    /// component has a string that sets its own unique data directory. For example,
    /// the Unity (Maintenance/RMM) component uses Unity_Service. The Automation Agent is Unity_Agent.
    /// </summary>
    public class ConfigPaths
    {        
        /// <summary>
        /// Company Name - This string is used to build the path. There is
        /// typically aslo path separators added before and after this string.
        /// </summary>
        public static string CompanyName = "TELVEFEN";

        /// <summary>
        /// CompanyName and these names are public mutable statics and every path is rebuilt on each
        /// get. Changing one at run time moves all derived paths at once, so set them before any
        /// folder is created.
        /// </summary>
        public static string AppRootName = "Unity";

        public static string AppServiceName = "Unity_Service";

        public static string AppAgentName = "Unity_Agent";

        public static string AppUpdateServiceName = "Unity_Update_Service";
        /// <summary>
        /// This value is used for the data directory of the service.
        /// /
        /// Example, "C:\ProgramData\(CompanyName)\(AppRootName)\(AppServiceName)\
        /// Used by service only
        /// </summary>
        public static string ServiceRootPath
        {
            // The data root is built from CommonApplicationData on every platform, with no IsLinux
            // branch, so on Unix it follows whatever folder the runtime reports rather than /opt.
            // If that folder comes back empty, the result starts with a separator and becomes
            // rooted at "/".
            get { return  Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) +
                        Path.DirectorySeparatorChar + 
                        CompanyName +
                        Path.DirectorySeparatorChar + 
                        AppRootName + 
                        Path.DirectorySeparatorChar + 
                        AppServiceName + 
                        Path.DirectorySeparatorChar; }
        }

        /// <summary>
        /// This value is used for the data directory of the agent.
        /// /
        /// Example, "C:\ProgramData\(CompanyName)\(AppRootName)\(AppAgentName)\
        /// Used by agent only
        /// </summary>
        public static string AgentRootPath
        {
            get { return  Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) +
                        Path.DirectorySeparatorChar + 
                        CompanyName +
                        Path.DirectorySeparatorChar + 
                        AppRootName + 
                        Path.DirectorySeparatorChar + 
                        AppAgentName + 
                        Path.DirectorySeparatorChar; }
        }

        /// <summary>
        /// This value is used for the data directory of the service responsible for updates.
        /// /
        /// Example, "C:\ProgramData\(CompanyName)\(AppRootName)\(AppUpdateServiceName)\
        /// Used by service only
        /// </summary>
        public static string UpdateServiceRootPath
        {
            get
            {
                return Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) +
                            Path.DirectorySeparatorChar +
                            CompanyName +
                            Path.DirectorySeparatorChar +
                            AppRootName +
                            Path.DirectorySeparatorChar +
                            AppUpdateServiceName +
                            Path.DirectorySeparatorChar;
            }
        }


        /// <summary>
        /// This value is used in the service install directory on Windows.
        /// /
        /// Example, "C:\Program Files (x86)\(CompanyName)\(AppRootName)\
        /// Should not be used... Use ServiceInstallatedEXE instead
        /// </summary>
        private static string _serviceInstallationRootPathWin
        {
            // Uses ProgramFilesX86 rather than ProgramFiles, so a 64-bit process and a 32-bit
            // process both resolve the same install folder; on a 32-bit Windows this folder is
            // plain Program Files.
            get { return Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86) +
                        Path.DirectorySeparatorChar +
                        CompanyName +
                        Path.DirectorySeparatorChar +
                        AppRootName +
                        Path.DirectorySeparatorChar;  }
        }

        /// <summary>
        /// This value is used in the service install directory on Unix.
        /// /
        /// Example, "/opt/(CompanyName)/(AppRootName)/"
        /// Should not be used... Use ServiceInstallatedEXE instead
        /// </summary>
        private static string _serviceInstallationRootPathLinux
        {
            get
            {
                // The leading separator makes this an absolute path from the file system root,
                // giving "/opt/TELVEFEN/Unity/" on Unix; CommonApplicationData is not used here.
                return Path.DirectorySeparatorChar
                + "opt"
                + Path.DirectorySeparatorChar
                + CompanyName
                + Path.DirectorySeparatorChar
                + AppRootName
                + Path.DirectorySeparatorChar;
            }
        }

        /// <summary>
        /// This value is used in the agent install directory.
        /// /
        /// Example, "C:\Program Files(x86)\(CompanyName)\(AppRootName)\(AppAgentName)\
        /// Should not be used... Use AgentInstallatedEXE instead
        /// </summary>
        public static string AgentInstallationRootPath
        {
            get
            {
                // Only IsLinux is checked, never IsWindows, so any platform that is not 4, 6 or
                // 128 (for example Xbox) gets the Program Files (x86) layout.
                if (Common.IsLinux)
                {
                    // The component name appears twice in the full executable path, once as the
                    // folder and once as the file name, e.g.
                    // "/opt/TELVEFEN/Unity/Unity_Agent/Unity_Agent.exe".
                    return _serviceInstallationRootPathLinux + AppAgentName + Path.DirectorySeparatorChar;
                }
                else
                {
                    return _serviceInstallationRootPathWin + AppAgentName + Path.DirectorySeparatorChar;
                }
            }
        }

        /// <summary>
        /// This value is used in the service install directory.
        /// /
        /// Example, "C:\Program Files(x86)\(CompanyName)\(AppRootName)\(AppServiceName)\
        /// Should not be used... Use ServiceInstallatedEXE instead
        /// </summary>
        public static string ServiceInstallationRootPath
        {
            get 
            {
                if (Common.IsLinux)
                {
                    return _serviceInstallationRootPathLinux + AppServiceName + Path.DirectorySeparatorChar;
                }
                else
                {
                    return _serviceInstallationRootPathWin + AppServiceName + Path.DirectorySeparatorChar;
                }
            }
        }

        /// <summary>
        /// This value is used in the update service install directory.
        /// /
        /// Example, "C:\Program Files(x86)\(CompanyName)\(AppRootName)\(AppUpdateServiceName)\
        /// Should not be used... Use UpdateServiceInstallatedEXE instead
        /// </summary>
        public static string UpdateServiceInstallationRootPath
        {
            get
            {
                if (Common.IsLinux)
                {
                    return _serviceInstallationRootPathLinux + AppUpdateServiceName + Path.DirectorySeparatorChar;
                }
                // Same layout as the agent and service: the root for the platform, then the
                // component folder, then a trailing separator.
                return _serviceInstallationRootPathWin + AppUpdateServiceName + Path.DirectorySeparatorChar;
            }
        }

        /// <summary>
        /// This value is the full name of the agent EXE that is installed.
        /// /
        /// Example, "C:\Program Files (x86)\(CompanyName)\(AppRootName)\(AppAgentName)\(App)"
        /// </summary>
        public static string AgentInstallatedEXE
        {
            // The ".exe" suffix is added on Unix as well, so the expected file name is the same on
            // every platform.
            get { return AgentInstallationRootPath + AppAgentName + ".exe"; }
        }

        /// <summary>
        /// This value is the full name of the service EXE that is installed.
        /// /
        /// Example, "C:\Program Files (x86)\(CompanyName)\(AppRootName)\(AppServiceName)\(App)"
        /// </summary>
        public static string ServiceInstallatedEXE
        {
            get { return ServiceInstallationRootPath + AppServiceName + ".exe"; }
        }

        /// <summary>
        /// This value is the full name of the update service EXE that is installed.
        /// /
        /// Example, "C:\Program Files (x86)\(CompanyName)\(AppRootName)\(AppUpdateServiceName)\(App)"
        /// </summary>
        public static string UpdateServiceInstallatedEXE
        {
            get
            {
                // Must stay in step with AppUpdateServiceName, because the folder name and the
                // file name both come from that single value.
                return UpdateServiceInstallationRootPath + AppUpdateServiceName + ".exe";                
            }
        }

        /// <summary>
        /// This directory contains all the service data.
        /// /
        /// Example, "C:\ProgramData\(CompanyName)\(AppRootName)\(AppServiceName)\data\"
        /// Used by service only
        /// </summary>
        public static string ServiceDataDirectory
        {
            // These are plain string paths; nothing here creates the folders or checks that they
            // exist.
            get { return ServiceRootPath + "data" + Path.DirectorySeparatorChar; }
        }

        /// <summary>
        /// This directory contains all the service downloads.
        /// /
        /// Example, "C:\ProgramData\(CompanyName)\(AppRootName)\(AppServiceName)\downloads\"
        /// Used by service only
        /// </summary>
        public static string ServiceDownloadsDirectory
        {
            get { return ServiceRootPath + "downloads" + Path.DirectorySeparatorChar; }
        }

        /// <summary>
        /// This directory contains all the service plugins.
        /// /
        /// Example, "C:\ProgramData\(CompanyName)\(AppRootName)\(AppServiceName)\plugins\"
        /// Used by service only
        /// </summary>
        public static string ServicePluginDirectory
        {
            get { return ServiceRootPath + "plugins" + Path.DirectorySeparatorChar; }
        }

        /// <summary>
        /// This directory contains all the service screenshot data.
        /// /
        /// Example, "C:\ProgramData\(CompanyName)\(AppRootName)\(AppServiceName)\screenshots\"
        /// Used by service only
        /// </summary>
        public static string ServiceScreenshotsDirectory
        {
            get { return ServiceRootPath + "screenshots" + Path.DirectorySeparatorChar; }
        }

        /// <summary>
        /// This directory contains all the service automation scripts.
        /// /
        /// Example, "C:\ProgramData\(CompanyName)\(AppRootName)\(AppServiceName)\scripts\"
        /// Used by service only
        /// </summary>
        public static string ServiceScriptsDirectory
        {
            get { return ServiceRootPath + "scripts" + Path.DirectorySeparatorChar; }
        }

        /// <summary>
        /// This directory contains all the uptime data.
        /// /
        /// Example, "C:\ProgramData\(CompanyName)\(AppRootName)\(AppServiceName)\uptime\"
        /// Used by service only
        /// </summary>
        public static string ServiceUptimeDirectory
        {
            get { return ServiceRootPath + "uptime" + Path.DirectorySeparatorChar; }
        }

        /// <summary>
        /// This directory contains all the agent data.
        /// /
        /// Example, "C:\ProgramData\(CompanyName)\(AppRootName)\(AppAgentName)\data\"
        /// Used by agent only
        /// </summary>
        public static string AgentDataDirectory
        {
            get { return AgentRootPath + "data" + Path.DirectorySeparatorChar; }
        }
        /// <summary>
        /// This directory contains all the agent fonts.
        /// /
        /// Example, "C:\ProgramData\(CompanyName)\(AppRootName)\(AppAgentName)\fonts\"
        /// Used by agent only
        /// </summary>
        public static string AgentFontsDirectory
        {
            get { return AgentRootPath + "fonts" + Path.DirectorySeparatorChar; }
        }

        /// <summary>
        /// This directory contains all the agent scripts.
        /// /
        /// Example, "C:\ProgramData\(CompanyName)\(AppRootName)\(AppAgentName)\scripts\"
        /// Used by agent only
        /// </summary>
        public static string AgentScriptsDirectory
        {
            get { return AgentRootPath + "scripts" + Path.DirectorySeparatorChar; }
        }

        /// <summary>
        /// This directory contains all the agent watchdog logs.
        /// /
        /// Example, "C:\ProgramData\(CompanyName)\(AppRootName)\(AppAgentName)\watchdog_logs\"
        /// avoid confusion: AgentWatchdogLogDirectory != WatchdogLogDirectory in Settings
        /// </summary>
        public static string AgentWatchdogLogDirectory
        {
            // This path sits under the agent data root, not the install root, so it survives
            // reinstalling the binaries.
            get { return AgentRootPath + "watchdog_logs" + Path.DirectorySeparatorChar; }
        }

        /// <summary>
        ///  This directory contains all the update service data.
        /// /
        /// Example, "C:\ProgramData\(CompanyName)\(AppRootName)\(AppUpdateServiceName)\data\"
        /// Used by service only
        /// </summary>
        public static string UpdateServiceDataDirectory
        {
            get { return UpdateServiceRootPath + "data" + Path.DirectorySeparatorChar; }
        }

        /// <summary>
        ///  This directory contains all the update service scripts.
        /// /
        /// Example, "C:\ProgramData\(CompanyName)\(AppRootName)\(AppUpdateServiceName)\scripts\"
        /// Used by service only
        /// </summary>
        public static string UpdateServiceScriptsDirectory
        {
            get { return UpdateServiceRootPath + "scripts" + Path.DirectorySeparatorChar; }
        }

        /// <summary>
        /// This directory contains all the tmp files.
        /// /
        /// Example, "C:\ProgramData\(CompanyName)\(AppRootName)\(AppUpdateServiceName)\tmp\"
        /// Used by service only
        /// </summary>
        public static string UpdateServiceTmpDirectory
        {
            // Temporary files belong to the update service root only. The service and agent roots
            // have no tmp folder defined here.
            get { return UpdateServiceRootPath + "tmp" + Path.DirectorySeparatorChar; }
        }
    }
}
