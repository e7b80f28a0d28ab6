/*
 * Holds the data for a small dashboard panel that shows a score, a security level and a pie chart
 * of named, colored percentage slices. The base panel gets the title, a true flag and an optional
 * URL. The slice values are copied into a new list, so later changes to the caller's array do not
 * reach the panel.
 */
using Daldevel.Drawing;
using System.Collections.Generic;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class HtmlDashboardPieChartSmallPanel : HtmlDashboardPanel
    {
        public HtmlDashboardPieChartSmallPanel(string title, int score, string securityLevel, Color color, string url = null, params HtmlDashboardPieChartValue[] values)
            : base(title, true, url)
        {
            Score = score;
            SecurityLevel = securityLevel;
            Color = color;
            // Passing no values gives an empty list. An explicit null array would make the List
            // constructor throw.
            Values = new List<HtmlDashboardPieChartValue>(values);
        }

        public int Score { get; set; }

        public string SecurityLevel { get; set; }

        public Color Color { get; set; }

        public List<HtmlDashboardPieChartValue> Values { get; set; }
    }

    public class HtmlDashboardPieChartValue
    {
        public HtmlDashboardPieChartValue(string name, float percent, Color color)
        {
            Name = name;
            Percent = percent;
            Color = color;
        }

        public Color Color { get; set; }

        public string Name { get; set; }

        public float Percent { get; set; }
    }
}
