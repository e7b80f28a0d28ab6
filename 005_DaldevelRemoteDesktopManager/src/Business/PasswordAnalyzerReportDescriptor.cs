using System;
using Core.Graphics;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Kernel;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Describes the password analyzer security report; the ID string must stay a valid GUID.
    /// </summary>
    public class PasswordAnalyzerReportDescriptor : ReportDescriptor
    {
        public const string REPORT_ID = "E3CF99F5-1027-47A5-9760-3EDDF4D196A6";

        public PasswordAnalyzerReportDescriptor()
        {
            ReportID = new Guid(REPORT_ID);
            ReportType = ReportType.PasswordAnalyzer;
            Name = Properties.BusinessResources.ReportType_PasswordAnalyzer;
            SvgName = SvgNames.PasswordAnalyser;
            Category = ReportCategory.Security;
        }
    }
}
