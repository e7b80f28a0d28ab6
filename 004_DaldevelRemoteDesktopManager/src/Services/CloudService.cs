using Daldevel.IdentityModel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.RDMOProxy;

namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>
    /// Cloud (online account) service. It forwards every call to the static CloudManager.
    /// </summary>
    public class CloudService : ICloudService
    {
        public string ServiceName => "CloudService";

        public DaldevelAuthenticationContext CreateAuthenticationContext(DaldevelLoginAuthenticationParameters parameters = null)
        {
            return CloudManager.CreateAuthenticationContext(parameters);
        }

        public DaldevelAuthenticationContext CreateAuthenticationContextWindowless(DaldevelLoginAuthenticationParameters parameters = null)
        {
            return CloudManager.CreateAuthenticationContextWindowless(parameters);
        }

        public IRDMOClient CreateWebClient(ICloudDataSource dataSource, string userName)
        {
            return CloudManager.CreateWebClient(dataSource, userName);
        }

        public DaldevelLoginAuthenticationParameters GetLoginParameters()
        {
            return CloudManager.GetLoginParameters();
        }

        public string GetLoginParametersClientID()
        {
            return CloudManager.GetLoginParameters().ClientID;
        }
    }
}
