/*
 * Result of choosing a Keeper entry: cancel flag and selected record.
 */
namespace Core
{
    using Daldevel.RemoteDesktopManager.Business;

    public interface ISelectKeeperEntry
    {
        bool Canceled { get; }

        KeeperRecord SelectedEntry { get; }
    }
}
