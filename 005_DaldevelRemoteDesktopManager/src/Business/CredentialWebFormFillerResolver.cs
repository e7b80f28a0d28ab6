/*
 * Acts as a credential resolver for web form filling but resolves nothing. It keeps the descriptor
 * and browser application it was constructed with. Its Execute only shows a "not supported on this
 * platform" error and returns false, so UserName and Password stay unset.
 */
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    using Daldevel.RemoteDesktopManager.Kernel;
    public class CredentialWebFormFillerResolver : CredentialResolver
    {
        public CredentialWebFormFillerResolver(WebFormFillerCredentialResolverConnectionTypeDescriptor descriptor, WebBrowserApplication application, CredentialsConnection credentialsConnection)
            : base(credentialsConnection, CredentialResolveMode.Prompt)
        {
            Descriptor = descriptor;
            Application = application;
        }

        /// <summary>
        /// Application and Descriptor have private setters and are assigned only in the
        /// constructor.
        /// </summary>
        public WebBrowserApplication Application { get; private set; }
        public WebFormFillerCredentialResolverConnectionTypeDescriptor Descriptor { get; private set; }

        public override bool Execute(Connection credConnection, Connection owner, CredentialRepositoryDestination destination = CredentialRepositoryDestination.Connection)
        {
            Kernel.UIService.ShowErrorMessage(MsgResources.CredentialRedirectionNotSupportedOnThisPlatform, MsgResources.CredentialRedirectionNotSupportedOnThisPlatform_detailedInfo, false);
            return false;
        }
    }
}
