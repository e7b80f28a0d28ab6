/*
 * Takes a snapshot of an offline engine's state when it is constructed: its data source engine,
 * version bytes, private connections, cache IDs, and user overrides with their hashes. The values
 * are read once and cannot change afterwards, because every setter is private.
 */
using System;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public class OfflineRollback
    {
        public OfflineRollback(BaseOfflineEngine offlineEngine)
        {
            this.OfflineEngine = offlineEngine;

            // With a null engine only OfflineEngine is set, to null, and every other property
            // keeps its default of null.
            if (offlineEngine == null)
                return;

            this.Engine = offlineEngine.DataSource.Engine;
            this.Version = offlineEngine.Version;
            this.PrivateConnections = offlineEngine.PrivateConnections;
            // The vault cache IDs come from the engine's PrivateConnectionCacheID and
            // PrivateConnectionCacheIDOriginal.
            this.PrivateVaultCacheID = offlineEngine.PrivateConnectionCacheID;
            this.PrivateVaultCacheIDOriginal = offlineEngine.PrivateConnectionCacheIDOriginal;
            this.UserOverrides = offlineEngine.UserOverrides;
            this.UserOverridesHash = offlineEngine.UserOverridesHash;
            this.UserOverridesHashOriginal = offlineEngine.UserOverridesHashOriginal;
        }

        public ConnectionEngine Engine { get; private set; }
        public BaseOfflineEngine OfflineEngine { get; private set; }
        public string PrivateConnections { get; private set; }
        public string PrivateVaultCacheID { get; private set; }
        public string PrivateVaultCacheIDOriginal { get; private set; }
        public string UserOverrides { get; private set; }
        public string UserOverridesHash { get; private set; }
        public string UserOverridesHashOriginal { get; private set; }
        public Byte[] Version { get; private set; }
    }
}
