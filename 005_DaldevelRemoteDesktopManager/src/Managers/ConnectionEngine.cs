/*
 * Keeps one data source's connections in memory and answers queries over them: typed views,
 * lookups by ID or group, parent and link searches, security settings, and the root entry. The
 * data source is held only through a weak reference, so most members reach it through DataSource,
 * which becomes null once it has been collected. Nearly every typed view filters
 * InternalConnectionList.List with a predicate, and if anything throws it logs the exception and
 * returns an empty array. In private vault mode, settings are forwarded to the parent data
 * source's engine, and the security provider name and settings come from the user settings. The
 * root connection has its own lock, and the isNew flag connects InitRootConnection to SaveRoot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public class ConnectionEngine : IConnectionEngine
    {
        /// <summary>
        /// One empty instance shared by every engine; the DataSourceSettings getter returns it
        /// instead of null while no settings have been assigned.
        /// </summary>
        private static readonly DataSourceSettings emptyDataSourceSettings = new DataSourceSettings();
        /// <summary>
        /// Maps group name to a weak reference to its group connection. FindConnectionGroup fills
        /// it from GroupsCached, GetConnectionGroupThreadSafe drops entries whose target was
        /// collected, and Reset clears it.
        /// </summary>
        private readonly Dictionary<string, WeakReference> groupsDictionary = new Dictionary<string, WeakReference>();

        /// <summary>
        /// Backing store for Connections, ConnectionsCache and nearly every typed view below.
        /// </summary>
        private readonly InternalConnectionList internalConnectionList = new InternalConnectionList();
        /// <summary>
        /// Exposed as Templates and returned for ConnectionContent.SharedTemplates; Reset clears it
        /// only when clearTemplates is true.
        /// </summary>
        private readonly SortableBindingList<Connection> sharedTemplates = new SortableBindingList<Connection>();
        /// <summary>
        /// Built once in the constructor with this engine; the Stats getter recounts before each
        /// return.
        /// </summary>
        private readonly ConnectionEngineStats stats;
        /// <summary>
        /// Cache for GetVirtualGroupConnection, kept apart from groupsDictionary so virtual groups
        /// never shadow real ones in FindConnectionGroup's first lookup.
        /// </summary>
        private readonly Dictionary<string, WeakReference> virtualGroupsDictionary = new Dictionary<string, WeakReference>();

        /// <summary>
        /// Null until the DataSourceSettings setter runs and again after ClearDataSourceSettings;
        /// HasDataSourceSettings and SecurityProviderName read this field directly.
        /// </summary>
        private DataSourceSettings dataSourceSettings;
        /// <summary>
        /// Holds the last private vault settings string that SecurityProviderSettings read or
        /// generated; nothing else reads it.
        /// </summary>
        private string privateVaultSecurityProviderSettings;
        /// <summary>
        /// Lazily resolved by the SecurityProvider getter. ClearDataSourceSettings and
        /// ClearDataSourceSettings-only paths reset it to null so the next read looks it up again
        /// by name.
        /// </summary>
        private ISecurityProvider securityProvider;
        /// <summary>
        /// Replaced by SetDataSource; DataSourceID and RepositoryID are not refreshed when that
        /// happens.
        /// </summary>
        private WeakReference<BaseConnectionDataSource> weakDataSource;
        /// <summary>
        /// True only between InitRootConnection and the next SaveRoot or RootConnection assignment;
        /// SaveRoot uses it to choose between adding and saving.
        /// </summary>
        private bool isNew;
        private Connection rootConnection;
        /// <summary>
        /// Guards every write to rootConnection. The null checks in EnsureRootConnectionExists and
        /// HasRootConnection read the field without taking it.
        /// </summary>
        private readonly object rootConnectionLock = new object();

        /// <summary>
        /// ID and RepositoryID are copied now, so both stay readable after the weakly held data
        /// source is gone.
        /// </summary>
        internal ConnectionEngine(BaseConnectionDataSource dataSource)
        {
            weakDataSource = new WeakReference<BaseConnectionDataSource>(dataSource);
            DataSourceID = dataSource.ID;
            RepositoryID = dataSource.RepositoryID;

            stats = new ConnectionEngineStats(this);
        }

        public Connection[] ApplicationTools
        {
            get
            {
                // Any exception raised by the predicate, for example by a null entry, is logged at
                // debug level and turns the whole result into an empty array.
                try
                {
                    return InternalConnectionList.List.Where(connection =>
                        ConnectionDefinitionManager.IsApplicationTool(connection, true)).ToArray();
                }
                catch (Exception ex)
                {
                    LogManager.LogDebug(ex);
                    return new Connection[0];
                }
            }
        }

        public Connection[] Computers
        {
            get
            {
                try
                {
                    // Only RAASClassic entries count here. Null entries and shared templates are
                    // skipped.
                    return InternalConnectionList.List.Where(connection =>
                        connection != null &&
                        connection.ConnectionType == ConnectionType.RAASClassic &&
                        !connection.SharedTemplate).ToArray();
                }
                catch (Exception ex)
                {
                    LogManager.LogDebug(ex);
                    return new Connection[0];
                }
            }
        }

        public Connection[] Connections
        {
            get
            {
                // Sorting is skipped while the data source is in a batch, so during a batch the
                // array comes back in the list's current order. With no data source at all, the
                // list is always sorted.
                if (DataSource == null || !DataSource.IsInBatch)
                {
                    InternalConnectionList.Sort();
                }

                return InternalConnectionList.ToArray();
            }
        }

        public Connection[] ConnectionsCache
        {
            get
            {
                try
                {
                    // In private vault mode, every read made before IsLoaded becomes true calls
                    // PrivateConnectionManager.Refresh first; this getter never sets IsLoaded
                    // itself. If DataSource is null, this line throws and the catch below still
                    // returns the list.
                    if (DataSource.PrivateVaultMode && !IsLoaded)
                    {
                        PrivateConnectionManager.Refresh(DataSource);
                    }

                    return InternalConnectionList.ToArray();
                }
                catch (Exception ex)
                {
                    // Unlike the typed views, a failure here still returns the current list rather
                    // than an empty array.
                    LogManager.LogDebug(ex);
                    return InternalConnectionList.ToArray();
                }
            }
        }

        public Connection[] ConnectionStrings
        {
            get
            {
                try
                {
                    // Credential entries qualify only when their credential type is
                    // ConnectionString. A null entry throws, which empties the whole result.
                    return InternalConnectionList.List.Where(connection =>
                        connection.ConnectionType == ConnectionType.Credential &&
                        connection.Credentials.CredentialType == CredentialResolverConnectionType.ConnectionString &&
                        !connection.SharedTemplate).ToArray();
                }
                catch (Exception ex)
                {
                    LogManager.LogDebug(ex);
                    return new Connection[0];
                }
            }
        }

        public Connection[] ConnectionWithSubConnections
        {
            get
            {
                // Top-level entries come first, then the direct children of each in turn. For A
                // with children a1 and a2, followed by B, the result is [A, B, a1, a2].
                // Grandchildren are not included. Null top-level entries are copied through as
                // they are, and are skipped only when children are gathered.
                var list = new List<Connection>();
                var connections = ConnectionsCache;
                list.AddRange(connections);
                foreach (var connection in connections.Where(connection => connection != null && connection.Children.Length != 0))
                {
                    list.AddRange(connection.Children);
                }

                return list.ToArray();
            }
        }

        public Connection[] Contacts
        {
            get
            {
                try
                {
                    return InternalConnectionList.List.Where(connection =>
                        ConnectionDefinitionManager.IsContactType(connection, true)).ToArray();
                }
                catch (Exception ex)
                {
                    LogManager.LogDebug(ex);
                    return new Connection[0];
                }
            }
        }

        public Connection[] Credentials
        {
            get
            {
                try
                {
                    return InternalConnectionList.List.Where(connection =>
                        ConnectionDefinitionManager.IsCredentialType(connection, true)).ToArray();
                }
                catch (Exception ex)
                {
                    LogManager.LogDebug(ex);
                    return new Connection[0];
                }
            }
        }

        public Connection[] CredentialsAndCredentialDataEntries
        {
            get
            {
                try
                {
                    // Includes children from ConnectionWithSubConnections. The result holds plain
                    // credentials plus data entries whose DataEntry has the Credential type,
                    // excluding shared templates.
                    return ConnectionWithSubConnections.Where(connection => !connection.SharedTemplate &&
                               (connection.ConnectionType == ConnectionType.Credential ||
                               (connection.ConnectionType == ConnectionType.DataEntry && connection.DataEntry.HasType(DataEntryConnectionType.Credential)))).ToArray();
                }
                catch (Exception ex)
                {
                    LogManager.LogDebug(ex);
                    return new Connection[0];
                }
            }
        }

        public Connection[] CredentialsWithSubConnections
        {
            get
            {
                try
                {
                    // Same test as Credentials, but it also covers the direct children of each
                    // entry.
                    return ConnectionWithSubConnections.Where(
                        connection => ConnectionDefinitionManager.IsCredentialType(connection, true)).ToArray();
                }
                catch (Exception ex)
                {
                    LogManager.LogDebug(ex);
                    return new Connection[0];
                }
            }
        }

        public Connection[] DataEntries
        {
            get
            {
                try
                {
                    return InternalConnectionList.List.Where(connection =>
                        ConnectionDefinitionManager.IsDataEntryType(connection, true)).ToArray();
                }
                catch (Exception ex)
                {
                    LogManager.LogDebug(ex);
                    return new Connection[0];
                }
            }
        }

        public BaseConnectionDataSource DataSource
        {
            get
            {
                // Yields null once the data source has been collected.
                weakDataSource.TryGetTarget(out var dataSource);
                return dataSource;
            }
        }

        public Guid DataSourceID { get; private set; }

        public DataSourceSettings DataSourceSettings
        {
            get
            {
                // A private vault keeps no settings of its own: reads and writes both go to the
                // parent data source's engine, and no local field is touched.
                if (DataSource.PrivateVaultMode)
                {
                    return DataSource.PrivateVaultParentDataSource.Engine.DataSourceSettings;
                }

                if (dataSourceSettings == null)
                {
                    // An engine with no settings yet answers with the shared empty instance, never
                    // null.
                    return emptyDataSourceSettings;
                }

                return dataSourceSettings;
            }

            set
            {
                if (DataSource.PrivateVaultMode)
                {
                    DataSource.PrivateVaultParentDataSource.Engine.DataSourceSettings = value;
                    return;
                }

                dataSourceSettings = value;
                // Runs after the field is stored, so the engine passed to ApplyDataSourceSettings
                // already returns the new settings. In private vault mode this call happens in the
                // parent engine instead.
                SecurityManager.ApplyDataSourceSettings(this);
            }
        }

        public Connection[] Documents
        {
            get
            {
                try
                {
                    return InternalConnectionList.List.Where(connection =>
                        ConnectionDefinitionManager.IsDocumentType(connection, true)).ToArray();
                }
                catch (Exception ex)
                {
                    LogManager.LogDebug(ex);
                    return new Connection[0];
                }
            }
        }

        public Connection[] ExistingSessionAsVPNs
        {
            get
            {
                var vpns = new List<Connection>();
                foreach (var connection in InternalConnectionList.List)
                {
                    // Skipped: templates, VPN connections themselves, entries whose VPN mode is
                    // Normal, and entries without an existing session ID.
                    if (connection.SharedTemplate ||
                        connection.ConnectionType == ConnectionType.VPNConnection ||
                        connection.VPN.Mode == VPNMode.Normal ||
                        String.IsNullOrEmpty(connection.VPN.ExistingSessionID))
                    {
                        continue;
                    }

                    // The string overload parses the ID as a GUID; an ID that does not parse
                    // resolves to null and is ignored.
                    var vpn = FindConnection(connection.VPN.ExistingSessionID);
                    // Removes duplicates, so several sessions that point at the same VPN session
                    // add it only once.
                    if (vpn != null && vpns.IndexOf(vpn) < 0)
                    {
                        vpns.Add(vpn);
                    }
                }

                return vpns.ToArray();
            }
        }

        public Connection[] Groups
        {
            get
            {
                try
                {
                    return InternalConnectionList.List.Where(connection =>
                        ConnectionDefinitionManager.IsGroupType(connection, true)).ToArray();
                }
                catch (Exception ex)
                {
                    LogManager.LogDebug(ex);
                    return new Connection[0];
                }
            }
        }

        /// <summary>
        /// Group name to group connection, built by InternalConnectionList; FindConnectionGroup
        /// falls back to it after missing its weak cache.
        /// </summary>
        public Dictionary<string, Connection> GroupsCached =>
            InternalConnectionList.GroupsCached;

        public Connection[] Hosts
        {
            get
            {
                try
                {
                    // Searches children as well. Shared templates are excluded.
                    return ConnectionWithSubConnections.Where(connection =>
                        !connection.SharedTemplate && connection.ConnectionType == ConnectionType.Host).ToArray();
                }
                catch (Exception ex)
                {
                    LogManager.LogDebug(ex);
                    return new Connection[0];
                }
            }
        }

        public InternalConnectionList InternalConnectionList =>
             internalConnectionList;

        public bool IsLoaded { get; set; }

        /// <summary>
        /// Reports false once the data source is gone, instead of throwing.
        /// </summary>
        public bool IsOffline =>
            (DataSource)?.IsOffline ?? false;

        public Connection[] MacroOrScriptOnly
        {
            get
            {
                try
                {
                    return InternalConnectionList.List.Where(connection =>
                        !connection.SharedTemplate && SessionToolManager.IsMacroOrScriptOnly(connection)).ToArray();
                }
                catch (Exception ex)
                {
                    LogManager.LogDebug(ex);
                    return new Connection[0];
                }
            }
        }

        public Connection[] Macros
        {
            get
            {
                try
                {
                    return InternalConnectionList.List.Where(connection =>
                        !connection.SharedTemplate && SessionToolManager.IsMacro(connection)).ToArray();
                }
                catch (Exception ex)
                {
                    LogManager.LogDebug(ex);
                    return new Connection[0];
                }
            }
        }

        public Connection[] MacroScriptTools
        {
            get
            {
                try
                {
                    return InternalConnectionList.List.Where(connection =>
                        !connection.SharedTemplate && SessionToolManager.IsMacroScriptTool(connection)).ToArray();
                }
                catch (Exception ex)
                {
                    LogManager.LogDebug(ex);
                    return new Connection[0];
                }
            }
        }

        public BaseOfflineEngine OfflineEngine => DataSource.OfflineEngine;

        /// <summary>
        /// Connection ID to parent, built by InternalConnectionList; FindParent uses it when an
        /// entry has no direct Parent.
        /// </summary>
        public Dictionary<Guid, Connection> Parents =>
            InternalConnectionList.ParentsCached;

        public Connection[] Phonebooks
        {
            get
            {
                try
                {
                    // Only Document entries of the Phonebook document type, excluding shared
                    // templates.
                    return InternalConnectionList.List.Where(connection =>
                        !connection.SharedTemplate &&
                        connection.ConnectionType == ConnectionType.Document &&
                        connection.Document.DocumentType == DocumentConnectionType.Phonebook).ToArray();
                }
                catch (Exception ex)
                {
                    LogManager.LogDebug(ex);
                    return new Connection[0];
                }
            }
        }

        public Connection[] QuickScriptSupportedOnly
        {
            get
            {
                try
                {
                    // The predicate is passed as a method group, and this view does not exclude
                    // shared templates itself.
                    return InternalConnectionList.List.Where(SessionToolTypeService.IsQuickScriptSupported).ToArray();
                }
                catch (Exception ex)
                {
                    LogManager.LogDebug(ex);
                    return new Connection[0];
                }
            }
        }

        public string RepositoryID { get; private set; }

        public ISecurityProvider SecurityProvider
        {
            get
            {
                // A cached provider is returned at once. Otherwise it is looked up by name and
                // stored even when the lookup gives null, so a null result is looked up again on
                // the next read.
                if (securityProvider != null)
                {
                    return securityProvider;
                }

                securityProvider = SecurityProviderManager.FindSecurityProvider(SecurityProviderName);

                return securityProvider;
            }

            set
            {
                // Also pushes the name through SecurityProviderName, which in private vault mode
                // saves the user settings straight away. A null value is stored first and then
                // throws on value.Name.
                securityProvider = value;
                SecurityProviderName = value.Name;
            }
        }

        public string SecurityProviderName
        {
            get
            {
                if (!DataSource.PrivateVaultMode)
                {
                    // Outside private vault mode the name comes only from assigned settings: with
                    // none assigned this is null, not the empty instance's value.
                    return dataSourceSettings?.SecurityProviderName;
                }

                if (!DataSource.Security.IsPrivateVaultSecurityProviderSupported)
                {
                    // A private vault whose data source cannot use a security provider always
                    // reports the no-provider name.
                    return NoSecurityProvider.ProviderName;
                }

                var userSettingsSecurityProviderName = DataSourceService.UserSettings?.SecurityProviderName;
                // The user's saved provider name wins; an empty or missing one falls back to the
                // data source's default.
                return string.IsNullOrEmpty(userSettingsSecurityProviderName) ? DataSource.DefaultPrivateVaultSecurityProvider : userSettingsSecurityProviderName;
            }

            set
            {
                // Private vault: the value is written to the user settings and saved at once, and
                // silently dropped when there are no user settings.
                if (DataSource.PrivateVaultMode)
                {
                    if (DataSourceService.UserSettings == null)
                    {
                        return;
                    }

                    DataSourceService.UserSettings.SecurityProviderName = value;
                    DataSourceService.SaveUserSettings();
                }
                else if (dataSourceSettings != null)
                {
                    dataSourceSettings.SecurityProviderName = value;
                }
            }
        }

        public string SecurityProviderSettings
        {
            get
            {
                if (!DataSource.PrivateVaultMode)
                {
                    // Goes through the property, so the value may come from the empty instance or
                    // from the parent engine.
                    return DataSourceSettings.SecurityProviderSettings;
                }

                if (!DataSource.Security.IsPrivateVaultSecurityProviderSupported)
                {
                    return String.Empty;
                }

                privateVaultSecurityProviderSettings = DataSourceService.UserSettings.SecurityProviderSettings;
                // Stored user settings that are not blank are returned as they are.
                if (!string.IsNullOrWhiteSpace(privateVaultSecurityProviderSettings))
                {
                    return privateVaultSecurityProviderSettings;
                }

                // On the first read with blank user settings, a shared-password configuration is
                // built from the lower-cased user info ID and serialized. The user settings are
                // then switched to SharedPasswordSecurityProvider and saved, so this getter
                // persists a change. Later reads return the stored string.
                privateVaultSecurityProviderSettings = SerializationManager.SaveObjectToString(new SharedPasswordSecurityProviderConfiguration(UserInfoID.ToLower()));
                DataSourceService.UserSettings.SecurityProviderSettings = privateVaultSecurityProviderSettings;
                DataSourceService.UserSettings.SecurityProviderName = SharedPasswordSecurityProvider.ProviderName;
                DataSourceService.SaveUserSettings();
                return privateVaultSecurityProviderSettings;
            }
        }

        public Connection[] Sessions
        {
            get
            {
                try
                {
                    // The typed views from here on follow the same pattern: filter the internal
                    // list, and turn any exception into a logged empty array.
                    return InternalConnectionList.List.Where(connection =>
                        ConnectionDefinitionManager.IsSessionType(connection, true)).ToArray();
                }
                catch (Exception ex)
                {
                    LogManager.LogDebug(ex);
                    return new Connection[0];
                }
            }
        }

        public Connection[] SessionTools
        {
            get
            {
                try
                {
                    return InternalConnectionList.List.Where(connection => connection != null &&
                        connection.ConnectionType == ConnectionType.SessionTool &&
                        !connection.SharedTemplate).ToArray();
                }
                catch (Exception ex)
                {
                    LogManager.LogDebug(ex);
                    return new Connection[0];
                }
            }
        }

        public ConnectionEngineStats Stats
        {
            get
            {
                // Counts are refreshed on every access, so each read reflects the list as it is at
                // that moment.
                stats?.SetCounts();
                return stats;
            }
        }

        public Connection[] Sync
        {
            get
            {
                try
                {
                    return InternalConnectionList.List.Where(connection =>
                        ConnectionDefinitionManager.IsSyncType(connection, true)).ToArray();
                }
                catch (Exception ex)
                {
                    LogManager.LogDebug(ex);
                    return new Connection[0];
                }
            }
        }

        public SortableBindingList<Connection> Templates =>
            sharedTemplates;

        public Dictionary<string, WeakReference> VirtualGroupsDictionary
        {
            get => virtualGroupsDictionary;
        }

        public Connection[] VPNs
        {
            get
            {
                try
                {
                    // VPN entries as judged by ConnectionDefinitionManager, in list order.
                    return InternalConnectionList.List.Where(connection => ConnectionDefinitionManager.IsVPNType(connection, true)).ToArray();
                }
                catch (Exception ex)
                {
                    LogManager.LogDebug(ex);
                    return new Connection[0];
                }
            }
        }
        internal Dictionary<string, WeakReference> GroupsDictionary => groupsDictionary;

        /// <summary>
        /// Created once by FindConnectionGroup, for a null group name with allowNull false, and
        /// reused after that; Reset does not clear it.
        /// </summary>
        internal Connection NullGroupConnection { get; private set; }

        /// <summary>
        /// Built from the same lower-cased user info ID that SecurityProviderSettings uses in its
        /// generated configuration.
        /// </summary>
        private string PrivateVaultDefaultPassphrase => SharedPasswordSecurityProvider.PreparePassphrase(UserInfoID.ToLower());

        private string UserInfoID => SecurityManager.UserInfoIDValue;

        /// <summary>
        /// After this, outside private vault mode, the next SecurityProvider read looks up a null
        /// name, because SecurityProviderName reads the now-null field.
        /// </summary>
        public void ClearDataSourceSettings()
        {
            dataSourceSettings = null;
            securityProvider = null;
        }

        public SecureString GetPassphrase(ISecurityProvider provider)
        {
            // A passphrase comes back only for a SharedPasswordSecurityProvider on a private vault
            // data source; every other combination gets null.
            return provider is SharedPasswordSecurityProvider == false || !DataSource.PrivateVaultMode
                ? null
                : PrivateVaultDefaultPassphrase.ToSecureString();
        }

        public void InitializePrivateVaultSecurityProvider()
        {
            if (!DataSource.PrivateVaultMode)
            {
                return;
            }

            // When the user already has stored provider settings, the current provider is left
            // alone.
            if (!String.IsNullOrWhiteSpace(DataSourceService.UserSettings.SecurityProviderSettings))
            {
                return;
            }

            // Only the cached field is set; SecurityProviderName and the user settings are not
            // updated by this call.
            securityProvider = DataSource.CreateDefaultPrivateVaultSecurityProvider(PrivateVaultDefaultPassphrase);
        }

        public void Reset(bool clearInternalList = true, bool clearTemplates = true, bool clearRoot = true)
        {
            // The flags name the timing scope. For example, Reset(true, false, true) is timed as
            // "Engine.Clear - ClearInternalList - ClearRoot".
            var internalList = clearInternalList ? " - ClearInternalList" : String.Empty;
            var templates = clearTemplates ? " - ClearTemplates" : String.Empty;
            var root = clearRoot ? " - ClearRoot" : String.Empty;
            using (DebugStopwatchManager.Create($"Engine.Clear{internalList}{templates}{root}", true))
            {
                // The list is always asked to clear and receives the flag itself.
                internalConnectionList.Clear(clearInternalList);
                // Both group caches are emptied whatever the flags are, because they may point at
                // entries that are no longer listed.
                groupsDictionary.Clear();
                virtualGroupsDictionary.Clear();
                if (clearTemplates)
                {
                    Templates.Clear();
                }

                if (clearRoot)
                {
                    ClearRoot();
                }
            }
        }

        public string SecurityProviderFileName()
        {
            if (DataSource.PrivateVaultMode)
            {
                // A private vault's file name also carries the user info ID, as "<data source
                // ID>-<user info ID>"; other data sources use the bare ID.
                return $"{DataSource.ID}-{UserInfoID}";
            }

            return $"{DataSource.ID}";
        }

        public void SetConnectionsPrivateVaultModeIfRequired()
        {
            if (!DataSource.PrivateVaultMode)
            {
                return;
            }

            // Each top-level entry gets the data source's repository ID and is marked private.
            // Children are only marked private, and their RepositoryID is left as it was.
            foreach (var connection in InternalConnectionList.List)
            {
                connection.RepositoryID = DataSource.RepositoryID;
                connection.IsPrivate = true;
                if (connection.Children == null)
                {
                    continue;
                }

                foreach (var child in connection.Children.Where(c => !c.IsPrivate))
                {
                    child.IsPrivate = true;
                }
            }
        }

        internal static Guid ToGuid(string repositoryID)
        {
            // Null or empty gives Guid.Empty; any other string that is not a GUID makes the Guid
            // constructor throw FormatException.
            return String.IsNullOrEmpty(repositoryID) ? Guid.Empty : new Guid(repositoryID);
        }

        internal void SetDataSource(BaseConnectionDataSource dataSource)
        {
            // Only the weak reference changes; DataSourceID and RepositoryID keep the values from
            // the constructor.
            weakDataSource = new WeakReference<BaseConnectionDataSource>(dataSource);
        }

        /// <summary>
        /// The search order is: the root (checked through HasRootConnection so no root is created),
        /// cached top-level entries and their direct children, the private vault engine, and
        /// finally AutoOpenManager's linked connections. groupMain limits only top-level matches in
        /// this engine and the private vault lookup; children and linked connections match on ID
        /// alone.
        /// </summary>
        public Connection FindConnection(Guid connectionId, string groupMain = null)
        {
            try
            {
                if (HasRootConnection && RootConnection.ID == connectionId)
                    return RootConnection;

                foreach (var connection in ConnectionsCache)
                {
                    if (connection == null)
                        continue;

                    if (connection.ID == connectionId)
                    {
                        // When the ID matches but the group does not, the search goes on into this
                        // entry's children and the later entries.
                        if (groupMain == null || connection.GroupMain == groupMain)
                        {
                            return connection;
                        }
                    }
                    foreach (var mini in connection.Children)
                    {
                        if (mini != null && mini.ID == connectionId)
                        {
                            return mini;
                        }
                    }
                }

                // PrivateVault connections
                if (PrivateConnectionManager.IsSupported(DataSource) && !DataSource.PrivateVaultMode)
                {
                    // Only a non-private data source that supports private vaults asks its private
                    // engine. The null-conditional call lets a missing engine fall through to the
                    // linked connections.
                    var private_connection =
                        EngineCurrencyManager.GetPrivateVaultEngineFromDataSource(DataSource)?.FindConnection(connectionId, groupMain);
                    if (private_connection != null)
                        return private_connection;
                }

                var linkedConnections = AutoOpenManager.LinkedConnections;
                // A missing linked list ends the search with null; the braced block that follows
                // is only a scope.
                if (linkedConnections == null) return null;
                {
                    foreach (var connection in linkedConnections)
                    {
                        if (connection == null)
                            continue;
                        if (connection.ID == connectionId)
                        {
                            return connection;
                        }

                        foreach (var mini in connection.Children)
                        {
                            if (mini != null && mini.ID == connectionId)
                            {
                                return mini;
                            }
                        }
                    }
                }

                return null;
            }
            catch (NullReferenceException ex)
            {
                LogManager.LogDebug(ex);
                return null;
            }
        }

        public Connection FindConnection(Guid? connectionId)
        {
            // A null ID gives null without searching.
            return !connectionId.HasValue ? null : FindConnection(connectionId.Value);
        }

        public Connection FindConnection(string connectionId)
        {
            // A string that does not parse, such as "abc", gives null instead of throwing.
            return (!Guid.TryParse(connectionId, out var result)) ? null : FindConnection(result);
        }

        public Connection FindConnectionGroup(string groupName, bool allowNull = true)
        {
            try
            {
                if (groupName == null)
                {
                    // A null name gives null, or with allowNull false the single shared
                    // NullGroupConnection, created on first use.
                    return allowNull == true ? null : NullGroupConnection ??
                        (NullGroupConnection = ConnectionManager.CreateVirtualGroupConnection(null));
                }

                // The lookup order is: the weak cache, then GroupsCached, then either null or a
                // virtual group.
                var group = GetConnectionGroupThreadSafe(GroupsDictionary, groupName);
                if (group != null)
                {
                    return group;
                }

                Dictionary<string, Connection> groupsCached;
                try
                {
                    groupsCached = InternalConnectionList.GroupsCached;
                }
                catch (Exception e)
                {
                    LogManager.LogDebug(e);
                    // Failing to build GroupsCached gives null even when allowNull is false.
                    return null;
                }

                if (groupsCached.ContainsKey(groupName))
                {
                    group = groupsCached[groupName];
                }

                if (group != null)
                {
                    // Real groups are cached only weakly, so a collected group is fetched from
                    // GroupsCached again.
                    SetConnectionThreadSafe(GroupsDictionary, groupName, @group);
                    return group;
                }

                // With allowNull false, a missing group becomes a virtual group from
                // VirtualGroupsDictionary, which is never stored in GroupsDictionary.
                return allowNull == true ? null : GetVirtualGroupConnection(groupName);
            }
            catch (Exception exc)
            {
                LogManager.LogDebug(exc);
                return null;
            }
        }

        public Connection[] FindConnectionGroups(string groupName)
        {
            try
            {
                var connections = ConnectionsCache;
                if (ArrayUtils.IsNullOrEmpty(connections))
                {
                    return new Connection[0];
                }

                var list = new List<Connection>();
                foreach (var c in connections)
                {
                    // Needs an exact GroupMain match, so child groups are not included, and a null
                    // name matches groups whose GroupMain is null. Only top-level entries are
                    // checked.
                    if (c != null && c.ConnectionType == ConnectionType.Group && c.GroupMain == groupName)
                    {
                        list.Add(c);
                    }
                }

                return list.ToArray();
            }
            catch (Exception ex)
            {
                LogManager.LogDebug(ex);
                return new Connection[0];
            }
        }

        public Connection FindConnectionParent(Connection item)
        {
            if (item?.Parent == null)
            {
                return null;
            }

            var parent = FindConnection(item.Parent.ID);
            if (parent != null)
            {
                return parent;
            }

            var connections = item.IsPrivate ? PrivateConnectionManager.Engine.ConnectionsCache : ConnectionsCache;
            if (connections == null)
            {
                return null;
            }

            foreach (var connection in connections.Where(c => c?.Children.Length > 0).ToArray())
            {
                foreach (var child in connection.Children)
                {
                    if (child != null && child.ID == item.ID)
                    {
                        return connection;
                    }
                }
            }

            return null;
        }

        public Connection[] FindConnections(ConnectionContent connectionContent)
        {
            switch (connectionContent)
            {
                case ConnectionContent.All:
                    return Connections;
                case ConnectionContent.Sessions:
                    return Sessions;
                case ConnectionContent.LocalTemplates:
                    return TemplateService.LocalTemplates.ToArray();
                case ConnectionContent.SharedTemplates:
                    return Templates.ToArray();
                case ConnectionContent.Credentials:
                    return Credentials;
                case ConnectionContent.CredentialsAndCredentialDataEntries:
                    return CredentialsAndCredentialDataEntries;
                case ConnectionContent.CredentialsWithSubConnections:
                    return CredentialsWithSubConnections;
                case ConnectionContent.ConnectionStrings:
                    return ConnectionStrings;
                case ConnectionContent.VPNs:
                    return VPNs;
                case ConnectionContent.Groups:
                    return Groups;
                case ConnectionContent.SessionTools:
                    return SessionTools;
                case ConnectionContent.ApplicationTools:
                    return ApplicationTools;
                case ConnectionContent.Contacts:
                    return Contacts;
                case ConnectionContent.DataEntries:
                    return DataEntries;
                case ConnectionContent.Computers:
                    return Computers;
                case ConnectionContent.MacroOrScriptOnly:
                    return MacroOrScriptOnly;
                case ConnectionContent.Macros:
                    return Macros;
                case ConnectionContent.Documents:
                    return Documents;
                case ConnectionContent.Phonebooks:
                    return Phonebooks;
                case ConnectionContent.SyncReports:
                    return SyncTypeService.SyncConnections.ToArray();
                case ConnectionContent.MacroScriptTools:
                    return MacroScriptTools;
                case ConnectionContent.Hosts:
                    return Hosts;
            }

            return new Connection[0];
        }

        public Connection[] FindConnectionsInGroup(string groupName)
        {
            try
            {
                var connections = ConnectionsCache;
                if (ArrayUtils.IsNullOrEmpty(connections))
                {
                    return new Connection[0];
                }

                if (String.IsNullOrEmpty(groupName))
                {
                    // An empty name returns the whole cache, null entries included.
                    return connections;
                }

                // Matches the group itself and its descendants. "A\B" matches "A\B" and "A\B\C"
                // but not "A\BC", because the prefix includes the separator.
                return connections.Where(c => c?.GroupMain != null &&
                    (c.GroupMain == groupName || c.GroupMain.StartsWith(groupName + "\\"))).ToArray();
            }
            catch (Exception ex)
            {
                // Errors here go through a different logging call than the rest of the engine.
                LogManager.LogSilentErrorWithoutErrorHandling(ex);
                return new Connection[0];
            }
        }

        public LinkedConnectionInfo[] FindLinkedConnections(Connection connection)
        {
            if (connection == null)
            {
                return new LinkedConnectionInfo[0];
            }

            var linkedConnectionsList = new List<LinkedConnectionInfo>();
            // Private connections are scanned first, then this engine's Connections, which may
            // sort the list. Each top-level entry and its direct children are tested.
            foreach (var connect in PrivateConnectionManager.Connections)
            {
                IsLinkedConnection(connection, connect, linkedConnectionsList);
                foreach (var child in connect.Children)
                {
                    IsLinkedConnection(connection, child, linkedConnectionsList);
                }
            }

            foreach (var connect in Connections)
            {
                IsLinkedConnection(connection, connect, linkedConnectionsList);
                foreach (var child in connect.Children)
                {
                    IsLinkedConnection(connection, child, linkedConnectionsList);
                }
            }

            return linkedConnectionsList.ToArray();
        }

        /// <summary>
        /// Adds at most one entry per call. A session-execution credential override that points at
        /// the original wins, and the direct credential fields are checked only when no override
        /// matches. IDs are compared as strings against Guid.ToString(), which is lower-case with
        /// hyphens.
        /// </summary>
        private static void IsLinkedConnection(Connection originalConnection, Connection linkedConnection,
            List<LinkedConnectionInfo> connectionInfoList)
        {
            if (originalConnection == null || linkedConnection == null || connectionInfoList == null)
            {
                return;
            }
            if (ConnectionOverrideManager.HasCredentialsOverride(linkedConnection, OverrideMode.SessionExecutionOnly) &&
                (ConnectionOverrideManager.GetConnectionOverride(linkedConnection, OverrideMode.SessionExecutionOnly).CredentialConnectionID ==
                originalConnection.ID.ToString() || ConnectionOverrideManager.GetConnectionOverride(linkedConnection, OverrideMode.SessionExecutionOnly).PersonalCredentialConnectionID ==
                originalConnection.ID.ToString()))
            {
                connectionInfoList.Add(new LinkedConnectionInfo(linkedConnection, LinkedConnectionInfoOrigin.CredentialsOverride));
            }
            else if (linkedConnection.CredentialConnectionID == originalConnection.ID.ToString() ||
                linkedConnection.Tools.CredentialConnectionID == originalConnection.ID.ToString() ||
                linkedConnection.Tools.IntelAMTCredentialConnectionID == originalConnection.ID.ToString() ||
                linkedConnection.Tools.IntelAMTKVMCredentialConnectionID == originalConnection.ID.ToString() ||
                linkedConnection.Tools.ILOCredentials.CredentialConnectionID == originalConnection.ID.ToString() ||
                linkedConnection.Tools.SpiceworksCredentials.CredentialConnectionID == originalConnection.ID.ToString() ||
                linkedConnection.PrivateKeyConnectionID == originalConnection.ID.ToString())
            {
                connectionInfoList.Add(new LinkedConnectionInfo(linkedConnection, LinkedConnectionInfoOrigin.OriginalConnection));
            }
        }

        public Connection FindParent(Connection connection, bool followGroup = false)
        {
            if (connection == null)
            {
                return null;
            }

            // if group, get previous one on the list
            if (connection.ConnectionType == ConnectionType.Group)
            {
                // A group has no parent unless followGroup is set.
                if (!followGroup)
                {
                    return null;
                }

                var groups = GroupConnectionTypeManager.GetInheritedGroups(connection);
                if (!ArrayUtils.IsNullOrEmpty(groups))
                {
                    // Takes the next-to-last inherited group: for [G1, G2, G3] it returns G2, and
                    // a single-element list gives null.
                    return groups.AsEnumerable().Reverse().Skip(1).FirstOrDefault();
                }

                return null;
            }

            // A direct Parent reference wins over the Parents map.
            if (connection.Parent != null)
            {
                return connection.Parent;
            }

            var parents = Parents;
            if (parents == null || parents.IsEmpty())
            {
                return null;
            }

            if (parents.ContainsKey(connection.ID))
            {
                return parents[connection.ID];
            }

            return null;
        }

        public string FindParentGroup(string currentGroup)
        {
            // Null or empty input is returned unchanged.
            if (String.IsNullOrEmpty(currentGroup))
                return currentGroup;
            // Empty segments are dropped. A path with one segment gives an empty string; otherwise
            // the last segment is removed and the rest is rejoined with backslashes.
            var sub = currentGroup.Split(new[] {"\\"}, StringSplitOptions.RemoveEmptyEntries);
            if (sub.Length < 2)
                return string.Empty;
            var list = new List<string>(sub);
            list.RemoveAt(list.Count - 1);
            return StringUtils.Concat(list.ToArray(), "\\");
        }

        public Connection[] FindVPNLinkedConnections(Connection connection)
        {
            // A null connection gives an empty array. Otherwise any entry or child whose
            // existing-session, Windows or Mac VPN link field equals this ID as a string matches.
            return (connection == null) ? new Connection[0]
                : ConnectionWithSubConnections.Where(c =>
                    (c.VPN.ExistingSessionID == connection.ID.ToString() ||
                    c.VPN.VPNLinkWindowsID == connection.ID.ToString()) ||
                    c.VPN.VPNLinkMacID == connection.ID.ToString()).ToArray();
        }

        public Connection[] GetSecureConnectionGroups()
        {
            // Reads the cache, so a private vault may refresh first.
            return ConnectionsCache.Where(c => c.IsSecureGroup).ToArray();
        }

        public Connection GetVirtualGroupConnection(string groupName)
        {
            // A live cached virtual group is reused; a collected one is created again and cached.
            var group = GetConnectionGroupThreadSafe(VirtualGroupsDictionary, groupName);
            if (group != null)
            {
                return group;
            }

            group = ConnectionManager.CreateVirtualGroupConnection(groupName);
            SetConnectionThreadSafe(VirtualGroupsDictionary, groupName, @group);

            return group;
        }

        private static Connection GetConnectionGroupThreadSafe(
            Dictionary<string, WeakReference> dictionary, string groupName)
        {
            if (dictionary == null)
            {
                return null;
            }

            // Locks on the dictionary itself, the same object SetConnectionThreadSafe locks, so
            // reads and replacements cannot interleave.
            lock (dictionary)
            {
                try
                {
                    if (dictionary.TryGetValue(groupName, out var weakReference))
                    {
                        // IsAlive can turn false before Target is read, in which case the cast
                        // gives null and the caller treats it as a miss.
                        if (weakReference != null && weakReference.IsAlive)
                        {
                            return weakReference.Target as Connection;
                        }

                        // Dead or null references are removed, so their keys do not build up.
                        dictionary.Remove(groupName);
                    }
                }
                catch (KeyNotFoundException)
                {
                }
            }

            return null;
        }

        private static void SetConnectionThreadSafe(
            Dictionary<string, WeakReference> dictionary, string groupName, Connection connection)
        {
            if (dictionary == null)
            {
                return;
            }

            lock (dictionary)
            {
                // Removing first means an existing key never makes Add throw; this gives replace
                // semantics.
                if (dictionary.ContainsKey(groupName))
                {
                    dictionary.Remove(groupName);
                }

                dictionary.Add(groupName, new WeakReference(connection));
            }
        }

        public bool HasCredentialRoot
        {
            get
            {
                // Reads the field, so checking this never creates a root.
                if (rootConnection == null)
                {
                    return false;
                }

                // A root counts as carrying credentials when it links a credential entry or stores
                // a user name or password of its own.
                return !string.IsNullOrEmpty(rootConnection.CredentialConnectionID) ||
                                  String.IsNullOrEmpty(rootConnection.Root.UserName) == false ||
                                  String.IsNullOrEmpty(rootConnection.Root.Password) == false;
            }
        }

        /// <summary>
        /// Whether settings were assigned (a private vault asks its parent's engine), as
        /// DataSourceSettings answers an empty instance until then.
        /// </summary>
        public bool HasDataSourceSettings
        {
            get
            {
                return DataSource.PrivateVaultMode ? DataSource.PrivateVaultParentDataSource.Engine.HasDataSourceSettings : dataSourceSettings != null;
            }
        }

        public bool HasRootConnection
        {
            get
            {
                // Reads the field without calling EnsureRootConnectionExists; FindConnection
                // relies on this to avoid creating a root.
                return rootConnection != null;
            }
        }

        public Connection RootConnection
        {
            get
            {
                // Reading may create a root, but null can still come back when no data source is
                // left, in private vault mode, or before login.
                EnsureRootConnectionExists();

                return rootConnection;
            }

            set
            {
                // Setting the same instance again is ignored, and any non-null value that is not a
                // root entry is dropped without error, leaving the old root in place.
                if (ReferenceEquals(value, rootConnection)) return;
                if (value != null && value.ConnectionType != ConnectionType.Root)
                    return;

                // Clearing isNew makes the next SaveRoot save instead of add.
                isNew = false;

                lock (rootConnectionLock)
                {
                    rootConnection = value;
                }
            }
        }

        public void InitRootConnection()
        {
            lock (rootConnectionLock)
            {
                // The new root is marked as not yet persisted, so the next SaveRoot adds it.
                isNew = true;
                rootConnection = Connection.CreateRoot();
            }
        }

        public void SaveRoot(Connection connection)
        {
            lock (rootConnectionLock)
            {
                // The root field keeps a copy, but the caller's instance is the one added or
                // saved. The RepositoryID default below is applied only to the copy. A null
                // connection throws here.
                rootConnection = connection.Copy();

                if (String.IsNullOrEmpty(rootConnection.RepositoryID))
                {
                    rootConnection.RepositoryID = ConnectionDefinitionManager.DefaultRepositoryID.ToString();
                }

                // The first save after InitRootConnection adds the entry, and every later save
                // updates it. Both calls run while rootConnectionLock is held.
                if (isNew)
                {
                    ConnectionManager.AddConnection(DataSource, connection);
                    isNew = false;
                }
                else
                {
                    ConnectionManager.SaveConnection(DataSource, connection);
                }
            }
        }

        public void EnsureRootConnectionExists()
        {
            // Returns without creating a root when one already exists, when there is no data
            // source, or in private vault mode.
            if (rootConnection != null)
            {
                return;
            }

            if (DataSource == null)
            {
                return;
            }

            if (DataSource.PrivateVaultMode)
            {
                return;
            }

            // A data source that cannot create roots on demand gets one only after login. There,
            // an empty root throws on a development computer and is only logged elsewhere before
            // the root is created.
            if (!DataSource.SupportDynamicRootCreation)
            {
                if (!DataSource.IsLogged)
                {
                    return;
                }

                if (SystemManager.IsDevelopmentComputer)
                {
                    throw new RootException("Root is empty!");
                }

                LogManager.LogDebug("Root is empty!");
            }

            // Replaces the root and sets isNew, so the next SaveRoot adds it.
            InitRootConnection();
        }

        protected void ClearRoot()
        {
            // isNew is left as it was; Reset calls this when clearRoot is true.
            lock (rootConnectionLock)
            {
                rootConnection = null;
            }
        }
    }
}
