/*
 * Embeds an FTP file explorer in a GTK view. Setup builds an FtpClient from the connection's FTP
 * settings (credentials, SSH tunnel or proxy, TLS/SSL, logging) and wires both the client's events
 * and the base view's UI events to the handlers here. Client calls such as List, Download, Upload,
 * Move and Delete return an IntPtr id at once, and the caller files that id in one of several
 * id-keyed dictionaries. OnCompleted later walks client.CompletedTransfers on the UI thread and
 * uses those dictionaries to decide which tree node, file list, progress row or temp file to act
 * on. Opening or editing downloads the file to the temp directory and hands it to xdg-open; edits
 * are watched by polling and uploaded back. Setup must run before Connect, since it creates the
 * client and all the dictionaries.
 */
using Client.Views.Login;
using Client.Windows;
using Core.Graphics;
using Daldevel.Protocols;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Connectors.Results;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;
using Gtk;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using Action = System.Action;

namespace Client.Views.Embedded
{
    /// <summary>
    /// Specializes the generic file explorer for FTP. Editing here is a download, watch and
    /// re-upload cycle driven by OpenItem and OpenEdit rather than by the base view.
    /// </summary>
    public class EmbeddedNativeFtpView : EmbeddedFileExplorerGenericView
    {
        #region Private Fields

        /// <summary>
        /// Created in Setup and null until then, so Connect, Disconnect or any handler called
        /// before Setup would throw a NullReferenceException.
        /// </summary>
        private FtpClient client;

        /// <summary>
        /// Serializes access to stopEditWatches and the body of every edit watch's change action.
        /// This keeps OpenItem from stopping a watch while that watch is starting an upload.
        /// </summary>
        private readonly object changeActionLock = new object();

        /// <summary>
        /// Ends the edit watch of each temp file, so that a new download of the same file ends the
        /// old watch before it replaces the file.
        /// </summary>
        private readonly Dictionary<string, Action> stopEditWatches = new Dictionary<string, Action>();

        /// <summary>
        /// Maps a pending List id to the folder whose listing replaces the file list when the id
        /// completes.
        /// </summary>
        private Dictionary<IntPtr, string> currentListCommands;
        /// <summary>
        /// Maps an upload id to the remote folder that is re-listed once that upload succeeds.
        /// </summary>
        private Dictionary<IntPtr, string> currentTransfers;
        /// <summary>
        /// Maps a pending id to a path for tree refresh. It holds folders for List, the destination
        /// for Move, and the joined item paths for Delete.
        /// </summary>
        private Dictionary<IntPtr, string> currentTreeCommands;
        /// <summary>
        /// Root of the tree, taken from the connection's Directory setting or the server's home
        /// directory in OnConnected.
        /// </summary>
        private string homeDir;
        /// <summary>
        /// Most recent non-blank log line. OnDisconnected only reports a failed first connection
        /// when this has been set.
        /// </summary>
        private string lastLogMessage;

        /// <summary>
        /// Download ids whose temp copy is opened in edit mode, with change watching and re-upload,
        /// once the download completes.
        /// </summary>
        private Dictionary<IntPtr, ItemData> listEdit;

        /// <summary>
        /// Download ids whose temp copy is opened read-only once the download completes.
        /// </summary>
        private Dictionary<IntPtr, ItemData> listOpen;

        #endregion Private Fields

        #region Public Constructors

        /// <summary>
        /// Shows the log pane under the same condition Setup uses to validate log-to-file: verbose
        /// logging on or command/reply logging on.
        /// </summary>
        public EmbeddedNativeFtpView(EmbeddedConnectionResult result) : base(result)
        {
            ShowLogs = Connection.Ftp.VerboseLevel != VerboseLevels.Disable || Connection.Ftp.CommandReplyLogEnabled;
        }

        #endregion Public Constructors

        #region Protected Properties

        /// <summary>
        /// Tells the base view it has no edit support of its own; the Edit menu is handled by
        /// OnMnuEditClicked instead.
        /// </summary>
        protected override bool SupportsEdit => false;

        #endregion Protected Properties

        #region Public Methods

        /// <summary>
        /// Returns true only for CompletionCode.Success. The tree and list are filled later, when
        /// the client raises Connected and OnConnected runs.
        /// </summary>
        public override bool Connect()
        {
            return client.Connect() == CompletionCode.Success;
        }

        /// <summary>
        /// Aborts every pending operation before closing the control channel, so no transfer is
        /// left running against a closed session.
        /// </summary>
        public override void Disconnect()
        {
            client.AbortAll();
            client.Disconnect();
            base.Disconnect();
        }

