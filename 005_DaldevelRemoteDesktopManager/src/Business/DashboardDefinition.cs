/*
 * Describes an HTML dashboard: a title, rows, and warnings that each carry an ID, a message, link
 * text, a URL and a tag.
 */
using System.Collections.Generic;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class HtmlDashboardDefinition
    {
        public string Title { get; set; }

        public DashboardWarning[] Warnings { get; set; }

        /// <summary>
        /// Rows starts as an empty list, so rows can be added at once; Warnings starts null.
        /// </summary>
        public List<HtmlDashboardRow> Rows { get; set; } = new List<HtmlDashboardRow>();
    }

    public class DashboardWarning
    {
        public string Id { get; set; }

        public string LinkMessage { get; set; }

        public string Message { get; set; }

        public object Tag { get; set; }

        public string Url { get; set; }
    }
}
