using System;
using System.Linq;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// Sorts entries by what they are (session, credential, data entry, document, contact, group,
    /// synchronizer, play list, VPN, tool). With checkForTemplate, a template is not counted as one.
    /// </summary>
    public static class ConnectionDefinitionManager
    {
        private static readonly ConnectionType[] CredentialTypes =
        {
            ConnectionType.Credential, ConnectionType.CredentialEntry, ConnectionType.Credentials, ConnectionType.CredentialsEntry,
            ConnectionType.DynamicCredentials, ConnectionType.UtilCredentials, ConnectionType.PrivateCredential, ConnectionType.ManagedCredentials,
            ConnectionType.KerberosCredential, ConnectionType.PSCredentials, ConnectionType.CredentialResolver, ConnectionType.ExternalCredentialProvider
        };

        private static readonly ConnectionType[] GroupTypes =
        {
            ConnectionType.Group, ConnectionType.GroupConnection, ConnectionType.CredentialGroup, ConnectionType.SessionToolGroup, ConnectionType.RemoteDesktopGroup
        };

        private static readonly ConnectionType[] SyncTypes =
        {
            ConnectionType.Sync, ConnectionType.Synchronization, ConnectionType.Synchronizer, ConnectionType.MetaSync
        };

        private static readonly ConnectionType[] VPNTypes =
        {
            ConnectionType.VPN, ConnectionType.NetworkVPN, ConnectionType.SessionVPN, ConnectionType.VPNConnection
        };

        private static readonly ConnectionType[] SessionScriptToolTypes =
        {
            ConnectionType.SessionScript, ConnectionType.Script, ConnectionType.MacroScript
        };

        private static readonly ConnectionType[] ToolTypes =
        {
            ConnectionType.SessionTool, ConnectionType.Tool, ConnectionType.Tools, ConnectionType.PuttyTool, ConnectionType.ApplicationTool
        };

        private static readonly ConnectionType[] RootTypes =
        {
            ConnectionType.Root, ConnectionType.ConnectionRoot, ConnectionType.RootFavorite
        };

        /// <summary>
        /// The repository of the entries that are filed in no other one.
        /// </summary>
        public static Guid DefaultRepositoryID => Guid.Empty;

        public static BrowserExtensionMetaData GetBrowserExtensionMetaData(Connection connection)
        {
            return connection == null ? null : new BrowserExtensionMetaData
            {
                Url = GetUrl(connection),
                UserName = connection.HostUserName
            };
        }

        /// <summary>
        /// The credential entry an entry takes its credentials from (a data entry keeps it on its
        /// data entry settings).
        /// </summary>
        public static string GetCredentialConnectionId(Connection connection)
        {
            if (connection == null)
            {
                return null;
            }

            return connection.ConnectionType == ConnectionType.DataEntry ? connection.DataEntry.CredentialConnectionID : connection.CredentialConnectionID;
        }

        public static string GetHost(Connection connection)
        {
            return ConnectionTypeManager.GetHost(connection);
        }

        public static string GetUrl(Connection connection)
        {
            return ConnectionTypeManager.GetUrl(connection);
        }

        public static bool IsApplicationTool(Connection connection, bool checkForTemplate = false)
        {
            return IsOfTypes(connection, checkForTemplate, ConnectionType.ApplicationTool);
        }

        public static bool IsContactType(Connection connection, bool checkForTemplate = false)
        {
            return IsOfTypes(connection, checkForTemplate, ConnectionType.Contact);
        }

        public static bool IsCredentialType(Connection connection, bool checkForTemplate = false)
        {
            return IsOfTypes(connection, checkForTemplate, CredentialTypes);
        }

        public static bool IsDataEntryType(Connection connection, bool checkForTemplate = false)
        {
            return IsOfTypes(connection, checkForTemplate, ConnectionType.DataEntry);
        }

        public static bool IsDocumentType(Connection connection, bool checkForTemplate = false)
        {
            return IsOfTypes(connection, checkForTemplate, ConnectionType.Document);
        }

        public static bool IsGroupType(Connection connection, bool checkForTemplate = false)
        {
            return IsOfTypes(connection, checkForTemplate, GroupTypes);
        }

        public static bool IsPlaylistType(Connection connection, bool checkForTemplate = false)
        {
            return IsOfTypes(connection, checkForTemplate, ConnectionType.PlayList);
        }

        public static bool IsSessionScriptToolType(Connection connection, bool checkForTemplate = false)
        {
            return IsOfTypes(connection, checkForTemplate, SessionScriptToolTypes);
        }

        /// <summary>
        /// A session: an entry that is none of the other kinds. With checkForSwitchType, a shortcut
        /// (an entry that switches to another one) is not counted either.
        /// </summary>
        public static bool IsSessionType(Connection connection, bool checkForTemplate = false, bool checkForSwitchType = false)
        {
            if (connection == null || checkForTemplate && connection.IsTemplate || checkForSwitchType && connection.ConnectionType == ConnectionType.Shortcut)
            {
                return false;
            }

            return !IsCredentialType(connection) && !IsContactType(connection) && !IsDataEntryType(connection) && !IsDocumentType(connection)
                && !IsGroupType(connection) && !IsSyncType(connection) && !IsPlaylistType(connection) && !IsVPNType(connection)
                && !IsSessionScriptToolType(connection) && !ToolTypes.Contains(connection.ConnectionType) && !RootTypes.Contains(connection.ConnectionType);
        }

        public static bool IsSyncType(Connection connection, bool checkForTemplate = false)
        {
            return IsOfTypes(connection, checkForTemplate, SyncTypes);
        }

        public static bool IsVPNType(Connection connection, bool checkForTemplate = false)
        {
            return IsOfTypes(connection, checkForTemplate, VPNTypes);
        }

        private static bool IsOfTypes(Connection connection, bool checkForTemplate, params ConnectionType[] connectionTypes)
        {
            return connection != null && !(checkForTemplate && connection.IsTemplate) && connectionTypes.Contains(connection.ConnectionType);
        }
    }
}
