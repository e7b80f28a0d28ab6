namespace Daldevel.RemoteDesktopManager.Business
{
    public enum SqlServerDataSourceType
    {
        SqlServer,
        AzureSql,
        Azure,
        AzureSqlDatabase = AzureSql,
        Normal = SqlServer
    }
}
