/*
 * Read-only selection result: a canceled flag plus the ids and names of the chosen account and
 * resource.
 */
namespace Daldevel.RemoteDesktopManager.Services
{
    public interface ISelectPMProEntry
    {
        string AccountID { get; }

        string AccountName { get; }

        bool Canceled { get; }

        string ResourceID { get; }

        string ResourceName { get; }
    }
}
