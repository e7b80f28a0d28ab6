/*
 * Builds an HTML table report of every non-group connection, subconnections included, in the
 * current UI engine. GetData filters out group entries and sorts the list by main group, then by
 * expanded name. The base Execute or Refresh hands that list to Generate. Generate wraps a
 * five-column table in the shared header, the title section and the footer. Each row holds the
 * connection image, a name linked to its protocol-handler open URI, the folder with a leading
 * backslash, the type name and the encoded description.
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
    public class ConnectionReportDescriptor: ReportDescriptor
    {
        public ConnectionReportDescriptor()
        {
            // The fixed ReportID is the key GetCssText uses to look up a per-report stylesheet
            // saved in the options.
            this.ReportID = new Guid("42B53A77-0076-4112-87DD-D284AD5F3F0B");
            this.ReportType = ReportType.MacroConnection;
            this.Name = BusinessResources.ReportType_Connection;
            this.Category = ReportCategory.Data;
            this.SvgName = SvgNames.Root; 
        }

        protected override ReportResult Generate(object data, ReportParameterInfo parameter)
        {
            // Null data gives a result with null content, which Execute treats as failure, so no
            // viewer opens.
            if (data == null)
            {
                return new ReportResult(this, null, parameter);
            }

            // The cast expects the List<Connection> that GetData returns; any other type throws
            // InvalidCastException.
            var connections = (List<Connection>)data;

            var content = new StringBuilder();

            HtmlHeader(content, Title, this.ReportID);
            this.WriteTitleSection(content);
            // This opened content block is closed by WriteItemContentEnd after the table.
            HtmlExportService.WriteItemContentStart("Header" + ApplicationManager.Descriptor.ApplicationTag, content);

            // The first header is empty because the first column holds the connection image, not
            // text.
            content.Append(HtmlExportService.GetRowTable(
                new[]
                {
                    string.Empty,
                    Properties.UIResources.lblName,
                    Properties.UIResources.lblFolder,
                    Properties.UIResources.lblConnectionType,
                    Properties.UIResources.lblDescription
                },
                connections.Select(connection => new[]
                {
                    HtmlExportService.GetImageFromConnection(connection),
                    "<span class=\"data-section--label\">" + HtmlExportService.GetRowValueHref(ProtocolHandlerManager.GenerateUri(connection, ProtocolHandlerAction.Open), connection.NameExpanded) + "</span>",
                    HtmlUtils.HtmlEncode(@"\" + connection.GroupMain),
                    ConnectionTypeManager.GetTypeName(connection),
                    HtmlUtils.HtmlEncode(connection.Description),
                }).ToArray(), true));

            HtmlExportService.WriteItemContentEnd(content);

            HtmlFooter(content);

            return new ReportResult(this, content.ToString(), parameter);
        }

        protected override object GetData(ReportParameterInfo parameter)
        {
            // Sorting example: entries in folders B and A come out with A's entries first, each
            // folder ordered by expanded name.
            return EngineCurrencyManager.CurrentUIEngine.ConnectionWithSubConnections.Where(connection => !ConnectionDefinitionManager.IsGroupType(connection)).OrderBy(connection => connection.GroupMain).ThenBy(connection => connection.NameExpanded).ToList();
        }
    }
}
