/*
 * Exposes cloud sign-in and web-client creation by forwarding to CloudService. Callers can fetch
 * login parameters, build an authentication context through either creation method, and create an
 * IRDMOClient for a cloud data source and user name. Every method passes its arguments unchanged
 * and returns CloudService's result.
 */
using Daldevel.IdentityModel;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.RDMOProxy;

namespace Daldevel.RemoteDesktopManager.Managers
{
	static class CloudManager
	{
        /// <summary>
        /// A null parameters argument is passed through as is, so its handling is decided by
        /// CloudService.
        /// </summary>
        internal static DaldevelAuthenticationContext CreateAuthenticationContext(DaldevelLoginAuthenticationParameters parameters = null)
        {
            return CloudService.CreateAuthenticationContext(parameters);
        }
        
        internal static DaldevelAuthenticationContext CreateAuthenticationContextWindowless(DaldevelLoginAuthenticationParameters parameters = null)
        {
            return CloudService.CreateAuthenticationContextWindowless(parameters);
        }
        
        internal static IRDMOClient CreateWebClient(ICloudDataSource dataSource, string userName)
        {
            return CloudService.CreateWebClient(dataSource, userName);
        }

        internal static DaldevelLoginAuthenticationParameters GetLoginParameters()
        {
            return CloudService.GetLoginParameters();
        }
    }
}
