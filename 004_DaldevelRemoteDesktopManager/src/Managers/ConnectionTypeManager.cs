/*
 * Keeps a registry that pairs each connection-type descriptor with its connector descriptor, and
 * routes questions about a Connection (host, port, credentials, URL, connection string, supported
 * features) to the handler for its type and subtype. The static constructor runs Load, which
 * registers the built-in pairs through AddDescriptor, runs the add-on loader, and then freezes
 * both lists into lookups keyed by ConnectionType. Most members follow one pattern: return a
 * neutral value for a null connection, let a dedicated manager handle special types such as Group,
 * DataEntry or CredentialEntry, otherwise call Find and ask the descriptor. A missing descriptor
 * yields a neutral result (empty string, null, false, -1 or a None enum) rather than an exception.
 */
namespace Daldevel.RemoteDesktopManager.Managers;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.Utils;
using global::RemoteDesktopManager.AddOn;
using static Daldevel.RemoteDesktopManager.Kernel.Kernel;

public static class ConnectionTypeManager
{
    /// <summary>
    /// Connector descriptors in registration order; each one's Descriptor property is set by
    /// AddDescriptor before it is added, which the connector lookup and FindConnector depend on.
    /// </summary>
    private static readonly List<ConnectionConnectorDescriptor> connectors = new();
    /// <summary>
    /// Type descriptors in registration order; this order decides which descriptor Find returns
    /// when more than one matches the same type and subtype.
    /// </summary>
    private static readonly List<ConnectionTypeDescriptor>      descriptors = new();
    /// <summary>
    /// Built once at the end of Load from connectors, keyed by the ConnectionType of each
    /// connector's own Descriptor; FindConnector searches only this snapshot.
    /// </summary>
    private static ILookup<ConnectionType, ConnectionConnectorDescriptor> descriptorConnectorsLookup;
    /// <summary>
    /// Built once at the end of Load from descriptors; Find and GetDescriptors search only this
    /// snapshot, and an ILookup returns an empty sequence for a type that has no entries, so
    /// lookups of unknown types come back empty instead of throwing.
    /// </summary>
    private static ILookup<ConnectionType, ConnectionTypeDescriptor>      descriptorsLookup;

    /// <summary>
    /// A null connection is unsupported. Seven composite types are answered by their own managers
    /// from the matching sub-object; any other type needs both a registered descriptor and a
    /// positive answer from SupportService for it.
    /// </summary>
    public static bool IsSupported(Connection connection)
    {
        if(connection == null)
				{
					return false;
				}

				// Each branch hands over only the part of the connection that its manager checks,
				// so these types never reach the descriptor lookup below.
				if (connection.ConnectionType == ConnectionType.DataEntry)
				{
					return DataEntryConnectionTypeManager.IsSupported(connection.DataEntry);
				}
				else if (connection.ConnectionType == ConnectionType.CredentialEntry)
				{
					return CredentialTypeManager.IsSupported(connection.Credentials);
				}

				else if (connection.ConnectionType == ConnectionType.Contact)
				{
					return ContactTypeManager.IsSupported(connection.MetaInformation);
				}

				else if (connection.ConnectionType == ConnectionType.Group)
				{
					return GroupConnectionTypeManager.IsSupported(connection.GroupDetails);
				}
				else if (connection.ConnectionType == ConnectionType.SessionTool)
        {
            return SessionToolTypeManager.IsSupported(connection.Tools);
        }
        else if (connection.ConnectionType == ConnectionType.Document)
        {
            return DocumentTypeManager.IsSupported(connection.Document);
        }
        else if (connection.ConnectionType == ConnectionType.VPN)
        {
            return VPNManager.IsSupported(connection.VPN);
        }

				// Uses the Connection overload of Find, which drops the subtype for DataEntry; a
				// null descriptor short-circuits to false before SupportService is called.
				var connector = Find(connection);

        return connector != null && SupportService.IsSupported(connector);
    }

    /// <summary>
    /// Same rule as the Connection overload, for callers that have only a type and subtype: no
    /// matching descriptor means unsupported.
    /// </summary>
    public static bool IsSupported(ConnectionType type, string subType)
    {
        var connector = Find(type, subType);

        return connector != null && SupportService.IsSupported(connector);
    }

    /// <summary>
    /// Runs Load the first time any member of the class is used, so the registry and both lookups
    /// exist before the first lookup.
    /// </summary>
    static ConnectionTypeManager()
    {
        Load();
    }

    /// <summary>
    /// Returns a new array on each call, so callers may change it without touching the registry; it
    /// also shows pairs added after Load, which Find and FindConnector do not see.
    /// </summary>
    public static ConnectionConnectorDescriptor[] Connectors => connectors.ToArray();

    /// <summary>
    /// Returns a copy of the descriptor list, including entries added after the lookups were built.
    /// </summary>
    public static ConnectionTypeDescriptor[] Descriptors => descriptors.ToArray();

    /// <summary>
    /// Adds the pair without any null or duplicate check; a second descriptor matching the same
    /// type and subtype stays behind the first in every search.
    /// </summary>
    public static void AddDescriptor(ConnectionTypeDescriptor descriptor, ConnectionConnectorDescriptor connectorDescriptor)
    {
        descriptors.Add(descriptor);

        // The back-reference is needed because the connector lookup and FindConnector read the
        // type and the IsOfType match from connectorDescriptor.Descriptor; without it, building
        // the lookup in Load would fail.
        connectorDescriptor.Descriptor = descriptor;
        connectors.Add(connectorDescriptor);
    }

    /// <summary>
    /// Finds the connector for the closed connection and passes the result on; a null result or a
    /// result without a Connection is ignored.
    /// </summary>
    public static void AfterClose(Business.Connectors.Results.ConnectionResult connectionResult)
    {
        if (connectionResult?.Connection == null)
        {
            return;
        }

				ConnectionType type = connectionResult.Connection.ConnectionType;
        var subType = connectionResult.Connection.ConnectionSubType;

        // When the result carries an OriginalConnectionID that the data source engine can find,
        // type and subtype are taken from that connection, so its connector handles the close; if
        // the ID is not found, the closed connection's own type and subtype stay in use.
        if(!string.IsNullOrEmpty(connectionResult.OriginalConnectionID))
        {
						var originalConnection = EngineCurrencyManager.DataSourceEngine.FindConnection(connectionResult.OriginalConnectionID);

						if (originalConnection != null)
						{
							type = originalConnection.ConnectionType;
							subType = originalConnection.ConnectionSubType;
						}
        }

        // FindConnector can return null for a type with no registered connector, so the call below
        // is conditional and nothing happens in that case.
        var connector = FindConnector(type, subType);

				connector?.AfterClose(connectionResult);
    }

    /// <summary>
    /// Routes the post-connect step to the connector for the connection's own type and subtype;
    /// null connections and unmatched types are silently skipped.
    /// </summary>
    public static void AfterConnect(Connection connection)
    {
        if (connection == null)
        {
            return;
        }

        var connector = FindConnector(connection.ConnectionType, connection.ConnectionSubType);

        connector?.AfterConnect(connection);
    }

    /// <summary>
    /// False when the connection is null or no descriptor matches; otherwise the descriptor decides
    /// for this specific connection.
    /// </summary>
    public static bool CanCloseWithKillProcess(Connection connection)
    {
        if (connection == null)
            return false;

        var descriptor = Find(connection.ConnectionType, connection.ConnectionSubType);
        if (descriptor == null)
            return false;

        return descriptor.CanCloseWithKillProcess(connection);
    }

    /// <summary>
    /// Any non-null connection of a type other than RDPConfigured can log off.
    /// </summary>
    public static bool CanLogOff(Connection connection)
    {
        if (connection != null && connection.ConnectionType != ConnectionType.RDPConfigured)
            return true;

        // Only RDPConfigured connections reach the embedded-view check in the normal case; they
        // can log off only when an embedded view exists, is an RDP view and is connected.
        var view = EmbeddedViewService.GetEmbeddedView(connection);

        return connection != null && view != null && view.IsRDP && view.Connected;
    }

    /// <summary>
    /// Never returns null: unknown types and descriptors that do not support overrides get a plain
    /// BaseConnectionOverride, and only supporting descriptors build their own override type.
    /// </summary>
    public static BaseConnectionOverride CreateConnectionOverride(ConnectionType connectionType, string connectionSubType)
    {
        var descriptor = Find(connectionType, connectionSubType);
        if (descriptor == null || !descriptor.SupportConnectionOverrides)
            return new BaseConnectionOverride();


        return descriptor.CreateConnectionOverride();
    }

