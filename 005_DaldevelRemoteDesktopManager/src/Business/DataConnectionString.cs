namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// A database connection string with the provider and the kind of database it is for.
    /// </summary>
    public class DataConnectionString
    {
        public string ConnectionString { get; set; }

        public ConnectionStringDataProviderType DataProviderType { get; set; }

        public ConnectionStringDataSourceType DataSourceType { get; set; }
    }
}
