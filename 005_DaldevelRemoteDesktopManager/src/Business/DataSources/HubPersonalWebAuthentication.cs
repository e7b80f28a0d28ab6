/*
 * Handles sign-in, sign-out and token refresh for a hub personal connection data source. Login
 * runs a web authentication that sends a freshly generated public key. It then connects the data
 * source using the private key returned for the user together with the generated private key. The
 * refresh token is read and stored through LucidManager under the data source's user name. The
 * bearer token and the authenticated user id are kept on this object.
 */
using System.Collections.Generic;
using Daldevel.Cryptography;
using Daldevel.RemoteDesktopManager.Business.WebAuthentication;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    public class HubPersonalWebAuthentication
    {
        #region Members

        private readonly HubPersonalConnectionDataSource dataSource;

        #endregion

        #region Properties

        public string BearerToken { get; set; }

        /// <summary>
        /// Read on each access, so it reflects whatever token is stored for the current user name.
        /// </summary>
        public string RefreshToken => LucidManager.GetRefreshToken(dataSource.UserName);

        public string AuthenticatedUserId { get; set; }
        
        #endregion

        #region Constructors

        public HubPersonalWebAuthentication(HubPersonalConnectionDataSource dataSource)
        {
            this.dataSource = dataSource;
        }

        #endregion

        #region Methods

        public void Login()
        {
            // A data source that is already logged in skips authentication entirely.
            if (dataSource.IsLogged)
                return;

            var webAuth = new WebAuthentication.WebAuthentication(CloudManager.CreateAuthenticationContext(null));

            var keyPair = Cryptography.Managed.GenerateKeyPair();
            string publicKeyBase64Url = Cryptography.Utils.EncodeToBase64UrlString(keyPair.PublicKey);
            
            Dictionary<string, string> additionalParams = new Dictionary<string, string>();
            additionalParams.Add("public_key", publicKeyBase64Url);

            var user = webAuth.Authenticate(dataSource.UserName, true, additionalParams);

            // A null user and a failed connect both surface as a user cancellation.
            if (user == null)
                throw new UserCancelConnectionException();

            if (DaldevelHubPersonalDataSourceManager.Connect(dataSource, user.PrivateKeyBase64Url, keyPair.PrivateKey))
            {
                AuthenticatedUserId = user.UserId;
                return;
            }

            throw new UserCancelConnectionException();
        }

        public void Logoff()
        {
            DaldevelHubPersonalDataSourceManager.Disconnect(dataSource.ID);
        }
        
        public void RefreshBearerTokenWithoutBrowserWindow()
        {
            var webAuth = new WebAuthentication.WebAuthentication(CloudManager.CreateAuthenticationContextWindowless(null));
            var oldRefreshToken = RefreshToken;
            var refreshTokenWithoutAuthenticationContext = webAuth.RefreshTokenWithoutAuthenticationContext(oldRefreshToken);
            var newRefreshToken = refreshTokenWithoutAuthenticationContext.refreshToken;
            var newBearerToken = refreshTokenWithoutAuthenticationContext.accessToken;

            // If either token is missing nothing changes, and the old bearer token and the stored
            // refresh token stay in place.
            if (string.IsNullOrEmpty(newBearerToken) || string.IsNullOrEmpty(newRefreshToken))
                return;

            BearerToken = newBearerToken;
            
            // The old refresh token is removed before the new one is added under the same user
            // name.
            LucidManager.RemoveRefreshToken(dataSource.UserName);

            LucidManager.AddRefreshToken(dataSource.UserName, newRefreshToken);
        }

        #endregion
    }
}
