/*
 * Groups the authority, client ID, redirect URI and scopes used for a login authentication.
 */
namespace Daldevel.RemoteDesktopManager.Managers
{
    public class DaldevelLoginAuthenticationParameters
    {
        public string Authority { get; set; }

        public string ClientID { get; set; }

        public string RedirectUri { get; set; }

        public string[] Scope { get; set; }
    }
}
