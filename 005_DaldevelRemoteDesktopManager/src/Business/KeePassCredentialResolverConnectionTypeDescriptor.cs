/*
 * Describes the KeePass credential type. BrowseDynamicValue builds KeePassSettings from the user's
 * account settings, unless policy disables them, or from the entry's database and key file. It
 * then calls KeePassManager.SelectKeePassAccount and returns the chosen account's ID and
 * normalized name. For entries that always ask for the password, a typed password that opened the
 * database is stored encrypted in KeePassManager.PasswordCache under the credential ID. A later
 * browse of the same entry tries that cached password first, so it can skip the prompt.
 */
using System.Text;
using System.Windows.Forms;
using Daldevel.Cryptography;
using Daldevel.RemoteDesktopManager.Data;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    using Daldevel.RemoteDesktopManager.Kernel;
    public class KeePassCredentialResolverConnectionTypeDescriptor : CredentialResolverConnectionTypeDescriptor
    {
        
        public static readonly string ApplicationFileName = "KeePass.exe";
        public static readonly string ApplicationName = "KeePass";
        public static readonly string KeePassConnector = "RemoteDesktopManager.Connector.dll";
        public static readonly string KeePassPlugin = "RemoteDesktopManagerPlugin.dll";
        

        public KeePassCredentialResolverConnectionTypeDescriptor(): base(BusinessResources.CredentialResolverConnectionType_KeePass, CredentialResolverConnectionType.KeePass, SvgNames.Keepass)
        {
           
        }

        public override CredentialCategory Category => CredentialCategory.TypePassword;

        public override CredentialDynamicParameterBrowseResult BrowseDynamicValue(Connection connection, Connection credentials, string credentialDynamicValue, string credentialDynamicDescription)
        {

            // The mode is always KeePass here, and both settings objects below use it.
            var keepassMode = KeePassMode.KeePass;
            string db;
            string pwd;
            string key;
            string username;
            string password;
            bool openFromUrl;
            // Set only when the password was typed at the prompt below, so only such a password is
            // ever cached, and only after it opened the database.
            var cachePassword = false;

            // Account settings apply only if the entry asks for them and policy allows them;
            // otherwise the entry's own values are used even when KeePassUseMyAccountSettings is
            // set.
            if (credentials.Credentials.KeePassUseMyAccountSettings && !Managers.PolicyManager.Policy.DisableMyAccountSettings)
            {
                if (string.IsNullOrEmpty(Kernel.DataSourceService.UserSettings.KeePassFilename))
                {
                    // An empty database file name opens the settings dialog; any result other than
                    // OK ends the browse.
                    if (Kernel.UIService.ShowKeePassMyAccountSettings() != DialogResult.OK)
                        return new(false);
                }

                // Variables are expanded in the database and key file paths only; the password is
                // used as stored.
                db = VariableManager.ExpandVariables(Kernel.DataSourceService.UserSettings.KeePassFilename);
                key = VariableManager.ExpandVariables(Kernel.DataSourceService.UserSettings.KeePassKeyfile);
                pwd = Kernel.DataSourceService.UserSettings.KeePassPassword;
                openFromUrl = Kernel.DataSourceService.UserSettings.KeePassOpenFromUrl;
                username = Kernel.DataSourceService.UserSettings.KeePassServerUsername;
                password = Kernel.DataSourceService.UserSettings.KeePassServerPassword;
            }
            else
            {
                db = VariableManager.ExpandVariables(credentials.Credentials.KeepassDatabase);
                key = VariableManager.ExpandVariables(credentials.Credentials.KeepassKeyfile);
                pwd = credentials.Credentials.KeePassPassword;
                // OpenFromUrl and the server login come from the user settings in both branches,
                // so an entry cannot override them.
                openFromUrl = Kernel.DataSourceService.UserSettings.KeePassOpenFromUrl;
                username = Kernel.DataSourceService.UserSettings.KeePassServerUsername;
                password = Kernel.DataSourceService.UserSettings.KeePassServerPassword;


                // With KeePassAlwaysAskPassword, the entry's stored password is replaced by the
                // cached or the typed one.
                if (credentials.Credentials.KeePassAlwaysAskPassword)
                {                    
                    // Remote: since we can't store the password in the connection and get it from there,
                    // we need to do the caching differently.  We do not cache the password here as the
                    // password to use is not indicated in the connection.  Instead we will let
                    // SelectKeePassAccount() tell us whether the connection worked, and if it did, cache the
                    // password, which we will then re-use a second time for this connection
                    if (Managers.KeePassManager.PasswordCache.ContainsKey(credentials.ID))
                    {
						// PasswordCache is CipherText, convert back into a string
                        var keepassSettings = new KeePassSettings
                        {
                            Mode = keepassMode,
                            Database = db,
                            Password = Encoding.UTF8.GetString(Daldevel.Cryptography.Managed.DecryptWithKey(Managers.KeePassManager.PasswordCache[credentials.ID], Encoding.UTF8.GetBytes("KEEPASS_CACHE_KEY_PLACEHOLDER"))),
                            Keyfile = key,
                            ServerUsername = username,
                            ServerPassword = password,
                            OpenFromUrl = openFromUrl,
                            AllowCustomCredentials = false,
                        };

                        // Only a cancel ends the browse. Any other exception from this cached
                        // attempt is dropped, and like a null account it falls through to the
                        // password prompt.
                        KeePassAccount keePassAccount = null;
                        // Exceptions will be handled farther down the chain
                        try
                        {
                            keePassAccount = Managers.KeePassManager.SelectKeePassAccount(keepassSettings);
                        }
                        catch (System.Exception ex)
                        {
                            // This Exception is caused by the user pressing the Cancel button
                            if (ex is UserCancelConnectionException)
                                return new(false);
                        }
                        if (keePassAccount != null)
                            return new(true, keePassAccount.ID, Managers.KeePassManager.Normalize(keePassAccount.Name));
                    }
                    // An empty or cancelled prompt fails the browse. A typed password replaces pwd
                    // and is flagged for caching.
                    var auth = Kernel.UIService.ShowLoginPassword(BusinessResources.CredentialResolverConnectionType_KeePass, ImageResources.DashboardKeepassLarge);
                    if (string.IsNullOrEmpty(auth))
                    {
                        return new(false);
                    }
                    pwd = auth;
                    cachePassword = true;
                }
            }

            // Built the same way as the cached attempt, with whichever password this path settled
            // on: from account settings, from the entry, or typed.
            var keepassSettings2 = new KeePassSettings
            {
                Mode = keepassMode,
                Database = db,
                Password = pwd,
                Keyfile = key,
                ServerUsername = username,
                ServerPassword = password,
                OpenFromUrl = openFromUrl,
                AllowCustomCredentials = false,
            };

            KeePassAccount keePassAccount2 = null;
            
            // Exceptions will be handled farther down the chain
            try
            {
                keePassAccount2 = Managers.KeePassManager.SelectKeePassAccount(keepassSettings2);
            }
            catch (System.Exception ex)
            {
                // This Exception is caused by the user pressing the Cancel button
                if (ex is UserCancelConnectionException)
                    return new(false);

                // Errors other than a cancel are shown and logged. The account then stays null and
                // the method returns the failed result at the end.
                Managers.UIManager.ShowErrorMessage(MsgResources.ThereWasAnErrorConnectingToTheDatabase);
                Managers.LogManager.LogSilentErrorWithoutErrorHandling(ex);
            }
            
            if (keePassAccount2 != null)
            {
                // The password is encrypted with a key made from the same fixed UTF-8 constant the
                // cached path uses to decrypt. It is stored under the credential ID, and a later
                // successful typed password overwrites it.
                if (cachePassword)
                {
                    Managers.KeePassManager.PasswordCache[credentials.ID] = Daldevel.Cryptography.Managed.EncryptWithKey(pwd, Encoding.UTF8.GetBytes("KEEPASS_CACHE_KEY_PLACEHOLDER"));
                }

                return new(true, keePassAccount2.ID, Managers.KeePassManager.Normalize(keePassAccount2.Name));
            }
           
            return new(false);


        }

        public override CredentialResolver CreateResolver(CredentialsConnection credentialsConnection)
        {
            return new CredentialKeePassResolver(credentialsConnection);
        }

        public override bool SupportCredentialDynamicValue(Connection connection)
        {
            // Browsing is offered for KeePass entries that prompt for credentials or use the
            // KeePass2WebXml method.
            return connection.Credentials.CredentialType == CredentialResolverConnectionType.KeePass &&
                   (connection.Credentials.PromptForCredential || connection.Credentials.KeePassMethod == KeePassMethod.KeePass2WebXml);
        }
    }
}
