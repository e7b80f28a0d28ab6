/*
 * Read-only selection result: a canceled flag and the chosen RepositoryEntity.
 */
using Daldevel.RemoteDesktopManager.Business.Entities;

namespace Daldevel.RemoteDesktopManager.Services
{
    public interface ISelectRepositoryResult
    {
        bool Canceled { get; }

        RepositoryEntity Repository { get; }
    }
}
