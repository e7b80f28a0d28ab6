using System;
using System.Collections.Generic;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Business.Entities
{
    /// <summary>
    /// The information of an entry kept apart from it in the data source.
    /// </summary>
    public class ConnectionInfoEntity
    {
        public int? AttachmentCount { get; set; }

        public int? AttachmentPrivateCount { get; set; }

        public ConnectionType ConnectionType { get; set; }

        public string Data { get; set; }

        public string GroupMain { get; set; }

        public int? HandbookCount { get; set; }

        public Guid ID { get; set; }

        public IntelligentCacheAction IntelligentCacheAction { get; set; }

        public bool IsPrivate { get; set; }

        public ConnectionMetaDataEntity MetaData { get; set; }

        public Guid? RepositoryID { get; set; }

        public Guid SecurityGroup { get; set; }

        public int? TodoOpenCount { get; set; }
    }
}