        /// <summary>
        /// Returns false without wiring any handler if the user cancels the password prompt.
        /// Otherwise it configures the client, hooks client and UI events, and returns the base
        /// Setup result.
        /// </summary>
        public override bool Setup(Connection connection, Daldevel.RemoteDesktopManager.OpenConnectionMode openConnectionMode)
        {
            listOpen = new Dictionary<IntPtr, ItemData>();
            listEdit = new Dictionary<IntPtr, ItemData>();
            currentTreeCommands = new Dictionary<IntPtr, string>();
            currentListCommands = new Dictionary<IntPtr, string>();
            currentTransfers = new Dictionary<IntPtr, string>();


            client = new FtpClient();
            client.Host = Connection.Ftp.Host;
            client.Port = Connection.Ftp.Port;
            client.User = Connection.Ftp.UserName;

            // With AlwaysAskForPassword the stored password is ignored and the prompt's value is
            // used. Cancelling the prompt aborts Setup.
            if (Connection.Ftp.AlwaysAskForPassword)
            {
                var loginPassView = new LoginPasswordView(UIResources.gbPassword, ImageResources.RibbonCredentialsLarge);
                if (loginPassView.Run() != (int)ResponseType.Ok)
                    return false;
                client.Password = SecretStringUtils.FromString(loginPassView.Password);
            }
            else
            {
                client.Password = SecretStringUtils.FromString(Connection.Ftp.Password);
            }


            // The SSH tunnel takes precedence over a plain proxy. An SSH port of 0 means the
            // default port 22, for example FtpSshPort 0 becomes ProxyPort 22.
            if (Connection.Ftp.UseFtpOverSsh)
            {
                client.ProxyHost = Connection.Ftp.FtpSshHost;
                client.ProxyUser = Connection.Ftp.FtpSshUserName;
                var sec = SecretStringUtils.FromString(Connection.Ftp.FtpSshPassword);
                client.ProxyPassword = sec;
                client.ProxyPort = Connection.Ftp.FtpSshPort == 0 ? 22 : Connection.Ftp.FtpSshPort;
                client.ProxyType = Daldevel.Protocols.ProxyType.Ssh;
                SetPrivateKey();
            }
            else if (Connection.Ftp.UseProxy)
            {
                // Only the four listed proxy types are mapped; any other FtpProxyType leaves
                // ProxyType at the client's default while host, user, password and port are still
                // set.
                client.ProxyHost = Connection.Ftp.ProxyUrl;
                client.ProxyUser = Connection.Ftp.ProxyUserName;
                var sec = SecretStringUtils.FromString(Connection.Ftp.ProxyPassword);
                client.ProxyPassword = sec;
                client.ProxyPort = Connection.Ftp.ProxyPort;

                if (Connection.Ftp.ProxyType == FtpProxyType.Socks5)
                {
                    client.ProxyType = Daldevel.Protocols.ProxyType.Socks5;
                }
                else if (Connection.Ftp.ProxyType == FtpProxyType.Http)
                {
                    client.ProxyType = Daldevel.Protocols.ProxyType.Http;
                }
                else if (Connection.Ftp.ProxyType == FtpProxyType.Wingate)
                {
                    client.ProxyType = Daldevel.Protocols.ProxyType.Wingate;
                }
                else if (Connection.Ftp.ProxyType == FtpProxyType.Socks4)
                {
                    client.ProxyType = Daldevel.Protocols.ProxyType.Socks4;
                }
            }

            // Default security leaves the security type and all TLS, SSL and channel flags at the
            // client's defaults. Otherwise the four flags are copied even when the type matches
            // neither case.
            if (Connection.Ftp.SecurityType != FtpSecurityType.Default)
            {
                switch (Connection.Ftp.SecurityType)
                {
                    case FtpSecurityType.Explicit:
                        client.Security = FtpClient.SecurityType.Explicit;
                        break;

                    case FtpSecurityType.Implicit:
                        client.Security = FtpClient.SecurityType.Implicit;
                        break;
                }

                client.IsTlsEnabled = Connection.Ftp.TLS;
                client.IsSslEnabled = Connection.Ftp.SSL;
                client.IsDataChannelSecure = Connection.Ftp.SecureTransfers;
                client.IsControlChannelClear = Connection.Ftp.ClearCommandChannel;
            }

            // The base view's display settings are assigned before LoadSettings runs.
            ShowLocalFiles = Connection.Ftp.ShowLocalFiles;
            SetStartingLocalPath = Connection.Ftp.LocalPath;
            ShowFileInTreeView = Connection.Ftp.ShowFilesInTreeView;
            LoadSettings();

            client.VerboseLevel = (short)Connection.Ftp.VerboseLevel;
            client.IsCommandReplyLogEnabled = Connection.Ftp.CommandReplyLogEnabled;

            client.IsPassive = Connection.Ftp.PassiveMode;
            client.Connected += OnConnected;
            client.Disconnected += OnDisconnected;
            client.Completed += OnCompleted;
            client.Progress += OnProgress;
            client.FileExist += OnFileExists;

            client.Log += OnLog;

            // Only the root of LogPath is checked. A relative path such as "logs/ftp.log" has an
            // empty root on Linux and is rejected. On rejection or an exception, LogToFile is
            // switched off on the connection, so OnLog skips file writes.
            if (Connection.Ftp.VerboseLevel != VerboseLevels.Disable || Connection.Ftp.CommandReplyLogEnabled)
            {
                if (Connection.Ftp.LogToFile)
                {
                    try
                    {
                        var pathRoot = System.IO.Path.GetPathRoot(connection.Ftp.LogPath);
                        if (String.IsNullOrEmpty(pathRoot) || !Directory.Exists(pathRoot))
                        {
                            UIManager.ShowWarningMessage(MsgResources.UnableToResolveTheLogPathPleaseMakeSureTheDriveExists);
                            Connection.Ftp.LogToFile = false;
                        }
                    }
                    catch (Exception e)
                    {
                        LogManager.LogDebug(e.Message);
                        UIManager.ShowWarningMessage(MsgResources.TheLogPathIsInvalidPleaseVerifyYourSettings);
                        Connection.Ftp.LogToFile = false;
                    }
                }
            }

            // Each credential callback returns null when the user cancels its dialog.
            client.NeedKeyPassword += OnNeedKeyPassword;
            client.NeedPassword += OnNeedPassword;
            client.NeedProxyPassword += OnNeedProxyPassword;
            client.SshServerAuthentication += OnSshServerAuthentication;
            client.SslCertificateVerify += OnSslCertificateVerify;

            // Expanding a node lists that folder into the tree only, and only while connected.
            NodeWillExpand += itemData =>
            {
                if (!IsConnected) return;

                GetList(itemData.FullPath, true, false);
            };

            ButRefreshClicked += OnRefreshClicked;

            // Search text is made absolute, for example "pub" becomes "/pub". It is listed into
            // the file list only, and CurrentListPath is set before the listing completes.
            CbSearchClicked += text =>
            {
                if (!text.StartsWith("/")) text = "/" + text;

                GetList(text, false, true);
                CurrentListPath = text;

            };

            MnuOpenClicked += OnMnuOpenClicked;
            MnuEditClicked += OnMnuEditClicked;
            MnuDownloadClicked += OnMnuDownloadClicked;
            MnuRenameClicked += OnMnuRenameClicked;
            MnuDeleteClicked += OnMnuDeleteClicked;
            MnuNewFolderClicked += OnMnuNewFolderClicked;
            MnuNewFileClicked += OnMnuNewFileClicked;
            MnuPasteClicked += OnMnuPasteClicked;

            TreeSelectionsChanged += OnSelectionChanged;
            ListDoubleClick += OnListDoubleClick;
            DragDropCompleted += OnDragDropCompleted;

            // Enables the base view's pause and resume controls, which call PauseTransfer and
            // ResumeTransfer below.
            SupportsPauseTransfer = true;

            return base.Setup(connection, openConnectionMode);
        }

