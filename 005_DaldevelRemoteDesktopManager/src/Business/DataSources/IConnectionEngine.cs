namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    /// <summary>
    /// The engine that loads and caches a data source's entries, as the data source hands it on.
    /// </summary>
    public interface IConnectionEngine
    {
    }
}
