/*
 * Describes the PDF document type, with the PDF filter and a .pdf default extension.
 */
using Daldevel.RemoteDesktopManager.Business.Connectors;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Kernel;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class PDFDocumentTypeDescriptor: DocumentTypeDescriptor
    {
        public PDFDocumentTypeDescriptor()
            : base(BusinessResources.DocumentConnectionType_PDF, DocumentConnectionType.PDF, SvgNames.PDF)
        {
            Filter = FilterConsts.PDF_FILTER;
            // Embedded support joins the view and external support that the base constructor
            // turned on.
            SupportEmbedded = true;
        }

        public override string DefaultExtension
        {
            get
            {
                return ".pdf";
            }
        }
    }
}
