namespace Daldevel.RemoteDesktopManager.Business
{
    using Daldevel.RemoteDesktopManager.Managers;

    public class StickyPasswordCredentialResolverConnectionTypeDescriptor : CredentialResolverConnectionTypeDescriptor
    {
        public StickyPasswordCredentialResolverConnectionTypeDescriptor()
            : base("Sticky Password", CredentialResolverConnectionType.StickyPassword, SvgNames.PasswordManagement)
        {
        }

        public override CredentialResolver CreateResolver(CredentialsConnection credentialsConnection)
        {
            return new CredentialStickyPasswordResolver(credentialsConnection);
        }
    }
}
