/*
 * Declares the HTML document type with its display name, icon and HTML file filter, and gives
 * .html as its default extension.
 */
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class HtmlDocumentTypeDescriptor : DocumentTypeDescriptor
    {
        public HtmlDocumentTypeDescriptor()
            : base(BusinessResources.DocumentConnectionType_Html, DocumentConnectionType.Html, SvgNames.Html)
        {
            this.Filter = FilterConsts.HTML_FILTER;
        }

        public override string DefaultExtension => ".html";
    }
}
