/*
 * Runs a two-sided file explorer on GTK. The local side is a folder tree plus a panel of tiles for
 * the selected folder, and it renames, deletes, creates, moves and opens local files itself. The
 * remote side is a lazily loaded folder tree and a file list, plus a transfer list. Subclasses do
 * the remote work: they subscribe to the protected events, override the virtual hooks, and feed
 * results back through AddNode, AddListItem, AddProgress, SetProgress and ProgressCompleted.
 * CreateRoot must run before any method that reads the root row. Copy/paste state lives in
 * copyPasteData and drag state in currentDragDropData; each is consumed by its paste or drop
 * handler.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Client.Views.Controls;
using Client.Windows;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Connectors.Results;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;
using Daldevel.Utils;
using Client.Helpers;
using Gtk;

namespace Client.Views.Embedded
{
	using static Daldevel.RemoteDesktopManager.Kernel.Kernel;
	public class EmbeddedFileExplorerGenericView : BaseEmbeddedView
	{
		/// <summary>
		/// Payload stored in the last column of each remote folder-tree row and each file-list row.
		/// Handlers and subclasses get these objects back from selections, so identity and FullPath
		/// are what lookups compare.
		/// </summary>
		protected internal class ItemData
		{
			public string CustomIconKey { get; set; }

			public string DisplayDate { get; set; }

			public string DisplaySize { get; set; }

			public string FullPath { get; set; }

			public Image Image { get; set; }
			public bool IsDirectory { get; set; }

			/// <summary>
			/// Set only on the loading placeholder child that CreateRoot and AddNode append under
			/// directory rows. FindTreeNode and RemoveNode skip such rows by this flag, and
			/// TreeWillExpand treats a placeholder first child as the sign that the children are
			/// not loaded yet.
			/// </summary>
			public bool IsDummy { get; set; }

			public bool IsParentDirectoryLink { get; set; }

			public bool IsRoot { get; set; }

			public DateTime? LastModified { get; set; }

			public string Name { get; set; }

			public long Size { get; set; }

			public virtual string TreePath => FullPath;

			public string Type { get; set; }
		}

		/// <summary>
		/// A DataObject built with the FileDrop format and no data. Here it is used only for its
		/// own properties, to carry clipboard and drag payloads between the handlers that start and
		/// finish an operation.
		/// </summary>
		protected internal class ItemTransferData : System.Windows.Forms.DataObject
		{
			public ItemTransferData()
				: base(System.Windows.Forms.DataFormats.FileDrop, null)
			{
			}

			public string Destination { get; set; }
			public TransferMode Mode { get; set; }
			public ItemData[] SelectedData { get; set; }

			/// <summary>
			/// FileInfo and DirectoryInfo objects of a local drag source.
			/// MoveFilesAndFoldersFromDrag reads these, while SelectedData holds only the files.
			/// </summary>
			public object[] LocalInfo { get; set; }
		}

		/// <summary>
		/// State of one transfer row. Its display strings are recomputed each time the row is
		/// rewritten, and speed and ETA come from the FileProgress setter.
		/// </summary>
		protected internal class ItemTransferProgress
		{
			/// <summary>
			/// Recent per-update speed samples in bytes per second. The FileProgress setter
			/// averages them for the ETA and trims the oldest one, so at most 50 samples are ever
			/// averaged.
			/// </summary>
			private readonly List<double> speeds = new List<double>();
			private DateTime lastProgress = DateTime.Now;

			private double averageSpeed;
			private bool completed;
			private double currentSpeed;
			private TimeSpan estimatedTime;
			private ulong fileProgress;
			private bool isPaused;

			/// <summary>
			/// Either value first pushes FileProgress to FileSize, which runs the full setter and
			/// so moves Percent to 100 unless the update falls under the 1 ms guard. Only then are
			/// speed and ETA zeroed, so the Completed label, not the ETA, is shown.
			/// </summary>
			public bool Completed
			{
				get { return completed; }
				set
				{
					FileProgress = FileSize;
					estimatedTime = TimeSpan.MinValue;
					currentSpeed = 0;

					completed = value;
				}
			}

			/// <summary>
			/// Rounds the latest sample to whole bytes and formats it, for example 4000 becomes the
			/// display size of 4000 bytes followed by "/s". It is empty while paused.
			/// </summary>
			public string CurrentSpeed
			{
				get
				{
					if (IsPaused) return string.Empty;
					return FileUtils.GetDisplayFileSize((long) Math.Round(currentSpeed)) + "/s";
				}
			}

			public string DestinationPath { get; set; }

			public string Direction
			{
				get
				{
					return IsDownload
						? UIResources.lblDownload
						: UIResources.lblUpload;
				}
			}

			/// <summary>
			/// Paused wins over Completed. Otherwise the stored span is formatted as hours, minutes
			/// and seconds, so 1 h 2 min 5 s reads "1h 2m 5s". The "h" specifier shows only the
			/// hour component of a day.
			/// </summary>
			public string EstimatedTime
			{
				get
				{
					if (IsPaused) return UIResources.lblPaused;
					if (Completed) return UIResources.lblCompleted;

					return estimatedTime.ToString(@"h\h\ m\m\ s\s");
				}
			}

			public string Filename { get; set; }

			/// <summary>
			/// Derives percent, speed and ETA from the gap since the last accepted update. Trace
			/// with FileSize 10000, fileProgress 1000, value 3000 and 500 ms elapsed: Percent 30,
			/// speed 1000/500*2000 = 4000 B/s; with that as the only sample the ETA is
			/// round(7000/4000) = 2 s.
			/// </summary>
			public ulong FileProgress
			{
				get { return fileProgress; }
				set
				{
					double progressChanged = value - fileProgress;
					progressChanged = progressChanged <= 0 ? 1 : progressChanged;

					var timeIntervals = DateTime.Now - lastProgress;
					// Updates less than 1 ms apart are dropped whole. fileProgress and
					// lastProgress are left unchanged, so the next accepted update measures the
					// combined gap and the speed formula never divides by a near-zero interval.
					if (timeIntervals.TotalMilliseconds < 1) return;

					this.Percent = (int) Math.Round((value/(double) FileSize)*100);
					// Any result outside 0..100, such as progress beyond FileSize, is shown as 0
					// instead.
					Percent = Percent < 0 || Percent > 100 ?  0 : Percent;

					// A zero or negative change was forced to 1 above, so a repeated value still
					// yields a small nonzero sample.
					currentSpeed = 1000 / timeIntervals.TotalMilliseconds * progressChanged;
					speeds.Add(currentSpeed);
					var averageProgress = speeds.Sum()/speeds.Count;
					averageSpeed = averageProgress;

					// FileChanged / AverageSpeed = Time in s
					estimatedTime = new TimeSpan(0, 0, 0, (int) Math.Round((FileSize - value)/(averageSpeed == 0 ? 1 : averageSpeed)));

					fileProgress = value;
					lastProgress = DateTime.Now;

					// The average above already included the newest sample. Removing the oldest
					// once the count reaches 50 keeps 49 between calls.
					if (speeds.Count >= 50)
						speeds.RemoveAt(0);
				}
			}

			public ulong FileSize { get; set; }

			public object ID { get; set; }

			public bool IsDownload { get; set; }

			/// <summary>
			/// Resetting lastProgress on every toggle makes the first update after a resume measure
			/// from the toggle, so the paused span does not deflate the speed.
			/// </summary>
			public bool IsPaused
			{
				get
				{
					return isPaused;
				}
				set
				{
					isPaused = value;
					lastProgress = DateTime.Now;
				}
			}

			public string OriginPath { get; set; }

			/// <summary>
			/// Written only by the FileProgress setter, so it changes only when progress is
			/// reported or Completed is set.
			/// </summary>
			public int Percent { get; private set; }

			public object Tag { get; set; }
		}

		protected internal enum TransferMode
		{
			Download,
			Upload,
			Copy,
			Cut
		}

		/// <summary>
		/// Column indexes into the Builder-defined stores. They must match the order of values in
		/// the AppendValues calls: file-list rows carry 7 values with the ItemData at index 6,
		/// transfer rows carry 8 with the progress object at index 7, and both trees carry icon,
		/// name and value at 0, 1 and 2.
		/// </summary>
		private const int LOCAL_FILES_COLUMN_VALUE = 2;
		private const int EXTERN_PATH_COLUMN_NAME = 0;
		private const int EXTERN_FOLDERS_COLUMN_NAME = 1;
		private const int EXTERN_FOLDERS_COLUMN_VALUE = 2;
		private const int EXTERN_FILES_COLUMN_VALUE = 6;
		private const int TRANSFERS_COLUMN_VALUE = 7;
#pragma warning disable 649, 169

		[Builder.ObjectAttribute] private readonly TreeView tvLocalFiles;
		[Builder.ObjectAttribute] private readonly TreeStore storeLocalFiles;
		[Builder.ObjectAttribute] private readonly FileChooserButton fcbLocalFiles;
		[Builder.ObjectAttribute] private readonly FlowBox fbFiles;

		[Builder.ObjectAttribute] private readonly ComboBox cbSearch;

		[Builder.ObjectAttribute] private readonly ListStore storeExternPath;

		[Builder.ObjectAttribute] private readonly Entry txtSearch;
		[Builder.ObjectAttribute] private readonly Button butSearch;
		[Builder.ObjectAttribute] private readonly Button butRefresh;
		[Builder.ObjectAttribute] private readonly TreeView tvExternFolders;
		[Builder.ObjectAttribute] private readonly TreeStore storeExternFolders;

		[Builder.ObjectAttribute] private readonly TreeView tvExternFiles;
		[Builder.ObjectAttribute] private readonly TreeStore storeExternFiles;

		[Builder.ObjectAttribute] private readonly TreeView tvTransfers;
		[Builder.ObjectAttribute] private readonly ListStore storeTransfers;

		[Builder.ObjectAttribute] private readonly Menu mExtern;
		[Builder.ObjectAttribute] private readonly MenuItem mnuOpen;
		[Builder.ObjectAttribute] private readonly MenuItem mnuEdit;
		[Builder.ObjectAttribute] private readonly MenuItem mnuDownload;
		[Builder.ObjectAttribute] protected readonly MenuItem mnuCopy;
		[Builder.ObjectAttribute] private readonly MenuItem mnuCopyURL;
		[Builder.ObjectAttribute] private readonly MenuItem mnuCut;
		[Builder.ObjectAttribute] private readonly MenuItem mnuPaste;
		[Builder.ObjectAttribute] private readonly MenuItem mnuRename;
		[Builder.ObjectAttribute] private readonly MenuItem mnuDelete;
		[Builder.ObjectAttribute] private readonly MenuItem mnuNewFolder;

		[Builder.ObjectAttribute] private readonly Menu mLocal;

		[Builder.ObjectAttribute] private readonly Menu mFlowBox;

		[Builder.ObjectAttribute] private readonly Menu mTransfers;
		[Builder.ObjectAttribute] private readonly MenuItem mnuPause;
		[Builder.ObjectAttribute] private readonly MenuItem mnuResume;
		[Builder.ObjectAttribute] private readonly MenuItem mnuOpenFileLocation;
		[Builder.ObjectAttribute] private readonly MenuItem mnuCancel;

#pragma warning restore
		/// <summary>
		/// FileEntry tiles selected before LoadFileEntry destroys and rebuilds the tiles. They are
		/// matched back to the new tiles by full name, not by reference.
		/// </summary>
		private readonly List<FileEntry> savedSelections = new List<FileEntry>();
		/// <summary>
		/// Transfers looked up by ID. Each entry is the same object as the last column of one
		/// storeTransfers row, and the row-updating loops find the row by comparing against it.
		/// </summary>
		private readonly BindingList<ItemTransferProgress> lstProgress = new BindingList<ItemTransferProgress>();
		private string currentListPath;
		/// <summary>
		/// Iter of the remote tree's top row, set by CreateRoot. ToTreePath and AddNode read its
		/// ItemData, so both need CreateRoot to have run first.
		/// </summary>
		private TreeIter root;

		/// <summary>
		/// Mirrors storeExternFiles row for row. AddListItem adds to both, and ClearList and
		/// RemoveListItem remove from both, so other code must not touch the store alone.
		/// </summary>
		private List<ItemData> fileList;

		//Current folder viewed in the Flowbox
		private DirectoryInfo currentFlowBoxDirectoryInfo;

		//Menu Attached Variables
		private Widget menuAttachWidget;
		/// <summary>
		/// Widget where the current drag started. OnDragDrop uses it to tell a local move, begun in
		/// the tile panel or the local tree, from a remote download.
		/// </summary>
		private Widget senderWidgetDrag;
		/// <summary>
		/// FileInfo or DirectoryInfo the local or tile menu was opened for. The local menu handlers
		/// read it whenever the sender is not a Button.
		/// </summary>
		private object menuAttachLocalFile;
		/// <summary>
		/// Clipboard for the remote Copy and Cut menu items. A copy stays until replaced so it can
		/// be pasted again, while a cut is cleared after one paste.
		/// </summary>
		private ItemTransferData copyPasteData;
		/// <summary>
		/// Payload built in OnDragBegin and cleared by the drop handlers that act on it.
		/// </summary>
		private ItemTransferData currentDragDropData;
		private bool cancelRetVal;

		#region Events

		/// <summary>
		/// The protected events are how a subclass takes part. SetControlStatesContextMenu hides or
		/// disables each menu action whose event has no subscriber, and MnuPasteClicked alone
		/// governs Copy, Cut and Paste.
		/// </summary>
		public event System.Action<string> CbSearchClicked;
		public event System.Action ButRefreshClicked;
		protected event System.Action<ItemTransferData> DragDropCompleted;
		protected event System.Action<ItemData> MnuCopyUrlClicked;
		protected event System.Action<ItemData[]> MnuEditClicked;
		protected event System.Action<ItemData, string> MnuNewFileClicked;
		protected event System.Action<ItemData, string> MnuNewFolderClicked;
		protected event System.Action<ItemData[]> MnuOpenClicked;
		protected event System.Action<ItemTransferData, ItemData> MnuPasteClicked;
		protected event System.Action<ItemData> NodeWillExpand;
		protected event System.Action<ItemData[]> MnuDeleteClicked;
		protected event System.Action<ItemData[]> MnuRenameClicked;
		protected event System.Action<ItemData[]> MnuDownloadClicked;
		protected event System.Action<ItemData[]> ListDoubleClick;
		protected event System.Action<ItemData[]> TreeSelectionsChanged;

		#endregion

		#region Properties

		/// <summary>
		/// Fallback target for the file-list context menu when no row is selected, used by
		/// CurrentItemData.
		/// </summary>
		protected ItemData CurrentListFolderData { get; set; }

		/// <summary>
		/// Setting it also fills the search box and the path history through AddToSearchBar.
		/// CreateRoot writes the backing field directly and so skips both.
		/// </summary>
		protected string CurrentListPath
		{
			get
			{
				return currentListPath;
			}
			set
			{
				currentListPath = value;
				AddToSearchBar(currentListPath);
			}
		}

		protected bool EnableSearchBox
		{
			get
			{
				return this.cbSearch.Sensitive;
			}
			set
			{
				this.cbSearch.Sensitive = value;
				this.butSearch.Visible = value;
			}
		}

		/// <summary>
		/// Paste destination when nothing is selected in the file list. A subclass can override it
		/// to build a fuller path than CurrentListPath.
		/// </summary>
		protected virtual string FullListPath => CurrentListPath;

		protected IEnumerable<ItemData> GetCurrentListItemData
		{
			get { return this.fileList.Where(item => item != null); }
		}

		protected bool IsConnected { get; set; }

		protected bool ShowFileInTreeView { get; set; }

		protected string SetStartingLocalPath
		{
			set
			{
				this.fcbLocalFiles.SetCurrentFolder(value);
			}
		}

		protected bool ShowLocalFiles { get; set; }

		protected bool ShowLogs
		{
			get
			{
				return this.tvTransfers.Visible;
			}
			set
			{
				this.tvTransfers.Visible = value;
			}
		}

		/// <summary>
		/// When false, Download is disabled whenever the first selected item is a directory.
		/// </summary>
		protected virtual bool SupportsDownloadingDirectories => true;

		protected virtual bool SupportsEdit => true;

		protected bool SupportsPauseTransfer { get; set; }

		/// <summary>
		/// Maps the file list's selected rows to their ItemData from column 6. Rows without a valid
		/// iter or value are skipped, and an empty selection gives an empty array, never null.
		/// </summary>
		private ItemData[] GetSelectedListItemData
		{
			get
			{
				var selectedRows = this.tvExternFiles.Selection.GetSelectedRows();
				if (selectedRows.IsEmpty()) return new ItemData[]{};

				var list = new List<ItemData>();
				TreeIter iter;
				foreach (var treePath in selectedRows)
				{
					if (!this.storeExternFiles.GetIter(out iter, treePath)) continue;
					var itemData = this.storeExternFiles.GetValue(iter, EXTERN_FILES_COLUMN_VALUE) as ItemData;
					if (itemData != null) list.Add(itemData);
				}

				return list.ToArray();
			}
		}

		private ItemData[] GetSelectedTreeItemData
		{
			get
			{
				var selectedRows = this.tvExternFolders.Selection.GetSelectedRows();
				if (selectedRows.IsEmpty()) return new ItemData[] { };

				var list = new List<ItemData>();
				TreeIter iter;
				foreach (var treePath in selectedRows)
				{
					if (!storeExternFolders.GetIter(out iter, treePath)) continue;
					var itemData = (ItemData) storeExternFolders.GetValue(iter, EXTERN_FOLDERS_COLUMN_VALUE);
					if (itemData != null) list.Add(itemData);
				}

				return list.ToArray();
			}
		}

		#endregion

		#region Constructor

		/// <summary>
		/// The public path builds a fresh Builder; the private constructor then hands the
		/// "MainView" object to the base view.
		/// </summary>
		protected EmbeddedFileExplorerGenericView(
			EmbeddedConnectionResult result)
			: this(result, BuilderHelper.CreateBuilder())
		{
		}

		/// <summary>
		/// Autoconnect must run before anything else, since it both fills the [Builder.Object]
		/// fields used below and hooks the handlers. Each popup menu gets its own Translate call.
		/// </summary>
		private EmbeddedFileExplorerGenericView(EmbeddedConnectionResult result, Builder builder) : base(result, builder.GetRawOwnedObject("MainView"))
		{
			builder.Autoconnect(this);
			this.Translate();
			mExtern.Translate();
			mLocal.Translate();
			mFlowBox.Translate();
			mTransfers.Translate();
			fileList = new List<ItemData>();

			// Three drag targets with info values 4, 5 and 6. The tile panel offers GTK_FLOW_BOX
			// to other widgets, and tree rows are offered within one widget and across widgets.
			owFlowBox = new TargetEntry("GTK_FLOW_BOX", TargetFlags.OtherWidget, 4);
			wTreeModelRow = new TargetEntry("GTK_TREE_MODEL_ROW", TargetFlags.Widget, 5);
			owTreeModelRow = new TargetEntry("GTK_TREE_MODEL_ROWW", TargetFlags.OtherWidget, 6);

			// Wiring: the remote file list accepts tiles and rows from other widgets; the local
			// tree is both source and destination; the remote folder tree is only a source; the
			// tile panel accepts rows and emits its own target.
			this.tvExternFiles.EnableModelDragDest(new[] { owFlowBox, owTreeModelRow }, Gdk.DragAction.Move);
			Drag.DestSet(this.tvLocalFiles, DestDefaults.All, new[] { owFlowBox, owTreeModelRow, wTreeModelRow }, Gdk.DragAction.Move);
			Drag.SourceSet(this.tvLocalFiles, Gdk.ModifierType.Button1Mask, new[] { wTreeModelRow, owTreeModelRow, wTreeModelRow }, Gdk.DragAction.Move);
			this.tvExternFolders.EnableModelDragSource(Gdk.ModifierType.Button1Mask, new[] { owTreeModelRow }, Gdk.DragAction.Move);

			Drag.DestSet(fbFiles, DestDefaults.All, new[] { owTreeModelRow }, Gdk.DragAction.Move);
			Drag.SourceSet(fbFiles, Gdk.ModifierType.Button1Mask, new[] { owFlowBox }, Gdk.DragAction.Move);
		}
		#endregion

		#region Virtual Methods

		/// <summary>
		/// The base refuses, so OnMnuCancel keeps the row. An override returns true once the
		/// transfer is stopped, and the row and list entry are then removed.
		/// </summary>
		protected virtual bool CancelTransfer(object id)
		{
			return false;
		}

		/// <summary>
		/// The list and the store are cleared together inside ThreadManager.Invoke, as with the
		/// other methods that change the list and transfer views.
		/// </summary>
		protected void ClearList()
		{
			ThreadManager.Invoke(() =>
			{
				this.fileList.Clear();
				this.storeExternFiles.Clear();
				return;
			});
		}

		/// <summary>
		/// Clears the root row too, unlike ClearNode, so CreateRoot must run again before nodes can
		/// be added.
		/// </summary>
		protected void ClearAllNode()
		{
			this.storeExternFolders.Clear();
		}

		/// <summary>
		/// Removes every descendant of the matched row, placeholder included, but keeps the row
		/// itself. After this the row has no child, so TreeWillExpand will not raise NodeWillExpand
		/// for it until something is added beneath.
		/// </summary>
		protected void ClearNode(string path, object id = null)
		{
			if (string.IsNullOrWhiteSpace(path)) return;

			path = ToTreePath(path);
			ThreadManager.Invoke(() =>
			{
				var iter = FindTreeNode(path, id);
				if (iter.Equals(TreeIter.Zero)) return;

				var allChild = new List<TreeIter>();
				this.storeExternFolders.Foreach(delegate (ITreeModel model, TreePath currentPath, TreeIter currentIter)
				{
					if (this.storeExternFolders.IsAncestor(iter, currentIter)) allChild.Add(currentIter);

					return false;
				});

				// Descendants were collected in visit order. Reversing removes each child before
				// its parent, so no collected iter refers to a row already removed with its
				// parent.
				allChild.Reverse();
				foreach (var treeIter in allChild)
				{
					var newIter = treeIter;
					this.storeExternFolders.Remove(ref newIter);
				}
			});
		}

		protected virtual void DownloadItemToDirectoryForDragDrop(ItemData item, string localPath) { }

		/// <summary>
		/// Matches by substring on FullPath over every non-placeholder row, so "a/b" also matches
		/// "a/bc" and "x/a/b/c". A path ending in "/" only matches directories, compared with a
		/// trailing "/" added to their FullPath.
		/// </summary>
		protected virtual TreeIter FindTreeNode(string path, object id = null)
		{
			var iterList = new Dictionary<TreeIter, ItemData>();

			this.storeExternFolders.Foreach(delegate(ITreeModel model, TreePath currentPath, TreeIter currentIter)
			{
				var itemData = (ItemData) this.storeExternFolders.GetValue(currentIter, EXTERN_FOLDERS_COLUMN_VALUE);

				if (itemData.IsDummy) return false;

				if (path.EndsWith("/") && itemData.IsDirectory)
				{
					if (itemData.FullPath.EnsureTraillingString("/").Contains(path)) iterList.Add(currentIter, itemData);
				}
				else if (itemData.FullPath.Contains(path))
					iterList.Add(currentIter, itemData);

				return false;
			});

			if (iterList.IsEmpty()) return TreeIter.Zero;
			// With an id, the first match accepted by NodeIDCheck is returned. Without one, the
			// first match in the walk is returned, which puts rows higher in the tree ahead of
			// deeper ones.
			return id != null ? iterList.ToArray().FirstOrDefault(x => NodeIDCheck(x.Value, id)).Key : iterList.ToArray()[0].Key;
		}

		/// <summary>
		/// Hashes a temporary copy made by GetFileStream, using the parameterless
		/// HashAlgorithm.Create(). Closing the stream in finally also deletes the copy.
		/// </summary>
		protected byte[] GetFileHash(string fileName)
		{
			var fs = this.GetFileStream(fileName);

			try
			{
				var hash = HashAlgorithm.Create().ComputeHash(fs);
				return hash;
			}
			finally
			{
				fs.Close();
				fs.Dispose();
			}
		}

		protected long GetFileSize(string fileName)
		{
			var fs = this.GetFileStream(fileName);

			try
			{
				var fileLength = fs.Length;
				return fileLength;
			}
			finally
			{
				fs.Close();
				fs.Dispose();
			}
		}

		/// <summary>
		/// GetTempFileName returns an absolute path, so Path.Combine yields that path unchanged.
		/// The file is copied over it, and DeleteOnClose removes the copy when the caller closes
		/// the stream.
		/// </summary>
		protected FileStream GetFileStream(string fileName)
		{
			string tempFileName = System.IO.Path.Combine(System.IO.Path.GetTempPath(), System.IO.Path.GetTempFileName());

			File.Copy(fileName, tempFileName, true);
			return new FileStream(tempFileName, FileMode.Open, FileAccess.Read, FileShare.Read, 4096, FileOptions.DeleteOnClose);
		}

		/// <summary>
		/// Resolves a path through FindTreeNode, so matching follows its substring rules. It
		/// returns null for a blank path or when no row matches.
		/// </summary>
		protected virtual ItemData GetItemDataFromPath(string path, object id = null)
		{
			if (string.IsNullOrWhiteSpace(path)) return null;

			path = ToTreePath(path);
			var iter = this.FindTreeNode(path, id);
			if (iter.Equals(TreeIter.Zero)) return null;

			var item = this.storeExternFolders.GetValue(iter, EXTERN_FOLDERS_COLUMN_VALUE) as ItemData;

			if (item != null)
				return item;
			// Reached only when the row holds no ItemData. Single throws unless exactly one list
			// item has this exact path.
			return this.fileList.Single(x => x.FullPath == path);
		}

		/// <summary>
		/// Exact FullPath match, unlike the tree lookups. With the base NodeIDCheck, the first item
		/// with that path is returned.
		/// </summary>
		protected ItemData GetListViewItem(string path, object id = null)
		{
			foreach (var item in this.fileList.Where(x => x.FullPath == path).ToList())
			{
				if (item != null && NodeIDCheck(item, id))
					return item;
			}

			return null;
		}

		/// <summary>
		/// Only the first selected transfer row counts. It returns null when none is selected.
		/// </summary>
		protected ItemTransferProgress GetSelectedTransferProgressItem()
		{
			var path = this.tvTransfers.Selection.GetSelectedRows();
			if (path == null || path.Length < 1) return null;

			TreeIter iter;
			if (this.storeTransfers.GetIterFromString(out iter, path[0].ToString())) return (ItemTransferProgress)this.storeTransfers.GetValue(iter, TRANSFERS_COLUMN_VALUE);

			return null;
		}

		protected void LoadSettings()
		{
			var fileName = this.fcbLocalFiles.Filename;
			if (string.IsNullOrEmpty(fileName)) return;

			this.ListDirectory(fileName);
		}

		/// <summary>
		/// The base accepts every item, so all id arguments have no effect unless a subclass
		/// overrides this.
		/// </summary>
		protected virtual bool NodeIDCheck(ItemData item, object id)
		{
			return true;
		}

		protected virtual void OpenFileLocation(ItemTransferProgress itemTransferProgress) { }

		protected virtual void PauseTransfer(ItemTransferProgress id) { }

		/// <summary>
		/// Setting Completed recomputes the display values. The row holding this same object then
		/// has all eight columns rewritten from the getters.
		/// </summary>
		protected void ProgressCompleted(object id)
		{
			ThreadManager.Invoke(() =>
			{
				var item = this.lstProgress?.FirstOrDefault(x => x.ID.Equals(id));
				if (item == null) return;

				item.Completed = true;
				this.storeTransfers.Foreach(delegate (ITreeModel model, TreePath currentPath, TreeIter currentIter)
				{
					if (((ItemTransferProgress)this.storeTransfers.GetValue(currentIter, TRANSFERS_COLUMN_VALUE)).Equals(item))
						this.storeTransfers.SetValues(currentIter, item.Filename, item.Direction, item.OriginPath, item.DestinationPath, item.EstimatedTime, item.CurrentSpeed, item.Percent + " %", item);

					return false;
				});
			});
		}

		/// <summary>
		/// Returns null for any response other than Ok. The dialog is destroyed in finally
		/// whichever way Run ends.
		/// </summary>
		protected string PromptForCreate()
		{
			var frmNewNameWindow = new NewNameWindow
			{
				HeaderTitle = UIResources.FrmNewName_WizardTitle,
				HeaderImage = ImageManager.DashboardApplicationLarge.ToPixbuf(),
				Label = UIResources.lblNewName
			};

			try
			{
				return frmNewNameWindow.Run() != (int) ResponseType.Ok ? null : frmNewNameWindow.NewName;
			}
			finally
			{
				frmNewNameWindow.Destroy();
			}
		}

		protected string PromptForRename(string oldFilename)
		{
			var frmNewNameWindow = new NewNameWindow
			{
				HeaderTitle = UIResources.lblRename + " " + oldFilename,
				HeaderImage = ImageManager.DashboardApplicationLarge.ToPixbuf(),
				Label = UIResources.lblNewName,
				OldName = oldFilename
			};

			try
			{
				return frmNewNameWindow.Run() != (int)ResponseType.Ok ? null : frmNewNameWindow.NewName;
			}
			finally
			{
				frmNewNameWindow.Destroy();
			}
		}

		/// <summary>
		/// Removes this instance from the list, but removes every file-list row whose path equals
		/// its FullPath.
		/// </summary>
		protected void RemoveListItem(ItemData item)
		{
			this.fileList.Remove(item);
			this.RemoveListRows(item.FullPath);
		}

		/// <summary>
		/// Without an id, Single throws if zero or several items share the path. With one, only the
		/// first item accepted by NodeIDCheck is removed. Rows are removed by path in both cases.
		/// </summary>
		protected void RemoveListItem(string path, object id = null)
		{
			if (id == null)
				this.fileList.Remove(this.fileList.Single(x => x.FullPath == path));
			else
			{
				foreach (var item in this.fileList.Where(x => x.FullPath == path).ToList())
				{
					if (item != null && this.NodeIDCheck(item, id))
					{
						this.fileList.Remove(item);
						break;
					}
				}
			}

			this.RemoveListRows(path);
		}

		/// <summary>
		/// The rows are collected during the walk and removed after it, last first, so no row is
		/// removed under the walk's iterator.
		/// </summary>
		private void RemoveListRows(string path)
		{
			var rows = new List<TreeIter>();
			this.storeExternFiles.Foreach(delegate(ITreeModel model, TreePath currentPath, TreeIter currentIter)
			{
				if (((ItemData)this.storeExternFiles.GetValue(currentIter, EXTERN_FILES_COLUMN_VALUE)).FullPath == path) rows.Add(currentIter);

				return false;
			});

			rows.Reverse();
			foreach (var treeIter in rows)
			{
				var newIter = treeIter;
				this.storeExternFiles.Remove(ref newIter);
			}
		}

		/// <summary>
		/// Both sides get exactly one trailing "/" before the prefix test. With path "a/b/", node
		/// "a/b" becomes "a/b/" and matches, and "a/b/c/" matches, but "a/bc/" does not.
		/// </summary>
		protected void RemoveNode(string path, object id = null)
		{
			var iterList = new List<TreeIter>();

			this.storeExternFolders.Foreach(delegate(ITreeModel model, TreePath currentPath, TreeIter currentIter)
			{
				var itemData = (ItemData)this.storeExternFolders.GetValue(currentIter, EXTERN_FOLDERS_COLUMN_VALUE);
				if (!itemData.IsDummy && (itemData.FullPath + "/").StartsWith(path.TrimEnd('/') + "/"))
				{
					// Prepending builds the list in reverse visiting order, so children go before
					// their parents on removal. The match is a prefix test, so the node with the
					// given path and every node under it are removed, together with the loading
					// placeholders under them.
					iterList.Insert(0, currentIter);
					return false;
				}

				TreeIter parent;
				// The walk visits a parent before its children, so a matched directory is already
				// in the list when its placeholder child is checked.
				if (itemData.IsDummy && storeExternFolders.IterParent(out parent, currentIter) && iterList.Contains(parent))
				{
					iterList.Insert(0, currentIter);
					return false;
				}
				return false;
			});

			foreach (var treeIter in iterList)
			{
				var newIter = treeIter;
				this.storeExternFolders.Remove(ref newIter);
			}
		}

		/// <summary>
		/// Changes only the name text and stored ItemData of this row; the icon and the child rows
		/// keep their values.
		/// </summary>
		protected void RenameNode(TreeIter node, ItemData item)
		{
			this.storeExternFolders.SetValue(node, EXTERN_FOLDERS_COLUMN_NAME, item.Name);
			this.storeExternFolders.SetValue(node, EXTERN_FOLDERS_COLUMN_VALUE, item);
		}

		/// <summary>
		/// Removes the list entry, then the first row holding the same object.
		/// </summary>
		protected void RemoveProgress(object id)
		{
			ThreadManager.Invoke(() =>
			{
				var item = this.lstProgress?.FirstOrDefault(x => x.ID.Equals(id));
				if (item == null) return;

				this.lstProgress.Remove(item);

				this.storeTransfers.Foreach(delegate(ITreeModel model, TreePath currentPath, TreeIter currentIter)
				{
					if (((ItemTransferProgress) this.storeTransfers.GetValue(currentIter, TRANSFERS_COLUMN_VALUE)).Equals(item))
					{
						this.storeTransfers.Remove(ref currentIter);
						// Returning true ends the walk right after the removal, so the walk never
						// continues past the removed row.
						return true;
					}

					return false;
				});
			});
		}

		protected virtual void ResumeTransfer(ItemTransferProgress itemProgress) { }

		/// <summary>
		/// Each pop-up first disables all items and sets visibility from the overrides and
		/// subscriptions. It stops there when disconnected, leaving everything disabled.
		/// </summary>
		protected virtual void SetControlStatesContextMenu(object sender, PoppedUpArgs args)
		{
			this.mnuOpen.Sensitive = false;
			this.mnuEdit.Sensitive = false;
			this.mnuDownload.Sensitive = false;
			this.mnuCopy.Sensitive = false;
			this.mnuCopyURL.Sensitive = false;
			this.mnuCut.Sensitive = false;
			this.mnuPaste.Sensitive = false;
			this.mnuRename.Sensitive = false;
			this.mnuDelete.Sensitive = false;
			this.mnuNewFolder.Sensitive = false;

			this.mnuEdit.Visible = this.SupportsEdit;
			this.mnuCopy.Visible = this.MnuPasteClicked != null;
			this.mnuPaste.Visible = this.MnuPasteClicked != null;
			this.mnuCut.Visible = this.MnuPasteClicked != null;
		
			if (!this.IsConnected) return;
		

			// A Menu sender is the extern menu itself, so the target is the tree stored by
			// OnButtonReleased on right-click.
			var control = sender is Menu ? this.menuAttachWidget : sender as Widget;
			var selection = this.CurrentItemData(control);

			// For a parent-folder link row only Paste and New Folder can be enabled, and only for
			// a tree view.
			if (selection.Any() && selection[0].IsParentDirectoryLink)
			{
				if (control is TreeView)
				{
					this.mnuPaste.Sensitive = this.copyPasteData != null && this.MnuPasteClicked != null;
					this.mnuNewFolder.Sensitive = this.MnuNewFolderClicked != null;
				}
				return;
			}

			// The root is blocked from Copy, Cut, Copy URL, Rename and Delete if any selected item
			// is a root. Open, Edit and the directory test look only at the first selected item.
			var isRoot = selection.Any(x=> x.IsRoot);

			if (control is TreeView)
			{
				// True when nothing is selected, or when the first item is a directory and the
				// view does not support downloading directories.
				var hasNotAllowedFileForDownloading = !selection.Any() || (selection[0].IsDirectory && !this.SupportsDownloadingDirectories);

				this.mnuOpen.Sensitive = selection.Any() && !selection[0].IsDirectory && this.MnuOpenClicked != null;
				this.mnuEdit.Sensitive = selection.Any() && !selection[0].IsDirectory && this.MnuEditClicked != null;
				this.mnuDownload.Sensitive = selection.Any() && !hasNotAllowedFileForDownloading && this.MnuDownloadClicked != null;
				this.mnuCopy.Sensitive = selection.Any() && !isRoot && this.MnuPasteClicked != null;
				this.mnuCopyURL.Sensitive = selection.Any() && !isRoot && this.MnuCopyUrlClicked != null;
				this.mnuCut.Sensitive = selection.Any() && !isRoot && this.MnuPasteClicked != null;
				this.mnuPaste.Sensitive = this.copyPasteData != null && this.MnuPasteClicked != null;

				this.mnuRename.Sensitive = selection != null && selection.Any() && !isRoot && this.MnuRenameClicked != null;
				this.mnuDelete.Sensitive = selection != null && selection.Any() && !isRoot && this.MnuDeleteClicked != null;

				this.mnuNewFolder.Sensitive = this.MnuNewFolderClicked != null;
			}
		}

		/// <summary>
		/// Row values are refreshed from the object's getters after the update.
		/// </summary>
		protected void SetProgress(object id, ulong progress, ulong size)
		{
			var item = this.lstProgress?.FirstOrDefault(x => x.ID.Equals(id));
			if (item == null) return;

			// The size is stored before the progress so the percent and ETA in the FileProgress
			// setter use the new size.
			item.FileSize = size;
			item.FileProgress = progress;
			
			this.storeTransfers.Foreach(delegate (ITreeModel model, TreePath currentPath, TreeIter currentIter)
			{
				if (((ItemTransferProgress) this.storeTransfers.GetValue(currentIter, TRANSFERS_COLUMN_VALUE)).Equals(item))
					this.storeTransfers.SetValues(currentIter, item.Filename, item.Direction, item.OriginPath, item.DestinationPath, item.EstimatedTime, item.CurrentSpeed, item.Percent + " %", item);

				return false;
			});
		}

		/// <summary>
		/// Backslashes become "/", and when the root has a FullPath that this path does not start
		/// with, the root's Name is joined in front through FileUtils.Combine. The result is the
		/// form FindTreeNode searches for.
		/// </summary>
		protected string ToTreePath(string path)
		{
			if (string.IsNullOrWhiteSpace(path)) return string.Empty;

			path = this.ToUnixPath(path);
			path = path.TrimStart(new[]{'\\'});

			var rootData = (ItemData)this.storeExternFolders.GetValue(root, EXTERN_FOLDERS_COLUMN_VALUE);
			if (!string.IsNullOrWhiteSpace(rootData.FullPath) && !path.StartsWith(rootData.FullPath))
				path = this.ToUnixPath(FileUtils.Combine(rootData.Name, path, "\\"));

			return path.Trim(new[] { '\\'});
		}

		/// <summary>
		/// Each "\" becomes "/", then each non-overlapping "//" becomes "/". So "a\\b" gives "a/b",
		/// but "a///b" gives "a//b", since one replacement pass does not collapse longer runs.
		/// </summary>
		protected string ToUnixPath(string path)
		{
			if (path == null) return string.Empty;

			return path.Replace("\\", "/").Replace("//", "/");
		}

		#endregion

		#region Protected Methods
		/// <summary>
		/// When customItemData is given it is stored as it is, its own FullPath becomes the current
		/// list path, and its Name is shown when not blank. An empty name shows "/", as for path
		/// "/", whose file name is empty.
		/// </summary>
		protected void CreateRoot(string path, string customIconKey = null, ItemData customItemData = null)
		{
			path = path.Trim(new[] { '\\' });
			string name = null;
			var itemData = customItemData ?? new ItemData
			{
				FullPath = path,
				Name = name = System.IO.Path.GetFileName(path),
				IsDirectory = true,
				IsRoot = true,
				CustomIconKey = customIconKey
			};

			if (customItemData != null)
				name = (string.IsNullOrWhiteSpace(customItemData.Name)) ? System.IO.Path.GetFileName(path) : customItemData.Name;

			this.root = this.storeExternFolders.AppendValues(ImageResources.GroupFolderSmall.ToPixbuf(), string.IsNullOrWhiteSpace(name) ? "/" : name, itemData);
			// The placeholder gives the root an expander. Expanding it the first time raises
			// NodeWillExpand through TreeWillExpand.
			this.storeExternFolders.AppendValues(this.root, ImageResources.GroupFolderSmall.ToPixbuf(), UIResources.mnuLoading, new ItemData { IsDummy = true });
			this.currentListPath = itemData.FullPath;
		}

		/// <summary>
		/// Chooses which rows to act on from the event sender. A tree or its selection gives that
		/// tree's selection. A menu item is traced back through the extern menu to the tree it was
		/// opened on; items of any other menu give an empty array.
		/// </summary>
		protected ItemData[] CurrentItemData(object control)
		{
			if (control == null) return new ItemData[] { };

			if (control == this.tvExternFolders.Selection || control == this.tvExternFolders)
				return this.GetSelectedTreeItemData;

			if (control == this.tvExternFiles.Selection || control == this.tvExternFiles)
				return this.GetSelectedListItemData;

			if (control is MenuItem menuItem)
			{
				var sourceControl = this.GetSourceControlFromContextMenu(menuItem.Parent);
				if (sourceControl == this.tvExternFolders)
					return this.GetSelectedTreeItemData;

				if (sourceControl == this.tvExternFiles)
				{
					// With no row selected, the file-list menu targets the folder being listed,
					// taken from CurrentListFolderData.
					if (this.GetSelectedListItemData.Any())
						return this.GetSelectedListItemData.ToArray();

					return this.CurrentListFolderData.ToSingleArray();
				}
			}

			return new ItemData[] { };
		}
		#endregion

		#region Private Methods

		/// <summary>
		/// Parent-folder links keep whatever display fields they came with. Other items get a date,
		/// a size only for files, and a type of the folder label or the extension, for example
		/// ".txt" for "notes.txt".
		/// </summary>
		protected void AddListItem(ItemData itemData)
		{
			if (!itemData.IsParentDirectoryLink)
			{
				// A LastModified of DateTime.MinValue is treated like a missing date and shown as
				// empty.
				itemData.DisplayDate = itemData.LastModified != null && itemData.LastModified != DateTime.MinValue ? itemData.LastModified.ToString() : string.Empty;
				itemData.DisplaySize = itemData.IsDirectory ? string.Empty : FileUtils.GetDisplayFileSize(itemData.Size);
				itemData.Type = itemData.IsDirectory ? UIResources.lblFileFolder : System.IO.Path.GetExtension(itemData.Name);
			}

			this.fileList.Add(itemData);
			this.storeExternFiles.AppendValues( itemData.IsDirectory ? ImageResources.GroupFolderSmall.ToPixbuf() : ImageResources.RibbonDocumentSmall.ToPixbuf(), itemData.Name, itemData.DisplayDate, itemData.Type, itemData.DisplaySize, null, itemData);
		}

		protected virtual TreeIter AddNode(ItemData itemData, object id = null)
		{
			if (!IsConnected) return TreeIter.Zero;
			if (!itemData.IsDirectory && !ShowFileInTreeView) return TreeIter.Zero;

			// Get Path if we didn't add the root path
			var path = ToUnixPath(System.IO.Path.GetDirectoryName(itemData.FullPath));

			// The parent is the directory of FullPath. Top-level items, such as "/a", whose
			// directory is "/", go under the root's FullPath.
			var rootIterData = storeExternFolders.GetValue(this.root, EXTERN_FOLDERS_COLUMN_VALUE) as ItemData;
			if (string.IsNullOrWhiteSpace(path) || path == "/" )
				path = rootIterData.FullPath;

			path = ToTreePath(path);

			var parentIter = FindTreeNode(path, id);
			if (parentIter.Equals(TreeIter.Zero)) return TreeIter.Zero;

			// Insert node
			var iter = this.storeExternFolders.AppendValues(parentIter,
					itemData.IsDirectory ? ImageResources.GroupFolderSmall.ToPixbuf() : ImageResources.RibbonDocumentSmall.ToPixbuf(),
					System.IO.Path.GetFileName(itemData.Name) ?? UIResources.lblNA, itemData
			);

			// Add Dummy child for directory
			if (itemData.IsDirectory)
				this.storeExternFolders.AppendValues(iter, ImageResources.GroupFolderSmall.ToPixbuf(), UIResources.mnuLoading, new ItemData() { IsDummy = true });

			// The parent is expanded if it was collapsed, so the added child is shown at once.
			if (!this.tvExternFolders.GetRowExpanded(storeExternFolders.GetPath(parentIter)))
				this.tvExternFolders.ExpandRow(storeExternFolders.GetPath(parentIter), false);

			return iter;
		}

		/// <summary>
		/// A size of 0 is stored as 1, so the percent division has a nonzero divisor; an empty file
		/// shows 0 % until completed. The object is returned at once, while its list entry and row
		/// are added inside ThreadManager.Invoke.
		/// </summary>
		protected ItemTransferProgress AddProgress(object id, string filename, string source, string destination, ulong size, bool isDownload)
		{
			var progress = new ItemTransferProgress
			{
				ID = id,
				Filename = filename,
				OriginPath = source,
				DestinationPath = destination,
				FileSize = size == 0 ? 1 : size,
				IsDownload = isDownload
			};

			ThreadManager.Invoke(() =>
			{
				this.lstProgress.Add(progress);
				this.storeTransfers.AppendValues(progress.Filename, progress.Direction, progress.OriginPath, progress.DestinationPath, progress.EstimatedTime, progress.CurrentSpeed, progress.Percent + " %", progress);
				return;
			});

			return progress;
		}

		/// <summary>
		/// The search text is always set, but the history gets the path only when neither it nor it
		/// with a trailing "/" is stored. So adding "a/b" after "a/b/" adds nothing.
		/// </summary>
		protected virtual void AddToSearchBar(string path)
		{
			if (string.IsNullOrWhiteSpace(path)) return;

			ThreadManager.Invoke(() =>
			{
				this.txtSearch.Text = path;
				if (!ContainExternPath(path))
				{
					this.storeExternPath.AppendValues(path);
					this.SetControlStates();
				}
			});
		}

		private bool ContainExternPath(string path)
		{
			TreeIter iter;
			if (this.storeExternPath.GetIterFirst(out iter))
			{
				do
				{
					var value = (string)this.storeExternPath.GetValue(iter, EXTERN_PATH_COLUMN_NAME);
					if (value == path || value == path + "/") return true;
				} while (this.storeExternPath.IterNext(ref iter));
			}
			return false;
		}

		/// <summary>
		/// Loads the whole local subtree eagerly and recursively. A subdirectory that fails is
		/// logged and skipped while its siblings go on, but a failure listing this directory itself
		/// goes up to the caller.
		/// </summary>
		private void CreateDirectory(TreeIter parentIter, DirectoryInfo directoryInfo)
		{
			var directoryIter = parentIter.Equals(TreeIter.Zero)
				? this.storeLocalFiles.AppendValues(ImageResources.GroupFolderSmall.ToPixbuf(), directoryInfo.Name, directoryInfo)
				: this.storeLocalFiles.AppendValues(parentIter, ImageResources.GroupFolderSmall.ToPixbuf(), directoryInfo.Name, directoryInfo);

			foreach (var directory in directoryInfo.GetDirectories())
			{
				try
				{
					CreateDirectory(directoryIter, directory);
				}
				catch (Exception e)
				{
					LogManager.LogSilentError(e);
				}
			}

			// Files are appended after all subdirectories and only when ShowLocalFiles is set.
			if (ShowLocalFiles)
				foreach (var file in directoryInfo.GetFiles()) this.storeLocalFiles.AppendValues(directoryIter, ImageResources.RibbonDocumentSmall.ToPixbuf(), file.Name, file);
		}

		/// <summary>
		/// Toggles the row's expansion; rows without children are left alone.
		/// </summary>
		private void ExpandCollapse(TreePath path)
		{
			TreeIter iter;
			this.storeLocalFiles.GetIter(out iter, path);
			if (!this.storeLocalFiles.IterHasChild(iter)) return;

			if (this.tvLocalFiles.GetRowExpanded(path))
			{
				this.tvLocalFiles.CollapseRow(path);
			}
			else
			{
				this.tvLocalFiles.ExpandRow(path, false);
			}
		}

		/// <summary>
		/// Returns the FileInfo or DirectoryInfo of the first selected local row, or null.
		/// </summary>
		private object GetCurrentLocalSelection()
		{
			var selectedRows = this.tvLocalFiles.Selection.GetSelectedRows();
			if (selectedRows == null || selectedRows.Length < 1) return null;

			TreeIter iter;
			if (this.storeLocalFiles.GetIterFromString(out iter, selectedRows[0].ToString())) return this.storeLocalFiles.GetValue(iter, LOCAL_FILES_COLUMN_VALUE);

			return null;
		}

		/// <summary>
		/// The file or folder selected among the local tiles, or null.
		/// </summary>
		private object GetSelectedLocalFile() => (this.fbFiles.SelectedChildren.FirstOrDefault() as FileEntry)?.File;

		/// <summary>
		/// Only the extern menu has a source widget: the tree stored when it was opened by
		/// right-click.
		/// </summary>
		private Widget GetSourceControlFromContextMenu(object sender)
		{
			if ((sender as Menu) != this.mExtern)
				return null;

			return this.menuAttachWidget;
		}

		/// <summary>
		/// Clears the local tree and rebuilds it; a failure is logged, leaving the tree empty or
		/// partly filled.
		/// </summary>
		private void ListDirectory(string path)
		{
			try
			{
				this.storeLocalFiles.Clear();

				var directoryInfo = new DirectoryInfo(path);
				CreateDirectory(TreeIter.Zero, directoryInfo);
			}
			catch (Exception e)
			{
				LogManager.LogSilentError(e);
			}
		}

		/// <summary>
		/// Shows as tiles the selected folder, or the folder of the selected file. Folders come
		/// first and only folder tiles are drop targets.
		/// </summary>
		private void LoadFileEntry()
		{
			try
			{
				DirectoryInfo directoryInfo = null;

				switch (GetCurrentLocalSelection())
				{
					case DirectoryInfo info:
						directoryInfo = info;
						break;
					case FileInfo fileInfo:
						directoryInfo = fileInfo.Directory;
						break;
				}
				
				// The selection is saved before the tiles are destroyed and restored after the
				// rebuild. It is saved even when nothing is selected, in which case the old tiles
				// stay.
				SaveSelection();
				if (directoryInfo == null) return;

				currentFlowBoxDirectoryInfo = directoryInfo;

				var childList = this.fbFiles.Children;
				foreach (var child in childList) child.Destroy();

				foreach (var info in directoryInfo.GetDirectories())
				{
					var fileEntry = new FileEntry(info);
					fileEntry.RightClicked += this.OnButtonReleased;
					fileEntry.LeftClicked += this.OnButtonPressed;
					fileEntry.DragReceived += this.OnDragDrop;

					Drag.DestSet(fileEntry.EventBox, DestDefaults.All, new[] { this.owTreeModelRow, this.owFlowBox}, Gdk.DragAction.Move);
					this.fbFiles.Add(fileEntry);
				}

				foreach (var info in directoryInfo.GetFiles())
				{
					var fileEntry = new FileEntry(info);
					fileEntry.RightClicked += this.OnButtonReleased;
					fileEntry.LeftClicked += this.OnButtonPressed;

					this.fbFiles.Add(fileEntry);
				}

				// The saved tiles were destroyed, but their File values remain. SelectFileEntries
				// matches by full name, so the new tiles for the same paths get selected.
				SelectFileEntries(this.savedSelections.ToArray());
			}
			catch(Exception e)
			{
				LogManager.LogSilentError(e);
			}
		}

		/// <summary>
		/// A menu sender acts on the item the menu was opened for; a Button acts on the tree
		/// selection. For a file, the new folder is created beside it in its parent.
		/// </summary>
		private void LocalCreateFolder(object sender)
		{
			object currentLocalItem;

			if (sender is MenuItem)
				currentLocalItem = this.menuAttachLocalFile;
			else if (sender is Button)
				currentLocalItem = GetCurrentLocalSelection();
			else
				currentLocalItem = null;

			if (currentLocalItem == null) return;

			DirectoryInfo newDirectoryInfo = null;

			try
			{
				// After a cancelled prompt nothing is refreshed. Otherwise the tree is rebuilt and
				// the new folder selected, with the first row as fallback.
				if (currentLocalItem is FileInfo file)
				{
					var fileInfo = file;
					var parentDirectoryInfo = fileInfo.Directory;
					var creatingDirectoryName = PromptForCreate();
					if (string.IsNullOrWhiteSpace(creatingDirectoryName)) return;

					newDirectoryInfo = parentDirectoryInfo?.CreateSubdirectory(creatingDirectoryName);


					LocalRefresh();
				}

				if (currentLocalItem is DirectoryInfo dir)
				{
					var directoryinfo = dir;

					var creatingDirectoryName = PromptForCreate();
					if (string.IsNullOrWhiteSpace(creatingDirectoryName)) return;

					newDirectoryInfo = directoryinfo.CreateSubdirectory(creatingDirectoryName);

					LocalRefresh();
				}

				if (newDirectoryInfo != null)
				{
					SelectLocalItem(newDirectoryInfo);
				}
				else
				{
					SelectFirstLocalItem();
				}
			}
			catch (Exception ex)
			{
				LogManager.LogSilentError(ex);
			}
		}

		private void LocalRefresh()
		{
			this.LoadSettings();
		}

		/// <summary>
		/// Moves every LocalInfo item into the target folder, joining paths with "/":
		/// "/home/u/docs" and "a.txt" give "/home/u/docs/a.txt". The first failing move stops the
		/// rest and is logged, and no refresh follows.
		/// </summary>
		private void MoveFilesAndFoldersFromDrag(DirectoryInfo directoryInfo)
		{
			try
			{
				foreach (var itemInfo in this.currentDragDropData.LocalInfo)
				{
					if (itemInfo is DirectoryInfo localDir)
					{
						// A folder dropped onto itself is skipped when it is one of several items;
						// as the only item, the method returns without a refresh.
						if (directoryInfo.FullName == localDir.FullName)
						{
							if (this.currentDragDropData.LocalInfo.Length > 1)
								continue;

							return;
						}

						var fromPath = localDir.FullName;
						var toPath = directoryInfo.FullName + "/" + localDir.Name;
						Directory.Move(fromPath, toPath);
						continue;
					}

					if (itemInfo is FileInfo file)
					{
						var fromPath = file.FullName;
						var toPath = directoryInfo.FullName + "/" + file.Name;
						File.Move(fromPath, toPath);
					}
				}

				LocalRefresh();

				SelectLocalItem(directoryInfo);
			}
			catch (Exception e)
			{
				LogManager.LogSilentError(e);
			}
		}

		/// <summary>
		/// Only FileEntry children are kept; any other selected child is ignored.
		/// </summary>
		private void SaveSelection()
		{
			savedSelections.Clear();

			foreach (var fileEntry in this.fbFiles.SelectedChildren)
			{
				if (fileEntry is FileEntry fileEntryObject)
					savedSelections.Add(fileEntryObject);
			}
		}

		/// <summary>
		/// A row matches only if both the file and directory full names agree. A null on both sides
		/// counts as equal, so a DirectoryInfo target can only match a DirectoryInfo row with the
		/// same name. With no match, the first row ("0") is selected instead.
		/// </summary>
		private void SelectLocalItem(object itemToSelect)
		{
			this.tvLocalFiles.Selection.UnselectAll();
			var treePath = new TreePath("0");

			if (itemToSelect != null)
				this.storeLocalFiles.Foreach(delegate (ITreeModel model, TreePath rowPath, TreeIter iter)
				{
					object itemData = this.storeLocalFiles.GetValue(iter, LOCAL_FILES_COLUMN_VALUE);
					if ((itemToSelect as FileInfo)?.FullName != (itemData as FileInfo)?.FullName) return false;
					if ((itemToSelect as DirectoryInfo)?.FullName != (itemData as DirectoryInfo)?.FullName) return false;

					// The callback's path is copied so it outlives the walk, and returning true
					// stops at the first match.
					treePath = rowPath.Copy();
					return true;
				});

			this.tvLocalFiles.ExpandToPath(treePath);
			this.tvLocalFiles.Selection.SelectPath(treePath);
			this.tvLocalFiles.ScrollToCell(treePath, null, true, 0.5f, 0);
		}

		/// <summary>
		/// Same search by full path string, used for a download's destination path. A row holding
		/// neither a FileInfo nor a DirectoryInfo matches at once.
		/// </summary>
		private void SelectLocalItem(string pathToSelect)
		{
			this.tvLocalFiles.Selection.UnselectAll();
			var treePath = new TreePath("0");

			if (!string.IsNullOrEmpty(pathToSelect))
				this.storeLocalFiles.Foreach(delegate(ITreeModel model, TreePath rowPath, TreeIter iter)
				{
					switch (this.storeLocalFiles.GetValue(iter, LOCAL_FILES_COLUMN_VALUE))
					{
						case FileInfo itemData:
							if (itemData.FullName != pathToSelect) return false;
							break;
						case DirectoryInfo itemData:
							if (itemData.FullName != pathToSelect) return false;
							break;
						default:
							break;
					}

					treePath = rowPath.Copy();
					return true;
				});

			this.tvLocalFiles.ExpandToPath(treePath);
			this.tvLocalFiles.Selection.SelectPath(treePath);
			this.tvLocalFiles.ScrollToCell(treePath, null, true, 0.5f, 0);
		}

		private void SelectFirstLocalItem()
		{
			TreeIter iter;
			if (this.storeLocalFiles.GetIterFirst(out iter))
			{
				this.tvLocalFiles.ExpandToPath(this.storeLocalFiles.GetPath(iter));
				this.tvLocalFiles.Selection.SelectIter(iter);
			}
		}

		/// <summary>
		/// Adds to the current tile selection without clearing it. Each requested entry selects the
		/// current tile whose file or folder full name matches, so entries from an earlier rebuild
		/// or freshly made ones still work.
		/// </summary>
		private void SelectFileEntries(FileEntry[] fileEntries)
		{
			foreach (var entry in fileEntries)
			{
				foreach (var fileEntry in fbFiles.Children)
				{
					if (fileEntry is FileEntry fileEntryObject)
					{
						switch (entry.File)
						{
							case FileInfo file:
								if ((fileEntryObject.File as FileInfo)?.FullName != file.FullName)
									continue;

								break;
							case DirectoryInfo directory:
								if ((fileEntryObject.File as DirectoryInfo)?.FullName != directory.FullName)
									continue;

								break;
							default:
								continue;
						}
						
						this.fbFiles.SelectChild(fileEntryObject);
					}
				}
			}
		}

		/// <summary>
		/// Asks the subclass to load children only when the first child is a placeholder and the
		/// view is connected. Re-expanding a loaded row raises nothing.
		/// </summary>
		private void TreeWillExpand(object sender, TestExpandRowArgs args)
		{
			if (this.NodeWillExpand == null || !this.IsConnected) return;

			TreeIter childIter;
			if (!this.storeExternFolders.IterChildren(out childIter, args.Iter)) return;

			var currentIterData = (ItemData)this.storeExternFolders.GetValue(args.Iter, EXTERN_FOLDERS_COLUMN_VALUE);
			var childIterData = (ItemData)this.storeExternFolders.GetValue(childIter, EXTERN_FOLDERS_COLUMN_VALUE);

			if (currentIterData == null || childIterData == null) return;
			// A placeholder row never triggers loading itself, and a real first child means the
			// children are already there.
			if (currentIterData.IsDummy || !childIterData.IsDummy) return;

			this.NodeWillExpand(currentIterData);

		}

		/// <summary>
		/// Left click without Ctrl on a tile. Ctrl clicks are left to the panel's own multi-select.
		/// </summary>
		private void OnButtonPressed(object sender, ButtonPressEventArgs args)
		{
			if (args.Event.Button != 1 || UIService.ControlPressed)
				return;

			var entry = sender as FileEntry;
			if (entry != null)
			{
				//Verify if already selected, then exit
				foreach (var childSelected in this.fbFiles.SelectedChildren)
				{
					// Clicking an already selected tile keeps the whole selection, so a drag of
					// several tiles can start from it.
					if (childSelected is FileEntry fileEntryObject && fileEntryObject == entry)
						return;
				}

				this.fbFiles.UnselectAll();
				this.SelectFileEntries(new[] { entry });
			}
		}

		/// <summary>
		/// Routes right-clicks to a menu and records its target. The extern views and tiles set
		/// RetVal to stop further handling, while the local tree and the panel background do not.
		/// The transfers menu opens only when a row is selected.
		/// </summary>
		private void OnButtonReleased(object sender, ButtonReleaseEventArgs args)
		{
			if (args.Event.Button != 3)
				return;

			if (sender is TreeView view)
			{
				if (view == this.tvLocalFiles)
				{
					this.menuAttachLocalFile = this.GetCurrentLocalSelection();
					this.mLocal.Popup();
				}
				if (view == this.tvExternFiles || view == this.tvExternFolders)
				{
					this.menuAttachWidget = view;
					this.mExtern.Popup();
					// The remote trees share one menu; menuAttachWidget tells CurrentItemData and
					// GetSourceControlFromContextMenu which tree it is for.
					args.RetVal = true;
				}

				if (view == this.tvTransfers)
				{
					if (this.GetSelectedTransferProgressItem()!=null)
						this.mTransfers.Popup();
				}

			}

			if (sender is FileEntry entry)
			{
				this.fbFiles.UnselectAll();
				this.SelectFileEntries(new[] { entry });
				this.menuAttachLocalFile = entry.File;
				this.mLocal.Popup();
				args.RetVal = true;
			}

			// A click on the empty tile panel targets the local tree's current selection.
			if (sender is FlowBox)
			{
				this.menuAttachLocalFile = this.GetCurrentLocalSelection();
				this.mFlowBox.Popup();
			}
		}

		private void OnGlobalButtonReleased(object sender, ButtonReleaseEventArgs args)
		{
			if (args.Event.Button != 3) return;

			// This is to prevent the GTK menu when we right click on an entry. 
			args.RetVal = true;
		}

		/// <summary>
		/// A new chooser folder rebuilds the local tree and selects its first row.
		/// </summary>
		private void OnFolderChanged(object sender, EventArgs args)
		{
			this.LoadSettings();
			this.SelectFirstLocalItem();
				
		}

		/// <summary>
		/// Nothing selected sets RetVal and leaves the items as they were. Otherwise Pause shows
		/// for a running transfer and Resume for a paused one, both only with
		/// SupportsPauseTransfer; Open Location shows only after completion and Cancel only before.
		/// </summary>
		private void OnMenuTransfersPopUp(object sender, PoppedUpArgs args)
		{
			var current = GetSelectedTransferProgressItem();
			if (current == null)
			{
				args.RetVal = true;
				return;
			}

			this.mnuPause.Visible = !current.Completed && !current.IsPaused && SupportsPauseTransfer;
			this.mnuResume.Visible = !current.Completed && current.IsPaused && SupportsPauseTransfer;
			this.mnuOpenFileLocation.Visible = current.Completed;
			this.mnuCancel.Visible = !current.Completed;
		}

		/// <summary>
		/// Rebuilds the tiles for the selected folder, or for the selected file's folder.
		/// </summary>
		private void OnLocalFileSelectionChanged(object sender, EventArgs args)
		{
			this.LoadFileEntry();
			var ficurrent = this.GetCurrentLocalSelection() as FileInfo;
			if (ficurrent != null)
			{
				this.fbFiles.UnselectAll();
				// A throwaway FileEntry carries the file's path, so the matching tile becomes the
				// only one selected.
				this.SelectFileEntries(new[] { new FileEntry(ficurrent) });
			}
		}

		/// <summary>
		/// Activating a folder row toggles it; a file row is opened with xdg-open, the path passed
		/// quoted.
		/// </summary>
		private void OnLocalFileRowActivated(object sender, RowActivatedArgs args)
		{
			if (this.GetCurrentLocalSelection() is DirectoryInfo)
			{
				ExpandCollapse(args.Path);
			}
			else
			{
				var fileInfo = this.GetCurrentLocalSelection() as FileInfo;
				if( fileInfo != null) 
					Process.Start("xdg-open", QuoteArgument(fileInfo.FullName));
			}
		}

		/// <summary>
		/// The old selection object is reselected by full name after the rebuild, since all rows
		/// are new; without one, the first row is selected.
		/// </summary>
		private void OnLocalRefresh(object sender, EventArgs args)
		{
			var lastcurrentLocalChoice = this.GetCurrentLocalSelection();
			this.LocalRefresh();
			if (lastcurrentLocalChoice != null)
				SelectLocalItem(lastcurrentLocalChoice);
			else
				SelectFirstLocalItem();
		}

		private void OnLocalCreateFolder(object sender, EventArgs args)
		{
			LocalCreateFolder(sender);
		}

		/// <summary>
		/// A Button sender acts on the selected tile, anything else on the item the menu was opened
		/// for. Files and folders are both passed to xdg-open.
		/// </summary>
		private void OnMnuLocalOpen(object sender, EventArgs args)
		{
			var currentLocalItem = sender is Button ? this.GetSelectedLocalFile() : this.menuAttachLocalFile;
			this.SelectLocalItem(currentLocalItem);

			try
			{
				if (currentLocalItem is FileInfo file)
					Process.Start("xdg-open", QuoteArgument(file.FullName));
				if (currentLocalItem is DirectoryInfo dir)
					Process.Start("xdg-open", QuoteArgument(dir.FullName));
			}
			catch (Exception e)
			{
				LogManager.LogSilentError(e);
			}
		}

		/// <summary>
		/// The new name replaces only the last path segment. Afterwards the parent folder is
		/// selected; if it is outside the tree, SelectLocalItem falls back to the first row.
		/// </summary>
		private void OnMnuLocalRename(object sender, EventArgs args)
		{
			var currentLocalItem = sender is Button ? this.GetSelectedLocalFile() : this.menuAttachLocalFile;
			DirectoryInfo lastDirectoryInfo = null;

			TreeIter iterFirst = default(TreeIter);
			
			try
			{
				if (currentLocalItem is FileInfo localFile)
				{
					lastDirectoryInfo = localFile.Directory;
					var newName = this.PromptForRename(localFile.Name);
					if (string.IsNullOrWhiteSpace(newName)) return;

					var from = localFile.FullName;
					var to = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(from), newName);

					File.Move(from, to);
					LocalRefresh();
				}

				if (currentLocalItem is DirectoryInfo localDir)
				{
					// True when the folder is the tree's first row, which is the folder the
					// chooser points at.
					var isRootDirectory = false;
					if (this.storeLocalFiles.GetIterFirst(out iterFirst))
						isRootDirectory = localDir.FullName == ((DirectoryInfo) this.storeLocalFiles.GetValue(iterFirst, LOCAL_FILES_COLUMN_VALUE))?.FullName;


					lastDirectoryInfo = localDir.Parent;
					var newName = this.PromptForRename(localDir.Name);
					if (string.IsNullOrWhiteSpace(newName)) return;

					var from = localDir.FullName;
					var to = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(from), newName);

					Directory.Move(from, to);

					// After renaming the top folder, the chooser is pointed at the new path so
					// LocalRefresh lists it and not the old name.
					if (isRootDirectory)
						this.fcbLocalFiles.SelectFilename(to);


					LocalRefresh();
				}

				if (lastDirectoryInfo != null)
				{
					this.SelectLocalItem(lastDirectoryInfo);
				}
				else
				{
					this.SelectFirstLocalItem();
				}
			}
			catch (Exception e)
			{
				LogManager.LogSilentError(e);
			}
		}

		/// <summary>
		/// Asks once for confirmation. A file's row is removed directly and the file deleted
		/// without a full refresh; a folder is deleted recursively and the tree rebuilt. The parent
		/// folder is selected afterwards.
		/// </summary>
		private void OnMnuLocalDelete(object sender, EventArgs args)
		{
			var currentLocalItem = sender is Button ? this.GetSelectedLocalFile() : this.menuAttachLocalFile;
			DirectoryInfo lastDirectoryInfo = null;

			try
			{
				if (UIManager.ShowYesNoQuestionMessage(MsgResources.AreYouSureYouWantToDeleteTheSelectedItems) == System.Windows.Forms.DialogResult.No) return;

				if (currentLocalItem is FileInfo fileInfo)
				{
					lastDirectoryInfo = fileInfo.Directory;
					// Only the first row with this file's full name is removed, and returning true
					// ends the walk there.
					this.storeLocalFiles.Foreach(delegate(ITreeModel model, TreePath path, TreeIter iter)
					{
						var fileData = this.storeLocalFiles.GetValue(iter, LOCAL_FILES_COLUMN_VALUE);
						if (fileInfo.FullName == (fileData as FileInfo)?.FullName)
						{
							this.storeLocalFiles.Remove(ref iter);
							return true;
						}

						return false;
					});

					fileInfo.Delete();
				}

				if (currentLocalItem is DirectoryInfo dirInfo)
				{
					lastDirectoryInfo = dirInfo.Parent;
					dirInfo.Delete(true);
					LocalRefresh();
				}

				if (lastDirectoryInfo != null)
				{
					this.SelectLocalItem(lastDirectoryInfo);
				}
				else
				{
					this.SelectFirstLocalItem();
				}
			}
			catch (Exception e)
			{
				LogManager.LogSilentError(e);
			}
		}

		private void OnMnuLocalCreateFolder(object sender, EventArgs args)
		{
			LocalCreateFolder(sender);
		}

		/// <summary>
		/// Activating a tile selects its item in the local tree; only files are opened with
		/// xdg-open.
		/// </summary>
		private void OnFileEntryActivated(object sender, ChildActivatedArgs args)
		{
			if (!(args.Child is FileEntry fileEntry)) return;
			
			this.SelectLocalItem(fileEntry.File);
			var fileInfo = fileEntry.File as FileInfo;
			if( fileInfo != null) 
				Process.Start("xdg-open", QuoteArgument(fileInfo.FullName));
		}

		/// <summary>
		/// Backslashes are escaped before quotes, so the backslashes added for quotes are not
		/// doubled again. For example a"b\c becomes "a\"b\\c".
		/// </summary>
		private static string QuoteArgument(string path)
		{
			return "\"" + path.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
		}

		#region SetStates
		private void SetControlStates() { }
		#endregion

		#region ExternFile TreeView
		
		private void OnSearch(object sender, EventArgs args) => this.CbSearchClicked?.Invoke(this.txtSearch.Text);

		private void OnExternRefresh(object sender, EventArgs args) => this.ButRefreshClicked?.Invoke();

		/// <summary>
		/// The sender is the tree's selection object, which CurrentItemData maps like the tree
		/// itself.
		/// </summary>
		private void OnSelectionChanged(object sender, EventArgs args)
		{
			TreeSelectionsChanged?.Invoke(this.CurrentItemData(sender));
		}

		private void OnListDoubleClick(object sender, RowActivatedArgs args)
		{
			ListDoubleClick?.Invoke(CurrentItemData(sender));
		}

		private void OnMnuDeleteClicked(object sender, EventArgs args) => this.MnuDeleteClicked?.Invoke(this.CurrentItemData(sender));

		/// <summary>
		/// The name prompt comes first; nothing is raised if no target item resolves or the name is
		/// blank.
		/// </summary>
		private void OnMnuNewFolderClicked(object sender, EventArgs args)
		{
			var newName = this.PromptForCreate();
			var item = this.CurrentItemData(sender).FirstOrDefault();
			if (item == null || string.IsNullOrWhiteSpace(newName)) return;

			this.MnuNewFolderClicked?.Invoke(item, newName);
		}
		
		private void OnMnuRenameClicked(object sender, EventArgs args) => this.MnuRenameClicked?.Invoke(this.CurrentItemData(sender));

		private void OnMnuDownloadClicked(object sender, EventArgs args) => this.MnuDownloadClicked?.Invoke(this.CurrentItemData(sender));

		private void OnMnuOpenClicked(object sender, EventArgs args) => this.MnuOpenClicked?.Invoke(this.CurrentItemData(sender));
		
		private void OnMnuEditClicked(object sender, EventArgs args) => this.MnuEditClicked?.Invoke(this.CurrentItemData(sender));

		/// <summary>
		/// Takes the first item. The menu item is sensitive only with a non-root selection.
		/// </summary>
		private void OnMnuCopyUrlClicked(object sender, EventArgs args) => this.MnuCopyUrlClicked?.Invoke(this.CurrentItemData(sender)[0]);

		/// <summary>
		/// Stores a snapshot of the current selection; Paste later decides the destination.
		/// </summary>
		private void OnMnuCopyClicked(object sender, EventArgs args)
		{
			this.copyPasteData = new ItemTransferData()
			{
				Mode = TransferMode.Copy,
				SelectedData = this.CurrentItemData(sender)
			};
		}
		
		private void OnMnuCutClicked(object sender, EventArgs args)
		{
			this.copyPasteData = new ItemTransferData()
			{
				Mode = TransferMode.Cut,
				SelectedData = this.CurrentItemData(sender)
			};
		}

		/// <summary>
		/// Destination: a selected directory itself, a selected file's parent, or with no selection
		/// the listed folder, except that an empty folder-tree selection pastes nothing. Selecting
		/// "/a/b.txt" gives "/a".
		/// </summary>
		private void OnMnuPasteClicked(object sender, EventArgs args)
		{
			if (this.copyPasteData == null) return;

			var itemData = this.CurrentItemData(sender).FirstOrDefault();
			string parentDirectory;

			if (itemData == null)
			{
				if (this.GetSourceControlFromContextMenu(sender) == this.tvExternFolders)
					return;

				parentDirectory = this.FullListPath;
			}
			else
			{
				parentDirectory = itemData.IsDirectory ? itemData.FullPath : this.ToUnixPath(System.IO.Path.GetDirectoryName(itemData.FullPath));
			}

			if (string.IsNullOrWhiteSpace(parentDirectory)) return;

			// The destination is resolved again to the tree's ItemData, with the selected item
			// given as the id for NodeIDCheck.
			itemData = this.GetItemDataFromPath(parentDirectory, itemData);

			this.MnuPasteClicked?.Invoke(this.copyPasteData, itemData);

			// A cut is consumed by one paste; a copy stays for further pastes.
			if (this.copyPasteData.Mode == TransferMode.Cut) this.copyPasteData = null;
		}
		
		/// <summary>
		/// Row and list entry are removed only when the override confirms the cancel.
		/// </summary>
		private void OnMnuCancel(object sender, EventArgs args)
		{
			var progressItem = GetSelectedTransferProgressItem();

			if (CancelTransfer(progressItem.ID))
			{
				this.lstProgress.Remove(progressItem);

				this.storeTransfers.Foreach(delegate(ITreeModel model, TreePath currentPath, TreeIter currentIter)
				{
					if (((ItemTransferProgress)storeTransfers.GetValue(currentIter, TRANSFERS_COLUMN_VALUE)).Equals(progressItem))
					{
						this.storeTransfers.Remove(ref currentIter);
						return true;
					}

					return false;
				});
			}
		}

		/// <summary>
		/// For a download the destination is selected in the local tree by path; for an upload the
		/// subclass hook decides what to open.
		/// </summary>
		private void OnMnuOpenFileLocation(object sender, EventArgs args)
		{
			var current = GetSelectedTransferProgressItem();
			if (current.IsDownload)
				SelectLocalItem(current.DestinationPath);
			else
				OpenFileLocation(current);
		}

		private void OnMnuPause(object sender, EventArgs args)
		{
			PauseTransfer(GetSelectedTransferProgressItem());
		}

		private void OnMnuResume(object sender, EventArgs args)
		{
			ResumeTransfer(GetSelectedTransferProgressItem());
		}

		#endregion

		#region DragAndDrop

		/// <summary>
		/// Created in the constructor and also used by LoadFileEntry to make folder tiles drop
		/// targets.
		/// </summary>
		private TargetEntry owFlowBox;
		private TargetEntry wTreeModelRow;

		private TargetEntry owTreeModelRow;
		#endregion

		/// <summary>
		/// Records where the drag began and builds its payload. Local sources get Upload mode and
		/// the remote folder tree gets Download; a drag from the remote tree with nothing selected
		/// clears the payload.
		/// </summary>
		private void OnDragBegin(object sender, DragBeginArgs args)
		{
			this.senderWidgetDrag = sender as Widget;

			if (sender == this.fbFiles)
			{
				var itemData = new List<ItemData>();
				var localInfo = new List<object>();

				foreach (var fileEntry in this.fbFiles.SelectedChildren)
				{
					if (fileEntry is FileEntry fileEntryObject)
					{
						localInfo.Add(fileEntryObject.File);

						// Only files become ItemData to upload; selected folders go into LocalInfo
						// alone, which only local moves use.
						if (fileEntryObject.File is FileInfo fileInfo)
							itemData.Add(new ItemData {FullPath = fileInfo.FullName, Size = fileInfo.Length, IsDirectory = false});
					}
				}

				if (localInfo.Count > 0)
				{
					this.currentDragDropData = new ItemTransferData()
					{
						SelectedData = itemData.ToArray(),
						Mode = TransferMode.Upload,
						LocalInfo = localInfo.ToArray()
					};
				}
			}

			if (sender == this.tvLocalFiles)
			{
				var itemData = new List<ItemData>();
				var localInfo = new List<object>();

				var currentItem = this.GetCurrentLocalSelection();
				localInfo.Add(currentItem);

				if (currentItem is FileInfo fileInfo)
					itemData.Add(new ItemData {FullPath = fileInfo.FullName, Size = fileInfo.Length, IsDirectory = false});

				if (localInfo.Count > 0)
				{
					this.currentDragDropData = new ItemTransferData()
					{
						SelectedData = itemData.ToArray(),
						Mode = TransferMode.Upload,
						LocalInfo = localInfo.ToArray()
					};
				}
			}

			// The remote rows themselves are the payload, for a drop on the local side to
			// download.
			if (sender == this.tvExternFolders)
			{
				var currentItem = CurrentItemData(this.tvExternFolders);

				if (currentItem == null || currentItem.Length < 1)
				{
					this.currentDragDropData = null;
					return;
				}

				this.currentDragDropData = new ItemTransferData()
				{
					SelectedData = currentItem,
					Mode = TransferMode.Download
				};
			}
		}
		
		/// <summary>
		/// A drop on the remote file list hands the payload to DragDropCompleted only when
		/// connected and it holds items in Upload or Cut mode. A drag of local folders alone has no
		/// items and is ignored.
		/// </summary>
		private void OnDragDataReceived(object sender, DragDataReceivedArgs args)
		{
			if (sender == this.tvExternFiles)
			{
				if (!IsConnected) return;
				// Only Upload or Cut mode passes; any other mode, such as a Download payload from
				// the remote folder tree, is ignored here.
				if (this.currentDragDropData == null || this.currentDragDropData.SelectedData.IsEmpty() ||
				    this.currentDragDropData.Mode != TransferMode.Upload && this.currentDragDropData.Mode != TransferMode.Cut)
					return;

				this.DragDropCompleted?.Invoke(this.currentDragDropData);
				this.currentDragDropData = null;
			}
		}

		/// <summary>
		/// Handles drops on a folder tile, on the tile panel and on the local tree. Each first
		/// requires a connection and a payload, even for moves that stay local.
		/// </summary>
		private void OnDragDrop(object sender, DragDropArgs args)
		{
			if (sender is FileEntry fileEntry)
			{
				if (!IsConnected) return;
				if (this.currentDragDropData == null) return;

				//We are moving a file/folder in the flowbox
				if (this.senderWidgetDrag == this.fbFiles)
				{
					// A drag begun in the tile panel moves the local items into the tile's folder;
					// dropping on a file tile does nothing.
					if (fileEntry.File is DirectoryInfo directoryInfo) MoveFilesAndFoldersFromDrag(directoryInfo);
				}
				else
				{
					//We are Dragging from the TreeView to the Flowbox
					if (this.currentDragDropData.SelectedData.IsEmpty() || this.currentDragDropData.Mode != TransferMode.Download)
						return;

					// From the remote tree, each item is downloaded into the tile's folder through
					// the subclass hook.
					if (fileEntry.File is DirectoryInfo directoryInfo)
						foreach (var item in this.currentDragDropData.SelectedData)
							this.DownloadItemToDirectoryForDragDrop(item, directoryInfo.FullName);
				}

				this.currentDragDropData = null;
			}

			// DragDrop from TreeView to flowbox
			if (sender == this.fbFiles)
			{
				// A drop on the panel background downloads into the folder the tiles show.
				if (!IsConnected) return;
				if (this.currentDragDropData == null || this.currentDragDropData.SelectedData.IsEmpty() || this.currentDragDropData.Mode != TransferMode.Download)
					return;

				foreach (var item in this.currentDragDropData.SelectedData)
					this.DownloadItemToDirectoryForDragDrop(item, this.currentFlowBoxDirectoryInfo.FullName);
			}

			if (sender == this.tvLocalFiles)
			{
				if (!IsConnected) return;
				if (this.currentDragDropData == null) return;

				TreePath path;
				// The row under the pointer is the destination; below the last row, the first row
				// is used.
				this.tvLocalFiles.GetPathAtPos(args.X, args.Y, out path);
				var destIter = TreeIter.Zero;

				if (path != null)
				{
					TreeIter iter;
					if (this.storeLocalFiles.GetIter(out iter, path))
						destIter = iter; //Folder
				}
				else
				{
					TreeIter first;
					if (this.storeLocalFiles.GetIterFirst(out first))
						destIter = first;
				}

				//We are moving a file/folder in the localtreeview
				if (this.senderWidgetDrag == this.fbFiles || this.senderWidgetDrag == this.tvLocalFiles)
				{
					// A drag begun locally moves items only when the destination row is a folder.
					if (!destIter.Equals(TreeIter.Zero))
						if (this.storeLocalFiles.GetValue(destIter, LOCAL_FILES_COLUMN_VALUE) is DirectoryInfo directoryInfo)
							this.MoveFilesAndFoldersFromDrag(directoryInfo);
				}
				else
				{
					//We are Dragging from the TreeView to the LocalTreeView
					if (this.currentDragDropData.SelectedData.IsEmpty() || this.currentDragDropData.Mode != TransferMode.Download)
						return;

					// A drag from the remote tree downloads each item when the destination row is
					// a folder; a file row is ignored.
					if (!destIter.Equals(TreeIter.Zero))
						if (this.storeLocalFiles.GetValue(destIter, LOCAL_FILES_COLUMN_VALUE) is DirectoryInfo directoryInfo)
							foreach (var item in this.currentDragDropData.SelectedData)
								this.DownloadItemToDirectoryForDragDrop(item, directoryInfo.FullName);
				}

				this.currentDragDropData = null;
			}
		}
		#endregion
	}
}
