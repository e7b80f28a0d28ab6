/*
 * Context menu for one connection log entry, built from a GTK Builder definition whose signal
 * handlers Autoconnect binds to the private methods here by name. Handlers for the single entry
 * pass it to LogActions or select its connection in the main form. The three export handlers
 * ignore the entry and walk every top-level row of the supplied tree view, writing twelve columns
 * to CSV, HTML or XML. Each export opens a save panel and receives the chosen path in a callback,
 * and write failures are shown as an error message instead of propagating. The owner supplies
 * Refresh so the log list can reload after a change.
 */
using System;
using System.Linq;
using System.Text;
using Client.Helpers;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.Utils;
using Gtk;
using Action = System.Action;

namespace Client.Views.Controls
{
    public class LogEntityMenu : Menu
    {
        /// <summary>
        /// Entry the menu acts on; OnFocusSession is the only handler that checks it for null
        /// before use.
        /// </summary>
        private readonly ConnectionLogEntity logEntity;
        /// <summary>
        /// Source of the rows for all three exports; its model is read by column index at export
        /// time, so exports reflect the rows present when the path is chosen.
        /// </summary>
        private readonly TreeView treeViewLogs;
        /// <summary>
        /// Set-only callback supplied by the owner to reload the log list; invoked after flagging
        /// the entry closed and from the Refresh item, and skipped silently when unset.
        /// </summary>
        public Action Refresh { private get; set; }

        /// <summary>
        /// The public constructor creates a fresh Builder, so each menu instance owns its own
        /// widget tree.
        /// </summary>
        public LogEntityMenu(ConnectionLogEntity entity, TreeView treeView) : this(entity, BuilderHelper.CreateBuilder(), treeView) { }

        /// <summary>
        /// The base Menu wraps the raw "MainWidget" object from the builder; Autoconnect must run
        /// on this instance so the handler methods below get bound, and Translate then applies
        /// localized labels.
        /// </summary>
        private LogEntityMenu(ConnectionLogEntity entity, Builder builder, TreeView treeView) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            this.logEntity = entity;
            this.treeViewLogs = treeView;
        }

        private void OnFocusSession(object sender, EventArgs args)
        {
            if (logEntity == null)
            {
                return;
            }

            // The connection is looked up by the string form of ConnectionID in the current UI
            // engine, then handed to the main form for selection.
            UIManager.FrmMain.SelectConnection(EngineCurrencyManager.CurrentUIEngine.FindConnection(logEntity.ConnectionID.ToString()));
        }

        private void OnViewDetails(object sender, EventArgs args)
        {
            LogActions.ViewLogEntry(logEntity);
        }

        private void OnViewOnOpenComment(object sender, EventArgs args)
        {
            LogActions.ViewLogOpenPrompt(logEntity);
        }

        private void OnViewOnCloseComment(object sender, EventArgs args)
        {
            LogActions.ViewLogClosePrompt(logEntity);
        }

        private void OnEditNotes(object sender, EventArgs args)
        {
            LogActions.EditLogEntryComment(logEntity);
        }

        private void OnFlagAsClosed(object sender, EventArgs args)
        {
            LogActions.FlagAsClosed(logEntity);

            // Refresh runs after FlagAsClosed returns so the list shows the entry's new closed
            // state.
            Refresh?.Invoke();
        }

        private void OnRefresh(object sender, EventArgs args)
        {
            Refresh?.Invoke();
        }

        #region ExportEvents
        /// <summary>
        /// Each export handler opens a save panel filtered to its format with a suggested name for
        /// that extension, and passes the matching Export method as the callback that receives the
        /// chosen path.
        /// </summary>
        private void OnExportCsv(object sender, EventArgs args)
        {
            var fileName = string.Empty.ToNotNullOrEmpty(".csv");
            UIManager.ShowSavePanel(FilterConsts.CSV_FILTER, fileName, ExportCsv);
        }