        #endregion Public Methods

        #region Protected Methods

        /// <summary>
        /// The id is the IntPtr the client returned for the transfer. A null id returns false and
        /// aborts nothing.
        /// </summary>
        protected override bool CancelTransfer(object id)
        {
            if (id == null)
                return false;

            client.Abort((IntPtr)id);
            return true;
        }

        /// <summary>
        /// The download is tracked for progress only. It is not put in listOpen or listEdit, so on
        /// completion nothing is opened.
        /// </summary>
        protected override void DownloadItemToDirectoryForDragDrop(ItemData item, string localPath)
        {
            if (item == null)
                return;

            try
            {
                var idTransfer = client.Download(ToUnixPath(item.FullPath), localPath);
                AddProgress(idTransfer, item.Name, ToUnixPath(item.FullPath), localPath, (ulong)item.Size, true);
            }
            catch (Exception e)
            {
                LogManager.LogError(e);
            }
        }

        /// <summary>
        /// Lists DestinationPath into the file list. Dictionary.Add throws if the id is already
        /// registered.
        /// </summary>
        protected override void OpenFileLocation(ItemTransferProgress itemTransferProgress)
        {
            if (itemTransferProgress == null)
                return;

            var path = itemTransferProgress.DestinationPath;
            currentListCommands.Add(client.List(path), path);
        }

        /// <summary>
        /// Marks the row paused so the view can show the paused state; the client call uses the
        /// row's ID as the transfer handle.
        /// </summary>
        protected override void PauseTransfer(ItemTransferProgress itemProgress)
        {
            if (itemProgress == null)
                return;

            client.PauseTransfer((IntPtr)itemProgress.ID);
            itemProgress.IsPaused = true;
        }

        /// <summary>
        /// Mirror of PauseTransfer: unpauses the transfer and clears the row's paused flag.
        /// </summary>
        protected override void ResumeTransfer(ItemTransferProgress itemProgress)
        {
            if (itemProgress == null)
                return;

            client.UnpauseTransfer((IntPtr)itemProgress.ID);
            itemProgress.IsPaused = false;
        }

        /// <summary>
        /// Hides Copy because OnMnuPasteClicked acts only on Cut.
        /// </summary>
        protected override void SetControlStatesContextMenu(object sender, PoppedUpArgs e)
        {
            base.SetControlStatesContextMenu(sender, e);
            mnuCopy.Visible = false;
        }

        #endregion Protected Methods

        #region Private Methods

        /// <summary>
        /// Escapes backslashes, then double quotes, and wraps the result in quotes. For example,
        /// a"b\c becomes "a\"b\\c". Backslashes must go first, or the backslashes added for quotes
        /// would be doubled.
        /// </summary>
        private static string QuoteArgument(string value)
        {
            return "\"" + value.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
        }

        /// <summary>
        /// Does not reconnect. It clears IsConnected and all nodes, then reuses OnConnected to
        /// rebuild the root and re-list the home folder.
        /// </summary>
        private void DoRefresh()
        {
            if (!IsConnected)
                return;

            IsConnected = false;
            ClearAllNode();
            OnConnected(this, new EventArgs());
        }

        /// <summary>
        /// Runs on the UI thread. It sets the current path and folder, adds a ".." row pointing at
        /// the parent, then adds one row per listed item with a Unix full path.
        /// </summary>
        private void FillList(string path, FtpResult.ListItem[] items)
        {
            ThreadManager.Invoke(new Action(() =>
            {
                CurrentListPath = path;
                CurrentListFolderData = GetItemDataFromPath(path);
                if (path != "/" && !String.IsNullOrWhiteSpace(path))
                {
                    var itemData = new ItemData();
                    // Trailing slashes are trimmed first so the parent is correct. For example,
                    // "/pub/docs/" becomes "/pub/docs", and its parent is "/pub".
                    itemData.FullPath = System.IO.Path.GetDirectoryName(path.TrimEnd('/'));
                    itemData.IsDirectory = true;
                    itemData.IsParentDirectoryLink = true;
                    itemData.Name = "..";
                    AddListItem(itemData);
                }

                foreach (var item in items)
                {
                    AddListItem(new ItemData()
                    {
                        Name = item.Name,
                        FullPath = ToUnixPath(FileUtils.Combine(path, item.Name)),
                        IsDirectory = item.IsDirectory,
                        LastModified = item.LastModified,
                        Size = item.Size
                    });
                }
            }));
        }

        /// <summary>
        /// Adds each listed item as a child node under the folder. OnCompleted clears that node
        /// first, so repeated listings do not duplicate children.
        /// </summary>
        private void FillTree(string path, FtpResult.ListItem[] items)
        {
            ThreadManager.Invoke(new Action(() =>
            {
                foreach (var item in items)
                {
                    AddNode(new ItemData()
                    {
                        Name = item.Name,
                        FullPath = ToUnixPath(FileUtils.Combine(path, item.Name)),
                        IsDirectory = item.IsDirectory,
                        LastModified = item.LastModified,
                        Size = item.Size
                    });
                }
            }));
        }

