/*
 * Describes the phonebook document type, using the Phonebook enum value with the PBK filter and a
 * .pbk default extension. It keeps the base support defaults, so view and external are on and
 * embedded stays off.
 */
using Daldevel.RemoteDesktopManager.Business.Connectors;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Kernel;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class PhonebookDocumentTypeDescriptor: DocumentTypeDescriptor
    {
        public PhonebookDocumentTypeDescriptor()
            : base(BusinessResources.DocumentConnectionType_PhoneBook, DocumentConnectionType.Phonebook, SvgNames.Phonebook)
        {
            Filter = FilterConsts.PBK_FILTER;
        }

        public override string DefaultExtension
        {
            get
            {
                return ".pbk";
            }
        }
    }

}
