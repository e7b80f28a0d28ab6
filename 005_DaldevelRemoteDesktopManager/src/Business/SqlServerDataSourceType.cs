namespace Daldevel.RemoteDesktopManager.Business
{
    public enum SqlServerDataSourceType
    {
        SqlServer,
        AzureSql,
        Azure,
        AzureSqlDatabase,
        Normal
    }
}
