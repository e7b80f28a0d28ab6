/*
 * Exposes SessionToolTypeService.Descriptors as a read-only static property whose value is fetched
 * from the service on every read.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;

namespace Daldevel.RemoteDesktopManager.Managers
{
    static class SessionToolTypeManager
    {
        internal static SessionToolConnectionTypeDescriptor[] Descriptors
        {
            get
            {
                return SessionToolTypeService.Descriptors;
            }
        }
    }
}
