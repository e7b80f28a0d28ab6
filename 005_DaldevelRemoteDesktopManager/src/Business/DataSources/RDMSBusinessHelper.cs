/*
 * Converts business objects into entity objects for the RDMS data source. A connection is
 * serialized and encrypted as a whole into Data by the security provider, and some of its fields
 * are also copied in plain form next to it. Settings conversion copies the offline and cache
 * fields and also stores a serialized copy of the whole settings object.
 */
using System.Linq;
using System.Security;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    public static class RDMSBusinessHelper
    {
        public static ConnectionInfoEntity ToConnectionInfoEntity(BaseConnectionDataSource dataSource,Daldevel.RemoteDesktopManager.Business.Connection connection, ISecurityProvider securityProvider)
        {
            if(connection == null) { return null; }
            // The security provider receives the data source together with the connection, so
            // encryption can depend on the data source.
            string data = securityProvider.Encrypt(dataSource, connection);

            return new ConnectionInfoEntity()
            {
                ID = connection.ID,
                ConnectionType = connection.ConnectionType,
                Data = data,
                IsPrivate = connection.IsPrivate,
                GroupMain = connection.GroupMain,
                MetaData = connection.ToMetaDataEntity(),
                SecurityGroup = connection.SecurityGroup,
                RepositoryID = connection.RepositoryID.ToGuidNullable()
            };
        }

        public static ConnectionInfoEntity[] ToConnectionInfos(BaseConnectionDataSource dataSource, Daldevel.RemoteDesktopManager.Business.Connection[] connections, ISecurityProvider securityProvider)
        {      
            // Null elements become null entries through ToConnectionInfoEntity; a null array makes
            // Select throw ArgumentNullException.
            return connections.Select(c => ToConnectionInfoEntity(dataSource, c, securityProvider)).ToArray();
        }

        public static DataSourceSettingsEntity ToDataSourceSettingsEntity(DataSourceSettings dataSourceSettings)
        {
            DataSourceSettingsEntity result = new DataSourceSettingsEntity();
            // Null settings give an empty default entity rather than null.
            if (dataSourceSettings == null)
            {
                return result;
            }          

            result.AllowOfflineMode = dataSourceSettings.AllowOfflineMode;
            result.OfflineModeExpiration = dataSourceSettings.OfflineModeExpiration;
            result.ConnectionCacheID = dataSourceSettings.ConnectionCacheID;
            result.IntelligentCacheID = dataSourceSettings.IntelligentCacheID;
            // The full settings object is serialized, so the four fields above also appear inside
            // Settings.
            result.Settings = SerializationManager.SaveObjectToString(dataSourceSettings);
            return result;
        }
    }
}
