/*
 * Registers the employee contact type by passing its localized name, the Employee enum value and
 * the employee icon to ContactTypeDescriptor. That base class handles identifiers and type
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
    public class ContactTypeEmployeeDescriptor: ContactTypeDescriptor
    {
        public ContactTypeEmployeeDescriptor()
            : base(BusinessResources.ContactConnectionType_Employee, ContactConnectionType.Employee, SvgNames.Employee)
        {

        }
    }
}
