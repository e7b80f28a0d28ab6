namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    /// <summary>
    /// A database data source whose schema a DatabaseUpdater brings up to date.
    /// </summary>
    public interface IDatabaseUpdater
    {
    }
}
