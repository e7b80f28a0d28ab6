/*
 * Describes the PMPro credential type. It creates CredentialPMProResolver and lets the user browse
 * for a resource and account to store as a per-entry dynamic value. Browsing resolves an auth
 * token into a clone of the credential, then opens the selection dialog with that clone.
 * SupportCredentialDynamicValue offers browsing when prompting is set or when neither a resource
 * ID nor an account ID is configured.
 */
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    using Daldevel.RemoteDesktopManager.Kernel;
    public class PMProCredentialResolverConnectionTypeDescriptor : CredentialResolverConnectionTypeDescriptor
    {
        public static readonly string ApplicationName = "Password Manager Pro";

        public PMProCredentialResolverConnectionTypeDescriptor()
            : base(BusinessResources.CredentialResolverConnectionType_PMPro, CredentialResolverConnectionType.PMPro, SvgNames.PMPro)
        {
        }

        public override CredentialDynamicParameterBrowseResult BrowseDynamicValue(Connection connection, Connection credentials, string credentialDynamicValue, string credentialDynamicDescription)
        {
            // Cloning keeps the resolved token out of the stored credential.
            var localCredentials = credentials.Credentials.Clone();

            if (ResolveLocalAuthToken(localCredentials))
            {
                var pmproSelection = Kernel.UIService.ShowSelectPMProEntry(localCredentials);

                if (!pmproSelection.Canceled)
                {
                    // The value joins the IDs with a dot and the description joins the names with
                    // a space; for example, resource 12 and account 7 give "12.7".
                    return new CredentialDynamicParameterBrowseResult(true, pmproSelection.ResourceID + "." + pmproSelection.AccountID, pmproSelection.ResourceName + " " + pmproSelection.AccountName);
                }
            }

            return new CredentialDynamicParameterBrowseResult(false);
        }

        public override CredentialResolver CreateResolver(CredentialsConnection credentialsConnection)
        {
            return new CredentialPMProResolver(credentialsConnection);
        }

        public override bool SupportCredentialDynamicValue(Connection connection)
        {
            return connection.Credentials.CredentialType == CredentialResolverConnectionType.PMPro &&
                (connection.Credentials.PromptForCredential || (string.IsNullOrEmpty(connection.Credentials.PMProResourceID) && string.IsNullOrEmpty(connection.Credentials.PMProAccountID)));
        }

        /// <summary>
        /// Takes the token from the global user settings: the only token if there is one, or the
        /// user's choice if there are several. No tokens, or a cancelled choice, return false with
        /// no message. Otherwise the connection's own token is resolved through PMProService. A
        /// null result, from either source, shows a missing-token error; a non-null token
        /// overwrites PMProAuthToken on the passed credential.
        /// </summary>
        private bool ResolveLocalAuthToken(CredentialsConnection connection)
        {
            string resolvedToken;

            if (connection.HostCredentialSource == CredentialHostResolvingSource.GlobalSettings)
            {
                var tokens = Kernel.DataSourceService.UserSettings.PMProTokenArray;

                if (tokens.Length == 1)
                {
                    resolvedToken = tokens[0].Token;
                }
                else if (tokens.Length > 1)
                {
                    var selected = Kernel.UIService.ShowSelectPMProAccount();
                    if (selected == null)
                    {
                        return false;
                    }

                    resolvedToken = selected.Token;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                resolvedToken = Kernel.PMProService.ResolveLocalToken(connection.PMProAuthToken);
            }

            if (resolvedToken == null)
            {
                Kernel.UIService.ShowErrorMessage(MsgResources.TheAccesTokenIsMissingForThisWorkstation, false);
                return false;
            }

            connection.PMProAuthToken = resolvedToken;
            return true;
        }
    }
}
