/*
 * Base of every dashboard panel: a title, an optional header link Url with its icon Svg, and
 * Visible, which the generator checks before writing the panel.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
    public abstract class HtmlDashboardPanel
    {
        protected HtmlDashboardPanel(string title, bool visible = true, string url = null, string svg = null)
        {
            Svg = svg;
            Title = title;
            Url = url;
            Visible = visible;
        }

        public string Svg { get; set; }
        public string Title { get; set; }
        public string Url { get; set; }
        public bool Visible { get; set; }
    }
}
