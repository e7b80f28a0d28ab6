/*
 * Shows a web connection in an embedded native WebView, with a toolbar stacked above it and driven
 * through the IWebBrowserToolbarController members. The constructor builds the view, hooks
 * page-load events, accepts cookies and creates the optional refresh and auto-fill timers. Setup
 * computes the start URL and Connect opens it, so Setup must run first. When a page finishes
 * loading, LoadChangedHandler may fill the login form, restarts the auto-refresh countdown and
 * updates the toolbar. Timer callbacks dispatch through ThreadManager.Invoke, and Close releases
 * the view, the find window and the timers.
 */
using System;
using System.Timers;
using Client.Controls;
using Client.Enums;
using Client.Interfaces;
using Client.Views.Controls;
using Client.Windows;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Connectors.Results;
using Daldevel.RemoteDesktopManager.Managers;
using Gdk;
using Gtk;
using Key = Gdk.Key;
using Orientation = Gtk.Orientation;
using Window = Gtk.Window;

namespace Client.Views.Embedded
{
    public class EmbeddedWebBrowserView: BaseEmbeddedView, IWebBrowserToolbarController
    {
        /// <summary>
        /// These are the evntType values LoadChangedHandler tests; other values pass through
        /// without action.
        /// </summary>
        private const int LoadEventStarted = 0;
        private const int LoadEventFinished = 3;

        /// <summary>
        /// Each timer is created only when its feature is enabled and stays null otherwise, which
        /// is why Close checks each one for null.
        /// </summary>
        private readonly System.Timers.Timer autoRefreshTimer;
        private readonly System.Timers.Timer delayedRefreshTimer;
        private readonly System.Timers.Timer autoFillTimer;
        private readonly IWebConnection webConnection;
        private readonly WebView webView;
        private readonly WebBrowserToolbar toolbar;
        private WebviewFindWindow findWindow;
        /// <summary>
        /// FillAutoLogin sets these when a form was submitted. alreadySubmitted is passed to every
        /// later fill, and submittedDate drives IsNotSubmittedExpired.
        /// </summary>
        private bool alreadySubmitted;
        private DateTime? submittedDate;
        private string url;

        public EmbeddedWebBrowserView(EmbeddedConnectionResult result)
            : base(result)
        {
            webConnection = Connection.AsWebConnection();

            nint webviewHandle = WebView.NewWebView();
            webView = new WebView(webviewHandle, WebView.webview_get_view(webviewHandle))
            {
                Visible = true,
                Vexpand = true,
                Hexpand = true
            };

            webView.OnLoadChanged += LoadChangedHandler;
            webView.AcceptCookies();

            if (webConnection.AutomaticRefresh)
            {
                // The setting is in minutes and Timer takes milliseconds, so 5 gives 5 * 60 * 1000
                // = 300000 ms, repeating until reset or disposed.
                autoRefreshTimer = new System.Timers.Timer(webConnection.AutomaticRefreshTime * 60 * 1000);
                autoRefreshTimer.Elapsed += AutoRefreshTimer_Tick;
                autoRefreshTimer.Start();
            }

            if (webConnection.DelayedRefreshTime > 0)
            {
                // Converts seconds to milliseconds, so 10 gives 10000 ms. The tick stops this
                // timer, so the page is refreshed once.
                delayedRefreshTimer = new System.Timers.Timer(webConnection.DelayedRefreshTime * 1000);
                delayedRefreshTimer.Elapsed += DelayedRefreshTimer_Tick;
                delayedRefreshTimer.Start();
            }

            if (webConnection.EnableAutoFillDelay)
            {
                // The interval is set from AutoFillDelay each time a page finishes loading, just
                // before the timer starts.
                autoFillTimer = new System.Timers.Timer();
                autoFillTimer.Elapsed += AutoFillTimer_Tick;
            }

            var webviewBox = new Box(Orientation.Vertical, 0) { Visible = true };
            
            toolbar = new WebBrowserToolbar()
            {
                Controller = this,
                Visible = webConnection.ShowToolbar,
                CurrentConnection = Connection,
                Favicon = webConnection.ShowFavicon ? Connection.SmallImage : null
            };
            
            webviewBox.Add(toolbar);
            webviewBox.Add(webView);
            Add(webviewBox);
            ShowAll();

            KeyPressEvent += OnButtonPress;
        }

