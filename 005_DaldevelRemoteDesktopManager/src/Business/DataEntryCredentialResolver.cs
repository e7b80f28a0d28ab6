/*
 * Copies credentials straight from the owner connection when it is a data entry, not from the
 * credential connection. User name, domain and password come from its DataEntry, and email and UPN
 * come from its meta information.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
    public class DataEntryCredentialResolver : CredentialResolver
    {
        public DataEntryCredentialResolver(CredentialsConnection credentialsConnection) : base(credentialsConnection, CredentialResolveMode.Prompt)
        {
        }

        public override bool Execute(Connection credConnection, Connection owner, CredentialRepositoryDestination destination = CredentialRepositoryDestination.Connection)
        {
            // A null owner or any other connection type returns false and leaves every credential
            // field untouched.
            if (owner == null || owner.ConnectionType != ConnectionType.DataEntry)
                return false;

            UserName = owner.DataEntry.UserName;
            Domain = owner.DataEntry.Domain;
            Password = owner.DataEntry.Password;
            AssociatedEmail = owner.MetaInformation.AssociatedEmail;
            UPN = owner.MetaInformation.UPN;
            return true;
        }

    }
}
