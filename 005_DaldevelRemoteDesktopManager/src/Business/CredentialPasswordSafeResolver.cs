/*
 * Reads credentials from a Password Safe database file, whose path may contain variables. The
 * entry is chosen either by the user in a dialog or by a stored uuid looked up through a
 * PasswordSafeReader. None mode returns false at once, and a prompt in any mode other than Prompt
 * also returns false. A missing file or an unknown uuid shows an error and returns false.
 */
using System.IO;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Core;
using System.Windows.Forms;

namespace Daldevel.RemoteDesktopManager.Business
{
    using Daldevel.RemoteDesktopManager.Kernel;
    public class CredentialPasswordSafeResolver : CredentialResolver
    {

        public CredentialPasswordSafeResolver(CredentialsConnection credentialsConnection) : base(credentialsConnection,
            CredentialResolveMode.Prompt)
        {
        }

        public override bool Execute(Connection credConnection, Connection owner, CredentialRepositoryDestination destination = CredentialRepositoryDestination.Connection)
        {
            if (CredentialResolveMode == CredentialResolveMode.None)
            {
                return false;
            }

            var credential = credConnection.Credentials;
            // Variables are expanded before the existence check, so the check runs against the
            // real path.
            var file = VariableManager.ExpandVariables(credential.PasswordSafeDatabase);

            if (!File.Exists(file))
            {
                ShowErrorMessage(MsgResources.UnableToFindPasswordSafeDatabase);
                return false;
            }


            if (credential.PromptForCredential)
            {
                if (CredentialResolveMode != CredentialResolveMode.Prompt)
                {
                    return false;
                }

                // A canceled selection returns false with no message.
                var result = Kernel.UIService.SelectPasswordSafeEntry(credential);

                if (!result.Canceled)
                {
                    UserName = result.Username;
                    Password = result.Password;
                    return true;
                }

                return false;
            }

            // The reader is opened only on the stored-uuid path and is disposed once both values
            // have been read.
            using (var reader = new PasswordSafeReader(file))
            {
                if (!reader.IsUiidExists(credential.PasswordSafeUuid))
                {
                    ShowErrorMessage(MsgResources.CredentialNotFound);
                    return false;
                }

                UserName = reader.GetUserName(credential.PasswordSafeUuid);
                Password = reader.GetPassword(credential.PasswordSafeUuid);
            }

            return true;
        }

        public override void InjectDynamicValue(CredentialsConnection credentialConnection, Connection owner, CredentialRepositoryDestination destination)
        {
            var dynamicPath = GetCredentialDynamicValue(owner, destination);

            if (owner == null || credentialConnection == null || string.IsNullOrEmpty(dynamicPath))
            {
                return;
            }

            // The dynamic value becomes the stored uuid, and prompting is turned off so Execute
            // reads that entry directly.
            credentialConnection.PasswordSafeUuid = dynamicPath;
            credentialConnection.PromptForCredential = false;
        }
    }
}
