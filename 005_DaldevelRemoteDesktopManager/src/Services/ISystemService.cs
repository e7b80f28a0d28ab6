/*
 * Read-only service contract that describes the running environment: assembly company and version,
 * runtime, OS info and support, bitness, a development-computer flag, and a Process.
 */
namespace Daldevel.RemoteDesktopManager.Services
{
    using System.Diagnostics;

    public interface ISystemService : IService
    {
        string AssemblyCompany { get; }

        string AssemblyVersion { get; }

        string DotNetRunTime { get; }

        bool IsDevelopmentComputer { get; }

        bool IsSupportedOS { get; }

        string OSInfo { get; }

        Process Process { get; }

        string RunningArchitectureBit { get; }
    }
}
