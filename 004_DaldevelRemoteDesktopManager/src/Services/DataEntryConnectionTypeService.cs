/*
 * Passes data-entry connection work to the static DataEntryConnectionTypeManager: descriptor and
 * template lookup, building a connection from a template, host and credential reads, and Touch*
 * calls that hand a connection with a prompt, description or label to the manager. Instances hold
 * no fields. Host reads are overridden from BaseConnectionTypeService, while the base's other host
 * members, the setters among them, are not replaced here and keep the base behaviour.
 */
namespace Daldevel.RemoteDesktopManager.Services
{
    public class DataEntryConnectionTypeService : BaseConnectionTypeService<DataEntryConnectionType, RemoteDesktopManager.Business.DataEntryConnectionTypeDescriptor>, IDataEntryConnectionTypeService
    {
        public override RemoteDesktopManager.Business.IConnectionTypeDescriptor[] Descriptors => RemoteDesktopManager.Managers.DataEntryConnectionTypeManager.Descriptors;

        public override string ServiceName => "DataEntryConnectionTypeService";

        /// <summary>
        /// Read from the manager on every access; CreateConnection below takes one of these
        /// templates and returns the manager's new connection without altering it.
        /// </summary>
        public RemoteDesktopManager.Business.DataEntryTemplate[] Templates => RemoteDesktopManager.Managers.DataEntryConnectionTypeManager.Templates;

        public RemoteDesktopManager.Business.Connection CreateConnection(RemoteDesktopManager.Business.DataEntryTemplate dataEntryTemplate)
        {
            return RemoteDesktopManager.Managers.DataEntryConnectionTypeManager.CreateConnection(dataEntryTemplate);
        }

        public override RemoteDesktopManager.Business.DataEntryConnectionTypeDescriptor Find(DataEntryConnectionType connectionType, string connectionSubType)
        {
            return RemoteDesktopManager.Managers.DataEntryConnectionTypeManager.Find(connectionType, connectionSubType);
        }

        /// <summary>
        /// The display mode is mapped by the manager; the input is not checked here.
        /// </summary>
        public ConnectionDisplayMode GetDataEntryDisplayMode(ConnectionDisplayMode displayMode)
        {
            return RemoteDesktopManager.Managers.DataEntryConnectionTypeManager.GetDataEntryDisplayMode(displayMode);
        }

        /// <summary>
        /// Returns the manager's array of clipboard custom actions for the connection as it comes.
        /// </summary>
        public RemoteDesktopManager.Business.ConnectionCustomAction[] GetEnabledClipboardCustomAction(RemoteDesktopManager.Business.Connection connection)
        {
            return RemoteDesktopManager.Managers.DataEntryConnectionTypeManager.GetEnabledClipboardCustomAction(connection);
        }

        /// <summary>
        /// Unlike the GetHost in ConnectionTypeService, no resolve argument is sent; this manager
        /// call takes only the connection.
        /// </summary>
        public override string GetHost(RemoteDesktopManager.Business.Connection connection)
        {
            return RemoteDesktopManager.Managers.DataEntryConnectionTypeManager.GetHost(connection);
        }

        /// <summary>
        /// The resolving flag belongs to the override signature but is not passed on, so
        /// GetHostDomain(c, false) and GetHostDomain(c, true) make the same manager call;
        /// GetHostPassword and GetHostUserName behave the same way.
        /// </summary>
        public override string GetHostDomain(RemoteDesktopManager.Business.Connection connection, bool resolving = true)
        {
            return RemoteDesktopManager.Managers.DataEntryConnectionTypeManager.GetHostDomain(connection);
        }

        public override string GetHostPassword(RemoteDesktopManager.Business.Connection connection, bool resolving = true)
        {
            return RemoteDesktopManager.Managers.DataEntryConnectionTypeManager.GetHostPassword(connection);
        }

        /// <summary>
        /// The port comes straight from the manager; this class has no separate default-port
        /// lookup.
        /// </summary>
        public override int GetHostPort(RemoteDesktopManager.Business.Connection connection)
        {
            return RemoteDesktopManager.Managers.DataEntryConnectionTypeManager.GetHostPort(connection);
        }

        public override string GetHostUserName(RemoteDesktopManager.Business.Connection connection, bool resolving = true)
        {
            return RemoteDesktopManager.Managers.DataEntryConnectionTypeManager.GetHostUserName(connection);
        }

