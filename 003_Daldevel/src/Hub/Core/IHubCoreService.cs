/*
 * Supplies the browser for OpenID Connect sign-in. LucidAuthenticationManager keeps one instance.
 */
using IdentityModel.OidcClient.Browser;

namespace Hub.Core
{
    public interface IHubCoreService
    {
        IBrowser GetBrowser();
    }
}
