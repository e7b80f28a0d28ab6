/*
 * Specializes the base type service for data entry types. It adds Touch methods that return
 * nothing, each taking the Connection acted upon, and most of them also take an
 * OpenSessionComment.
 */
using System.Security;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IDataEntryConnectionTypeService : IBaseConnectionTypeService<DataEntryConnectionType, DataEntryConnectionTypeDescriptor>
    {
        /// <summary>
        /// Takes and returns a ConnectionDisplayMode, so the data entry mode is derived from the
        /// general mode passed in.
        /// </summary>
        ConnectionDisplayMode GetDataEntryDisplayMode(ConnectionDisplayMode displayMode);
        /// <summary>
        /// Returns an array of custom actions for one connection, which may hold zero or more
        /// entries.
        /// </summary>
        ConnectionCustomAction[] GetEnabledClipboardCustomAction(Connection connection);
        string GetTypeID(DataEntryConnectionType connectionType, string connectionSubType);
        void SuppliedLoginCredentials(Connection connection, OpenSessionComment comment);
        void TouchCopyConnectionString(Connection connection, OpenSessionComment prompt);
        /// <summary>
        /// Takes a custom data label string instead of an OpenSessionComment.
        /// </summary>
        void TouchCopyCustomData(Connection connection, string customDataLabel);
        /// <summary>
        /// The copy methods for domain, password and user name take both the prompt comment and a
        /// description string.
        /// </summary>
        void TouchCopyDomain(Connection connection, OpenSessionComment prompt, string description);
        void TouchCopyPassword(Connection connection, OpenSessionComment prompt, string description);
        void TouchCopyUserName(Connection connection, OpenSessionComment prompt, string description);
        /// <summary>
        /// Takes two Connection objects, the credential used and the connection it served, plus a
        /// repository destination, and no comment.
        /// </summary>
        void TouchCredentialUsed(Connection credential, Connection connection, CredentialRepositoryDestination destination);
        void TouchExecuteTypingMacro(Connection connection, OpenSessionComment prompt);
        void TouchLoginCredentials(Connection connection, OpenSessionComment prompt);
        void TouchViewPassword(Connection connection, OpenSessionComment prompt);
    }
}
