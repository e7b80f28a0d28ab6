/*
 * Declares connection-type handling as an extension of the generic base type service, closed over
 * ConnectionType and ConnectionTypeDescriptor. It resolves a Connection to its descriptor, type
 * ID, name or root type, and offers Get and Set pairs for host, port, URL, domain, user name and
 * password. Capability queries are split by input. Some take a Connection. Most take a
 * ConnectionType plus a sub-type string, so they can be answered from the type alone, without a
 * Connection object.
 */
using System.Security;
using Daldevel.RemoteDesktopManager.Business;
using RemoteDesktopManager.AddOn;

namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IConnectionTypeService : IBaseConnectionTypeService<ConnectionType, ConnectionTypeDescriptor>
    {
        /// <summary>
        /// Takes only the connection and returns nothing, so whatever it does shows up as a side
        /// effect.
        /// </summary>
        void AfterConnect(Connection connection);
        /// <summary>
        /// Callers get the base override type for a type and sub-type pair, not a specific
        /// subclass.
        /// </summary>
        BaseConnectionOverride CreateConnectionOverride(ConnectionType connectionType, string connectionSubType);
        /// <summary>
        /// Returns the concrete ConnectionTypeDescriptor, while GetDescriptor below returns the
        /// wider BaseConnectionTypeDescriptor for the same input.
        /// </summary>
        ConnectionTypeDescriptor Find(Connection connection);
        ConnectionRootType GetConnectionRootType(Connection connection);
        string GetDefaultOS(ConnectionType connectionType, string connectionSubType);
        int GetDefaultPort(Connection connection);
        BaseConnectionTypeDescriptor GetDescriptor(Connection connection);
        /// <summary>
        /// Returns an array of the descriptor interface for one type, so a single type can map to
        /// several descriptors.
        /// </summary>
        IConnectionTypeDescriptor[] GetDescriptors(ConnectionType type);
        string GetHost(Connection connection);
        /// <summary>
        /// Resolving defaults to true, so callers that omit it get the resolving path. Pass false
        /// to skip it. GetHostPassword and GetHostUserName follow the same rule.
        /// </summary>
        string GetHostDomain(Connection connection, bool resolving = true);
        string GetHostExtended(Connection connection);
        string GetHostFull(Connection connection);
        bool GetHostHasPromptForCredentials(Connection connection);
        string GetHostPassword(Connection connection, bool resolving = true);
        int GetHostPort(Connection connection);
        string GetHostUrl(Connection connection);
        string GetHostUrlMain(Connection connection);
        string GetHostUserName(Connection connection, bool resolving = true);
        /// <summary>
        /// Combines host and port into one string. The matching SetHostWithPort below also takes
        /// that single string rather than a separate port.
        /// </summary>
        string GetHostWithPort(Connection connection);
        string GetParameterValue(Connection connection);
        string GetTypeID(Connection connection);
        /// <summary>
        /// Lets the type ID be computed from a type and sub-type pair when no Connection exists.
        /// </summary>
        string GetTypeID(ConnectionType connectionType, string connectionSubType);
        string GetTypeName(Connection connection);
        bool IsOfType(Connection connection, IConnectionTypeDescriptor type);
        /// <summary>
        /// This overload takes the ConnectionType explicitly instead of reading it from the
        /// connection.
        /// </summary>
        bool IsOfType(ConnectionType connectionType, Connection connection, IConnectionTypeDescriptor type);
        bool IsSupported(Connection connection);
        bool IsSupported(ConnectionType type, string subType);
        void SetHost(Connection connection, string host);
        void SetHostDomain(Connection connection, string domain);
        void SetHostFull(Connection connection, string host);
        /// <summary>
        /// Both password setters return a bool. This one takes a plain string, and the next
        /// overload takes a SecureString.
        /// </summary>
        bool SetHostPassword(Connection connection, string password);
        bool SetHostPassword(Connection connection, SecureString password);
        void SetHostPort(Connection connection, int port);
        void SetHostUrl(Connection connection, string url);
        void SetHostUserName(Connection connection, string userName);
        void SetHostWithPort(Connection connection, string host);
        bool SupportBatchEdit(ConnectionType connectionType, string connectionSubType);
        bool SupportConnectionString(Connection connection);
        bool SupportConsole(ConnectionType connectionType, string connectionSubType);
        bool SupportEmbedded(Connection connection);
        /// <summary>
        /// The external and embedded checks on a type also take an int subMode, so the answer can
        /// differ within one sub-type.
        /// </summary>
        bool SupportEmbedded(ConnectionType connectionType, string connectionSubType, int subMode);
        bool SupportExternal(Connection connection);
        bool SupportExternal(ConnectionType connectionType, string connectionSubType, int subMode);
        bool SupportFullScreen(ConnectionType connectionType, string connectionSubType);
        /// <summary>
        /// Returns a ConnectionLogCloseMode rather than a bool. The embedded and external variants
        /// are queried separately.
        /// </summary>
        ConnectionLogCloseMode SupportLogCloseEmbedded(ConnectionType connectionType, string connectionSubType);
        ConnectionLogCloseMode SupportLogCloseExternal(ConnectionType connectionType, string connectionSubType);
        bool SupportLogOff(ConnectionType connectionType, string connectionSubType);
        bool SupportNoConsole(ConnectionType connectionType, string connectionSubType);
        /// <summary>
        /// This overload checks an array of connections at once, and the next one checks a single
        /// type and sub-type.
        /// </summary>
        bool SupportNoCredentialLogon(Connection[] connections);
        bool SupportNoCredentialLogon(ConnectionType connectionType, string connectionSubType);
        bool SupportOpen(ConnectionType connectionType, string connectionSubType);
        bool SupportReconnectEmbedded(ConnectionType connectionType, string connectionSubType);
        /// <summary>
        /// Takes an isExternal flag instead of a sub-type string, so the answer depends only on the
        /// type and the open mode.
        /// </summary>
        bool SupportSecureGatewayUsage(ConnectionType connectionType, bool isExternal);
        bool SupportSessionRecording(ConnectionType connectionType, string connectionSubType);
        bool SupportUserSettings(ConnectionType connectionType, string connectionSubType);
    }
}
