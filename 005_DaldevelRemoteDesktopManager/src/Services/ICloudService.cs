/*
 * Builds authentication contexts from optional login parameters, either with a window or
 * windowless. It can read those parameters or only their client ID, and it creates an IRDMOClient
 * for a cloud data source and a user name.
 */
using Daldevel.IdentityModel;
using Client;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.RDMOProxy;

namespace Daldevel.RemoteDesktopManager.Services
{
    public interface ICloudService : IService
    {
        DaldevelAuthenticationContext CreateAuthenticationContext(DaldevelLoginAuthenticationParameters parameters = null);
        DaldevelAuthenticationContext CreateAuthenticationContextWindowless(DaldevelLoginAuthenticationParameters parameters = null);
        IRDMOClient CreateWebClient(ICloudDataSource dataSource, string userName);
        DaldevelLoginAuthenticationParameters GetLoginParameters();
        string GetLoginParametersClientID();
    }
}
