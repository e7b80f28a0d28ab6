/*
 * Describes the image document type, with the image filter and a .png default extension.
 */
using Daldevel.RemoteDesktopManager.Business.Connectors;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Kernel;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class ImageDocumentTypeDescriptor: DocumentTypeDescriptor
    {
        public ImageDocumentTypeDescriptor()
            : base(BusinessResources.DocumentConnectionType_Image, DocumentConnectionType.Image, SvgNames.Image)
        {
            // External support repeats the base default, and embedded support is added. All three
            // support flags, view, external and embedded, end up on.
            SupportExternal = true;
            SupportEmbedded = true;
            Filter = FilterConsts.IMAGE_FILTER;
        }

        public override string DefaultExtension
        {
            get
            {
                return ".png";
            }
        }
    }
}
