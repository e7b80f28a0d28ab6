/*
 * Forwards one diagnostic call, AnalyseDuplicateGroups, to DiagnosticService and returns its
 * sequence of connections unchanged.
 */
using System.Collections.Generic;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
    static class DiagnosticManager
    {
        internal static IEnumerable<Connection> AnalyseDuplicateGroups()
        {
            return DiagnosticService.AnalyseDuplicateGroups();
        }
    }
}
