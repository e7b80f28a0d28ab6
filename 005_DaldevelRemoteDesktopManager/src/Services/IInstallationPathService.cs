/*
 * Service contract, extending IService, that resolves path strings by name or from an
 * InstallationPathInfo, either as a single string or as a string array.
 */
namespace Daldevel.RemoteDesktopManager.Services
{
    using Daldevel.RemoteDesktopManager.Business;

    public interface IInstallationPathService : IService
    {
        string SkypeApplicationName { get; }

        bool EnsureConfigured(string name, bool prompt = true);

        string GetFullPathForApplication(string applicationName);

        string GetPath(string name, bool fullPath, bool withDefault, bool select);

        string[] GetPaths(InstallationPathInfo installationPathInfo, bool fullPath, bool withDefault);
    }
}
