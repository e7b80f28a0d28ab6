/*
 * Sync type service that forwards descriptor lookup, type ID building and the list of sync
 * connections to SyncTypeManager.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Services
{
    public class SyncTypeService : ISyncTypeService
    {
        public IConnectionTypeDescriptor[] Descriptors => SyncTypeManager.Descriptors;

        /// <summary>
        /// The typed Descriptors views cast the same array rather than copying it, so the cast
        /// succeeds only when the manager's array was created as SyncTypeDescriptor[] or a derived
        /// array type, and otherwise throws InvalidCastException on access.
        /// </summary>
        SyncTypeDescriptor[] IBaseConnectionTypeService<SyncConnectionType, SyncTypeDescriptor>.Descriptors => (SyncTypeDescriptor[])Descriptors;

        SyncTypeDescriptor[] ISyncTypeService.Descriptors => (SyncTypeDescriptor[])Descriptors;

        public Connection[] SyncConnections => SyncTypeManager.SyncConnections;

        public string ServiceName => "ContactTypeService";

        public SyncTypeDescriptor Find(SyncConnectionType connectionType, string connectionSubType)
        {
            return SyncTypeManager.Find(connectionType, connectionSubType);
        }

        public string GetTypeID(SyncConnectionType connectionType, string connectionSubType)
        {
            return SyncTypeManager.GetTypeID(connectionType, connectionSubType);
        }
    }
}