        /// <summary>
        /// A zero id means the client did not queue the listing, so nothing is recorded. The same
        /// id can go into both dictionaries, so a single listing refreshes both tree and list. Add
        /// throws on an id already present.
        /// </summary>
        private void GetList(string path, bool fillTree, bool fillList)
        {
            path = ToUnixPath(path);
            var id = client.List(path);
            if (id == IntPtr.Zero)
                return;

            if (fillTree)
                currentTreeCommands.Add(id, path);

            if (fillList)
                currentListCommands.Add(id, path);
        }

        /// <summary>
        /// Handles the whole completed batch inside one UI-thread call, dispatching on CommandType.
        /// Ids that are not registered in a dictionary are ignored by the List, Upload and Download
        /// cases.
        /// </summary>
        private void OnCompleted(object sender, EventArgs e)
        {
            ThreadManager.Invoke(new Action(() =>
            {
                foreach (var t in client.CompletedTransfers)
                {
                    switch (t.CommandType)
                    {
                        case ResultType.List:
                            // Drops "." and ".." and sorts directories first, since false orders
                            // before true, then by name. For example, [b.txt, ., c/, a/] becomes
                            // [a/, c/, b.txt].
                            var items = t.List.ToList()
                                .Where(x => x.Name != "." && x.Name != "..")
                                .OrderBy(x => !x.IsDirectory)
                                .ThenBy(x => x.Name)
                                .ToArray();

                            // A failed listing is skipped, and later entries in
                            // CompletedTransfers are still handled in this pass.
                            if (t.Result != CompletionCode.Success)
                            {
                                currentTreeCommands.Remove(t.Id);
                                currentListCommands.Remove(t.Id);
                                break;
                            }

                            // The tree is refreshed before the list; an id registered in both
                            // dictionaries updates both.
                            if (currentTreeCommands.ContainsKey(t.Id))
                            {
                                ClearNode(currentTreeCommands[t.Id]);
                                FillTree(currentTreeCommands[t.Id], items);
                                currentTreeCommands.Remove(t.Id);
                            }

                            if (currentListCommands.ContainsKey(t.Id))
                            {
                                ClearList();
                                FillList(currentListCommands[t.Id], items);
                                currentListCommands.Remove(t.Id);
                            }
                            break;

                        case ResultType.Stat:
                            // A Stat result re-lists the parent folder of its first detail entry
                            // into the tree. For example, "/pub/a.txt" gives "/pub", and the list
                            // is refreshed only when "/pub/" equals CurrentListPath with a
                            // trailing slash added.
                            if (t.Result != CompletionCode.Success || t.Details == null)
                                break;

                            var folder = System.IO.Path.GetDirectoryName(t.Details[0].Name).NullToEmpty();
                            GetList(folder, true, ToUnixPath(folder).EnsureTraillingString("/") == CurrentListPath.EnsureTraillingString("/"));
                            break;

                        case ResultType.Upload:
                        case ResultType.Download:
                            // A failed transfer drops its progress row and its refresh entry; the
                            // rest of the completed batch is still handled.
                            if (t.Result != CompletionCode.Success)
                            {
                                RemoveProgress(t.Id);
                                if (currentTransfers.ContainsKey(t.Id))
                                {
                                    currentTransfers.Remove(t.Id);
                                }
                                break;
                            }
                            // A successful download registered by OpenItem opens its temp copy
                            // read-only or for editing, and its id is removed so it acts once.
                            if (listOpen.ContainsKey(t.Id))
                            {
                                var item = listOpen[t.Id];

                                listOpen.Remove(t.Id);
                                OpenEdit(item, false);
                            }
                            if (listEdit.ContainsKey(t.Id))
                            {
                                var item = listEdit[t.Id];
                                listEdit.Remove(t.Id);
                                OpenEdit(item, true);
                            }
                            // Progress is marked complete before the affected folder is re-listed.
                            // The comparison adds trailing slashes so "/pub" and "/pub/" match.
                            ProgressCompleted(t.Id);
                            if (currentTransfers.ContainsKey(t.Id))
                            {
                                var ftpFileOrFolder = currentTransfers[t.Id];
                                GetList(ftpFileOrFolder, true, ToUnixPath(ftpFileOrFolder).EnsureTraillingString("/") == CurrentListPath.EnsureTraillingString("/"));
                                currentTransfers.Remove(t.Id);
                            }
                            break;

                        case ResultType.Move:
                            // The indexer requires the Move id to be registered. Paste registers a
                            // single destination, so splitting on PathSeparator yields one folder
                            // to re-list.
                            var destinations = currentTreeCommands[t.Id].Split(System.IO.Path.PathSeparator);
                            foreach (var destination in destinations)
                            {
                                GetList(destination, true, ToUnixPath(destination).EnsureTraillingString("/") == CurrentListPath.EnsureTraillingString("/"));
                            }

                            break;

                        case ResultType.Delete:
                        case ResultType.RemoveDir:
                            // Deletes registered by OnMnuDeleteClicked carry the joined item
                            // paths; an unknown id is skipped.
                            if (!currentTreeCommands.ContainsKey(t.Id))
                                break;

                            var fileOrFolder = currentTreeCommands[t.Id];
                            currentTreeCommands.Remove(t.Id);
                            // The list is refreshed only when the stored string equals
                            // CurrentListPath exactly, with no trailing-slash normalization.
                            GetList(fileOrFolder, true, CurrentListPath == fileOrFolder);
                            break;
                    }
                }
            }));
        }

