/*
 * Looks up report styling and descriptors by report Guid through the static ReportManager. Both
 * methods take the same reportID and return the manager's result unchanged.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using System;

namespace Daldevel.RemoteDesktopManager.Services
{
    public class ReportService : IReportService
    {
        public string ServiceName
        {
            get
            {
                return "ReportService";
            }
        }
        public string GetOptionReportCSS(Guid reportID)
        {
            return ReportManager.GetOptionReportCSS(reportID);
        }

        public ReportDescriptor GetReportDescriptor(Guid reportID)
        {
            return ReportManager.GetReportDescriptor(reportID);
        }
    }
}
