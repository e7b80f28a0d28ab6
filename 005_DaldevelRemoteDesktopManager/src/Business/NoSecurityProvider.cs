using System;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The provider of data sources that do not encrypt their entries: an entry is stored as its
    /// XML and read back as it is.
    /// </summary>
    public class NoSecurityProvider : ISecurityProvider
    {
        public const string ProviderName = "None";

        public string Name => ProviderName;

        public string Decrypt(BaseConnectionDataSource dataSource, Guid connectionID, string data)
        {
            return data;
        }

        public string Encrypt(BaseConnectionDataSource dataSource, Connection connection)
        {
            return SerializationManager.SaveObjectToString(connection);
        }

        /// <summary>
        /// Needs no settings, so it is always ready.
        /// </summary>
        public bool Initialize(BaseConnectionDataSource dataSource, string settings)
        {
            return true;
        }

        public bool Initialize(BaseConnectionDataSource dataSource, SecurityProviderConfigurationResult configurationResult)
        {
            return true;
        }
    }
}