    /// <summary>
    /// For DataEntry the subtype is replaced by an empty string before the lookup, so every data
    /// entry matches the same descriptor whatever its stored subtype.
    /// </summary>
    public static ConnectionTypeDescriptor Find(Connection connection)
    {
        return connection == null ? null : Find(connection.ConnectionType,
            connection.ConnectionType == ConnectionType.DataEntry
                ? string.Empty
                : connection.ConnectionSubType);
    }

    /// <summary>
    /// All registered descriptors of the type, whatever their subtype, in registration order.
    /// </summary>
    public static ConnectionTypeDescriptor[] GetDescriptors(ConnectionType connectionType)
    {
        // A type with no registered descriptors gives an empty array, not null, because of the
        // ILookup behaviour.
        return descriptorsLookup[connectionType].ToArray();
    }

    /// <summary>
    /// Scans only the descriptors registered under connectionType and returns the first one whose
    /// IsOfType accepts the pair; null means no match.
    /// </summary>
    public static ConnectionTypeDescriptor Find(ConnectionType connectionType, string connectionSubType)
    {
        // For these three types the subtype is ignored, so for example Group with any subtype
        // searches with an empty subtype; other types keep the caller's subtype, which may be
        // null.
        if (connectionType == ConnectionType.CredentialEntry
            || connectionType == ConnectionType.DataEntry
            || connectionType == ConnectionType.Group)
        {
            connectionSubType = string.Empty;
        }

        // The first match wins, so the registration order in Load works as a priority order.
        foreach (var connectionTypeDescriptor in descriptorsLookup[connectionType])
        {
            if (connectionTypeDescriptor.IsOfType(connectionType, connectionSubType))
            {
                return connectionTypeDescriptor;
            }
        }

        return null;
    }

    /// <summary>
    /// Mirrors Find but returns the connector, matching through each connector's paired Descriptor
    /// so the two searches agree on which pair is chosen.
    /// </summary>
    public static ConnectionConnectorDescriptor FindConnector(ConnectionType connectionType, string connectionSubType)
    {
        if (connectionType == ConnectionType.CredentialEntry
            || connectionType == ConnectionType.DataEntry
            || connectionType == ConnectionType.Group)
        {
            connectionSubType = string.Empty;
        }

        // Iterates the connector snapshot taken in Load; connectors registered afterwards are not
        // found here.
        foreach (var connectionConnectorDescription in descriptorConnectorsLookup[connectionType])
        {
            if (connectionConnectorDescription.Descriptor.IsOfType(connectionType, connectionSubType))
            {
                return connectionConnectorDescription;
            }
        }

        return null;
    }
    
    /// <summary>
    /// None when no descriptor matches; otherwise the category declared by the matching descriptor.
    /// </summary>
    public static ConnectionCategory GetConnectionCategory(ConnectionType connectionType, string connectionSubType)
    {
        var descriptor = Find(connectionType, connectionSubType);
        return descriptor?.ConnectionCategory ?? ConnectionCategory.None;
    }
    
    /// <summary>
    /// Only CredentialEntry and SessionTool have a root type; every other connection, and null,
    /// maps to None without any descriptor lookup.
    /// </summary>
    public static ConnectionRootType GetConnectionRootType(Connection connection)
    {
        if (connection == null)
            return ConnectionRootType.None;

        if (connection.ConnectionType == ConnectionType.CredentialEntry)
        {
            return ConnectionRootType.Credential;
        }

        if (connection.ConnectionType == ConnectionType.SessionTool)
        {
            return ConnectionRootType.SessionTool;
        }

        return ConnectionRootType.None;
    }

    /// <summary>
    /// CredentialEntry and Group connection strings come from their own managers; other types use
    /// the matching descriptor, and the result is null when the connection is null or no descriptor
    /// matches.
    /// </summary>
    public static DataConnectionString GetConnectionString(Connection connection, bool resolving = true)
    {
        if (connection == null)
            return null;

        if (connection.ConnectionType == ConnectionType.CredentialEntry)
            return CredentialTypeManager.GetConnectionString(connection);

        if (connection.ConnectionType == ConnectionType.Group)
            return GroupConnectionTypeManager.GetConnectionString(connection);

        var descriptor = Find(connection.ConnectionType, connection.ConnectionSubType);

        return descriptor?.GetConnectionString(connection);
    }

    /// <summary>
    /// An unknown type or subtype gives an empty string rather than null.
    /// </summary>
    public static string GetDefaultOS(ConnectionType connectionType, string connectionSubType)
    {
        var descriptor = Find(connectionType, connectionSubType);

        return descriptor == null ? string.Empty : descriptor.DefaultOS;
    }

    /// <summary>
    /// Both a null connection and a missing descriptor give 0; otherwise the descriptor works out
    /// the default port for this connection.
    /// </summary>
    public static int GetDefaultPort(Connection connection)
    {
        if (connection == null)
            return 0;

        var descriptor = Find(connection.ConnectionType, connection.ConnectionSubType);
        return descriptor?.GetDefaultPort(connection) ?? 0;
    }

    /// <summary>
    /// Picks the descriptor from the specialised manager of a composite type, using that type's own
    /// inner type and subtype, and falls back to the general registry when the switch gives
    /// nothing.
    /// </summary>
    public static BaseConnectionTypeDescriptor GetDescriptor(Connection connection)
    {
        if (connection == null)
        {
            return null;
        }

        BaseConnectionTypeDescriptor descriptor = null;
        
        switch (connection.ConnectionType)
        {
            // Only the first entry of ConnectionTypeInfos decides the descriptor; an entry with
            // several infos is described by its first one.
            case ConnectionType.DataEntry:
                // A DataEntry without link can have no ConnectionInfo
                if (connection.DataEntry.ConnectionTypeInfos.Length == 0)
                    return null;

                descriptor = DataEntryConnectionTypeManager.Find(connection.DataEntry.ConnectionTypeInfos[0].DataEntryConnectionType,
                    connection.DataEntry.ConnectionTypeInfos[0].SubConnectionType);
                break;
            case ConnectionType.Group:
                descriptor = GroupConnectionTypeManager.Find(connection.GroupDetails.GroupType, connection.GroupDetails.ConnectionSubType);
                break;
            case ConnectionType.CredentialEntry:
                descriptor = CredentialTypeManager.Find(connection.Credentials.CredentialType, connection.Credentials.ConnectionSubType);
                break;
            case ConnectionType.Contact:
                descriptor = ContactTypeManager.Find(connection.MetaInformation.ContactType, connection.MetaInformation.ConnectionSubType);
                break;
            // Tool and SessionTool share one lookup keyed on the Tools sub-object's own type and
            // subtype.
            case ConnectionType.Tool:
            case ConnectionType.SessionTool:
                descriptor = SessionToolTypeManager.Find(connection.Tools.ConnectionType, connection.Tools.ConnectionSubType);
                break;
            case ConnectionType.Document:
                descriptor = DocumentTypeManager.Find(connection.Document.DocumentType, connection.Document.ConnectionSubType);
                break;
            default:
                break;
        }
        
        // Covers both types not in the switch and specialised lookups that returned null, so a
        // composite connection can still get a general descriptor for its top-level type.
        if (descriptor == null)
        {
            descriptor = Find(connection.ConnectionType, connection.ConnectionSubType);
        }
        
        return descriptor;
    }

    /// <summary>
    /// Returns -1 for a null connection and for a WebBrowser connection with no port forwards;
    /// otherwise the port comes from the data shown below.
    /// </summary>
    public static int GetDynamicPort(Connection connection)
    {
        if (connection == null)
            return -1;

        // For WebBrowser the port is the source port of the first port forward; a second forward
        // is ignored. Other types return HostPort as stored, without any descriptor.
        if (connection.ConnectionType == ConnectionType.WebBrowser)
        {
            if (ArrayUtils.IsNullOrEmpty(connection.Terminal.PortForwards))
                return -1;

            return connection.Terminal.PortForwards[0].SourcePort;
        }

        return connection.HostPort;
    }

