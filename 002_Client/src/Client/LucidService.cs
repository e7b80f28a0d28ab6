/*
 * Forwards storing, reading and removing refresh tokens, each keyed by username, to LucidManager.
 * It also supplies a new LucidAuthenticationView as the authentication browser each time one is
 * requested.
 */
using Client.Views.Login;
using Daldevel.IdentityModel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Services;

namespace Client
{
    public class LucidService : ILucidService
    {
        public string ServiceName => nameof(LucidService);

        public void AddRefreshToken(string username, string refreshToken)
        {
            LucidManager.AddRefreshToken(username, refreshToken);
        }

        public IDaldevelAuthenticationBrowser GetLucidAuthenticationWindow()
        {
            return new LucidAuthenticationView();
        }

        /// <summary>
        /// The lookup uses the same username key that was given to AddRefreshToken.
        /// </summary>
        public string GetRefreshToken(string username)
        {
            return LucidManager.GetRefreshToken(username);
        }

        public void RemoveRefreshToken(string username)
        {
            LucidManager.RemoveRefreshToken(username);
        }
    }
}
