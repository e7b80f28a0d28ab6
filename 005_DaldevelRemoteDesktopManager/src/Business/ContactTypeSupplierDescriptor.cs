/*
 * Registers the supplier contact type by passing its localized name, the Supplier enum value and
 * the supplier icon to ContactTypeDescriptor. That base class handles identifiers and type
 * matching, and this subclass adds no behavior.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Connectors;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;
using Daldevel.RemoteDesktopManager;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class ContactTypeSupplierDescriptor: ContactTypeDescriptor
    {
        public ContactTypeSupplierDescriptor()
            : base(BusinessResources.ContactConnectionType_Supplier, ContactConnectionType.Supplier, SvgNames.Supplier)
        {
        }
    }
}
