/*
 * Describes the plain text document type, with the text-file filter and a .txt default extension.
 */
using Daldevel.RemoteDesktopManager.Business.Connectors;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Kernel;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class TextPlainDocumentTypeDescriptor: DocumentTypeDescriptor
    {
        public TextPlainDocumentTypeDescriptor()
            : base(BusinessResources.DocumentConnectionType_TextPlain, DocumentConnectionType.TextPlain, SvgNames.Text)
        {
            Filter = FilterConsts.TEXT_FILE_FILTER;
            // External support repeats the base default, and embedded support is added, so view,
            // external and embedded are all on.
            SupportExternal = true;
            SupportEmbedded = true;
        }

        public override string DefaultExtension
        {
            get
            {
                return ".txt";
            }
        }

        /// <summary>
        /// Returns Text, the same category the base property gives.
        /// </summary>
        public override DocumentTypeCategory Category
        {
            get
            {
                return DocumentTypeCategory.Text;
            }
        }
    }

}
