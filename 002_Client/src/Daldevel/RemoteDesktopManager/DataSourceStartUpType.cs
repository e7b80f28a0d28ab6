namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// Which data source opens at start: the default one, or the one open last.
    /// </summary>
    public enum DataSourceStartUpType
    {
        Default,
        OpenLast,
        RemoteDataSource
    }
}