        /// <summary>
        /// A configured Directory has backslashes turned into slashes and a leading slash added,
        /// for example "pub\\docs" becomes "/pub/docs". The root is created on the UI thread before
        /// listing, and the listing fills both tree and list.
        /// </summary>
        private void OnConnected(object sender, EventArgs e)
        {
            IsConnected = true;

            if (String.IsNullOrWhiteSpace(Connection.Ftp.Directory))
            {
                homeDir = client.HomeDir;
            }
            else
            {
                homeDir = Connection.Ftp.Directory.Replace("\\", "/").EnsureLeadingString("/");
            }

            ThreadManager.Invoke(new Action(() =>
            {
                CreateRoot(homeDir);
            }));

            GetList(homeDir, true, true);
        }

        /// <summary>
        /// If the view never reached the connected state, an error shows only when some log line
        /// arrived. After a connection, Success and Aborted are silent, ConnectionFailed shows a
        /// host error, and any other code shows the generic settings error.
        /// </summary>
        private void OnDisconnected(object sender, EventArgs e)
        {
            ThreadManager.Invoke(new Action(() =>
            {
                if (!IsConnected)
                {
                    if (!String.IsNullOrWhiteSpace(lastLogMessage))
                        UIManager.ShowErrorMessage(MsgResources.ErrorUnableToEstablishTheConnectionPleaseMakeSureYourConnectionSettingsAreValid);
                    return;
                }

                IsConnected = false;

                switch (client.DisconnectionReason)
                {
                    case CompletionCode.Success:
                    case CompletionCode.Aborted:
                        break;

                    case CompletionCode.ConnectionFailed:
                        UIManager.ShowErrorMessage(MsgResources.ErrorConnectingToHost);
                        break;

                    default:
                        UIManager.ShowErrorMessage(MsgResources.ErrorUnableToEstablishTheConnectionPleaseMakeSureYourConnectionSettingsAreValid);
                        break;
                }
            }));
        }

        /// <summary>
        /// Handles Upload mode only. Directories get a trailing slash. Any stale entry for a reused
        /// id is removed before Add, so Add cannot throw, and the upload refreshes CurrentListPath
        /// on success.
        /// </summary>
        private void OnDragDropCompleted(ItemTransferData itemData)
        {
            if (!IsConnected)
                return;

            if (itemData.Mode == TransferMode.Upload)
            {
                foreach (var selectedData in itemData.SelectedData)
                {
                    if (selectedData != null && !String.IsNullOrWhiteSpace(selectedData.FullPath))
                    {
                        var idTransfer = client.Upload(selectedData.IsDirectory ? selectedData.FullPath.EnsureTraillingSlash() : selectedData.FullPath, CurrentListPath.EnsureTraillingString("/"));
                        if (currentTransfers.ContainsKey(idTransfer))
                        {
                            currentTransfers.Remove(idTransfer);
                        }
                        currentTransfers.Add(idTransfer, CurrentListPath);
                        AddProgress(idTransfer, System.IO.Path.GetFileName(selectedData.FullPath), selectedData.FullPath, CurrentListPath, (ulong)selectedData.Size, false);
                    }
                }
            }
        }

        /// <summary>
        /// Invoke blocks the client's callback until the user answers on the UI thread. Cancel is
        /// returned only if the dialog never sets a value.
        /// </summary>
        private FileExistsResponse OnFileExists(object sender, string filename)
        {
            var result = FileExistsResponse.Cancel;
            ThreadManager.Invoke(new Action(() =>
            {
                result = UIManager.ShowFileExistsMessage(filename);
            }));
            return result;
        }

        /// <summary>
        /// Only the first item counts. A file is opened read-only; a folder is listed into the file
        /// list, and CurrentListPath is set at once.
        /// </summary>
        private void OnListDoubleClick(ItemData[] itemData)
        {
            if (!itemData.Any())
                return;

            var data = itemData[0];
            if (!data.IsDirectory)
            {
                OpenItem(data);
                return;
            }
            GetList(data.FullPath, false, true);
            CurrentListPath = ToUnixPath(data.FullPath);
        }

        /// <summary>
        /// Every non-blank message updates lastLogMessage even without file logging. Lines written
        /// to file are prefixed with the local short date and long time in brackets.
        /// </summary>
        private void OnLog(object sender, LogType type, string message)
        {
            if (String.IsNullOrWhiteSpace(message))
                return;

            lastLogMessage = message;

            if (Connection != null)
            {
                if (Connection.Ftp.LogToFile && !String.IsNullOrEmpty(Connection.Ftp.LogPath))
                {
                    var line = "[" + DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToLongTimeString() +
                               "] " + message;
                    LogManager.LogToFile(Connection.Ftp.LogPath, line);
                }
            }
        }

        /// <summary>
        /// Paths are collected before the confirmation, and one Delete call covers every item.
        /// Nodes and visible list rows are removed at once, without waiting for the server result.
        /// </summary>
        private void OnMnuDeleteClicked(ItemData[] itemData)
        {
            if (itemData == null)
                return;

            var items = new List<string>();
            var parents = new HashSet<string>();
            foreach (var item in itemData)
            {
                items.Add(ToUnixPath(item.FullPath));
                parents.Add(System.IO.Path.GetDirectoryName(item.FullPath));
            }

            if (UIManager.ShowYesNoQuestionMessage(MsgResources.AreYouSureYouWantToDeleteTheSelectedItems) == System.Windows.Forms.DialogResult.No)
                return;

            var destinations = string.Join(System.IO.Path.PathSeparator.ToString(), items.ToArray());
            currentTreeCommands.Add(client.Delete(items.ToArray()), destinations);
            foreach (var item in itemData)
            {
                RemoveNode(item.FullPath);
                // A row is removed from the list only when its parent folder, with a trailing
                // slash, is the folder currently shown.
                if (System.IO.Path.GetDirectoryName(item.FullPath).EnsureTraillingString("/") == CurrentListPath.EnsureTraillingString("/"))
                {
                    RemoveListItem(item.FullPath);
                }
            }
        }

