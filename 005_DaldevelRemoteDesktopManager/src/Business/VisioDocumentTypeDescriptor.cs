/*
 * Describes a deprecated diagram document type with a .vsdx default extension. It derives directly
 * from DocumentTypeDescriptor, so it sets embedded support itself rather than through
 * OfficeDocumentTypeDescriptor.
 */
using Daldevel.RemoteDesktopManager.Business.Connectors;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Kernel;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class VisioDocumentTypeDescriptor: DocumentTypeDescriptor
    {
        public VisioDocumentTypeDescriptor()
            : base(BusinessResources.DocumentConnectionType_Visio, DocumentConnectionType.Visio, SvgNames.Visio)
        {
            SupportEmbedded = true;
            Filter = FilterConsts.VISIO_FILTER;
            IsDeprecated = true;
        }

        public override string DefaultExtension
        {
            get
            {
                return ".vsdx";
            }
        }
    }

}
