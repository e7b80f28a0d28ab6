using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Services;

namespace Daldevel.RemoteDesktopManager.Business
{
    using static Daldevel.RemoteDesktopManager.Kernel.Kernel;
    /// <summary>
    /// Builds a one-time login: the user name and PIN come from the entry or from account settings,
    /// and the password is the PIN followed by a code typed into a dialog.
    /// </summary>
    public class CredentialRSASecurIDResolver : CredentialResolver
    {
        public CredentialRSASecurIDResolver(CredentialsConnection credentialsConnection) : base(credentialsConnection, CredentialResolveMode.Ask)
        {
        }

        public override bool Execute(Connection credConnection, Connection owner, CredentialRepositoryDestination destination = CredentialRepositoryDestination.Connection)
        {
            if (this.CredentialResolveMode == CredentialResolveMode.None)
            {
                return false;
            }

            // Every run shows the code dialog, so any mode other than Ask returns false before
            // settings are read.
            if (this.CredentialResolveMode != CredentialResolveMode.Ask) { return false; }
            
            CredentialsConnection cc = credConnection.Credentials;

            string username = cc.RSASecurIDUsername;             
            string pin = cc.RSASecurIDPin;  
                
            // The entry's values are read first and are replaced only when account settings apply
            // and policy allows them.
            if (cc.RSASecurIDUseMyAccountSettings && !PolicyManager.Policy.DisableMyAccountSettings)
            {
                // An empty stored username opens the settings dialog; the values are then read
                // again, and declining the dialog returns false.
                if (string.IsNullOrEmpty(DataSourceService.UserSettings.RSASecurIDUsername))
                {
                    if (!UIService.ShowRSASecurIDMyAccountSettings())
                    {
                        return false;
                    }
                }
                username = DataSourceService.UserSettings.RSASecurIDUsername;
                pin = DataSourceService.UserSettings.RSASecurIDPin;
            }

            IRSASecurIDOTPResult result = UIService.ShowRSASecurIDPrompt();
            // A cancel or an empty code stops resolution with false.
            if (result.Canceled || string.IsNullOrEmpty(result.OTP))
            {
                return false;
            }

            UserName = username;
            // The PIN and the code are joined with no separator. For example, PIN "1234" and code
            // "567890" give "1234567890"; a null PIN gives just the code.
            Password = pin + result.OTP;

            return true;
        }
        /// <summary>
        /// Always true, because the code dialog cannot be skipped; a dynamic value does not change
        /// that.
        /// </summary>
        public override bool HasPromptForCredentials(Connection connection)
        {
            return true;
        }
    }
    
    /// <summary>
    /// Registers the resolver under the RSASecurID connection type with its resource name and icon,
    /// in the Dynamic credential category.
    /// </summary>
    public class RSASecurIDCredentialResolverConnectionTypeDescriptor : CredentialResolverConnectionTypeDescriptor
    {
        public RSASecurIDCredentialResolverConnectionTypeDescriptor() 
            : base(BusinessResources.CredentialResolverConnectionType_RSASecurID,
                CredentialResolverConnectionType.RSASecurID, 
                SvgNames.RSASecurID)
        {
        }
        public override CredentialCategory Category => CredentialCategory.Dynamic;
        
        /// <summary>
        /// Each call returns a new resolver bound to the given credential entry.
        /// </summary>
        public override CredentialResolver CreateResolver(CredentialsConnection credentialsConnection)
        {
            return new CredentialRSASecurIDResolver(credentialsConnection);
        }
    }
}
