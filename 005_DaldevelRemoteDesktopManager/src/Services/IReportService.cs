/*
 * Service contract keyed by a report Guid that returns either a ReportDescriptor or an option CSS
 * string.
 */
namespace Daldevel.RemoteDesktopManager.Services
{
    using System;
    using Daldevel.RemoteDesktopManager.Business;

    public interface IReportService : IService
    {
        string GetOptionReportCSS(Guid reportID);

        ReportDescriptor GetReportDescriptor(Guid reportID);
    }
}
