/*
 * Presents connection-type behaviour as a named service by passing its work to the static
 * ConnectionTypeManager; instances hold no fields. Lookups that take a whole connection sit beside
 * lookups that take a type plus subtype pair. Host, credential, port and URL getters and setters
 * read and write a connection's endpoint data, and Support* queries report what each type can do.
 * Only the two IsOfType overloads do their work here, asking the descriptor directly instead of
 * going through the manager.
 */
namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>
    /// The override members replace BaseConnectionTypeService's versions, so a caller holding this
    /// object as the base type still reaches the manager calls below.
    /// </summary>
    public class ConnectionTypeService : BaseConnectionTypeService<ConnectionType, RemoteDesktopManager.Business.ConnectionTypeDescriptor>, IConnectionTypeService
    {
        /// <summary>
        /// Returned as a fixed literal, not built from the type name, so renaming the class leaves
        /// it unchanged.
        /// </summary>
        public override string ServiceName => "ConnectionTypeService";

        /// <summary>
        /// Read from the manager on every access rather than cached here, so it shows whatever
        /// array the manager exposes at that moment.
        /// </summary>
        public override RemoteDesktopManager.Business.IConnectionTypeDescriptor[] Descriptors => RemoteDesktopManager.Managers.ConnectionTypeManager.Descriptors;

        /// <summary>
        /// Passes the connection on unchanged; this class does no work before or after the manager
        /// call.
        /// </summary>
        public void AfterConnect(RemoteDesktopManager.Business.Connection connection)
        {
            RemoteDesktopManager.Managers.ConnectionTypeManager.AfterConnect(connection);
        }

        /// <summary>
        /// Returns whatever override object the manager builds for the type and subtype; nothing is
        /// cached or checked here.
        /// </summary>
        public BaseConnectionOverride CreateConnectionOverride(ConnectionType connectionType, string connectionSubType)
        {
            return RemoteDesktopManager.Managers.ConnectionTypeManager.CreateConnectionOverride(connectionType, connectionSubType);
        }

        /// <summary>
        /// This Find overload takes a whole connection and leaves the choice of type and subtype to
        /// the manager, while the override below takes them explicitly.
        /// </summary>
        public RemoteDesktopManager.Business.ConnectionTypeDescriptor Find(RemoteDesktopManager.Business.Connection connection)
        {
            return RemoteDesktopManager.Managers.ConnectionTypeManager.Find(connection);
        }

        /// <summary>
        /// Because this is an override, a lookup made through a BaseConnectionTypeService reference
        /// also lands on the manager's type plus subtype Find.
        /// </summary>
        public override RemoteDesktopManager.Business.ConnectionTypeDescriptor Find(ConnectionType connectionType, string connectionSubType)
        {
            return RemoteDesktopManager.Managers.ConnectionTypeManager.Find(connectionType, connectionSubType);
        }

        public RemoteDesktopManager.Business.ConnectionRootType GetConnectionRootType(RemoteDesktopManager.Business.Connection connection)
        {
            return RemoteDesktopManager.Managers.ConnectionTypeManager.GetConnectionRootType(connection);
        }

        public string GetDefaultOS(ConnectionType connectionType, string connectionSubType)
        {
            return RemoteDesktopManager.Managers.ConnectionTypeManager.GetDefaultOS(connectionType, connectionSubType);
        }

        public int GetDefaultPort(RemoteDesktopManager.Business.Connection connection)
        {
            return RemoteDesktopManager.Managers.ConnectionTypeManager.GetDefaultPort(connection);
        }

        public RemoteDesktopManager.Business.BaseConnectionTypeDescriptor GetDescriptor(RemoteDesktopManager.Business.Connection connection)
        {
            return RemoteDesktopManager.Managers.ConnectionTypeManager.GetDescriptor(connection);
        }

        public RemoteDesktopManager.Business.IConnectionTypeDescriptor[] GetDescriptors(ConnectionType type)
        {
            return RemoteDesktopManager.Managers.ConnectionTypeManager.GetDescriptors(type);
        }

        /// <summary>
        /// Always sends resolve: false, unlike GetHostDomain, GetHostPassword and GetHostUserName,
        /// which forward the caller's flag; this method offers no way to ask for the resolved host.
        /// </summary>
        public override string GetHost(RemoteDesktopManager.Business.Connection connection)
        {
            return RemoteDesktopManager.Managers.ConnectionTypeManager.GetHost(connection, resolve: false);
        }

        /// <summary>
        /// The default of true on this override binds at compile time to the static type of the
        /// reference: a call with no argument through a BaseConnectionTypeService variable uses the
        /// default declared there, not this one.
        /// </summary>
        public override string GetHostDomain(RemoteDesktopManager.Business.Connection connection, bool resolving = true)
        {
            return RemoteDesktopManager.Managers.ConnectionTypeManager.GetHostDomain(connection, resolving);
        }

        public override string GetHostExtended(RemoteDesktopManager.Business.Connection connection)
        {
            return RemoteDesktopManager.Managers.ConnectionTypeManager.GetHostExtended(connection);
        }

        public override string GetHostFull(RemoteDesktopManager.Business.Connection connection)
        {
            return RemoteDesktopManager.Managers.ConnectionTypeManager.GetHostFull(connection);
        }

        public override bool GetHostHasPromptForCredentials(RemoteDesktopManager.Business.Connection connection)
        {
            return RemoteDesktopManager.Managers.ConnectionTypeManager.GetHostHasPromptForCredentials(connection);
        }

        /// <summary>
        /// The resolving flag reaches the manager unchanged, so passing false arrives as false;
        /// GetHostUserName below does the same.
        /// </summary>
        public override string GetHostPassword(RemoteDesktopManager.Business.Connection connection, bool resolving = true)
        {
            return RemoteDesktopManager.Managers.ConnectionTypeManager.GetHostPassword(connection, resolving);
        }

        /// <summary>
        /// Kept apart from GetDefaultPort, which is a different manager call taking the same
        /// connection.
        /// </summary>
        public override int GetHostPort(RemoteDesktopManager.Business.Connection connection)
        {
            return RemoteDesktopManager.Managers.ConnectionTypeManager.GetHostPort(connection);
        }

        public override string GetHostUserName(RemoteDesktopManager.Business.Connection connection, bool resolving = true)
        {
            return RemoteDesktopManager.Managers.ConnectionTypeManager.GetHostUserName(connection, resolving);
        }

        /// <summary>
        /// Pairs with SetHostWithPort; both hand the combined host string to the manager without
        /// parsing or formatting it here.
        /// </summary>
        public override string GetHostWithPort(RemoteDesktopManager.Business.Connection connection)
        {
            return RemoteDesktopManager.Managers.ConnectionTypeManager.GetHostWithPort(connection);
        }

        public string GetParameterValue(RemoteDesktopManager.Business.Connection connection)
        {
            return RemoteDesktopManager.Managers.ConnectionTypeManager.GetParameterValue(connection);
        }

        public string GetTypeID(RemoteDesktopManager.Business.Connection connection)
        {
            return RemoteDesktopManager.Managers.ConnectionTypeManager.GetTypeID(connection);
        }

        public string GetTypeID(ConnectionType connectionType, string connectionSubType)
        {
            return RemoteDesktopManager.Managers.ConnectionTypeManager.GetTypeID(connectionType, connectionSubType);
        }

        public override string GetTypeName(RemoteDesktopManager.Business.Connection connection)
        {
            return RemoteDesktopManager.Managers.ConnectionTypeManager.GetTypeName(connection);
        }

        public bool IsSupported(ConnectionType type, string subType)
        {
            return RemoteDesktopManager.Managers.ConnectionTypeManager.IsSupported(type, subType);
        }

        public bool IsSupported(RemoteDesktopManager.Business.Connection connection)
        {
            return RemoteDesktopManager.Managers.ConnectionTypeManager.IsSupported(connection);
        }

        /// <summary>
        /// Reads ConnectionType and ConnectionSubType straight from the connection and lets the
        /// descriptor decide the match without consulting the manager; a null connection or
        /// descriptor throws NullReferenceException here.
        /// </summary>
        public bool IsOfType(RemoteDesktopManager.Business.Connection connection, RemoteDesktopManager.Business.IConnectionTypeDescriptor type)
        {
            return type.IsOfType(connection.ConnectionType, connection.ConnectionSubType);
        }

        /// <summary>
        /// Tests the descriptor against the given type with the connection's subtype.
        /// </summary>
        public bool IsOfType(ConnectionType connectionType, RemoteDesktopManager.Business.Connection connection, RemoteDesktopManager.Business.IConnectionTypeDescriptor type)
        {
            // Only the type is swapped: a connection whose own type differs from connectionType is
            // still tested with its own subtype, so one subtype can be checked against several
            // types.
            return type.IsOfType(connectionType, connection.ConnectionSubType);
        }

        /// <summary>
        /// The setters return nothing and leave any validation to the manager; the SetHostPassword
        /// overloads are the only ones that report a bool.
        /// </summary>
        public override void SetHost(RemoteDesktopManager.Business.Connection connection, string host)
        {
            RemoteDesktopManager.Managers.ConnectionTypeManager.SetHost(connection, host);
        }

        public override void SetHostDomain(RemoteDesktopManager.Business.Connection connection, string domain)
        {
            RemoteDesktopManager.Managers.ConnectionTypeManager.SetHostDomain(connection, domain);
        }

        public override void SetHostFull(RemoteDesktopManager.Business.Connection connection, string host)
        {
            RemoteDesktopManager.Managers.ConnectionTypeManager.SetHostFull(connection, host);
        }

        /// <summary>
        /// Both password overloads hand back the manager's bool untouched; this class converts
        /// nothing between string and SecureString, so the caller picks the overload that matches
        /// the form it already holds.
        /// </summary>
        public override bool SetHostPassword(RemoteDesktopManager.Business.Connection connection, string password)
        {
            return RemoteDesktopManager.Managers.ConnectionTypeManager.SetHostPassword(connection, password);
        }

        public override bool SetHostPassword(RemoteDesktopManager.Business.Connection connection, System.Security.SecureString password)
        {
            return RemoteDesktopManager.Managers.ConnectionTypeManager.SetHostPassword(connection, password);
        }

        public override void SetHostPort(RemoteDesktopManager.Business.Connection connection, int port)
        {
            RemoteDesktopManager.Managers.ConnectionTypeManager.SetHostPort(connection, port);
        }

        public override void SetHostUserName(RemoteDesktopManager.Business.Connection connection, string userName)
        {
            RemoteDesktopManager.Managers.ConnectionTypeManager.SetHostUserName(connection, userName);
        }

        public override void SetHostWithPort(RemoteDesktopManager.Business.Connection connection, string host)
        {
            RemoteDesktopManager.Managers.ConnectionTypeManager.SetHostWithPort(connection, host);
        }

        /// <summary>
        /// GetHostUrl, GetHostUrlMain and SetHostUrl are not overrides, so they add members to this
        /// class rather than replacing base ones.
        /// </summary>
        public string GetHostUrl(RemoteDesktopManager.Business.Connection connection)
        {
            return RemoteDesktopManager.Managers.ConnectionTypeManager.GetHostUrl(connection);
        }

        public string GetHostUrlMain(RemoteDesktopManager.Business.Connection connection)
        {
            return RemoteDesktopManager.Managers.ConnectionTypeManager.GetHostUrlMain(connection);
        }

        public void SetHostUrl(RemoteDesktopManager.Business.Connection connection, string url)
        {
            RemoteDesktopManager.Managers.ConnectionTypeManager.SetHostUrl(connection, url);
        }

        /// <summary>
        /// Each Support* query is answered by the manager, either from a type plus subtype or from
        /// a whole connection; nothing is cached, so every call repeats the manager lookup.
        /// </summary>
        public bool SupportBatchEdit(ConnectionType connectionType, string connectionSubType)
        {
            return RemoteDesktopManager.Managers.ConnectionTypeManager.SupportBatchEdit(connectionType, connectionSubType);
        }

        public bool SupportConnectionString(RemoteDesktopManager.Business.Connection connection)
        {
            return RemoteDesktopManager.Managers.ConnectionTypeManager.SupportConnectionString(connection);
        }

        public bool SupportConsole(ConnectionType connectionType, string connectionSubType)
        {
            return RemoteDesktopManager.Managers.ConnectionTypeManager.SupportConsole(connectionType, connectionSubType);
        }

        public bool SupportEmbedded(RemoteDesktopManager.Business.Connection connection)
        {
            return RemoteDesktopManager.Managers.ConnectionTypeManager.SupportEmbedded(connection);
        }

        /// <summary>
        /// subMode is passed through as a raw int; this class attaches no meaning to its values.
        /// </summary>
        public bool SupportEmbedded(ConnectionType connectionType, string connectionSubType, int subMode)
        {
            return RemoteDesktopManager.Managers.ConnectionTypeManager.SupportEmbedded(connectionType, connectionSubType, subMode);
        }

        public bool SupportExternal(RemoteDesktopManager.Business.Connection connection)
        {
            return RemoteDesktopManager.Managers.ConnectionTypeManager.SupportExternal(connection);
        }

        public bool SupportExternal(ConnectionType connectionType, string connectionSubType, int subMode)
        {
            return RemoteDesktopManager.Managers.ConnectionTypeManager.SupportExternal(connectionType, connectionSubType, subMode);
        }

        public bool SupportFullScreen(ConnectionType connectionType, string connectionSubType)
        {
            return RemoteDesktopManager.Managers.ConnectionTypeManager.SupportFullScreen(connectionType, connectionSubType);
        }

        /// <summary>
        /// These two return a ConnectionLogCloseMode rather than a bool; global:: starts the name
        /// lookup at the root namespace instead of the enclosing namespaces that the unprefixed
        /// RemoteDesktopManager names in this file resolve from.
        /// </summary>
        public global::RemoteDesktopManager.AddOn.ConnectionLogCloseMode SupportLogCloseEmbedded(ConnectionType connectionType, string connectionSubType)
        {
            return RemoteDesktopManager.Managers.ConnectionTypeManager.SupportLogCloseEmbedded(connectionType, connectionSubType);
        }

        public global::RemoteDesktopManager.AddOn.ConnectionLogCloseMode SupportLogCloseExternal(ConnectionType connectionType, string connectionSubType)
        {
            return RemoteDesktopManager.Managers.ConnectionTypeManager.SupportLogCloseExternal(connectionType, connectionSubType);
        }

        public bool SupportLogOff(ConnectionType connectionType, string connectionSubType)
        {
            return RemoteDesktopManager.Managers.ConnectionTypeManager.SupportLogOff(connectionType, connectionSubType);
        }

        public bool SupportNoConsole(ConnectionType connectionType, string connectionSubType)
        {
            return RemoteDesktopManager.Managers.ConnectionTypeManager.SupportNoConsole(connectionType, connectionSubType);
        }

        /// <summary>
        /// The array overload lets the manager judge a set of connections in one call; how the
        /// results are combined is decided there.
        /// </summary>
        public bool SupportNoCredentialLogon(RemoteDesktopManager.Business.Connection[] connections)
        {
            return RemoteDesktopManager.Managers.ConnectionTypeManager.SupportNoCredentialLogon(connections);
        }

        public bool SupportNoCredentialLogon(ConnectionType connectionType, string connectionSubType)
        {
            return RemoteDesktopManager.Managers.ConnectionTypeManager.SupportNoCredentialLogon(connectionType, connectionSubType);
        }

        public bool SupportOpen(ConnectionType connectionType, string connectionSubType)
        {
            return RemoteDesktopManager.Managers.ConnectionTypeManager.SupportOpen(connectionType, connectionSubType);
        }

        public bool SupportReconnectEmbedded(ConnectionType connectionType, string connectionSubType)
        {
            return RemoteDesktopManager.Managers.ConnectionTypeManager.SupportReconnectEmbedded(connectionType, connectionSubType);
        }

        /// <summary>
        /// Unlike its neighbours this takes no subtype, only the type and a flag for external use.
        /// </summary>
        public bool SupportSecureGatewayUsage(ConnectionType connectionType, bool isExternal)
        {
            return RemoteDesktopManager.Managers.ConnectionTypeManager.SupportSecureGatewayUsage(connectionType, isExternal);
        }

        public bool SupportSessionRecording(ConnectionType connectionType, string connectionSubType)
        {
            return RemoteDesktopManager.Managers.ConnectionTypeManager.SupportSessionRecording(connectionType, connectionSubType);
        }

        public bool SupportUserSettings(ConnectionType connectionType, string connectionSubType)
        {
            return RemoteDesktopManager.Managers.ConnectionTypeManager.SupportUserSettings(connectionType, connectionSubType);
        }
    }
}
