/*
 * Shows a Google Drive account in a two-pane file explorer (folder tree plus file list) inside a
 * connection tab. It uses a GoogleDriveClient for listing, downloads, uploads, new folders,
 * renames, deletes, copies and moves. Setup must run before Connect: it builds the lookup
 * dictionaries, creates the client, subscribes to its Completed and ProgressChanged events and
 * wires the explorer's UI events. Each request returns an action whose ActionID is stored in one
 * or more dictionaries with the item it concerns. OnCompleted later handles finished actions on
 * the GTK thread and uses those entries to choose which pane to clear and refill, or which
 * downloaded file to open. Opened files are downloaded to the temp directory and polled, and each
 * change is uploaded to the file's parent folder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Connectors.Results;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;
using Google.Apis.Drive.v3.Data;
using Gtk;
using RemoteDesktopManager;
using RemoteDesktopManager.GoogleDrive;
using File = Google.Apis.Drive.v3.Data.File;

namespace Client.Views.Embedded
{
    /// <summary>
    /// Tracks pending client actions by ActionID so that completions, which arrive through a client
    /// event, can be matched to the tree node, list folder or file they were started for.
    /// </summary>
    public class EmbeddedGoogleDriveView : EmbeddedFileExplorerGenericView
    {
        public EmbeddedGoogleDriveView(EmbeddedConnectionResult result) : base(result)
        {
            // Setup assigns ShowLocalFiles again from the same connection setting.
            ShowLocalFiles = result.Connection.GoogleDrive.ShowLocalFiles;
            
            // Logs are shown only when command-reply logging is enabled and the verbose level is
            // above None; either one alone is not enough.
            ShowLogs = Connection.GoogleDrive.CommandReplyLogEnabled && Connection.GoogleDrive.VerboseLevel != VerboseLevel.None;
            LoadSettings();
        }

        /// <summary>
        /// Created in Setup and set to null in Disconnect. Connect reports success only while this
        /// exists and reports itself connected.
        /// </summary>
        private GoogleDriveClient client;

        /// <summary>
        /// ActionID of a pending List action mapped to the folder whose contents should replace the
        /// list pane. OnCompleted removes the entry once the result is shown.
        /// </summary>
        private Dictionary<string, GoogleDriveItemData> currentListCommands;
        /// <summary>
        /// ActionID of an upload mapped to the item that OnCompleted lists again after the upload
        /// succeeds. A failed transfer only drops the entry.
        /// </summary>
        private Dictionary<string, ItemData> currentTransfers;
        /// <summary>
        /// ActionID mapped to the tree node whose children should be rebuilt. It also holds NewDir,
        /// Delete, Rename and paste actions so their completion knows which item to list again.
        /// </summary>
        private Dictionary<string, GoogleDriveItemData> currentTreeCommands;

        /// <summary>
        /// Read from settings in Setup, but FirstConnect overwrites it with the root path before it
        /// is used for the root node.
        /// </summary>
        private string homeDir;
        /// <summary>
        /// Download ActionID mapped to the item to open with the edit verb once the download
        /// succeeds.
        /// </summary>
        private Dictionary<string, ItemData> listEdit;
        /// <summary>
        /// Download ActionID mapped to the item to open normally once the download succeeds.
        /// </summary>
        private Dictionary<string, ItemData> listOpen;

        /// <summary>
        /// Receives the typed folder data each time a path is added to the search bar. Setup
        /// creates it empty.
        /// </summary>
        private List<GoogleDriveItemData> remotePathHistory;
        /// <summary>
        /// Passed to every List call, so all listings use the same shared-with-me setting.
        /// </summary>
        private bool sharedWithMe;
        /// <summary>
        /// Serializes the stopEditWatches map with the upload step of the edit watcher, so a new
        /// download cannot end a watch halfway through an upload decision.
        /// </summary>
        private readonly object changeActionLock = new object();

        /// <summary>
        /// Ends the watch of each temp file, so that a new download of the same file ends the old
        /// watch before it replaces the file.
        /// </summary>
        private readonly Dictionary<string, System.Action> stopEditWatches = new Dictionary<string, System.Action>();

        /// <summary>
        /// Every drag-drop and menu download path below skips directories as well.
        /// </summary>
        protected override bool SupportsDownloadingDirectories => false;

        protected override bool SupportsEdit => false;

        /// <summary>
        /// Typed view of the base class's list folder; the getter yields null when the base holds
        /// data of another type.
        /// </summary>
        private GoogleDriveItemData currentListFolderData
        {
            get => CurrentListFolderData as GoogleDriveItemData;
            set => CurrentListFolderData = value;
        }

        /// <summary>
        /// FirstConnect returns at once when already connected, so repeated calls issue no extra
        /// listing.
        /// </summary>
        public override bool Connect()
        {
            FirstConnect();
            return client != null && client.IsConnected;
        }

        /// <summary>
        /// Pending actions are aborted before the client is disposed. Clearing IsConnected lets a
        /// later FirstConnect build the root again.
        /// </summary>
        public override void Disconnect()
        {
            client.AbortAll();
            client.Dispose();
            client = null;
            IsConnected = false;
            base.Disconnect();
        }

        /// <summary>
        /// Returns false without creating a client when the account settings window is dismissed.
        /// Otherwise it resets all action maps, creates and subscribes the client, wires the UI
        /// events and finishes with the base Setup.
        /// </summary>
        public override bool Setup(Connection connection, Daldevel.RemoteDesktopManager.OpenConnectionMode openConnectionMode)
        {
            // The action maps are recreated here, so results from an earlier setup cannot match
            // entries from this one.
            homeDir = Connection.GoogleDrive.HomeDirectory;
            listOpen = new Dictionary<string, ItemData>();
            listEdit = new Dictionary<string, ItemData>();
            currentTreeCommands = new Dictionary<string, GoogleDriveItemData>();
            currentListCommands = new Dictionary<string, GoogleDriveItemData>();
            currentTransfers = new Dictionary<string, ItemData>();

            string refreshToken = string.Empty;
            // The account-wide token is used only when the connection asks for it, the enterprise
            // check passes and policy does not disable account settings. Otherwise the
            // connection's own token applies.
            if (connection.GoogleDrive.UseMyAccountSettings && RegistrationManager.ValidateEnterprise() && !PolicyManager.Policy.DisableMyAccountSettings)
            {
                // With no saved account token, the settings window runs modally. Any response
                // other than Ok aborts setup.
                if (string.IsNullOrWhiteSpace(DataSourceManager.UserSettings.GoogleDriveRefreshToken))
                {
                    var settingsWindow = new Client.Windows.MyAccountSettings.GoogleDriveMyAccountSettingsWindow();
                    try
                    {
                        if (settingsWindow.Run() != (int)ResponseType.Ok)
                        {
                            return false;
                        }
                    }
                    finally
                    {
                        // The window is destroyed on both the Ok and the cancel path.
                        settingsWindow.Destroy();
                    }
                }
                // Read only after any settings window has closed with Ok.
                refreshToken = DataSourceManager.UserSettings.GoogleDriveRefreshToken;
            }
            else if (string.IsNullOrWhiteSpace(connection.GoogleDrive.RefreshToken))
            {
                GoogleDriveManager.ValidateGoogleDriveAccount();
            }
            else
            {
                refreshToken = connection.GoogleDrive.RefreshToken;
            }

            // The client gets the token chosen above. Its events are subscribed before any List
            // call is made.
            client = new GoogleDriveClient(refreshToken, "YOUR_GOOGLE_CLIENT_ID.apps.googleusercontent.com", "YOUR_GOOGLE_CLIENT_SECRET");
            ShowFileInTreeView = Connection.GoogleDrive.ShowFilesInTreeView;
            sharedWithMe = Connection.GoogleDrive.SharedWithMe;
            client.Completed += OnCompleted;
            client.ProgressChanged += OnProgress;
            ShowLocalFiles = Connection.GoogleDrive.ShowLocalFiles;

            // The local pane starts in the user's profile folder when no local path is configured.
            SetStartingLocalPath = string.IsNullOrEmpty(Connection.GoogleDrive.LocalPath) ? Environment.GetFolderPath(Environment.SpecialFolder.UserProfile) : Connection.GoogleDrive.LocalPath;
            // Expanding a tree node lists that node's children. The action is registered only as a
            // tree command, so the list pane is left alone.
            NodeWillExpand += itemData =>
            {
                // Expansions before connecting, or on nodes not carrying Drive data, are ignored.
                if (!IsConnected)
                {
                    return;
                }
                var googleDriveNodeData = itemData as GoogleDriveItemData;
                if (googleDriveNodeData == null)
                {
                    return;
                }
                
                var action = client.List(googleDriveNodeData.ID, sharedWithMe);
                // The ActionID is registered before ForceCompleted is called, so the completion
                // pass can find the node to refill.
                currentTreeCommands.Add(action.ActionID, googleDriveNodeData);
                client.ForceCompleted(action);
            };
            ButRefreshClicked += OnRefreshClicked;
            MnuOpenClicked += OnMnuOpenClicked;
            MnuDownloadClicked += OnMnuDownloadClicked;
            MnuCopyUrlClicked += OnMnuCopyUrlClicked;
            MnuPasteClicked += OnMnuPasteClicked;
            MnuRenameClicked += OnMnuRenameClicked;
            MnuDeleteClicked += OnMnuDeleteClicked;
            MnuNewFolderClicked += OnMnuNewFolderClicked;
            TreeSelectionsChanged += OnSelectionChanged;
            ListDoubleClick += OnListDoubleClick;
            DragDropCompleted += OnDragDropCompleted;
            // Transfers cannot be paused here; CancelTransfer aborts them instead.
            SupportsPauseTransfer = false;
            EnableSearchBox = false;
            // History starts empty on each Setup.
            remotePathHistory = new List<GoogleDriveItemData>();
            // The base Setup runs last, after every field and handler above exists.
            return base.Setup(connection, openConnectionMode);
        }

        protected override void AddToSearchBar(string path)
        {
            base.AddToSearchBar(path);
            // Stores the folder data current when the path is added, alongside the base class's
            // path entry.
            remotePathHistory.Add(currentListFolderData);
        }

        /// <summary>
        /// The id is the ActionID string given to AddProgress. A null id returns false; any other
        /// id is aborted and reported as cancelled.
        /// </summary>
        protected override bool CancelTransfer(object id)
        {
            if (id == null)
            {
                return false;
            }
            client.Abort((string)id);
            return true;
        }

        /// <summary>
        /// Downloads a single dropped Drive file to the drop target. The item's NeedsExport and
        /// ExportMimeType decide how it is fetched.
        /// </summary>
        protected override void DownloadItemToDirectoryForDragDrop(ItemData item, string localPath)
        {
            if (item == null)
            {
                return;
            }
            try
            {
                // Directories and items without Drive data are skipped without logging.
                if (item.IsDirectory)
                {
                    return;
                }
                var googleDriveItem = item as GoogleDriveItemData;
                if (googleDriveItem == null)
                {
                    return;
                }
                var actionId = client.Download(googleDriveItem.NeedsExport, googleDriveItem.ID, googleDriveItem.Name, googleDriveItem.Size,
                    googleDriveItem.ExportMimeType, localPath, "");
                // A null ActionID means no download started, so no progress row is added.
                if (actionId == null)
                {
                    return;
                }
                // The final true marks the row as a download. The action is not put in any map, so
                // its completion only finishes the progress row.
                AddProgress(actionId, item.Name, item.FullPath, localPath, (ulong)item.Size, true);
            }
            catch (Exception e)
            {
                // Failures are logged and not rethrown to the drag-drop caller.
                LogManager.LogError(e);
            }
        }

        /// <summary>
        /// Decides whether a tree or list item matches an id. A string id matches the item with
        /// that ID. A GoogleDriveItemData id matches either the item with the same ID or the item
        /// that is its parent. Any other id type yields false.
        /// </summary>
        protected override bool NodeIDCheck(ItemData item, object id)
        {
            if (item == null)
            {
                return false;
            }
            var googleDriveNodeData = item as GoogleDriveItemData;
            if (googleDriveNodeData == null)
            {
                return false;
            }

            string parentId = null;
            // A string id is treated as the wanted ID itself.
            if (id is string stringId)
            {
                parentId = StringUtils.NullToEmpty(stringId);
            }
            else if (id is GoogleDriveItemData data)
            {
                // An exact ID match wins before the parent test.
                if (googleDriveNodeData.ID == StringUtils.NullToEmpty(data.ID))
                {
                   return true;
                }
                // Example: data with ID f1 and an empty ParentID gives an empty parentId, which
                // matches the root, whose ID is empty.
                parentId = StringUtils.NullToEmpty(data.ParentID);
            }

            // Only ids that were neither a string nor a GoogleDriveItemData get here with null.
            if (parentId == null)
            {
                return false;
            }

            // Null and empty IDs count as equal, so the root (empty ID) matches children whose
            // ParentID is empty.
            return googleDriveNodeData.ID == parentId || (string.IsNullOrEmpty(googleDriveNodeData.ID) && string.IsNullOrEmpty(parentId));
        }



        /// <summary>
        /// Only progress rows whose Tag holds a Drive folder ID can be located. Drag-drop uploads
        /// set that Tag. The folder is listed into the list pane only.
        /// </summary>
        protected override void OpenFileLocation(ItemTransferProgress itemTransferProgress)
        {
            if (!(itemTransferProgress?.Tag is string))
            {
                return;
            }

            var parentFolder = new GoogleDriveItemData()
            {
                FullPath = System.IO.Path.GetDirectoryName(itemTransferProgress.DestinationPath),
                ID = (string)itemTransferProgress.Tag,
                IsDirectory = true
            };

            // An empty directory part means the destination was at the top, so the folder is shown
            // as the root at homeDir.
            if (string.IsNullOrWhiteSpace(parentFolder.FullPath))
            {
                parentFolder.FullPath = homeDir;
                parentFolder.IsRoot = true;
            }
            var action = client.List((string)itemTransferProgress.Tag, sharedWithMe);
            // Registered before ForceCompleted, so the completion pass fills the list with this
            // folder.
            currentListCommands.Add(action.ActionID, parentFolder);
            client.ForceCompleted(action);
        }

        /// <summary>
        /// Does nothing while disconnected. IsConnected is cleared first, because FirstConnect
        /// returns early while it is set. The tree is then emptied and the root rebuilt and listed.
        /// </summary>
        private void DoRefresh()
        {
            if (!IsConnected)
            {
                return;
            }
            IsConnected = false;
            ClearAllNode();
            FirstConnect();
        }

        /// <summary>
        /// Replaces the list pane's contents on the UI thread. Each Drive file becomes a
        /// GoogleDriveItemData whose path is the parent's path plus the trimmed name. A missing
        /// size becomes 0, and NeedsExport follows whether Drive returned export links for it.
        /// </summary>
        private void FillList(GoogleDriveItemData parentFolder, File[] items)
        {
            ThreadManager.Invoke(() =>
            {
                // A null parent or one with a blank path leaves the list untouched.
                if (parentFolder == null || string.IsNullOrWhiteSpace(parentFolder.FullPath))
                {
                    return;
                }
                // A folder lists under its own path. A file item lists under its directory, e.g.
                // /Docs/a.txt lists under /Docs.
                string parentPath = parentFolder.IsDirectory ? parentFolder.FullPath : FileUtils.GetDirectoryName(parentFolder.FullPath);
                // The list folder is updated before rows are added, so handlers reading it see the
                // folder being shown.
                currentListFolderData = parentFolder;
                foreach (var item in items)
                {
                    var name = FileUtils.TrimFileName(item.Name);
                    var path = ToUnixPath(FileUtils.Combine(parentPath, name));
                    var isFolder = GoogleDriveFileHelper.IsFolder(item);
                    AddListItem(new GoogleDriveItemData()
                    {
                        Name = name,
                        FullPath = path,
                        IsDirectory = isFolder,
                        LastModified = item.ModifiedTime,
                        Size = item.Size ?? 0,
                        ID = item.Id,
                        ParentID = parentFolder.ID,
                        MimeType = item.MimeType,
                        ExportMimeType = GoogleDriveFileHelper.GetExportMimeType(item.MimeType, item.ExportLinks),
                        NeedsExport = item.ExportLinks != null
                    });
                }
            });
        }

        /// <summary>
        /// Adds each Drive file as a child of parentNode on the UI thread, keyed by the parent's
        /// ID. ParentID is taken from that node, which is what NodeIDCheck matches against.
        /// </summary>
        private void FillTree(GoogleDriveItemData parentNode, File[] items)
        {
            ThreadManager.Invoke(() =>
            {
                foreach (var item in items)
                {
                    var itemPath = FileUtils.TrimFileName(item.Name);
                    var path = ToUnixPath(FileUtils.Combine(parentNode.FullPath, itemPath));

                    var itemIsDir = GoogleDriveFileHelper.IsFolder(item);
                    AddNode(new GoogleDriveItemData()
                    {
                        Name = itemPath,
                        FullPath = path,
                        IsDirectory = itemIsDir,
                        LastModified = item.ModifiedTime,
                        Size = item.Size ?? 0,
                        ID = item.Id,
                        ParentID = parentNode.ID,
                        MimeType = item.MimeType,
                        ExportMimeType = GoogleDriveFileHelper.GetExportMimeType(item.MimeType, item.ExportLinks),
                        NeedsExport = item.ExportLinks != null
                    }, parentNode.ID);
                }
            });
        }

        /// <summary>
        /// Builds the root My Drive node and requests its listing once per connection. One ActionID
        /// is registered in both the tree and list maps, so a single result fills both panes.
        /// </summary>
        private void FirstConnect()
        {
            // The flag is set before listing, so a second call during the first one returns here.
            if (IsConnected)
            {
                return;
            }
            IsConnected = true;
            homeDir = "root";
            // The root node has an empty ID, which NodeIDCheck pairs with children whose ParentID
            // is empty. The listing itself is requested for homeDir.
            var gitem = new GoogleDriveItemData
            {
                FullPath = homeDir,
                Name = UIResources.lblMyDrive,
                IsDirectory = true,
                ID = string.Empty,
                IsRoot = true
            };
            currentListFolderData = gitem;
            CurrentListPath = gitem.FullPath;
            ThreadManager.Invoke(() =>
            {
                // The root node must exist before the listing result adds children under it.
                CreateRoot(homeDir, null, gitem);
            });
            var action = client.List(homeDir, sharedWithMe);
            currentTreeCommands.Add(action.ActionID, gitem);
            currentListCommands.Add(action.ActionID, gitem);
            client.ForceCompleted(action);
        }

        /// <summary>
        /// Runs after a successful download. It opens the temp copy with xdg-open and polls it,
        /// uploading each change to the file's parent folder. Polling stops once the opened program
        /// has exited and the tab is closed, or once a new download of the same file ends it.
        /// </summary>
        private void OpenEdit(ItemData data, bool edit)
        {
            try
            {
                var googleDriveItemData = data as GoogleDriveItemData;
                if (googleDriveItemData == null)
                {
                    return;
                }
                // The temp path is built exactly as OpenItem built it, so this finds the file that
                // was just downloaded.
                var tmpPath = FileUtils.Combine(FileManager.TempDirectory, System.IO.Path.GetFileName(data.FullPath));
                if (!System.IO.Path.HasExtension(tmpPath))
                {
                    // Files without an extension, such as exported Drive documents, get one from
                    // the export MIME type.
                    tmpPath += $"{GoogleDriveFileHelper.GetExtensionFromMimeType(googleDriveItemData.ExportMimeType)}";
                }

                // A missing temp file means the download produced nothing at that path, so nothing
                // is opened or watched.
                if (!System.IO.File.Exists(tmpPath))
                {
                    return;
                }

                // Captured by both background tasks below: the watcher loops while it is true and
                // the process-waiter sets it false when the opened program has exited and the tab
                // is closed, or a new download of the file ends it.
                var watch = true;
                lock (changeActionLock)
                {
                    // Replaces any earlier stop action for this path. A later OpenItem of the same
                    // file calls it before deleting the temp copy.
                    stopEditWatches[tmpPath] = () => watch = false;
                }
                Process editionProcess = null;
                // The first size and hash form the baseline, so opening the file does not cause an
                // upload by itself.
                var originalFileSize = GetFileSize(tmpPath);
                var originalFileHash = GetFileHash(tmpPath);
                Task.Run(() =>
                {
                    while (watch)
                    {
                        // The file is checked every 350 ms.
                        Task.Delay(350).Wait();
                        try
                        {
                            var size = GetFileSize(tmpPath);
                            var hash = GetFileHash(tmpPath);
                            
                            // The file counts as changed only when the size or the hash differs
                            // from the last values.
                            if (size == originalFileSize && Enumerable.SequenceEqual(originalFileHash, hash))
                            {
                                continue;
                            }

                            // The baseline moves to the new content before uploading, so unchanged
                            // content is not uploaded again on the next pass.
                            originalFileSize = size;
                            originalFileHash = hash;
                            lock (changeActionLock)
                            {
                                // Checked again under the lock because the watch can be ended
                                // between the comparison and this point.
                                if (!watch)
                                {
                                    continue;
                                }
                                data.Size = size;
                                // Uploads the file named after the item's Name from the temp
                                // directory into the item's parent folder.
                                var id = client.Upload(FileUtils.Combine(System.IO.Path.GetDirectoryName(tmpPath), googleDriveItemData.Name), googleDriveItemData.ParentID);
                                if (id == null)
                                {
                                    continue;
                                }
                                // A reused ActionID replaces its old entry instead of making Add
                                // throw.
                                if (currentTransfers.ContainsKey(id))
                                {
                                    currentTransfers.Remove(id);
                                }

                                // OnCompleted uses this entry after a successful upload to issue a
                                // listing.
                                currentTransfers.Add(id, googleDriveItemData);

                                // The progress row is added on the UI thread because this loop
                                // runs on a worker thread.
                                ThreadManager.Invoke(() =>
                                {
                                    AddProgress(id, System.IO.Path.GetFileName(data.FullPath), tmpPath, data.FullPath, (ulong)data.Size, false);
                                });
                            }
                        }
                        catch (Exception e)
                        {
                            // An error in one pass, for example while the file is being written,
                            // is logged and polling goes on.
                            LogManager.LogError(e);
                        }
                    }
                });

                if (edit)
                {
                    // The path is wrapped in quotes with inner quotes escaped, so names with
                    // spaces reach xdg-open as one argument. Edit mode sets the edit verb.
                    ProcessStartInfo start = new ProcessStartInfo("xdg-open", "\"" + tmpPath.Replace("\"", "\\\"") + "\"")
                    {
                        Verb = "edit"
                    };
                    editionProcess = Process.Start(start);
                }
                else
                {
                    // Process.Start can return null, which the waiter below handles.
                    editionProcess = Process.Start("xdg-open", "\"" + tmpPath.Replace("\"", "\\\"") + "\"");
                }
                
                Task.Run(() =>
                {
                    // The opened program may be a launcher that hands the file on and exits at once,
                    // so watching goes on until the session's tab is closed too; if Process.Start
                    // returned null, until then.
                    while (editionProcess != null && !editionProcess.HasExited || ConnectionResult?.IsClosed == false)
                    {
                        Thread.Sleep(100);
                    }
                    watch = false;
                });
            }
            catch (Exception e)
            {
                LogManager.LogError(e);
            }
        }

        /// <summary>
        /// Handles every finished client action on the GTK thread. Listings refill the registered
        /// tree node and list folder. Successful downloads are opened, and successful uploads
        /// trigger a listing. New folders, deletes and renames that were registered cause their
        /// parent to be listed again.
        /// </summary>
        private void OnCompleted(GoogleDriveAction action)
        {
            // Work is posted to the GTK thread, which registers the tree and list commands, so the
            // client's completion callback returns at once and one pass runs at a time. Every
            // pending completed action is drained, not only the one passed in, so a single
            // callback can handle results that arrived before it.
            ThreadManager.BeginInvoke(() =>
            {
                // A snapshot is iterated because the loop removes entries from CompletedActions as
                // it goes; both are taken under the lock the client adds them under. An early
                // return inside a case leaves that action and any later ones in the collection
                // until the next callback.
                GoogleDriveAction[] completedActions;
                lock (client.CompletedActions)
                {
                    completedActions = client.CompletedActions.ToArray();
                }

                foreach (var completedAction in completedActions)
                {
                    switch (completedAction.GoogleDriveActiontype)
                    {
                        // Results are applied only to the panes whose maps contain this ActionID.
                        case GoogleDriveActionType.List:
                            // A failed listing holds no files; it leaves the tree and list as they
                            // are and is removed below.
                            if (completedAction.Result.Result != GoogleDriveResultType.Success)
                            {
                                break;
                            }

                            var items = completedAction.List.ToList();
                            // Folders come first because false sorts before true, then names in
                            // order, e.g. b.txt, A (folder), a.txt becomes A, a.txt, b.txt.
                            var files = items.OrderBy(x => !GoogleDriveFileHelper.IsFolder(x)).ThenBy(x => x.Name).ToArray();
                            // The node's old children are cleared before refilling so a repeated
                            // listing does not duplicate them.
                            if (currentTreeCommands.ContainsKey(completedAction.ActionID))
                            {
                                ClearNode(currentTreeCommands[completedAction.ActionID].FullPath, currentTreeCommands[completedAction.ActionID].ID);
                                FillTree(currentTreeCommands[completedAction.ActionID], files);
                                currentTreeCommands.Remove(completedAction.ActionID);
                            }

                            // The same ActionID can be in both maps, as FirstConnect and
                            // double-click register it, so one result can fill both panes.
                            if (currentListCommands.ContainsKey(completedAction.ActionID))
                            {
                                ClearList();
                                FillList(currentListCommands[completedAction.ActionID], files);
                                currentListCommands.Remove(completedAction.ActionID);
                            }

                            break;
                        case GoogleDriveActionType.Transfer:

                            // A failed download drops its progress row and transfer entry and
                            // leaves the switch, so the action is removed below; its listOpen or
                            // listEdit entry is left in place.
                            if (completedAction.Result.Result != GoogleDriveResultType.Success)
                            {
                                RemoveProgress(completedAction.ActionID);
                                if (currentTransfers.ContainsKey(completedAction.ActionID))
                                {
                                    currentTransfers.Remove(completedAction.ActionID);
                                }

                                break;
                            }

                            // A download started by OpenItem is opened once it succeeds, then
                            // dropped from the map.
                            if (listOpen.ContainsKey(completedAction.ActionID))
                            {
                                var fileData = listOpen[completedAction.ActionID];
                                listOpen.Remove(completedAction.ActionID);
                                OpenEdit(fileData, false);
                            }

                            if (listEdit.ContainsKey(completedAction.ActionID))
                            {
                                var fileData = listEdit[completedAction.ActionID];
                                listEdit.Remove(completedAction.ActionID);
                                OpenEdit(fileData, true);

                            }

                            // Marks the progress row complete before any follow-up listing is
                            // issued.
                            ProgressCompleted(completedAction.ActionID);
                            // Present only for uploads. The recorded item is listed into both
                            // panes, and the entry is removed after that listing is issued.
                            if (currentTransfers.ContainsKey(completedAction.ActionID))
                            {
                                var folderData = currentTransfers[completedAction.ActionID] as GoogleDriveItemData;

                                if (folderData == null)
                                {
                                    return;
                                }

                                var folderListAction = client.List(folderData.ID, sharedWithMe);
                                currentTreeCommands.Add(folderListAction.ActionID, folderData);
                                currentListCommands.Add(folderListAction.ActionID, folderData);
                                client.ForceCompleted(folderListAction);
                                currentTransfers.Remove(completedAction.ActionID);
                            }

                            break;
                        // The registered item is the parent chosen in the new-folder menu, so that
                        // parent is listed again.
                        case GoogleDriveActionType.NewDir:
                            if (!currentTreeCommands.ContainsKey(completedAction.ActionID))
                            {
                                return;
                            }

                            var dirData = currentTreeCommands[completedAction.ActionID];
                            currentTreeCommands.Remove(completedAction.ActionID);
                            var dirListAction = client.List(dirData.ID, sharedWithMe);
                            // The tree is always refreshed, while the list pane is refreshed only
                            // when it shows that parent.
                            currentTreeCommands.Add(dirListAction.ActionID, dirData);
                            // If currentListFolderData is null this comparison throws, and the
                            // pass ends there.
                            if (dirData.ID == currentListFolderData.ID)
                            {
                                currentListCommands.Add(dirListAction.ActionID, dirData);
                            }
                            client.ForceCompleted(dirListAction);
                            break;
                        case GoogleDriveActionType.Delete:
                        case GoogleDriveActionType.Rename:
                            // Deletes and renames from the menus are not registered; they leave
                            // the switch and are removed below.
                            if (!currentTreeCommands.ContainsKey(completedAction.ActionID))
                            {
                                break;
                            }

                            var deletedDirData = currentTreeCommands[completedAction.ActionID];
                            currentTreeCommands.Remove(completedAction.ActionID);
                            // Lists the ParentID of the registered item and registers the result
                            // for both panes under that item.
                            var parentListAction = client.List(deletedDirData.ParentID, sharedWithMe);
                            currentTreeCommands.Add(parentListAction.ActionID, deletedDirData);
                            currentListCommands.Add(parentListAction.ActionID, deletedDirData);
                            client.ForceCompleted(parentListAction);
                            break;
                    }

                    lock (client.CompletedActions)
                    {
                        // Each action is removed under the lock only after its case has run.
                        client.CompletedActions.Remove(completedAction);
                    }
                }
            });
        }

        /// <summary>
        /// Handles only drops that upload local files. Each file goes into the folder shown in the
        /// list pane, gets a progress row and is recorded so that pane is listed again once the
        /// upload succeeds.
        /// </summary>
        private void OnDragDropCompleted(ItemTransferData itemData)
        {
            if (!IsConnected)
            {
                return;
            }

            if (itemData.Mode == TransferMode.Upload)
            {
                foreach (var data in itemData.SelectedData)
                {
                    // Dropped entries without a path are skipped.
                    if (data == null || string.IsNullOrWhiteSpace(data.FullPath))
                    {
                        continue;
                    }
                    // The folder part gets a trailing slash before being joined with the file
                    // name.
                    var fileFolderPath = System.IO.Path.GetDirectoryName(data.FullPath) + "/";
                    var fileItemName = System.IO.Path.GetFileName(data.FullPath);

                    var id = client.Upload(FileUtils.Combine(fileFolderPath, fileItemName), currentListFolderData.ID);
                    if(id == null)
                    {
                        continue;
                    }

                    // A reused ActionID replaces the old entry instead of making Add throw.
                    if (currentTransfers.ContainsKey(id))
                    {
                        currentTransfers.Remove(id);
                    }

                    currentTransfers.Add(id, CurrentListFolderData);
                    var itemProgress = AddProgress(id, System.IO.Path.GetFileName(data.FullPath), data.FullPath, CurrentListPath, (ulong)data.Size, false);
                    // The Tag holds the Drive folder ID, which OpenFileLocation needs to list the
                    // destination.
                    itemProgress.Tag = currentListFolderData.ID;
                }
            }
        }

        /// <summary>
        /// Uses only the first selected item. A file is downloaded and opened; a folder is listed
        /// into both panes and becomes the current list path.
        /// </summary>
        private void OnListDoubleClick(ItemData[] itemData)
        {
            // An empty selection does nothing.
            if (!itemData.Any())
            {
                return;
            }
            var firstItemData = itemData[0];
            if (firstItemData == null)
            {
                return;
            }
            var data = firstItemData as GoogleDriveItemData;
            if (data == null)
            {
                return;
            }
            if (string.IsNullOrWhiteSpace(firstItemData.FullPath))
            {
                return;
            }

            if (!firstItemData.IsDirectory)
            {
                OpenItem(firstItemData, false);
                return;
            }
            var action = client.List(data.ID, sharedWithMe);
            // The ActionID is registered in both maps before ForceCompleted, so the completion
            // fills both panes.
            currentListCommands.Add(action.ActionID, data);
            currentTreeCommands.Add(action.ActionID, data);
            client.ForceCompleted(action);
            CurrentListPath = data.FullPath;
        }

        private void OnRefreshClicked()
        {
            DoRefresh();
        }

        /// <summary>
        /// Posts progress to the UI thread, so the client's callback never updates widgets
        /// directly.
        /// </summary>
        private void OnProgress(GoogleDriveTransferAction action)
        {
            ThreadManager.BeginInvoke(() =>
            {
                SetProgress(action.ActionID, action.Progress, action.Size);
            });//Callback on form to prevent locking problem
        }

        /// <summary>
        /// Shows the selected tree folder in the list pane. A listing is requested only when the
        /// folder's path differs from the path already shown.
        /// </summary>
        private void OnSelectionChanged(ItemData[] itemData)
        {
            if (!IsConnected)
            {
                return;
            }

            if (itemData == null || !itemData.Any())
            {
                return;
            }

            // Selections without Drive data fall back to the root, with an empty ID.
            var dataFolder = itemData[0] as GoogleDriveItemData;
            if (dataFolder == null)
            {
                dataFolder = new GoogleDriveItemData()
                {
                    IsDirectory = true,
                    FullPath = homeDir,
                    ID = string.Empty
                };
            }
            currentListFolderData = dataFolder;
            // For a file, the list shows its directory.
            string newFolderPath = dataFolder.IsDirectory ? dataFolder.FullPath : ToUnixPath(System.IO.Path.GetDirectoryName(dataFolder.FullPath));
            // The path is given a leading and a trailing slash before it is compared with
            // CurrentListPath.
            newFolderPath = StringUtils.EnsureTraillingString(StringUtils.EnsureLeadingString(newFolderPath, "/"), "/");

            // A file's listing uses its ParentID, since it has no contents of its own.
            var id = dataFolder.IsDirectory ? dataFolder.ID : dataFolder.ParentID;

            // Selecting the same folder again issues no new listing.
            if (newFolderPath != CurrentListPath)
            {
                var action = client.List(id, sharedWithMe);
                currentListCommands.Add(action.ActionID, dataFolder);
                client.ForceCompleted(action);
                CurrentListPath = newFolderPath;
            }
        }

        /// <summary>
        /// Downloads the selected Drive files into a folder the user chooses. Non-Drive items and
        /// directories are skipped, and cancelling the chooser does nothing.
        /// </summary>
        private void OnMnuDownloadClicked(ItemData[] itemData)
        {
            var googleDriveItems = new List<GoogleDriveItemData>();

            foreach (var item in itemData)
            {
                var googleDriveItemData = item as GoogleDriveItemData;
                if (googleDriveItemData == null)
                {
                    continue;
                }
                googleDriveItems.Add(googleDriveItemData);
            }
            
            var fd = new FileChooserDialog(string.Empty, UIManager.GetCurrentModalWindow(),
                FileChooserAction.SelectFolder, UIResources.lblCancel, ResponseType.Cancel, UIResources.lblSave, ResponseType.Ok);

            // The chooser starts in the user's profile folder.
            fd.SetCurrentFolder(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile));
            try
            {

                if (fd.Run() != (int)ResponseType.Ok)
                {
                    return;
                }

                var path = fd.Filename;

                foreach (var googleDriveItemData in googleDriveItems)
                {
                    if (googleDriveItemData.IsDirectory)
                    {
                        continue;
                    }
                    var actionId = client.Download(googleDriveItemData.NeedsExport, googleDriveItemData.ID, googleDriveItemData.Name, googleDriveItemData.Size,
                        googleDriveItemData.ExportMimeType, path, "");
                    // Items whose download did not start get no progress row.
                    if(actionId == null)
                    {
                        continue;
                    }
                    AddProgress(actionId, googleDriveItemData.Name, googleDriveItemData.FullPath, path, (ulong)googleDriveItemData.Size, true);
                }
            }
            catch (Exception ex)
            {
                LogManager.LogError(ex);
            }
            finally
            {
                // The dialog is destroyed on every path, including cancel and errors.
                fd.Destroy();
            }
        }

        /// <summary>
        /// Deletes the selected Drive items after confirmation. The delete requests are not
        /// registered for completion, so the items are removed from the tree and list at once.
        /// </summary>
        private void OnMnuDeleteClicked(ItemData[] itemData)
        {
            if (itemData == null)
            {
                return;
            }

            var googleDriveItems = new List<GoogleDriveItemData>();

            foreach (var item in itemData)
            {
                var googleDriveItemData = item as GoogleDriveItemData;
                if (googleDriveItemData == null)
                {
                    continue;
                }
                googleDriveItems.Add(googleDriveItemData);
            }

            // A selection containing no Drive items shows an error instead of the confirmation.
            if (!googleDriveItems.Any())
            {
                UIManager.ShowErrorMessage(MsgResources.AnErrorOccuredWhileGatheringSelectedItemData);
                return;
            }

            if (UIManager.ShowYesNoQuestionMessage(MsgResources.AreYouSureYouWantToDeleteTheSelectedItems) == DialogResult.No)
            {
                return;
            }
            
            foreach (var id in googleDriveItems.Select(x => x.ID).ToArray())
            {
                client.Delete(id);
            }

            foreach (var deletedItems in googleDriveItems)
            {
                RemoveNode(deletedItems.FullPath, deletedItems.ID);
                RemoveListItem(deletedItems.FullPath, deletedItems.ID);
            }
        }

        /// <summary>
        /// Creates a folder under the given parent and registers the parent, so the completion pass
        /// lists the parent again.
        /// </summary>
        private void OnMnuNewFolderClicked(ItemData parentFolder, string folderName)
        {
            if (parentFolder == null)
            {
                return;
            }

            var item = parentFolder as GoogleDriveItemData;
            var action = client.NewDir(folderName, item?.ID);
            currentTreeCommands.Add(action.ActionID, item);
            client.ForceCompleted(action);
        }

        /// <summary>
        /// Opens every selected item that has a name, each through its own download.
        /// </summary>
        private void OnMnuOpenClicked(ItemData[] datas)
        {
            foreach (var item in datas)
            {
                if (item == null || string.IsNullOrWhiteSpace(item.Name))
                {
                    continue;
                }
                OpenItem(item, false);
            }
        }

        /// <summary>
        /// Renames the first selected Drive item. A blank name cancels. Tree and list entries are
        /// updated at once, without waiting for the rename result.
        /// </summary>
        private void OnMnuRenameClicked(ItemData[] data)
        {
            if (!data.Any())
            {
                return;
            }
            var firstItem = data[0] as GoogleDriveItemData;
            if (firstItem == null)
            {
                return;
            }
            string name = PromptForRename(firstItem.Name);
            if (string.IsNullOrWhiteSpace(name))
            {
                return;
            }
            // Both entries are looked up before FullPath changes, because the lookups use the old
            // path.
            var iter = FindTreeNode(firstItem.FullPath, firstItem.ID);
            var listItem = GetListViewItem(firstItem.FullPath, firstItem.ID);

            client.Rename(firstItem.ID, name);
            firstItem.Name = name;
            // Example: /Docs/a.txt renamed to b.txt becomes /Docs/b.txt. An item with no directory
            // part throws InvalidOperationException here.
            firstItem.FullPath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(firstItem.FullPath) ?? throw new InvalidOperationException(), name).Replace("\\", "/");
            // TreeIter.Zero means the item has no tree node.
            if (!iter.Equals(TreeIter.Zero))
            {
                RenameNode(iter, firstItem);
            }

            if (listItem != null)
            {
                // The list row is rebuilt from the updated data by removing and adding it.
                RemoveListItem(listItem);
                AddListItem(firstItem);
            }
        }

        /// <summary>
        /// Copies or moves the selected Drive items into the destination folder. One action covers
        /// all items and is registered under the first item.
        /// </summary>
        private void OnMnuPasteClicked(ItemTransferData itemData, ItemData destination)
        {
            if (itemData == null || destination == null)
            {
                return;
            }
            var destinationTreeItem = destination as GoogleDriveItemData;
            if (destinationTreeItem == null)
            {
                return;
            }

            var items = new List<GoogleDriveItemData>();

            foreach (var item in itemData.SelectedData)
            {
                var googleDriveItemData = item as GoogleDriveItemData;
                if (googleDriveItemData == null)
                {
                    continue;
                }

                // Items whose path appears in the destination's path are skipped, e.g. /A is not
                // pasted into /A/B.
                if (destination.FullPath.Contains(item.FullPath))
                {
                    continue;
                }

                items.Add(googleDriveItemData);
            }

            // Nothing is sent when no items remain.
            if (items.Count <= 0)
            {
                return;
            }

            GoogleDriveAction action = null;
            switch (itemData.Mode)
            {
                case TransferMode.Copy:
                    action = client.Copy(items.Select(x => x.ID).ToArray(), destinationTreeItem.ID);

                    break;
                case TransferMode.Cut:
                    // A move passes each item's current parent along with its ID.
                    action = client.Move(items.Select(x => (x.ID, x.ParentID)).ToArray(), destinationTreeItem.ID);
                    break;
            }

            // Modes other than Copy and Cut give no action, so nothing is registered.
            if (action == null)
            {
                return;
            }
            currentTreeCommands.Add(action.ActionID, items[0]);
            client.ForceCompleted(action);
        }

        /// <summary>
        /// Builds a Drive open link from the item's ID and copies it to the clipboard. Items
        /// without Drive data are ignored.
        /// </summary>
        private void OnMnuCopyUrlClicked(ItemData item)
        {
            if (!(item is GoogleDriveItemData data))
            {
                return;
            }
            ClipboardManager.Copy($"https://drive.google.com/open?id={data.ID}");
        }

        /// <summary>
        /// Downloads the item into the temp directory and records it in listOpen or listEdit, so
        /// OnCompleted opens it once the download succeeds. Errors are logged silently.
        /// </summary>
        private void OpenItem(ItemData item, bool edit)
        {
            if (item == null)
            {
                return;
            }

            try
            {
                var googleDriveItemData = item as GoogleDriveItemData;
                if (googleDriveItemData == null)
                {
                    return;
                }
                // Must match the path OpenEdit builds, including the extension added below.
                var tmpPath = FileUtils.Combine(FileManager.TempDirectory, System.IO.Path.GetFileName(item.FullPath));

                if (!System.IO.Path.HasExtension(tmpPath))
                {
                    tmpPath += $"{GoogleDriveFileHelper.GetExtensionFromMimeType(googleDriveItemData.ExportMimeType)}";
                }

                // Any watch on an earlier copy ends before the file is deleted and downloaded
                // again, so the old watcher does not upload the new download.
                lock (changeActionLock)
                {
                    if (stopEditWatches.TryGetValue(tmpPath, out var stopEditWatch))
                    {
                        stopEditWatch();
                    }
                }
                if (System.IO.File.Exists(tmpPath))
                {
                    System.IO.File.Delete(tmpPath);
                }
                var actionId = client.Download(googleDriveItemData.NeedsExport, googleDriveItemData.ID, googleDriveItemData.Name, googleDriveItemData.Size,
                    googleDriveItemData.ExportMimeType, FileManager.TempDirectory, "");
                // Without an ActionID nothing is recorded, so nothing will be opened.
                if (actionId == null)
                {
                    return;
                }
                // The final true marks the row as a download.
                AddProgress(actionId, item.Name, ToUnixPath(item.FullPath), FileManager.TempDirectory, (ulong)item.Size, true);
                if (edit)
                {
                    listEdit.Add(actionId, item);
                }
                else
                {
                    listOpen.Add(actionId, item);
                }
            }
            catch (Exception ex)
            {
                LogManager.LogSilentError(ex);
            }
        }
        /// <summary>
        /// Drive metadata attached to each tree and list item. ID is empty for the root, and
        /// ParentID holds the ID of the node the item was listed under. NeedsExport is true when
        /// Drive returned export links; ExportMimeType is chosen from the MIME type and those links
        /// and also supplies the temp file's missing extension.
        /// </summary>
        protected class GoogleDriveItemData : ItemData
        {
            public string ExportMimeType { get; set; }
            public string MimeType { get; set; }
            public bool NeedsExport { get; set; }
            public string ID { get; set; }
            public string ParentID { get; set; }
        }
    }
}
