using System;
using Daldevel.RemoteDesktopManager.Business.DataSources;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Encrypts the entries a data source stores and decrypts them when they are read back.
    /// </summary>
    public interface ISecurityProvider
    {
        string Name { get; }

        /// <summary>
        /// Prepares the provider from the settings the data source keeps; false when it cannot be used.
        /// </summary>
        bool Initialize(BaseConnectionDataSource dataSource, string settings);

        /// <summary>
        /// Prepares the provider from a configuration the user has just given.
        /// </summary>
        bool Initialize(BaseConnectionDataSource dataSource, SecurityProviderConfigurationResult configurationResult);

        string Encrypt(BaseConnectionDataSource dataSource, Connection connection);

        string Decrypt(BaseConnectionDataSource dataSource, Guid connectionID, string data);
    }
}
