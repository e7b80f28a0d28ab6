/*
 * Immutable IToken holding an access token, its refresh token and a lifetime in seconds, built
 * from the refresh grant in WebAuthenticationProvider.GetAccessToken.
 */
using Daldevel.WaykDen.Credentials;

namespace Daldevel.RemoteDesktopManager.Business.WaykDen
{
    public class LoginToken : IToken
    {
        public LoginToken(string accessToken, string refreshToken, int expiresInSeconds)
        {
            AccessToken = accessToken;
            RefreshToken = refreshToken;
            ExpiresInSeconds = expiresInSeconds;
        }

        public string AccessToken { get; }
        public int ExpiresInSeconds { get; }
        public string RefreshToken { get; }
    }
}
