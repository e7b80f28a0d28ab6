/*
 * Adapts WebAuthentication to the IWebAuthenticationProvider contract. Init must run first,
 * because it turns the parameters into an authentication context and a WebAuthentication. Until
 * then, Authenticate and GetAccessToken log an error and return nulls. Authenticate runs the
 * device-code sign-in without saving the token and returns the email and refresh token.
 * GetAccessToken redeems a refresh token for a LoginToken.
 */
using Daldevel.Cloud.ApiWrapper;
using Daldevel.IdentityModel;
using Daldevel.RemoteDesktopManager.Business.WebAuthentication;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.WaykDen.Credentials;

namespace Daldevel.RemoteDesktopManager.Business.WaykDen
{
    public class WebAuthenticationProvider : IWebAuthenticationProvider
    {
        public DaldevelAuthenticationContext AuthContext { get; private set; }
        private WebAuthentication.WebAuthentication WebAuthentication { get; set; }

        public (string username, string refreshToken) Authenticate(string defaultUser)
        {
            if (WebAuthentication == null)
            {
                LogManager.LogError("Uninitialized authentication provider");
                return (null, null);
            }

            // Prefills the dialog's username and clears its Source before sign-in starts.
            if (AuthContext.Browser is IAuthenticationDialog authDialog)
            {
                authDialog.UserName = defaultUser;
                authDialog.Source = null;
            }

            DaldevelLoginCredentials credentials = WebAuthentication.Authenticate(defaultUser, persistToken: false);
            return (credentials?.Email, credentials?.RefreshToken);
        }

        public IToken GetAccessToken(string refreshToken)
        {
            if (WebAuthentication == null)
            {
                LogManager.LogError("Uninitialized authentication provider");
                return null;
            }

            var res = WebAuthentication.RefreshToken(refreshToken);
            // A failed refresh yields empty tokens and a zero lifetime rather than null.
            return new LoginToken(res.accessToken, res.refreshToken, res.expiresIn);
        }

        public void Init(LoginAuthenticationParameters parameters)
        {
            var authParams = new DaldevelLoginAuthenticationParameters
            {
                Authority = parameters.Authority,
                RedirectUri = parameters.RedirectUri,
                ClientID = parameters.ClientId,
                Scope = parameters.Scope.ToArray()
            };

            AuthContext = CloudManager.CreateAuthenticationContext(authParams);
            WebAuthentication = new WebAuthentication.WebAuthentication(AuthContext);
        }
    }
}
