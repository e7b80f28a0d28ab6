/*
 * Base for document entry types. Subclasses pass a name, a DocumentConnectionType and an icon,
 * then adjust the file filter, the view, external and embedded support flags, and the default
 * extension. The enum sits in the inherited TypeValue and is read back through ConnectionType,
 * which NameID, TypeID and IsOfType build on. IsDocumentFile tests a path against Filter.
 */
using Daldevel.RemoteDesktopManager.Business.Connectors;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;
using Daldevel.RemoteDesktopManager;
using System.IO;
using System.Linq;
using Daldevel.Drawing;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Business
{
    using static Daldevel.RemoteDesktopManager.Kernel.Kernel;
    public abstract class DocumentTypeDescriptor: BaseConnectionTypeDescriptor
    {
        protected DocumentTypeDescriptor(string name, DocumentConnectionType connectionType, string svgName)
            : base(name, connectionType, null, null, svgName)
        {
            // These are the defaults every subclass starts from: view and external support on, all
            // files accepted. Subclass constructors run after this and may override them.
            SupportView = true;
            SupportExternal = true;
            Filter = FilterConsts.ALL_FILES_FILTER;
        }

        public virtual DocumentTypeCategory Category
        {
            get { return DocumentTypeCategory.Text; }
        }

        /// <summary>
        /// Each concrete type must state its extension; the shown types return an empty string when
        /// they have none.
        /// </summary>
        public abstract string DefaultExtension { get; }

        public DocumentConnectionType ConnectionType
        {
            get { return (DocumentConnectionType)TypeValue; }
            protected set { TypeValue = value; }
        }

        public string[] Filter { get; set; }

        /// <summary>
        /// Built from Name on each read, so it follows the localized name.
        /// </summary>
        public virtual string HelpDescription { get { return "This entry is used to define and configure a '" + Name + "' document entry."; } }

        public override ImagePaletteType ImagePaletteType
        {
            get { return ImagePaletteType.DocumentConnectionType; }
        }

        public override string NameID
        {
            get { return NameIDService.GetNameID(ConnectionType, SubType); }
        }

        public bool SupportEmbedded { get; protected set; }

        public bool SupportExternal { get; protected set; }

        public bool SupportView { get; protected set; }

        public override string TypeID
        {
            get { return DocumentTypeService.GetTypeID(ConnectionType, SubType); }
        }

        /// <summary>
        /// Null maps to Default. Any other value is unboxed, and a boxed value of an unrelated type
        /// throws InvalidCastException.
        /// </summary>
        public static DocumentConnectionType ToConnectionDocumentType(object connectionTypeValue)
        {
            if (connectionTypeValue == null)
            {
                return DocumentConnectionType.Default;
            }

            return (DocumentConnectionType)connectionTypeValue;
        }

        public virtual BaseConnector CreateConnector(Connection connection, OpenConnectionMode openConnectionMode)
        {
            // The connection and the open mode are not used; the connector is chosen from this
            // descriptor alone.
            return ConnectorFactory.ConnectorForConnectionTypeDescriptor(this, false);
        }

        public bool IsDocumentFile(string file)
        {
            if (string.IsNullOrEmpty(file))
            {
                return false;
            }

            string extension = Path.GetExtension(file);
            // Null or empty names were already rejected, so with a null Filter any named file is
            // accepted.
            if (Filter == null)
            {
                return true;
            }
            // Compares the extension, leading dot included, without regard to case. For example
            // "a.PDF" gives ".PDF", which matches an entry ".pdf". A name with no extension gives
            // "" and matches only an empty entry.
            return Filter.Any(s => s.ToLower().Equals(extension.ToLower()));
        }

        public override bool IsOfType(object connectionType, string connectionSubType)
        {
            return IsOfType(ToConnectionDocumentType(connectionType), connectionSubType);
        }

        public bool IsOfType(DocumentConnectionType connectionType, string connectionSubType)
        {
            // Requires equal enums and a case-insensitive sub-type match, with null treated as
            // empty.
            return ConnectionType == connectionType && StringUtils.NullToEmpty(SubType).ToUpper() == StringUtils.NullToEmpty(connectionSubType).ToUpper();
        }
    }
}
