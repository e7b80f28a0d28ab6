/*
 * Resolves installation paths of external applications by forwarding each call to the static
 * InstallationPathManager, and keeps no state of its own. GetFullPathForApplication is the one
 * member that does not forward; it throws NotSupportedException instead.
 */
using System;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Services
{
    public class InstallationPathService : IInstallationPathService
    {
        public string ServiceName => "InstallationPathService";

        public string SkypeApplicationName => "Skype";




        public bool EnsureConfigured(string name, bool prompt = true)
        {
            return InstallationPathManager.EnsureConfigured(name, prompt);
        }


        public string GetFullPathForApplication(string applicationName)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// The three flags are passed on unchanged and in the same order, so their meaning is
        /// whatever InstallationPathManager.GetPath gives them.
        /// </summary>
        public string GetPath(string name, bool fullPath, bool withDefault, bool select)
        {
            return InstallationPathManager.GetPath(name, fullPath, withDefault, select);
        }

        public string[] GetPaths(Business.InstallationPathInfo installationPathInfo, bool fullPath, bool withDefault)
        {
            return InstallationPathManager.GetPaths(installationPathInfo, fullPath, withDefault);
        }

        
    }
}
