/*
 * Holds a list panel's data: it is always constructed visible, and its values are copied into a
 * new List. With no values the list is empty, which the generator shows as "nothing to show".
 * Non-empty SortingOptions add a sort selector.
 */
using System.Collections.Generic;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class HtmlDashboardListPanel : HtmlDashboardPanel
    {
        public HtmlDashboardListPanel(string title, bool showApprovalLinks, string url = null, string svg = null, string[] sortingOptions = null, bool fullsize = false, params HtmlDashboardListValue[] values)
            : base(title, true, url, svg)
        {
            FullSize = fullsize;
            ShowApprovalLinks = showApprovalLinks;
            SortingOptions = sortingOptions;
            Values = new List<HtmlDashboardListValue>(values);
        }

        public bool FullSize { get; set; }
        public bool ShowApprovalLinks { get; set; }
        public string[] SortingOptions { get; set; }
        public List<HtmlDashboardListValue> Values { get; set; }
    }
}
