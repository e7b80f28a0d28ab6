/*
 * Describes the company contact type: the ContactTypeDescriptor base receives its localized name,
 * ContactConnectionType.Company and the company icon, and nothing else is added.
 */
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class ContactTypeCompanyDescriptor : ContactTypeDescriptor
    {
        public ContactTypeCompanyDescriptor()
            : base(BusinessResources.ContactConnectionType_Company, ContactConnectionType.Company, SvgNames.Company)
        {
            
        }
    }
}
