/*
 * Connection-string helpers. UpdateConnectionStringToNewValue takes a string, parameter names, a
 * new value and a provider type, and returns a string. PasswordParamNames and UserIdParamNames are
 * string arrays of the same type as paramNames. The remaining members convert data source and
 * provider types to and from display names.
 */
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IConnectionStringService : IService
    {
        string UpdateConnectionStringToNewValue(string connectionString, string[] paramNames, string newValue, ConnectionStringDataProviderType providerType);

        string[] PasswordParamNames { get; }
        string[] UserIdParamNames { get; }
        string[] DataSourceDisplayNames { get; }
        string[] DataProviderDisplayNames { get; }

        /// <summary>
        /// Only this getter returns an array, the provider names for one source type; the four
        /// single-value getters each map between an enum and one name.
        /// </summary>
        string[] GetDataProvidersDisplayNamesFromDataSource(ConnectionStringDataSourceType sourceType);
        ConnectionStringDataSourceType GetDataSourceTypeFromDisplayName(string displayName);
        string GetDataSourceDisplayNameFromType(ConnectionStringDataSourceType sourceType);
        ConnectionStringDataProviderType GetDataProviderTypeFromDisplayName(string displayName);
        string GetDataProviderDisplayNameFromType(ConnectionStringDataProviderType providerType);
    }
}
