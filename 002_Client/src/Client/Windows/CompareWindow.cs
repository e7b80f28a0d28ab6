/*
 * Shows caller-supplied HTML in an embedded web view under a title label, which is overridden only
 * by a non-empty title.
 */
using Client.Controls;
using Client.Helpers;
using Daldevel.RemoteDesktopManager.Properties;
using Gtk;

namespace Client.Windows
{
    public class CompareWindow : BaseModalDialog
    {
        [Builder.Object] private readonly Label lblTitle;
        [Builder.Object] private readonly Box box;
        private readonly WebView webView;

        public CompareWindow(string html, string title = null) :
            this(html, BuilderHelper.CreateBuilder())
        {
            if (!string.IsNullOrEmpty(title))
            {
                lblTitle.Text = title;
            }
        }

        private CompareWindow(string html, Builder builder)
            : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            // The raw view is wrapped with its inner view so it can be added to the builder's box
            // as a normal widget.
            var rawWebView = WebView.NewWebView();

            webView = new WebView(rawWebView, WebView.webview_get_view(rawWebView)) { Expand = true, Visible = true };
            webView.LoadHtml(html);
            box.Add(webView);
        }
    }
}
