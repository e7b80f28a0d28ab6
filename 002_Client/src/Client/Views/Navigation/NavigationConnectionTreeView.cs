/*
 * Hosts the main connection tree with a data-source combo box and a repository combo box, all
 * taken from a UI definition; Autoconnect binds the builder objects and the signal handlers. The
 * constructor fills both combos from the managers and marks the entries for the current data
 * source and repository. Later picks in the combos are written back to ConnectionManager,
 * OptionManager and RepositoryManager. Tree events go to handlers that open or reconnect an entry,
 * show a session menu, or move focus to an embedded tab or the dashboard. Both combo lists are
 * rebuilt by clearing and refilling their ListStore, so callers refresh them rather than editing
 * rows.
 */
using System;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Services;
using Client.Helpers;
using Client.Menus;
using Client.Views.Controls;
using Gdk;
using Gtk;
using Pango;
using Action = System.Action;
using Connection = Daldevel.RemoteDesktopManager.Business.Connection;

namespace Client.Views.Navigation
{
	public class NavigationConnectionTreeView : Box
	{
		/// <summary>
		/// Column indexes into the combo models follow the AppendValues order used when filling:
		/// column 0 holds the icon, 1 the display name and 2 the object itself.
		/// </summary>
		private const int DATASOURCE_COLUMN_NAME = 1;

		private const int DATASOURCE_LIST_COLUMN_DATASOURCE = 2;

		private const int REPO_LIST_COLUMN_NAME = 1;

		private const int REPO_LIST_COLUMN_OBJECT = 2;

		[Builder.Object]
		private readonly ComboBox dataSourceList;

		[Builder.Object]
		private readonly Box repositoryContainer;

		[Builder.Object]
		private readonly ComboBox repositoryList;

		/// <summary>
		/// Last repository picked in the combo. OnRepositorySearch passes it to the chooser and
		/// compares IDs against it. Only OnRepositoryChanged sets it.
		/// </summary>
		private RepositoryEntity currentRepository;

		public ConnectionTreeView ConnectionTree { get; }

		public NavigationConnectionTreeView()
			: this(BuilderHelper.CreateBuilder("/opt/daldevel/daldevel/Linux/RemoteDesktopManager/Core/Client/Views/Navigation/NavigationConnectionTreeView.cs"))
		{
		}

		private NavigationConnectionTreeView(Builder builder)
			: base(builder.GetRawOwnedObject("MainView"))
		{
			// Autoconnect must run first because it fills the [Builder.Object] fields that the
			// rest of the constructor reads.
			builder.Autoconnect(this);
			BuilderHelper.Translate(this);
			ConnectionTree = new ConnectionTreeView(builder.GetRawOwnedObject("connectionTree"));
			ConnectionTree.OnDoubleClick += OnDoubleClick;
			ConnectionTree.OnRightClick += OnRightClick;
			ConnectionTree.OnSelectionChange += OnSelectionChange;
			// Drag and drop is enabled only when all four of these settings allow it.
			if (!OptionManager.Options.DisableDragAndDrop && SecurityManager.CustomSecurity.AllowDragAndDrop && !ConnectionManager.DataSourceSettings.DisableDragAndDrop && !PolicyManager.Policy.DisableDragAndDrop)
			{
				ConnectionTree.EnableDragDrop();
			}
			// Filling the combos here calls SetActiveIter for the current entries, so the combos'
			// changed handlers may already run during construction.
			RefreshDataSources();
			RefreshRepositories();
			// If the second cell is a text renderer, long names are cut with an ellipsis at the
			// end rather than widening the combo.
			CellRendererText repositoryNameRenderer = repositoryList.Cells[1] as CellRendererText;
			if (repositoryNameRenderer != null)
			{
				repositoryNameRenderer.Ellipsize = EllipsizeMode.End;
			}
			CellRendererText dataSourceNameRenderer = dataSourceList.Cells[1] as CellRendererText;
			if (dataSourceNameRenderer != null)
			{
				dataSourceNameRenderer.Ellipsize = EllipsizeMode.End;
			}
		}

