/*
 * Execute works through the steps in order: it validates the server URL and API key, picks a list
 * if needed, picks a password if needed, and then reads the entry through a PasswordstateReader
 * built over the same credential. The static prompt helpers return the id chosen in a dialog, and
 * that id is written straight into the credential. The entry's GenericField1 becomes the domain.
 * InjectDynamicValue sets both ids from a two-part dynamic value.
 */
using System;
using System.Windows.Forms;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Core;

namespace Daldevel.RemoteDesktopManager.Business
{
    using Daldevel.RemoteDesktopManager.Kernel;
    /// <summary>
    /// Resolves credentials from a password server through list and password ids, prompting in
    /// Prompt mode for whichever is still unset.
    /// </summary>
    public class CredentialPasswordstateResolver : CredentialResolver
    {
        public CredentialPasswordstateResolver(CredentialsConnection credentialsConnection) : base(
            credentialsConnection, CredentialResolveMode.Prompt)
        {
        }

        public static int PromptForPassword(CredentialsConnection credential)
        {
            return Kernel.UIService.ShowSelectPasswordstatePasswordEntry(credential, false);
        }

        public static int PromptForPasswordList(CredentialsConnection credential)
        {
            return Kernel.UIService.ShowSelectPasswordstatePasswordListEntry(credential, false);
        }

        public override bool Execute(Connection credConnection, Connection owner, CredentialRepositoryDestination destination = CredentialRepositoryDestination.Connection)
        {
            var credential = credConnection.Credentials;
            
            using (var reader = new PasswordstateReader(credential))
            {
                // && binds tighter than ||, so this fails when the URL is empty, or when the key
                // is empty and the API mode requires one. An empty key in a mode other than ApiKey
                // passes.
                if (string.IsNullOrEmpty(credential.PasswordstateWebUrl) || string.IsNullOrEmpty(credential.PasswordstateAPIKey) && ApiModeRequiresKey(credential.PasswordstateAPIMode))
                {
                    Kernel.UIService.ShowErrorMessage(MsgResources.UnableToConnectToPasswordstateServerPleaseVerifySettingsAndTryAgain);
                    return false;
                }

                // Picking a list or a password needs the user, so any mode other than Prompt gives
                // up without resolving anything.
                if ((reader.PromptForPasswordList || reader.PromptForPassword) && CredentialResolveMode != CredentialResolveMode.Prompt)
                {
                    return false;
                }

                if (reader.PromptForPasswordList)
                {
                    // The chosen list id is stored on the credential the reader was built with.
                    // The flag is then read again: if it is still set, no list was obtained and
                    // resolution stops.
                    credential.PasswordstatePasswordListID = PromptForPasswordList(credential);

                    if (reader.PromptForPasswordList)
                    {
                        return false;
                    }

                    // The old password id is reset to -1 once a new list is chosen, because an id
                    // picked under another list does not belong to it.
                    credential.PasswordstatePasswordID = -1;
                }

                if (reader.PromptForPassword)
                {
                    credential.PasswordstatePasswordID = PromptForPassword(credential);

                    // As with the list, a flag still set after the dialog ends resolution with
                    // false.
                    if (reader.PromptForPassword)
                    {
                        return false;
                    }
                }

                var password = reader.GetPassword();

                // A null entry returns false without a message.
                if (password == null)
                {
                    return false;
                }

                Domain = password.GenericField1;
                UserName = password.Username;
                // The secure password is converted to a plain string for the Password property.
                Password = Utils.StringUtils.FromSecureString(password.SecurePassword);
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

            // The expected form is "listId|passwordId". For example, "15|302" sets list 15 and
            // password 302 and turns prompting off.
            var parameters = dynamicPath.Split('|');

            if (parameters.Length != 2)
            {
                return;
            }

            if (!int.TryParse(parameters[0], out var passwordListId))
            {
                return;
            }

            credentialConnection.PasswordstatePasswordListID = passwordListId;

            // For "15|abc" the list id 15 is already stored, but the password id and the prompt
            // flag are left unchanged.
            if (!int.TryParse(parameters[1], out var passwordId))
            {
                return;
            }

            credentialConnection.PasswordstatePasswordID = passwordId;
            credentialConnection.PromptForCredential = false;
        }

        private bool ApiModeRequiresKey(PasswordStateApiMode apiMode)
        {
            // Only ApiKey mode needs a key; every other mode is allowed to run with an empty key.
            return apiMode == PasswordStateApiMode.ApiKey;
        }
    }
}
