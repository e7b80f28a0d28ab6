/*
 * Offers an available update in a modal dialog. The version history page is loaded into a native
 * web view placed inside an expander. Skip records this version as the one to skip and saves the
 * options. Visit Website opens the free or regular download page, depending on the edition. Both
 * actions hide the dialog without sending a response.
 */
using System;
using Gtk;
using Client.Controls;
using Client.Helpers;
using Daldevel.RemoteDesktopManager.Managers;
using Builder = Gtk.Builder;

namespace Client.Windows
{
    public class UpdateAvailableWindow : BaseModalDialog
    {
        #region Fields

        [Builder.Object] private readonly Expander historyExpander;

        private Version version;
        private WebView webView;

        #endregion

        public UpdateAvailableWindow(Version version, string versionHistoryUrl) : this(version, versionHistoryUrl, BuilderHelper.CreateBuilder())
        {
        }

        private UpdateAvailableWindow(Version version, string versionHistoryUrl, Builder builder) : base(builder.GetRawOwnedObject("UpdateAvailableWindow"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            this.version = version;

            // The native web view is created first, and its handle and its GTK view are then
            // wrapped in a WebView widget. The view is given a fixed 400-pixel height request
            // before it goes into the expander.
            var webViewPtr = WebView.NewWebView();
            webView = new WebView(webViewPtr, WebView.webview_get_view(webViewPtr));
            webView.Open(versionHistoryUrl);
            webView.HeightRequest = 400;

            historyExpander.Add(webView);
            historyExpander.ShowAll();
        }

        private void OnSkip(object sender, System.EventArgs args)
        {
            OptionManager.Options.CheckForUpdateVersionToSkip = version.ToString();
            OptionManager.SaveOptions(false);

            Hide();
        }

        private void OnVisitWebsite(object sender, System.EventArgs args)
        {
            // Free editions are sent to the free download page and every other edition to the
            // regular one.
            TrackingManager.OpenUrl(RegistrationManager.IsFreeEdition ? ApplicationManager.Descriptor.WebSiteDownloadFree : ApplicationManager.Descriptor.WebSiteDownload);

            Hide();
        }
    }
}