		public void ChangeDatasource()
		{
			// Scans the rows for the one whose data source ID equals the current ConnectionManager
			// data source; returning true stops the Foreach. If no row matches, selectedEntry is
			// still TreeIter.Zero when it is made active.
			TreeIter selectedEntry = TreeIter.Zero;
			Guid connId = ConnectionManager.DataSource.ID;
			((ListStore)dataSourceList.Model).Foreach(delegate(ITreeModel model, TreePath treePath, TreeIter iter)
			{
				BaseConnectionDataSource baseConnectionDataSource = (BaseConnectionDataSource)dataSourceList.Model.GetValue(iter, DATASOURCE_LIST_COLUMN_DATASOURCE);
				if (connId != baseConnectionDataSource.ID)
				{
					return false;
				}
				selectedEntry = iter;
				return true;
			});
			dataSourceList.SetActiveIter(selectedEntry);
		}

		public void RefreshDataSources()
		{
			ListStore listStore = dataSourceList.Model as ListStore;
			// Clear, then refill. If the model is not a ListStore, nothing is appended and each
			// iter falls back to TreeIter.Zero.
			listStore?.Clear();
			foreach (BaseConnectionDataSource dataSource in DataSourceManager.DataSources)
			{
				TreeIter treeIter = listStore?.AppendValues(dataSource.ImageSmall.ToPixbuf(), dataSource.Name, dataSource) ?? TreeIter.Zero;
				// The current data source is made active while filling. For example, with three
				// sources where the second is current, the combo ends on the second row.
				if (dataSource.ID == ConnectionManager.DataSource.ID)
				{
					dataSourceList.SetActiveIter(treeIter);
				}
			}
		}

		public void RefreshRepositories(bool reload = false)
		{
			if (reload)
			{
				// With reload set, RepositoryManager.Refresh(true) runs before the lists are read,
				// so the combo shows the reloaded repositories.
				RepositoryManager.Refresh(true);
			}
			RepositoryEntity repository = RepositoryManager.Repository;
			// The repository combo is shown only when repositories and switching are supported,
			// more than one repository exists and the location is not Remote. With exactly one
			// repository it stays hidden and its list is not rebuilt.
			bool visible = RepositoryManager.IsSupported && RepositoryManager.RepositorySwitchSupported && RepositoryManager.Repositories.Length > 1 && OptionManager.Options.RepositoryLocation != RepositoryLocation.Remote;
			repositoryContainer.Visible = visible;
			if (visible)
			{
				ListStore listStore = repositoryList.Model as ListStore;
				listStore?.Clear();
				Pixbuf pixbuf = ImageResources.RibbonRepositorySmall.ToPixbuf();
				RepositoryEntity[] repositories = RepositoryManager.Repositories;
				foreach (RepositoryEntity repositoryEntity in repositories)
				{
					TreeIter treeIter = listStore?.AppendValues(pixbuf, repositoryEntity.Name, repositoryEntity) ?? TreeIter.Zero;
					if (repositoryEntity.ID == repository.ID)
					{
						repositoryList.SetActiveIter(treeIter);
					}
				}
			}
		}

		private void OnDataSources(object sender, EventArgs args)
		{
			ActionManager.EditDataSource();
		}

		private void OnDataSourceChanged(object sender, EventArgs args)
		{
			TreeIter iter;
			// The signal is ignored when no row is active or while
			// DataSourceManager.DisableDataSourceChanged is set.
			if (!dataSourceList.GetActiveIter(out iter) || DataSourceManager.DisableDataSourceChanged)
			{
				return;
			}
			ListStore listStore = (ListStore)dataSourceList.Model;
			BaseConnectionDataSource baseConnectionDataSource = (BaseConnectionDataSource)listStore.GetValue(iter, DATASOURCE_LIST_COLUMN_DATASOURCE);
			// The loaded data source is cleared before the new one is assigned.
			ConnectionManager.ClearLoadedDataSource();
			ConnectionManager.DataSource = baseConnectionDataSource;
			// With ReOpenLastDatasource on, the chosen source becomes the default and the options
			// are saved at once.
			if (OptionManager.Options.ReOpenLastDatasource)
			{
				OptionManager.SetDataSourceToDefault(baseConnectionDataSource.ID);
				OptionManager.SaveOptions();
			}
			// When ready but offline, the row's name column is rewritten to show the localized
			// offline label in parentheses after the source name.
			if (ConnectionManager.IsReady && OfflineManager.IsOffline)
			{
				listStore.SetValue(iter, DATASOURCE_COLUMN_NAME, baseConnectionDataSource.Name + " (" + Daldevel.RemoteDesktopManager.Properties.UIResources.lblOffline + ")");
			}
		}

