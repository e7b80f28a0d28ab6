/*
 * Describes the data source configuration document type. It is stored under the RDD enum value
 * with the database icon, its own filter and a .rdd default extension. View and external support
 * come from the base defaults.
 */
using Daldevel.RemoteDesktopManager.Business.Connectors;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Services;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Kernel;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class RDDDocumentTypeDescriptor: DocumentTypeDescriptor
    {
        public RDDDocumentTypeDescriptor()
            : base(BusinessResources.DocumentConnectionType_DataSourceConfiguration, DocumentConnectionType.RDD, SvgNames.Database)
        {
            Filter = FilterConsts.RDD_FILTER;
        }

        public override string DefaultExtension
        {
            get
            {
                return ".rdd";
            }
        }
    }

}
