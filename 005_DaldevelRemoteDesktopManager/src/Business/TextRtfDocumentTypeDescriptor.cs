/*
 * Describes the deprecated rich text document type. It uses the RTF filter, a .rtf default
 * extension and the TextFormat category instead of the base Text category.
 */
using Daldevel.RemoteDesktopManager.Business.Connectors;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Kernel;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class TextRtfDocumentTypeDescriptor: DocumentTypeDescriptor
    {
        public TextRtfDocumentTypeDescriptor()
            : base(BusinessResources.DocumentConnectionType_Text, DocumentConnectionType.Text, SvgNames.Text)
        {
            Filter = FilterConsts.RTF_FILTER;
            // External support is switched off and embedded support on, as for the HTML editor
            // type, while view support stays from the base.
            SupportExternal = false;
            SupportEmbedded = true;
            IsDeprecated = true;
        }

        public override DocumentTypeCategory Category
        {
            get { return DocumentTypeCategory.TextFormat; }
        }

        public override string DefaultExtension
        {
            get
            {
                return ".rtf";
            }
        }
    }

}