    /// <summary>
    /// Returns the host name text, with empty string for null connections or unknown types.
    /// </summary>
    public static string GetHost(Connection connection, bool resolve = false)
    {
        if (connection == null)
            return string.Empty;

        // The host source mode is checked before the connection type, so a Group or DataEntry
        // whose host does not come directly from the entry still goes through HostTypeManager, and
        // only this path uses the resolve flag.
        if (connection.HostSourceMode != HostSourceMode.Direct)
            return HostTypeManager.GetHost(connection, resolve);

        if (connection.ConnectionType == ConnectionType.Group)
            return GroupConnectionTypeManager.GetHost(connection);

        if (connection.ConnectionType == ConnectionType.DataEntry)
            return DataEntryConnectionTypeManager.GetHost(connection);

        var descriptor = Find(connection.ConnectionType, connection.ConnectionSubType);
        return descriptor == null ? string.Empty : descriptor.GetHost(connection);
    }

    /// <summary>
    /// Always returns a CredentialInfo, empty for null connections; which fields are filled depends
    /// on the type branch taken, and CanUsePassword and CanViewPassword are set only by the
    /// credential-entry resolver path.
    /// </summary>
    public static CredentialInfo GetHostCredentialInfo(Connection connection, bool resolving = true)
    {
        var ret = new CredentialInfo();

        if (connection == null)
            return ret;

        // In the DataEntry, Group and descriptor branches, ActionService.ResolvePasswords runs
        // before any field is read, so the getters below see passwords that have already been
        // resolved.
        if (connection.ConnectionType == ConnectionType.DataEntry)
        {
            ActionService.ResolvePasswords(connection);

            ret.UserName = DataEntryConnectionTypeManager.GetHostUserName(connection);
            ret.Domain = DataEntryConnectionTypeManager.GetHostDomain(connection);
            ret.Password = DataEntryConnectionTypeManager.GetHostPassword(connection);
        }
        else if (connection.ConnectionType == ConnectionType.Group)
        {
            ActionService.ResolvePasswords(connection);

            ret.UserName = GroupConnectionTypeManager.GetHostUserName(connection);
            ret.Domain = GroupConnectionTypeManager.GetHostDomain(connection);
            ret.Password = GroupConnectionTypeManager.GetHostPassword(connection);
        }
        else if (connection.ConnectionType == ConnectionType.CredentialEntry)
        {
            // Stays null, leaving the result empty, when resolving is false and the credential
            // type is not Prompt.
            CredentialResolver resolver = null;
            // Resolving mode resolves unattended with the final argument set to true; the Prompt
            // branch below passes false instead.
            if (resolving)
            {
                resolver = CredentialTypeManager.ResolveCredentials(connection, null, CredentialRepositoryDestination.None, CredentialResolveMode.Unattended, true);
            }
            else if (connection.Credentials.CredentialType == CredentialResolverConnectionType.Prompt)
            {
                // With PromptForPassword set, the values stored on the credentials are copied as
                // they are, with no resolver and no ResolvePasswords call.
                if (connection.Credentials.PromptForPassword)
                {
                    ret.UserName = connection.Credentials.UserName;
                    ret.Domain = connection.Credentials.Domain;
                    ret.Password = connection.Credentials.Password;
                }
                else
                {
                    resolver = CredentialTypeManager.ResolveCredentials(
                        connection,
                        null,
                        CredentialRepositoryDestination.None,
                        CredentialResolveMode.Unattended,
                        false);
                }
            }

            // The password is resolved only when a resolver was produced, just before its values
            // are copied.
            if (resolver != null)
            {
                ActionService.ResolvePasswords(connection);

                ret.UserName = resolver.UserName;
                ret.Domain = resolver.Domain;
                ret.Password = resolver.Password;
                ret.CanUsePassword = resolver.CanUsePassword;
                ret.CanViewPassword = resolver.CanViewPassword;
            }
        }
        else
        {
            // Other types use the matching descriptor, asking for the password with true as the
            // second argument whatever the resolving flag; an unknown type leaves the result
            // empty.
            var descriptor = Find(connection.ConnectionType, connection.ConnectionSubType);
            if (descriptor != null)
            {
                ActionService.ResolvePasswords(connection);

                ret.UserName = descriptor.GetHostUserName(connection);
                ret.Domain = descriptor.GetHostDomain(connection);
                ret.Password = descriptor.GetHostPassword(connection, true);
            }
        }

        return ret;
    }

    /// <summary>
    /// Group and DataEntry domains come from their managers without using the resolving flag, and
    /// unknown types give an empty string.
    /// </summary>
    public static string GetHostDomain(Connection connection, bool resolving = true)
    {
        if (connection == null)
            return string.Empty;

        if (connection.ConnectionType == ConnectionType.Group)
            return GroupConnectionTypeManager.GetHostDomain(connection);

        if (connection.ConnectionType == ConnectionType.DataEntry)
            return DataEntryConnectionTypeManager.GetHostDomain(connection);

        // A credential entry can return null here rather than an empty string: when no resolver is
        // produced, for example with resolving false and a non-Prompt credential type,
        // resolver?.Domain is null.
        if (connection.ConnectionType == ConnectionType.CredentialEntry)
        {
            CredentialResolver resolver = null;

            if (resolving)
            {
                resolver = CredentialTypeManager.ResolveCredentials(connection, null,
                    CredentialRepositoryDestination.None, CredentialResolveMode.Unattended, true);
            }

            // Only reached without resolving: a Prompt credential that asks for its password
            // returns the stored domain straight away, and otherwise is resolved unattended with
            // false as the last argument.
            if (!resolving && connection.Credentials.CredentialType == CredentialResolverConnectionType.Prompt)
            {
                if (connection.Credentials.PromptForPassword)
                {
                    return connection.Credentials.Domain;
                }

                resolver = CredentialTypeManager.ResolveCredentials(
                    connection,
                    null,
                    CredentialRepositoryDestination.None,
                    CredentialResolveMode.Unattended,
                    false);
            }

            return resolver?.Domain;
        }

        var descriptor = Find(connection.ConnectionType, connection.ConnectionSubType);
        
        return descriptor == null ? string.Empty : descriptor.GetHostDomain(connection);
    }

    /// <summary>
    /// Same dispatch as GetHost but without the host-source-mode check; the descriptor's extended
    /// host form is used for types other than Group and DataEntry.
    /// </summary>
    public static string GetHostExtended(Connection connection)
    {
        if (connection == null)
            return string.Empty;

        if (connection.ConnectionType == ConnectionType.Group)
            return GroupConnectionTypeManager.GetHost(connection);

        if (connection.ConnectionType == ConnectionType.DataEntry)
            return DataEntryConnectionTypeManager.GetHost(connection);

        var descriptor = Find(connection.ConnectionType, connection.ConnectionSubType);
        return descriptor == null ? string.Empty : descriptor.GetHostExtended(connection);
    }

    /// <summary>
    /// Group and DataEntry give host plus port through their managers; other types ask the
    /// descriptor for the full form, with empty string for unknown types.
    /// </summary>
    public static string GetHostFull(Connection connection)
    {
        if (connection == null)
            return string.Empty;

        if (connection.ConnectionType == ConnectionType.Group)
            return GroupConnectionTypeManager.GetHostWithPort(connection);

        if (connection.ConnectionType == ConnectionType.DataEntry)
            return DataEntryConnectionTypeManager.GetHostWithPort(connection);

        var descriptor = Find(connection.ConnectionType, connection.ConnectionSubType);
        return descriptor == null ? string.Empty : descriptor.GetHostFull(connection);
    }

