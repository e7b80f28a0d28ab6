using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Resolves the user's own default credentials ("My personal credentials", kept in the
    /// user's files, see TemplateManager.CreateMyPersonalCredentials).
    /// </summary>
    public class CredentialMyPersonalCredentialResolver : CredentialResolver
    {
        public CredentialMyPersonalCredentialResolver(CredentialsConnection credentialsConnection) : base(credentialsConnection, CredentialResolveMode.Auto)
        {
        }

        /// <summary>
        /// Resolves the personal credentials with the resolver of their own type, in this
        /// resolver's mode, and takes its user name, domain and password.
        /// </summary>
        public override bool Execute(Connection credConnection, Connection owner, CredentialRepositoryDestination destination)
        {
            var myCredentials = TemplateManager.CreateMyPersonalCredentials(false);

            CredentialResolver resolver = CredentialTypeManager.ResolveCredentials(myCredentials, owner, destination, this.CredentialResolveMode, true);
            if (resolver == null)
            {
                return false;
            }

            this.UserName = resolver.UserName;
            this.Domain = resolver.Domain;
            this.Password = resolver.Password;
            this.AssociatedEmail = resolver.AssociatedEmail;
            this.UPN = resolver.UPN;

            return true;
        }
    }
}
