/*
 * Describes the general document type. It uses the Default enum value and the generic document
 * icon, keeps the base all-files filter and has an empty default extension.
 */
using Daldevel.RemoteDesktopManager.Business.Connectors;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Kernel;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class DefaultDocumentTypeDescriptor: DocumentTypeDescriptor
    {
        public DefaultDocumentTypeDescriptor()
        : base(BusinessResources.DocumentConnectionType_Default, DocumentConnectionType.Default, SvgNames.Document)
        {
            // Flags this type as general. Default is also the value ToConnectionDocumentType
            // returns for a null input.
            IsGeneral = true;
        }

        public override string DefaultExtension
        {
            get
            {
                return string.Empty;
            }
        }
    }

}
