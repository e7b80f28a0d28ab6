/*
 * Exposes a data source's user name through a single read-only property.
 */
namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    public interface IDaldevelOnlineDriveConnectionDataSource
    {
        string UserName { get; }

    }
}
