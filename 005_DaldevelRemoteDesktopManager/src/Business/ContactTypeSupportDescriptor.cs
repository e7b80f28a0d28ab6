/*
 * Registers the support contact type by passing its localized name, the Support enum value and the
 * support icon to ContactTypeDescriptor. That base class provides identifiers and type matching,
 * and this subclass adds no behavior.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Connectors;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;
using Daldevel.RemoteDesktopManager;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class ContactTypeSupportDescriptor: ContactTypeDescriptor
    {
        public ContactTypeSupportDescriptor()
            : base(BusinessResources.ContactConnectionType_Support, ContactConnectionType.Support, SvgNames.Support)
        {
        }
    }
}
