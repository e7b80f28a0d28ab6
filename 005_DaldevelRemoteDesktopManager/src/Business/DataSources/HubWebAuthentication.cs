/*
 * Sign-in and token upkeep for a hub data source. Login runs a browser-based authentication that
 * carries a freshly generated public key, then connects through DaldevelHubDataSourceManager using
 * the private key returned by the web login together with the local private key. The refresh token
 * is kept in LucidManager under the data source's user name.
 * RefreshBearerTokenWithoutBrowserWindow trades it for a new access and refresh token pair.
 */
using Daldevel.Cryptography;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.WebAuthentication;
using Daldevel.RemoteDesktopManager.Managers;
using System.Collections.Generic;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    public class HubWebAuthentication
    {
        private readonly HubConnectionDataSource dataSource;

        public HubWebAuthentication(HubConnectionDataSource dataSource)
        {
            this.dataSource = dataSource;
        }

        /// <summary>
        /// The client platform announced to the vault service with each request.
        /// </summary>
        public enum Platform
        {
            Linux
        }

        public string BearerToken { get; set; }

        public string RefreshToken
        {
            get
            {
                return LucidManager.GetRefreshToken(this.dataSource.UserName);
            }
        }

        public void Login()
        {
            // Already logged in: no second login is started.
            if (this.dataSource.IsLogged) return;

            WebAuthentication.WebAuthentication webAuth = new WebAuthentication.WebAuthentication(CloudManager.CreateAuthenticationContext());
            // The matching private key stays local and is only passed to Connect below.
            KeyPair secret = Managed.GenerateKeyPair();
            string encodedPublicKey = Cryptography.Utils.EncodeToBase64UrlString(secret.PublicKey);
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            parameters.Add("public_key", encodedPublicKey);
            parameters.Add("acr_values", "0");

            WebAuthenticationUser webUser = webAuth.Authenticate(this.dataSource.UserName, true, parameters);
            // A null user, like a failed Connect, is reported as the user cancelling.
            if (webUser == null) throw new UserCancelConnectionException();

            if (!DaldevelHubDataSourceManager.Connect(this.dataSource, webUser.PrivateKeyBase64Url, secret.PrivateKey))
                throw new UserCancelConnectionException();
        }

        public void Logoff()
        {
            DaldevelHubDataSourceManager.Disconnect(this.dataSource.ID);
        }

        public void RefreshBearerTokenWithoutBrowserWindow()
        {
            WebAuthentication.WebAuthentication webAuth = new WebAuthentication.WebAuthentication(CloudManager.CreateAuthenticationContextWindowless());
            string refreshToken = this.RefreshToken;
            (string refreshToken, string accessToken) tokens = webAuth.RefreshTokenWithoutAuthenticationContext(refreshToken);
            string newRefreshToken = tokens.refreshToken;
            string token = tokens.accessToken;

            // If either token is missing, the stored refresh token and BearerToken are left as
            // they were.
            if (string.IsNullOrEmpty(token) || string.IsNullOrEmpty(newRefreshToken))
            {
                return;
            }

            this.BearerToken = token;
            // Removes the old refresh token before storing the new one, so the user name holds
            // only the latest token.
            LucidManager.RemoveRefreshToken(this.dataSource.UserName);
            LucidManager.AddRefreshToken(this.dataSource.UserName, newRefreshToken);
        }
    }
}
