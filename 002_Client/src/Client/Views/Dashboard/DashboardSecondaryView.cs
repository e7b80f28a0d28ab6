/*
 * Builds the tabbed lower pane of a dashboard. Tabs are created only for the views the caller asks
 * for, and they are always placed in a fixed order. One embedded WebKit view shows the HTML
 * overview, either for one connection or for the root. A box shows the connection's log list.
 * LoadConnectionViews is the entry point and fills every requested tab for a connection. Link
 * clicks inside the web view that NavigationInternalManager treats as internal are handled by the
 * app, which then refreshes the dashboard.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Client.Controls;
using Client.Enums;
using Client.Helpers;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Data;
using Daldevel.RemoteDesktopManager.Forms;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Gtk;

namespace Client.Views.Dashboard
{
    public class DashboardSecondaryView : Box
    {
        [Builder.Object] private readonly Notebook notebookViews;
        private readonly Box boxLogs = new Box(Orientation.Vertical, 0);
        private readonly WebView webView;
        private readonly List<DashboardViewsOption> dashboardViews;

        /// <summary>
        /// This list fixes the tab order whatever order the caller uses. For example, a caller
        /// passing LOGS then OVERVIEW still gets Overview first. Only OVERVIEW, ROOT_OVERVIEW and
        /// LOGS produce tabs; the switch ignores every other value.
        /// </summary>
        private readonly List<DashboardViewsOption> orderedDashboardViews = new List<DashboardViewsOption>
        {
            DashboardViewsOption.ENTRIES,
            DashboardViewsOption.PASSWORD_LIST,
            DashboardViewsOption.OVERVIEW,
            DashboardViewsOption.ROOT_OVERVIEW,
            DashboardViewsOption.DOCUMENTATION,
            DashboardViewsOption.ATTACHMENTS,
            DashboardViewsOption.REFERENCED_BY,
            DashboardViewsOption.MACRO_SCRIPT_TOOLS,
            DashboardViewsOption.MANAGEMENT_TOOLS,
            DashboardViewsOption.ASSET,
            DashboardViewsOption.LOGS,
            DashboardViewsOption.RECORDINGS,
            DashboardViewsOption.PERMISSIONS
        };

        public DashboardSecondaryView(List<DashboardViewsOption> dashboardViews)
            : this(dashboardViews, BuilderHelper.CreateBuilder())
        {
        }

        private DashboardSecondaryView(List<DashboardViewsOption> dashboardViews, Builder builder)
            : base(builder.GetRawOwnedObject("MainView"))
        {
            builder.Autoconnect(this);

            BuilderHelper.Translate(this);

            this.dashboardViews = dashboardViews;

            // The native web view is created first, and its handle and inner view are passed to
            // the managed WebView wrapper.
            nint webViewHandle = WebView.NewWebView();
            webView = new WebView(webViewHandle, WebView.webview_get_view(webViewHandle))
            {
                Expand = true
            };
            // The handler must be attached before any page loads, so every navigation decision
            // goes through it.
            webView.OnDecidePolicyHandler += WebViewOnOnDecidePolicyHandler;

            foreach (DashboardViewsOption view in orderedDashboardViews)
            {
                if (!this.dashboardViews.Contains(view))
                    continue;

                switch (view)
                {
                    // Both overview kinds use the same webView widget under the same Overview
                    // label; they differ only in how LoadConnectionViews fills it.
                    case DashboardViewsOption.OVERVIEW:
                    case DashboardViewsOption.ROOT_OVERVIEW:
                        notebookViews.AppendPage(webView, new Label(UIResources.gbOverview));
                        break;
                    case DashboardViewsOption.LOGS:
                        notebookViews.AppendPage(boxLogs, new Label(UIResources.gbLogs));
                        break;
                }
            }
        }
    
    /// <summary>
    /// A null connection makes the null-coalescing give true, so the negation yields false. The
    /// &amp;&amp; then short-circuits before connection.IsPrivate is read. A private connection
    /// also needs IncludePrivateVaultLogs, while a non-private one passes on the first three checks
    /// alone.
    /// </summary>
    private static bool HasLogAccess(Connection connection)
        {
            return !(connection?.IsExternalRepository ?? true) &&
                   ConnectionManager.DataSource.Log.IsSupported &&
                   SecurityRoleManager.HasAccess(SecurityRoleDataSourceRight.ViewLogs) &&
                   (!connection.IsPrivate ||
                    (connection.IsPrivate && ConnectionManager.DataSourceSettings.IncludePrivateVaultLogs));
        }

        /// <summary>
        /// Returning false leaves the decision to WebKit's default handling. True is returned only
        /// after an internal URI has been handled here. Non-navigation decisions and empty URIs
        /// fall through unchanged.
        /// </summary>
        private bool WebViewOnOnDecidePolicyHandler(nint view, nint decision, WebView.WebKitPolicyDecisionType type)
        {
            if (type != WebView.WebKitPolicyDecisionType.WEBKIT_POLICY_DECISION_TYPE_NAVIGATION_ACTION)
            {
                return false;
            }

            string decisionUri = webView.GetDecisionUri(decision);
            if (string.IsNullOrEmpty(decisionUri))
            {
                return false;
            }

            Uri uri = new Uri(decisionUri);

            if (!NavigationInternalManager.IsInternal(uri))
            {
                return false;
            }

            NavigationInternalManager.Navigate(uri);
            // After internal navigation, the dashboard is redrawn when a main form exists; FrmMain
            // may be null, and then the refresh is skipped.
            UIManager.FrmMain?.RefreshDashboard();

            return true;
        }

        /// <summary>
        /// Each loader runs only if its tab was requested. The overview handles null itself by
        /// showing a blank page. The root overview ignores the connection. The logs are skipped on
        /// null because HasLogAccess and the log list need a connection.
        /// </summary>
        public void LoadConnectionViews(Connection connection)
        {
            if (dashboardViews.Contains(DashboardViewsOption.OVERVIEW))
            {
                LoadConnectionOverview(connection);
            }

            if (dashboardViews.Contains(DashboardViewsOption.ROOT_OVERVIEW))
            {
                LoadRootOverview();
            }

            if (connection != null && dashboardViews.Contains(DashboardViewsOption.LOGS))
            {
                LoadConnectionLogs(connection);
            }
        }

        private void LoadConnectionLogs(Connection connection)
        {
            // The old log list is removed before a new one is packed, so switching connections
            // never stacks lists.
            boxLogs.ClearWidgets();
            boxLogs.PackStart(new ConnectionLogListView(connection), true, true, 0);
            // The tab stays in the notebook; only the box's visibility follows the access check.
            boxLogs.Visible = HasLogAccess(connection);
        }

        private void LoadConnectionOverview(Connection connection)
        {
            if (connection == null)
            {
                webView.Open("about:blank");
                return;
            }

            // The classic-dashboard option selects Legacy export; otherwise Docks is used.
            HtmlExportMode exportMode = HtmlExportMode.Legacy;
            if (!OptionManager.Options.UseClassicDashboardOverview)
            {
                exportMode = HtmlExportMode.Docks;
            }
            
            HtmlExportAppearance appearance = HtmlExportAppearance.Cross;
            // Only the two Adwaita themes get Adwaita appearance; any other theme gets Cross.
            if (OptionManager.Options.LinuxTheme == LinuxUITheme.AdwaitaLight || OptionManager.Options.LinuxTheme == LinuxUITheme.AdwaitaDark)
            {
                appearance = HtmlExportAppearance.Adwaita;
            }
            
            HtmlExportParameters parameters = new HtmlExportParameters
            {
                Mode = exportMode,
                ShowState = true,
                Appearance = appearance
            };

            try
            {
                // The HTML is exported from the connection that was passed in, before it is
                // replaced by the clone on the next line.
                string html = HtmlExportManager.Export(new List<Connection> { connection }, connection.NameExpanded, parameters);

                // AllowPasswordVariable is turned off on the object Clone returns, and that object
                // is what variable substitution receives.
                connection = connection.Clone(false, true);
                connection.AllowPasswordVariable = false;

                // Substitution is skipped only when all three hold: the entry is a DataEntry, at
                // least one of its types is DataEntry, and its secure note type is Note. Such a
                // note is loaded exactly as exported.
                if (connection.ConnectionType != ConnectionType.DataEntry ||
                    connection.DataEntry.ConnectionTypes.All(info =>
                        info.DataEntryConnectionType != DataEntryConnectionType.DataEntry) ||
                    connection.DataEntry.SecureNoteType != SecureNoteType.Note)
                {
                    html = VariableManager.ReplaceVariables(html, connection, HtmlEncodeMode.HtmlEncode);
                }

                webView.LoadHtml(html);
            }
            catch (Exception ex)
            {
                // Any export or substitution failure is logged without a dialog, and the view
                // shows a blank page instead.
                LogManager.LogSilentError(ex);
                webView.Open("about:blank");
            }
        }

        private void LoadRootOverview()
        {
            // Loading happens in two phases. A quick page built with false is shown at once, and
            // the fuller page built with true is loaded later on a worker thread.
            string html = RootDashboardOverviewManager.GenerateHtml(false);
            webView.LoadHtml(html);

            ThreadManager.Execute(LoadRootDashboardOverviewAsync);
        }

        private void LoadRootDashboardOverviewAsync()
        {
            // The full load runs only when the data source supports PAM approval and is logged in;
            // otherwise the quick page stays.
            if (DataSourceManager.DataSource.SupportPAMApproval && DataSourceManager.DataSource.IsLogged)
            {
                using (DebugStopwatchManager.Create("RootDashboardOverviewManager.LoadRootDashboardOverViewAsync - Full Load", true))
                {
                    string html = RootDashboardOverviewManager.GenerateHtml(true);

                    // The HTML is built on the worker, but the web view is updated through
                    // ThreadManager.Invoke rather than directly from the worker thread.
                    ThreadManager.Invoke(() => { webView.LoadHtml(html); }, false, false);
                }
            }
        }
    }
}
