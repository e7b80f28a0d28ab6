/*
 * Shows a modal GTK dialog that hosts a WebKit view and reports each finished page to OnNavigating
 * listeners. After every completed load, the page's HTML is requested through JavaScript, and when
 * that result arrives it is sent along with the last seen URI. Open blocks in Run until Close is
 * called or the user ends the dialog. It then unregisters the modal, destroys the window and
 * raises OnClosing.
 */
using System;

using Client.Controls;
using Client.Helpers;
using Daldevel.ADAL;
using Daldevel.RemoteDesktopManager.Managers;
using Gdk;
using Gtk;
using Newtonsoft.Json;

namespace Client.Views.Login
{
    public class AzureAuthenticationView : Gtk.Dialog, IWebUI
    {
        [Builder.Object] readonly Box vbox;

        private readonly WebView webView;

        /// <summary>
        /// HTML of the most recently finished page. It stays empty until the first JavaScript
        /// result arrives, and FailedHandler reports only once it is set.
        /// </summary>
        private string lastHtml;
        /// <summary>
        /// Updated on every load-state change and paired with the next JavaScript HTML result in
        /// JsReadyHandler.
        /// </summary>
        private string lastUri;

        public AzureAuthenticationView () : this (BuilderHelper.CreateBuilder ())
        {
        }

        private AzureAuthenticationView (Builder builder) : base (builder.GetRawOwnedObject ("AzureAuthenticationWindow"))
        {
            builder.Autoconnect (this);
            BuilderHelper.Translate (this);

            var webKitPtr = WebView.NewWebView ();
            webView = new WebView (webKitPtr, WebView.webview_get_view (webKitPtr));
            webView.OnLoadChanged += ChangedHandler;
            webView.OnLoadFailed += FailedHandler;
            webView.OnJsReadyHandler += JsReadyHandler;
            webView.AcceptCookies ();

            vbox.PackStart (webView, true, true, 0);

            SplashScreenManager.HideSplashScreen ();
        }

        public event WebUIDelegate OnClosing;
        public event WebUINavigationDelegate OnNavigating;

        public bool Canceled { get; private set; }

        public void Close ()
        {
            Respond (ResponseType.Accept);
        }

        public void Open (string url)
        {
            TransientFor = UIManager.GetCurrentModalWindow ();
            UIManager.RegisterModalWindow (this);
            webView.Open (url);

            ShowAll ();
            try
            {
                // Any response other than Accept, including closing the window, marks the flow as
                // canceled. Both Close and load failures respond with Accept.
                Canceled = Run () != (int)ResponseType.Accept;
            }
            finally
            {
                UIManager.UnregisterModalWindow ();
                Destroy ();
                // Raised after Destroy, so the dialog's widgets are already gone when listeners
                // run.
                OnClosing?.Invoke (this);
            }
        }

        private bool ChangedHandler (WebView.LoadChangedStruct evnt)
        {
            if (evnt.evntType == 3) // WEBKIT_LOAD_FINISHED
            {
                webView.EvaluateJavaScript ("document.documentElement.outerHTML.toString()");
            }

            lastUri = webView.GetUri ();

            return true;
        }

        private bool FailedHandler (string failedUri, string message)
        {
            if (!string.IsNullOrEmpty (lastHtml))
            {
                // A failed load is reported with the failed URI but the previous page's HTML.
                OnNavigating?.Invoke (this, new Uri (failedUri), lastHtml);
            }

            Close ();
            return true;
        }

        private void JsReadyHandler ()
        {
            lastHtml = webView.GetJavaScriptRespond ();
            OnNavigating?.Invoke (this, new Uri (lastUri), lastHtml);
        }
    }
}
