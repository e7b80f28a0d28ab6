namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The data source category values: Individual, Secure, Online, File, ....
    /// </summary>
    public enum DataSourceCategory
    {
        Individual,
        Secure,
        Online,
        File,
        Access,
        Database,
        Standard,
        Advanced,
        WaykDen,
        Document,
        Repository
    }
}