    /// <summary>
    /// Decides, in a fixed order, whether opening the connection will have to prompt for
    /// credentials; a credential-type connection or a static credential ID is settled by a
    /// resolver, any other credential ID by recursing into the connection it points to.
    /// </summary>
    public static bool GetHostHasPromptForCredentials(Connection connection)
    {
        if (connection == null)
            return false;

        // A dynamic credential value takes priority over every flag below, so its presence means
        // no prompt.
        if (!string.IsNullOrEmpty(connection.CredentialDynamicValue))
        {
            return false;
        }

        // Any one of these settings on the connection forces a prompt before the connection type
        // or credential source is looked at.
        if (connection.PromptCredentials || connection.Credentials.PromptForCredential ||
            connection.Credentials.PromptForPassword || connection.CredentialConnectionID == Guid.Empty.ToString())
        {
            return true;
        }

        // A credential entry answers through the resolver for its own credentials; no resolver
        // means no prompt.
        if (connection.ConnectionType == ConnectionType.CredentialEntry)
        {
            var resolver = CredentialTypeManager.GetResolver(connection.Credentials);
            if (resolver == null)
            {
                return false;
            }

            return resolver.HasPromptForCredentials(connection);
        }

        // groupEntry is true for DataEntry connections, whose credential source is read from the
        // DataEntry sub-object instead of the connection itself.
        var groupEntry = connection.ConnectionType == ConnectionType.DataEntry;
        var credentialConnectionId = groupEntry ? connection.DataEntry.CredentialConnectionID : connection.CredentialConnectionID;

        // Static credential IDs are matched to a resolver in the switch; any other ID is treated
        // as the ID of another connection and looked up below.
        if (Connection.IsStaticCredentialID(credentialConnectionId))
        {
            CredentialResolver resolver = null;

            switch (credentialConnectionId)
            {
                case "0C0C8D0A-CE6D-40E7-84D0-343D488E2DBA": // Credential Entry
                    resolver = CredentialTypeManager.GetResolver(connection.Credentials);
                    break;
                case "9F3C3BCF-068A-4927-B996-CA52154CAE3B": // My Personnal Credential
                    resolver = new CredentialMyPersonalCredentialResolver(connection.Credentials);
                    break;
                case "245A4245-48E7-4DF5-9C4C-11861D8E1F81": // Personnal Credential
                    resolver = new CredentialPersonalCredentialResolver(connection.Credentials);
                    break;
                case "B87B29D9-9239-4D7B-86D8-9B53DCD3BA9F": // None
                    resolver = new CredentialNoneResolver(connection.Credentials);
                    break;
                case "1310CF82-6FAB-4B7A-9EEA-3E2E451CA2CF": // Inherited Credentials
                    resolver = new CredentialInheritedResolver(connection.Credentials);
                    break;
                case "E2CC9029-CA3A-4308-BA54-16D5029BC8ED": // Parent
                    resolver = new CredentialParentResolver(connection.Credentials);
                    break;
                case "88E4BE76-4C5B-4694-AA9C-D53B7E0FE0DC": // Private Vault
                    // For DataEntry connections this source never prompts.
                    if (groupEntry)
                    {
                        return false;
                    }

                    // The personal connection is searched again only when the connection's own
                    // credential ID names this source, with variables in the search string
                    // expanded first, and the ID found is written back to PersonalConnectionID,
                    // which changes the connection.
                    if (connection.CredentialConnectionID == "88E4BE76-4C5B-4694-AA9C-D53B7E0FE0DC")
                    {
                        var searchResult = PrivateConnectionManager.FindConnectionIDByName(
                            VariableManager.ReplaceVariables(connection.CredentialPrivateVaultSearchString, connection), ConnectionType.CredentialEntry);

                        connection.PersonalConnectionID = searchResult.GetConnectionID(false);
                    }

                    // No personal connection found, whether an empty string or an empty GUID,
                    // means the user must be prompted.
                    if (connection.PersonalConnectionID == Guid.Empty.ToString() || string.IsNullOrEmpty(connection.PersonalConnectionID))
                    {
                        return true;
                    }

                    resolver = new CredentialPersonalCredentialResolver(connection.Credentials);
                    break;
                case "56EDBCA3-E76A-457B-8F6A-6B78F3D084CE": // PAM
                    resolver = new CredentialPAMCredentialResolver(connection.Credentials);
                    break;
                // A static ID with no case here leaves the resolver null, so the method returns
                // false.
                default:
                    break;
            }

            return resolver != null && resolver.HasPromptForCredentials(connection);
        }

        // A credential ID that the data source engine cannot find means no prompt.
        var credentialsConnection = EngineCurrencyManager.DataSourceEngine.FindConnection(credentialConnectionId);
        if (credentialsConnection == null)
        {
            return false;
        }

        // The answer is the referenced credential connection's own answer, so a chain of
        // references is followed one step per call.
        return GetHostHasPromptForCredentials(credentialsConnection);
    }

    /// <summary>
    /// Contact connections never have a password and get an empty string; Group and DataEntry use
    /// their managers without the resolving flag.
    /// </summary>
    public static string GetHostPassword(Connection connection, bool resolving = true)
    {
        if (connection == null)
            return string.Empty;

        if (connection.ConnectionType == ConnectionType.Contact)
            return string.Empty;

        if (connection.ConnectionType == ConnectionType.Group)
            return GroupConnectionTypeManager.GetHostPassword(connection);

        if (connection.ConnectionType == ConnectionType.DataEntry)
            return DataEntryConnectionTypeManager.GetHostPassword(connection);

        if (connection.ConnectionType == ConnectionType.CredentialEntry)
        {
            CredentialResolver resolver = null;

            if (resolving)
            {
                resolver = CredentialTypeManager.ResolveCredentials(connection, null,
                    CredentialRepositoryDestination.None, CredentialResolveMode.Unattended, true);
            }

            // Without resolving, only a Prompt credential with PromptForPassword off is resolved;
            // with PromptForPassword on, unlike GetHostUserName and GetHostDomain, no stored value
            // is returned and the result is null.
            if (!resolving && connection.Credentials.CredentialType == CredentialResolverConnectionType.Prompt &&
                connection.Credentials.PromptForPassword == false)
            {
                resolver = CredentialTypeManager.ResolveCredentials(
                    connection,
                    null,
                    CredentialRepositoryDestination.None,
                    CredentialResolveMode.Unattended,
                    false);
            }

            // A null password here means nothing was resolved, which callers can tell apart from
            // the empty string used for null connections.
            return resolver == null ? null : resolver.Password;
        }

        var descriptor = Find(connection.ConnectionType, connection.ConnectionSubType);
        return descriptor == null ? string.Empty : descriptor.GetHostPassword(connection, resolving);
    }

    /// <summary>
    /// A null connection gives 0 while a connection with no matching descriptor gives -1, so
    /// callers comparing against -1 do not catch the null case.
    /// </summary>
    public static int GetHostPort(Connection connection)
    {
        if (connection == null)
            return default;

        if (connection.ConnectionType == ConnectionType.DataEntry)
            return DataEntryConnectionTypeManager.GetHostPort(connection);
            
        var descriptor = Find(connection.ConnectionType, connection.ConnectionSubType);
        return descriptor == null ? -1 : descriptor.GetHostPort(connection);
    }

    /// <summary>
    /// Only the descriptor is asked; there is no special handling for Group or DataEntry, so those
    /// get whatever their registered descriptor returns.
    /// </summary>
    public static string GetHostUrl(Connection connection)
    {
        if (connection == null)
            return string.Empty;

        var descriptor = Find(connection.ConnectionType, connection.ConnectionSubType);
        return descriptor == null ? string.Empty : descriptor.GetHostUrl(connection);
    }
    
    /// <summary>
    /// Same lookup as GetHostUrl, asking the descriptor for its main URL form.
    /// </summary>
    public static string GetHostUrlMain(Connection connection)
    {
        if (connection == null)
            return string.Empty;

        var descriptor = Find(connection.ConnectionType, connection.ConnectionSubType);
        return descriptor == null ? string.Empty : descriptor.GetHostUrlMain(connection);
    }

    /// <summary>
    /// Follows the same rules as GetHostDomain: stored user name for Prompt credentials with
    /// PromptForPassword set when not resolving, resolver value otherwise, and null when no
    /// resolver is produced.
    /// </summary>
    public static string GetHostUserName(Connection connection, bool resolving = true)
    {
        if (connection == null)
            return string.Empty;

        if (connection.ConnectionType == ConnectionType.DataEntry)
            return DataEntryConnectionTypeManager.GetHostUserName(connection);

        if (connection.ConnectionType == ConnectionType.Group)
            return GroupConnectionTypeManager.GetHostUserName(connection);

        if (connection.ConnectionType == ConnectionType.CredentialEntry)
        {
            CredentialResolver resolver = null;

            if (resolving)
            {
                resolver = CredentialTypeManager.ResolveCredentials(connection, null,
                    CredentialRepositoryDestination.None, CredentialResolveMode.Unattended, true);
            }

            if (!resolving && connection.Credentials.CredentialType == CredentialResolverConnectionType.Prompt)
            {
                if (connection.Credentials.PromptForPassword)
                {
                    return connection.Credentials.UserName;
                }

                resolver = CredentialTypeManager.ResolveCredentials(
                    connection,
                    null,
                    CredentialRepositoryDestination.None,
                    CredentialResolveMode.Unattended,
                    false);
            }

            return resolver?.UserName;
        }

        var descriptor = Find(connection.ConnectionType, connection.ConnectionSubType);
        return descriptor == null ? string.Empty : descriptor.GetHostUserName(connection);
    }

