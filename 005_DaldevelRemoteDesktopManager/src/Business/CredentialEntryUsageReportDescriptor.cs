/*
 * Builds an HTML report that lists each credential entry and the entries linked to it. GetData
 * collects credential-type connections, sorted by main group and expanded name. Generate writes a
 * title row for each entry and then a table of its linked entries, found through the data source
 * engine. Each row of that table shows the linked entry's image and its encoded full name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class CredentialEntryUsageReportDescriptor : ReportDescriptor
    {
        public CredentialEntryUsageReportDescriptor()
        {
            this.ReportID = new Guid("9DD96F70-7940-4B4E-BFEA-F099AC37D5C5");
            this.ReportType = ReportType.CredentialEntryUsage;
            this.Name = BusinessResources.ReportType_CredentialEntryUsage;
            this.SvgName = SvgNames.Credentials;
            this.Category = ReportCategory.Data;
        }

        protected override ReportResult Generate(object data, ReportParameterInfo parameter)
        {
            var keepassConnections = (List<Connection>)data;

            // An empty or null list returns null rather than an empty report, so Execute returns
            // false and Refresh hands back null.
            if (keepassConnections == null || keepassConnections.Any() == false)
            {
                return null;
            }

            var content = new StringBuilder();

            HtmlHeader(content, Title, ReportID);
            this.WriteTitleSection(content);

            HtmlExportService.WriteItemContentStart("Header" + ApplicationManager.Descriptor.ApplicationTag, content);

            // Each credential entry gets its own title row and table. An entry with no linked
            // entries still gets both, with the table built from an empty row set.
            foreach (var connection in keepassConnections)
            {
                content.Append(HtmlExportService.GetRow(HtmlExportService.GetRowLabel(connection.Name, "title", "")));

                // Linked entries are looked up again for every credential entry during generation;
                // GetData does not gather them.
                content.Append(HtmlExportService.GetRowTable(new[]
                {
                        string.Empty,
                        UIResources.lblEntry,
                    },
                    EngineCurrencyManager.DataSourceEngine.FindLinkedConnections(connection).Select(linkedConnectionInfo => new[]
                    {
                        HtmlExportService.GetImageFromConnection(linkedConnectionInfo.LinkedConnection),
                        "<span class=\"data-section--label\">" + HtmlUtils.HtmlEncode(linkedConnectionInfo.LinkedConnection.NameFull) + "</span>",
                    }).ToArray(), true));
            }

            HtmlExportService.WriteItemContentEnd(content);

            HtmlFooter(content);

            return new ReportResult(this, content.ToString(), parameter);
        }

        protected override object GetData(ReportParameterInfo parameter)
        {
            return EngineCurrencyManager.CurrentUIEngine.ConnectionWithSubConnections.Where(connection => ConnectionDefinitionManager.IsCredentialType(connection, true)).OrderBy(connection => connection.GroupMain).ThenBy(connection => connection.NameExpanded).ToList();
        }
    }
}
