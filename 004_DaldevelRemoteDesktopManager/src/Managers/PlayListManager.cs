/*
 * Manages connection play lists, stored as one XML file per list in the current play list
 * directory and named after the list. Lists are loaded and saved through SerializationManager.
 * Running or selecting a list resolves each item to a connection of the currently loaded data
 * source and skips the rest. SaveOpenedConnections records the open embedded connections under the
 * reserved LastOpened name. OpenPlayListOnStartup reopens either the default play list from the
 * options or that snapshot, optionally after a confirmation dialog.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Forms;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Managers
{
    using static Daldevel.RemoteDesktopManager.Kernel.Kernel;
    public static class PlayListManager
    {
        /// <summary>
        /// Reserved list name for the snapshot of open embedded connections; GetPlayListNames hides
        /// it, but GetPlayLists still loads it.
        /// </summary>
        public const string LastOpenedTabPlayListName = "LastOpened";

        /// <summary>
        /// Returns a copy with new item objects and the same name, description, wait time and
        /// image. With resetDataSourceID, each copied item is pointed at the current data source.
        /// ExecutePlayList and SelectPlayList skip items from other data sources, so this makes
        /// them use the copied items.
        /// </summary>
        public static ConnectionPlayList ClonePlayList(ConnectionPlayList connectionPlayList, bool resetDataSourceID)
        {
            // The items are copied, so resetting their IDs leaves the source list's items as they were.
            var newPlayList = new ConnectionPlayList(connectionPlayList.Name, Array.ConvertAll(connectionPlayList.List, item => new ConnectionPlayListItem(item.DataSourceID, item.ConnectionID, item.OpenConnectionMode, item.GroupMain, item.TabPageIndex)));
            newPlayList.Description = connectionPlayList.Description;
            newPlayList.WaitTime = connectionPlayList.WaitTime;
            newPlayList.Image = connectionPlayList.Image;
            newPlayList.ImageMD5 = connectionPlayList.ImageMD5;

            if (!resetDataSourceID)
            {
                return newPlayList;
            }

            foreach (ConnectionPlayListItem connectionPlayListItem in newPlayList.List)
            {
                connectionPlayListItem.DataSourceID = ConnectionManager.DataSource.ID;
            }
            return newPlayList;
        }

        /// <summary>
        /// Deleting a list that has no file does nothing.
        /// </summary>
        public static void DeletePlayList(string name)
        {
            string fileName = GetPlayListFileName(name);
            if (!File.Exists(fileName))
            {
                return;
            }
            File.Delete(fileName);
        }

        public static ConnectionPlayList EditPlayList(ConnectionPlayList playList)
        {
            return UIService.ShowEditPlayList(playList);
        }

        /// <summary>
        /// Opens the items in order. Items from another data source and connections that can no
        /// longer be found are skipped without waiting. After each connection that is opened, the
        /// UI pauses for WaitTime, including after the last one. embedded forces Embedded mode;
        /// otherwise Default is used.
        /// </summary>
        public static void ExecutePlayList(ConnectionPlayList playList, bool embedded)
        {
            if (playList == null)
            {
                return;
            }

            foreach (ConnectionPlayListItem connectionPlayListItem in playList.List)
            {
                if (connectionPlayListItem.DataSourceID != ConnectionManager.DataSource.ID) continue;

                Connection connection = EngineCurrencyManager.DataSourceEngine.FindConnection(connectionPlayListItem.ConnectionID);
                if (connection == null)
                {
                    continue;
                }

                var openMode = OpenConnectionMode.Default;
                if (embedded)
                {
                    openMode = OpenConnectionMode.Embedded;
                }

                OpenConnectionParameter parameter = new OpenConnectionParameter(openMode);
                parameter.FocusApplication = false;
                ConnectionManager.OpenConnection(connection, parameter);

                UIService.Sleep(playList.WaitTime);
            }
        }

        public static void ExecutePlayList(string name, bool embedded)
        {
            ExecutePlayList(GetPlayList(name), embedded);
        }

        /// <summary>
        /// Any load failure, including a missing file or invalid XML, is logged at debug level and
        /// returns null.
        /// </summary>
        public static ConnectionPlayList GetPlayList(string name)
        {
            try
            {
                return SerializationManager.LoadObjectFromFile<ConnectionPlayList>(GetPlayListFileName(name));
            }
            catch (Exception ex)
            {
                LogManager.LogDebug(ex);
                return null;
            }
        }

        /// <summary>
        /// Names are the file names without extension, taken from every file in the directory; the
        /// LastOpened snapshot is left out.
        /// </summary>
        public static string[] GetPlayListNames()
        {
            string[] filePaths = Directory.GetFiles(FileManager.CurrentPlayListDirectory);
            List<string> playListNames = new List<string>();
            foreach (string path in filePaths)
            {
                string playListName = Path.GetFileNameWithoutExtension(path);
                if (IsExcluded(playListName))
                {
                    continue;
                }
                playListNames.Add(playListName);
            }
            return playListNames.ToArray();
        }

        /// <summary>
        /// Loads every file in the directory, including the LastOpened snapshot; files that fail to
        /// load are skipped.
        /// </summary>
        public static ConnectionPlayList[] GetPlayLists()
        {
            string[] filePaths = Directory.GetFiles(FileManager.CurrentPlayListDirectory);
            List<ConnectionPlayList> playLists = new List<ConnectionPlayList>();
            foreach (string path in filePaths)
            {              
                ConnectionPlayList playList = null;
                try
                {
                    playList = SerializationManager.LoadObjectFromFile<ConnectionPlayList>(path);
                }
                catch (Exception ex)
                {
                    LogManager.LogDebug(ex);
                }

                if (playList != null)
                {
                    playLists.Add(playList);
                }
            }
            return playLists.ToArray();
        }

        /// <summary>
        /// If the DefaultPlayList option holds one fixed identifier, reopening at startup is turned
        /// off entirely. Otherwise the named default list is loaded, falling back to the LastOpened
        /// snapshot. Only connections of the current data source that still exist are reopened,
        /// either directly or after the user confirms them in a dialog, depending on
        /// PlayListConfirmationAtStartup.
        /// </summary>
        public static void OpenPlayListOnStartup()
        {
            if (OptionManager.Options.DefaultPlayList == "3177799C-4367-4EB7-8100-6C725091BD12")
            {
                return;
            }

            ConnectionPlayList playList = null;
            if (!String.IsNullOrEmpty(OptionManager.Options.DefaultPlayList))
            {
                playList = GetPlayList(OptionManager.Options.DefaultPlayList);
            }

            //If the user has no default play list, open the last session.
            if (playList == null)
            {
                //Clean
                SetPlayListToDefault(string.Empty);
                // By this point the default option has been cleared, so a missing or unreadable
                // default list is not tried again at the next start; no save happens if the option
                // was already empty.
                playList = GetPlayList(LastOpenedTabPlayListName);
            }

            if (playList == null)
            {
                return;
            }

            List<Connection> connections = new List<Connection>();
            foreach (ConnectionPlayListItem connectionPlayListItem in playList.List)
            {
                if (connectionPlayListItem.DataSourceID != ConnectionManager.DataSource.ID) continue;

                Connection connection = EngineCurrencyManager.DataSourceEngine.FindConnection(connectionPlayListItem.ConnectionID);
                if (connection != null)
                {
                    connections.Add(connection);
                }
            }

            if (connections.Count == 0)
            {
                return;
            }
            
            //Validate user preference to pop dialog box at startup
            if (!OptionManager.Options.PlayListConfirmationAtStartup)
            {
                // The connections are wrapped in an unnamed play list so that ExecutePlayList can
                // open them in Default mode.
                ExecutePlayList(new ConnectionPlayList(string.Empty, connections.ToArray()), false);
                return;
            }

            // The dialog returns the list to open, or null to open nothing.
            ConnectionPlayList openPlayList = UIService.ShowLastOpenPlayList(connections.ToArray());
            if (openPlayList != null)
            {
                ExecutePlayList(openPlayList, false);
            }
        }

        /// <summary>
        /// Renames by saving the loaded list under newName first and only then deleting the old
        /// file. The old list therefore survives if saving fails or the user declines to overwrite
        /// an existing newName. Empty names give false; identical names succeed without touching
        /// any file.
        /// </summary>
        public static bool RenamePlayList(string oldName, string newName)
        { 
            if (string.IsNullOrEmpty(oldName) || string.IsNullOrEmpty(newName))
            {
                return false;                
            }

            if (oldName == newName)
            {
                return true;
            }
            
            try
            {
                ConnectionPlayList playList = GetPlayList(oldName);

                if (playList == null)
                {
                    return false;
                }
                
                playList.Name = newName;

                if (SavePlayList(playList, false))
                {
                    DeletePlayList(oldName);
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                UIService.ShowErrorMessage(String.Format(MsgResources.UnableToRenameXList, oldName));
                LogManager.LogSilentError(ex);
                return false;
            }
        }

        /// <summary>
        /// Snapshots the open embedded connections into the LastOpened list, keeping each one's
        /// data source, connection ID, open mode, group and tab page index. With none open, the
        /// snapshot file is deleted, so the next startup has nothing to fall back to.
        /// </summary>
        public static void SaveOpenedConnections()
        {
            IEmbeddedConnectionConnected[] connected = EmbeddedViewService.EmbeddedConnectionsConnected;
            
            if (connected.Length == 0)
            {
                DeletePlayList(LastOpenedTabPlayListName);
                return;
            }

            List <ConnectionPlayListItem> connectionPlayListItems = new List<ConnectionPlayListItem>();
            foreach (IEmbeddedConnectionConnected iEmbeddedConnectionConnected in connected)
            {
                // Entries without a Connection object are skipped.
                if (iEmbeddedConnectionConnected.Connection != null)
                {
                    connectionPlayListItems.Add(new ConnectionPlayListItem(iEmbeddedConnectionConnected.Connection.DataSourceID,
                        iEmbeddedConnectionConnected.Connection.ID,
                        iEmbeddedConnectionConnected.OpenConnectionMode, iEmbeddedConnectionConnected.Connection.GroupMain, iEmbeddedConnectionConnected.TabPageIndex));
                }
            }
            SavePlayList(new ConnectionPlayList(LastOpenedTabPlayListName, connectionPlayListItems.ToArray()));
        }

        /// <summary>
        /// Writes the list to name + ".xml" in the play list directory. A null list or an empty
        /// name returns false without writing. With overwrite false and an existing file, the user
        /// is asked first, and declining returns false. Save errors are shown, logged and return
        /// false.
        /// </summary>
        public static bool SavePlayList(ConnectionPlayList playList, bool overwrite = true)
        {
            if (playList == null || string.IsNullOrEmpty(playList.Name))
            {
                return false;                
            }

            string fileName = GetPlayListFileName(playList.Name);

            try
            {
                if (!overwrite && File.Exists(fileName) && !UIService.ShowConfirmationMessage(MsgResources.ThisPlayListNameAlreadyExistsOverwriteIt))
                {
                    return false;
                }
                
                SerializationManager.SaveObjectToFile(fileName, playList);
                return true;
            }
            catch (Exception ex)
            {
                UIService.ShowErrorMessage(String.Format(MsgResources.UnableToSaveXList, playList.Name));
                LogManager.LogSilentError(ex);
                return false;
            }
        }

        /// <summary>
        /// Selects the list's connections in the main window, filtered the same way as
        /// ExecutePlayList; nothing happens when the main form does not exist.
        /// </summary>
        public static void SelectPlayList(ConnectionPlayList playList)
        {
            if (playList == null)
            {
                return;
            }

            List<Connection> connections = new List<Connection>();
            foreach (ConnectionPlayListItem connectionPlayListItem in playList.List)
            {
                if (connectionPlayListItem.DataSourceID != ConnectionManager.DataSource.ID) continue;

                Connection connection = EngineCurrencyManager.DataSourceEngine.FindConnection(connectionPlayListItem.ConnectionID);
                if (connection != null)
                {
                    connections.Add(connection);
                }
            }

            if (UIService.FrmMain != null)
            {
                UIService.FrmMain.SelectConnections(connections.ToArray(), false);
            }
        }

        /// <summary>
        /// Options are saved only when the value actually changes.
        /// </summary>
        public static void SetPlayListToDefault(string playListName)
        {
            if (OptionManager.Options.DefaultPlayList != playListName)
            {
                OptionManager.Options.DefaultPlayList = playListName;
                OptionManager.SaveOptions(false);
            }
        }

        /// <summary>
        /// The list name is used directly as the file name; for example, "Morning" becomes
        /// Morning.xml in the current play list directory.
        /// </summary>
        private static string GetPlayListFileName(string name)
        {
            return FileUtils.Combine(FileManager.CurrentPlayListDirectory, name + ".xml");
        }

        private static bool IsExcluded(string name)
        {
            return name == LastOpenedTabPlayListName;
        }
    }
}
