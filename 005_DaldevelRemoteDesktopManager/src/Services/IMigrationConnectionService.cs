/*
 * Service contract whose only member is a read-only array of MigrateConnectionAction values.
 */
namespace Daldevel.RemoteDesktopManager.Services
{
    using Daldevel.RemoteDesktopManager.Business;
    using Daldevel.RemoteDesktopManager.Managers;

    public interface IMigrationConnectionService : IService
    {
        MigrateConnectionAction[] Actions { get; }
    }
}
