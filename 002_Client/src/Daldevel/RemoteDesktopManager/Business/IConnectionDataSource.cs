using Daldevel.RemoteDesktopManager.Business.DataSources;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// A data source as the security providers see it: the engine holding its entries.
    /// </summary>
    public interface IConnectionDataSource
    {
        IConnectionEngine Engine { get; }
    }
}
