using System;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// The name ID of an entry type: its family, the type name and the sub type, e.g. "VPN" +
    /// "OpenVPN" + "" gives "VPNOpenVPN" (as SessionToolTypeManager.GetNameID does for macros).
    /// </summary>
    public static class NameIDManager
    {
        public static string GetNameID(ConnectionType connectionType, string connectionSubType)
        {
            return Compose(string.Empty, connectionType, connectionSubType);
        }

        public static string GetNameID(CredentialResolverConnectionType connectionType, string connectionSubType)
        {
            return Compose("Credential", connectionType, connectionSubType);
        }

        public static string GetNameID(DataEntryConnectionType connectionType, string connectionSubType)
        {
            return Compose("DataEntry", connectionType, connectionSubType);
        }

        public static string GetNameID(DocumentConnectionType connectionType, string connectionSubType)
        {
            return Compose("Document", connectionType, connectionSubType);
        }

        public static string GetNameID(GroupConnectionType connectionType, string connectionSubType)
        {
            return Compose("Group", connectionType, connectionSubType);
        }

        public static string GetNameID(SyncConnectionType connectionType, string connectionSubType)
        {
            return Compose("Sync", connectionType, connectionSubType);
        }

        public static string GetNameID(VPNApplication application, string subType)
        {
            return Compose("VPN", application, subType);
        }

        private static string Compose(string family, Enum type, string subType)
        {
            return family + type + subType;
        }
    }
}
