/*
 * Base descriptor for synchronizer entry types: it exposes the base class's untyped TypeValue as a
 * SyncConnectionType and derives the ID, name ID and type ID from it. Subclasses such as the EC2
 * descriptor override Sync, which here returns false, to fill a SyncConnectionResult.
 */
using System.Linq;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.Drawing;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class SyncTypeDescriptor : BaseConnectionTypeDescriptor, IConnectionTypeDescriptor
    {
        public SyncTypeDescriptor(string name, object connectionType, string svgName) 
            : base(name, connectionType, null, null, svgName) 
        {
        }

        public SyncConnectionType ConnectionType
        {
            get
            {
                return (SyncConnectionType)TypeValue;
            }
            protected set
            {
                TypeValue = value;
            }
        }

        public string ID
        {
            get
            {
                // The runtime class name, e.g. EC2SyncDescriptor for the EC2 subclass, not this
                // base class's name.
                return GetType().Name;
            }
        }

        public override ImagePaletteType ImagePaletteType => ImagePaletteType.Synchronizer;

        public override string[] Keywords
        {
            get
            {
                return new string[] { "synchronizer"};
            }
        }

        public override string NameID
        {
            get
            {
                return NameIDService.GetNameID(ConnectionType, SubType);
            }
        }

        public override string TypeID
        {
            get
            {
                return SyncTypeService.GetTypeID(ConnectionType, SubType);
            }
        }

        /// <summary>
        /// A null value maps to the enum's zero value; anything else is unboxed directly, which
        /// throws InvalidCastException unless it is a boxed SyncConnectionType or its underlying
        /// integer type.
        /// </summary>
        public static SyncConnectionType ToSyncConnectionType(object connectionTypeValue)
        {
            if (connectionTypeValue == null)
            {
                return (SyncConnectionType)0;
            }
            return (SyncConnectionType)connectionTypeValue;
        }

        /// <summary>
        /// An empty source returns nothing, so entries with no creation source are never matched.
        /// The comparison ignores case, and any entry with a null CreationSource is skipped.
        /// </summary>
        public virtual Connection[] GetConnectionsFromCreationSource(string creationSource)
        {
            if (string.IsNullOrEmpty(creationSource))
            {
                return new Connection[] { };
            }

            // Only the current UI engine's connections are searched.
            return EngineCurrencyManager.CurrentUIEngine.ConnectionWithSubConnections.Where(connection => connection.CreationSource != null && connection.CreationSource.ToLowerInvariant() == creationSource.ToLowerInvariant()).ToArray();
        }

        public override bool IsOfType(object connectionType, string connectionSubType)
        {
            // The type must match exactly; subtypes compare with null treated as empty and case
            // ignored in the current culture, so null and an empty subtype are the same.
            return (ConnectionType == ToSyncConnectionType(connectionType) && string.Equals(StringUtils.NullToEmpty(SubType), StringUtils.NullToEmpty(connectionSubType), System.StringComparison.CurrentCultureIgnoreCase));
        }

        public bool IsOfType(SyncConnectionType connectionType, string connectionSubType)
        {
            return (ConnectionType == connectionType && string.Equals(StringUtils.NullToEmpty(SubType), StringUtils.NullToEmpty(connectionSubType), System.StringComparison.CurrentCultureIgnoreCase));
        }

        /// <summary>
        /// Base default reporting that nothing was synchronized; it never touches result.
        /// </summary>
        public virtual bool Sync(SyncConnectionResult result, Connection connection)
        {
            return false;
        }

        protected Connection CreateTemplate(Connection connection)
        {
            return TemplateService.CreateFromTemplate(connection.Sync.TemplateID);
        }

    }
}