        public bool CanFind { get => true; }

        public bool CanGoBack
        {
            get
            {
                if (webView == null)
                {
                    return false;
                }

                return webView.CanGoBack();
            }
        }

        public bool CanGoForward
        {
            get
            {
                if (webView == null)
                {
                    return false;
                }

                return webView.CanGoForward();
            }
        }

        public bool SupportAutoFillLogin
        {
            get
            {
                if (webConnection == null)
                {
                    return false;
                }

                return webConnection.CanAutoFill;
            }
        }

        public bool SupportTypingMacro { get => !string.IsNullOrEmpty(Connection?.Events.AfterConnectionTypingMacro); }

        /// <summary>
        /// True before any submission and for under 60 seconds after the last one. Example: after a
        /// submit at 10:00:00, a load at 10:00:45 gives 45 s and fills again, while one at 10:01:30
        /// gives 90 s and skips.
        /// </summary>
        private bool IsNotSubmittedExpired
        {
            get
            {
                if (submittedDate == null)
                {
                    return true;
                }

                return (DateTime.Now - submittedDate.GetValueOrDefault()).TotalSeconds < 60;
            }
        }

        public override bool Setup(Connection connection, OpenConnectionMode mode)
        {
            url = webConnection.WebBrowserUrl;

            // Credentials go into the URL only in HTTP basic mode, and only when both user name
            // and password are set; the domain and the URL-encoding flag are passed along.
            if (webConnection != null && !string.IsNullOrEmpty(webConnection.WebBrowserUserName) &&
                !string.IsNullOrEmpty(webConnection.WebBrowserPassword) &&
                webConnection.AuthenticationMode == WebBrowserAuthenticationMode.HTTPBasicAuthentication)
            {
                url = WebBrowserService.InsertBasicAuthentication(url,
                   webConnection.WebBrowserUserName, webConnection.WebBrowserDomain,
                   webConnection.WebBrowserPassword, webConnection.UrlEncodeBasicAuthentication);
            }

            // url keeps this form, and it is what Connect and NavigateHome open.
            toolbar.Url = url;

            return true;
        }

        public override bool Connect()
        {
            webView.Open(url);
            return true;
        }

        protected override bool OnConnectCompleted()
        {
            toolbar.Show();
            return base.OnConnectCompleted();
        }

        /// <summary>
        /// Timer handlers are detached before each timer is disposed, and findWindow is destroyed
        /// and cleared.
        /// </summary>
        public override void Close()
        {
            base.Close();
            webView.CloseWebView();
            webView.Dispose();
            findWindow?.Destroy();
            findWindow = null;

            if (autoFillTimer != null)
            {
                autoFillTimer.Elapsed -= AutoFillTimer_Tick;
                autoFillTimer.Dispose();
            }

            if (autoRefreshTimer != null)
            {
                autoRefreshTimer.Elapsed -= AutoRefreshTimer_Tick;
                autoRefreshTimer.Dispose();
            }

            if (delayedRefreshTimer != null)
            {
                delayedRefreshTimer.Elapsed -= DelayedRefreshTimer_Tick;
                delayedRefreshTimer.Dispose();
            }
        }

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a worker thread, so the reload is dispatched
        /// through ThreadManager.Invoke.
        /// </summary>
        private void AutoRefreshTimer_Tick(object sender, EventArgs args)
        {
            ThreadManager.Invoke(() => RefreshPage(), false, false);
        }

        private void DelayedRefreshTimer_Tick(object sender, EventArgs args)
        {
            delayedRefreshTimer.Stop();
            ThreadManager.Invoke(() => RefreshPage(), false, false);
        }

