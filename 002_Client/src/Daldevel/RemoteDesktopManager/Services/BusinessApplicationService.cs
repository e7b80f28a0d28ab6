/*
 * Exposes application-wide values through IBusinessApplicationService by forwarding to static
 * managers and helpers. These values are the application name, registry paths, policy, the temp
 * directory, and the network and development-machine flags. Each property is expression-bodied, so
 * every read reflects the manager's state at that moment. Nothing is cached here.
 */
using System;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Services
{
    using Daldevel.RemoteDesktopManager.Kernel;

    class BusinessApplicationService : IBusinessApplicationService
    {
        public String ApplicationName => ApplicationManager.ApplicationName;
        public String RegistryApplicationPath => ApplicationManager.Descriptor.RegistryApplicationPath;
        public String RegistryPolicyPath => ApplicationManager.Descriptor.RegistryPolicyPath;
        public Boolean IsDevelopmentComputer => Kernel.SystemService.IsDevelopmentComputer;
        public Boolean IsInternetConnected => NetworkHelper.IsInternetConnected;
        public PolicyInformation Policy => PolicyManager.Policy;
        public String TempDirectory => FileManager.TempDirectory;

        /// <summary>
        /// Both overloads hand their arguments unchanged to InstallationPathManager.GetPaths. One
        /// identifies the installation by an InstallationPathInfo and the other by a name.
        /// </summary>
        public String[] GetInstallationPaths(InstallationPathInfo installationPathInfo, Boolean fullPath, Boolean withDefault)
        {
            return InstallationPathManager.GetPaths(installationPathInfo, fullPath, withDefault);
        }

        public String[] GetInstallationPaths(String name, Boolean fullPath, Boolean withDefault)
        {
            return InstallationPathManager.GetPaths(name, fullPath, withDefault);
        }
    }
}
