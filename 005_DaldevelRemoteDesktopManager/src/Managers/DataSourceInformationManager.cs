/*
 * Writes HTML fragments into a caller-supplied StringBuilder, and Export wraps a data source's
 * information HTML in a full XHTML page. BeginTable opens a div, an optional title div, a table
 * and a tbody, in that order. Rows are then appended with the AddRow overloads, AddHeaderRow or
 * AddRowBarChart. EndTable closes tbody, table and div in reverse order, so each BeginTable needs
 * exactly one EndTable. The row methods write three cells (label, value, subvalue), which the
 * blank spacer row spans by default.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class DataSourceInformationManager
    {
        /// <summary>
        /// Writes nothing when the builder or the name is null or empty. An empty cssClass gives a
        /// bare div. In the format string, placeholder {0} is the text and {1} the class.
        /// </summary>
        public static void AddHeader(StringBuilder sb, string name, string cssClass = "HeaderTitle")
        {
            if (sb == null)
            {
                return;
            }

            if (string.IsNullOrEmpty(name))
            {
                return;
            }

            if (string.IsNullOrEmpty(cssClass))
            {
                sb.AppendFormat("<div>{0}</div>", name);
            }
            else
            {
                sb.AppendFormat("<div class=\"{1}\">{0}</div>", name, cssClass);
            }

            sb.AppendLine();
        }

        public static void AddHeaderRow(StringBuilder sb, IEnumerable<string> values, string cssClass = "label")
        {
            // Materializing the sequence once lets Count, First and Skip each enumerate it without
            // re-running a lazy source.
            values = values.ToList();
            if (values.Count() == 0)
            {
                return;
            }

            sb.AppendLine(@"<tr>");
            string name = values.First();
            // Only the first cell gets the extra small class: values ["Name","A","B"] give one
            // "label small" cell followed by two "label" cells.
            sb.AppendFormat("<td class=\"{1} small\">{0}</td>", name, cssClass);
            sb.AppendLine();

            values.Skip(1).ForEach(v =>
            {
                sb.AppendFormat("<td class=\"{1}\">{0}</td>", v, cssClass);
                sb.AppendLine();
            });

            sb.AppendLine(@"</tr>");
        }

        public static void AddRow(StringBuilder sb, IEnumerable<string> values, string cssClassFirstItem = "value", string cssClass = "value")
        {
            values = values.ToList();
            if (values.Count() == 0)
            {
                return;
            }

            sb.AppendLine(@"<tr>");
            string name = values.First();
            // The first cell uses cssClassFirstItem and every later cell uses cssClass, so callers
            // can style the leading column differently.
            sb.AppendFormat("<td class=\"{1}\">{0}</td>", name, cssClassFirstItem);
            sb.AppendLine();

            values.Skip(1).ForEach(v =>
            {
                sb.AppendFormat("<td class=\"{1}\">{0}</td>", v, cssClass);
                sb.AppendLine();
            });

            sb.AppendLine(@"</tr>");
        }

        /// <summary>
        /// Emits a spacer row with one blank cell spanning colSpan columns, three by default, the
        /// same count of cells the label rows write.
        /// </summary>
        public static void AddRow(StringBuilder sb, int colSpan = 3)
        {
            if (sb == null)
            {
                return;
            }

            sb.AppendLine(@"<tr>");
            sb.AppendFormat("<td class=\"blank\" colspan=\"{0}\" />", colSpan);
            sb.AppendLine();
            sb.AppendLine(@"</tr>");
        }

        public static void AddRow(StringBuilder sb, string label, bool value, string subValue = null)
        {
            if (sb == null)
            {
                return;
            }

            sb.AppendLine(@"<tr>");
            sb.AppendFormat("<td class=\"label small\">{0}</td>", label);
            sb.AppendLine();
            // True renders a filled square with the success class; false renders an empty square
            // with the fail class.
            sb.AppendFormat("<td class=\"value {0}\">{1}</td>", value ? "success" : "fail", value ? "■" : "□");
            sb.AppendLine();

            // An empty cell is still written when there is no subValue, so the row keeps three
            // cells.
            if (string.IsNullOrEmpty(subValue))
            {
                sb.Append("<td></td>");
            }
            else
            {
                sb.AppendFormat("<td class=\"subvalue\">{0}</td>", subValue);
            }

            sb.AppendLine();
            sb.AppendLine(@"</tr>");
        }

        public static void AddRow(StringBuilder sb, string label, string value, string subValue = null, string valueToolTip = null, string subValueToolTip = null)
        {
            if (sb == null)
            {
                return;
            }

            sb.AppendLine(@"<tr>");
            sb.AppendFormat("<td class=\"label small\">{0}</td>", label);
            sb.AppendLine();
            // The title attribute, with its leading space, is added only when a tooltip is given.
            // Otherwise {1} becomes empty and the tag reads class="value">.
            sb.AppendFormat("<td class=\"value\"{1}>{0}</td>", value, string.IsNullOrEmpty(valueToolTip) ? string.Empty : string.Format(" title=\"{0}\"", valueToolTip));
            sb.AppendLine();

            if (string.IsNullOrEmpty(subValue))
            {
                sb.Append("<td></td>");
            }
            else
            {
                sb.AppendFormat("<td class=\"subvalue\"{1}>{0}</td>", subValue, string.IsNullOrEmpty(subValueToolTip) ? string.Empty : string.Format(" title=\"{0}\"", subValueToolTip));
            }

            sb.AppendLine();
            sb.AppendLine(@"</tr>");
        }

        public static void AddRowBarChart(StringBuilder sb, string label, double percent, string description)
        {
            sb.AppendLine(@"<tr>");
            sb.AppendFormat("<td class=\"label small\">{0}</td>", label);
            sb.AppendLine();
            sb.AppendLine("<td class=\"blank\" colspan=\"2\">");
            sb.AppendLine("<div class=\"colcontainer\">");

            // The width is percent with one decimal, so 42.37 becomes "width: 42.4%". At 100 or
            // more, " full" is appended to the col class. The description goes in a span that
            // keeps its whitespace.
            sb.AppendFormat("<div class=\"col green{2}\" style=\"width: {0:0.0}%; \"><span style=\"white-space: pre;\">{1}</span></div>", percent, description, percent >= 100 ? " full" : string.Empty);
            sb.AppendLine();
            sb.AppendLine("</div>");
            sb.AppendLine(@"</td>");
            sb.AppendLine(@"</tr>");
        }

        /// <summary>
        /// Opens a div with the class and writes the name right after the opening tag. No closing
        /// tag is written here.
        /// </summary>
        public static void BeginHeader(StringBuilder sb, string name, string cssClass = "Container")
        {
            BeginTag(sb, "div", cssClass, name);
        }

        static void BeginDiv(StringBuilder sb, string cssClass)
        {
            BeginTag(sb, "div", cssClass);
        }

        public static void BeginTable(StringBuilder sb, string name = null, string cssClass1 = "Container", string cssClass2 = "title", string cssClass3 = null)
        {
            if (sb == null)
            {
                return;
            }

            BeginDiv(sb, cssClass1);
            // A null or empty name skips the title div through AddHeader's own checks.
            AddHeader(sb, name, cssClass2);
            BeginTable2(sb, cssClass3);
        }

        public static void EndTable(StringBuilder sb)
        {
            if (sb == null)
            {
                return;
            }

            sb.AppendLine(@"</tbody>");
            sb.AppendLine(@"</table>");
            sb.AppendLine(@"</div>");
        }

        static void BeginTable2(StringBuilder sb, string cssClass)
        {
            BeginTag(sb, "table", cssClass);
            BeginTag(sb, "tbody");
        }

        /// <summary>
        /// Writes only an opening tag, never its closing one. The class attribute appears only for
        /// a non-empty cssClass, and a given value follows the tag on the same line.
        /// </summary>
        static void BeginTag(StringBuilder sb, string tag, string cssClass = null, string value = null)
        {
            if (sb == null)
            {
                return;
            }

            if (string.IsNullOrEmpty(tag))
            {
                return;
            }

            if (string.IsNullOrEmpty(cssClass))
            {
                sb.AppendFormat("<{0}>", tag);
            }
            else
            {
                sb.AppendFormat("<{0} class=\"{1}\">", tag, cssClass);
            }

            if (!string.IsNullOrEmpty(value))
            {
                sb.Append(value);
            }

            sb.AppendLine();
        }

        /// <summary>
        /// Returns null for a null source. Otherwise it returns an XHTML 1.0 Strict page titled
        /// "Name (Type)", with the embedded stylesheet in head and the source's information HTML as
        /// the body.
        /// </summary>
        public static string Export(BaseConnectionDataSource dataSource)
        {
            if (dataSource == null)
            {
                return null;
            }

            StringBuilder sb = new StringBuilder();
            var informationHtml = dataSource.Information.GetHtml();

            sb.AppendLine(@"<!DOCTYPE html PUBLIC ""-//W3C//DTD XHTML 1.0 Strict//EN"" ""http://www.w3.org/TR/xhtml1/DTD/xhtml1-strict.dtd"">");
            sb.AppendLine(@"<html xmlns=""http://www.w3.org/1999/xhtml"">");
            sb.AppendLine(@"<head>");
            sb.AppendFormat(@"    <title>{0} ({1})</title>", dataSource.Name, dataSource.DataSourceType);
            sb.AppendLine();
            // The stylesheet text comes from an embedded resource and is passed through
            // PrepareCssText before being placed in head.
            sb.Append(ManifestManager.PrepareCssText(ManifestManager.GetText("Daldevel.RemoteDesktopManager.Resources.CSS.MyDataSourceInformationHtmlStyle.css")));
            sb.AppendLine();
            sb.AppendLine(@"</head>");
            sb.AppendLine(@"<body>");
            sb.Append(informationHtml);
            sb.AppendLine();

            sb.AppendLine(@"</body>");
            sb.AppendLine(@"</html>");

            return sb.ToString();
        }
    }
}
