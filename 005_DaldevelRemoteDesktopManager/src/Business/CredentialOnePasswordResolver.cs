/*
 * Resolves a user name and password from 1Password along one of two paths. In web mode, OpenWeb
 * signs in through the OnePassword service and reads an account from its vaults, where it can also
 * fill the domain. Otherwise a keychain is opened from the configured database path. An item is
 * then chosen by uuid, either from a selection dialog or from the stored value, and its user name
 * and password are read. Every failure returns false, most of them after a log entry or a message.
 * InjectDynamicValue writes a per-connection id into the credential and turns prompting off, so
 * Execute uses that id.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Windows.Forms;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using OnePasswordManagement;
using PasswordManagerAccess.OnePassword;
using Core;

namespace Daldevel.RemoteDesktopManager.Business
{
    using Daldevel.RemoteDesktopManager.Kernel;
    public class CredentialOnePasswordResolver : CredentialResolver
    {

        public CredentialOnePasswordResolver(CredentialsConnection credentialsConnection) : base(credentialsConnection, CredentialResolveMode.Prompt)
        {
        }

        public override bool Execute(Connection credConnection, Connection owner, CredentialRepositoryDestination destination = CredentialRepositoryDestination.Connection)
        {
            var credential = credConnection.Credentials;

            // Web mode skips all the database-path checks below; OpenWeb decides the result on its
            // own.
            if (credential.OnePasswordMode == OnePasswordModeType.OnePasswordWeb)
            {
                return OpenWeb(credential);
            }

            if (string.IsNullOrEmpty(credential.OnePasswordDatabase))
            {
                Kernel.UIService.ShowErrorMessage(MsgResources.TheOnePasswordVaultDoesntExist);
                return false;
            }

            // A path ending in "opvault" in any letter case is refused with no message and no log
            // entry.
            if (credential.OnePasswordDatabase.ToLowerInvariant().EndsWith("opvault"))
            {
                return false;
            }

            Keychain keyChain = null;

            if (!string.IsNullOrEmpty(credential.OnePasswordDatabase))
            {
                try
                {
                    // An ArgumentException whose ParamName is "folder" gets its own message. An
                    // ArgumentException naming any other parameter is swallowed and leaves
                    // keyChain null, so the null check below logs and returns false. Any other
                    // exception is logged and returns false at once.
                    keyChain = Kernel.OnePasswordService.GetKeyChain(credential);
                }
                catch (ArgumentException argumentException)
                {
                    if (argumentException.ParamName == "folder")
                    {
                        LogManager.LogDebug(argumentException);
                        ShowMessage(MsgResources.UnableToOpenOnePasswordDataFolder);
                        return false;
                    }
                }
                catch (Exception exception)
                {
                    LogManager.LogDebug(exception);
                    return false;
                }
            }

            if (keyChain == null)
            {
                LogManager.LogDebug("Unable to get KeyChain");
                return false;
            }

            var uuid = string.Empty;

            // The dialog opens only when the credential asks for a prompt and this resolver runs
            // in Prompt mode. If the user cancels, uuid stays the empty string and that value goes
            // on to the lookup.
            if (credential.PromptForCredential && CredentialResolveMode == CredentialResolveMode.Prompt)
            {
                var form = Kernel.UIService.ShowSelectOnePasswordEntry(credential.OnePasswordDatabase, keyChain);

                if (!form.Canceled)
                {
                    uuid = form.UuId;
                }
            }
            else
            {
                uuid = credential.OnePasswordUuid;
            }

            // NullToEmpty makes the lookup receive an empty string rather than null when no uuid
            // was stored.
            if (!keyChain.TryGetItem(Utils.StringUtils.NullToEmpty(uuid), out var item))
            {
                LogManager.LogDebug("Unable to find credential in 1Password : " + credential.OnePasswordName);
                ShowMessage(MsgResources.UnableToLoadOnePasswordEntryHasItBeenDeleted);
                return false;
            }

            // Only the item id and its flags are logged, plus whether the encrypted data is empty;
            // the data itself is never written to the log.
            LogManager.LogDebug("1Password: ID: " + item.Id);
            LogManager.LogDebug("1Password: EncryptedData is " + (string.IsNullOrEmpty(item.EncryptedData) ? "empty" : "not empty"));
            LogManager.LogDebug("1Password: " + (item.IsFolder ? "is folder" : "is not folder"));
            LogManager.LogDebug("1Password: " + (item.IsDeleted ? "is deleted" : "is not deleted"));

            // A CryptographicException while reading the fields gets a message suggesting the
            // password has changed. Any other exception shows its own message. Both paths then
            // fall through to return false.
            try
            {
                UserName = item.FindUsername();
                Password = item.FindPassword();

                return true;
            }
            catch (CryptographicException exception)
            {
                LogManager.LogDebug(exception);
                ShowMessage(MsgResources.UnableToDecryptOnePasswordEntryHasThePasswordChanged);
            }
            catch (Exception exception)
            {
                LogManager.LogDebug(exception);
                ShowMessage(exception.Message);
            }

            return false;
        }

        /// <summary>
        /// Reads the prompt setting from this resolver's own credentialsConnection field, not from
        /// the connection argument. A non-empty dynamic value means an id will be injected, so no
        /// prompt is reported.
        /// </summary>
        public override bool HasPromptForCredentials(Connection connection)
        {
            if (!string.IsNullOrEmpty(connection.CredentialDynamicValue))
            {
                return false;
            }

            return credentialsConnection.OnePasswordAlwaysPromptForPassword;
        }

        /// <summary>
        /// The one dynamic value is stored as both the item uuid and the web account id. Turning
        /// off PromptForCredential makes Execute and OpenWeb use these stored ids instead of a
        /// dialog.
        /// </summary>
        public override void InjectDynamicValue(CredentialsConnection credentialConnection, Connection owner, CredentialRepositoryDestination destination)
        {
            var dynamicPath = GetCredentialDynamicValue(owner, destination);

            if (owner == null || credentialConnection == null || string.IsNullOrEmpty(dynamicPath))
            {
                return;
            }

            credentialConnection.OnePasswordUuid = dynamicPath;
            credentialConnection.OnePasswordAccountId = dynamicPath;
            credentialConnection.PromptForCredential = false;
        }

        /// <summary>
        /// Collects the login values, opens a web session, and then takes the account either from a
        /// dialog or by searching the vaults for the stored account id.
        /// </summary>
        private bool OpenWeb(CredentialsConnection credentialConnection)
        {
            if (credentialConnection == null)
            {
                return false;
            }

            var username = string.Empty;
            var password = string.Empty;
            var secretKey = string.Empty;

            // If any of the three account settings is empty, the settings dialog opens, and
            // declining it returns false. After the dialog is accepted the values are read again
            // from user settings without being checked a second time.
            if (credentialConnection.OnePasswordUseMyAccountSettings)
            {
                if (string.IsNullOrEmpty(Kernel.DataSourceService.UserSettings.OnePasswordUsername) ||
                    string.IsNullOrEmpty(Kernel.DataSourceService.UserSettings.OnePasswordPassword) ||
                    string.IsNullOrEmpty(Kernel.DataSourceService.UserSettings.OnePasswordSecretKey))
                {
                    if (!Kernel.UIService.ShowOnePasswordMyAccountSettings())
                    {
                        return false;
                    }   
                }

                username = Kernel.DataSourceService.UserSettings.OnePasswordUsername;
                password = Kernel.DataSourceService.UserSettings.OnePasswordPassword;
                secretKey = Kernel.DataSourceService.UserSettings.OnePasswordSecretKey;
            }
            else
            {
                username = credentialConnection.OnePasswordUsername;
                secretKey = credentialConnection.OnePasswordSecretKey;

                // With always-prompt set, the password is asked for on every call, and an empty
                // answer ends resolution with false.
                if (credentialConnection.OnePasswordAlwaysPromptForPassword)
                {
                    password = Kernel.UIService.ShowLoginPassword(UIResources.FrmOnePasswordPassword_WizardTitle, ImageResources.CredentialOnePasswordLarge);

                    if (string.IsNullOrEmpty(password))
                    {
                        return false;
                    }
                }
                else
                {
                    password = credentialConnection.OnePasswordDatabasePassword;
                }
            }

            // A blank stored uuid is replaced by a fresh random one on each call; it is not
            // written back to the credential.
            var onePasswordAccountUuid = string.IsNullOrWhiteSpace(credentialConnection.OnePasswordUuid) ? PasswordManagerAccess.OnePassword.Client.GenerateRandomUuid() : credentialConnection.OnePasswordUuid;

            var webInfo = credentialConnection.OnePasswordWebEndpoint;
            var webUrl = credentialConnection.OnePasswordWebUrl;
            Session session;

            // CustomUrl host mode passes the custom web URL; every other host mode passes the
            // configured web endpoint.
            if (credentialConnection.OnePasswordWebHostMode == OnePasswordWebHostMode.CustomUrl)
            {
                session = Kernel.OnePasswordService.Initialize(username, password, secretKey, onePasswordAccountUuid, webUrl);
            }
            else
            {
                session = Kernel.OnePasswordService.Initialize(username, password, secretKey, onePasswordAccountUuid, webInfo);
            }

            if (session == null)
            {
                Kernel.UIService.ShowErrorMessage(string.Format(MsgResources.UnableToRetrieveXCredentials, BusinessResources.CredentialResolverConnectionType_OnePassword));
                return false;
            }

            // On the prompt path the user picks from the service's Vaults list for this session.
            // Domain is never set on this path.
            if (credentialConnection.PromptForCredential)
            {
                var form = Kernel.UIService.ShowSelectOnePasswordWebEntry(Kernel.OnePasswordService.Vaults, session);

                if (form.Canceled)
                {
                    return false;
                }

                UserName = form.Account.Username;
                Password = form.Account.Password;
                return true;
            }

            // Vaults are scanned in order. When a vault id is configured, only the vault with that
            // id is searched; an empty id lets every vault be searched. The first vault whose
            // opened account list holds the stored account id supplies the credentials.
            if (Kernel.OnePasswordService.Vaults.Any())
            {
                foreach (var vault in Kernel.OnePasswordService.Vaults)
                {
                    if (!string.IsNullOrEmpty(credentialConnection.OnePasswordVaultID) && vault.Id != credentialConnection.OnePasswordVaultID)
                    {
                        continue;
                    }
                    var account = PasswordManagerAccess.OnePassword.Client.OpenVault(vault, session).Accounts.FirstOrDefault(x => x.Id == credentialConnection.OnePasswordAccountId);
                    if (account == null)
                    {
                        continue;
                    }

                    UserName = account.Username;
                    Password = account.Password;

                    // The domain comes from the account field whose name matches the configured
                    // domain field. An empty value leaves Domain as it was.
                    var domainField = account.Fields.FirstOrDefault(f => f.Name == credentialConnection.OnePasswordWebDomainField);
                    
                    if (!string.IsNullOrEmpty(domainField.Value))
                    {
                        Domain = domainField.Value;
                    }

                    return true;
                }
            }

            // Reached when there are no vaults or no vault holds a matching account.
            return false;
        }
    }
}
