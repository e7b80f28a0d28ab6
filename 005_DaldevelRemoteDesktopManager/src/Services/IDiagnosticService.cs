/*
 * Returns connections found by duplicate-group analysis as an IEnumerable and builds a diagnostic
 * report as one string.
 */
using System.Collections.Generic;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IDiagnosticService : IService
    {
        IEnumerable<Connection> AnalyseDuplicateGroups();
        string CreateDiagnosticReport();
    }
}
