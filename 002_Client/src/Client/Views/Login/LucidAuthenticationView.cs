/*
 * Implements the authentication browser interfaces with a GTK dialog that hosts a WebKit view.
 * Open only loads a URL. ShowDialog displays the dialog modally, blocks in Run and maps the
 * response to a Windows Forms DialogResult. Each finished or failed load raises OnNavigating with
 * the view's current URI, and Close ends the run with Accept.
 */
using System;
using System.Windows.Forms;

using Client.Controls;
using Client.Helpers;
using Daldevel.Cloud.ApiWrapper;
using Daldevel.IdentityModel;
using Daldevel.RemoteDesktopManager.Managers;
using Gdk;
using Gtk;

namespace Client.Views.Login
{
    public class LucidAuthenticationView : Gtk.Dialog, IDaldevelAuthenticationBrowser, IAuthenticationDialog
    {
        [Builder.Object] readonly Box vbox;

        private readonly WebView webView;

        public LucidAuthenticationView () : this (BuilderHelper.CreateBuilder ())
        {
        }

        private LucidAuthenticationView (Builder builder) : base (builder.GetRawOwnedObject ("LucidAuthenticationWindow"))
        {
            builder.Autoconnect (this);
            BuilderHelper.Translate (this);

            var webKitPtr = WebView.NewWebView ();
            webView = new WebView (webKitPtr, WebView.webview_get_view (webKitPtr));
            webView.OnLoadChanged += ChangedHandler;
            webView.OnLoadFailed += FailedHandler;
            webView.AcceptCookies ();

            vbox.PackStart (webView, true, true, 0);

            SplashScreenManager.HideSplashScreen ();
        }

        public event DaldevelAuthenticationBrowserClosingEventHandler OnClosing;
        public event DaldevelAuthenticationBrowserNavigatingEventHandler OnNavigating;

        public string UserName { get; set; }

        public string Source { get; set; }

        public void Open (string url)
        {
            webView.Open (url);
        }

        public void AddDiagnostic (string log)
        {
        }

        public void Close ()
        {
            Respond (ResponseType.Accept);
        }

        public void SetObjectForScripting (object forScripting)
        {
        }

        /// <summary>
        /// Registers the dialog with UIManager for the duration of Run, then unregisters and
        /// destroys it.
        /// </summary>
        public DialogResult ShowDialog ()
        {
            TransientFor = UIManager.GetCurrentModalWindow ();
            UIManager.RegisterModalWindow (this);

            ShowAll ();

            var result = Run ();

            UIManager.UnregisterModalWindow ();
            Destroy ();

            // Only Accept, as sent by Close, becomes OK; closing the window any other way yields
            // Cancel.
            return result == (int)ResponseType.Accept ? DialogResult.OK : DialogResult.Cancel;
        }

        /// <summary>
        /// Intermediate load states are ignored, so listeners see each page only once it has
        /// finished loading.
        /// </summary>
        private bool ChangedHandler (WebView.LoadChangedStruct evnt)
        {
            if (evnt.evntType == 3) // WEBKIT_LOAD_FINISHED
            {
                OnNavigating?.Invoke (this, new Uri (webView.GetUri ()));
            }

            return true;
        }

        /// <summary>
        /// Reports the view's current URI rather than failedUri, and leaves the dialog open.
        /// </summary>
        private bool FailedHandler (string failedUri, string message)
        {
            OnNavigating?.Invoke (this, new Uri (webView.GetUri ()));
            return true;
        }
    }
}
