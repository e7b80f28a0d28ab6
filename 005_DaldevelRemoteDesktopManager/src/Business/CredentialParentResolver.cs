/*
 * Resolves credentials by borrowing them from the parent of the owning connection in the current
 * data source. The work is done on the object returned by parent.Copy(), so preparing and
 * overriding act on that object rather than on the parent that was looked up. The user name,
 * domain, password, associated email and UPN are then extracted from it. When there is no parent,
 * Execute returns false and no prompt is reported.
 */
using System.Windows.Forms;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class CredentialParentResolver : CredentialResolver
    {

        public CredentialParentResolver(CredentialsConnection credentialsConnection) : base(credentialsConnection, CredentialResolveMode.Prompt)
        {
        }

        public override bool Execute(Connection credConnection, Connection owner, CredentialRepositoryDestination destination = CredentialRepositoryDestination.Connection)
        {
            var parent = EngineCurrencyManager.DataSourceEngine.FindConnectionParent(owner);

            if (parent == null)
            {
                return false;
            }

            var credParent = parent.Copy();
            
            // When the parent links to a credential entry it is prepared directly. Otherwise the
            // credential override is applied first, and preparing then uses whatever
            // CredentialConnectionID the copy holds after that.
            if (!string.IsNullOrEmpty(credParent.CredentialConnectionID))
            {
                CredentialTypeManager.PrepareCredentials(credParent, credParent.CredentialConnectionID, CredentialRepositoryDestination.CurrentDataSource, null, CredentialResolveMode);
            }
            else
            {
                ConnectionOverrideManager.ApplyOverride(credParent, OverrideMode.Credential, true);

                CredentialTypeManager.PrepareCredentials(credParent, credParent.CredentialConnectionID, CredentialRepositoryDestination.CurrentDataSource, null, CredentialResolveMode);
            }

            UserName = ConnectionManager.ExtractUserName(credParent, false);
            Domain = ConnectionManager.ExtractDomain(credParent, false);
            Password = ConnectionManager.ExtractPassword(credParent, false);
            AssociatedEmail = credParent.MetaInformation.AssociatedEmail;
            UPN = credParent.MetaInformation.UPN;

            return true;
        }

        public override bool HasPromptForCredentials(Connection connection)
        {
            var parent = EngineCurrencyManager.DataSourceEngine.FindConnectionParent(connection);
            if (parent == null)
            {
                return false;
            }
            // Whether a prompt is needed depends entirely on the parent's own host settings.
            return ConnectionTypeManager.GetHostHasPromptForCredentials(parent);
        }
    }
}