        /// <summary>
        /// Copies each selected item with a Unix path before the folder chooser opens. Every item
        /// downloads into the chosen folder, and Destroy in finally closes the dialog on every
        /// path, including cancel.
        /// </summary>
        private void OnMnuDownloadClicked(ItemData[] itemData)
        {
            var items = new List<ItemData>();

            foreach (var item in itemData)
            {
                items.Add(new ItemData()
                {
                    FullPath = ToUnixPath(item.FullPath),
                    Size = item.Size,
                    Name = item.Name
                });
            }

            var fileChooser = new FileChooserDialog(string.Empty,
                UIManager.GetCurrentModalWindow(),
                FileChooserAction.SelectFolder,
                UIResources.lblCancel, ResponseType.Cancel,
                UIResources.lblSave, ResponseType.Accept);

            fileChooser.SetCurrentFolder(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile));
            try
            {
                if (fileChooser.Run() != (int)ResponseType.Accept)
                    return;

                var path = fileChooser.Filename;

                foreach (var data in items)
                {
                    var id = client.Download(ToUnixPath(data.FullPath), path);
                    AddProgress(id, data.Name, ToUnixPath(data.FullPath), path, (ulong)data.Size, true);
                }
            }
            catch (Exception e)
            {
                LogManager.LogError(e);
            }
            finally
            {
                fileChooser.Destroy();
            }
        }

        /// <summary>
        /// Skips null items and items with blank names, and opens each remaining one in edit mode.
        /// </summary>
        private void OnMnuEditClicked(ItemData[] datas)
        {
            foreach (var data in datas)
            {
                if (data != null && !String.IsNullOrWhiteSpace(data.Name))
                {
                    OpenItem(data, true);
                }
            }
        }

        /// <summary>
        /// Creates the file by uploading zero bytes. When the selected item is a file, its folder
        /// is used instead, and that folder is re-listed into both tree and list.
        /// </summary>
        private void OnMnuNewFileClicked(ItemData item, string fileName)
        {
            if (String.IsNullOrEmpty(fileName))
                return;
            
            var path = item.FullPath;
            if (!item.IsDirectory)
            {
                path = System.IO.Path.GetDirectoryName(item.FullPath);
            }
            client.Upload(new byte[0], ToUnixPath(FileUtils.Combine(path, fileName)));

            GetList(path, true, true);

            // The 500 ms delay gives the upload time to finish before the new file is downloaded
            // for editing; no completion is awaited. A new item carries the new file's path.
            Task.Run(() =>
            {
                Task.Delay(500).Wait();
                var newItem = new ItemData() { Name = fileName, FullPath = FileUtils.Combine(path, fileName) };
                ThreadManager.Invoke(new Action(() =>
                {
                    OpenItem(newItem, true);
                }));
            });
        }

        /// <summary>
        /// Creates the folder under the selected item. The list is refreshed only if that item is
        /// the folder currently shown.
        /// </summary>
        private void OnMnuNewFolderClicked(ItemData item, string folderName)
        {
            var path = item.FullPath;
            client.NewDir(ToUnixPath(FileUtils.Combine(path, folderName)));
            GetList(path, true, path.EnsureTraillingString("/") == CurrentListPath.EnsureTraillingString("/"));
        }

        /// <summary>
        /// Skips null items and items with blank names, and opens each remaining one read-only.
        /// </summary>
        private void OnMnuOpenClicked(ItemData[] datas)
        {
            foreach (var data in datas)
            {
                if (data != null && !String.IsNullOrWhiteSpace(data.Name))
                {
                    OpenItem(data);
                }
            }
        }

        /// <summary>
        /// Pastes into the destination folder, or into the parent of a destination file. Only Cut
        /// does anything; every other mode returns without a server call.
        /// </summary>
        private void OnMnuPasteClicked(ItemTransferData itemData, ItemData destination)
        {
            if (itemData == null || destination == null)
                return;

            string destinationPath;
            if (destination.IsDirectory)
            {
                destinationPath = destination.FullPath.EnsureTraillingString("/");
            }
            else
            {
                destinationPath = ToUnixPath(System.IO.Path.GetDirectoryName(destination.FullPath));
            }

            if (String.IsNullOrWhiteSpace(destinationPath))
                return;

            var items = new List<string>();
            foreach (var selection in itemData.SelectedData)
            {
                // Skips any selection whose path occurs in the destination path. For example,
                // moving "/pub" into "/pub/docs/" is dropped.
                if (!destinationPath.Contains(selection.FullPath))
                {
                    var path = ToUnixPath(selection.FullPath);
                    items.Add(selection.IsDirectory ? (path + "/") : path);
                }
            }

            if (items.Count <= 0)
                return;

            IntPtr id;
            if (itemData.Mode == TransferMode.Cut)
            {
                // Selected nodes are removed before the move completes. The destination is then
                // registered, so the Move case of OnCompleted re-lists it.
                id = client.Move(items.ToArray(), destinationPath);
                foreach (var selection in itemData.SelectedData)
                {
                    RemoveNode(selection.FullPath);
                }
            }
            else
            {
                return;
            }
            currentTreeCommands.Add(id, destinationPath);
        }

        /// <summary>
        /// Only the first selected item is renamed. A blank result from the prompt cancels, and
        /// directories get a trailing slash.
        /// </summary>
        private void OnMnuRenameClicked(ItemData[] datas)
        {
            var itemData = datas[0];
            var newName = PromptForRename(itemData.Name);
            if (String.IsNullOrWhiteSpace(newName))
                return;
            var path = itemData.IsDirectory ? ToUnixPath(itemData.FullPath) + "/" : ToUnixPath(itemData.FullPath); ;
            client.Rename(path, newName);
        }

