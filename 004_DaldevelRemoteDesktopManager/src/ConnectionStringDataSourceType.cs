namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// The kind of database a connection string names.
    /// </summary>
    public enum ConnectionStringDataSourceType
    {
        Access,
        MariaDb,
        MySql,
        Odbc,
        Oracle,
        Redshift,
        Sql,
        SqlFile,
        SqlServer,
        Sqlite
    }
}
