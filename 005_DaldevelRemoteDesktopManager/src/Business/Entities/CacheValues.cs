using System;
using System.Collections.Generic;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Business.Entities
{
    /// <summary>
    /// Values cached for a data source.
    /// </summary>
    public class CacheValues
    {
        public string ConnectionCacheID { get; set; }

        public string IntelligentCacheID { get; set; }

        public byte[] Version { get; set; }
    }
}
