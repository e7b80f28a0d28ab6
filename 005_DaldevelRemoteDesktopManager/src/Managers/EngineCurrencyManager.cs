using System;
using System.Collections.Generic;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// Keeps one connection engine per data source and vault, so every caller works on the same
    /// loaded entries, and tells which engine is current: the data source's, its private vault's,
    /// and the one the UI shows.
    /// </summary>
    public static class EngineCurrencyManager
    {
        private static readonly Dictionary<string, ConnectionEngine> engines = new Dictionary<string, ConnectionEngine>();
        private static readonly object enginesLock = new object();

        /// <summary>
        /// The engine the UI shows: the private vault's while the private view is current, else
        /// the data source's.
        /// </summary>
        public static ConnectionEngine CurrentUIEngine => PrivateConnectionManager.IsCurrent ? PrivateVaultEngine ?? DataSourceEngine : DataSourceEngine;

        /// <summary>
        /// The engine of the current data source; null when there is no data source.
        /// </summary>
        public static ConnectionEngine DataSourceEngine => Engine(ConnectionManager.DataSource);

        public static ConnectionEngine PrivateVaultEngine => GetPrivateVaultEngineFromDataSource(ConnectionManager.DataSource);

        /// <summary>
        /// The engine of the data source in its current vault, created on first use. An engine
        /// whose data source object has been collected or replaced (an edit saves a copy) is
        /// given this one.
        /// </summary>
        public static ConnectionEngine Engine(BaseConnectionDataSource dataSource)
        {
            if (dataSource == null)
            {
                return null;
            }

            var key = dataSource.ID + "|" + dataSource.RepositoryID;
            lock (enginesLock)
            {
                if (engines.TryGetValue(key, out var engine))
                {
                    if (engine.DataSource != dataSource)
                    {
                        engine.SetDataSource(dataSource);
                    }

                    return engine;
                }

                engine = new ConnectionEngine(dataSource);
                engines.Add(key, engine);
                return engine;
            }
        }

        /// <summary>
        /// The engine of the data source's private vault (the one PrivateConnectionManager keeps
        /// for a signed-in user when the data source records none); null when it has none.
        /// </summary>
        public static ConnectionEngine GetPrivateVaultEngineFromDataSource(BaseConnectionDataSource dataSource)
        {
            return Engine(dataSource?.PrivateVaultDataSource ?? (SecurityManager.UserInfoID.HasValue ? PrivateConnectionManager.GetPrivateDataSource(dataSource) : null));
        }

        public static void SetSecurityProvider(ConnectionEngine engine, ISecurityProvider securityProvider)
        {
            if (engine != null)
            {
                engine.SecurityProvider = securityProvider;
            }
        }
    }
}
