/*
 * Describes a deprecated note document type with a .one default extension.
 */
using Daldevel.RemoteDesktopManager.Business.Connectors;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Kernel;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class OneNoteDocumentTypeDescriptor: DocumentTypeDescriptor
    {
        public OneNoteDocumentTypeDescriptor()
            : base(BusinessResources.DocumentConnectionType_OneNote, DocumentConnectionType.OneNote, SvgNames.OneNote)
        {
            // Replaces the all-files filter from the base. The type keeps the base view and
            // external support and does not add embedded support.
            Filter = FilterConsts.ONENOTE_FILTER;
            IsDeprecated = true;
        }

        public override string DefaultExtension
        {
            get
            {
                return ".one";
            }
        }
    }
}
