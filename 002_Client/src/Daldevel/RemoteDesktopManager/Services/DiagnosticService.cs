/*
 * Exposes DiagnosticManager's duplicate-group analysis and diagnostic report through
 * IDiagnosticService, forwarding both calls and holding no state of its own.
 */
using System.Collections.Generic;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Services;

namespace Daldevel.RemoteDesktopManager.Services
{
    public class DiagnosticService : IDiagnosticService, IService
    {
        public string ServiceName
        {
            get
            {
                return "ActionService";
            }
        }
        public IEnumerable<Connection> AnalyseDuplicateGroups()
        {
            // The sequence is returned exactly as DiagnosticManager builds it.
            return DiagnosticManager.AnalyseDuplicateGroups();
        }

        public string CreateDiagnosticReport()
        {
            return DiagnosticManager.CreateDiagnosticReport();
        }
    }
}