		private void OnDoubleClick(IConnectionSource source)
		{
			Connection currentConnection = source.CurrentConnection;
			// Entries that are already open are not opened a second time; with the option set,
			// they reconnect.
			if (currentConnection != null && !OpenedConnectionManager.IsOpened(currentConnection, false))
			{
				ActionManager.OpenConnection(currentConnection);
			}
			else if (currentConnection != null && OptionManager.Options.ReconnectOnDoubleClick && ConnectionManager.CanCloseConnection(currentConnection))
			{
				ActionManager.Reconnect(currentConnection);
			}
		}

		private void OnRepositoryChanged(object sender, EventArgs args)
		{
			TreeIter iter;
			if (!repositoryList.GetActiveIter(out iter))
			{
				return;
			}
			RepositoryEntity repositoryEntity = (RepositoryEntity)((ListStore)repositoryList.Model).GetValue(iter, REPO_LIST_COLUMN_OBJECT);
			// A row without an object leaves the current repository unchanged.
			if (repositoryEntity != null)
			{
				currentRepository = repositoryEntity;
				RepositoryManager.ChangeRepository(repositoryEntity.ID);
			}
		}

		private void OnRepositoryRefresh(object sender, EventArgs args)
		{
			RefreshRepositories(reload: true);
		}

		private void OnRepositorySearch(object sender, EventArgs args)
		{
			// The chooser starts from currentRepository. A different pick is applied only by
			// making its combo row active, so the actual switch is left to the combo's change
			// handling.
			RepositoryEntity repository = ActionManager.SelectRepository(currentRepository);
			if (repository != null && repository.ID != currentRepository.ID)
			{
				repositoryList.Model.Foreach(delegate(ITreeModel model, TreePath path, TreeIter iter)
				{
					if (((RepositoryEntity)repositoryList.Model.GetValue(iter, REPO_LIST_COLUMN_OBJECT)).ID == repository.ID)
					{
						repositoryList.SetActiveIter(iter);
						return true;
					}
					return false;
				});
			}
		}

		private void OnRightClick(IConnectionSource source)
		{
			// A right-click shows the shared session menu for the tree's current source.
			new SessionMenu(source).Popup();
		}

		private void OnSelectionChange(IConnectionSource source)
		{
			// Embedded views are notified first on every selection change. If the entry's tab is
			// already focused, handling stops. If the entry cannot be focused, the dashboard gets
			// focus instead, but only when an entry is selected and AutoFocusDashboard is on.
			EmbeddedViewManager.ConnectionDidChange(source);
			Connection currentConnection = source.CurrentConnection;
			if (EmbeddedViewManager.IsConnectionFocused(currentConnection))
			{
				return;
			}
			if (!ConnectionManager.CanFocusConnection(currentConnection))
			{
				if (currentConnection != null && OptionManager.Options.AutoFocusDashboard)
				{
					EmbeddedViewManager.FocusDashboard();
				}
			}
			else if (OptionManager.Options.AutoFocusTabOnItemSelect)
			{
				// Focusing is queued through ThreadManager.Push, with 100 as the second argument,
				// rather than done inside the selection event.
				ThreadManager.Push(delegate
				{
					ConnectionManager.FocusConnection(currentConnection);
				}, 100);
			}
		}
	}
}
