/*
 * Signs a data source in through a web-authentication credential whose tokens are stored under the
 * data source's ID. Login returns early when the data source is already logged in. Otherwise it
 * initializes the credential against the configured host and user, then connects through
 * WaykDataSourceManager. IsLogged is set only after both steps succeed. Logoff disconnects by the
 * same ID.
 */
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Business.WaykDen;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.WaykDen.Credentials;
using System;

namespace Daldevel.RemoteDesktopManager.Business.DataSources.Wayk
{
    public class WaykWebAuthentication
    {
        private readonly WaykConnectionDataSource dataSource;
        
        private readonly WebAuthenticationProvider webAuthenticationProvider = new WebAuthenticationProvider();
        public Credential Credential { get; private set; }

        public WaykWebAuthentication(WaykConnectionDataSource dataSource)
        {
            this.dataSource = dataSource;

            // TokenStore is keyed by the data source ID, so each data source keeps its own tokens.
            Credential = new Credential(webAuthenticationProvider, new TokenStore(this.dataSource.ID));
        }
        
        /// <summary>
        /// A failed authentication and a refused connection both surface as
        /// UserCancelConnectionException. Any exception, including a malformed WaykHost rejected by
        /// the Uri constructor, is logged, clears IsLogged and is rethrown to the caller.
        /// </summary>
        public void Login()
        {
            if (dataSource.IsLogged)
            {
                return;
            }
            
            // ForcePrompt is set before Init so that AlwaysAskForPassword applies to this attempt.
            Credential.ForcePrompt = dataSource.AlwaysAskForPassword;

            try
            {
                Credential.Init(new Uri(dataSource.WaykHost), dataSource.UserName);

                if (!Credential.IsAuthenticated)
                {
                    throw new UserCancelConnectionException();
                }
                
                if (WaykDataSourceManager.Connect(dataSource))
                {
                    dataSource.IsLogged = true;
                }
                else
                {
                    throw new UserCancelConnectionException();
                }
                
            }
            catch (Exception ex)
            {
                LogManager.LogSilentError(ex, true);
                dataSource.IsLogged = false;
                throw;
            }
        }

        /// <summary>
        /// Only the connection is closed here. IsLogged is not reset by this method.
        /// </summary>
        public void Logoff()
        {
            WaykDataSourceManager.Disconnect(dataSource.ID);
        }
    }
}
