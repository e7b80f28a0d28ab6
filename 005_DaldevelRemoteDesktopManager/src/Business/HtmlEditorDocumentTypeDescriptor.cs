/*
 * Describes the HTML editor document type, which uses the HTML filter and a .html default
 * extension.
 */
using Daldevel.RemoteDesktopManager.Business.Connectors;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Kernel;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class HtmlEditorDocumentTypeDescriptor: DocumentTypeDescriptor
    {
        public HtmlEditorDocumentTypeDescriptor()
        : base(BusinessResources.DocumentConnectionType_HtmlEditor, DocumentConnectionType.HtmlEditor, SvgNames.Text)
        {
            Filter = FilterConsts.HTML_FILTER;
            // Turns off the external support that the base constructor enabled and turns on
            // embedded support. Of the three support flags, view and embedded stay on.
            SupportExternal = false;
            SupportEmbedded = true;
        }

        public override string DefaultExtension
        {
            get
            {
                return ".html";
            }
        }
    }

}
