/*
 * Describes a credential type that browses a vault through CyberArkManager. BrowseDynamicValue
 * takes login details from the user's account settings or from the entry. It logs in, lists the
 * safes, lets the user pick an account in a dialog and returns the account's ID and username. The
 * finally block logs off whenever Login returned a non-null token, whatever path the method leaves
 * by. CreateResolver hands the actual lookup to CredentialCyberArkResolver.
 * SupportCredentialDynamicValue enables browsing only for entries set to always prompt with the
 * list.
 */
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    using Daldevel.RemoteDesktopManager.Kernel;
    public class CyberArkCredentialResolverConnectionTypeDescriptor : CredentialResolverConnectionTypeDescriptor
    {
        /// <summary>
        /// The base constructor takes the display-name resource, the type enum value and the icon
        /// name; the two flags turn off credential copying and set IsExcludedFromFree.
        /// </summary>
        public CyberArkCredentialResolverConnectionTypeDescriptor() : base(BusinessResources.CredentialResolverConnectionType_CyberArk, CredentialResolverConnectionType.CyberArk, SvgNames.CyberArk)
        {
            this.SupportCopyCredentials = false;
            this.IsExcludedFromFree = true;
        }

        public override CredentialCategory Category => CredentialCategory.TypePassword;

        public override CredentialDynamicParameterBrowseResult BrowseDynamicValue(Connection connection, Connection credentials, string credentialDynamicValue, string credentialDynamicDescription)
        {
            string username;
            string password;
            
            // In account-settings mode only the username is checked. If it is empty, the settings
            // dialog opens and cancelling it fails the browse; otherwise both values are read back
            // after the dialog.
            if (credentials.Credentials.CyberArkUseMyAccountSettings)
            {
                if (string.IsNullOrEmpty(Kernel.DataSourceService.UserSettings.CyberArkUsername))
                {
                    if (!Kernel.UIService.ShowCyberArkMyAccountSettings())
                        return new (false);
                }
                username = Kernel.DataSourceService.UserSettings.CyberArkUsername;
                password = Kernel.DataSourceService.UserSettings.CyberArkPassword;
            }
            else
            {
                username = credentials.Credentials.CyberArkUsername;
                password = credentials.Credentials.CyberArkPassword;
            }

            // An empty virtual directory name falls back to "PasswordVault".
            var virtualDirectoryName = !string.IsNullOrEmpty(credentials.Credentials.CyberArkVirtualDirectoryName)
                ? credentials.Credentials.CyberArkVirtualDirectoryName
                : "PasswordVault";

            var apiVersion = credentials.Credentials.CyberArkApiVersion;

            // Only API version v10 uses the configured authentication mode; any other version is
            // forced to LDAP.
            var authMode = apiVersion == CyberArkApiVersion.v10
                ? credentials.Credentials.CyberArkAuthenticationMode
                : CyberArkAuthenticationMode.LDAP;

            // Declared outside the try so the finally block can tell whether there is a session to
            // close.
            string authToken = null;

            try
            {
                authToken = CyberArkManager.Login(credentials.Credentials.CyberArkUrl, virtualDirectoryName, apiVersion, authMode, username, password);

                // A null or empty token counts as a failed login. An empty but non-null token
                // still reaches Logoff in the finally block.
                if (string.IsNullOrEmpty(authToken))
                {
                    Kernel.UIService.ShowErrorMessage(Properties.MsgResources.CyberArkUnableToConnectToServer);
                    return new(false);
                }

                var safes = CyberArkManager.GetSafes(credentials.Credentials.CyberArkUrl, virtualDirectoryName, authToken);

                // A null or empty safe array stops the browse with an error message.
                if (safes == null || safes.Length < 1)
                {
                    Kernel.UIService.ShowErrorMessage(Properties.MsgResources.CyberArkNoSafeCouldBeFound);
                    return new(false);
                }

                var selectedAccount = Kernel.UIService.ShowSelectCyberArkAccount(safes, credentials.Credentials.CyberArkUrl, virtualDirectoryName, authToken);

                if (selectedAccount == null)
                {
                    return new(false);
                }

                // The selected account's ID becomes the dynamic value and its username the
                // description.
                return new(true, selectedAccount.ID, selectedAccount.Username);
            }
            finally
            {
                if (authToken != null)
                {
                    CyberArkManager.Logoff(credentials.Credentials.CyberArkUrl, virtualDirectoryName, apiVersion, authToken);
                }
            }
        }

        public override CredentialResolver CreateResolver(CredentialsConnection credentialsConnection)
        {
            return new CredentialCyberArkResolver(credentialsConnection);
        }

        public override bool SupportCredentialDynamicValue(Connection connection)
        {
            return connection.Credentials.CredentialType == CredentialResolverConnectionType.CyberArk &&
                   connection.Credentials.CyberArkAlwaysPromptWithList;
        }
    }
}
