/*
 * Resolves a connection's password from a Key Vault secret. Execute picks vault credentials either
 * from the user's account settings or from the entry. It then lets the user choose a secret from a
 * list or reads a named secret directly, storing the value in Password and the expanded user name
 * in UserName. InjectDynamicValue can switch an entry to a named secret and turn off list
 * prompting, so HasPromptForCredentials and Execute both take the direct path afterwards.
 */
namespace Core
{
    using Daldevel.RemoteDesktopManager;
    using Daldevel.RemoteDesktopManager.Business;
    using Daldevel.RemoteDesktopManager.Managers;
    using Daldevel.RemoteDesktopManager.Properties;
    using System;
    using System.Threading.Tasks;
    using static Daldevel.RemoteDesktopManager.Kernel.Kernel;

    public class CredentialAzureKeyVaultResolver : CredentialResolver
    {
        /// <summary>
        /// Starts in AutomaticWithPromptFallback mode, the only mode in which Execute may open the
        /// account settings dialog.
        /// </summary>
        public CredentialAzureKeyVaultResolver(CredentialsConnection credentialsConnection) : base(credentialsConnection, CredentialResolveMode.AutomaticWithPromptFallback)
        {

        }

        public override bool Execute(Connection credConnection, Connection owner, CredentialRepositoryDestination destination)
        {
            try
            {
                if (CredentialResolveMode == CredentialResolveMode.None)
                {
                    return false;
                }

                CredentialsConnection cred = credConnection.Credentials;
                string azureURL = cred.AzureKeyVaultURL;
                string clientID, clientSecret;

                if (cred.AzureKeyVaultUseMyAccountSettings)
                {
                    // The settings are read only after this check, so the dialog can change them
                    // before they are used.
                    if (string.IsNullOrEmpty(DataSourceService.UserSettings.AzureKeyVaultClientID) || string.IsNullOrEmpty(DataSourceService.UserSettings.AzureKeyVaultClientSecret))
                    {
                        if (CredentialResolveMode != CredentialResolveMode.AutomaticWithPromptFallback)
                        {
                            return false;
                        }

                        if (!UIService.ShowAzureKeyVaultMyAccountSettings())
                        {
                            return false;
                        }
                    }

                    clientID = DataSourceService.UserSettings.AzureKeyVaultClientID;
                    clientSecret = DataSourceService.UserSettings.AzureKeyVaultClientSecret;
                }
                else
                {
                    azureURL = cred.AzureKeyVaultURL;
                    clientID = cred.AzureKeyVaultClientID;
                    clientSecret = cred.AzureKeyVaultClientSecret;
                }

                // The user name is set before either lookup path runs, so it stays assigned even
                // when a later step returns false.
                UserName = VariableManager.ReplaceVariables(cred.AzureKeyVaultUsername, owner);

                if(cred.AzureKeyVaultAlwaysPromptWithList)
                {
                    ISelectAzureKeyVaultResult result = UIService.ShowSelectAzureKeyVaultEntry(azureURL, clientID, clientSecret);

                    if(result.Canceled || result.SelectedItem == null)
                    {
                        return false;
                    }

                    // Task.Run moves the async call onto the thread pool and Result blocks until
                    // it finishes; a failure surfaces as an AggregateException that the outer
                    // catch handles.
                    var secretData = Task.Run(async () =>
                    {
                        // The selected item's Id serves as the secret address, together with the
                        // client the dialog returned.
                        return await AzureKeyVaultManager.RetrieveSecret(result.SelectedItem.Id, result.Client);
                    }).Result;

                    string errorMessage = secretData.Item2;
                    if (!string.IsNullOrEmpty(errorMessage))
                    {
                        LogManager.LogError(errorMessage);
                        UIService.ShowErrorMessage(errorMessage);
                        return false;
                    }
                    var secret = secretData.Item1;

                    Password = secret.Value;
                    
                    return true;
                }

                string secretName = cred.AzureKeyVaultSecretName;
                var client = AzureKeyVaultManager.InitializeClient(clientID, clientSecret);

                var data = Task.Run(async () =>
                {
                    // TrimEnd('/') keeps a vault address that ends in a slash from producing a
                    // double slash: such an address with secret name db becomes
                    // address/secrets/db.
                    return await AzureKeyVaultManager.RetrieveSecret(azureURL.TrimEnd('/') + "/secrets/" + secretName, client);
                }).Result;

                string error = data.Item2;
                if (!string.IsNullOrEmpty(error))
                {
                    LogManager.LogError(error);
                    UIService.ShowErrorMessage(error);
                    return false;
                }

                var sec = data.Item1;

                // A null bundle is treated as a user cancel, and the filter below lets that
                // exception escape to the caller instead of being logged.
                if (sec == null)
                {
                    throw new UserCancelConnectionException();
                }

                Password = sec.Value;

                return true;
            }
            catch (Exception ex) when (!(ex is UserCancelConnectionException))
            {
                LogManager.LogDebug(ex);
                UIService.ShowErrorMessage(MsgResources.AnUnexpectedErrorHasOccuredPleaseCheckTheExecutionLog);
                return false;
            }
        }

        public override bool HasPromptForCredentials(Connection connection)
        {
            // A dynamic value supplies the secret name, so no list is shown; otherwise the
            // resolver's own credentials decide.
            if (!string.IsNullOrEmpty(connection.CredentialDynamicValue))
            {
                return false;
            }

            return credentialsConnection.AzureKeyVaultAlwaysPromptWithList;
        }

        public override void InjectDynamicValue(CredentialsConnection credentialConnection, Connection owner, CredentialRepositoryDestination destination)
        {
            string secretName = GetCredentialDynamicValue(owner, destination);

            if(owner == null || credentialConnection == null || string.IsNullOrEmpty(secretName))
            {
                return;
            }
            if (string.IsNullOrWhiteSpace(secretName))
            {
                return;
            }

            // Clearing the list flag makes Execute read this named secret directly.
            credentialConnection.AzureKeyVaultSecretName = secretName;
            credentialConnection.AzureKeyVaultAlwaysPromptWithList = false;
        }
    }
}