    /// <summary>
    /// Same dispatch as GetHostFull, asking the Group and DataEntry managers and the descriptor for
    /// the host-with-port form.
    /// </summary>
    public static string GetHostWithPort(Connection connection)
    {
        if (connection == null)
            return string.Empty;

        if (connection.ConnectionType == ConnectionType.Group)
            return GroupConnectionTypeManager.GetHostWithPort(connection);

        if (connection.ConnectionType == ConnectionType.DataEntry)
            return DataEntryConnectionTypeManager.GetHostWithPort(connection);

        var descriptor = Find(connection.ConnectionType, connection.ConnectionSubType);
        return descriptor == null ? string.Empty : descriptor.GetHostWithPort(connection);
    }

    /// <summary>
    /// Unknown types get an empty array, so callers can iterate without a null check.
    /// </summary>
    public static IOpenedProcessAction[] GetOpenedProcessActions(ConnectionType connectionType, string connectionSubType)
    {
        var descriptor = Find(connectionType, connectionSubType);

        return descriptor == null ? new IOpenedProcessAction[] { } : descriptor.OpenedProcessActions;
    }

    /// <summary>
    /// Non-empty parameter values are trimmed, so " -x " becomes "-x"; a null or empty value from
    /// the descriptor is returned as it is.
    /// </summary>
    public static string GetParameterValue(Connection connection)
    {
        if (connection == null)
            return string.Empty;

        var descriptor = Find(connection.ConnectionType, connection.ConnectionSubType);
        if (descriptor == null)
            return string.Empty;

        var parameterValue = descriptor.GetParameter(connection);
        if (!string.IsNullOrEmpty(parameterValue))
        {
            parameterValue = parameterValue.Trim();
        }

        return parameterValue;
    }

    /// <summary>
    /// Credential entries read their key through CredentialTypeManager; other types ask the
    /// descriptor, and null means no key or no descriptor.
    /// </summary>
    public static DataPrivateKey GetPrivateKey(Connection connection, bool resolving = true)
    {
        if (connection == null)
            return null;

        if (connection.ConnectionType == ConnectionType.CredentialEntry)
            return CredentialTypeManager.GetPrivateKey(connection);

        var descriptor = Find(connection.ConnectionType, connection.ConnectionSubType);
        return descriptor == null ? null : descriptor.GetPrivateKey(connection);
    }

    /// <summary>
    /// Unknown types get an empty array rather than null.
    /// </summary>
    public static ISessionAction[] GetSessionActions(ConnectionType connectionType, string connectionSubType)
    {
        var descriptor = Find(connectionType, connectionSubType);

        return descriptor == null ? new ISessionAction[] { } : descriptor.SessionActions;
    }

    /// <summary>
    /// Null for a null connection, otherwise the text ID built from its type and subtype.
    /// </summary>
    public static string GetTypeID(Connection connection)
    {
        return connection == null ? null : GetTypeID(connection.ConnectionType, connection.ConnectionSubType);
    }

    /// <summary>
    /// Joins the enum name and the subtype with no separator; for example type VNC with subtype "A"
    /// gives "VNCA", and VNC with a null or empty subtype gives "VNC".
    /// </summary>
    public static string GetTypeID(ConnectionType connectionType, string connectionSubType)
    {
        return string.IsNullOrEmpty(connectionSubType) ? connectionType.ToString() : connectionType + connectionSubType;
    }

    /// <summary>
    /// Uses GetDescriptor rather than Find, so composite types are named by their specialised
    /// descriptor; null connections and unmatched types give an empty string.
    /// </summary>
    public static string GetTypeName(Connection connection)
    {
        var descriptor = GetDescriptor(connection);
        return descriptor == null ? string.Empty : descriptor.TypeName(connection);
    }

    /// <summary>
    /// DataEntry returns the entry's UrlMain directly without any descriptor lookup.
    /// </summary>
    public static string GetUrl(Connection connection)
    {
        if (connection == null)
            return string.Empty;

        if (connection.ConnectionType == ConnectionType.DataEntry)
            return connection.DataEntry.UrlMain;


        var descriptor = Find(connection.ConnectionType, connection.ConnectionSubType);
        return descriptor == null ? string.Empty : descriptor.GetUrl(connection);
    }

    /// <summary>
    /// Blocks a connection type only when the process is 32-bit and the descriptor requires 64-bit;
    /// an unknown type is allowed.
    /// </summary>
    public static bool IsPlatformSupported(ConnectionType connectionType, string connectionSubType)
    {
        // A 64-bit process skips the lookup entirely, so no descriptor is consulted there.
        if (ApplicationManager.Is64Bit)
            return true;


        var descriptor = Find(connectionType, connectionSubType);

        // Showing the message here is a side effect of the check, so calling this method can
        // display UI to the user.
        if (descriptor != null && descriptor.Support64BitOnly && ApplicationManager.Is32Bit)
        {
            UIService.ShowMessage(Properties.MsgResources.Connection64BitOnly);
            return false;
        }

        return true;
    }

    /// <summary>
    /// A null connection fails, while an unknown type succeeds because there is nothing to prepare;
    /// otherwise the descriptor decides.
    /// </summary>
    public static bool PrepareCustomOpen(Connection connection)
    {
        if (connection == null)
            return false;

        var descriptor = Find(connection.ConnectionType, connection.ConnectionSubType);

        return descriptor == null || descriptor.PrepareCustomOpen(connection);
    }

    /// <summary>
    /// Returns null without registering anything when the add-on is null or has an empty AddOnID.
    /// </summary>
    public static AddOnConnectionTypeDescriptor RegisterAddOn(ISessionAddOn sessionAddOn, bool isAddOn)
    {
        if (sessionAddOn == null || sessionAddOn.AddOnID == Guid.Empty)
            return null;


        var descriptor = new AddOnConnectionTypeDescriptor(sessionAddOn) {IsAddOn = isAddOn};
        // Each add-on is paired with a fresh generic connector; when this runs after Load has
        // built the lookups, the pair appears in Descriptors and Connectors but not in Find or
        // FindConnector.
        AddDescriptor(descriptor, new AddOnConnectionConnectorDescriptor());

        return descriptor;
    }

    /// <summary>
    /// CredentialEntry and Group store the string through their managers; any other type writes
    /// through the descriptor, and unknown types are ignored.
    /// </summary>
    public static void SetConnectionString(Connection connection, DataConnectionString connectionString)
    {
        if (connection == null)
            return;

        if (connection.ConnectionType == ConnectionType.CredentialEntry)
        {
            CredentialTypeManager.SetConnectionString(connection, connectionString);
            return;
        }

        if (connection.ConnectionType == ConnectionType.Group)
        {
            GroupConnectionTypeManager.SetConnectionString(connection, connectionString);
            return;
        }

        var descriptor = Find(connection.ConnectionType, connection.ConnectionSubType);
        if (descriptor == null)
            return;


        descriptor.SetConnectionString(connection, connectionString);
    }

    /// <summary>
    /// Group hosts go through GroupConnectionTypeManager; other types write through the descriptor,
    /// and an unmatched type leaves the connection unchanged.
    /// </summary>
    public static void SetHost(Connection connection, string host)
    {
        if (connection.ConnectionType == ConnectionType.Group)
        {
            GroupConnectionTypeManager.SetHost(connection, host);
            return;
        }

        var descriptor = Find(connection.ConnectionType, connection.ConnectionSubType);
        if (descriptor == null)
            return;

        descriptor.SetHost(connection, host);
    }

    /// <summary>
    /// Same routing as SetHost, writing the domain.
    /// </summary>
    public static void SetHostDomain(Connection connection, string domain)
    {
        if (connection.ConnectionType == ConnectionType.Group)
        {
            GroupConnectionTypeManager.SetHostDomain(connection, domain);
            return;
        }

        var descriptor = Find(connection.ConnectionType, connection.ConnectionSubType);
        if (descriptor == null)
            return;

        descriptor.SetHostDomain(connection, domain);
    }

