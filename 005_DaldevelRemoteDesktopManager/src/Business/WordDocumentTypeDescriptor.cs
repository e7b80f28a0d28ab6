/*
 * Describes a deprecated word-processing document type. OfficeDocumentTypeDescriptor supplies
 * embedded support and an empty default extension, and this class adds a literal name, enum value,
 * icon and filter.
 */
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Kernel;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class WordDocumentTypeDescriptor: OfficeDocumentTypeDescriptor
    {
        public WordDocumentTypeDescriptor()
            : base("Microsoft Word", DocumentConnectionType.Word, SvgNames.Word)
        {
            Filter = FilterConsts.WORD_FILTER;
            IsDeprecated = true;
        }
    }
}
