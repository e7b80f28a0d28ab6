/*
 * Runs Dropbox's token-type OAuth 2 flow in an embedded WebKit view that opens as soon as the
 * dialog is built. Every finished or failed load passes its URL to HandleUrl. HandleUrl ignores
 * anything not under RedirectUri, parses the token fragment and accepts it only if the returned
 * state matches the one generated here. A match stores Token and closes the dialog with Accept.
 */
using System;
using Client.Controls;
using Client.Helpers;
using Client.Windows;
using Dropbox.Api;
using Gdk;
using Gtk;

namespace Client.Views.Login
{
    public class DropboxValidationView : BaseModalDialog
    {
        private const string RedirectUri = "https://localhost/authorize";

        [Builder.Object] readonly Box vbox;

        private readonly WebView webView;

        /// <summary>
        /// Random 32-character hex value (Guid format N) sent with the authorize request and
        /// required back in the redirect fragment.
        /// </summary>
        private string oauth2State;

        public DropboxValidationView (string appKey) : this (appKey, BuilderHelper.CreateBuilder ())
        {
        }

        private DropboxValidationView (string appKey, Builder builder) : base (builder.GetRawOwnedObject ("DropboxAuthenticationWindow"))
        {
            builder.Autoconnect (this);

            BuilderHelper.Translate (this);

            var webKitPtr = WebView.NewWebView ();
            webView = new WebView (webKitPtr, WebView.webview_get_view (webKitPtr));
            webView.OnLoadChanged += ChangedHandler;
            webView.OnLoadFailed += FailedHandler;
            webView.AcceptCookies ();

            vbox.PackStart (webView, true, true, 0);

            oauth2State = Guid.NewGuid ().ToString ("N");

            var url = DropboxOAuth2Helper.GetAuthorizeUri (OAuthResponseType.Token, appKey, new Uri (RedirectUri), oauth2State);
            webView.Open (url.ToString ());

            ShowAll ();
        }

        public string Token { get; set; }

        public void Open (string url)
        {
            webView.Open (url);
        }

        public void Close ()
        {
            webView.CloseWebView ();
            Respond (ResponseType.Accept);
        }

        public void SetToken (string token)
        {
            Token = token;
            webView.CloseWebView ();

            Close ();
        }

        private void HandleUrl (string url)
        {
            var uri = new Uri (url);
            // Case-insensitive prefix test, so a query or fragment after the redirect path still
            // matches.
            if (!uri.ToString ().StartsWith (RedirectUri, StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            // An ArgumentException from parsing a malformed fragment is swallowed, which leaves
            // the dialog open.
            try
            {
                var result = DropboxOAuth2Helper.ParseTokenFragment (uri);
                // A mismatched state leaves the dialog open and Token unset.
                if (result.State != oauth2State)
                {
                    return;
                }

                SetToken (result.AccessToken);
            }
            catch (ArgumentException)
            {
            }
        }

        private bool ChangedHandler (WebView.LoadChangedStruct evnt)
        {
            if (evnt.evntType == 3) // WEBKIT_LOAD_FINISHED
            {
                var uri = new Uri (webView.GetUri ());
                HandleUrl (uri.ToString ());
            }

            return true;
        }

        private bool FailedHandler (string failedUri, string message)
        {
            // Failed loads are checked too, so a redirect whose page does not load still yields
            // the token.
            var uri = new Uri (failedUri);
            HandleUrl (uri.ToString ());

            return true;
        }
    }
}
