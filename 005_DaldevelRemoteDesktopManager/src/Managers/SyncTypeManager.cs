/*
 * Exposes SyncTypeService.Descriptors as a read-only static property that is fetched from the
 * service on each read.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;

namespace Daldevel.RemoteDesktopManager.Managers
{
    static class SyncTypeManager
    {
        internal static SyncTypeDescriptor[] Descriptors
        {
            get
            {
                return SyncTypeService.Descriptors;
            }
        }
    }
}
