/*
 * Holds the data for a single-value dashboard panel with an icon, details text, an optional URL
 * and a color.
 */
using Daldevel.Drawing;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class HtmlDashboardSimplePanel : HtmlDashboardPanel
    {
        public HtmlDashboardSimplePanel(string title, string svgIconName, object value, Color color = null, string url = null, string details = "")
            : base(title, true, url)
        {
            // Any value is stored in its string form, and null stays null.
            Value = value?.ToString();
            Details = details;
            SvgIconName = svgIconName;
            // When no color is given, a fixed default ARGB color is used.
            Color = color ?? Color.FromArgb(31, 133, 235);
        }

        public string Value { get; set; }

        public string Details { get; set; }

        public string SvgIconName { get; set; }

        public Color Color { get; set; }
    }
}
