using System;
using System.Collections.Generic;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Business.Entities
{
    /// <summary>
    /// The settings of a data source as they are stored.
    /// </summary>
    public class DataSourceSettingsEntity
    {
        public bool AllowOfflineMode { get; set; }

        public string ConnectionCacheID { get; set; }

        public ConnectionInfoEntity[] Connections { get; set; }

        public bool IncludeConnections { get; set; }

        public string IntelligentCacheID { get; set; }

        public bool IsConnectionCached { get; set; }

        public int OfflineModeExpiration { get; set; }

        public RepositoryEntity Repository { get; set; }

        public string RepositoryID { get; set; }

        public string Settings { get; set; }

        public byte[] Version { get; set; }
    }
}
