/*
 * Describes the OnePassword credential type. In UserInterface mode, BrowseDynamicValue goes
 * through OpenWeb, which signs in via Kernel.OnePasswordService and shows a picker over its
 * vaults. Other modes refuse database paths ending in "opvault" and otherwise let
 * OnePasswordService pick an entry from the configured database. CreateResolver keeps the base web
 * form filler resolver in Auto mode and uses CredentialOnePasswordResolver in all other modes.
 */
using Daldevel.RemoteDesktopManager.Data;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using OnePasswordManagement;
using PasswordManagerAccess.OnePassword;
using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    using Daldevel.RemoteDesktopManager.Kernel;
    public class OnePasswordCredentialResolverConnectionTypeDescriptor : WebFormFillerCredentialResolverConnectionTypeDescriptor
    {
        public OnePasswordCredentialResolverConnectionTypeDescriptor() : base(BusinessResources.CredentialResolverConnectionType_OnePassword, CredentialResolverConnectionType.OnePassword, SvgNames.OnePassword)
        {
        }

        public override CredentialCategory Category => CredentialCategory.TypePassword;

        /// <summary>
        /// Returns the picked account's ID and name. A null input, an empty prompt, a failed
        /// sign-in or a cancelled picker each return a failed result.
        /// </summary>
        private CredentialDynamicParameterBrowseResult OpenWeb(CredentialsConnection credentialConnection)
        {
            if (credentialConnection == null)
            {
                return new(false, null, null);
            }

            var username = credentialConnection.OnePasswordUsername;
            var password = credentialConnection.OnePasswordDatabasePassword;
            var secretKey = credentialConnection.OnePasswordSecretKey;
            // A blank stored Uuid is replaced by a random one from the client library for this
            // sign-in; it is not written back to the entry.
            var uuid = !string.IsNullOrWhiteSpace(credentialConnection.OnePasswordUuid) ? credentialConnection.OnePasswordUuid : PasswordManagerAccess.OnePassword.Client.GenerateRandomUuid();
            var endpoint = credentialConnection.OnePasswordWebEndpoint;
            var webUrl = credentialConnection.OnePasswordWebUrl;
            
            // With always-prompt, the stored password is ignored; an empty or cancelled prompt
            // ends the browse.
            if (credentialConnection.OnePasswordAlwaysPromptForPassword)
            {
                password = Kernel.UIService.ShowLoginPassword(UIResources.FrmOnePasswordPassword_WizardTitle, ImageResources.CredentialOnePasswordLarge, null);

                if (string.IsNullOrEmpty(password))
                {
                    return new (false, null, null);
                }
            }

            PasswordManagerAccess.OnePassword.Session session;
            
            // UrlIntegration mode signs in against OnePasswordWebUrl; any other host mode uses
            // OnePasswordWebEndpoint.
            if (credentialConnection.OnePasswordWebHostMode == OnePasswordWebHostMode.UrlIntegration)
            {
                session = Kernel.OnePasswordService.Initialize(username, password, secretKey, uuid, webUrl);
            }
            else
            {
                session = Kernel.OnePasswordService.Initialize(username, password, secretKey, uuid, endpoint);
            }

            // A null session is reported with the unable-to-retrieve-credentials message, filled
            // in with this type's display name.
            if (session == null)
            {
                Kernel.UIService.ShowErrorMessage(string.Format(MsgResources.UnableToRetrieveXCredentials,
                    BusinessResources.CredentialResolverConnectionType_OnePassword));
                return new(false, null, null);
            }

            // The picker reads the Vaults that OnePasswordService holds after Initialize, so it
            // must follow a successful sign-in.
            var showSelectOnePasswordEntry = Kernel.UIService.ShowSelectOnePasswordWebEntry(Kernel.OnePasswordService.Vaults, session);

            if (showSelectOnePasswordEntry.Canceled)
            {
                return new(false, null, null);
            }

            return new(true, showSelectOnePasswordEntry.Account.Id, showSelectOnePasswordEntry.Account.Name);
        }

        public override CredentialDynamicParameterBrowseResult BrowseDynamicValue(Connection connection, Connection credentials, string credentialDynamicValue, string credentialDynamicDescription)
        {
            if (credentials.Credentials.OnePasswordMode == OnePasswordModeType.UserInterface)
            {
                return OpenWeb(credentials.Credentials);
            }
            
            // Paths ending in "opvault", in any letter case, fail with no message.
            // OnePasswordDatabase must not be null here, or ToLowerInvariant throws.
            if (credentials.Credentials.OnePasswordDatabase.ToLowerInvariant().EndsWith("opvault"))
            {
                return new (false);
            }

            var selected = Kernel.OnePasswordService.SelectOnePasswordEntry(credentials.Credentials);

            if (selected != null)
            {
                var fqdn = selected.Name;

                // The entry's ID becomes the dynamic value and its name the description.
                return new(true, selected.Id, fqdn);
            }

            return new(false);
        }

        public override CredentialResolver CreateResolver(CredentialsConnection credentialsConnection)
        {
            if (credentialsConnection.OnePasswordMode == OnePasswordModeType.Auto)
            {
                return base.CreateResolver(credentialsConnection);
            }
            return new CredentialOnePasswordResolver(credentialsConnection);
        }

        public override bool SupportCredentialDynamicValue(Connection connection)
        {
            // Browsing is offered for OnePassword entries that prompt for credentials.
            return connection.Credentials.CredentialType == CredentialResolverConnectionType.OnePassword && connection.Credentials.PromptForCredential;
        }
    }
}
