/*
 * Holds the bearer token and sign-in state for one hub host and user name, while refresh tokens
 * are stored per user name through LucidManager. Login runs interactive browser authentication
 * with a freshly generated key pair, then connects through the hub credential manager.
 * RefreshBearerTokenWithoutBrowserWindow later trades the stored refresh token for new tokens
 * without user interaction.
 */
using Daldevel.Cryptography;
using Daldevel.RemoteDesktopManager.Business.WebAuthentication;
using Daldevel.RemoteDesktopManager.Managers;
using System;
using System.Collections.Generic;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    public class HubCredentialWebAuthentication
    {
        private readonly string host;
        private readonly string username;

        public HubCredentialWebAuthentication(string host, string username)
        {
            if (!host.ToLowerInvariant().StartsWith("http"))
                host = @"https://" + host;

            this.host = host;
            this.username = username;
        }

        public string BearerToken { get; set; }

        public bool IsLogged { get; private set; }

        public string RefreshToken => LucidManager.GetRefreshToken(this.username);

        public string Login()
        {
            try
            {
                var context = CloudManager.CreateAuthenticationContext(null);
                var webAuthentication = new WebAuthentication.WebAuthentication(context);

                // A new key pair is made on each login. The public key goes to authentication as
                // base64url "public_key", and the private key goes to Connect alongside the
                // selected user's key.
                var keyPair = Managed.GenerateKeyPair();
                var publicKey = Cryptography.Utils.EncodeToBase64UrlString(keyPair.PublicKey);

                var extraParameters = new Dictionary<string, string>
                    {
                        { "public_key", publicKey }
                    };

                var selectedUser = webAuthentication.Authenticate(this.username, true, extraParameters);

                if (selectedUser == null)
                    throw new UserCancelConnectionException();

                var loginResult = DaldevelHubCredentialManager.Connect(this, host, username, selectedUser.PrivateKeyBase64Url, keyPair.PrivateKey);

                if (!loginResult.Item1)
                    throw new UserCancelConnectionException();

                IsLogged = true;
                return loginResult.Item2;
            }
            catch (Exception ex)
            {
                LogManager.LogSilentError(ex);
                IsLogged = false;
                throw new UserCancelConnectionException();
            }
        }

        public void RefreshBearerTokenWithoutBrowserWindow()
        {
            var context = CloudManager.CreateAuthenticationContextWindowless(null);
            var webAuthentication = new WebAuthentication.WebAuthentication(context);

            var refreshToken = RefreshToken;
            var (newRefreshToken, newBearerToken) = webAuthentication.RefreshTokenWithoutAuthenticationContext(refreshToken);

            // If either new token is empty, nothing changes. Only when both are present are the
            // bearer token and the stored refresh token replaced.
            if (string.IsNullOrEmpty(newBearerToken) || string.IsNullOrEmpty(newRefreshToken))
                return;

            this.BearerToken = newBearerToken;

            LucidManager.RemoveRefreshToken(username);
            LucidManager.AddRefreshToken(username, newRefreshToken);
        }
    }
}
