/*
 * Builds an HTML report of connections, sub-connections included, whose expiration date has passed
 * or is near. GetData picks the matching entries of the current UI engine and sorts them. Generate
 * casts that same object back to List<Connection> and renders it as a six-column table, so GetData
 * must return a List or null. A null list gives a ReportResult with no content.
 */
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class ConnectionExpiredEntryReportDescriptor : ReportDescriptor
    {
        /// <summary>
        /// Together with showExpiring, this chooses the predicate GetData applies. Both start true,
        /// so the combined expired-or-expiring test is used.
        /// </summary>
        private bool showExpired = true;
        private bool showExpiring = true;
        public ConnectionExpiredEntryReportDescriptor() : base()
        {
            // Fixed identifier for this report. It is also passed to HtmlHeader when the page is
            // written.
            ReportID = new System.Guid("{B30F6C4A-0967-466B-BC4B-3F3253B3CCBD}");
            ReportType = ReportType.ConnectionExpiredEntry;
            Name = BusinessResources.ReportType_ConnectionExpiredEntry;
            SvgName = SvgNames.Calendar;
            Category = ReportCategory.ConnectionHealtStatus;
        }

        protected override ReportResult Generate(object data, ReportParameterInfo parameter)
        {
            // Casting null succeeds, so the check below still catches the null that GetData
            // returns when both flags are off.
            List<Connection> connections = (List<Connection>)data;
            if (connections == null)
            {
                return new ReportResult(this, null, parameter);
            }

            StringBuilder sb = new StringBuilder();

            HtmlHeader(sb, Title, ReportID);
            WriteTitleSection(sb);

            HtmlExportService.WriteItemContentStart("Header" + ApplicationManager.Descriptor.ApplicationTag, sb);

            string[] headers = new string[] { string.Empty, UIResources.lblName, UIResources.lblFolder, UIResources.lblConnectionType, UIResources.lblExpiration, UIResources.lblStatus };
            // Each connection becomes one row: its icon, a name linked to the open-connection
            // protocol URI, the folder with a leading backslash and HTML-encoded, the type name,
            // the expiration date and a status cell. The status cell shows the status text for
            // expired entries and the time left for the others; a missing expiration counts as
            // today.
            sb.Append(HtmlExportService.GetRowTable(headers, connections.Select(connection => new string[] {
                    HtmlExportService.GetImageFromConnection(connection),
                    "<span class=\"data-section--label\">" + HtmlExportService.GetRowValueHref(ProtocolHandlerManager.GenerateUri(connection, ProtocolHandlerAction.Open), connection.NameExpanded, false, false) + "</span>",
                    HtmlUtils.HtmlEncode(@"\" + connection.GroupMain),
                    ConnectionTypeManager.GetTypeName(connection),
                    HtmlExportService.GetRowValueDate(connection.MetaInformation.Expiration, false),
                    ConnectionStatusManager.IsExpired(connection) ? ConnectionStatusManager.GetConnectionStatusText(connection.Status) : FormatManager.GetRemaining(connection.MetaInformation.Expiration.GetValueOrDefault(DateTime.Today), false)
            }).ToArray(), true));

            HtmlExportService.WriteItemContentEnd(sb);
            HtmlFooter(sb);
            return new ReportResult(this, sb.ToString(), parameter);
        }

        protected override object GetData(ReportParameterInfo parameter)
        {
            IEnumerable<Connection> baseSelection;
            if (showExpired && showExpiring)
            {
                baseSelection = from entryItem in EngineCurrencyManager.CurrentUIEngine.ConnectionWithSubConnections where ConnectionStatusManager.IsExpiredOrExpiringConnection(entryItem) select entryItem;
            }
            else if (showExpired)
            {
                baseSelection = from entryItem in EngineCurrencyManager.CurrentUIEngine.ConnectionWithSubConnections where ConnectionStatusManager.IsExpired(entryItem) select entryItem;
            }
            else if (showExpiring)
            {
                baseSelection = from entryItem in EngineCurrencyManager.CurrentUIEngine.ConnectionWithSubConnections where ConnectionStatusManager.IsExpiring(entryItem) select entryItem;
            }
            else
            {
                // With both flags off no query runs, and Generate then returns an empty result.
                return null;
            }
            // Sorts by full name, then by expanded name. ToList runs the query here, once, and
            // gives Generate the List type its cast expects.
            return baseSelection.OrderBy(connection => connection.NameFull).ThenBy(connection => connection.NameExpanded).ToList();
        }
    }
}
