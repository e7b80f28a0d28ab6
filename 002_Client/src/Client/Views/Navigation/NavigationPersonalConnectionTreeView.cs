/*
 * Shows the user's personal connections in a tree whose events match the main tree. A double-click
 * opens an entry that is not yet open, a right-click shows the session menu, and a selection
 * change updates the embedded views and focus. LoadPersonalConnections refreshes
 * PrivateConnectionManager before loading its connections, so the tree shows the latest list.
 */
using System;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Client.Helpers;
using Client.Menus;
using Client.Views.Controls;
using Gtk;
using Action = System.Action;
using Connection = Daldevel.RemoteDesktopManager.Business.Connection;

namespace Client.Views.Navigation
{
	public class NavigationPersonalConnectionTreeView : Box
	{
		public ConnectionTreeView ConnectionTree { get; }

		public NavigationPersonalConnectionTreeView()
			: this(BuilderHelper.CreateBuilder("/opt/daldevel/daldevel/Linux/RemoteDesktopManager/Core/Client/Views/Navigation/NavigationPersonalConnectionTreeView.cs"))
		{
		}

		private NavigationPersonalConnectionTreeView(Builder builder)
			: base(builder.GetRawOwnedObject("MainView"))
		{
			builder.Autoconnect(this);
			BuilderHelper.Translate(this);
			// The tree is created in Personal view mode before its events are hooked up.
			ConnectionTree = new ConnectionTreeView(builder.GetRawOwnedObject("connectionTree"))
			{
				ViewMode = ConnectionViewMode.Personal
			};
			ConnectionTree.OnDoubleClick += OnDoubleClick;
			ConnectionTree.OnRightClick += OnRightClick;
			ConnectionTree.OnSelectionChange += OnSelectionChange;
			// Drag and drop is enabled only when all four of these settings allow it.
			if (!OptionManager.Options.DisableDragAndDrop && SecurityManager.CustomSecurity.AllowDragAndDrop && !ConnectionManager.DataSourceSettings.DisableDragAndDrop && !PolicyManager.Policy.DisableDragAndDrop)
			{
				ConnectionTree.EnableDragDrop();
			}
		}

		public void LoadPersonalConnections()
		{
			PrivateConnectionManager.Refresh(null);
			ConnectionTree.LoadConnectionList(PrivateConnectionManager.Connections);
		}

		private void OnDoubleClick(IConnectionSource source)
		{
			Connection currentConnection = source.CurrentConnection;
			// An entry that is already open is left alone; unlike the main tree, there is no
			// reconnect option here.
			if (currentConnection != null && !OpenedConnectionManager.IsOpened(currentConnection, false))
			{
				ActionManager.OpenConnection(currentConnection);
			}
		}

		private void OnRightClick(IConnectionSource source)
		{
			new SessionMenu(source).Popup();
		}

		private void OnSelectionChange(IConnectionSource source)
		{
			EmbeddedViewManager.ConnectionDidChange(source);
			Connection currentConnection = source.CurrentConnection;
			// An entry that is already focused ends handling here. An entry that cannot be focused
			// sends focus to the dashboard instead, when one is selected and AutoFocusDashboard is
			// on.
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
				// Focus is queued through ThreadManager.Push, with 100 as the second argument,
				// rather than done during the selection event.
				ThreadManager.Push(delegate
				{
					ConnectionManager.FocusConnection(currentConnection);
				}, 100);
			}
		}
	}
}
