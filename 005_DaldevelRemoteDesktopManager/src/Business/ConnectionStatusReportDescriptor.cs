/*
 * Builds an HTML report of connections whose status is in a selected set. The constructor fixes
 * that set from the stored status IDs, or uses every status except the not-available one when none
 * are stored. GetData keeps the connections matching the set, with the not-available status also
 * matching connections that have no status. It sorts them by full name, then expanded name.
 * Generate renders them as a table whose optional message column is added to the headers and to
 * each row together.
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
    public class ConnectionStatusReportDescriptor : ReportDescriptor
    {
        /// <summary>
        /// ID of the not-available status; GetData also matches it against connections whose Status
        /// is null or empty.
        /// </summary>
        private const string NotAvailableStatusID = "{B299F468-BC24-43cb-9417-4FEDFC813E7C}";

        /// <summary>
        /// Fixed once in the constructor; later changes to the stored option IDs do not affect an
        /// existing instance.
        /// </summary>
        private readonly ConnectionStatusDescriptor[] selectedConnectionStatusDescriptors;
        private bool showStatusMessage;

        public ConnectionStatusReportDescriptor()
        {
            this.ReportID = new Guid("D44353D2-5CB2-4151-B847-100E1D34AF50");
            this.ReportType = ReportType.ConnectionStatus;
            this.Name = BusinessResources.ReportType_ConnectionStatus;
            this.SvgName = SvgNames.Status; 
            this.Category = ReportCategory.Data;

            // No stored IDs means the default selection is used. Otherwise only descriptors whose
            // ID appears in the options are kept, so IDs matching no descriptor are dropped. The
            // result follows the manager's descriptor order.
            if (OptionService.ConnectionStatusReportSelectedStatusIDs.Length == 0)
            {
                this.selectedConnectionStatusDescriptors = DefaultStatusSelection;
            }
            else
            {
                this.selectedConnectionStatusDescriptors = ConnectionStatusManager.ConnectionStatusDecriptors //Select Array to avoid error if not set correctly in option XML
                    .Where(descriptor => OptionService.ConnectionStatusReportSelectedStatusIDs.Any(s => descriptor.ID == s))
                    .ToArray();
            }
        }

        /// <summary>
        /// Builds a new array on each access, holding all known descriptors except the
        /// not-available one.
        /// </summary>
        public static ConnectionStatusDescriptor[] DefaultStatusSelection => ConnectionStatusManager.ConnectionStatusDecriptors.Where(c => c.ID != NotAvailableStatusID).ToArray();

        protected override ReportResult Generate(object data, ReportParameterInfo parameter)
        {
            var connections = (List<Connection>)data;

            // A null list yields a result with null content, so Execute returns false.
            if (connections == null)
            {
                return new ReportResult(this, null, parameter);
            }

            var content = new StringBuilder();

            HtmlHeader(content, Title, this.ReportID);
            this.WriteTitleSection(content);
            HtmlExportService.WriteItemContentStart("Header" + ApplicationManager.Descriptor.ApplicationTag, content);

            var headers = new List<string> { string.Empty, Properties.UIResources.lblName, Properties.UIResources.lblFolder, Properties.UIResources.lblType, Properties.UIResources.lblStatus };
            // The message header and the message cell below are both gated by the same flag, so
            // each row has as many cells as there are headers.
            if (showStatusMessage)
            {
                headers.Add(Properties.UIResources.lblMessage);
            }

            content.Append(HtmlExportService.GetRowTable(
                headers.ToArray(),
                connections.Select(connection =>
                {
                    var cells = new List<string>
                    {
                        HtmlExportService.GetImageFromConnection(connection),
                        "<span class=\"data-section--label\">" + HtmlExportService.GetRowValueHref(ProtocolHandlerManager.GenerateUri(connection, ProtocolHandlerAction.Open), connection.NameExpanded) + "</span>",
                        HtmlUtils.HtmlEncode(@"\" + connection.GroupMain),
                        ConnectionTypeManager.GetTypeName(connection),
                        HtmlUtils.HtmlEncode(ConnectionStatusManager.GetConnectionStatusText(connection.Status))
                    };

                    if (showStatusMessage)
                    {
                        cells.Add(HtmlUtils.HtmlEncode(connection.StatusMessage));
                    }

                    return cells.ToArray();
                }).ToArray(), true));

            HtmlExportService.WriteItemContentEnd(content);

            HtmlFooter(content);

            return new ReportResult(this, content.ToString(), parameter);
        }

        protected override object GetData(ReportParameterInfo parameter)
        {
            return EngineCurrencyManager.CurrentUIEngine.ConnectionWithSubConnections.Where(connection =>
            {
                // Example: a connection with an empty Status is kept only when the not-available
                // descriptor is selected, which the default selection never includes.
                return this.selectedConnectionStatusDescriptors.Any(s => connection.Status == s.ID || (s.ID == NotAvailableStatusID && String.IsNullOrEmpty(connection.Status)));
            }).OrderBy(connection => connection.NameFull).ThenBy(connection => connection.NameExpanded).ToList();
        }
    }
}
