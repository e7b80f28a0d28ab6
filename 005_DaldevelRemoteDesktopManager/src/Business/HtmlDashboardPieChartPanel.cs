/*
 * A large pie-chart panel, always visible and with no custom icon. Its values are copied into a
 * new list, in the order they are drawn as slices and legend entries.
 */
using System.Collections.Generic;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class HtmlDashboardPieChartPanel : HtmlDashboardPanel
    {
        public HtmlDashboardPieChartPanel(string title, string url = null, params HtmlDashboardPieChartValue[] values)
            : base(title, true, url)
        {
            Values = new List<HtmlDashboardPieChartValue>(values);
        }

        public List<HtmlDashboardPieChartValue> Values { get; set; }
    }
}
