/*
 * Caches Secret Server credentials entered by the user in a static dictionary. The key is built
 * from web URL, organization, domain and user name. GetCredential returns a cached credential or
 * shows a password dialog; when the connection uses the account's own settings, it reads the user
 * name from user settings and saves back a different name the user typed. GetDatabaseKey replaces
 * null or empty fields on the connection itself with empty strings, so every call that builds a
 * key also changes the connection.
 */
using Daldevel.RemoteDesktopManager.Business.PasswordManagers.SecretServer;

namespace Daldevel.RemoteDesktopManager.Business
{
    using Daldevel.RemoteDesktopManager.Kernel;
    using System.Collections.Generic;

    public static class PasswordSecretServerResolver
    {
        private static readonly Dictionary<string, SecretServerCredential> databaseList = new Dictionary<string, SecretServerCredential>();

        public static void AddDatabase(CredentialsConnection credentialsConnection, SecretServerCredential secretServerCredential)
        {
            // Add throws if a credential is already cached under this key, unlike GetCredential,
            // which overwrites through the indexer.
            databaseList.Add(GetDatabaseKey(credentialsConnection), secretServerCredential);
        }

        public static SecretServerCredential GetCredential(CredentialsConnection credentialsConnection)
        {
            if (credentialsConnection == null)
                return null;

            // The user name must be copied before the key is built, so the cache lookup below uses
            // the account-level name.
            if(credentialsConnection.UseMyAccountSettings)
            {
                credentialsConnection.SecretServerUsername = Kernel.DataSourceService.UserSettings.SecretServerUsername;
            }



            SecretServerCredential secretServerCredential;
            if (databaseList.TryGetValue(GetDatabaseKey(credentialsConnection), out secretServerCredential))
                return secretServerCredential;

            secretServerCredential = Kernel.UIService.ShowSecretServerPasswordView(credentialsConnection.SecretServerOrganization, credentialsConnection.SecretServerDomain, credentialsConnection.SecretServerUsername, credentialsConnection.SecretServerUseRadiusPassword);

            // A null result from the dialog returns null and caches nothing.
            if (secretServerCredential == null)
                return null;

            // When the typed name differs, the connection and saved user settings are updated
            // first. The entry below is then stored under the new name: settings "alice" and typed
            // "bob" give a key ending in "BOB".
            if (credentialsConnection.UseMyAccountSettings && Kernel.DataSourceService.UserSettings.SecretServerUsername != secretServerCredential.UserName)
            {
                credentialsConnection.SecretServerUsername = secretServerCredential.UserName;
                Kernel.DataSourceService.UserSettings.SecretServerUsername = secretServerCredential.UserName;
                Kernel.DataSourceService.SaveUserSettings();
            }

            // The indexer overwrites any entry already stored under the key.
            databaseList[GetDatabaseKey(credentialsConnection)] = secretServerCredential;

            return secretServerCredential;
        }

        public static void RemoveDatabase(CredentialsConnection credentialsConnection)
        {
            if (credentialsConnection == null)
                return;

            if (databaseList.ContainsKey(GetDatabaseKey(credentialsConnection)))
            {
                databaseList.Remove(GetDatabaseKey(credentialsConnection));
            }
        }

        /// <summary>
        /// Turns null and empty alike into string.Empty, so the key concatenation and ToUpper below
        /// never see null.
        /// </summary>
        private static string EnsureNotNull(string value)
        {
            if (string.IsNullOrEmpty(value))
                return string.Empty;
            return value;
        }

        /// <summary>
        /// Do not use the password as a database key so we can override it
        /// </summary>
        /// <param name="credentialsConnection"></param>
        /// <returns></returns>
        private static string GetDatabaseKey(CredentialsConnection credentialsConnection)
        {
            // A null connection yields the empty key.
            if (credentialsConnection == null)
                return string.Empty;

            credentialsConnection.SecretServerWebUrl = EnsureNotNull(credentialsConnection.SecretServerWebUrl);
            credentialsConnection.SecretServerOrganization = EnsureNotNull(credentialsConnection.SecretServerOrganization);
            credentialsConnection.SecretServerDomain = EnsureNotNull(credentialsConnection.SecretServerDomain);
            credentialsConnection.SecretServerUsername = EnsureNotNull(credentialsConnection.SecretServerUsername);

            // Fields are upper-cased and joined without separators, making lookup
            // case-insensitive; web URL "web", organization "", domain "corp" and user "Bob" give
            // "WEBCORPBOB".
            return credentialsConnection.SecretServerWebUrl.ToUpper() + credentialsConnection.SecretServerOrganization.ToUpper() + credentialsConnection.SecretServerDomain.ToUpper() + credentialsConnection.SecretServerUsername.ToUpper();
        }
    }
}
