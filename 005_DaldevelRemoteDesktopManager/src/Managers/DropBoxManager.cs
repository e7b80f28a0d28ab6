using System;
using System.Diagnostics;
using System.Windows.Forms;
using Dropbox.Api;

namespace Daldevel.RemoteDesktopManager.Managers
{
    using Daldevel.RemoteDesktopManager.Kernel;

    /// <summary>
    /// Dropbox sign-in: the browser opens Dropbox's authorization page, Dropbox sends the access
    /// token back through the rdm://dropboxlogin protocol link (ProtocolHandlerManager stores it in
    /// DropboxAccessToken after checking OAuth2State), while a window waits for it.
    /// </summary>
    public static class DropBoxManager
    {
        private const string AppKey = "DROPBOX_APP_KEY_PLACEHOLDER";

        private static readonly Uri RedirectUri = new Uri("rdm://dropboxlogin");

        public static string DropboxAccessToken { get; set; }

        public static string OAuth2State { get; private set; }

        /// <summary>
        /// Null when the user cancels the wait.
        /// </summary>
        public static string GetAccessToken()
        {
            DropboxAccessToken = null;
            OAuth2State = Guid.NewGuid().ToString("N");

            var uri = DropboxOAuth2Helper.GetAuthorizeUri(OAuthResponseType.Token, AppKey, RedirectUri, OAuth2State);
            // A sign-in that answers at once hands back the rdm:// link itself, as the browser would.
            if (uri.Scheme == RedirectUri.Scheme)
                ProtocolHandlerManager.Process(uri.ToString());
            else
                Process.Start(uri.ToString());

            return UIService.ShowWaitingForDropBox() == DialogResult.OK ? DropboxAccessToken : null;
        }

        public static DropboxClient GetDropBoxClient(string accessToken)
        {
            return new DropboxClient(accessToken);
        }
    }
}
