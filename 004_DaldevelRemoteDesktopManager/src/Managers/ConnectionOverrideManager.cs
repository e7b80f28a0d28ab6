/*
 * Keeps two in-memory lists of per-connection overrides, one local and one user-scoped, and
 * converts each to and from a compressed, serialized string for storage. Local overrides are
 * persisted through the option extension; user overrides go to the data source and the offline
 * cache. A handler on the offline Saving event copies the current user string into that cache.
 * Lookups match overrides to connections by ID, and Auto mode picks between user and local
 * according to the data source settings. Editing opens a view chosen by connection type, strips
 * PAM credential fields where the type lacks support, replaces the stored entry through
 * AddConnectionOverride, then refreshes the UI.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class ConnectionOverrideManager
    {
        /// <summary>
        /// AddConnectionOverride removes every entry with a connection's ID before adding one, so
        /// it keeps at most one per ID. SetLocalConnectionOverrides adds its array unchanged.
        /// Lookups take the first match.
        /// </summary>
        static readonly List<BaseConnectionOverride> connectionLocalOverrides;
        static readonly List<BaseConnectionOverride> connectionUserOverrides;

        /// <summary>
        /// The static constructor runs once, before any member is first used, so the Saving handler
        /// is subscribed exactly once.
        /// </summary>
        static ConnectionOverrideManager()
        {
            connectionLocalOverrides = new List<BaseConnectionOverride>();
            connectionUserOverrides = new List<BaseConnectionOverride>();

            OfflineManager.Saving += OfflineManager_Saving;
        }

        /// <summary>
        /// Only this flag depends on the enterprise edition; the local list and its save path do
        /// not check it.
        /// </summary>
        public static bool ConnectionLocalOverrideEnabled => RegistrationManager.IsEnterpriseEdition;

        /// <summary>
        /// Returns a copy, so callers cannot change the internal list through it.
        /// </summary>
        public static BaseConnectionOverride[] ConnectionLocalOverrides => connectionLocalOverrides.ToArray();

        public static string ConnectionLocalOverridesSaverString
        {
            get
            {
                // An empty list gives an empty string here, while the user getter returns null in
                // that case.
                if (connectionLocalOverrides.Count == 0)
                {
                    return string.Empty;
                }

                // The list is wrapped in a saver, serialized to a string, then compressed in Ionic
                // mode and encoded as base64.
                return CompressionUtils.CompressStringBase64(SerializationManager.SaveObjectToString(new ConnectionOverrideSaver(connectionLocalOverrides)), CompressionUtilsMode.Ionic);
            }
            set
            {
                // The list is cleared first, so a null or empty value, or a failed load, leaves it
                // empty rather than stale.
                connectionLocalOverrides.Clear();

                if (string.IsNullOrEmpty(value))
                {
                    return;
                }

                var stringToLoad = value;

                try
                {
                    // Both plain XML and compressed base64 are accepted; only non-XML input is
                    // decompressed. If decompression throws, the original string is passed on to
                    // the loader unchanged.
                    if (!SerializationManager.IsXml(stringToLoad))
                    {
                        stringToLoad = CompressionUtils.DecompressBase64AsString(stringToLoad, CompressionUtilsMode.Ionic);
                    }
                }
                catch
                {
                    // ignore because not every user override server is compressed
                }

                ConnectionOverrideSaver overrideSaver;
                // A load failure is logged silently and replaced by an empty saver, so a bad
                // string empties the list instead of throwing.
                try
                {
                    overrideSaver = SerializationManager.LoadObjectFromString<ConnectionOverrideSaver>(stringToLoad, true);
                }
                catch (Exception e)
                {
                    LogManager.LogSilentError(e);
                    overrideSaver = new ConnectionOverrideSaver();
                }

                overrideSaver.Fill(connectionLocalOverrides);
            }
        }

        /// <summary>
        /// Requires a data source whose security supports user overrides, and also requires being
        /// online or having offline editing allowed.
        /// </summary>
        public static bool ConnectionUserOverrideEnabled => ConnectionManager.DataSource != null &&
                                                            ConnectionManager.DataSource.Security.IsConnectionUserOverrideSupported &&
                                                            (!OfflineManager.IsOffline || OfflineManager.AllowOfflineEdit);

        public static BaseConnectionOverride[] ConnectionUserOverrides => connectionUserOverrides.ToArray();

        public static string ConnectionUserOverridesSaverString
        {
            get
            {
                if (connectionUserOverrides.Count == 0)
                {
                    // Null rather than empty. SaveConnectionUserOverrides passes this value
                    // unchanged to the data source and to the offline cache.
                    return null;
                }

                return CompressionUtils.CompressStringBase64(SerializationManager.SaveObjectToString(new ConnectionOverrideSaver(connectionUserOverrides)), CompressionUtilsMode.Ionic);
            }
            set
            {
                // The raw incoming value goes to the offline cache even when it is null or empty,
                // and before any decompression happens.
                connectionUserOverrides.Clear();
                OfflineManager.SetUserOverrides(value);

                if (!string.IsNullOrEmpty(value))
                {
                    // Requires ConnectionManager.DataSource to be set whenever the value is
                    // non-empty. The security cache receives the still-compressed form.
                    ConnectionManager.DataSource.Security.SetCachedUserOverrides(value);
                }

                if (string.IsNullOrEmpty(value))
                {
                    return;
                }

                try
                {
                    if (!SerializationManager.IsXml(value))
                    {
                        // Reassigning value affects only the parsing that follows; the copies
                        // cached above keep the original text.
                        value = CompressionUtils.DecompressBase64AsString(value, CompressionUtilsMode.Ionic);
                    }
                }
                catch
                {
                   // ignore because not every user override server is compressed
                }

                ConnectionOverrideSaver overrideSaver;
                try
                {
                    overrideSaver = SerializationManager.LoadObjectFromString<ConnectionOverrideSaver>(value, true);
                }
                catch (Exception e)
                {
                    LogManager.LogSilentError(e);
                    overrideSaver = new ConnectionOverrideSaver();
                }

                overrideSaver.Fill(connectionUserOverrides);
            }
        }

        /// <summary>
        /// Unlike ConnectionUserOverrideEnabled, this reads DataSource with no null check and
        /// ignores the offline state, so it needs a data source to be set.
        /// </summary>
        public static bool IsConnectionUserOverrideSupported => ConnectionManager.DataSource.Security.IsConnectionUserOverrideSupported;

        /// <summary>
        /// Replace semantics: every override with the connection's ID is removed, then the new one
        /// is added only if it is non-null and non-empty, so passing null or an empty override
        /// deletes the entry. The passed object's ConnectionID is overwritten, and the whole list
        /// is saved. Any mode other than User, Auto included, targets the local list.
        /// </summary>
        public static void AddConnectionOverride(Connection connection, BaseConnectionOverride connectionOverride, OverrideMode overrideMode)
        {
            if (connection == null)
            {
                return;
            }

            GroupConnectionTypeManager.EnsureNonVirtualGroup(connection);

            if (overrideMode == OverrideMode.User)
            {
                DoRemoveConnectionOverride(connection.ID, connectionUserOverrides);

                if (connectionOverride != null && !connectionOverride.IsEmpty)
                {
                    connectionOverride.ConnectionID = connection.ID;
                    connectionUserOverrides.Add(connectionOverride);
                }

                SaveConnectionUserOverrides();
            }
            else
            {
                DoRemoveConnectionOverride(connection.ID, connectionLocalOverrides);

                if (connectionOverride != null && !connectionOverride.IsEmpty)
                {
                    connectionOverride.ConnectionID = connection.ID;
                    connectionLocalOverrides.Add(connectionOverride);
                }

                SaveConnectionLocalOverrides();
            }
        }

        public static void ApplyOverride(Connection connection, OverrideMode mode, bool applyCredentials = true)
        {
            // Connections that disable user-specific settings never receive an override, whatever
            // the mode.
            if (connection == null || connection.DisableUserSpecificSettings)
            {
                return;
            }

            // The mode is resolved by GetConnectionOverride, so Auto follows the data source
            // settings. applyCredentials is forwarded unchanged.
            var currentOverride = GetConnectionOverride(connection, mode);

            if (currentOverride == null)
            {
                return;
            }

            connection.ApplyOverride(currentOverride, applyCredentials);
        }

        public static void EditConnectionOverride(Connection currentConnection, OverrideMode overrideMode)
        {
            var currentOverride = GetConnectionOverride(currentConnection, overrideMode);

            // Maps to the view's mode enum; Auto or any other value leaves the default.
            ConnectionOverrideMode mode = default(ConnectionOverrideMode);
            switch (overrideMode)
            {
                case OverrideMode.User:
                    mode = ConnectionOverrideMode.User;
                    break;
                case OverrideMode.Local:
                    mode = ConnectionOverrideMode.Local;
                    break;
            }

            // The result of Find is dereferenced directly, so a type must be found for the
            // connection.
            var supportPamCredential = ConnectionTypeManager.Find(currentConnection).SupportPAMCredential;
            // In every branch, a null result from the view means cancel and returns before
            // anything is saved or refreshed.
            switch (currentConnection.ConnectionType)
            {
                case ConnectionType.GroupOverride:
                    var groupOverride = UIService.ShowGroupOverrideView(currentConnection, currentOverride, mode);
                    if (groupOverride == null)
                    {
                        return;
                    }

                    // Without PAM support, the PAM ID and name are blanked. CredentialConnectionID
                    // is cleared only when it equals this one fixed ID; any other value is kept.
                    if (!supportPamCredential)
                    {
                        groupOverride.PamCredentialId = string.Empty;
                        groupOverride.PamCredentialName = string.Empty;
                        if (groupOverride.CredentialConnectionID == "56EDBCA3-E76A-457B-8F6A-6B78F3D084CE")
                        {
                            groupOverride.CredentialConnectionID = string.Empty;
                        }
                    }

                    AddConnectionOverride(currentConnection, groupOverride, overrideMode);
                    break;

                case ConnectionType.CredentialsOverride:
                    // With no existing override, a fresh one is built with a new credentials
                    // connection instance and OverrideCredential set to false. An existing
                    // override is loaded in place with the flag forced to true, after its old
                    // value is remembered.
                    var credentialOverrideToLoad = currentOverride;
                    var previousOverrideCredential = false;
                    if (credentialOverrideToLoad == null)
                    {
                        credentialOverrideToLoad = new BaseConnectionOverride();
                        credentialOverrideToLoad.CredentialsConnection = ConnectionManager.CreateConnectionInstance(ConnectionType.CredentialsOverride, false);
                        credentialOverrideToLoad.OverrideCredential = false;
                    }
                    else
                    {
                        previousOverrideCredential = credentialOverrideToLoad.OverrideCredential;
                        credentialOverrideToLoad.OverrideCredential = true;
                    }

                    var credentialOverride = UIService.ShowCredentialOverrideView(currentConnection, credentialOverrideToLoad, mode);
                    if (credentialOverride == null)
                    {
                        if (currentOverride != null)
                        {
                            // The stored override was changed in place above, so cancelling
                            // restores its remembered flag. Otherwise it would stay true without
                            // having been saved.
                            currentOverride.OverrideCredential = previousOverrideCredential;
                        }

                        return;
                    }

                    // When the user leaves credential overriding off, the credentials are cleared
                    // before the override is stored.
                    if (!credentialOverride.OverrideCredential)
                    {
                        credentialOverride.ClearConnectionCredentials();
                    }

                    if (!supportPamCredential)
                    {
                        credentialOverride.PamCredentialId = string.Empty;
                        credentialOverride.PamCredentialName = string.Empty;
                        if (credentialOverride.CredentialConnectionID == "56EDBCA3-E76A-457B-8F6A-6B78F3D084CE")
                        {
                            credentialOverride.CredentialConnectionID = string.Empty;
                        }
                    }

                    AddConnectionOverride(currentConnection, credentialOverride, overrideMode);
                    break;

                case ConnectionType.DataEntryOverride:
                    var dataEntryOverride = UIService.ShowDataEntryOverrideView(currentConnection, currentOverride, mode);
                    if (dataEntryOverride == null)
                    {
                        return;
                    }

                    if (!supportPamCredential)
                    {
                        dataEntryOverride.PamCredentialId = string.Empty;
                        dataEntryOverride.PamCredentialName = string.Empty;
                        if (dataEntryOverride.CredentialConnectionID == "56EDBCA3-E76A-457B-8F6A-6B78F3D084CE")
                        {
                            dataEntryOverride.CredentialConnectionID = string.Empty;
                        }
                    }

                    AddConnectionOverride(currentConnection, dataEntryOverride, overrideMode);
                    break;

                default:
                    // Only this default view also receives the PAM support flag. The stripping
                    // below still runs regardless.
                    var connectionOverride = UIService.ShowConnectionOverrideView(currentConnection, currentOverride, mode, supportPamCredential);
                    if (connectionOverride == null)
                    {
                        return;
                    }

                    if (!supportPamCredential)
                    {
                        connectionOverride.PamCredentialId = string.Empty;
                        connectionOverride.PamCredentialName = string.Empty;
                        if (connectionOverride.CredentialConnectionID == "56EDBCA3-E76A-457B-8F6A-6B78F3D084CE")
                        {
                            connectionOverride.CredentialConnectionID = string.Empty;
                        }
                    }

                    AddConnectionOverride(currentConnection, connectionOverride, overrideMode);
                    break;
            }

            // Reached only after a save, since every cancel path returns earlier.
            RefreshDashboardAndMainForm(new[] { currentConnection });
        }

        public static BaseConnectionOverride GetConnectionOverride(Connection connection, OverrideMode mode)
        {
            if (connection == null)
            {
                return null;
            }

            try
            {
                // Both lists are scanned on every call whatever the mode; the switch below chooses
                // the result.
                BaseConnectionOverride userOverride = null;
                BaseConnectionOverride localOverride = null;
                // Iterates snapshot copies and skips null entries; the first entry matching the ID
                // wins.
                foreach (var connectionOverride in connectionUserOverrides.ToArray())
                {
                    if (connectionOverride != null && connectionOverride.ConnectionID == connection.ID)
                    {
                        userOverride = connectionOverride;
                        break;
                    }
                }

                foreach (var connectionOverride in connectionLocalOverrides.ToArray())
                {
                    if (connectionOverride != null && connectionOverride.ConnectionID == connection.ID)
                    {
                        localOverride = connectionOverride;
                        break;
                    }
                }

                switch (mode)
                {
                    case OverrideMode.User:
                        return userOverride;
                    case OverrideMode.Local:
                        return localOverride;
                    case OverrideMode.Auto:
                        // Auto prefers the user override when user-specific settings are allowed;
                        // otherwise it returns the local one if local settings are allowed, and
                        // that can be null. Example: a user override exists but
                        // AllowUserSpecificSettings is false and AllowLocalSpecificSettings is
                        // true, so the local override, or null, is returned.
                        if (userOverride != null && ConnectionManager.DataSourceSettings.AllowUserSpecificSettings)
                        {
                            return userOverride;
                        }

                        if (ConnectionManager.DataSourceSettings.AllowLocalSpecificSettings)
                        {
                            return localOverride;
                        }

                        return null;
                }
            }
            catch (Exception e)
            {
                // Exceptions are logged at debug level and null is returned. An unrecognised mode
                // also falls through to null.
                LogManager.LogDebug(e);
            }

            return null;
        }

        public static ConnectionSettingOverrideMode GetOverrideMode(Connection connection)
        {
            BaseConnectionOverride userOverride = null;
            BaseConnectionOverride localOverride = null;

            // Iterates a copy so that empty entries can be removed from the user list during the
            // loop. Only entries reached before the match are removed, and the removal is not
            // saved here.
            foreach (var connectionOverride in new List<BaseConnectionOverride>(connectionUserOverrides))
            {
                if (connectionOverride.IsEmpty)
                {
                    connectionUserOverrides.Remove(connectionOverride);
                    continue;
                }

                if (connectionOverride.ConnectionID == connection.ID)
                {
                    userOverride = connectionOverride;
                    break;
                }
            }

            // The local list is not purged of empty entries, and its entries are read without a
            // null check.
            foreach (var connectionOverride in connectionLocalOverrides)
            {
                if (connectionOverride.ConnectionID == connection.ID)
                {
                    localOverride = connectionOverride;
                    break;
                }
            }

            ConnectionSettingOverrideMode mode;
            // Combines the two lookups. For example, a user match with no local match gives User,
            // and neither gives None.
            if (userOverride != null && localOverride != null)
            {
                mode = ConnectionSettingOverrideMode.Both;
            }
            else if (userOverride != null)
            {
                mode = ConnectionSettingOverrideMode.User;
            }
            else if (localOverride != null)
            {
                mode = ConnectionSettingOverrideMode.Local;
            }
            else
            {
                mode = ConnectionSettingOverrideMode.None;
            }

            return mode;
        }

        public static bool HasCredentialsOverride(Connection connection, OverrideMode mode = OverrideMode.Auto)
        {
            // Returns the OverrideCredential flag of the override resolved for the mode, and false
            // when there is none.
            var currentOverride = GetConnectionOverride(connection, mode);
            if (currentOverride == null)
            {
                return false;
            }

            return currentOverride.OverrideCredential;
        }

        public static bool HasOverride(Connection connection, OverrideMode mode = OverrideMode.Auto)
        {
            // With the default Auto mode, an override that exists but is blocked by the data
            // source settings counts as absent.
            var currentOverride = GetConnectionOverride(connection, mode);

            return currentOverride != null;
        }

        public static void RefreshDashboardAndMainForm(Connection[] connections)
        {
            if (!ArrayUtils.IsNullOrEmpty(connections))
            {
                // If any passed connection is a shortcut, the reset runs on the entries in
                // ConnectionManager.Connections whose IDs match, not on the passed objects;
                // otherwise the passed objects are reset directly.
                if (connections.Any(c => c.IsShortcut))
                {
                    ConnectionManager.Connections.Where(c => connections.Any(d => d.ID == c.ID)).ForEach(c =>
                    {
                        c.ResetOverrideMode();
                    });
                }
                else
                {
                    connections.ForEach(c =>
                    {
                        c.ResetOverrideMode();
                    });
                }
            }

            // Online, the connections are refreshed; offline, only the main form's view is
            // refreshed. The dashboard is refreshed in both cases, even for a null or empty array.
            if (!OfflineManager.IsOffline)
            {
                ActionService.RefreshConnections();
            }
            else
            {
                UIService.FrmMain.RefreshView(false);
            }

            ActionService.RefreshDashboard();
        }

        public static void RemoveUserOverride(Connection currentConnection, OverrideMode mode, bool refreshDashboardAndMainForm = true)
        {
            if (currentConnection == null)
            {
                return;
            }

            // Handles both User and Local modes. Any other mode removes and saves nothing, but
            // still refreshes when asked.
            switch (mode)
            {
                case OverrideMode.User:
                    DoRemoveConnectionOverride(currentConnection.ID, connectionUserOverrides);
                    SaveConnectionUserOverrides();
                    break;
                case OverrideMode.Local:
                    DoRemoveConnectionOverride(currentConnection.ID, connectionLocalOverrides);
                    SaveConnectionLocalOverrides();
                    break;
            }

            if (refreshDashboardAndMainForm)
            {
                RefreshDashboardAndMainForm(new[] { currentConnection });
            }
        }

        public static void SaveConnectionLocalOverrides()
        {
            // The serialized string, empty when there are no overrides, is written into the option
            // extension, which is then persisted.
            OptionManager.OptionExtension.ConnectionLocalOverrides = ConnectionLocalOverridesSaverString;
            OptionManager.SaveOptionExtension();
        }

        public static void SaveConnectionUserOverrides()
        {
            // Without a data source nothing is saved, neither to the server nor to the offline
            // cache.
            if (ConnectionManager.DataSource == null)
            {
                return;
            }

            var connectionOverridesString = ConnectionUserOverridesSaverString;

            // Offline, the data source is skipped, but the offline cache is always updated,
            // possibly with null when the list is empty.
            if (!OfflineManager.IsOffline)
            {
                ConnectionManager.DataSource.SaveConnectionOverrides(connectionOverridesString);
            }

            OfflineManager.SetUserOverrides(connectionOverridesString);
        }

        public static void SetLocalConnectionOverrides(BaseConnectionOverride[] localOverrides)
        {
            // Replaces the whole list and persists it. Entries are added as given, with no removal
            // of duplicates and no ConnectionID assignment.
            connectionLocalOverrides.Clear();

            if (!ArrayUtils.IsNullOrEmpty(localOverrides))
            {
                connectionLocalOverrides.AddRange(localOverrides);
            }

            SaveConnectionLocalOverrides();
        }

        public static void SetUserConnectionOverrides(BaseConnectionOverride[] userOverrides)
        {
            // Same replace-and-save as the local version, but persisted through
            // SaveConnectionUserOverrides, so it needs a data source to take effect.
            connectionUserOverrides.Clear();

            if (!ArrayUtils.IsNullOrEmpty(userOverrides))
            {
                connectionUserOverrides.AddRange(userOverrides);
            }

            SaveConnectionUserOverrides();
        }

        static void DoRemoveConnectionOverride(Guid connectionID, List<BaseConnectionOverride> overrides)
        {
            // Walks backward so that removing an entry does not shift the entries still to be
            // visited; every entry with the ID is removed.
            for (int index = overrides.Count - 1; index >= 0; index--)
            {
                var connectionOverride = overrides[index];

                if (connectionOverride.ConnectionID == connectionID)
                {
                    overrides.Remove(connectionOverride);
                }
            }
        }

        /// <summary>
        /// The dataSource argument is not used. The handler returns without action when user
        /// overrides are unsupported or when offline; otherwise it refreshes the offline cache with
        /// the current serialized user overrides.
        /// </summary>
        static void OfflineManager_Saving(BaseConnectionDataSource dataSource)
        {
            using (DebugStopwatchManager.Create("ConnectionOverrideManager.Saving"))
            {
                if (!IsConnectionUserOverrideSupported)
                {
                    return;
                }

                if (OfflineManager.IsOffline)
                {
                    return;
                }

                OfflineManager.SetUserOverrides(ConnectionUserOverridesSaverString);
            }
        }
    }
}
