/*
 * Exposes the application's name, descriptor, version and lifecycle calls by forwarding each
 * property and method unchanged to Kernel.ApplicationService, so code in the Managers namespace
 * reaches it through this static class.
 */
using System;

namespace Daldevel.RemoteDesktopManager.Managers
{
    using Daldevel.RemoteDesktopManager.Kernel;
    internal static class ApplicationManager
    {
        internal static string ApplicationName => Kernel.ApplicationService.ApplicationName;

        internal static IApplicationDescriptor Descriptor => Kernel.ApplicationService.Descriptor;

        internal static bool IsRemoteDesktopManager => Kernel.ApplicationService.IsRemoteDesktopManager;

        internal static string Version => Kernel.ApplicationService.Version;

        internal static void DoEvents()
        {
            ApplicationService.DoEvents();
        }

        internal static void Exit()
        {
            ApplicationService.Exit();
        }

        /// <summary>
        /// A bare call passes doExit true, unattended false and both save flags true; the returned
        /// flag is whatever ApplicationService.ForceExit reports.
        /// </summary>
        internal static bool ForceExit(bool doExit = true, bool unattended = false, bool saveOpenedConnections = true, bool saveOptions = true)
        {
            return ApplicationService.ForceExit(doExit, unattended, saveOpenedConnections, saveOptions);
        }
    }
}
