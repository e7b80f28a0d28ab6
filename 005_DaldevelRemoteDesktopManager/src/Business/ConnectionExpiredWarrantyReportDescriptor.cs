/*
 * Builds an HTML report of connections, sub-connections included, whose warranty date has passed
 * or is near. GetData filters the current UI engine's connections with the warranty predicates and
 * sorts them into a List<Connection>. Generate casts that list back and renders one table row per
 * connection between the shared header, title section and footer. A null list gives a ReportResult
 * with no content.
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
    public class ConnectionExpiredWarrantyReportDescriptor : ReportDescriptor
    {
        /// <summary>
        /// Together with showExpiring, this picks the warranty predicate GetData applies. Both
        /// start true, so expired and expiring warranties are both listed.
        /// </summary>
        private bool showExpired = true;
        private bool showExpiring = true;
        public ConnectionExpiredWarrantyReportDescriptor() : base()
        {
            // Fixed report identifier, also handed to HtmlHeader.
            ReportID = new System.Guid("{80875AE9-99E2-44D2-96DF-951029AB7013}");
            ReportType = ReportType.ConnectionExpiredWarranty;
            Name = BusinessResources.ReportType_ConnectionExpiredWarranty;
            SvgName = SvgNames.Warranty;
            Category = ReportCategory.ConnectionHealtStatus;
        }

        protected override ReportResult Generate(object data, ReportParameterInfo parameter)
        {
            // Casting null succeeds, so the null check that follows still sees the null GetData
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
            // Each row shows the icon, a name linked to the open-connection URI, the HTML-encoded
            // folder with a leading backslash, the type name and the warranty date. The status
            // cell shows the expired-warranty notification when showExpired is on and the
            // connection reports an expired warranty; otherwise it shows the time left until the
            // warranty, with a missing date taken as today.
            sb.Append(HtmlExportService.GetRowTable(headers, connections.Select(connection => new string[] {
                    HtmlExportService.GetImageFromConnection(connection),
                    "<span class=\"data-section--label\">" + HtmlExportService.GetRowValueHref(ProtocolHandlerManager.GenerateUri(connection, ProtocolHandlerAction.Open), connection.NameExpanded, false, false) + "</span>",
                    HtmlUtils.HtmlEncode(@"\" + connection.GroupMain),
                    ConnectionTypeManager.GetTypeName(connection),
                    HtmlExportService.GetRowValueDate(connection.MetaInformation.Warranty, false),
                    showExpired && connection.IsExpiredWarranty ? MsgResources.NotiticationExpiredWarranty : FormatManager.GetRemaining(connection.MetaInformation.Warranty.GetValueOrDefault(DateTime.Today), false)
            }).ToArray(), false));

            HtmlExportService.WriteItemContentEnd(sb);
            HtmlFooter(sb);
            return new ReportResult(this, sb.ToString(), parameter);
        }

        protected override object GetData(ReportParameterInfo parameter)
        {
            IEnumerable<Connection> baseSelection;
            if (showExpired && showExpiring)
            {
                baseSelection = from entryItem in EngineCurrencyManager.CurrentUIEngine.ConnectionWithSubConnections where ConnectionStatusManager.IsExpiredOrExpiringWarranty(entryItem) select entryItem;
            }
            else if (showExpired)
            {
                baseSelection = from entryItem in EngineCurrencyManager.CurrentUIEngine.ConnectionWithSubConnections where ConnectionStatusManager.IsExpiredWarranty(entryItem) select entryItem;
            }
            else if (showExpiring)
            {
                baseSelection = from entryItem in EngineCurrencyManager.CurrentUIEngine.ConnectionWithSubConnections where ConnectionStatusManager.IsExpiringWarranty(entryItem) select entryItem;
            }
            else
            {
                // With both flags off nothing is selected, and Generate returns an empty result.
                return null;
            }
            // Full name first, then expanded name. ToList evaluates the query once and yields the
            // List type that Generate expects.
            return baseSelection.OrderBy(connection => connection.NameFull).ThenBy(connection => connection.NameExpanded).ToList();
        }
    }
}
