/*
 * Exposes ContactTypeService.Descriptors as a read-only static property that is read from the
 * service on each access.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;

namespace Daldevel.RemoteDesktopManager.Managers
{
    static class ContactTypeManager
    {
        internal static ContactTypeDescriptor[] Descriptors
        {
            get
            {
                return ContactTypeService.Descriptors;
            }
        }
    }
}