        private void OnExportHtml(object sender, EventArgs args)
        {
            var fileName = string.Empty.ToNotNullOrEmpty(".html");
            UIManager.ShowSavePanel(FilterConsts.HTML_FILTER, fileName, ExportHtml);
        }

        private void OnExportXml(object sender, EventArgs args)
        {
            var fileName = string.Empty.ToNotNullOrEmpty(".xml");
            UIManager.ShowSavePanel(FilterConsts.XML_FILTER, fileName, ExportXml);
        }

        private void ExportCsv(string filePath)
        {
            // A null or empty path returns without writing anything.
            if (string.IsNullOrEmpty(filePath))
            {
                return;
            }

            var sbData = new StringBuilder();
            // Headings are localized resource strings; their order fixes the field order for every
            // row below, and the HTML and XML exports use the same order.
            var header = Csv.WriteCsvItems(new[] { UIResources.gbMessage, UIResources.gbLogDate, UIResources.gbEndDate, UIResources.gbRecording, UIResources.gbOnOpenComment, UIResources.gbActiveTime, UIResources.gbDuration, UIResources.gbOnCloseComment, UIResources.gbDatabaseUsername, UIResources.gbUserName, UIResources.gbHost, UIResources.gbConnectionType });
            sbData.AppendLine(header);
            int i = 0;
            // IterNthChild with an index reads the nth top-level row and returns false past the
            // last one; i++ is post-increment, so the first call reads row 0. With an empty model
            // only the header line is written.
            while (treeViewLogs.Model.IterNthChild(out var node, i++))
            {
                // Model columns are read in the order 0, 2, 3, 4, 1, then 5 through 11, so column
                // 1 lands in the fifth field, under the open-comment heading; null cells become
                // empty strings.
                var line = Csv.WriteCsvItems(new[] {(treeViewLogs.Model.GetValue(node, 0))?.ToString() ?? string.Empty, (treeViewLogs.Model.GetValue(node, 2))?.ToString() ?? string.Empty, (treeViewLogs.Model.GetValue(node, 3))?.ToString() ?? string.Empty, (treeViewLogs.Model.GetValue(node, 4))?.ToString() ?? string.Empty, (treeViewLogs.Model.GetValue(node, 1))?.ToString() ?? string.Empty, (treeViewLogs.Model.GetValue(node, 5))?.ToString() ?? string.Empty, (treeViewLogs.Model.GetValue(node, 6))?.ToString() ?? string.Empty, (treeViewLogs.Model.GetValue(node, 7))?.ToString() ?? string.Empty, (treeViewLogs.Model.GetValue(node, 8))?.ToString() ?? string.Empty, (treeViewLogs.Model.GetValue(node, 9))?.ToString() ?? string.Empty, (treeViewLogs.Model.GetValue(node, 10))?.ToString() ?? string.Empty, (treeViewLogs.Model.GetValue(node, 11))?.ToString() ?? string.Empty});
                sbData.AppendLine(line);
            }

            // The whole text is built in memory before writing; an I/O failure such as a denied
            // path is reported through an error message rather than thrown to the caller.
            try
            {
                System.IO.File.WriteAllText(filePath, sbData.ToString());
            }
            catch (Exception exception)
            {
                UIManager.ShowErrorMessage(exception.Message);
            }
        }