        /// <summary>
        /// Returns null when the passphrase window is cancelled.
        /// </summary>
        private SecretString OnNeedKeyPassword(object sender)
        {
            var secWindow = new PrivateKeyPassphraseWindow();

            if (secWindow.Run() != (int)ResponseType.Ok)
                return null;

            return SecretStringUtils.FromString(secWindow.Passphrase);
        }

        /// <summary>
        /// Returns null when the password prompt is cancelled.
        /// </summary>
        private SecretString OnNeedPassword(object sender)
        {
            var loginPassView = new LoginPasswordView(UIResources.gbPassword, ImageResources.RibbonCredentialsLarge);

            if (loginPassView.Run() != (int)ResponseType.Ok)
                return null;

            return SecretStringUtils.FromString(loginPassView.Password);
        }

        /// <summary>
        /// Returns null when the proxy password prompt is cancelled.
        /// </summary>
        private SecretString OnNeedProxyPassword(object sender)
        {
            var loginPassView = new LoginPasswordView(UIResources.lblProxyPassword, ImageResources.RibbonCredentialsLarge);

            if (loginPassView.Run() != (int)ResponseType.Ok)
                return null;

            return SecretStringUtils.FromString(loginPassView.Password);
        }

        /// <summary>
        /// BeginInvoke queues the update without blocking the client's progress callback, unlike
        /// the blocking Invoke calls used for dialogs.
        /// </summary>
        private void OnProgress(object sender, IntPtr transferId, ulong progress, ulong size)
        {
            ThreadManager.BeginInvoke(new Action(() => SetProgress(transferId, progress, size)));
        }

        private void OnRefreshClicked()
        {
            DoRefresh();
        }

        /// <summary>
        /// The folder is the selected directory or a file's parent, normalized with leading and
        /// trailing slashes, for example "pub" becomes "/pub/". It is listed only when it differs
        /// from CurrentListPath.
        /// </summary>
        private void OnSelectionChanged(ItemData[] datas)
        {
            if (!IsConnected)
                return;

            if (datas == null || !datas.Any())
                return;

            var itemData = datas[0];

            if (itemData == null || (String.IsNullOrWhiteSpace(itemData.FullPath) && !itemData.IsRoot))
                return;

            var path = itemData.IsDirectory ? itemData.FullPath : System.IO.Path.GetDirectoryName(itemData.FullPath);
            path = ToUnixPath(path).EnsureTraillingString("/").EnsureLeadingString("/");

            if (path != CurrentListPath)
            {
                GetList(path, false, true);
            }
        }

        /// <summary>
        /// The Yes button (resume) maps to Once, the No button (resume and remember) maps to
        /// Persistent, and anything else maps to Cancel. Invoke blocks the client until the user
        /// answers.
        /// </summary>
        private SshServerAuthenticationResponse OnSshServerAuthentication(object sender, SshServerAuthenticationCode code, string fingerprint)
        {
            var message = UIResources.lblItIsPossibleThatTheHostKeyHasBeenChanged + " " +
                          UIResources.lblTheFingerprintSentByTheRemoteHostIs + " " + fingerprint;
            var response = SshServerAuthenticationResponse.Cancel;

            ThreadManager.Invoke(new Action(() =>
            {
                var result = UIManager.ShowYesNoCancelMessage(null, message, UIResources.butResume,
                    UIResources.butResumeAndRememberServer, UIResources.butCancel);

                if (result == System.Windows.Forms.DialogResult.Yes)
                {
                    response = SshServerAuthenticationResponse.Once;
                    return;
                }

                if (result == System.Windows.Forms.DialogResult.No)
                {
                    response = SshServerAuthenticationResponse.Persistent;
                    return;
                }

                response = SshServerAuthenticationResponse.Cancel;
            }));

            return response;
        }

        /// <summary>
        /// Uses the same three-button mapping as the SSH host check: Once, Persistent or Cancel.
        /// </summary>
        private SslCertificateVerifyResponse OnSslCertificateVerify(object sender, SslCertificateVerifyCode code, X509Certificate certificate)
        {
            var message = $"The identity of {certificate.Issuer}. Can not be verified by {ApplicationManager.ApplicationName}";
            var response = SslCertificateVerifyResponse.Cancel;

            ThreadManager.Invoke(new Action(() =>
            {
                var result = UIManager.ShowYesNoCancelMessage(null, message, UIResources.butResume,
                    UIResources.butResumeAndRememberServer, UIResources.butCancel);

                if (result == System.Windows.Forms.DialogResult.Yes)
                {
                    response = SslCertificateVerifyResponse.Once;
                    return;
                }

                if (result == System.Windows.Forms.DialogResult.No)
                {
                    response = SslCertificateVerifyResponse.Persistent;
                    return;
                }

                response = SslCertificateVerifyResponse.Cancel;
            }));

            return response;
        }

