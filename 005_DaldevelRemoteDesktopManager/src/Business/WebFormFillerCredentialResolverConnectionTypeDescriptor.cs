/*
 * Abstract base for credential types that fill web forms. CreateResolver gives
 * CredentialWebFormFillerResolver this descriptor and whatever Application holds at that moment,
 * which is null unless it was set beforehand.
 */
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    public abstract class WebFormFillerCredentialResolverConnectionTypeDescriptor : CredentialResolverConnectionTypeDescriptor
    {
        protected WebFormFillerCredentialResolverConnectionTypeDescriptor(string name, CredentialResolverConnectionType connectionType, string svgName)
            : base(name, connectionType, svgName)
        {
        }

        public WebBrowserApplication Application { get; set; }

        public override CredentialResolver CreateResolver(CredentialsConnection credentialsConnection)
        {
            return new CredentialWebFormFillerResolver(this, Application, credentialsConnection);
        }
    }
}
