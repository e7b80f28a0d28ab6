/*
 * Builds HTML export fragments by forwarding to the static HtmlExportManager, mostly by appending
 * into StringBuilder instances that the caller owns. Get methods return markup strings, while
 * Write methods append to the builder they are given. To assemble an item, a caller calls
 * WriteItemContentStart, appends its content, then calls WriteItemContentEnd on the same builder.
 * Two members carry their own logic: ToDateString formats a nullable date, and the four-argument
 * WriteItemContent wraps a non-empty section between those start and end calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Services
{
    public class HtmlExportService : IHtmlExportService
    {
        public string ServiceName
        {
            get
            {
                return "HtmlExportService";
            }
        }

        /// <summary>
        /// Exports a whole list of connections under one title in a single call, returning the
        /// result as a string.
        /// </summary>
        public string Export(List<Connection> connections, string title, HtmlExportParameters parameters)
        {
            return HtmlExportManager.Export(connections, title, parameters);
        }

        public string GetImageFromConnection(Connection connection)
        {
            return HtmlExportManager.GetImageFromConnection(connection);
        }

        /// <summary>
        /// Maps onto GetRowLabel by parameter name: labelValue becomes the label, className the
        /// class, and the title is fixed to an empty string.
        /// </summary>
        public string GetLabelValueRow(string className, string labelValue)
        {
            return HtmlExportManager.GetRowLabel(labelValue, className, "");
        }

        public string GetProtectedBlock(string data, HtmlExportParameters parameters)
        {
            return HtmlExportManager.GetProtectedBlock(data, parameters);
        }

        public string GetRow(string label, string value, string icon = "", string action = "")
        {
            return HtmlExportManager.GetRow(label, value, icon, action);
        }

        public string GetRowLabel(string label, string className = "", string title = "")
        {
            return HtmlExportManager.GetRowLabel(label, className, title);
        }

        public string GetRowTable(string[] cols, string[][] rows, bool showWhenNoData = false)
        {
            return HtmlExportManager.GetRowTable(cols, rows, false);
        }

        public string GetRowValueDate(DateTime? dateTime, bool longDateFormat = false)
        {
            return HtmlExportManager.GetRowValueDate(dateTime, longDateFormat);
        }

        public string GetRowValueHref(string href, string text = null, bool targetBlank = true, bool isEmail = false)
        {
            return HtmlExportManager.GetRowValueHref(href, text, targetBlank, isEmail);
        }

        /// <summary>
        /// A null date yields an empty string rather than throwing. Otherwise the date is formatted
        /// with the pattern from FormatManager.GetDateFormat(false), and DateTime.ToString applies
        /// the current culture to any culture-sensitive parts.
        /// </summary>
        public string ToDateString(DateTime? dateTime)
        {
            if (!dateTime.HasValue)
                return string.Empty;

            return dateTime.Value.ToString(FormatManager.GetDateFormat(false));
        }

        /// <summary>
        /// Writes nothing when the section is null or holds no text, so no empty wrapper reaches
        /// div.
        /// </summary>
        public void WriteItemContent(StringBuilder section, string htmlStyleName, string imageStyleName, StringBuilder div)
        {
            // The null test comes first, so ToString is only called on an existing builder.
            if (section == null || string.IsNullOrEmpty(section.ToString()))
                return;

            // Start, content and end must run in this order on the same div. For example, a
            // section holding "abc" lands after the start markup and before the end markup, while
            // an empty section leaves div unchanged.
            WriteItemContentStart(htmlStyleName, div);
            div.Append(section);

            WriteItemContentEnd(div);
        }

        /// <summary>
        /// This three-argument overload leaves all of its handling to
        /// HtmlExportManager.WriteItemContent rather than using the checks in the overload above.
        /// </summary>
        public void WriteItemContent(StringBuilder sectionGeneral, string htmlStyleName, StringBuilder div)
        {
            HtmlExportManager.WriteItemContent(sectionGeneral, htmlStyleName, div);
        }

        public void WriteItemContentEnd(StringBuilder div)
        {
            HtmlExportManager.WriteItemContentEnd(div);
        }

        public void WriteItemContentStart(string htmlStyleName, StringBuilder div)
        {
            HtmlExportManager.WriteItemContentStart(htmlStyleName, div);
        }

        public void WriteRow(string className, string label, string value, StringBuilder body, bool skipEmpty = true)
        {
            HtmlExportManager.WriteRow(className, label, value, body, skipEmpty);
        }

        /// <summary>
        /// Like WriteRowHref, WriteRowPhone and WriteRowSkype, this adds a trailing true argument
        /// to the manager call, which callers of the service cannot change.
        /// </summary>
        public void WriteRowDate(string className, string label, DateTime? date, StringBuilder body, bool longDateFormat = false)
        {
            HtmlExportManager.WriteRowDate(className, label, date, body, longDateFormat, true);
        }

        public void WriteRowDescription(string className, string label, string value, StringBuilder body, bool skipEmpty = true, bool htmlEncode = true)
        {
            HtmlExportManager.WriteRowDescription(className, label, value, body, skipEmpty, htmlEncode);
        }

        public void WriteRowHref(string className, string label, string href, StringBuilder body, string svgName = "", ImagePaletteType palette = ImagePaletteType.Link)
        {
            HtmlExportManager.WriteRowHref(className, label, href, body, svgName, palette, true);
        }

        /// <summary>
        /// allowRevealPassword defaults to false. The value, the export parameters and the flag are
        /// all forwarded together.
        /// </summary>
        public void WriteRowPassword(string className, string label, string value, HtmlExportParameters parameters, StringBuilder body, bool allowRevealPassword = false)
        {
            HtmlExportManager.WriteRowPassword(className, label, value, parameters, body, allowRevealPassword);
        }

        public void WriteRowPhone(string className, string label, string phone, StringBuilder body)
        {
            HtmlExportManager.WriteRowPhone(className, label, phone, body, true);
        }

        public void WriteRowSkype(string className, string label, string phoneOrUsername, StringBuilder body)
        {
            HtmlExportManager.WriteRowSkype(className, label, phoneOrUsername, body, true);
        }

        /// <summary>
        /// Tags arrive as any IEnumerable of strings and are passed to the manager without being
        /// enumerated here.
        /// </summary>
        public void WriteRowTags(string className, string label, IEnumerable<string> ilist, StringBuilder body)
        {
            HtmlExportManager.WriteRowTags(className, label, ilist, body);
        }

        /// <summary>
        /// Appends the title, subtitle and image to the given body builder rather than returning
        /// markup.
        /// </summary>
        public void WriteTitleSection(string title, string subTitle, string image, StringBuilder body)
        {
            HtmlExportManager.WriteTitleSection(title, subTitle, image, body);
        }
    }
}
