using System;
using System.Collections.Generic;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// How much of a data source is used: entries, users, attachments.
    /// </summary>
    public class DataSourceUsage
    {
        public DataSourceUsage Connection { get; set; }

        public DataSourceUsage Connections { get; set; }

        public DataSourceUsage Database { get; set; }

        public DataSourceUsage Databases { get; set; }

        public DataSourceUsage Enterprise { get; set; }

        public DataSourceUsage File { get; set; }

        public DataSource Full { get; set; }

        public DataSourceUsage Normal { get; set; }

        public DataSourceUsage OnlyFavorites { get; set; }

        public DataSourceUsage Personal { get; set; }

        public DataSourceUsage ReadWrite { get; set; }

        public string Readable { get; set; }

        public DataSourceUsage Repository { get; set; }

        public DataSourceUsage Writable { get; set; }
    }
}
