/*
 * Maps a connection type and a subtype to a name identifier by forwarding to the static
 * NameIDManager. Each of the six overloads takes a different type enumeration. The compiler picks
 * the overload, and with it the matching NameIDManager overload, from the static type of the
 * argument.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Services
{
    public class NameIDService : INameIDService
    {
        /// <summary>
        /// The subtype string is passed on unchanged, so any handling of a null or empty subtype is
        /// left to NameIDManager.
        /// </summary>
        public string GetNameID(CredentialResolverConnectionType connectionType, string connectionSubType)
        {
            return NameIDManager.GetNameID(connectionType, connectionSubType);
        }

        public string GetNameID(DocumentConnectionType connectionType, string connectionSubType)
        {
            return NameIDManager.GetNameID(connectionType, connectionSubType);
        }

        public string GetNameID(GroupConnectionType connectionType, string connectionSubType)
        {
            return NameIDManager.GetNameID(connectionType, connectionSubType);
        }

        public string GetNameID(DataEntryConnectionType connectionType, string connectionSubType)
        {
            return NameIDManager.GetNameID(connectionType, connectionSubType);
        }

        public string GetNameID(ConnectionType connectionType, string connectionSubType)
        {
            return NameIDManager.GetNameID(connectionType, connectionSubType);
        }

        public string GetNameID(SyncConnectionType connectionType, string connectionSubType)
        {
            return NameIDManager.GetNameID(connectionType, connectionSubType);
        }

        public string ServiceName => "NameIDService";
    }
}
