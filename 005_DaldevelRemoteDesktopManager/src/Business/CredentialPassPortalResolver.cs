/*
 * Resolves credentials from PassPortal through a PassPortalReader. The reader logs in with the
 * entry's stored PassPortal login or with the user's account settings, and works through a fixed
 * sequence: cache the user result, then the organization passphrase, then the password list, then
 * read the values. A refusal or cancel at any step throws UserCancelConnectionException instead of
 * returning false, so the caller can end the whole connection attempt. Only None mode returns
 * false. InjectDynamicValue fills the chosen password's identifiers from a six-part dynamic value
 * and switches off the prompts.
 */
using System;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    using Daldevel.RemoteDesktopManager.Kernel;
    public class CredentialPassPortalResolver: CredentialResolver
    {
        public CredentialPassPortalResolver(CredentialsConnection credentialsConnection) : base(credentialsConnection, CredentialResolveMode.Prompt)
        {
        }

        public override bool Execute(Connection credConnection, Connection owner, CredentialRepositoryDestination destination = CredentialRepositoryDestination.Connection)
        {
            // In None mode nothing is tried, because every later step may need the user.
            if (CredentialResolveMode == CredentialResolveMode.None)
            {
                return false;
            }

            var credential = credConnection.Credentials;
            
            var username = credential.PassPortalUsername;
            var password = credential.PassPortalPassword;

            if (credential.PassPortalUseMyAccountSettings)
            {
                // If either account setting is empty the settings dialog opens, and declining it
                // cancels the connection. After the dialog is accepted the values are read again
                // without a recheck.
                if (string.IsNullOrEmpty(Kernel.DataSourceService.UserSettings.PassPortalUsername) || string.IsNullOrEmpty(Kernel.DataSourceService.UserSettings.PassPortalPassword))
                {
                    if (!Kernel.UIService.ShowPassPortalMyAccountSettings())
                    {
                        throw new UserCancelConnectionException();
                    }
                }

                username = Kernel.DataSourceService.UserSettings.PassPortalUsername;
                password = Kernel.DataSourceService.UserSettings.PassPortalPassword;
            }
            
            // The using block disposes the reader once the values have been read, including when a
            // step throws.
            using (var reader = new PassPortalReader(credential, username, password))
            {
                if (!reader.CacheRequestUserResult())
                {
                    throw new UserCancelConnectionException();
                }

                if (reader.PromptForOrganizationPassPhrase)
                {
                    if (!reader.SetOrganizationPassphrase())
                    {
                        throw new UserCancelConnectionException();
                    }
                }

                if (reader.PromptForPasswordList)
                {
                    // The argument passes only whether an owner connection exists.
                    if (!reader.SetPassword(owner != null))
                    {
                        throw new UserCancelConnectionException();
                    }
                }

                // Custom credentials take precedence, and this is the only path that sets Domain.
                if (reader.UseCustomCredentials)
                {
                    UserName = reader.CustomUsername;
                    Password = reader.CustomPassword;
                    Domain = reader.CustomDomain;
                    return true;
                }

                UserName = reader.GetUserName();
                Password = reader.GetPassword();
            }

            return true;
        }

        public override bool HasPromptForCredentials(Connection connection)
        {
            if (!string.IsNullOrEmpty(connection.CredentialDynamicValue))
            {
                return false;
            }

            // A prompt is reported if any one of the three prompt flags is set, unless a dynamic
            // value is present.
            return credentialsConnection.PromptForPassword || credentialsConnection.PassPortalPromptForOrganizationPassphrase || credentialsConnection.PassPortalPromptWithPasswordList;
        }

        public override void InjectDynamicValue(CredentialsConnection credentialConnection, Connection owner, CredentialRepositoryDestination destination)
        {
            var dynamicPath = GetCredentialDynamicValue(owner, destination);

            if (owner == null || credentialConnection == null || string.IsNullOrEmpty(dynamicPath))
            {
                return;
            }

            // The expected form is six '|'-separated fields: id, user name, description, client
            // id, client name and credential name. For example "12|admin|Web|7|Acme|Main" sets the
            // id to 12 and the client id to 7. Any other field count, including a field that
            // itself contains '|', leaves the credential untouched.
            var parameters = dynamicPath.Split('|');

            if (parameters.Length != 6)
            {
                return;
            }

            var passPortalId = parameters[0];
            var passportalUsername = parameters[1];
            var passportalDescription = parameters[2];
            var passPortalClientId = parameters[3];
            var passPortalClientName = parameters[4];
            var passPortalCredentialName = parameters[5];

            credentialConnection.PassPortalPasswordID = passPortalId;
            credentialConnection.PassPortalPasswordUserName = passportalUsername;
            credentialConnection.PassPortalPasswordDescription = passportalDescription;
            credentialConnection.PassPortalPasswordClientID = passPortalClientId;
            credentialConnection.PassPortalPasswordClientName = passPortalClientName;
            credentialConnection.PassPortalPasswordCredentialName = passPortalCredentialName;
            // Both prompts are switched off so Execute goes straight to the injected password.
            credentialConnection.PromptForCredential = false;
            credentialConnection.PassPortalPromptWithPasswordList = false;
        }
    }
}
