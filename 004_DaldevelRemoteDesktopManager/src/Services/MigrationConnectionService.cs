/*
 * Exposes the available connection migration actions by returning
 * MigrationConnectionManager.Actions each time the property is read.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Services
{
    public class MigrationConnectionService : IMigrationConnectionService
    {
        public MigrateConnectionAction[] Actions => MigrationConnectionManager.Actions;

        public string ServiceName => "MigrationConnectionService";
    }
}
