/*
 * Service contract for sync types: it extends the generic IBaseConnectionTypeService with the
 * descriptor array, the sync connections, a descriptor lookup, and a type id for a type and
 * sub-type.
 */
namespace Daldevel.RemoteDesktopManager.Services
{
    using Daldevel.RemoteDesktopManager;
    using Daldevel.RemoteDesktopManager.Business;

    public interface ISyncTypeService : IBaseConnectionTypeService<SyncConnectionType, SyncTypeDescriptor>
    {
        SyncTypeDescriptor[] Descriptors { get; }

        Connection[] SyncConnections { get; }

        SyncTypeDescriptor Find(SyncConnectionType connectionType, string connectionSubType);

        string GetTypeID(SyncConnectionType connectionType, string connectionSubType);
    }
}
