/*
 * Exposes DocumentTypeService.Descriptors through a read-only static property that is read on
 * every access.
 */
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
    static class DocumentTypeManager
    {
        internal static DocumentTypeDescriptor[] Descriptors
        {
            get { return DocumentTypeService.Descriptors; }
        }
    }
}