        public override string GetHostWithPort(RemoteDesktopManager.Business.Connection connection)
        {
            return RemoteDesktopManager.Managers.DataEntryConnectionTypeManager.GetHostWithPort(connection);
        }

        /// <summary>
        /// The type ID string is produced entirely by the manager from the data-entry type and
        /// subtype.
        /// </summary>
        public string GetTypeID(DataEntryConnectionType connectionType, string connectionSubType)
        {
            return RemoteDesktopManager.Managers.DataEntryConnectionTypeManager.GetTypeID(connectionType, connectionSubType);
        }

        /// <summary>
        /// Forwards the connection and its OpenSessionComment unchanged, adding no work of its own.
        /// </summary>
        public void SuppliedLoginCredentials(RemoteDesktopManager.Business.Connection connection, RemoteDesktopManager.Business.OpenSessionComment comment)
        {
            RemoteDesktopManager.Managers.DataEntryConnectionTypeManager.SuppliedLoginCredentials(connection, comment);
        }

        /// <summary>
        /// The Touch* methods share one shape: each passes its connection plus a prompt,
        /// description or label straight to the matching manager method and returns nothing, so
        /// whatever they do happens in the manager.
        /// </summary>
        public void TouchCopyConnectionString(RemoteDesktopManager.Business.Connection connection, RemoteDesktopManager.Business.OpenSessionComment prompt)
        {
            RemoteDesktopManager.Managers.DataEntryConnectionTypeManager.TouchCopyConnectionString(connection, prompt);
        }

        /// <summary>
        /// Here the second argument is a custom data label string instead of an OpenSessionComment.
        /// </summary>
        public void TouchCopyCustomData(RemoteDesktopManager.Business.Connection connection, string customDataLabel)
        {
            RemoteDesktopManager.Managers.DataEntryConnectionTypeManager.TouchCopyCustomData(connection, customDataLabel);
        }

        /// <summary>
        /// The domain, password and user name variants take both a prompt and a description string,
        /// forwarded in the same order.
        /// </summary>
        public void TouchCopyDomain(RemoteDesktopManager.Business.Connection connection, RemoteDesktopManager.Business.OpenSessionComment prompt, string description)
        {
            RemoteDesktopManager.Managers.DataEntryConnectionTypeManager.TouchCopyDomain(connection, prompt, description);
        }

        public void TouchCopyPassword(RemoteDesktopManager.Business.Connection connection, RemoteDesktopManager.Business.OpenSessionComment prompt, string description)
        {
            RemoteDesktopManager.Managers.DataEntryConnectionTypeManager.TouchCopyPassword(connection, prompt, description);
        }

        public void TouchCopyUserName(RemoteDesktopManager.Business.Connection connection, RemoteDesktopManager.Business.OpenSessionComment prompt, string description)
        {
            RemoteDesktopManager.Managers.DataEntryConnectionTypeManager.TouchCopyUserName(connection, prompt, description);
        }

        /// <summary>
        /// The credential entry comes first and the connection it served second, and the manager
        /// receives them in that order with the destination; both are Connection, so the compiler
        /// would not catch a call site that swaps them.
        /// </summary>
        public void TouchCredentialUsed(RemoteDesktopManager.Business.Connection credential, RemoteDesktopManager.Business.Connection connection, CredentialRepositoryDestination destination)
        {
            RemoteDesktopManager.Managers.DataEntryConnectionTypeManager.TouchCredentialUsed(credential, connection, destination);
        }

        public void TouchExecuteTypingMacro(RemoteDesktopManager.Business.Connection connection, RemoteDesktopManager.Business.OpenSessionComment prompt)
        {
            RemoteDesktopManager.Managers.DataEntryConnectionTypeManager.TouchExecuteTypingMacro(connection, prompt);
        }

        public void TouchLoginCredentials(RemoteDesktopManager.Business.Connection connection, RemoteDesktopManager.Business.OpenSessionComment prompt)
        {
            RemoteDesktopManager.Managers.DataEntryConnectionTypeManager.TouchLoginCredentials(connection, prompt);
        }

        /// <summary>
        /// Takes only the prompt with no description, like TouchLoginCredentials and
        /// TouchExecuteTypingMacro above.
        /// </summary>
        public void TouchViewPassword(RemoteDesktopManager.Business.Connection connection, RemoteDesktopManager.Business.OpenSessionComment prompt)
        {
            RemoteDesktopManager.Managers.DataEntryConnectionTypeManager.TouchViewPassword(connection, prompt);
        }
    }
}
