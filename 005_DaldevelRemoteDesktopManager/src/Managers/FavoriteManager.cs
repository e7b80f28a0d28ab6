/*
 * Keeps the user's favorite connections in named folders held in one static
 * FavoriteFolderContainer. The container is saved to a local file and, when the data source
 * supports roaming settings, also to the server. LoadFolders must run before the folder methods,
 * because GetFolder, AddFolder and DeleteFolder use the container directly. It reads the local
 * file, lets a server copy replace it, migrates legacy favorites when no local file existed, and
 * refreshes payloads. IsFavorite combines three sources, filtered by view and by data source
 * settings: the shared IncludeInFavorite flag, folder membership, and the legacy option list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Kernel;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class FavoriteManager
    {
        static FavoriteFolderContainer folderContainer;

        public static bool AllowLocalFavorites => !ConnectionManager.DataSourceSettings.DisableLocalFavorites;

        /// <summary>
        /// Returns a snapshot array, or an empty array while no container is loaded, so callers can
        /// enumerate it even then.
        /// </summary>
        public static ICustomConnectionFolder[] Folders => folderContainer?.Folders.ToArray() ?? new ICustomConnectionFolder[0];

        /// <summary>
        /// True only when data source settings exist and the UI is in favorite view mode.
        /// </summary>
        public static bool IsCurrent => ConnectionManager.DataSourceSettings != null && UIService.ViewMode == ViewMode.Favorite;

        /// <summary>
        /// Checks the same file that LoadFolders reads. MigrateFolders uses it to skip migration
        /// once a folder file exists.
        /// </summary>
        static bool HasRoamingFavorites => File.Exists(FileService.CurrentFavoriteFolderListFileName);

        #region Public Methods

        /// <summary>
        /// Adds a folder without saving and without a duplicate-name check. GetFolder, by contrast,
        /// returns an existing folder of the same name.
        /// </summary>
        public static void AddFolder(string currentGroup, string name)
        {
            folderContainer.Folders.Add(new FavoriteFolder(currentGroup, name));
        }

        public static void AddInRoot(Connection connection)
        {
            // The empty name addresses the root folder, which GetFolder creates on first use.
            GetFolder(string.Empty).Add(connection);
        }

        public static void AddToFavorite(Connection connection, string folderName)
        {
            // A connection that is already in any folder stays where it is and is not moved to
            // folderName.
            if (connection == null || IsLocalFavorite(connection))
            {
                return;
            }

            connection.ClearFavoriteStatus();

            GetFolder(folderName).Add(connection);

            SaveFavoriteFolders();
        }

        public static void DeleteFolder(string name)
        {
            // Looks the folder up by name. An unknown name does nothing, and a removal is not
            // saved here.
            var realFolder = folderContainer.Find(name);

            if (realFolder == null)
            {
                return;
            }

            folderContainer.Folders.Remove(realFolder);
        }

        public static bool FolderExists(string name)
        {
            // With create false, GetFolder returns null instead of adding a missing folder, so
            // this check changes nothing.
            return GetFolder(name, false) != null;
        }

        public static Connection[] GetFavorites(FavoriteView favoriteUI)
        {
            // Until the connection manager is ready or offline, the result is an empty array.
            if (!ConnectionManager.IsReadyOrOffline)
            {
                return new Connection[0];
            }

            var favorites = new List<Connection>();

            foreach (var connection in ConnectionManager.Connections)
            {
                // Shortcut entries are skipped unless they are the shortcut root.
                if (connection.IsShortcut && !connection.IsShortcutRoot)
                {
                    continue;
                }

                if (IsFavorite(connection, favoriteUI))
                {
                    favorites.Add(connection);
                }
            }

            // Private connections go through the same filter and are appended after the data
            // source connections.
            foreach (var connection in PrivateConnectionManager.Connections)
            {
                if (connection.IsShortcut && !connection.IsShortcutRoot)
                {
                    continue;
                }

                if (IsFavorite(connection, favoriteUI))
                {
                    favorites.Add(connection);
                }
            }

            return favorites.ToArray();
        }

        public static FavoriteFolderContainer GetFolderContainer()
        {
            return folderContainer;
        }

        public static void ImportFolderContainer(FavoriteFolderContainer container)
        {
            folderContainer = container;
            SaveFavoriteFolders();
        }

        /// <summary>
        /// Validate if the connection is a favorite favorite or not
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="favoriteUI"></param>
        /// <returns>True if le favorite is valid</returns>
        /// <summary>
        /// Whether the entry is a favorite in any enabled source.
        /// </summary>
        public static bool IsFavorite(Connection connection)
        {
            return IsFavorite(connection, FavoriteView.All);
        }

        public static bool IsFavorite(Connection connection, FavoriteView favoriteUI)
        {
            if (connection == null)
            {
                return false;
            }

            // Each view checks one source: Organizational uses the shared flag, LocalExclusive and
            // None use the folder file, and Local uses the legacy option list. The data source
            // settings can disable shared or local favorites.
            // All and ListExtended (the favorites list and tree) check every source that is enabled.
            var checkAll = favoriteUI == FavoriteView.All || favoriteUI == FavoriteView.ListExtended;
            // For example, with local favorites disabled, the Local view checks no source and
            // returns false. The All view with everything enabled tries the shared flag, then the
            // folders, then the legacy list, and returns at the first match.
            var isSharedFavoriteEnabled = !ConnectionManager.DataSourceSettings.DisableSharedFavorites && (checkAll || favoriteUI == FavoriteView.Organizational);
            var isLocalFavoriteEnabled = !ConnectionManager.DataSourceSettings.DisableLocalFavorites &&
                (checkAll || favoriteUI == FavoriteView.LocalExclusive || favoriteUI == FavoriteView.None);
            var isOfflineLocalFavoriteEnabled = !ConnectionManager.DataSourceSettings.DisableLocalFavorites && (checkAll || favoriteUI == FavoriteView.Local);

            if (isSharedFavoriteEnabled)
            {
                if (IsSharedFavorite(connection))
                {
                    return true;
                }
            }

            if (isLocalFavoriteEnabled)
            {
                if (IsLocalFavorite(connection))
                {
                    return true;
                }
            }

            if (isOfflineLocalFavoriteEnabled)
            {
                if (IsLocalLegacyFavorite(connection))
                {
                    return true;
                }
            }

            return false;
        }

        public static bool IsLocalFavorite(Connection connection)
        {
            if (connection == null)
            {
                return false;
            }

            // Folder IDs are compared as lower-case GUID strings, the same form
            // GetFolder(Connection) uses.
            var id = connection.ID.ToString().ToLowerInvariant();

            foreach (FavoriteFolder folder in Folders)
            {
                if (folder != null && folder.IDs.Contains(id))
                {
                    return true;
                }
            }

            return false;
        }

        public static bool IsLocalLegacyFavorite(Connection connection)
        {
            if (connection == null)
            {
                return false;
            }

            // The legacy list is searched with the connection ID itself rather than its lower-case
            // string.
            var legacyFavorites = OptionManager.OptionExtension.UserFavorites;
            return legacyFavorites.Contains(connection.ID);
        }

        public static bool IsSharedFavorite(Connection connection)
        {
            if (connection == null)
            {
                return false;
            }

            return connection.IncludeInFavorite;
        }

        public static void LoadFolders(BaseConnectionDataSource dataSource)
        {
            // The container is reset first, so an early return still leaves an empty container
            // rather than the previous one.
            folderContainer = new FavoriteFolderContainer();

            if (dataSource == null)
            {
                return;
            }

            if (!ConnectionManager.IsReadyOrOffline)
            {
                return;
            }

            var localFavoriteExists = File.Exists(FileService.CurrentFavoriteFolderListFileName);

            if (localFavoriteExists)
            {
                folderContainer = SerializationManager.LoadObjectFromFile<FavoriteFolderContainer>(FileService.CurrentFavoriteFolderListFileName);
            }

            // A non-null server copy replaces whatever the local file gave. An empty response or a
            // failed request keeps the local container.
            if (dataSource.SupportRoamingSettings && ConnectionManager.IsReady)
            {
                var serverContainer = GetFolderContainerFromServer(dataSource, folderContainer);
                if (serverContainer != null)
                {
                    folderContainer = serverContainer;
                }
            }

            // Migration is attempted only when no local file existed at the start.
            if (!localFavoriteExists)
            {
                MigrateFolders();
            }

            UpdatePayloads();
        }

        public static void MigrateFolders()
        {
            if (!ConnectionManager.IsReady || OfflineManager.IsOffline || HasRoamingFavorites)
            {
                return;
            }

            // Legacy favorites, which the Local view selects, go into the root folder. The save
            // that follows creates the local file, so later loads skip migration.
            var favoritesConnections = GetFavorites(FavoriteView.Local);
            var folder = GetFolder(string.Empty);

            foreach (var favorite in favoritesConnections)
            {
                folder.Add(favorite);
            }

            SaveFavoriteFolders();
        }

        public static void RemapFavorites(PrivateConnectionManager.MappingList mappings)
        {
            var container = folderContainer;

            if (container == null)
            {
                return;
            }

            var hasBeenModifiy = false;

            foreach (FavoriteFolder folder in container.Folders)
            {
                if (folder == null)
                {
                    continue;
                }

                // Each ID that parses as a GUID and has a mapping is replaced in the array by the
                // new GUID string. Unparsable or unmapped IDs stay as they were. The edited array
                // is then assigned back to the folder.
                string[] ids = folder.IDs;

                for (var i = 0; i < ids.Length; i++)
                {
                    if (Guid.TryParse(ids[i], out Guid oldID))
                    {
                        if (mappings.TryGetNewID(oldID, out Guid newID))
                        {
                            ids[i] = newID.ToString();
                            hasBeenModifiy = true;
                            continue;
                        }
                    }
                }

                folder.IDs = ids;
            }

            // The container is saved only if at least one ID was remapped.
            if (hasBeenModifiy)
            {
                SaveFavoriteFolders();
            }
        }

        public static void RemoveFromFavorite(Connection connection)
        {
            if (connection == null)
            {
                return;
            }

            // The folder is found by the connection's ID. A connection in no folder is left
            // untouched, including its favorite status.
            var folder = GetFolder(connection);

            if (folder == null)
            {
                return;
            }

            connection.ClearFavoriteStatus();
            folder.Remove(connection);
            SaveFavoriteFolders();
        }

        /// <summary>
        /// Save current favorite settings
        /// </summary>
        public static void SaveFavoriteFolders()
        {
            if (folderContainer == null)
            {
                folderContainer = new FavoriteFolderContainer();
            }

            // Each save stamps a fresh CacheID. The same ID is stored in the local file and sent
            // with the roaming copy, and GetFolderContainerFromServer passes it back when loading.
            folderContainer.CacheID = Guid.NewGuid().ToString();
            SerializationManager.SaveObjectToFile(FileService.CurrentFavoriteFolderListFileName, folderContainer);

            if (ConnectionManager.DataSource.SupportRoamingSettings)
            {
                string savedSettings = SerializationManager.SaveObjectToString(folderContainer);
                ConnectionManager.DataSource.SaveUserRoamingSettings(UserRoamingSettingType.Favorites, folderContainer.CacheID, savedSettings);
            }
        }

        /// <summary>
        /// Validate if local favorite can be add for this specific connection
        /// Entry may be null
        /// </summary>
        public static bool SupportLocalFavorite(Connection connection)
        {
            // The private connection context never offers local favorites. Otherwise groups and
            // password lists are excluded, as is a null connection.
            if (PrivateConnectionManager.IsCurrent)
            {
                return false;
            }
            return AllowLocalFavorites && connection != null && connection.ConnectionType != ConnectionType.Group && connection.ConnectionType != ConnectionType.PasswordList;
        }

        #endregion

        #region Internal Methods

        /// <summary>
        /// Looks up every stored ID in the current engine and lets the folder refresh its payload;
        /// unknown IDs are skipped. The call comes before "|| needSave" so it runs for each entry
        /// even after an earlier change. The container is saved once at the end if any folder
        /// reported a change.
        /// </summary>
        internal static void UpdatePayloads()
        {
            if (!ConnectionManager.IsReady || OfflineManager.IsOffline || folderContainer == null)
            {
                return;
            }

            var needSave = false;

            foreach (FavoriteFolder folder in folderContainer.Folders)
            {
                foreach (var id in folder.IDs)
                {
                    var entry = EngineCurrencyManager.DataSourceEngine.FindConnection(id);

                    if (entry != null)
                    {
                        needSave = folder.UpdatePayload(entry) || needSave;
                    }
                }
            }

            if (needSave)
            {
                SaveFavoriteFolders();
            }
        }

        #endregion

        #region Private Methods

        #region Folders

        /// <summary>
        /// Matches names exactly, with case; null means the root folder with the empty name. With
        /// create true, a missing folder is added to the container but not saved.
        /// </summary>
        static FavoriteFolder GetFolder(string folderName, bool create = true)
        {
            if (folderName == null)
            {
                folderName = string.Empty;
            }

            foreach (FavoriteFolder folder in folderContainer.Folders)
            {
                if (folder.Name == folderName)
                {
                    return folder;
                }
            }

            if (!create)
            {
                return null;
            }

            var realFolder = new FavoriteFolder(folderName);
            folderContainer.Folders.Add(realFolder);

            return realFolder;
        }

        static FavoriteFolder GetFolder(Connection connection)
        {
            if (connection == null || folderContainer == null)
            {
                return null;
            }

            // Returns the first folder whose ID list holds the connection's lower-case ID, or
            // null.
            var id = connection.ID.ToString().ToLowerInvariant();

            foreach (FavoriteFolder folder in folderContainer.Folders)
            {
                if (folder?.IDs != null && folder.IDs.Contains(id))
                {
                    return folder;
                }
            }

            return null;
        }

        static FavoriteFolderContainer GetFolderContainerFromServer(BaseConnectionDataSource dataSource, FavoriteFolderContainer current)
        {
            // An empty cache ID is sent when there is no current container.
            var cacheID = string.Empty;
            if (current != null)
            {
                cacheID = folderContainer.CacheID;
            }

            // Errors from the server call or from deserialization are logged at debug level and
            // yield null, as does an empty response. LoadFolders then keeps its container.
            try
            {
                string rawValue = dataSource.GetUserRoamingSettings(UserRoamingSettingType.Favorites, cacheID);
                if (!string.IsNullOrEmpty(rawValue))
                {
                    return SerializationManager.LoadObjectFromString<FavoriteFolderContainer>(rawValue, false);
                }
            }
            catch (Exception e)
            {
                LogManager.LogDebug(e);
            }

            return null;
        }


        #endregion

        #endregion
    }
}
