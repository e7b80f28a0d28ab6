/*
 * Builds one self-contained HTML page for Markdown: the markdown-it script, the style sheets and
 * the HTML-encoded source text are all inlined into a single string. Embedded resources are read
 * once in the static constructor. The three theme-dependent sheets are reloaded by RefreshStyles
 * whenever the UI theme differs from the one last cached, and GenerateMarkdown calls it first so
 * each page matches the current theme. Resource reads that fail or return null yield empty strings
 * rather than exceptions.
 */
using System;
using System.Linq;
using System.Text;
using Daldevel.Utils;
using System.Web;
using System.Xml.Serialization;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Business.Helpers
{
    using Daldevel.RemoteDesktopManager.Kernel;
    public class MarkdownHelper
    {
        /// <summary>
        /// Loaded once in the static constructor and not reassigned afterwards.
        /// </summary>
        private static readonly string daldevel_markdown_styles_css;
        private static readonly string markdown_it_js;

        /// <summary>
        /// Theme that the three sheet fields below were loaded for; null until the first
        /// RefreshStyles call, which forces the initial load.
        /// </summary>
        private static Theme? theme;
        private static string bootstrap_min_css;
        private static string github_min_css;
        private static string markdownit_css;       

        static MarkdownHelper()
        {
            MarkdownHelper.markdown_it_js = MarkdownHelper.GetResourceContent("Daldevel.RemoteDesktopManager.Resources.Javascript.markdown-it.js");

            MarkdownHelper.RefreshStyles();

            MarkdownHelper.daldevel_markdown_styles_css = MarkdownHelper.GetResourceContent("Daldevel.RemoteDesktopManager.Resources.CSS.daldevel-markdown-styles.css");
            // One language per line; stripping carriage returns first makes CRLF and LF resources
            // give the same entries, and an empty or missing resource gives one empty string.
            MarkdownHelper.MarkdownSupportedLanguages = MarkdownHelper.GetResourceContent("Daldevel.RemoteDesktopManager.Resources.Javascript.markdown_supported_languages.txt").Replace("\r", string.Empty).Split('\n');
        }

        public static string[] MarkdownSupportedLanguages { get; set; }

        public static string GenerateMarkdown(string markdown, string style = "")
        {
            // If the user switched theme since the last call, the sheets are reloaded here so the
            // page uses the new colors.
            MarkdownHelper.RefreshStyles();

            var sb = new StringBuilder();
            sb.Append("<!doctype html>");
            sb.Append("<html>");
            sb.Append("<head>");
            sb.Append("<meta http-equiv=\"Content-Type\" content=\"text/html; charset=UTF-8\">");
            sb.Append("<meta http-equiv=\"X-UA-Compatible\" content=\"IE=edge\">");
            sb.Append("<meta name=\"viewport\" content=\"width=device-width, initial-scale=1\">");

            // Script and style contents are inlined verbatim, so the page needs no external files.
            sb.Append("<script>" + MarkdownHelper.markdown_it_js + "</script>");
            sb.Append("<style>" + MarkdownHelper.markdownit_css + "</style>");
            sb.Append("<style>" + MarkdownHelper.bootstrap_min_css + "</style>");
            sb.Append("<style>" + MarkdownHelper.github_min_css + "</style>");

            // A non-empty style replaces the built-in Daldevel sheet instead of adding to it. The
            // three sheets above are always included.
            if (!string.IsNullOrEmpty(style))
            {
                sb.Append("<style>" + style + "</style>");
            }
            else
            {
                sb.Append("<style>" + MarkdownHelper.daldevel_markdown_styles_css + "</style>");
            }

            sb.Append("</head>");
            // The Markdown goes into a hidden textarea with class "source", next to an empty div
            // with class "result-html" that this method leaves empty.
            sb.Append("<body><div class=\"result-html\"></div><div style=\"display: none;\"><textarea  class=\"source\">");
            sb.Append(HtmlUtils.HtmlEncode(markdown));
            sb.Append("</textarea></div></body></html>");

            return sb.ToString();
        }

        /// <summary>
        /// Returns an embedded resource's text, mapping both a null result and any exception to an
        /// empty string, so a missing resource gives an empty script or style block instead of an
        /// error.
        /// </summary>
        public static string GetResourceContent(string resourceName)
        {
            try
            {
                return ManifestManager.GetText(resourceName) ?? string.Empty;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        private static void RefreshStyles()
        {
            // The HasValue check covers the first call, when nothing is cached; after that, sheets
            // reload only when Kernel.UIService.Theme changes.
            if (!MarkdownHelper.theme.HasValue || MarkdownHelper.theme != Kernel.UIService.Theme)
            {
                MarkdownHelper.theme = Kernel.UIService.Theme;

                // Theme.Dark loads the black variants; every other theme loads the plain sheets.
                if (MarkdownHelper.theme == Theme.Dark)
                {                    
                    MarkdownHelper.markdownit_css = MarkdownHelper.GetResourceContent("Daldevel.RemoteDesktopManager.Resources.CSS.black.markdownit.css");
                    MarkdownHelper.github_min_css = MarkdownHelper.GetResourceContent("Daldevel.RemoteDesktopManager.Resources.CSS.black.github.min.css");
                    MarkdownHelper.bootstrap_min_css = MarkdownHelper.GetResourceContent("Daldevel.RemoteDesktopManager.Resources.CSS.black.bootstrap.min.css");
                }
                else
                {
                    MarkdownHelper.markdownit_css = MarkdownHelper.GetResourceContent("Daldevel.RemoteDesktopManager.Resources.CSS.markdownit.css");
                    MarkdownHelper.github_min_css = MarkdownHelper.GetResourceContent("Daldevel.RemoteDesktopManager.Resources.CSS.github.min.css");
                    MarkdownHelper.bootstrap_min_css = MarkdownHelper.GetResourceContent("Daldevel.RemoteDesktopManager.Resources.CSS.bootstrap.min.css");
                }
            }
        }

    }
}