    /// <summary>
    /// Group stores host and port through SetHostWithPort; other types use the descriptor's
    /// full-host setter.
    /// </summary>
    public static void SetHostFull(Connection connection, string host)
    {
        if (connection.ConnectionType == ConnectionType.Group)
        {
            GroupConnectionTypeManager.SetHostWithPort(connection, host);
            return;
        }

        var descriptor = Find(connection.ConnectionType, connection.ConnectionSubType);
        if (descriptor == null)
            return;

        descriptor.SetHostFull(connection, host);
    }

    /// <summary>
    /// Turns the secure string into a plain string and uses the string overload, so the password
    /// exists as an ordinary managed string during the call.
    /// </summary>
    public static bool SetHostPassword(Connection connection, SecureString password)
    {
        return SetHostPassword(connection, StringUtils.FromSecureString(password));
    }

    /// <summary>
    /// Returns the setter's result, or false when no descriptor matches; Group connections report
    /// the result of their manager.
    /// </summary>
    public static bool SetHostPassword(Connection connection, string password)
    {
        if (connection.ConnectionType == ConnectionType.Group)
        {
            return GroupConnectionTypeManager.SetHostPassword(connection, password);
        }

        var descriptor = Find(connection.ConnectionType, connection.ConnectionSubType);
        if (descriptor == null)
            return false;

        return descriptor.SetHostPassword(connection, password);
    }

    /// <summary>
    /// No Group special case here: every type, Group included, goes through Find.
    /// </summary>
    public static void SetHostPort(Connection connection, int port)
    {
        var descriptor = Find(connection.ConnectionType, connection.ConnectionSubType);
        if (descriptor == null)
            return;


        descriptor.SetHostPort(connection, port);
    }

    /// <summary>
    /// Writes the URL through the descriptor; an unknown type leaves the connection unchanged.
    /// </summary>
    public static void SetHostUrl(Connection connection, string url)
    {
        var descriptor = Find(connection.ConnectionType, connection.ConnectionSubType);
        if (descriptor == null)
            return;


        descriptor.SetHostUrl(connection, url);
    }

    /// <summary>
    /// Group user names go to GroupConnectionTypeManager; others to the descriptor.
    /// </summary>
    public static void SetHostUserName(Connection connection, string userName)
    {
        if (connection.ConnectionType == ConnectionType.Group)
        {
            GroupConnectionTypeManager.SetHostUserName(connection, userName);
            return;
        }

        var descriptor = Find(connection.ConnectionType, connection.ConnectionSubType);
        if (descriptor == null)
            return;

        descriptor.SetHostUserName(connection, userName);
    }

    /// <summary>
    /// Group host and port go to GroupConnectionTypeManager; others to the descriptor's
    /// host-with-port setter.
    /// </summary>
    public static void SetHostWithPort(Connection connection, string host)
    {
        if (connection.ConnectionType == ConnectionType.Group)
        {
            GroupConnectionTypeManager.SetHostWithPort(connection, host);
            return;
        }

        var descriptor = Find(connection.ConnectionType, connection.ConnectionSubType);
        if (descriptor == null)
            return;


        descriptor.SetHostWithPort(connection, host);
    }

    /// <summary>
    /// CredentialEntry stores the key through CredentialTypeManager; other types through the
    /// descriptor, and null or unknown connections are ignored.
    /// </summary>
    public static void SetPrivateKey(Connection connection, DataPrivateKey privateKey)
    {
        if (connection == null)
            return;

        if (connection.ConnectionType == ConnectionType.CredentialEntry)
        {
            CredentialTypeManager.SetPrivateKey(connection, privateKey);
            return;
        }

        var descriptor = Find(connection.ConnectionType, connection.ConnectionSubType);
        if (descriptor == null)
            return;


        descriptor.SetPrivateKey(connection, privateKey);
    }

    /// <summary>
    /// False when no descriptor matches, else the descriptor's flag.
    /// </summary>
    public static bool SupportAfterDisconnectEvent(ConnectionType connectionType, string connectionSubType)
    {
        var descriptor = Find(connectionType, connectionSubType);

        return descriptor != null && descriptor.SupportAfterDisconnectEvent;
    }

    /// <summary>
    /// Decided from the connection type alone, with no descriptor; the subtype is not taken into
    /// account.
    /// </summary>
    public static bool SupportSecureGatewayUsage(ConnectionType connectionType, bool isExternal)
    {
        switch (connectionType)
        {
            case ConnectionType.Group:
            case ConnectionType.RDPConfigured:
                return true;
            case ConnectionType.WebBrowser:
            case ConnectionType.FTP:
            case ConnectionType.SFTP:
            case ConnectionType.TFTP:
            case ConnectionType.SCP:
                // These file-transfer and browser types may use the gateway only when isExternal
                // is false; types not listed return false.
                return !isExternal;
        }

        return false;
    }

    public static bool SupportBatchEdit(ConnectionType connectionType, string connectionSubType)
    {
        var descriptor = Find(connectionType, connectionSubType);

        return descriptor != null && descriptor.SupportBatchEdit;
    }

    /// <summary>
    /// Connections from an external repository never support connection strings; Group needs the
    /// JumpServer group type and CredentialEntry the ConnectionString credential type.
    /// </summary>
    public static bool SupportConnectionString(Connection connection)
    {
        if (connection == null || connection.IsExternalRepository)
            return false;

        if (connection.ConnectionType == ConnectionType.Group)
            return connection.GroupDetails.GroupType == GroupConnectionType.JumpServer;

        if (connection.ConnectionType == ConnectionType.CredentialEntry)
            return connection.Credentials.CredentialType == CredentialResolverConnectionType.ConnectionString;

        var descriptor = Find(connection.ConnectionType, connection.ConnectionSubType);

        return descriptor != null && descriptor.SupportConnectionString;
    }

    public static bool SupportConsole(ConnectionType connectionType, string connectionSubType)
    {
        var descriptor = Find(connectionType, connectionSubType);

        return descriptor != null && descriptor.SupportConsole;
    }

    public static bool SupportCredentialRepository(ConnectionType connectionType, string connectionSubType)
    {
        var descriptor = Find(connectionType, connectionSubType);

        return descriptor != null && descriptor.SupportCredentialRepository;
    }

    public static bool SupportCredentials(ConnectionType connectionType, string connectionSubType)
    {
        var descriptor = Find(connectionType, connectionSubType);

        return descriptor != null && descriptor.SupportCredentials;
    }

    public static bool SupportCustomOpen(ConnectionType connectionType, string connectionSubType)
    {
        var descriptor = Find(connectionType, connectionSubType);

        return descriptor != null && descriptor.SupportCustomOpen;
    }

    /// <summary>
    /// External-repository connections cannot embed; documents are judged by DocumentTypeManager,
    /// and all others by type, subtype and sub-mode.
    /// </summary>
    public static bool SupportEmbedded(Connection connection)
    {
        if(connection == null || connection.IsExternalRepository)
            return false;

        if (connection.ConnectionType == ConnectionType.Document)
        {
            return DocumentTypeManager.SupportEmbedded(connection);
        }

        return SupportEmbedded(connection.ConnectionType, connection.ConnectionSubType, connection.SubMode);
    }

    /// <summary>
    /// A sub-mode above zero is checked through the sub-mode query instead of the plain
    /// SupportEmbedded flag; zero or negative uses the flag.
    /// </summary>
    public static bool SupportEmbedded(ConnectionType connectionType, string connectionSubType, int subMode)
    {
        var descriptor = Find(connectionType, connectionSubType);

        if (subMode > 0)
        {
            return descriptor != null && descriptor.SupportEmbeddedInSubMode(subMode);
        }

        return descriptor != null && descriptor.SupportEmbedded;
    }

    /// <summary>
    /// External-repository connections report false here too; documents are judged by
    /// DocumentTypeManager, and all others by type, subtype and sub-mode.
    /// </summary>
    public static bool SupportExternal(Connection connection)
    {
        if (connection == null || connection.IsExternalRepository)
            return false;

        if (connection.ConnectionType == ConnectionType.Document)
        {
            return DocumentTypeManager.SupportExternal(connection);
        }

        return SupportExternal(connection.ConnectionType, connection.ConnectionSubType, connection.SubMode); 
    }

