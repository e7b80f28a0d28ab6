/*
 * Holds a fixed set of report descriptors registered by the static constructor and offers lookups
 * over it, plus loading of a report's custom stylesheet from the options. Reports can be listed in
 * full, filtered to customizable ones, found by ID, or picked and run through the UI with
 * SelectReport.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Options;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class ReportManager
    {
        /// <summary>
        /// Static field initializers run before the static constructor, so DefineReports always
        /// finds this list created.
        /// </summary>
        private static readonly List<ReportDescriptor> reports = new List<ReportDescriptor>();

        static ReportManager()
        {
            DefineReports();
        }

        public static ReportDescriptor[] CustomizableReports
        {
            get
            {
                return reports.Where( report => report.IsCustomizable).ToArray();
            }
        }

        /// <summary>
        /// Reports are available only in the enterprise edition.
        /// </summary>
        public static bool IsSupported
        {
            get
            {
                return RegistrationManager.IsEnterpriseEdition;
            }
        }

        public static ReportDescriptor[] Reports
        {
            get
            {
                return reports.ToArray();
            }
        }

        /// <summary>
        /// Returns the stylesheet text, or an empty string when the ID is empty, no option has that
        /// ID, its file name is empty, or the expanded path does not exist. Only the first matching
        /// option is used, and variables in its file name are expanded before the existence check.
        /// </summary>
        public static string GetOptionReportCSS(Guid reportID)
        {
            if (reportID == Guid.Empty)
            {
                return string.Empty;
            }

            string css = null;
            OptionReport[] ar = OptionManager.Options.ReportsArray;

            foreach (OptionReport report in ar)
            {
                if (report.ReportID == reportID)
                {
                    css = VariableManager.ExpandVariables(report.CssFilename);
                    break;
                }
            }

            if (string.IsNullOrEmpty(css) || !File.Exists(css))
            {
                return string.Empty;
            }

            return File.ReadAllText(css);
        }

        /// <summary>
        /// Linear search returning the first descriptor with this ID, or null when none matches.
        /// </summary>
        public static ReportDescriptor GetReportDescriptor(Guid reportID)
        {
            foreach (ReportDescriptor report in reports)
            {
                if (report.ReportID == reportID)
                {
                    return report;
                }
            }
            return null;
        }

        public static void SelectReport()
        {
            ReportDescriptor report = UIService.ShowSelectReport();

            // A cancelled selection returns null and does nothing; a chosen report runs with false
            // passed to Execute.
            if (report != null)
            {
                report.Execute(false);
            }
        }

        private static void DefineReports()
        {
            reports.Add(new CredentialEntryUsageReportDescriptor());
            reports.Add(new VPNEntryUsageReportDescriptor());
            reports.Add(new ConnectionReportDescriptor());            
            reports.Add(new PasswordAnalyzerReportDescriptor());
        }
    }
}
