/*
 * Declares the Chrome password store type as a web form filler type; it only sets Application to
 * the Chrome password extractor and inherits all other behaviour.
 */
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class GoogleChromeCredentialResolverConnectionTypeDescriptor : WebFormFillerCredentialResolverConnectionTypeDescriptor
    {
        public GoogleChromeCredentialResolverConnectionTypeDescriptor() : base(BusinessResources.CredentialResolverConnectionType_GoogleChromePasswords, CredentialResolverConnectionType.GoogleChromePasswordStore, SvgNames.GoogleChrome)
        {
            Application = WebBrowserApplication.GoogleChromePasswordExtractor;
        }
    }
}
