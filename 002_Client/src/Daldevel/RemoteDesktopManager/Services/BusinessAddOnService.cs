/*
 * Maps a sub-connection type name to add-on information by passing it to AddOnManager and
 * ConnectionTypeManager.
 */
using Daldevel.RemoteDesktopManager.Managers;
using RemoteDesktopManager.AddOn;

namespace Daldevel.RemoteDesktopManager.Services
{
    public class BusinessAddOnService : IBusinessAddOnService
    {
        public virtual string AddOnName(string subConnectionType)
        {
            return AddOnManager.AddOnName(subConnectionType);
        }

        public IAddOnDescriptor Find(string subConnectionType)
        {
            // The `as` cast gives null when no sub-connection type is registered under this name,
            // or when the type found is not an IAddOnDescriptor.
            return ConnectionTypeManager.Find(ConnectionType.SubConnection, subConnectionType) as IAddOnDescriptor;
        }
    }
}
