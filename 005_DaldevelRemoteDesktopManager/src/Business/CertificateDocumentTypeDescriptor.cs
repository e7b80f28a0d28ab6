/*
 * Describes the certificate document entry type. It passes the localized name, the Certificate
 * enum value and the certificate icon to the shared document descriptor, then narrows which files
 * it accepts and gives them a .pfx default extension.
 */
using Daldevel.RemoteDesktopManager.Business.Connectors;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Kernel;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class CertificateDocumentTypeDescriptor: DocumentTypeDescriptor
    {
        public CertificateDocumentTypeDescriptor()
            : base(BusinessResources.DocumentConnectionType_Certificate, DocumentConnectionType.Certificate, SvgNames.Certificate)
        {
            // Replaces the all-files filter that the base constructor set with the certificate
            // filter.
            Filter = FilterConsts.CERTIFICATE_FILTER;
        }

        public override string DefaultExtension
        {
            get
            {
                return ".pfx";
            }
        }
    }
}
