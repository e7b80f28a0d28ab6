/*
 * Shared base for contact entry types. Each subclass supplies a localized name, a
 * ContactConnectionType value and an icon. This class keeps the enum in the inherited TypeValue
 * and answers identity and type-matching questions from it.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Connectors;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Drawing;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Business
{
    public abstract class ContactTypeDescriptor : BaseConnectionTypeDescriptor
    {
        protected ContactTypeDescriptor(string name, ContactConnectionType connectionType, string svgName)
        : base(name, connectionType, null, null, svgName)
        {
        }

        public ContactConnectionType ConnectionType
        {
            // The cast back from TypeValue relies on only a ContactConnectionType being stored
            // there, which the constructor and this setter provide.
            get { return (ContactConnectionType)TypeValue; }
            protected set { TypeValue = value; }
        }

        public override ImagePaletteType ImagePaletteType
        {
            get { return ImagePaletteType.ContactConnectionType; }
        }

        public override string NameID
        {
            // Derived from the runtime class name, so the result depends on the concrete subclass.
            get { return GetType().Name.Replace("ContactConnectionType", string.Empty); }
        }

        public override string TypeID
        {
            get { return ContactTypeService.GetTypeID(ConnectionType, SubType); }
        }

        /// <summary>
        /// Null maps to Unknow. Any other value is unboxed, and a boxed value of an unrelated type
        /// throws InvalidCastException.
        /// </summary>
        public static ContactConnectionType ToContactConnectionType(object connectionTypeValue)
        {
            if (connectionTypeValue == null)
            {
                return ContactConnectionType.Unknow;
            }
            return (ContactConnectionType)connectionTypeValue;
        }

        public override bool IsOfType(object connectionType, string connectionSubType)
        {
            return IsOfType(ToContactConnectionType(connectionType), connectionSubType);
        }

        public bool IsOfType(ContactConnectionType connectionType, string connectionSubType)
        {
            // Sub-types compare case-insensitively, with null treated as empty. So null matches ""
            // and "abc" matches "ABC".
            return ConnectionType == connectionType && StringUtils.NullToEmpty(SubType).ToUpper() == StringUtils.NullToEmpty(connectionSubType).ToUpper();
        }

    }
}