        /// <summary>
        /// Stops first so each finished page load triggers at most one delayed fill. Exceptions
        /// thrown here are logged with LogDebug instead of leaving the timer callback.
        /// </summary>
        private void AutoFillTimer_Tick(object sender, EventArgs args)
        {
            try
            {
                autoFillTimer.Stop();

                ThreadManager.Invoke(() =>
                {
                    FillAutoLogin(alreadySubmitted, out _);
                }, false, false);                
            }
            catch (Exception ex)
            {
                LogManager.LogDebug(ex, false, true);
            }
        }

        private bool LoadChangedHandler(WebView.LoadChangedStruct evnt)
        {
            if (evnt.evntType == LoadEventFinished)
            {
                // Auto-fill runs only when it is enabled and IsNotSubmittedExpired holds, either
                // after AutoFillDelay through autoFillTimer or at once.
                if (webConnection != null && webConnection.AutoFillLogin && IsNotSubmittedExpired)
                {
                    if (webConnection.EnableAutoFillDelay)
                    {
                        autoFillTimer.Interval = webConnection.AutoFillDelay;
                        autoFillTimer.Start();
                    }
                    else
                    {
                        FillAutoLogin(alreadySubmitted, out _);
                    }
                }

                // Restarting the countdown puts the next automatic refresh a full interval after
                // this load. With 5 minutes, a load at minute 3 moves the refresh from minute 5 to
                // minute 8.
                ResetAutoRefreshTimer();

                toolbar.StopProgressRoller();
                toolbar.Url = webView.GetUri();
                toolbar.SetControlStates();
            }

            if (evnt.evntType == LoadEventStarted)
            {
                toolbar.StartProgressRoller();
            }
            
            return true;
        }

        void ResetAutoRefreshTimer()
        {
            if (!webConnection.AutomaticRefresh)  return;

            autoRefreshTimer.Stop();
            autoRefreshTimer.Start();
        }

        public void ExecuteTypingMacro()
        {
            if (Connection == null || !SupportTypingMacro)
            {
                return;
            }

            EventManager.ExecuteTypingMacro(Connection);
        }

        /// <summary>
        /// A reported submission records alreadySubmitted and the time, which the next load's
        /// IsNotSubmittedExpired check uses.
        /// </summary>
        public void FillAutoLogin(bool alreadySubmitedValue, out bool submited)
        {
            WebBrowserManager.FillAutoLogin(webView, webConnection, alreadySubmitedValue, out submited);

            if (submited)
            {
                alreadySubmitted = true;
                submittedDate = DateTime.Now;
            }
        }

        public void Find()
        {
            if (!CanFind)
            {
                return;
            }

            // InUse is static, so only one find window opens at a time across all instances.
            // CloseAction clears findWindow so that Close does not destroy it again.
            if (WebviewFindWindow.InUse)
            {
                return;
            }

            findWindow = new WebviewFindWindow(webView)
            {
                TransientFor = Toplevel as Gtk.Window,
                CloseAction = () => { findWindow = null; }
            };
            findWindow.Show();
        }

        public void GoBack()
        {
            webView.GoBack();
        }

        public void GoForward()
        {
            webView.GoForward();
        }

        /// <summary>
        /// Opens whatever address is typed in the toolbar, while NavigateHome reopens the url
        /// computed in Setup.
        /// </summary>
        public void Navigate()
        {
            webView.Open(toolbar.Url);
        }

        public void NavigateHome()
        {
            webView.Open(url);
        }

        public void RefreshPage()
        {
            webView.ReloadPage(false);
        }

        public void Stop()
        {
            webView.StopLoading();
            toolbar.StopProgressRoller();
        }

        void OnButtonPress(object sender, KeyPressEventArgs args)
        {
            if (UIService.ControlPressed)
            {
                // Both key values are accepted so the shortcut works whichever letter case the key
                // event reports.
                if (args.Event.Key == Key.f || args.Event.Key == Key.F)
                {
                    Find();
                }
            }
        }
    }
}
