namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The edition of a server data source.
    /// </summary>
    public enum DVLSEdition
    {
        Standard,
        Enterprise
    }
}