        /// <summary>
        /// The temp path uses only the remote file name, so remote files with the same name share
        /// one temp file. If the download produced no file, nothing opens.
        /// </summary>
        private void OpenEdit(ItemData data, bool edit)
        {
            try
            {
                if (data == null)
                    return;

                var tmpPath = FileUtils.Combine(FileManager.TempDirectory, System.IO.Path.GetFileName(data.FullPath));
                if (!File.Exists(tmpPath))
                    return;

                if (edit)
                {
                    // The closure over watch is the stop switch. Storing it under the temp path
                    // replaces any earlier watch's switch for the same file.
                    var watch = true;
                    lock (changeActionLock)
                    {
                        stopEditWatches[tmpPath] = () => watch = false;
                    }
                    // The baseline size and hash are taken before the editor starts, so only later
                    // changes trigger an upload.
                    var originalFileSize = GetFileSize(tmpPath);
                    var originalFileHash = GetFileHash(tmpPath);
                    // Re-checks watch under the lock, so a stopped watch never starts an upload.
                    // The upload id is recorded in currentTransfers, so OnCompleted re-lists the
                    // file's folder.
                    void fileChangeAction(long size)
                    {
                        lock (changeActionLock)
                        {
                            if (!watch)
                                return;
                            data.Size = size;
                            // Each detected change re-uploads the temp file into the remote file's
                            // folder.
                            var id = client.Upload(tmpPath, ToUnixPath(FileUtils.GetDirectoryName(data.FullPath)));
                            if (currentTransfers.ContainsKey(id))
                            {
                                currentTransfers.Remove(id);
                            }
                            currentTransfers.Add(id, ToUnixPath(FileUtils.GetDirectoryName(data.FullPath)));
                            ThreadManager.Invoke(new Action(() =>
                            {
                                AddProgress(id, System.IO.Path.GetFileName(data.FullPath), tmpPath, data.FullPath, (ulong)data.Size, false);
                            }));
                        }
                    }

                    // Polls every 350 ms while the file is watched; a read error, for example while
                    // the editor holds the file, is logged and the loop goes on.
                    Task.Run(() =>
                    {
                        while (watch)
                        {
                            Task.Delay(350).Wait();
                            try
                            {
                                var size = GetFileSize(tmpPath);
                                var hash = GetFileHash(tmpPath);

                                if (size == originalFileSize && originalFileHash.SequenceEqual(hash))
                                    continue;

                                originalFileSize = size;
                                originalFileHash = hash;
                                fileChangeAction(size);
                            }
                            catch (Exception e)
                            {
                                LogManager.LogError(e);
                            }
                        }
                    });

                    // Launches the temp file through xdg-open with the edit verb, and the path is
                    // quoted by QuoteArgument.
                    var info = new ProcessStartInfo("xdg-open", QuoteArgument(tmpPath))
                    {
                        Verb = "edit"
                    };

                    var editionProcess = Process.Start(info);

                    // The launcher may hand the file to an editor and exit at once, so watching
                    // stops only once the editor process has exited and the session's tab is
                    // closed; if Process.Start returns null, when the tab is closed.
                    Task.Run(() =>
                    {
                        // && binds tighter than ||, so the loop runs while the editor process is
                        // alive or while the tab is still open.
                        while (editionProcess != null && !editionProcess.HasExited || ConnectionResult?.IsClosed == false)
                        {
                            Thread.Sleep(100);
                        }

                        watch = false;
                    });
                }
                else
                {
                    // Opens the temp copy read-only with no watch or upload.
                    Process.Start("xdg-open", QuoteArgument(tmpPath));
                }
            }
            catch (Exception e)
            {
                LogManager.LogError(e);
            }
        }

        /// <summary>
        /// The download id goes into listEdit or listOpen so OnCompleted knows how to open the
        /// file. Any exception, including Add on a duplicate id, is logged silently.
        /// </summary>
        private void OpenItem(ItemData item, bool edit = false)
        {
            try
            {
                // delete local file to force downloading file because file might not be up to date
                var currentFile = FileUtils.Combine(FileManager.TempDirectory, System.IO.Path.GetFileName(item.FullPath));
                // The earlier watch for this temp file is stopped under the same lock as its
                // change action, before the file is deleted.
                lock (changeActionLock)
                {
                    if (stopEditWatches.TryGetValue(currentFile, out var stopEditWatch))
                        stopEditWatch();
                }
                if (File.Exists(currentFile))
                {
                    File.Delete(currentFile);
                }

                var id = client.Download(ToUnixPath(item.FullPath), FileManager.TempDirectory);
                AddProgress(id, item.Name, ToUnixPath(item.FullPath), FileManager.TempDirectory, (ulong)item.Size, true);

                if (edit)
                {
                    listEdit.Add(id, item);
                }
                else
                {
                    listOpen.Add(id, item);
                }
            }
            catch (Exception e)
            {
                LogManager.LogSilentError(e);
            }
        }

        /// <summary>
        /// The authentication agent overrides any key. No key, or key type None, leaves the key
        /// unset. Cancelling the passphrase window returns without setting the key.
        /// </summary>
        private void SetPrivateKey()
        {
            if (Connection == null)
                return;

            if (Connection.Ftp.UseSshAuthenticationAgent)
            {
                client.UseAgent = true;
                return;
            }

            var privateKey = Connection.Ftp.ToPrivateKey();

            if (privateKey == null || privateKey.PrivateKeyType == PrivateKeyType.None)
                return;

            var passPhrase = privateKey.PrivateKeyPassPhrase;
            var fileName = privateKey.PrivateKeyFileName;

            if (Connection.Ftp.PrivateKeyPromptForPassPhrase)
            {
                var secWindow = new PrivateKeyPassphraseWindow();
                if (secWindow.Run() != (int)ResponseType.Ok)
                    return;

                passPhrase = secWindow.Passphrase;
            }

            // Inline key data is written to a new file named by a GUID in the temp directory, and
            // that path is handed to the client.
            if (privateKey.PrivateKeyType == PrivateKeyType.Data)
            {
                var path = FileManager.TempDirectory + "\\" + Guid.NewGuid();
                File.WriteAllText(path, privateKey.PrivateKeyData);
                client.SshKeyPath = path;
                client.SshKeyPassword = SecretStringUtils.FromString(passPhrase);
            }
            else if (privateKey.PrivateKeyType == PrivateKeyType.File)
            {
                // A key file is used in place, with the stored or prompted passphrase.
                client.SshKeyPath = fileName;
                client.SshKeyPassword = SecretStringUtils.FromString(passPhrase);
            }
        }

        #endregion Private Methods
    }
}