        private void ExportHtml(string filePath)
        {
            if (string.IsNullOrEmpty(filePath))
            {
                return;
            }

            // The page title is the last '/'-separated segment of the path cut at its first dot,
            // e.g. "/tmp/logs.v2.html" gives "logs".
            var fileName = filePath.Split('/').Last().Split('.').First();
            var listHeader = new System.Collections.Generic.List<string>();
            // lAllData collects one string array per row, while listHeader is a reusable per-row
            // buffer that is copied with ToArray and then cleared.
            var lAllData = new System.Collections.Generic.List<string[]>();
            StringBuilder sb = new StringBuilder();
            StringBuilder sbBody = new StringBuilder();
            sb.AppendLine("<!doctype html>");
            sb.AppendLine("<html>");
            sb.AppendLine("<head>");
            sb.AppendFormat("<title>{0}</title>", fileName);
            sb.AppendLine(@"<meta charset=""UTF-8"">");

            // Style text comes from an embedded CSS resource, is prepared by ManifestManager and
            // is inlined in the head.
            var styleText = ManifestManager.PrepareCssText(ReportDescriptor.GetCssText("Daldevel.RemoteDesktopManager.Resources.CSS.ExportHtmlStyle.css", new Guid("{66079BB7-D174-4E0A-895B-CC9025F52975}"), true));
            sb.Append(styleText);

            sb.AppendLine("</head>");
            // The body is assembled separately in sbBody and appended after the head is closed;
            // its header block shows the report SVG icon, the file name and the fixed caption
            // "Export".
            sbBody.AppendLine(@"<div class=""dashboard-header"">");
            sbBody.AppendFormat("  <div class=\"image-container\">\n                            {0}\n\t                        </div>\n\t                        <span class=\"dashboard-header_title\">\n\t\t                        <span class=\"title-style\">{1}</span>\n\t\t                        <small>{2}</small>\n\t                        </span>", ImageResources.GetSvgRaw(SvgNames.Report, ImagePaletteType.Logs), fileName, "Export");

            sbBody.AppendLine("\n                        </div>");

            // WriteItemContentStart and WriteItemContentEnd bracket the table appended between
            // them.
            Kernel.HtmlExportService.WriteItemContentStart("DataEntry", sbBody);

            int i = 0;
            while (treeViewLogs.Model.IterNthChild(out var node, i++))
            {
                // Same column order as the CSV export, with model column 1 placed fifth.
                listHeader.Add((treeViewLogs.Model.GetValue(node, 0))?.ToString() ?? string.Empty);
                listHeader.Add((treeViewLogs.Model.GetValue(node, 2))?.ToString() ?? string.Empty);
                listHeader.Add((treeViewLogs.Model.GetValue(node, 3))?.ToString() ?? string.Empty);
                listHeader.Add((treeViewLogs.Model.GetValue(node, 4))?.ToString() ?? string.Empty);
                listHeader.Add((treeViewLogs.Model.GetValue(node, 1))?.ToString() ?? string.Empty);
                listHeader.Add((treeViewLogs.Model.GetValue(node, 5))?.ToString() ?? string.Empty);
                listHeader.Add((treeViewLogs.Model.GetValue(node, 6))?.ToString() ?? string.Empty);
                listHeader.Add((treeViewLogs.Model.GetValue(node, 7))?.ToString() ?? string.Empty);
                listHeader.Add((treeViewLogs.Model.GetValue(node, 8))?.ToString() ?? string.Empty);
                listHeader.Add((treeViewLogs.Model.GetValue(node, 9))?.ToString() ?? string.Empty);
                listHeader.Add((treeViewLogs.Model.GetValue(node, 10))?.ToString() ?? string.Empty);
                listHeader.Add((treeViewLogs.Model.GetValue(node, 11))?.ToString() ?? string.Empty);

                lAllData.Add(listHeader.ToArray());
                listHeader.Clear();
            }

            // GetRowTable builds the table from the localized headings and the collected rows.
            sbBody.Append(Kernel.HtmlExportService.GetRowTable(new[] { UIResources.gbMessage, UIResources.gbLogDate, UIResources.gbEndDate, UIResources.gbRecording, UIResources.gbOnOpenComment, UIResources.gbActiveTime, UIResources.gbDuration, UIResources.gbOnCloseComment, UIResources.gbDatabaseUsername, UIResources.gbUserName, UIResources.gbHost, UIResources.gbConnectionType }, lAllData.ToArray(), false));

            Kernel.HtmlExportService.WriteItemContentEnd(sbBody);
            sb.Append(sbBody);
            sb.AppendLine("</html>");

            try
            {
                System.IO.File.WriteAllText(filePath, sb.ToString());
            }
            catch (Exception exception)
            {
                UIManager.ShowErrorMessage(exception.Message);
            }
        }

