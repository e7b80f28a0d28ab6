/*
 * Describes the LastPass credential type as a web form filler type. BrowseDynamicValue initialises
 * the shared Kernel.LastPassService with the entry's credentials. Only if the service is then
 * initialised does it let the user select an entry, whose ID and name become the result.
 * CreateResolver uses the base resolver in PasswordManagerOnline mode and
 * CredentialLastPassResolver in every other mode.
 */
using Daldevel.RemoteDesktopManager.Data;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using PasswordManagerAccess.LastPass;

namespace Daldevel.RemoteDesktopManager.Business
{
    using Daldevel.RemoteDesktopManager.Kernel;
    public class LastPassCredentialResolverConnectionTypeDescriptor : WebFormFillerCredentialResolverConnectionTypeDescriptor
    {
        public LastPassCredentialResolverConnectionTypeDescriptor() : base(BusinessResources.CredentialResolverConnectionType_LastPass, CredentialResolverConnectionType.LastPass, SvgNames.LastPass)
        {
        }

        public override CredentialDynamicParameterBrowseResult BrowseDynamicValue(Connection connection, Connection credentials, string credentialDynamicValue, string credentialDynamicDescription)
        {
            Kernel.LastPassService.Init(credentials.Credentials);

            if (Kernel.LastPassService.IsInitialized)
            {
                var account = Kernel.LastPassService.SelectLastPassEntry(credentials.Credentials);
                if (account != null)
                {
                    return new (true, account.Id, account.Name);
                }
            }

            // A service that did not initialise and a cancelled selection both give a failed
            // result without a message.
            return new (false);
        }

        public override CredentialResolver CreateResolver(CredentialsConnection credentialsConnection)
        {
            if (credentialsConnection.LastPassMode == LastPassModeType.PasswordManagerOnline)
            {
                return base.CreateResolver(credentialsConnection);
            }
            else
                return new CredentialLastPassResolver(credentialsConnection);
        }

        public override bool SupportCredentialDynamicValue(Connection connection)
        {
            // Browsing requires a LastPass entry with the always-prompt-with-list flag set.
            return connection.Credentials.CredentialType == CredentialResolverConnectionType.LastPass &&
                   connection.Credentials.LastPassAlwaysPromptWithList;
        }
    }
}