    /// <summary>
    /// Same sub-mode rule as SupportEmbedded: a positive subMode asks SupportExternalInSubMode,
    /// anything else reads SupportExternal.
    /// </summary>
    public static bool SupportExternal(ConnectionType connectionType, string connectionSubType, int subMode)
    {
        var descriptor = Find(connectionType, connectionSubType);
        if (subMode > 0)
        {
            return descriptor != null && descriptor.SupportExternalInSubMode(subMode);
        }
        return descriptor != null && descriptor.SupportExternal;
    }

    public static bool SupportFullScreen(ConnectionType connectionType, string connectionSubType)
    {
        var descriptor = Find(connectionType, connectionSubType);
        
        return descriptor != null && descriptor.SupportFullscreen;
    }

    public static bool SupportHostRepository(ConnectionType connectionType, string connectionSubType)
    {
        var descriptor = Find(connectionType, connectionSubType);

        return descriptor != null && descriptor.SupportHostRepository;
    }

    /// <summary>
    /// Needs the whole connection, since the descriptor decides VPN linking per connection.
    /// </summary>
    public static bool SupportLinkableVPN(Connection connection)
    {
        if (connection == null)
            return false;

        var descriptor = Find(connection.ConnectionType, connection.ConnectionSubType);

        return descriptor != null && descriptor.SupportLinkableVPN(connection);
    }

    /// <summary>
    /// Returns None unless a descriptor exists and supports embedded mode, so the log-close mode of
    /// a descriptor that cannot embed is never exposed.
    /// </summary>
    public static ConnectionLogCloseMode SupportLogCloseEmbedded(ConnectionType connectionType, string connectionSubType)
    {
        var descriptor = Find(connectionType, connectionSubType);
        if (descriptor == null)
            return ConnectionLogCloseMode.None;

        if (!descriptor.SupportEmbedded)
            return ConnectionLogCloseMode.None;

        return descriptor.SupportLogCloseEmbedded;
    }

    /// <summary>
    /// Mirrors the embedded case: None unless the descriptor exists and supports external mode.
    /// </summary>
    public static ConnectionLogCloseMode SupportLogCloseExternal(ConnectionType connectionType, string connectionSubType)
    {
        var descriptor = Find(connectionType, connectionSubType);
        if (descriptor == null)
            return ConnectionLogCloseMode.None;

        if (!descriptor.SupportExternal)
            return ConnectionLogCloseMode.None;

        return descriptor.SupportLogCloseExternal;
    }

    public static bool SupportLogOff(ConnectionType connectionType, string connectionSubType)
    {
        var descriptor = Find(connectionType, connectionSubType);

        return descriptor != null && descriptor.SupportLogoff;
    }

    public static bool SupportNoConsole(ConnectionType connectionType, string connectionSubType)
    {
        var descriptor = Find(connectionType, connectionSubType);

        return descriptor != null && descriptor.SupportNoConsole;
    }

    public static bool SupportNoCredentialLogon(ConnectionType connectionType, string connectionSubType)
    {
        var descriptor = Find(connectionType, connectionSubType);

        return descriptor != null && descriptor.SupportNoCredentialLogon;
    }

    /// <summary>
    /// A null array gives false, but an empty array gives true because the loop never runs; one
    /// unsupported connection makes the whole set false.
    /// </summary>
    public static bool SupportNoCredentialLogon(Connection[] connections)
    {
        if (connections == null)
            return false;

        foreach (var con in connections)
        {
            if (!SupportNoCredentialLogon(con.ConnectionType, con.ConnectionSubType))
                return false;
        }

        return true;
    }

    public static bool SupportOpen(ConnectionType connectionType, string connectionSubType)
    {
        var descriptor = Find(connectionType, connectionSubType);

        return descriptor != null && descriptor.SupportOpen;
    }

    public static bool SupportPing(ConnectionType connectionType, string connectionSubType)
    {
        var descriptor = Find(connectionType, connectionSubType);

        return descriptor != null && descriptor.SupportPing;
    }

    public static bool SupportPreConnect(ConnectionType connectionType, string connectionSubType)
    {
        var descriptor = Find(connectionType, connectionSubType);

        return descriptor != null && descriptor.SupportPreConnect;
    }

    public static bool SupportReconnectEmbedded(ConnectionType connectionType, string connectionSubType)
    {
        var descriptor = Find(connectionType, connectionSubType);

        return descriptor != null && descriptor.SupportReconnectEmbedded;
    }

    /// <summary>
    /// WebBrowser recording is allowed only for the "GoogleChrome" subtype; any other subtype
    /// returns false before the descriptor flag is read.
    /// </summary>
    public static bool SupportSessionRecording(ConnectionType connectionType, string connectionSubType)
    {
        var descriptor = Find(connectionType, connectionSubType);
        if (connectionType == ConnectionType.WebBrowser && connectionSubType != "GoogleChrome")
	        return false;
        return descriptor != null && descriptor.SupportSessionRecording;
    }

    /// <summary>
    /// DataEntry and Group always support user settings; other types need a descriptor that
    /// supports connection overrides.
    /// </summary>
    public static bool SupportUserSettings(ConnectionType connectionType, string connectionSubType)
    {
        if (connectionType == ConnectionType.DataEntry)
            return true;

        if (connectionType == ConnectionType.Group)
            return true;

        var descriptor = Find(connectionType, connectionSubType);

        return descriptor != null && descriptor.SupportConnectionOverrides;
    }

