/*
 * Describes a deprecated presentation document type built on OfficeDocumentTypeDescriptor, which
 * supplies embedded support and an empty default extension. This class adds a literal name, enum
 * value, icon, filter and the deprecated flag.
 */
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Kernel;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class PowerPointDocumentTypeDescriptor: OfficeDocumentTypeDescriptor
    {
        public PowerPointDocumentTypeDescriptor()
            : base("Microsoft PowerPoint", DocumentConnectionType.PowerPoint, SvgNames.PowerPoint)
        {
            Filter = FilterConsts.POWERPOINT_FILTER;
            IsDeprecated = true;
        }
    }
}
