/*
 * Shows an HTML report in an embedded web view, in a tab backed by a new Connection of type Report
 * that takes the report's name. Refresh runs the descriptor again with the last result's
 * parameters and reloads the page. Save writes the current report HTML to a file the user picks.
 * Navigation actions inside the page are intercepted, and links the internal navigation manager
 * recognises are handled by the application instead of the web view.
 */
using System;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Connectors.Results;
using Gtk;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.Utils;
using System.IO;
using Client.Controls;

namespace Client.Views.Embedded
{
    public class EmbeddedReportViewerView : BaseEmbeddedView
    {
        private readonly WebView webView;
        private readonly Button butRefresh;
        private readonly Button butSave;
        private ReportResult reportResult;

        public EmbeddedReportViewerView(ReportDescriptor report, ReportResult result)
            : base(new EmbeddedConnectionResult(ConnectionType.Report, new Connection(), OpenConnectionMode.Normal))
        {
            this.Connection.Name = report.Name;
            ReportDescriptor = report;

            this.reportResult = result;
            var gObject = WebView.NewWebView();

            this.webView = new WebView(gObject, WebView.webview_get_view(gObject))
            {
                Vexpand = true
            };

            // Subscribed before any HTML is loaded so that navigation from the first page is
            // already intercepted.
            this.webView.OnDecidePolicyHandler += WebViewOnOnDecidePolicyHandler;

            var mainVertical = new Box(Orientation.Vertical, 5)
            {
                Expand = true,
                Hexpand = true,
                Vexpand = true,
                BorderWidth = 5
            };

            var buttonsBox = new Box(Orientation.Vertical, 5)
            {
                Orientation = Orientation.Horizontal,
                BorderWidth = 5
            };

            this.butRefresh = new Button
            {
                Image = new Gtk.Image(ImageResources.RibbonRefreshSmall),
                Relief = ReliefStyle.None,
                Halign = Align.Start
            };

            this.butSave = new Button
            {
                Image = new Gtk.Image(ImageResources.RibbonSaveSmall),
                Relief = ReliefStyle.None,
                Halign = Align.Start
            };

            this.AddButtonsEvents();

            this.Add(mainVertical);

            buttonsBox.Add(this.butRefresh);
            buttonsBox.Add(this.butSave);

            mainVertical.Add(buttonsBox);
            mainVertical.Add(this.webView);

            // reportResult is replaced on each refresh, so Save always writes the latest content.
            this.LoadText(this.reportResult.Content);
        }

        public ReportDescriptor ReportDescriptor { get; }

        private void AddButtonsEvents()
        {
            this.butRefresh.Clicked += (sender, args) =>
            {
                // Refresh reuses the parameters of the current result, so the user is not asked
                // for them again.
                this.reportResult = this.ReportDescriptor.Refresh(this.reportResult.Parameters);
                this.LoadText(this.reportResult.Content);
            };


            this.butSave.Clicked += (sender, args) =>
            {
                var extension = StringUtils.ToNotNullOrEmpty(String.Empty, ".html");

                UIManager.ShowSavePanel(FilterConsts.HTML_FILTER, extension, filePath =>
                {
                    // An empty or null path means the dialog was cancelled, and nothing is
                    // written.
                    if (String.IsNullOrEmpty(filePath))
                    {
                        return;
                    }

                    try
                    {
                        File.WriteAllText(filePath, this.reportResult.Content);
                    }
                    catch (Exception ex)
                    {
                        // Write errors are shown to the user instead of escaping the click
                        // handler.
                        UIManager.ShowErrorMessage(ex.Message);
                    }
                });
            };
        }

        private void LoadText(string text)
        {
            this.webView.LoadHtml(text);
            this.webView.ShowAll();
        }

        /// <summary>
        /// Returns true only after the application has navigated itself. Every other case returns
        /// false and leaves the decision to the web view.
        /// </summary>
        private bool WebViewOnOnDecidePolicyHandler(IntPtr view, IntPtr decision, WebView.WebKitPolicyDecisionType type)
        {
            // Only navigation actions are inspected; other decision types pass straight through.
            if (type != WebView.WebKitPolicyDecisionType.WEBKIT_POLICY_DECISION_TYPE_NAVIGATION_ACTION)
            {
                return false;
            }

            var uri = this.webView.GetDecisionUri(decision);

            if (String.IsNullOrEmpty(uri))
            {
                return false;
            }

            var parseUri = new Uri(uri);

            // External links fall through to the web view.
            if (!NavigationInternalManager.IsInternal(parseUri))
            {
                return false;
            }

            NavigationInternalManager.Navigate(parseUri);
            return true;
        }
    }
}
