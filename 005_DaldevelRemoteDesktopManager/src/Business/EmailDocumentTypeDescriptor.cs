/*
 * Declares the e-mail document type with its display name, icon and e-mail file filter, and gives
 * .msg as its default extension.
 */
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class EmailDocumentTypeDescriptor : DocumentTypeDescriptor
    {
        public EmailDocumentTypeDescriptor()
            : base(BusinessResources.DocumentConnectionType_Email, DocumentConnectionType.Email, SvgNames.Email)
        {
            this.Filter = FilterConsts.EMAIL_FILTER;
        }

        public override string DefaultExtension => ".msg";
    }
}
