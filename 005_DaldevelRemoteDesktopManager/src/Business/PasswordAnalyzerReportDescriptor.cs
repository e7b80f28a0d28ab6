/*
 * Produces an HTML report of every entry, sub-entries included, that has a host password. GetData
 * selects and sorts these entries, and Generate writes one table row per entry with its icon, full
 * name, password age in days and estimated strength.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Core.Graphics;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Kernel;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class PasswordAnalyzerReportDescriptor : ReportDescriptor
    {
        /// <summary>
        /// Fixed identifier, parsed into ReportID.
        /// </summary>
        public const string REPORT_ID = "E3CF99F5-1027-47A5-9760-3EDDF4D196A6";

        public PasswordAnalyzerReportDescriptor()
        {
            ReportID = new Guid(REPORT_ID);
            ReportType = ReportType.PasswordAnalyzer;
            Name = Properties.BusinessResources.ReportType_PasswordAnalyzer;
            SvgName = SvgNames.PasswordAnalyser;
            Category = ReportCategory.Security;
        }

        /// <summary>
        /// One row an entry with a password: its strength and the days since it was last changed
        /// (empty without a password history).
        /// </summary>
        protected override ReportResult Generate(object data, ReportParameterInfo parameter)
        {
            // The data comes from GetData, so the cast to List<Connection> holds for this class.
            var connections = (List<Connection>)data;
            // No entries means no report: null is returned instead of an empty table.
            if (connections.Count == 0)
            {
                return null;
            }

            var content = new StringBuilder();
            HtmlHeader(content, Title, ReportID);
            this.WriteTitleSection(content);
            HtmlExportService.WriteItemContentStart("Header" + ApplicationManager.Descriptor.ApplicationTag, content);
            // The age is the whole days since the first password history entry was modified,
            // truncated (3.9 days shows 3); the strength uses the zxcvbn estimate of the host
            // password, and names are HTML-encoded.
            content.Append(HtmlExportService.GetRowTable(new[] { string.Empty, Properties.UIResources.lblEntry, Properties.UIResources.gbPasswordAges, Properties.BusinessResources.ReportType_PasswordAnalyzer },
                connections.Select(connection => new[]
                {
                    HtmlExportService.GetImageFromConnection(connection),
                    Daldevel.Utils.HtmlUtils.HtmlEncode(connection.NameFull),
                    connection.MetaInformation?.PasswordHistory?.Length > 0 ? ((int)(DateTime.Now - connection.MetaInformation.PasswordHistory[0].ModifiedDateTime).TotalDays).ToString() : string.Empty,
                    PasswordStrengthManager.GetQualityText(PasswordQualityHelper.EstimatePasswordWithZxcvbnMethod(connection.HostPassword))
                }).ToArray(), true));
            HtmlExportService.WriteItemContentEnd(content);
            HtmlFooter(content);
            return new ReportResult(this, content.ToString(), parameter);
        }

        protected override object GetData(ReportParameterInfo parameter)
        {
            // Entries without a host password are dropped; rows are ordered by main group, then by
            // expanded name.
            return EngineCurrencyManager.CurrentUIEngine.ConnectionWithSubConnections.Where(connection => !string.IsNullOrEmpty(connection.HostPassword)).OrderBy(connection => connection.GroupMain).ThenBy(connection => connection.NameExpanded).ToList();
        }
    }
}
