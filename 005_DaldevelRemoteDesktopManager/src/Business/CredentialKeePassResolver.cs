namespace Daldevel.RemoteDesktopManager.Business
{
    using System;
    using System.Linq;
    using System.Text;
    using System.Windows.Forms;
    using Daldevel.RemoteDesktopManager.Kernel;
    using Daldevel.RemoteDesktopManager.Managers;
    using Daldevel.RemoteDesktopManager.Properties;
    using PasswordManagerAccess.Kdbx;

    /// <summary>
    /// Reads the user name and password of one entry of a KeePass database: the entry named by the
    /// owner's dynamic value, or one the user picks when there is none or the credential asks for it.
    /// The database, key file and password come from the credential entry or from the user's own
    /// settings, as in KeePassCredentialResolverConnectionTypeDescriptor.BrowseDynamicValue.
    /// </summary>
    public class CredentialKeePassResolver : CredentialResolver
    {
        public CredentialKeePassResolver(CredentialsConnection credentialsConnection) : base(credentialsConnection)
        {
        }

        public override bool Execute(Connection credConnection, Connection owner, CredentialRepositoryDestination destination = CredentialRepositoryDestination.Connection)
        {
            var settings = GetSettings(credConnection, out bool cachePassword);
            if (settings == null)
            {
                return false;
            }

            var entryId = GetCredentialDynamicValue(owner, destination);
            if (string.IsNullOrEmpty(entryId) || credConnection.Credentials.PromptForCredential)
            {
                settings.AllowCustomCredentials = true;
                var selection = KeePassManager.SelectKeePassCredential(settings);
                if (selection == null)
                {
                    return false;
                }

                if (selection.IsCustomCredentials)
                {
                    UserName = selection.CustomCredentials?.UserName;
                    Domain = selection.CustomCredentials?.Domain;
                    Password = selection.CustomCredentials?.Password;
                    return true;
                }

                entryId = selection.KeePassAccount?.ID;
                if (string.IsNullOrEmpty(entryId))
                {
                    return false;
                }
            }

            try
            {
                var vault = settings.OpenFromUrl
                    ? KeePassManager.OpenVaultFromUrl(settings.Database, settings.Password, settings.Keyfile, settings.ServerUsername, settings.ServerPassword)
                    : Vault.Open(settings.Database, settings.Password, settings.Keyfile);
                var account = vault.Accounts.FirstOrDefault(a => a.Id == entryId);
                if (account == null)
                {
                    return false;
                }

                if (cachePassword)
                {
                    KeePassManager.PasswordCache[credConnection.ID] = Daldevel.Cryptography.Managed.EncryptWithKey(settings.Password, Encoding.UTF8.GetBytes("KEEPASS_CACHE_KEY_PLACEHOLDER"));
                }

                UserName = account.Username;
                Password = account.Password;
                Description = account.Note;
                return true;
            }
            catch (Exception ex)
            {
                UIService.ShowErrorMessage(MsgResources.ThereWasAnErrorConnectingToTheDatabase);
                LogManager.LogSilentErrorWithoutErrorHandling(ex);
                return false;
            }
        }

        /// <summary>
        /// Null when the user cancels the settings or the password prompt.
        /// </summary>
        private static KeePassSettings GetSettings(Connection credentials, out bool cachePassword)
        {
            cachePassword = false;
            var userSettings = DataSourceService.UserSettings;
            var settings = new KeePassSettings
            {
                Mode = KeePassMode.KeePass,
                OpenFromUrl = userSettings.KeePassOpenFromUrl,
                ServerUsername = userSettings.KeePassServerUsername,
                ServerPassword = userSettings.KeePassServerPassword,
                AllowCustomCredentials = false
            };

            if (credentials.Credentials.KeePassUseMyAccountSettings && !PolicyManager.Policy.DisableMyAccountSettings)
            {
                if (string.IsNullOrEmpty(userSettings.KeePassFilename) && UIService.ShowKeePassMyAccountSettings() != DialogResult.OK)
                {
                    return null;
                }

                settings.Database = VariableManager.ExpandVariables(userSettings.KeePassFilename);
                settings.Keyfile = VariableManager.ExpandVariables(userSettings.KeePassKeyfile);
                settings.Password = userSettings.KeePassPassword;
                return settings;
            }

            settings.Database = VariableManager.ExpandVariables(credentials.Credentials.KeepassDatabase);
            settings.Keyfile = VariableManager.ExpandVariables(credentials.Credentials.KeepassKeyfile);
            settings.Password = credentials.Credentials.KeePassPassword;

            if (credentials.Credentials.KeePassAlwaysAskPassword)
            {
                if (KeePassManager.PasswordCache.TryGetValue(credentials.ID, out var cached))
                {
                    settings.Password = Encoding.UTF8.GetString(Daldevel.Cryptography.Managed.DecryptWithKey(cached, Encoding.UTF8.GetBytes("KEEPASS_CACHE_KEY_PLACEHOLDER")));
                    return settings;
                }

                var password = UIService.ShowLoginPassword(BusinessResources.CredentialResolverConnectionType_KeePass, ImageResources.DashboardKeepassLarge);
                if (string.IsNullOrEmpty(password))
                {
                    return null;
                }

                settings.Password = password;
                cachePassword = true;
            }

            return settings;
        }
    }
}
