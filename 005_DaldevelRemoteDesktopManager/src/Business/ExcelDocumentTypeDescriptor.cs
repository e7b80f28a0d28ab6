/*
 * Describes a deprecated office document type. OfficeDocumentTypeDescriptor supplies embedded
 * support and an empty default extension, and this class adds a literal display name, its enum
 * value, icon and filter.
 */
using Daldevel.RemoteDesktopManager.Business.Connectors;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Kernel;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class ExcelDocumentTypeDescriptor: OfficeDocumentTypeDescriptor
    {
        public ExcelDocumentTypeDescriptor()
            : base("Microsoft Excel", DocumentConnectionType.Excel, SvgNames.Excel)
        {
            Filter = FilterConsts.EXCEL_FILTER;
            IsDeprecated = true;
        }
    }
}
