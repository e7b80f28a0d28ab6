/*
 * Declares the Firefox password store type as a web form filler type; it only sets Application to
 * the Firefox password extractor and inherits everything else.
 */
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class FirefoxCredentialResolverConnectionTypeDescriptor : WebFormFillerCredentialResolverConnectionTypeDescriptor
    {
        public FirefoxCredentialResolverConnectionTypeDescriptor() : base(BusinessResources.CredentialResolverConnectionType_FirefoxPasswordManager, CredentialResolverConnectionType.FirefoxPasswordStore, SvgNames.Firefox)
        {
            Application = WebBrowserApplication.FirefoxPasswordExtractor;
        }
    }
}
