/*
 * Base for every report: subclass constructors set identity and display metadata, icons load
 * lazily, and Execute and Refresh run the Configure, GetData, Generate sequence. Execute stops and
 * returns false when Configure returns null, GetData returns null, or Generate yields no content.
 * Otherwise it logs the open and passes the result to the embedded report viewer. Subclasses write
 * HTML into one StringBuilder, starting with HtmlHeader and WriteTitleSection and ending with
 * HtmlFooter; the static tag helpers fill in between. GetCssText looks for a stylesheet saved in
 * the options for the report before falling back to embedded resources.
 */
using System;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Business
{
    public abstract class ReportDescriptor
    {
        /// <summary>
        /// Icon caches, filled on the first read of ImageLarge or ImageSmall and reused afterwards.
        /// </summary>
        private Drawing.Image imageLarge;
        private Drawing.Image imageSmall;
        /// <summary>
        /// Backing field for Title; while it is null or empty, Title returns Name instead.
        /// </summary>
        private string title;

        protected ReportDescriptor()
        {
            // The base constructor runs before subclass constructors, so a subclass can replace
            // these defaults, as the HTML export descriptor does with CssName.
            this.IsCustomizable = true;
            this.CssName = "ReportCss";
        }

        public ReportCategory Category { get; protected set; }

        public string CssName { get; protected set; }

        public string Description { get; protected set; }

        public bool ExportInvisibleColumns { get; protected set; }

        public Drawing.Image ImageLarge
        {
            get
            {
                // The image is loaded once. Because the cache is kept, changing SvgName after the
                // first read does not change the icon.
                if (imageLarge == null)
                {
                    // Without an SvgName the generic report icon is used.
                    if (string.IsNullOrEmpty(this.SvgName))
                    {
                        imageLarge = ImageResources.GetSvgLargeImage(SvgNames.Report, ImagePaletteType.Colored);
                    }
                    else
                    {
                        imageLarge = ImageResources.GetSvgLargeImage(this.SvgName, ImagePaletteType.Colored);
                    }   
                }
                
                return imageLarge;
            }
        }

        public Drawing.Image ImageSmall
        {
            get
            {
                if (imageSmall == null)
                {
                    // Same fallback as ImageLarge: an empty SvgName selects the generic report
                    // icon.
                    if (string.IsNullOrEmpty(this.SvgName))
                    {
                        imageSmall = ImageResources.GetSvgSmallImage(SvgNames.Report, ImagePaletteType.Colored);
                    }
                    else
                    {
                        imageSmall = ImageResources.GetSvgSmallImage(this.SvgName, ImagePaletteType.Colored);
                    }
                }

                return imageSmall;
            }
        }

        public bool IsCustomizable { get; protected set; }

        public bool IsSecuritySupported { get; protected set; }

        /// <summary>
        /// Every report is visible unless a subclass overrides this.
        /// </summary>
        public virtual bool IsVisible => true;

        public string Name { get; protected set; }

        public Guid ReportID { get; protected set; }

        public ReportType ReportType { get; protected set; }

        public string SvgName { get; protected set; }

        public virtual string Title
        {
            get
            {
                // Example: a descriptor that never sets Title shows its Name.
                if (string.IsNullOrEmpty(title))
                {
                    return Name;
                }

                return title;
            }
            protected set => title = value;
        }

        /// <summary>
        /// Looks in three places and returns the first non-empty text. It checks the stylesheet
        /// saved in the options for reportID, then an embedded resource under the CSS namespace,
        /// then an embedded resource with exactly the given name. It returns an empty string when
        /// none is found.
        /// </summary>
        public static string GetCssText(string defaultFileName, Guid reportID, bool forceCSSTag = true)
        {
            var optionFileContent = ReportService.GetOptionReportCSS(reportID);

            if (!string.IsNullOrEmpty(optionFileContent))
            {
                // With forceCSSTag false the raw CSS is returned; otherwise PrepareCssText
                // prepares it for inclusion in the head.
                if (forceCSSTag == false)
                {
                    return optionFileContent;
                }

                return ManifestManager.PrepareCssText(optionFileContent); // Need style tag.
            }


            // Example: "ReportCss" becomes
            // "Daldevel.RemoteDesktopManager.Resources.CSS.ReportCss.css", because ".css" is
            // appended only when missing. A full resource path is tried unchanged in the next
            // step.
            var reportIDFile = ManifestManager.GetText(@"Daldevel.RemoteDesktopManager.Resources.CSS." + defaultFileName + (!defaultFileName.EndsWith(".css") ? ".css" : string.Empty));

            if (!string.IsNullOrEmpty(reportIDFile))
            {
                if (forceCSSTag == false)
                {
                    return reportIDFile;
                }

                return ManifestManager.PrepareCssText(reportIDFile); // Need style tag.
            }


            var cssFile = ManifestManager.GetText(defaultFileName);

            if (!string.IsNullOrEmpty(cssFile))
            {
                if (forceCSSTag == false)
                {
                    return cssFile;
                }

                return ManifestManager.PrepareCssText(cssFile); // Need style tag.
            }

            // With no stylesheet found, the header is written without any style block.
            return string.Empty;
        }

        /// <summary>
        /// A subclass that returns null here cancels Execute before any data is read.
        /// </summary>
        public virtual ReportParameterInfo Configure()
        {
            return new ReportParameterInfo();
        }

        public virtual bool Execute(bool undocked=false)
        {
            var parameter = Configure();
            if (parameter == null)
            {
                return false;
            }

            // Data is fetched only after configuration succeeds, and a null result stops the run
            // before Generate.
            var data = GetData(parameter);
            if (data == null)
            {
                return false;
            }

            var result = Generate(data, parameter);
            // A null result or empty content counts as failure, so nothing is logged and no viewer
            // opens.
            if (result == null || string.IsNullOrEmpty(result.Content))
            {
                return false;
            }

            // Logging and opening the viewer happen only after content exists, in this order.
            LogManager.LogReportOpened(this);
            Kernel.Kernel.EmbeddedViewService.OpenReportViewer(this, result, this.ImageSmall);
            return true;
        }

        public virtual ReportResult Refresh(ReportParameterInfo reportParameterInfo)
        {
            // Unlike Execute, there are no checks here: null data still goes to Generate, so
            // Generate must handle null. Whatever Generate returns, null included, is passed back
            // to the caller.
            var data = this.GetData(reportParameterInfo);
            return this.Generate(data, reportParameterInfo);
        }

        /// <summary>
        /// Example: id "a" and class "b" give id="a" class="b". When both are empty the result is
        /// an empty string, and callers then write the bare tag.
        /// </summary>
        protected static string HtmlAttributes(string id, string classId = null)
        {
            string attributes = string.Empty;

            if (string.IsNullOrEmpty(id) == false)
            {
                attributes += $" id=\"{id}\"";
            }

            if (string.IsNullOrEmpty(classId) == false)
            {
                attributes += $" class=\"{classId}\"";
            }

            return attributes.Trim();
        }

        /// <summary>
        /// Closes the body and html elements that HtmlHeader leaves open.
        /// </summary>
        protected static void HtmlFooter(StringBuilder content)
        {
            content.AppendLine("</body>").AppendLine("</html>");
        }

        /// <summary>
        /// The value is inserted without encoding, so callers pass text that is already HTML-safe;
        /// the same holds for the other column and heading helpers.
        /// </summary>
        protected static void HtmlH1(StringBuilder content, string value, string id = null, string classId = null)
        {
            var attributes = HtmlAttributes(id, classId);

            if (string.IsNullOrEmpty(attributes))
            {
                content.AppendFormat("    <h1>{0}</h1>\r\n", value);
            }
            else
            {
                content.AppendFormat("    <h1 {0}>{1}</h1>\r\n", attributes, value);
            }
        }

        protected static void HtmlH2(StringBuilder content, string value, string id = null, string classId = null)
        {
            var attributes = HtmlAttributes(id, classId);

            if (string.IsNullOrEmpty(attributes))
            {
                content.AppendFormat("    <h2>{0}</h2>\r\n", value);
            }
            else
            {
                content.AppendFormat("    <h2 {0}>{1}</h2>\r\n", attributes, value);
            }
        }

        protected static void HtmlH3(StringBuilder content, string value, string id = null, string classId = null)
        {
            var attributes = HtmlAttributes(id, classId);

            if (string.IsNullOrEmpty(attributes))
            {
                content.AppendFormat("    <h3>{0}</h3>\r\n", value);
            }
            else
            {
                content.AppendFormat("    <h3 {0}>{1}</h3>\r\n", attributes, value);
            }
        }

        protected static void HtmlHeader(StringBuilder content, string title, Guid reportID)
        {
            string reportResourcePath;

            // The Dark theme picks the dark stylesheet; Light and any other theme use the light
            // one.
            switch (UIService.Theme)
            {
                case Theme.Light:
                    reportResourcePath = "Daldevel.RemoteDesktopManager.Resources.CSS.ExportHtmlStyle.css";
                    break;
                case Theme.Dark:
                    reportResourcePath = "Daldevel.RemoteDesktopManager.Resources.CSS.black.ExportHtmlStyleBlack.css";
                    break;
                default:
                    reportResourcePath = "Daldevel.RemoteDesktopManager.Resources.CSS.ExportHtmlStyle.css";
                    break;
            }

            // forceCSSTag keeps its default of true, so the stylesheet is prepared for the head
            // before it is appended.
            var css = GetCssText(reportResourcePath, reportID);

            // Writes everything up to and including the opening body tag. Only the title is
            // HTML-encoded here, and the body stays open until HtmlFooter.
            content.AppendLine( @"<!DOCTYPE html PUBLIC ""-//W3C//DTD XHTML 1.0 Transitional//EN"" ""http://www.w3.org/TR/xhtml1/DTD/xhtml1-transitional.dtd""" )
                .AppendLine(@"<html xmlns=""http://www.w3.org/1999/xhtml"">")
                .AppendLine("<head>")
                .AppendLine(@"<meta http-equiv=""Content-Type"" content=""text/html;"" charset=utf8"" />")
                .AppendFormat( "<title>{0}</title>", HtmlUtils.HtmlEncode(title))
                .AppendLine( @"<meta charset=""UTF-8"">")
                .Append(css)
                .AppendLine("</head>")
                .AppendLine("<body>");
        }

        protected static void HtmlLiEnd(StringBuilder content)
        {
            content.Append("    </li>\r\n");
        }

        protected static void HtmlLiStart(StringBuilder content)
        {
            content.Append("    <li>\r\n");
        }

        protected static void HtmlTableColumn(StringBuilder content, string value, string id = null, string classId = null)
        {
            var attributes = HtmlAttributes(id, classId);

            if (string.IsNullOrEmpty(attributes))
            {
                content.AppendFormat("    <td>{0}</td>\r\n", value);
            }
            else
            {
                content.AppendFormat("    <td {0}>{1}</td>\r\n", attributes, value);
            }
        }

        protected static void HtmlTableColumnEnd(StringBuilder content)
        {
            content.Append("    </td>\r\n");
        }

        protected static void HtmlTableColumnLink(StringBuilder content, string value, string link, string id = null, string classId = null)
        {
            var attributes = HtmlAttributes(id, classId);

            // The same value serves as both the tooltip and the link text, and the link is passed
            // as the connection query value.
            value = $"<a href=\"http://internal.app.example?connection={link}\" title=\"{value}\">{value}</a>";

            if (string.IsNullOrEmpty(attributes))
            {
                content.AppendFormat("    <td>{0}</td>\r\n", value);
            }
            else
            {
                content.AppendFormat("    <td {0}>{1}</td>\r\n", attributes, value);
            }
        }

        protected static void HtmlTableColumnStart(StringBuilder content, string id = null, string classId = null)
        {
            var attributes = HtmlAttributes(id, classId);

            if (string.IsNullOrEmpty(attributes))
            {
                content.Append("    <td>\r\n");
            }
            else
            {
                content.AppendFormat("    <td {0}>\r\n", attributes);
            }
        }

        protected static void HtmlTableColumnURL(StringBuilder content, string value, Connection connection, string id = null, string classId = null)
        {
            var attributes = HtmlAttributes(id, classId);

            // The anchor points at the protocol-handler open URI for the connection, the same
            // target the report tables link to.
            value = $"<a href=\"{ProtocolHandlerManager.GenerateUri(connection, ProtocolHandlerAction.Open)}\" title=\"{value}\">{value}</a>";

            if (string.IsNullOrEmpty(attributes))
            {
                content.AppendFormat("    <td>{0}</td>\r\n", value);
            }
            else
            {
                content.AppendFormat("    <td {0}>{1}</td>\r\n", attributes, value);
            }
        }

        protected static void HtmlTableEnd(StringBuilder content)
        {
            content.Append(@"  </table>");
        }

        /// <summary>
        /// Null or empty labels are skipped rather than written as empty cells, so the row only
        /// holds the non-empty labels.
        /// </summary>
        protected static void HtmlTableHeader(StringBuilder content, string[] strings, string classId = null)
        {
            HtmlTableRowStart(content, classId);

            foreach (string value in strings)
            {
                if (string.IsNullOrEmpty(value) == false)
                {
                    HtmlTableColumn(content, value);
                }
            }

            HtmlTableRowEnd(content);
        }

        protected static void HtmlTableRowEnd(StringBuilder content)
        {
            content.Append("  </tr>\r\n");
        }

        protected static void HtmlTableRowStart(StringBuilder content, string classId = null)
        {
            // Table rows take only a class attribute; no id is passed.
            var attributes = HtmlAttributes(null, classId);

            if (string.IsNullOrEmpty(attributes))
            {
                content.Append("  <tr>\r\n");
            }
            else
            {
                content.AppendFormat("  <tr {0}>\r\n", attributes.Trim());
            }
        }

        protected static void HtmlTableStart(StringBuilder content, string id = null, string classId = null)
        {
            var attributes = HtmlAttributes(id, classId);

            if (string.IsNullOrEmpty(attributes))
            {
                content.Append("  <table>\r\n");
            }
            else
            {
                content.AppendFormat("  <table {0}>\r\n", attributes.Trim());
            }
        }

        /// <summary>
        /// Appends the stylesheet found by GetCssText only when one exists, prepared for the head
        /// by default.
        /// </summary>
        protected static void HtmlTemplate(StringBuilder content, string defaultFileName, Guid reportID)
        {
            var css = GetCssText(defaultFileName, reportID);

            if (!string.IsNullOrEmpty(css))
            {
                content.Append(css);
            }
        }

        protected static void HtmlUlEnd(StringBuilder content)
        {
            content.Append("    </ul>\r\n");
        }

        protected static void HtmlUlStart(StringBuilder content)
        {
            content.Append("    <ul>\r\n");
        }

        protected void WriteTitleSection(StringBuilder content)
        {
            // Uses the uncolored SVG markup and falls back to the custom SVG lookup when the
            // standard one returns nothing.
            var svgRaw = ImageResources.GetSvgRaw(this.SvgName, ImagePaletteType.NoColor);

            if (string.IsNullOrEmpty(svgRaw))
            {
                svgRaw = ImageResources.GetCustomSvgRaw(this.SvgName, ImagePaletteType.NoColor);
            }
            
            // The section shows this report's Title together with the report menu caption and the
            // icon markup.
            HtmlExportService.WriteTitleSection(this.Title, UIResources.mnuReport, svgRaw, content);
        }

        /// <summary>
        /// The default result has null content, so a subclass that does not override this makes
        /// Execute return false.
        /// </summary>
        protected virtual ReportResult Generate(object data, ReportParameterInfo parameter)
        {
            return new ReportResult(this, null, parameter);
        }

        /// <summary>
        /// The default null makes Execute stop before Generate runs.
        /// </summary>
        protected virtual object GetData(ReportParameterInfo parameter)
        {
            return null;
        }
    }
}
