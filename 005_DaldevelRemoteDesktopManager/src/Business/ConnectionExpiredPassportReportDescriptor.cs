/*
 * Builds an HTML report of connections, sub-connections included, whose passport expiration has
 * passed or is near. GetData filters the current UI engine's connections with the passport
 * predicates and returns a sorted List<Connection>. Generate turns that list into a six-column
 * table inside the shared header, title and footer. Because Generate casts the data to
 * List<Connection>, GetData must return a List or null.
 */
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;
using Daldevel.RemoteDesktopManager.Services;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    using static Daldevel.RemoteDesktopManager.Kernel.Kernel;
    public class ConnectionExpiredPassportReportDescriptor : ReportDescriptor
    {
        /// <summary>
        /// Together with showExpiring, this selects which passport predicate GetData uses. Both
        /// start true, so the combined test applies.
        /// </summary>
        private bool showExpired = true;
        private bool showExpiring = true;
        public ConnectionExpiredPassportReportDescriptor() : base()
        {
            // Fixed report identifier, also written into the page by HtmlHeader.
            ReportID = new System.Guid("{4CDF3218-5170-4661-ACAE-7291835DCF45}");
            ReportType = ReportType.ConnectionExpiredPassport;
            Name = BusinessResources.ReportType_ConnectionExpiredPassport;
            SvgName = SvgNames.Passport;
            Category = ReportCategory.ConnectionHealtStatus;
        }

        protected override ReportResult Generate(object data, ReportParameterInfo parameter)
        {
            // The null test runs before the cast. Null data, which GetData returns when both flags
            // are off, gives a result with no content.
            if (data == null)
            {
                return new ReportResult(this, null, parameter);
            }

            List<Connection> connections = (List<Connection>)data;
            StringBuilder sb = new StringBuilder();

            HtmlHeader(sb, Title, ReportID);
            WriteTitleSection(sb);

            HtmlExportService.WriteItemContentStart("Header" + ApplicationManager.Descriptor.ApplicationTag, sb);

            string[] headers = new string[] { string.Empty, UIResources.lblName, UIResources.lblFolder, UIResources.lblConnectionType, UIResources.lblExpiration, UIResources.lblStatus };
            // Rows hold the icon, a name linked to the open-connection URI, the HTML-encoded
            // folder with a leading backslash, the type name and the passport expiration date. The
            // status cell shows the expired-passport notification only when showExpired is on and
            // the connection reports an expired passport; otherwise it shows the time remaining
            // until PassportExpiration.
            sb.Append(HtmlExportService.GetRowTable(headers, connections.Select(connection => new string[] {
                    HtmlExportService.GetImageFromConnection(connection),
                    "<span class=\"data-section--label\">" + HtmlExportService.GetRowValueHref(ProtocolHandlerManager.GenerateUri(connection, ProtocolHandlerAction.Open), connection.NameExpanded, false, false) + "</span>",
                    HtmlUtils.HtmlEncode(@"\" + connection.GroupMain),
                    ConnectionTypeManager.GetTypeName(connection),
                    HtmlExportService.GetRowValueDate(connection.DataEntry.PassportExpiration, false),
                    showExpired && connection.IsExpiredPassport ? MsgResources.NotiticationExpiredPassport : FormatManager.GetRemaining(connection.DataEntry.PassportExpiration, false)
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
                baseSelection = from entryItem in EngineCurrencyManager.CurrentUIEngine.ConnectionWithSubConnections where ConnectionStatusManager.IsExpiredOrExpiringPassport(entryItem) select entryItem;
            }
            else if (showExpired)
            {
                baseSelection = from entryItem in EngineCurrencyManager.CurrentUIEngine.ConnectionWithSubConnections where ConnectionStatusManager.IsExpiredPassport(entryItem) select entryItem;
            }
            else if (showExpiring)
            {
                baseSelection = from entryItem in EngineCurrencyManager.CurrentUIEngine.ConnectionWithSubConnections where ConnectionStatusManager.IsExpiringPassport(entryItem) select entryItem;
            }
            else
            {
                // Neither flag set means no selection, so Generate gets null.
                return null;
            }
            // Orders by full name, then by expanded name. ToList runs the query once and produces
            // the List type Generate casts to.
            return baseSelection.OrderBy(connection => connection.NameFull).ThenBy(connection => connection.NameExpanded).ToList();
        }
    }
}
