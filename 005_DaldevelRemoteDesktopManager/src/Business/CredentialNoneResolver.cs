namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The "None" credential choice: the entry opens with no user name, domain or password.
    /// </summary>
    public class CredentialNoneResolver : CredentialResolver
    {
        public CredentialNoneResolver(CredentialsConnection credentialsConnection) : base(credentialsConnection)
        {
        }

        public override bool Execute(Connection credConnection, Connection owner, CredentialRepositoryDestination destination = CredentialRepositoryDestination.Connection)
        {
            UserName = string.Empty;
            Domain = string.Empty;
            Password = string.Empty;
            return true;
        }
    }
}
