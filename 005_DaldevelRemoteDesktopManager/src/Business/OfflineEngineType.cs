namespace Daldevel.RemoteDesktopManager.Business
{
    public enum OfflineEngineType
    {
        None,
        AlwaysCrypto,
        Db4O,
        FileSystem,
        RemoteDesktopManagerLocalCache,
        OpenMcdf,
        Sqlite,
        Binary
    }
}
