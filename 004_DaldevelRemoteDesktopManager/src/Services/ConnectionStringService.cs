/*
 * Exposes connection-string helpers as an instance service by forwarding every member to
 * ConnectionStringManager. It keeps no state, so the name arrays and type/display-name conversions
 * come entirely from that manager.
 */
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Services
{
    public class ConnectionStringService : IConnectionStringService, IService
    {
        public string[] DataProviderDisplayNames => ConnectionStringManager.DataProviderDisplayNames;

        public string[] DataSourceDisplayNames => ConnectionStringManager.DataSourceDisplayNames;

        public string[] PasswordParamNames => ConnectionStringManager.PasswordParamNames;

        public string[] UserIdParamNames => ConnectionStringManager.UserIdParamNames;

        /// <summary>
        /// Fixed name returned for the IService contract.
        /// </summary>
        public string ServiceName => "ConnectionStringService";

        public string GetDataProviderDisplayNameFromType(ConnectionStringDataProviderType providerType)
        {
            return ConnectionStringManager.GetDataProviderDisplayNameFromType(providerType);
        }

        public ConnectionStringDataProviderType GetDataProviderTypeFromDisplayName(string displayName)
        {
            return ConnectionStringManager.GetDataProviderTypeFromDisplayName(displayName);
        }

        public string[] GetDataProvidersDisplayNamesFromDataSource(ConnectionStringDataSourceType dataSourceType)
        {
            return ConnectionStringManager.GetDataProvidersDisplayNamesFromDataSource(dataSourceType);
        }

        public string GetDataSourceDisplayNameFromType(ConnectionStringDataSourceType sourceType)
        {
            return ConnectionStringManager.GetDataSourceDisplayNameFromType(sourceType);
        }

        public ConnectionStringDataSourceType GetDataSourceTypeFromDisplayName(string displayName)
        {
            return ConnectionStringManager.GetDataSourceTypeFromDisplayName(displayName);
        }

        /// <summary>
        /// Arguments are passed through in the same order, and the manager's returned string is
        /// handed back without change.
        /// </summary>
        public string UpdateConnectionStringToNewValue(string connectionString, string[] paramNames, string newValue, ConnectionStringDataProviderType providerType)
        {
            return ConnectionStringManager.UpdateConnectionStringToNewValue(connectionString, paramNames, newValue, providerType);
        }
    }
}
