namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// The .NET data provider of a database connection string.
    /// </summary>
    public enum ConnectionStringDataProviderType
    {
        MySql,
        MySqlData,
        Odbc,
        OleDB,
        Oracle,
        Sql,
        SystemDataSqlite,

        // Other names for the same values.
        OleDb = OleDB
    }
}
