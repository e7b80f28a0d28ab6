namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// Where the data source settings file is kept.
    /// </summary>
    public enum DataSourceLocation
    {
        AppData
    }
}
