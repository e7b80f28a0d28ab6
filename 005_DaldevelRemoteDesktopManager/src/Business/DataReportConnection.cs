using System;
using System.Collections.Generic;
using Daldevel.RemoteDesktopManager.Business.Connections;
using Daldevel.RemoteDesktopManager.Business.Connections.Attributes;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Settings of data report entries, kept on the entry.
    /// </summary>
    public class DataReportConnection
    {
        public string ConnectionString { get; set; }

        public ConnectionStringDataProviderType DataProviderType { get; set; }

        public ConnectionStringDataSourceType DataSourceType { get; set; }

        public string Domain { get; set; }

        public string Host { get; set; }

        [SensitiveProperty(SensitivePropertyType.Password)]
        public string Password { get; set; }

        public string UserName { get; set; }

        public DataConnectionString ToDataConnectionString()
        {
            return new DataConnectionString
            {
                ConnectionString = ConnectionString,
                DataProviderType = DataProviderType,
                DataSourceType = DataSourceType
            };
        }

        public void SetConnectionString(DataConnectionString connectionString)
        {
            if (connectionString == null)
            {
                return;
            }

            ConnectionString = connectionString.ConnectionString;
            DataProviderType = connectionString.DataProviderType;
            DataSourceType = connectionString.DataSourceType;
        }
    }
}
