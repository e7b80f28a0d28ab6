/*
 * Intermediate base for office-style document types. It forwards the name, enum value and icon
 * unchanged, turns embedded support on and returns an empty default extension. The shown
 * subclasses set their own filters.
 */
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Kernel;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class OfficeDocumentTypeDescriptor: DocumentTypeDescriptor
    {
        public OfficeDocumentTypeDescriptor(string name, DocumentConnectionType connectionType, string svgName)
            : base(name, connectionType, svgName)
        {
            SupportEmbedded = true;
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
