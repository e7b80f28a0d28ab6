/*
 * Reads a credential from a Pleasant Password Server through a PleasantPasswordServerReader that
 * is created for one Execute call and disposed at its end. The credential ID comes from the stored
 * settings, from a picker shown when prompting is on or no ID is stored, or from a dynamic value
 * injected beforehand. The password and the user name are then fetched by that ID in two separate
 * reader calls. Only UserName and Password are set; Domain is left untouched.
 */
using Daldevel.RemoteDesktopManager.Properties;
using PassMan.Client.ServiceModels;

namespace Daldevel.RemoteDesktopManager.Business
{
    using Daldevel.RemoteDesktopManager.Kernel;
    public class CredentialPleasantPasswordServerResolver : CredentialResolver
    {
        public CredentialPleasantPasswordServerResolver(CredentialsConnection credentialsConnection) : base(credentialsConnection, CredentialResolveMode.Auto)
        {
        }

        /// <summary>
        /// Shows the entry picker and returns the chosen ID, or null when the user cancels.
        /// </summary>
        public static string PromptForCredential(CredentialsConnection credential)
        {
            Core.ISelectPleasantPasswordServerEntry result = Kernel.UIService.ShowSelectPleasantPasswordServerEntry(credential);
            if (!result.Canceled)
                return result.ID;

            return null;
        }

        public override bool Execute(Connection credConnection, Connection owner, CredentialRepositoryDestination destination = CredentialRepositoryDestination.Connection)
        {
            CredentialsConnection credentialsConnection = credConnection.Credentials;
            using (PleasantPasswordServerReader reader = new PleasantPasswordServerReader(credentialsConnection))
            {
                // A null Uri means the reader has no server address to use. The error dialog is
                // suppressed in Silent mode, but the call fails either way.
                if (reader.Uri == null)
                {
                    ShowErrorMessage(MsgResources.UnableToConnectToPleasantPasswordServerPleaseVerifySettingsAndTryAgain);
                    return false;
                }

                // The picker is needed when prompting is forced or no ID is stored, and only Auto
                // mode may show it.
                if (credentialsConnection.PromptForCredential || string.IsNullOrEmpty(credentialsConnection.PleasantPasswordServerCredentialID))
                {
                    if (this.CredentialResolveMode != CredentialResolveMode.Auto)
                    {
                        return false;
                    }

                    // The chosen ID replaces the stored one on the credentials, so both lookups
                    // below use it.
                    credentialsConnection.PleasantPasswordServerCredentialID = PromptForCredential(credentialsConnection);
                }

                // The password is fetched first; if it is null, the credential record is never
                // read.
                string password = reader.GetCredentialPassword(credentialsConnection.PleasantPasswordServerCredentialID);
                if (password == null)
                {
                    return false;
                }

                SCredential col = reader.GetCredential(credentialsConnection.PleasantPasswordServerCredentialID);
                if (col == null)
                {
                    return false;
                }

                this.UserName = col.Username;
                this.Password = password;
            }
            return true;
		}
		public override void InjectDynamicValue(CredentialsConnection credentialConnection, Connection owner, CredentialRepositoryDestination destination)
        {
            string dynamicVal = CredentialResolver.GetCredentialDynamicValue(owner, destination);

            if (owner == null || credentialConnection == null || string.IsNullOrEmpty(dynamicVal))
            {
                return;
            }
            // The whole dynamic value is taken as the credential ID, and prompting is turned off
            // so Execute uses it directly.
            credentialConnection.PleasantPasswordServerCredentialID = dynamicVal;
            credentialConnection.PromptForCredential = false;
        }
    }
}
