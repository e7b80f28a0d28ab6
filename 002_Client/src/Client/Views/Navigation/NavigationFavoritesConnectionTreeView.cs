/*
 * Shows favorite connections in a tree that can also hold custom folders; the folders are kept by
 * a FavoriteCustomFolderManager that this view shares with the tree. LoadFavoriteConnections
 * rebuilds the tree from FavoriteManager and restores the previous selection, or falls back to the
 * first row. Folder creation and deletion go through the folder manager and then reload the tree.
 * Selection changes decide which folder buttons appear, depending on whether the selected row is
 * the first row or a custom folder, and may move focus to the entry's tab.
 */
using System;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Client.Helpers;
using Client.Menus;
using Client.Views.Controls;
using Client.Windows;
using Gtk;
using Action = System.Action;
using Connection = Daldevel.RemoteDesktopManager.Business.Connection;

namespace Client.Views.Navigation
{
	public class NavigationFavoritesConnectionTreeView : Box
	{
		/// <summary>
		/// Column 1 holds the row's name and column 2 its object, which is an
		/// ICustomConnectionFolder for folder rows.
		/// </summary>
		private const int CONNECTIONSTORE_COLUMN_NAME = 1;

		private const int CONNECTIONSTORE_COLUMN_VALUE = 2;

		/// <summary>
		/// The tree is given this same instance as its CustomFolderManager, so folders added or
		/// deleted here appear after the next reload.
		/// </summary>
		private readonly FavoriteCustomFolderManager favoriteCustomFolderManager = new FavoriteCustomFolderManager();

		[Builder.Object]
		private readonly TreeStore connectionsStore;

		[Builder.Object]
		private readonly Box repositoryContainer;

		[Builder.Object]
		private readonly Button butNewFolder;

		[Builder.Object]
		private readonly Button butDeleteFolder;

		[Builder.Object]
		private readonly CheckMenuItem mnuApplyFilter;

		[Builder.Object]
		private readonly CheckMenuItem mnuShowSubConnections;

		[Builder.Object]
		private readonly Menu mnuSubmenu;

		public ConnectionTreeView ConnectionTree { get; }

		public string CurrentCustomFolder
		{
			get
			{
				// Only the first selected row counts. The result is empty when nothing is selected
				// or the first row is selected, and null when the selected row holds no
				// ICustomConnectionFolder.
				TreePath[] selectedPaths = ConnectionTree.Selection.GetSelectedRows(out ITreeModel model);
				model.GetIterFirst(out var firstIter);
				if (selectedPaths.Length != 0 && model.GetIter(out var selectedIter, selectedPaths[0]) && !firstIter.Equals(selectedIter))
				{
					return (model.GetValue(selectedIter, CONNECTIONSTORE_COLUMN_VALUE) as ICustomConnectionFolder)?.Name;
				}
				return string.Empty;
			}
		}

		public NavigationFavoritesConnectionTreeView()
			: this(BuilderHelper.CreateBuilder("/opt/daldevel/daldevel/Linux/RemoteDesktopManager/Core/Client/Views/Navigation/NavigationFavoritesConnectionTreeView.cs"))
		{
		}

		private NavigationFavoritesConnectionTreeView(Builder builder)
			: base(builder.GetRawOwnedObject("MainView"))
		{
			builder.Autoconnect(this);
			BuilderHelper.Translate(this);
			BuilderHelper.Translate(mnuSubmenu);
			ConnectionTree = new ConnectionTreeView(builder.GetRawOwnedObject("connectionTree"))
			{
				ViewMode = ConnectionViewMode.Favorite,
				CustomFolderManager = favoriteCustomFolderManager
			};
			ConnectionTree.OnDoubleClick += OnDoubleClick;
			ConnectionTree.OnRightClick += OnRightClick;
			ConnectionTree.OnSelectionChange += OnSelectionChange;
			mnuShowSubConnections.Active = OptionManager.Options.FavoriteShowSubConnections;
			// ShowAll makes every child visible, so the delete button is hidden again right after
			// it, until a selection shows it.
			ShowAll();
			butDeleteFolder.Visible = false;
		}

		public void LoadFavoriteConnections()
		{
			ConnectionTree.ShowAll();
			// The filter and sub-connection settings are read from the menu items on each load, so
			// toggling them takes effect at the next reload.
			ConnectionTree.UseOptionFilter = mnuApplyFilter.Active;
			ConnectionTree.IgnoreSubConnection = !mnuShowSubConnections.Active;
			Connection[] favorites = FavoriteManager.GetFavorites(FavoriteView.All);
			foreach (Connection connection in favorites)
			{
				connection.ResetNameFormatted();
			}
			// The selection is captured before LoadConnectionList replaces the rows and is
			// reselected afterwards. When nothing was selected, the first row is selected instead.
			Connection currentConnection = ConnectionTree.CurrentConnection;
			ConnectionTree.LoadConnectionList(FavoriteManager.GetFavorites(FavoriteView.All));
			if (currentConnection == null)
			{
				if (ConnectionTree.Model.GetIterFirst(out var iter))
				{
					ConnectionTree.Selection.SelectIter(iter);
				}
			}
			else
			{
				ConnectionTree.SelectConnection(currentConnection);
			}
		}

