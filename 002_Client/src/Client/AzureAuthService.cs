/*
 * Adapts the static AzureAuthManager to the IAzureAuthService interface, so callers work through
 * an instance instead of the static manager. Authentication, validity, initialization and logout
 * calls are all forwarded unchanged. The manager holds all the state, and this class keeps none of
 * its own.
 */
using Daldevel.ADAL;
using Daldevel.RemoteDesktopManager.Business.AzureAD;
using Daldevel.RemoteDesktopManager.Services;

namespace Client
{
    public class AzureAuthService : IAzureAuthService
    {
        /// <summary>
        /// Exposes only the access token of the manager's AuthenticationResult through
        /// IAuthenticationResult.
        /// </summary>
        private class AuthenticationResultWrapper : IAuthenticationResult
        {
            private readonly AuthenticationResult authResult;

            public AuthenticationResultWrapper(AuthenticationResult authResult)
            {
                this.authResult = authResult;
            }

            public string AccessToken => authResult.AccessToken;
        }

        /// <summary>
        /// Each read builds a new wrapper, and it is null when the manager's result is null or not
        /// an AuthenticationResult.
        /// </summary>
        public IAuthenticationResult AuthResult => AzureAuthManager.AuthResult is AuthenticationResult authResult ? new AuthenticationResultWrapper(authResult) : null;

        public string ServiceName => nameof(AzureAuthService);

        public bool Valid => AzureAuthManager.Valid;

        public string Authenticate(string username)
        {
            return AzureAuthManager.Authenticate(username);
        }

        public void Initialize(Daldevel.RemoteDesktopManager.Business.Entities.WebServerInfo wsi, string cachePath, bool alwaysPrompt, Daldevel.RemoteDesktopManager.Business.AzureInteractiveMode azureInteractiveMode)
        {
            AzureAuthManager.Initialize(wsi, cachePath, alwaysPrompt, azureInteractiveMode);
        }

        public void LogOut()
        {
            AzureAuthManager.LogOut();
        }
    }
}
