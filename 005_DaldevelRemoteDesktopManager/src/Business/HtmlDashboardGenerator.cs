/*
 * Turns an HtmlDashboardDefinition into one HTML page string. Generate opens an html element on an
 * HtmlWriter over a memory stream and writes the head: meta tags, a theme stylesheet from embedded
 * resources and inline layout rules. It then writes the body and decodes the bytes as UTF-8. The
 * body shows the warnings that are not hidden, an optional header with title and action buttons,
 * and then each row's panels, dispatched by panel type to simple, list and pie-chart writers.
 * Buttons and links carry URIs built by ProtocolHandlerManager, and much of the output depends on
 * ThemeManager's current theme, read during each call.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Daldevel.Drawing;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;
using HttpUtility = System.Web.HttpUtility;
using Color = Daldevel.Drawing.Color;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class HtmlDashboardGenerator
    {
        /// <summary>
        /// Returns the whole document. A null definition still yields an html element with its head
        /// but no body, since WriteBody returns early; showHeader only decides whether WriteHeader
        /// runs.
        /// </summary>
        public string Generate(HtmlDashboardDefinition definition, bool showHeader)
        {
            // The title is escaped here, in place, so WriteHeader can write it raw. Calling
            // Generate twice with the same definition escapes it twice, e.g. "&" becomes
            // "&amp;amp;".
            if (definition?.Title != null)
            {
                definition.Title = Escape(definition.Title);
            }

            using (var memoryStream = new MemoryStream())
            {
                using (var writer = new HtmlWriter(memoryStream, ' ', 4))
                {
                    using (writer.PushTag("html"))
                    {
                        WriteHead(writer);
                        WriteBody(writer, definition, showHeader);
                    }

                    // The bytes are read after the html scope has been disposed but while the
                    // writer is still open, and decoded as UTF-8 to match the charset that
                    // WriteMeta declares.
                    return Encoding.UTF8.GetString(memoryStream.ToArray());
                }
            }
        }

        /// <summary>
        /// HTML-encodes text, e.g. "a&lt;b &amp; c" becomes "a&amp;lt;b &amp;amp; c", so definition
        /// text cannot open tags. Double quotes are encoded too, which lets the result sit inside
        /// href attribute values.
        /// </summary>
        private static string Escape(string value)
        {
            return HttpUtility.HtmlEncode(value);
        }

        /// <summary>
        /// Reads an embedded text resource through ManifestManager. Any exception yields an empty
        /// string, so a missing stylesheet leaves an empty style element instead of stopping the
        /// page.
        /// </summary>
        private static string GetResourceContent(string resourceName)
        {
            try
            {
                return ManifestManager.GetText(resourceName);
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Formats floats with the invariant culture so SVG attribute numbers always use a dot,
        /// e.g. 12.5 and not "12,5" under a culture with a decimal comma.
        /// </summary>
        private static string ToString(float value)
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }

        private void WriteBody(HtmlWriter writer, HtmlDashboardDefinition definition, bool showHeader)
        {
            if (definition == null)
            {
                return;
            }

            using (writer.PushTag("body"))
            {
                // A null Warnings collection is treated as empty. A null warning, or one whose Id
                // DashboardWarningManager reports as hidden, is skipped. Warnings are written
                // before the main content wrapper, so they come above the header and the rows.
                foreach (var warning in definition.Warnings ?? new DashboardWarning[0])
                {
                    if (warning != null && !DashboardWarningManager.WarningIsHidden(warning.Id))
                        WriteDashboardOverviewWarning(writer, warning);
                }

                using (writer.PushTag(HtmlTag.Div, null, "dvl-main-content"))
                using (writer.PushTag(HtmlTag.Div, null, "page-content-wrapper p-grid p-dir-col p-nogutter"))
                {
                    if (showHeader)
                        WriteHeader(writer, definition);

                    // Rows follow in definition order inside the same column-direction grid
                    // wrapper as the header.
                    foreach (var row in definition.Rows)
                        WriteRow(writer, row);
                }
            }
        }

        /// <summary>
        /// Picks one of three embedded stylesheets by theme: Dark and Black each have their own,
        /// and every other theme gets the default. The CSS is pasted inline, so the page needs no
        /// external file.
        /// </summary>
        private void WriteBootstrapStyle(HtmlWriter writer)
        {
            using (writer.PushTag("style", "type=\"text/css\""))
            {
                switch (ThemeManager.Theme)
                {
                    case WindowsUITheme.Dark:
                        writer.WriteLine(GetResourceContent("Daldevel.RemoteDesktopManager.Resources.CSS.dark.dashboard.min.css"));
                        break;
                    case WindowsUITheme.Black:
                        writer.WriteLine(GetResourceContent("Daldevel.RemoteDesktopManager.Resources.CSS.black.dashboard.min.css"));
                        break;
                    default:
                        writer.WriteLine(GetResourceContent("Daldevel.RemoteDesktopManager.Resources.CSS.dashboard.min.css"));
                        break;
                }
            }
        }

        /// <summary>
        /// Writes an anchor styled as a button. Only the URL is encoded; svg is inserted as is, so
        /// callers pass markup (an SVG or, for warnings, the link text). A null URL gives an empty
        /// href.
        /// </summary>
        private void WriteButtonAction(HtmlWriter writer, string url, string svg)
        {
            writer.WriteLine($@"
                <a href=""{Escape(url)}"" class=""ui-button"">
                        {svg}
                </a>");
        }

        /// <summary>
        /// These rules are written after the theme stylesheet in the head, so for selectors of
        /// equal specificity they win.
        /// </summary>
        private void WriteCustomStyle(HtmlWriter writer)
        {
            using (writer.PushTag("style", "type=\"text/css\""))
            {
                // The cards' layout, as the dashboard stylesheet (not shipped) would give it: each
                // card a box that holds its title and its count, the cards of a row side by side.
                foreach (var (selector, rules) in new[]
                {
                    (".p-grid", "display: flex; flex-wrap: wrap;"),
                    (".p-dir-col", "flex-direction: column;"),
                    (".dashboard-card", "margin: 4px; padding: 8px; min-width: 10em; border: 1px solid #d2d2d2; border-radius: 4px;"),
                    (".title-container, .page-header .ui-toolbar", "display: flex; justify-content: space-between; align-items: center;"),
                    (".count", "font-size: 2em;")
                })
                {
                    using (writer.PushIndent(selector + " {", "}"))
                    {
                        writer.WriteLine(rules);
                    }
                }

                // Rules for the figures written by WritePieChart and WritePieChartSmall: the
                // figure fills its cell and the caption centres its legend vertically.
                using (writer.PushIndent(".pie-chart {", "}"))
                {
                    writer.WriteLine("width: 100%; height: 100%;");
                }

                using (writer.PushIndent(".pie-chart figcaption {", "}"))
                {
                    writer.WriteLine("align-items: center; display: flex;");
                }
                using (writer.PushIndent(".legend-list {", "}"))
                {
                    writer.WriteLine("margin: 0;");
                    writer.WriteLine("padding: 0;");
                    writer.WriteLine("list-style: none;");
                }

                using (writer.PushIndent(".legend-list div {", "}"))
                {
                    writer.WriteLine("padding-bottom: 8px;");
                    writer.WriteLine("white-space: nowrap;");
                }
                // The legend swatch is an inline-block circle whose background colour is set per
                // value in the legend markup.
                using (writer.PushIndent(".legend-item {", "}"))
                {
                    writer.WriteLine("display: inline-block;");
                    writer.WriteLine("width: 1.3em;");
                    writer.WriteLine("height: 1.3em;");
                    writer.WriteLine("border-radius: 50%;");
                    writer.WriteLine("vertical-align: middle;");
                    writer.WriteLine("margin-right: 6px");
                }
            }
        }

        private void WriteDashboardOverviewWarning(HtmlWriter writer, DashboardWarning warning)
        {
            using (writer.PushTag(HtmlTag.Div, null, "overview-warning"))
            {
                using (writer.PushTag(HtmlTag.Div, null, "info"))
                {
                    using (writer.PushTag(HtmlTag.Span, null, "message"))
                    {
                        // The message is encoded, while the link text in the next span goes
                        // through WriteButtonAction's markup slot and is written as given.
                        writer.WriteLine(Escape(warning.Message));
                    }

                    using (writer.PushTag(HtmlTag.Span, null, "link"))
                    {
                        WriteButtonAction(writer, warning.Url, warning.LinkMessage);
                    }

                    // Both action buttons need the warning Id in their URI. With a blank Id the
                    // spans are still written but stay empty.
                    using (writer.PushTag(HtmlTag.Span, null, "link"))
                    {
                        if (!string.IsNullOrWhiteSpace(warning.Id))
                            WriteButtonAction(writer, ProtocolHandlerManager.GenerateUriAction(ProtocolHandlerAction.DashboardHide, warning.Id), UIResources.lblDontShowThisMessageAgain);
                    }
                }

                // The close button builds a DashboardWarningRemove URI, while the link above
                // builds a DashboardHide URI; both carry the warning Id.
                using (writer.PushTag(HtmlTag.Span, null, "btnClose"))
                {
                    if (!string.IsNullOrWhiteSpace(warning.Id))
                        WriteButtonAction(writer, ProtocolHandlerManager.GenerateUriAction(ProtocolHandlerAction.DashboardWarningRemove, warning.Id), ImageResources.GetSvgRaw(SvgNames.Delete, ImagePaletteType.Inverted));
                }
            }
        }

        private void WriteEmptyList(HtmlWriter writer)
        {
            using (writer.PushTag(HtmlTag.Div, null, "empty-container"))
            using (writer.PushTag(HtmlTag.Div, null, "empty-item-container"))
            {
                using (writer.PushTag(HtmlTag.Div, null, "icon-container empty-icon-container"))
                {
                    // One icon colour for the Dark theme and another for every other theme, Black
                    // included.
                    writer.WriteLine(ImageResources.GetSvgRaw(SvgNames.Information, ThemeManager.Theme.Equals(WindowsUITheme.Dark) ? "a7a7a7" : "cfd1d0"));
                }

                using (writer.PushTag(HtmlTag.Div, null, "description empty-description"))
                using (writer.PushTag(HtmlTag.Span, null, "empty-message"))
                {
                    writer.WriteLine(UIResources.lblNothingToShow);
                }
            }
        }

        private void WriteHead(HtmlWriter writer)
        {
            using (writer.PushTag(HtmlTag.Head))
            {
                WriteMeta(writer);
                WriteBootstrapStyle(writer);
                WriteCustomStyle(writer);
            }
        }

        private void WriteHeader(HtmlWriter writer, HtmlDashboardDefinition definition)
        {
            using (writer.PushTag(HtmlTag.Div, null, "page-header"))
            using (writer.PushTag(HtmlTag.Div, null, "ui-toolbar ui-widget ui-widget-header"))
            {
                if (string.IsNullOrEmpty(definition.Title))
                {
                    writer.WriteLine($"<h1>{UIResources.lblDashboard}</h1>");
                }
                else
                {
                    // The title was encoded in Generate, so it is written raw here. It is empty
                    // only when the original title was, and then the localized default heading is
                    // used.
                    writer.WriteLine($"<h1>{definition.Title}</h1>");
                }

                using (writer.PushTag(HtmlTag.Div))
                {
                    var export = ImageResources.GetSvgRaw(SvgNames.SaveAs, ThemeManager.Theme.Equals(WindowsUITheme.Dark) ? "a7a7a7" : "cfd1d0");
                    // The export and refresh URIs carry only their action, with a null argument.
                    WriteButtonAction(writer, ProtocolHandlerManager.GenerateUriAction(ProtocolHandlerAction.PrintMachineOverviewToPdf, null), export);

                    var refresh = ImageResources.GetSvgRaw(SvgNames.Refresh, ThemeManager.Theme.Equals(WindowsUITheme.Dark) ? "a7a7a7" : "cfd1d0");
                    WriteButtonAction(writer, ProtocolHandlerManager.GenerateUriAction(ProtocolHandlerAction.OverviewRefreshRows, null), refresh);
                }
            }
        }

        private void WriteList(HtmlWriter writer, HtmlDashboardListPanel listPanel)
        {
            // An empty Values list shows the "nothing to show" block instead of the scroller.
            if (!listPanel.Values.Any())
            {
                WriteEmptyList(writer);
                return;
            }

            using (writer.PushTag(HtmlTag.Div, null, "container"))
            using (writer.PushTag(HtmlTag.Div, null, "scroller"))
            {
                // The index i names this value's dropdown elements, dropDownImage{i} and
                // dropDownLink{i}, which GetLinkTag's onclick script finds by those ids; for
                // example, index 2 gives dropDownLink2.
                for (var i = 0; i < listPanel.Values.Count; i++)
                {
                    var value = listPanel.Values[i];
                    using (writer.PushTag(HtmlTag.Div, null, "wrapper"))
                    {
                        // The link target is the value's Url when set. Otherwise a value with a
                        // dropdown gets a toggle script, and any other value gets no anchor at
                        // all.
                        using (GetLinkTag(writer, value.Url, value.DropDown, i))
                        using (writer.PushTag(HtmlTag.Div, null, "item-container item-container-link"))
                        {
                            if (!string.IsNullOrEmpty(value.Image))
                            {
                                using (writer.PushTag(HtmlTag.Div, null, "icon-container"))
                                {
                                    // Image is markup and is written unencoded; the title, details
                                    // and value below are encoded.
                                    writer.WriteLine(value.Image ?? "");
                                }
                            }

                            using (writer.PushTag(HtmlTag.Div, null, "description"))
                            {
                                using (writer.PushTag(HtmlTag.Div, null, "left"))
                                {
                                    writer.WriteLine($"<span class=\"top\">{Escape(value.Title)}</span>");
                                    writer.WriteLine($"<span class=\"bottom\">{Escape(value.Details)}</span>");
                                }

                                using (writer.PushTag(HtmlTag.Div, null, "right"))
                                {
                                    writer.WriteLine($"<span class=\"top\">{Escape(value.Value)}</span>");
                                    // A non-breaking space fills the right column's bottom span so
                                    // it holds the same two spans as the left column.
                                    writer.WriteLine("<span class=\"bottom\">&nbsp;</span>");
                                }
                            }

                            // Approval buttons are switched on or off for the whole panel, not per
                            // value.
                            if (listPanel.ShowApprovalLinks)
                            {
                                using (writer.PushTag(HtmlTag.Div))
                                {
                                    WriteButtonAction(writer, value.ApproveUrl, value.ApproveImage);
                                    WriteButtonAction(writer, value.DenyUrl, value.DenyImage);
                                }
                            }

                            // The arrow sits inside the link and is the element the toggle script
                            // rotates.
                            if (!string.IsNullOrEmpty(value.DropDown))
                            {
                                using (writer.PushTag(HtmlTag.Div, $"id=\"dropDownImage{i}\"", "icon-container right"))
                                {
                                    writer.WriteLine(ImageResources.GetSvgRaw(SvgNames.ArrowDownMedium, ThemeManager.TextForeColor) ?? "");
                                }
                            }
                        }

                        // The dropdown text is a sibling of the link, outside the clickable item,
                        // and is what the script shows and hides. The first click finds its inline
                        // display empty, not 'flex', so it sets it to 'flex'.
                        if (!string.IsNullOrEmpty(value.DropDown))
                        {
                            using (writer.PushTag(HtmlTag.Div, $"id=\"dropDownLink{i}\"", "dropdown"))
                            {
                                using (writer.PushTag(HtmlTag.Div, null, "dropdown-icon-container"))
                                {
                                    writer.WriteLine(ImageResources.GetSvgRaw(SvgNames.Information, ThemeManager.InfoForeColor));
                                }

                                writer.WriteLine($"<span class=\"top\">{Escape(value.DropDown)}</span>");
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Declares UTF-8, which matches how Generate decodes the stream. The other two tags set
        /// the IE rendering mode and a device-width viewport.
        /// </summary>
        private void WriteMeta(HtmlWriter writer)
        {
            writer.WriteLine(@"<meta charset=""utf-8"">");
            writer.WriteLine(@"<meta http-equiv=""X-UA-Compatible"" content=""IE=edge"">");
            writer.WriteLine(@"<meta name=""viewport"" content=""width=device-width, initial-scale=1, shrink-to-fit=no"">");
        }

        private void WritePanel(HtmlWriter writer, HtmlDashboardPanel panel)
        {
            // A hidden panel writes nothing, not even its grid cell.
            if (!panel.Visible)
                return;

            // Column classes are chosen by panel type. A list panel with FullSize gets 12 at every
            // breakpoint class instead of 6 at the large one. Any other type,
            // HtmlDashboardPieChartPanel included, gets the same classes as a list panel without
            // FullSize.
            string panelClass = panel switch
            {
                HtmlDashboardSimplePanel _ => "p-md-6 p-lg-3 p-col-6",
                HtmlDashboardPieChartSmallPanel _ => "p-md-8 p-lg-6 p-col-8 p-xl-4",
                HtmlDashboardListPanel listPanel => listPanel.FullSize ? "p-md-12 p-lg-12 p-col-12" : "p-md-12 p-lg-6 p-col-12",
                _ => "p-md-12 p-lg-6 p-col-12"
            };

            using (writer.PushTag(HtmlTag.Div, null, panelClass))
            using (writer.PushTag(HtmlTag.Div, null, "dashboard-card ui-card ui-widget ui-widget-content ui-corner-all"))
            {
                using (writer.PushTag(HtmlTag.Div, null, "ui-card-header"))
                using (writer.PushTag(HtmlTag.Div, null, "title-container"))
                {
                    // The card title is encoded. Its anchor has no href and carries the no-link
                    // class.
                    writer.WriteLine($"<div style=\"display: flex; align-items: center; overflow: hidden;\"><a class=\"card-title no-link\">{Escape(panel.Title)}</a></div>");
                    using (writer.PushTag(HtmlTag.Div, $"style=\"display: flex; align-items: center;\""))
                    {
                        // The sort selector appears only on list panels that have at least one
                        // sorting option.
                        if (panel is HtmlDashboardListPanel listPanel && !ArrayUtils.IsNullOrEmpty(listPanel.SortingOptions))
                        {
                            using (writer.PushTag(HtmlTag.Div, $"style=\"padding-right: 2em\""))
                            {
                                writer.WriteLine($"<label for=\"combo\">{Daldevel.RemoteDesktopManager.Properties.UIResources.lblSortBy}:&nbsp</label>");
                                using (writer.PushTag(HtmlTag.Select, $"onchange=\"location = this.value\" id=\"combo\"", "combobox"))
                                {
                                    for (int i = 0; i < listPanel.SortingOptions.Length; i++)
                                    {
                                        // Each option's value is a DashboardSortOrder URI whose
                                        // argument is the option's index as text, e.g. "1" for the
                                        // second option. The select's onchange navigates to the
                                        // chosen value.
                                        var option = $"value = \"" + ProtocolHandlerManager.GenerateUriAction(ProtocolHandlerAction.DashboardSortOrder, i.ToString()) + "\"";
                                        // The stored sort order is cast to int and compared with
                                        // the index, so the options must follow that option's
                                        // order; for example, a stored value of 2 selects the
                                        // third option.
                                        if ((int)OptionManager.OptionExtension.SecurityDashboardSortOrder == i)
                                        {
                                            option += " selected";
                                        }
                                        writer.WriteLine("<option " + option + ">" + Escape(listPanel.SortingOptions[i]) + "</option>");
                                    }
                                }
                            }
                        }
                        // A panel Url adds a header button, and panel.Svg replaces the default
                        // external-link icon when it is set.
                        if (!string.IsNullOrEmpty(panel.Url))
                        {
                            using (writer.PushTag(HtmlTag.Div))
                            {
                                WriteButtonAction(writer, panel.Url, string.IsNullOrEmpty(panel.Svg) ? ImageResources.GetSvgRaw(SvgNames.LinkExternal, ThemeManager.Theme.Equals(WindowsUITheme.Dark) ? "a7a7a7" : "cfd1d0") : panel.Svg);
                            }
                        }
                    }
                }

                using (writer.PushTag(HtmlTag.Div, null, "ui-card-body"))
                using (writer.PushTag(HtmlTag.Div, null, "ui-card-content"))
                {
                    // A panel type not listed here writes an empty body inside its card.
                    switch (panel)
                    {
                        case HtmlDashboardSimplePanel simplePanel:
                            WriteSimplePanel(writer, simplePanel);
                            break;
                        case HtmlDashboardPieChartPanel pieChartPanel:
                            WritePieChart(writer, pieChartPanel);
                            break;
                        case HtmlDashboardListPanel listPanel:
                            WriteList(writer, listPanel);
                            break;
                        case HtmlDashboardPieChartSmallPanel pieChartPanel:
                            WritePieChartSmall(writer, pieChartPanel);
                            break;
                    }
                }
            }
        }

        private void WritePieChart(HtmlWriter writer, HtmlDashboardPieChartPanel pieChartPanel)
        {
            using (writer.PushTag(HtmlTag.Div, $"style=\"align-items: center; justify-content: center;\"", "container"))
            using (writer.PushTag(HtmlTag.Figure, null, "pie-chart p-grid p-nogutter"))
            {
                using (writer.PushTag(HtmlTag.Svg, $"width=\"100%\" height=\"100%\" viewBox=\"0 0 60 60\"", "p-col-7"))
                {
                    var backgroundColor = ThemeManager.Theme == WindowsUITheme.Black ? ColorTranslator.ToHtml(Color.FromArgb(80, 80, 80)) : ColorTranslator.ToHtml(Color.FromArgb(210, 210, 210));
                    // The radius is 100 / (2π), which makes the circumference 100 units, so dash
                    // lengths are percentages directly. The grey ring is drawn first and is 1 unit
                    // wider than the slices, so it shows around them and through any share left
                    // unfilled.
                    writer.WriteLine($"<circle class=\"donut-ring\" cx=\"33\" cy=\"33\" r=\"15.9154943092\" fill=\"transparent\" stroke=\"{backgroundColor}\" stroke-width=\"{11}\" role=\"presentation\"/>");
                    // A dash offset of 25 shifts the pattern a quarter of the circumference along
                    // the stroke. The first slice therefore starts at the top of the circle
                    // instead of at its rightmost point.
                    float offset = 25;
                    float totalPercent = 0;
                    foreach (var pieChartPanelValue in pieChartPanel.Values)
                    {
                        float percent = pieChartPanelValue.Percent * 100;
                        // Each later slice is shifted by the share drawn so far, and Percent is a
                        // fraction of 1. With shares 0.3 and 0.5, the first circle gets dasharray
                        // "30 70" and offset 25. totalPercent then becomes 30, so the second gets
                        // "50 50" and offset 100 − 30 + 25 = 95, which starts it where the first
                        // ends.
                        float currentOffset = totalPercent.Equals(0) ? offset : 100 - totalPercent + offset;
                        writer.WriteLine($"<circle cx=\"33\" cy=\"33\" r=\"15.9154943092\" fill=\"transparent\" stroke=\"{ColorTranslator.ToHtml(pieChartPanelValue.Color)}\" stroke-width=\"{10}\" stroke-dasharray=\"{ToString(percent)} {ToString(100 - percent)}\" stroke-dashoffset=\"{ToString(currentOffset)}\" />");

                        totalPercent += (pieChartPanelValue.Percent * 100);
                    }
                }

                using (writer.PushTag(HtmlTag.Figcaption, null, "p-col-5"))
                using (writer.PushTag(HtmlTag.Div, null, "legend-list p-grid"))
                {
                    // The legend lists the same values in the same order, each with a swatch of
                    // its colour and its encoded name.
                    foreach (var pieChartPanelValue in pieChartPanel.Values)
                    {
                        writer.WriteLine($"<div class=\"p-col-12\"><i class=\"legend-item\" style=\"background-color: {ColorTranslator.ToHtml(pieChartPanelValue.Color)};\"></i>{Escape(pieChartPanelValue.Name)}</div>");
                    }
                }
            }
        }

        /// <summary>
        /// Uses the same slice math as WritePieChart on a 40-unit view box centred at (22, 22). The
        /// strokes are thinner (ring 7, slices 6), the container is left-aligned, and the panel's
        /// Score is printed in the centre.
        /// </summary>
        private void WritePieChartSmall(HtmlWriter writer, HtmlDashboardPieChartSmallPanel pieChartPanel)
        {
            using (writer.PushTag(HtmlTag.Div, $"style=\"align-items: center; justify-content: left;\"", "container-small"))
            using (writer.PushTag(HtmlTag.Figure, null, "pie-chart p-grid p-nogutter"))
            {
                // The centre text has one colour for the Black theme and another for every other
                // theme.
                var color = ThemeManager.Theme == WindowsUITheme.Black ? ColorTranslator.ToHtml(Color.FromArgb(169, 169, 169)) : ColorTranslator.ToHtml(Color.FromArgb(51, 51, 51));
                using (writer.PushTag(HtmlTag.Svg, $"width=\"100%\" height=\"100%\" viewBox=\"0 0 40 40\"", "p-col-6"))
                {
                    var backgroundColor = ThemeManager.Theme == WindowsUITheme.Black ? ColorTranslator.ToHtml(Color.FromArgb(80, 80, 80)) : ColorTranslator.ToHtml(Color.FromArgb(210, 210, 210));
                    writer.WriteLine($"<circle class=\"donut-ring\" cx=\"22\" cy=\"22\" r=\"15.9154943092\" fill=\"transparent\" stroke=\"{backgroundColor}\" stroke-width=\"{7}\" role=\"presentation\"/>");
                    float offset = 25;
                    float totalPercent = 0;
                    foreach (var pieChartPanelValue in pieChartPanel.Values)
                    {
                        float percent = pieChartPanelValue.Percent * 100;
                        float currentOffset = totalPercent.Equals(0) ? offset : 100 - totalPercent + offset;
                        writer.WriteLine($"<circle cx=\"22\" cy=\"22\" r=\"15.9154943092\" fill=\"transparent\" stroke=\"{ColorTranslator.ToHtml(pieChartPanelValue.Color)}\" stroke-width=\"{6}\" stroke-dasharray=\"{ToString(percent)} {ToString(100 - percent)}\" stroke-dashoffset=\"{ToString(currentOffset)}\" />");
                        totalPercent += (pieChartPanelValue.Percent * 100);
                    }

                    // Written after the slices, so it paints on top of them; dy nudges the
                    // baseline to centre the digits. A score of 75 is shown as "75%".
                    writer.WriteLine($"<text x=\"22\" y=\"22\" font-size=\"9px\" dy=\".3em\" stroke=\"{color}\" stroke-width=\"0.5\" text-anchor=\"middle\">{pieChartPanel.Score.ToString()}%</text>");
                }

                using (writer.PushTag(HtmlTag.Figcaption, null, "p-col-5"))
                using (writer.PushTag(HtmlTag.Div, null, "legend-list p-grid"))
                {
                    foreach (var pieChartPanelValue in pieChartPanel.Values)
                    {
                        writer.WriteLine($"<div class=\"p-col-12\"><i class=\"legend-item\" style=\"background-color: {ColorTranslator.ToHtml(pieChartPanelValue.Color)};\"></i>{Escape(pieChartPanelValue.Name)}</div>");
                    }
                }
            }
        }

        /// <summary>
        /// Each row is its own section with a grid. Panels are written in list order, and invisible
        /// ones leave no cell behind.
        /// </summary>
        private void WriteRow(HtmlWriter writer, HtmlDashboardRow row)
        {
            using (writer.PushTag(HtmlTag.Section, null, "wrapper-content p-col"))
            using (writer.PushTag(HtmlTag.Div, "style=\"padding-left: 1em; padding-bottom: .2em;\"", "p-grid"))
            {
                foreach (var panel in row.Panels)
                {
                    WritePanel(writer, panel);
                }
            }
        }

        private void WriteSimplePanel(HtmlWriter writer, HtmlDashboardSimplePanel simplePanel)
        {
            // Builds a CSS colour from the RGB parts of the panel colour, dropping alpha. For
            // example, (31, 133, 235) gives "rgb(31, 133, 235);", whose trailing semicolon ends
            // the inline style declaration.
            var color = $"rgb({simplePanel.Color.R}, {simplePanel.Color.G}, {simplePanel.Color.B});";
            using (writer.PushTag(HtmlTag.Div, null, "content no-link"))
            {
                using (writer.PushTag(HtmlTag.Div, null, "inner-content"))
                {
                    if (!string.IsNullOrEmpty(simplePanel.SvgIconName))
                    {
                        // A named built-in SVG is tried first; if that yields nothing, a custom
                        // SVG of the same name is coloured with the hex form of the panel colour.
                        // With neither, no icon block is written.
                        var svg = ImageResources.GetSvgRaw(simplePanel.SvgIconName, simplePanel.Color);
                        if (string.IsNullOrEmpty(svg))
                            svg = ImageResources.GetCustomSvgRaw(simplePanel.SvgIconName, ImagePaletteManager.ToHexColor(simplePanel.Color, false));

                        if (!string.IsNullOrEmpty(svg))
                        {
                            // Only for the panel whose title equals the overdue-tasks label, the
                            // SVG text has "stTodo0" replaced by "stTodo1". The comparison is on
                            // the displayed title.
                            svg = string.Equals(simplePanel.Title, UIResources.gbOverdueTasks) ? svg.Replace("stTodo0","stTodo1") : svg;
                            using (writer.PushTag(HtmlTag.Div, null, "body-icon"))
                            {
                                writer.WriteLine(svg);
                            }
                        }
                    }

                    using (writer.PushTag(HtmlTag.Div, null, "item-description"))
                    {
                        // GetLinkTag returns null without a Url, and a using on null does nothing,
                        // so the count is then written without an anchor.
                        using (GetLinkTag(writer, simplePanel.Url))
                        {
                            writer.WriteLine($"<span class=\"count\" style=\"color: {color}\">{Escape(simplePanel.Value)}</span>");
                        }

                        if (!string.IsNullOrEmpty(simplePanel.Details))
                        {
                            writer.WriteLine($"<span class=\"category-label\">{Escape(simplePanel.Details)}</span>");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the scope of an opened anchor, or null when neither url nor dropDown is set;
        /// callers wrap it in a using, which skips null. A url takes precedence, so a value with
        /// both a Url and a DropDown navigates and never toggles. The onclick switches
        /// dropDownLink{position} between display 'flex' and 'none' and rotates
        /// dropDownImage{position} 180 degrees while open. The doubled braces are literal braces in
        /// the interpolated string.
        /// </summary>
        private IDisposable GetLinkTag(HtmlWriter writer, string url, string dropDown = null, int dropDownListPosition = 0)
        {
            if (!string.IsNullOrEmpty(url))
            {
                return writer.PushTag("a", $"href=\"{Escape(url)}\"");
            }
            
            return !string.IsNullOrEmpty(dropDown) 
                ? writer.PushTag("a", $"href=\"#\" onclick=\"if (document.getElementById('dropDownLink{dropDownListPosition}').style.display == 'flex') {{" +
                                      $"document.getElementById('dropDownLink{dropDownListPosition}').style.display = 'none'; " +
                                      $"document.getElementById('dropDownImage{dropDownListPosition}').style.transform = 'none';" +
                                      $"}} else {{" +
                                      $"document.getElementById('dropDownLink{dropDownListPosition}').style.display = 'flex'; " +
                                      $"document.getElementById('dropDownImage{dropDownListPosition}').style.transform = 'rotate(180deg)';}}\"") 
                : null;
        }
    }
}