        private void ExportXml(string filePath)
        {
            if (string.IsNullOrEmpty(filePath))
            {
                return;
            }

            StringBuilder sbData = new StringBuilder();

            // The XML declaration and root element are written by hand; "_x0020_" in the root name
            // is the XML name encoding of a space.
            sbData.AppendLine("<?xml version='1.0' standalone='yes'?>");
            sbData.AppendLine("<Data_x0020_Export>");

            int i = 0;
            while (treeViewLogs.Model.IterNthChild(out var node, i++))
            {
                // Each row becomes a Table1 element whose children, built by GetXmlNode, are named
                // after the localized headings and hold the cell text, in the same column order as
                // the CSV export.
                sbData.AppendLine("<Table1>");
                    sbData.AppendLine(ImportExportManager.GetXmlNode(UIResources.gbMessage, (treeViewLogs.Model.GetValue(node, 0))?.ToString() ?? string.Empty));
                    sbData.AppendLine(ImportExportManager.GetXmlNode(UIResources.gbLogDate, (treeViewLogs.Model.GetValue(node, 2))?.ToString() ?? string.Empty));
                    sbData.AppendLine(ImportExportManager.GetXmlNode(UIResources.gbEndDate, (treeViewLogs.Model.GetValue(node, 3))?.ToString() ?? string.Empty));
                    sbData.AppendLine(ImportExportManager.GetXmlNode(UIResources.gbRecording, (treeViewLogs.Model.GetValue(node, 4))?.ToString() ?? string.Empty));
                    sbData.AppendLine(ImportExportManager.GetXmlNode(UIResources.gbOnOpenComment, (treeViewLogs.Model.GetValue(node, 1))?.ToString() ?? string.Empty));
                    sbData.AppendLine(ImportExportManager.GetXmlNode(UIResources.gbActiveTime, (treeViewLogs.Model.GetValue(node, 5))?.ToString() ?? string.Empty));
                    sbData.AppendLine(ImportExportManager.GetXmlNode(UIResources.gbDuration, (treeViewLogs.Model.GetValue(node, 6))?.ToString() ?? string.Empty));
                    sbData.AppendLine(ImportExportManager.GetXmlNode(UIResources.gbOnCloseComment, (treeViewLogs.Model.GetValue(node, 7))?.ToString() ?? string.Empty));
                    sbData.AppendLine(ImportExportManager.GetXmlNode(UIResources.gbDatabaseUsername, (treeViewLogs.Model.GetValue(node, 8))?.ToString() ?? string.Empty));
                    sbData.AppendLine(ImportExportManager.GetXmlNode(UIResources.gbUserName, (treeViewLogs.Model.GetValue(node, 9))?.ToString() ?? string.Empty));
                    sbData.AppendLine(ImportExportManager.GetXmlNode(UIResources.gbHost, (treeViewLogs.Model.GetValue(node, 10))?.ToString() ?? string.Empty));
                    sbData.AppendLine(ImportExportManager.GetXmlNode(UIResources.gbConnectionType, (treeViewLogs.Model.GetValue(node, 11))?.ToString() ?? string.Empty));
                sbData.AppendLine("</Table1>");
            }

            sbData.AppendLine("</Data_x0020_Export>");

            // As in the other exports, a write failure is shown as an error message.
            try
            {
                System.IO.File.WriteAllText(filePath, sbData.ToString());
            }
            catch (Exception exception)
            {
                UIManager.ShowErrorMessage(exception.Message);
            }
        }
        #endregion
    }
}
