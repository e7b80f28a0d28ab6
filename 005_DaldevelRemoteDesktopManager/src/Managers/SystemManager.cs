/*
 * Exposes four read-only values from SystemService: AssemblyVersion, DotNetRunTime,
 * IsDevelopmentComputer and RunningArchitectureBit. Each is read through on access, with nothing
 * stored here.
 */
using Daldevel.RemoteDesktopManager.Kernel;

namespace Daldevel.RemoteDesktopManager.Managers
{
    static class SystemManager
    {
        internal static string AssemblyVersion
        {
            get
            {
                return SystemService.AssemblyVersion;
            }
        }

        internal static string DotNetRunTime
        {
            get
            {
                return SystemService.DotNetRunTime;
            }
        }

        internal static bool IsDevelopmentComputer
        {
            get
            {
                return SystemService.IsDevelopmentComputer;
            }
        }

        internal static string RunningArchitectureBit
        {
            get
            {
                return SystemService.RunningArchitectureBit;
            }
        }
    }
}
