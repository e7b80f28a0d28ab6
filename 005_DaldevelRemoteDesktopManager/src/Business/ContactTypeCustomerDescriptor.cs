/*
 * Describes the customer contact type by giving ContactTypeDescriptor a localized name,
 * ContactConnectionType.Customer and the customer icon; unlike the default descriptor it does not
 * set IsGeneral.
 */
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class ContactTypeCustomerDescriptor : ContactTypeDescriptor
    {
        public ContactTypeCustomerDescriptor()
            : base(BusinessResources.ContactConnectionType_Customer, ContactConnectionType.Customer, SvgNames.Customer)
        {
            
        }
    }
}
