/*
 * Lists the sessions that OpenedConnectionManager reports as open, one row per session with icon,
 * title, start time and the session object. The source combo offers the OpenedConnectionSource
 * values with Local selected, and only Local triggers a reload. A right-click opens a session menu
 * whose Refresh callback reloads the list. A System.Timers timer, off until AutoRefresh is set,
 * reloads through ThreadManager while the UI is in Wayk view mode.
 */
using System;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Services;
using Client.Helpers;
using Client.Menus;
using Gdk;
using Gtk;
using Action = System.Action;
using Timer = System.Timers.Timer;

namespace Client.Views.Navigation
{
	public partial class NavigationOpenedSessionsView : Box
	{
		/// <summary>
		/// Column 5 of the session list holds the OpenedConnection, and column 1 of the source
		/// combo holds the enum value.
		/// </summary>
		private const int LIST_COLUMN_CONNECTION = 5;

		private const int CB_COLUMN_VALUE = 1;

		[Builder.Object]
		private readonly ComboBox cbConnectionSource;

		[Builder.Object]
		private readonly TreeView connectionList;

		private readonly Timer tmRefresh;

		/// <summary>
		/// Setting the property stops the timer and reapplies the interval from the options, so a
		/// changed interval takes effect the next time this is set.
		/// </summary>
		public bool AutoRefresh
		{
			get
			{
				return tmRefresh.Enabled;
			}
			set
			{
				tmRefresh.Stop();
				tmRefresh.Enabled = value;
				tmRefresh.Interval = OptionManager.Options.OpenedConnectionAutoRefreshInterval;
			}
		}

		public NavigationOpenedSessionsView()
			: this(BuilderHelper.CreateBuilder("/opt/daldevel/daldevel/Linux/RemoteDesktopManager/Core/Client/Views/Navigation/NavigationOpenedSessionsView.cs"))
		{
		}

		/// <summary>
		/// Starts on the local sessions; the refresh timer runs once AutoRefresh is set.
		/// </summary>
		private NavigationOpenedSessionsView(Builder builder) : base(builder.GetRawOwnedObject("MainView"))
		{
			builder.Autoconnect(this);
			BuilderHelper.Translate(this);

			// The timer is created disabled. Its Elapsed event is raised on a thread-pool thread,
			// not on the GTK thread.
			tmRefresh = new Timer(OptionManager.Options.OpenedConnectionAutoRefreshInterval) { Enabled = false };
			tmRefresh.Elapsed += tmRefresh_Tick;

			EnumHelper.PopulateLocalized<OpenedConnectionSource>(cbConnectionSource, value => value == OpenedConnectionSource.Local);
			LoadLocalOpenedConnections();
		}

		public void RefreshOpenedSessions()
		{
			LoadLocalOpenedConnections();
		}

		/// <summary>
		/// Returns null when no row is selected, and that null is passed on to the session menu.
		/// </summary>
		private OpenedConnection GetCurrentConnection()
		{
			ITreeModel model;
			TreeIter iter;
			if (!connectionList.Selection.GetSelected(out model, out iter))
			{
				return null;
			}
			return (OpenedConnection)model.GetValue(iter, LIST_COLUMN_CONNECTION);
		}

		private void LoadLocalOpenedConnections()
		{
			ListStore listStore = connectionList.Model as ListStore;
			if (listStore == null)
			{
				return;
			}
			// The list is rebuilt from scratch on each call.
			listStore.Clear();
			OpenedConnection[] openedConnections = OpenedConnectionManager.OpenedConnections;
			foreach (OpenedConnection openedConnection in openedConnections)
			{
				// The entry is the one its tab holds, so a quick-connect session, which no data source
				// has, is listed too.
				Connection connection = ((OpenedConnectionEmbedded)openedConnection).EmbeddedContainer.Connection;
				// The start time is formatted with the invariant culture, so the text does not
				// depend on the user's locale.
				listStore.AppendValues(connection.LargeImage.ToPixbuf(), openedConnection.Title, openedConnection.StartTime.ToString(System.Globalization.CultureInfo.InvariantCulture), ImageResources.StatusEmbeddedSmall.ToPixbuf(), 10, openedConnection);
			}
		}

		private void OnButtonReleased(object sender, ButtonReleaseEventArgs arg)
		{
			// Button 3 is the right mouse button.
			if (arg.Event.Button == 3)
			{
				new OpenedSessionMenu(GetCurrentConnection())
				{
					Refresh = OnRefresh
				}.Popup();
			}
		}

		private void OnRefresh()
		{
			RefreshOpenedSessions();
		}

		private void OnSourceChanged(object sender, EventArgs args)
		{
			TreeIter iter;
			if (cbConnectionSource.GetActiveIter(out iter) && (OpenedConnectionSource)cbConnectionSource.Model.GetValue(iter, CB_COLUMN_VALUE) == OpenedConnectionSource.Local)
			{
				LoadLocalOpenedConnections();
			}
		}

		private void tmRefresh_Tick(object sender, EventArgs e)
		{
			// The refresh happens only in Wayk view mode. The timer is disabled while the refresh
			// is dispatched through ThreadManager.Invoke and enabled again afterwards.
			if (UIManager.ViewMode == ViewMode.Wayk)
			{
				tmRefresh.Enabled = false;
				ThreadManager.Invoke(new Action(RefreshOpenedSessions), false, false);
				tmRefresh.Enabled = true;
			}
		}
	}
}
