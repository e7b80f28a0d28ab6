/*
 * Builds login contexts and web API clients for the cloud service. Both context factories use the
 * given parameters or fall back to GetLoginParameters, which picks staging settings only on a
 * development computer whose configured URL points at a staging or local host, and production
 * settings otherwise. The windowed variant attaches an authentication browser window, while the
 * windowless one passes no browser and uses the configured web proxy. The CreateWebClient
 * overloads wrap a data source in a client preset with an initial user name.
 */
using System;
using System.Linq;
using System.Security;
using Daldevel.IdentityModel;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.RDMOProxy;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class CloudManager
    {
		public static DaldevelAuthenticationContext CreateAuthenticationContext(DaldevelLoginAuthenticationParameters parameters = null)
		{
			IDaldevelAuthenticationBrowser browser = LucidService.GetLucidAuthenticationWindow();

			// Null parameters fall back to the environment-selected defaults, so callers can omit
			// them for a normal login.
			var parametersInUse = parameters ?? GetLoginParameters();

			var context = new DaldevelAuthenticationContext(browser,
				parametersInUse.Authority,
				parametersInUse.RedirectUri,
				parametersInUse.ClientID,
				parametersInUse.Scope
			);

			return context;
		}

		public static DaldevelAuthenticationContext CreateAuthenticationContextWindowless(DaldevelLoginAuthenticationParameters parameters = null)
		{
			var parametersInUse = parameters ?? GetLoginParameters();

			// With a null browser there is no interactive window, and the proxy from ProxyManager
			// is set through the initializer.
			var context = new DaldevelAuthenticationContext(null,
				parametersInUse.Authority,
				parametersInUse.RedirectUri,
				parametersInUse.ClientID,
				parametersInUse.Scope)
			{
				WebProxy = ProxyManager.GetWebProxy()
			};

			return context;
		}

		public static DaldevelLoginAuthenticationParameters GetLoginParameters()
		{
			// Both conditions must hold, so a matching URL on a non-development computer still
			// gets production parameters; Contains is case-sensitive.
			if (SystemManager.IsDevelopmentComputer && (OptionManager.Options.RDMOUrl.Contains("cloud.staging.example") || OptionManager.Options.RDMOUrl.Contains("localhost")))
			{
				return CreateDaldevelLoginStagingParameters();
			}
			return CreateDaldevelLoginProductionParameters();
		}
		
		public static RDMOWebApiClient CreateWebClient(ICloudDataSource dataSource, string userName)
		{
			return new RDMOWebApiClient(dataSource)
			{
				InitialUserName = userName
			};
		}
		
		public static RDMOWebApiClient CreateWebClient(RDMOConnectionDataSource dataSource, string userName)
		{
			return new RDMOWebApiClient(dataSource)
			{
				InitialUserName = userName
			};
		}
		
		private static DaldevelLoginAuthenticationParameters CreateDaldevelLoginProductionParameters()
		{
			var parameters = new DaldevelLoginAuthenticationParameters();
			// Production takes its authority from the options, while staging uses a fixed one;
			// both share the redirect URI and scope list.
			parameters.Authority = OptionManager.Options.DaldevelAccountUrl;
			parameters.ClientID = "PRODUCTION_CLIENT_ID";
			parameters.RedirectUri = "https://login.vendor.example/op/success";
			parameters.Scope = new[] { "openid", "profile", "email", "hub", "offline_access", "account_read" };
			return parameters;
		}

		private static DaldevelLoginAuthenticationParameters CreateDaldevelLoginStagingParameters()
		{
			var parameters = new DaldevelLoginAuthenticationParameters();
			parameters.Authority = "https://login.staging.example";
			parameters.ClientID = "STAGING_CLIENT_ID";
			parameters.RedirectUri = "https://login.vendor.example/op/success";
			parameters.Scope = new[] { "openid", "profile", "email", "hub", "offline_access", "account_read" };
			return parameters;
		}
	}
}
