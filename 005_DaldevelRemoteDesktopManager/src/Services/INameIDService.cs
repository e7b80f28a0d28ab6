/*
 * Service contract that maps a connection type enum plus a sub-type string to a name id string.
 */
namespace Daldevel.RemoteDesktopManager.Services
{
    using Daldevel.RemoteDesktopManager;

    public interface INameIDService : IService
    {
        /// <summary>
        /// The six overloads differ only in the enum type of the first argument, so the compiler
        /// picks the overload that matches the enum passed; every overload returns a string.
        /// </summary>
        string GetNameID(CredentialResolverConnectionType connectionType, string connectionSubType);

        string GetNameID(DocumentConnectionType connectionType, string connectionSubType);

        string GetNameID(GroupConnectionType connectionType, string connectionSubType);

        string GetNameID(DataEntryConnectionType connectionType, string connectionSubType);

        string GetNameID(ConnectionType connectionType, string connectionSubType);

        string GetNameID(SyncConnectionType connectionType, string connectionSubType);
    }
}
