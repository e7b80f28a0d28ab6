/*
 * Copies the issuer, the signing key set, and the authorize, token, user info and device
 * authorization endpoint addresses out of an OpenID Connect discovery response into read-only
 * properties.
 */
using IdentityModel.Client;
using IdentityModel.Jwk;

namespace Daldevel.RemoteDesktopManager.Business.WebAuthentication
{
    public class Endpoints
    {
        /// <summary>
        /// The values are fixed here and cannot be changed afterwards.
        /// </summary>
        public Endpoints(DiscoveryDocumentResponse discovery)
        {
            KeySet = discovery.KeySet;
            Issuer = discovery.Issuer;
            AuthorizeEndpoint = discovery.AuthorizeEndpoint;
            TokenEndpoint = discovery.TokenEndpoint;
            UserInfoEndpoint = discovery.UserInfoEndpoint;
            DeviceAuthorizationEndpoint = discovery.DeviceAuthorizationEndpoint;
        }

        public string AuthorizeEndpoint { get; }

        public string Issuer { get; }

        public JsonWebKeySet KeySet { get; }

        public string TokenEndpoint { get; }

        public string UserInfoEndpoint { get; }

        public string DeviceAuthorizationEndpoint { get; }
    }
}
