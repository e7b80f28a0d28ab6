/*
 * Describes the default contact type, which uses the generic contact icon instead of a
 * type-specific one and marks itself general.
 */
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Kernel;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class ContactTypeDefaultDescriptor : ContactTypeDescriptor
    {
        public ContactTypeDefaultDescriptor()
            : base(BusinessResources.ContactConnectionType_Default, ContactConnectionType.Default, SvgNames.Contact)
        {
            // This runs after the base constructor, so it overrides any IsGeneral value set there.
            this.IsGeneral = true;
        }
    }
}