		private void OnShowSubConnections(object sender, EventArgs args)
		{
			OptionManager.Options.FavoriteShowSubConnections = mnuShowSubConnections.Active;
			OptionManager.SaveAllOptions();
		}

		private void OnApplyFilter(object sender, EventArgs args)
		{
			OptionManager.Options.FavoriteShowSubConnections = mnuShowSubConnections.Active;
			OptionManager.SaveAllOptions();
		}

		private void OnDoubleClick(IConnectionSource source)
		{
			Connection currentConnection = source.CurrentConnection;
			if (currentConnection != null && !OpenedConnectionManager.IsOpened(currentConnection, false))
			{
				ActionManager.OpenConnection(currentConnection);
			}
		}

		private void OnNewFolder(object sender, EventArgs args)
		{
			string currentCustomFolder = CurrentCustomFolder;
			NewFavoriteFolderWindow newFavoriteFolderWindow = new NewFavoriteFolderWindow(currentCustomFolder);
			// -5 is GTK's ResponseType.Ok, so the folder is added only when the dialog is
			// confirmed.
			if (newFavoriteFolderWindow.Run() == -5)
			{
				// The new folder goes under the folder that was selected when the button was
				// pressed, captured before the reload could change the selection.
				favoriteCustomFolderManager.AddFolder(currentCustomFolder, newFavoriteFolderWindow.Folder);
				LoadFavoriteConnections();
				TreePath[] selectedRows = ConnectionTree.Selection.GetSelectedRows();
				// If the reload left no selection or left the first row (path "0") selected, the
				// selection is put back. With no parent folder the first row is chosen; otherwise
				// it is the first row whose name equals the parent folder's name.
				if (selectedRows.Length == 0 || selectedRows[0].ToString().Equals("0"))
				{
					ConnectionTree.Model.Foreach(delegate(ITreeModel model, TreePath path, TreeIter iter)
					{
						if (string.IsNullOrEmpty(currentCustomFolder))
						{
							ConnectionTree.Selection.UnselectAll();
							ConnectionTree.Selection.SelectPath(TreePath.NewFirst());
							return true;
						}
						if ((model.GetValue(iter, CONNECTIONSTORE_COLUMN_NAME) as string) == currentCustomFolder)
						{
							ConnectionTree.Selection.UnselectAll();
							ConnectionTree.Selection.SelectIter(iter);
							return true;
						}
						return false;
					});
				}
			}
			// The dialog is destroyed whether or not it was confirmed.
			newFavoriteFolderWindow.Destroy();
		}

		private void OnDeleteFolder(object sender, EventArgs args)
		{
			// Deletes the folder named by the current selection, then reloads the tree.
			favoriteCustomFolderManager.DeleteFolder(CurrentCustomFolder);
			LoadFavoriteConnections();
		}

		private void OnRightClick(IConnectionSource source)
		{
			new SessionMenu(source).Popup();
		}

		private void OnSelectionChange(IConnectionSource source)
		{
			// Both buttons start hidden. Then, for each selected row, delete shows only for a
			// folder without children, and new folder shows for the first row or any folder. With
			// several rows selected, the last row decides.
			butDeleteFolder.Visible = false;
			butNewFolder.Visible = false;
			ConnectionTree.Model.GetIterFirst(out var iter);
			ConnectionTree.Selection.SelectedForeach(delegate(ITreeModel model, TreePath path, TreeIter treeIter)
			{
				ICustomConnectionFolder customConnectionFolder = model.GetValue(treeIter, CONNECTIONSTORE_COLUMN_VALUE) as ICustomConnectionFolder;
				butDeleteFolder.Visible = customConnectionFolder != null && !ConnectionTree.Model.IterHasChild(treeIter);
				butNewFolder.Visible = iter.Equals(treeIter) || customConnectionFolder != null;
			});
			EmbeddedViewManager.ConnectionDidChange(source);
			// Unlike the main tree there is no dashboard fallback here. Focusing happens only with
			// AutoFocusTabOnItemSelect on and when the entry is not already focused.
			if (!OptionManager.Options.AutoFocusTabOnItemSelect)
			{
				return;
			}
			Connection currentConnection = source.CurrentConnection;
			if (!EmbeddedViewManager.IsConnectionFocused(currentConnection) && ConnectionManager.CanFocusConnection(currentConnection))
			{
				ThreadManager.Push(delegate
				{
					ConnectionManager.FocusConnection(currentConnection);
				}, 100);
			}
		}
	}
}