    /// <summary>
    /// Registers the built-in descriptor and connector pairs, runs the add-on loader, then builds
    /// both lookups; the lookups must be built last so they contain everything registered before
    /// them.
    /// </summary>
    private static void Load()
    {
        // The order of the calls below is the search order within each ConnectionType, because
        // Find and FindConnector stop at the first IsOfType match.
        AddDescriptor(new RDPConnectionTypeDescriptor(), new RDPConnectionConnectorDescriptor());
        AddDescriptor(new NativeFtpConnectionTypeDescriptor(), new NativeFtpConnectionConnectorDescriptor());
        AddDescriptor(new VNCConnectionTypeDescriptor(), new VNCConnectionConnectorDescriptor());
        AddDescriptor(new AppleRemoteDesktopConnectionTypeDescriptor(), new AppleRemoteDesktopConnectionConnectorDescriptor());
        AddDescriptor(new CommandLineConnectionTypeDescriptor(), new CommandLineConnectionConnectorDescriptor());
        AddDescriptor(new TeamViewerConnectionTypeDescriptor(), new TeamViewerConnectionConnectorDescriptor());
        AddDescriptor(new LogMeInConnectionTypeDescriptor(), new LogMeInConnectionConnectorDescriptor());
        AddDescriptor(new CitrixWebConnectionTypeDescriptor(), new CitrixWebConnectionConnectorDescriptor());
        AddDescriptor(new PuttyConnectionTypeDescriptor(), new PuttyConnectionConnectorDescriptor());
        AddDescriptor(new FtpConnectionTypeDescriptor(), new FtpConnectionConnectorDescriptor());
        AddDescriptor(new CitrixConnectionTypeDescriptor(), new CitrixConnectionConnectorDescriptor());
        AddDescriptor(new VirtualPCConnectionTypeDescriptor(), new VirtualPCConnectionConnectorDescriptor());
        AddDescriptor(new VMwareConnectionTypeDescriptor(), new VMwareConnectionConnectorDescriptor());
        AddDescriptor(new HyperVConsoleConnectionTypeDescriptor(), new HyperVConsoleConnectionConnectorDescriptor());
        AddDescriptor(new XenServerConsoleConnectionTypeDescriptor(), new XenServerConsoleConnectionConnectorDescriptor());
        AddDescriptor(new VMwareConsoleConnectionTypeDescriptor(), new VMwareConsoleConnectionConnectorDescriptor());
        AddDescriptor(new HostConnectionTypeDescriptor(), new HostConnectionConnectorDescriptor());
        AddDescriptor(new GatewayConnectionTypeDescriptor(), new GatewayConnectionConnectorDescriptor());
        AddDescriptor(new XWindowConnectionTypeDescriptor(), new XWindowConnectionConnectorDescriptor());
        AddDescriptor(new DamewareConnectionTypeDescriptor(), new DamewareConnectionConnectorDescriptor());
        AddDescriptor(new RadminConnectionTypeDescriptor(), new RadminConnectionConnectorDescriptor());
        AddDescriptor(new PCAnywhereConnectionTypeDescriptor(), new PCAnywhereConnectionConnectorDescriptor());
        AddDescriptor(new RemoteAssistanceConnectionTypeDescriptor(), new RemoteAssistanceConnectionConnectorDescriptor());
        AddDescriptor(new VPNConnectionTypeDescriptor(), new VPNConnectionConnectorDescriptor());
        AddDescriptor(new VirtualBoxConnectionTypeDescriptor(), new VirtualBoxConnectionConnectorDescriptor());
        AddDescriptor(new GroupTypeDescriptor(), new GroupConnectorDescriptor());
        AddDescriptor(new RootTypeDescriptor(), new RootConnectorDescriptor());
        AddDescriptor(new CredentialTypeDescriptor(), new CredentialConnectorDescriptor());
        AddDescriptor(new ConnectionDocumentTypeDescriptor(), new ConnectionDocumentConnectorDescriptor());
        AddDescriptor(new ContactDescriptor(), new ContactConnectorDescriptor());
        AddDescriptor(new DataEntryDescriptor(), new DataEntryConnectorDescriptor());
        AddDescriptor(new HpRGSConnectionTypeDescriptor(), new HpRGSConnectionConnectorDescriptor());
        AddDescriptor(new DropBoxExplorerConnectionTypeDescriptor(), new DropBoxExplorerConnectionConnectorDescriptor());
        AddDescriptor(new S3ConnectionTypeDescriptor(), new S3ConnectionConnectorDescriptor());
        AddDescriptor(new DataReportConnectionTypeDescriptor(), new DataReportConnectionConnectorDescriptor());
        AddDescriptor(new DatabaseConnectionTypeDescriptor(), new DatabaseConnectionConnectorDescriptor());
        AddDescriptor(new InventoryReportConnectionTypeDescriptor(), new InventoryReportConnectionConnectorDescriptor());
        AddDescriptor(new PowerShellConnectionTypeDescriptor(), new PowerShellConnectionConnectorDescriptor());
        AddDescriptor(new IntelAMTConnectionTypeDescriptor(), new IntelAMTConnectionConnectorDescriptor());
        AddDescriptor(new AzureConnectionTypeDescriptor(), new AzureConnectionConnectorDescriptor());
        AddDescriptor(new ScreenConnectConnectionTypeDescriptor(), new ScreenConnectConnectionConnectorDescriptor());
        AddDescriptor(new AzureTableStorageConnectionTypeDescriptor(), new AzureTableStorageConnectionConnectorDescriptor());
        AddDescriptor(new AwsConsoleConnectionTypeDescriptor(), new AwsConsoleConnectionConnectorDescriptor());
        AddDescriptor(new OneDriveExplorerConnectionTypeDescriptor(), new OneDriveExplorerConnectionConnectorDescriptor());
        AddDescriptor(new SNMPReportConnectionTypeDescriptor(), new SNMPReportConnectionConnectorDescriptor());
        AddDescriptor(new SessionToolDescriptor(), new SessionToolConnectorDescriptor());
        AddDescriptor(new ActiveDirectoryConsoleConnectionTypeDescriptor(), new ActiveDirectoryConsoleConnectionConnectorDescriptor());
        AddDescriptor(new ConnectionSyncTypeDescriptor(), new ConnectionSyncConnectorDescriptor());
        AddDescriptor(new PlayListConnectionTypeDescriptor(), new PlayListConnectionConnectorDescriptor());
        AddDescriptor(new TerminalConsoleConnectionTypeDescriptor(), new TerminalConsoleConnectionConnectorDescriptor());
        AddDescriptor(new ITermConnectionTypeDescriptor(), new ITermConnectionConnectorDescriptor());
        AddDescriptor(new SplunkConnectionTypeDescriptor(), new SplunkConnectionConnectorDescriptor());
        AddDescriptor(new DataSourceConnectionTypeDescriptor(), new DataSourceConnectionConnectorDescriptor());
        AddDescriptor(new NativeSshTunnelConnectionTypeDescriptor(), new NativeSshTunnelConnectionConnectorDescriptor());
        AddDescriptor(new NativePortForwardConnectionTypeDescriptor(), new NativePortForwardConnectionConnectorDescriptor());
        AddDescriptor(new NativeSshShellConnectionTypeDescriptor(), new NativeSshShellConnectionConnectorDescriptor());
        AddDescriptor(new NativeTelnetConnectionTypeDescriptor(), new NativeTelnetConnectionConnectorDescriptor());
        AddDescriptor(new IDracConnectionTypeDescriptor(), new IDracConnectionConnectorDescriptor());
        AddDescriptor(new ILOConnectionTypeDescriptor(), new ILOConnectionConnectorDescriptor());
        AddDescriptor(new ProxyTunnelConnectionTypeDescriptor(), new ProxyTunnelConnectionConnectorDescriptor());
        AddDescriptor(new NativeSftpConnectionTypeDescriptor(), new NativeSftpConnectionConnectorDescriptor());
        AddDescriptor(new NativeScpConnectionTypeDescriptor(), new NativeScpConnectionConnectorDescriptor());
        AddDescriptor(new BeyondTrustPasswordSafeConnectionTypeDescriptor(), new BeyondTrustPasswordSafeConnectionConnectorDescriptor());
        AddDescriptor(new BeyondTrustPasswordSafeConsoleConnectionTypeDescriptor(), new BeyondTrustPasswordSafeConsoleConnectionConnectorDescriptor());
        AddDescriptor(new SpiceworksConnectionTypeDescriptor(), new SpiceworksConnectionConnectorDescriptor());
        AddDescriptor(new GoToAssistConnectionTypeDescriptor(), new GoToAssistConnectionConnectorDescriptor());
        AddDescriptor(new GoogleDriveConnectionTypeDescriptor(), new GoogleDriveConnectionConnectorDescriptor());
        AddDescriptor(new NativeTftpConnectionTypeDescriptor(), new NativeTftpConnectionConnectorDescriptor());
        AddDescriptor(new NativeSerialConnectionTypeDescriptor(), new NativeSerialConnectionConnectorDescriptor());
        AddDescriptor(new JumpDesktopConnectionTypeDescriptor(), new JumpDesktopConnectionConnectorDescriptor());
        AddDescriptor(new RepositoryConnectionTypeDescriptor(), new RepositoryConnectionConnectorDescriptor());
        AddDescriptor(new SmartFolderConnectionTypeDescriptor(), new SmartFolderConnectionConnectorDescriptor());
        AddDescriptor(new AzureBlobStorageConnectionTypeDescriptor(), new AzureBlobStorageConnectionConnectorDescriptor());
        AddDescriptor(new FileExplorerConnectionTypeDescriptor(), new FileExplorerConnectionConnectorDescriptor());
        AddDescriptor(new VMwareVmrcConnectionTypeDescriptor(), new VMwareVmrcConnectionConnectorDescriptor());
        AddDescriptor(new WaykConnectionTypeDescriptor(), new WaykConnectionConnectorDescriptor());
        AddDescriptor(new WaykDenConnectionTypeDescriptor(), new WaykDenConnectionConnectorDescriptor());
        AddDescriptor(new WebBrowserConnectionTypeDescriptor(), new WebBrowserConnectionConnectorDescriptor());
        AddDescriptor(new WebDavConnectionTypeDescriptor(), new WebDavConnectionConnectorDescriptor());
        AddDescriptor(new WindowsVirtualPCConnectionTypeDescriptor(), new WindowsVirtualPCConnectionConnectorDescriptor());
        AddDescriptor(new CyberArkPSMConnectionTypeDescriptor(), new CyberArkPSMConnectionConnectorDescriptor());
        AddDescriptor(new CyberArkJumpConnectionTypeDescriptor(), new CyberArkJumpConnectionConnectorDescriptor());

        // Runs after the built-in registrations and before the lookups are built.
        AddOnManager.Load();

        // ToLookup copies the current lists into new structures, so later calls to AddDescriptor
        // change descriptors and connectors but not these lookups.
        descriptorsLookup = descriptors.ToLookup(d => d.ConnectionType, d => d);
        descriptorConnectorsLookup = connectors.ToLookup(d => d.Descriptor.ConnectionType, g => g);
    }
}
