/*
 * Edits the general settings of a data entry: its name, folder, display mode and display monitor.
 * The constructor fills the combos from the connection cache and the connection's type infos, and
 * selects the current values. Save checks these values and writes them back to the connection in
 * place, returning false when a check fails. OnBrowseFolder lets a group be picked in a
 * SelectGroupWindow, and OnDisplayModeChanged enables the monitor choice only for non-default
 * modes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Client.Helpers;
using Client.Views.Controls;
using Client.Windows.Select;
using Core.Graphics;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;
using Daldevel.Utils;
using Gtk;
using Image = Gtk.Image;

namespace Client.Views.Connections.DataEntrySettings
{
	public class DataEntryGeneralSettingsView : BaseConnectionSettingsView
	{
		#region Fields

		[Builder.Object] private readonly ComboBox cbFolderList;
		[Builder.Object] private readonly ComboBox cbDisplayMode;
		[Builder.Object] private readonly ComboBox cbDisplayMonitor;
		[Builder.Object] private readonly ListStore folderStore;
		[Builder.Object] private readonly ListStore displayStore;
		[Builder.Object] private readonly ListStore monitorStore;
		[Builder.Object] private readonly Entry txtName;
		[Builder.Object] private readonly Image imgConnectionImage;
		/// <summary>
		/// These are column indexes in the list stores: text is at 0, and in the display and
		/// monitor stores the enum value is at 1.
		/// </summary>
		private const int COLUMN_TEXT = 0;
		private const int COLUMN_ENUM = 1;

		private Connection Connection { get; }

		#endregion

		public DataEntryGeneralSettingsView(Connection connection, string selectedGroup = null) : this(connection, BuilderHelper.CreateBuilder("/opt/daldevel/daldevel/Linux/RemoteDesktopManager/Core/Client/Views/Connections/DataEntrySettings/DataEntryGeneralSettingsView.cs"), selectedGroup) { }
		private DataEntryGeneralSettingsView(Connection connection, Builder builder, string selectedGroup = null) : base(builder.GetRawOwnedObject("MainWidget"))
		{
			builder.Autoconnect(this);
			BuilderHelper.Translate(this);

			Connection = connection;
			imgConnectionImage.Pixbuf = connection.LargeImage.ToPixbuf();
			txtName.Text = connection.Name;

			LoadGroups(connection, selectedGroup);

			FillDisplayMode();

			EnumHelper.PopulateLocalized(cbDisplayMonitor, (DisplayMonitor value) => value == this.Connection.DisplayMonitor);
		}

		public override bool Save()
		{
			// Encrypt is set before any check, so it stays true even when Save returns false.
			this.Connection.Encrypt = true;

			if (string.IsNullOrEmpty(txtName.Text))
			{
				UIManager.ShowErrorMessage(MsgResources.TheDataEntryNameIsRequired);
				return false;
			}

			this.Connection.Name = txtName.Text;

			// Each combo needs an active row. A missing one returns false, but the fields written
			// before it have already been changed.
			if (!cbDisplayMode.GetActiveIter(out var iterDisplayMode)) return false;
			this.Connection.DisplayMode = (ConnectionDisplayMode)displayStore.GetValue(iterDisplayMode, COLUMN_ENUM);

			if (!cbDisplayMonitor.GetActiveIter(out var iterMonitor)) return false;
			this.Connection.DisplayMonitor = (DisplayMonitor)monitorStore.GetValue(iterMonitor, COLUMN_ENUM);

			if (!cbFolderList.GetActiveIter(out var iterGroup)) return false;
			var group = cbFolderList.Model.GetValue(iterGroup, COLUMN_TEXT) as string;
			// An empty string is the root level, the row that LoadGroups appends last.
			this.Connection.Group = group == string.Empty ? string.Empty : group;

			return true;
		}

		/// <summary>
		/// There are two cases. With no preset group, or for an entry that already has a name,
		/// every group that allows new entries is listed. A new unnamed entry given a preset group
		/// gets only that group, and the combo is locked.
		/// </summary>
		private void LoadGroups(Connection connection, string selectedGroup)
		{
			if (selectedGroup == null || connection.Name != string.Empty)
			{
				// The private vault's cache is used while it is current; otherwise the current UI
				// engine's cache is used.
				var connections = PrivateConnectionManager.IsCurrent
					? EngineCurrencyManager.PrivateVaultEngine.ConnectionsCache
					: EngineCurrencyManager.CurrentUIEngine.ConnectionsCache;
                var availableConnections = new List<Connection>();
                foreach (var conn in connections)
                {
                    if (!conn.GroupDetails.AllowAddEntryInGroup)
                        continue;

                    availableConnections.Add(conn);
                }

				var groups = availableConnections.Select(conn => conn.Group).Distinct().ToArray();
				foreach (var group in groups)
				{
					// Groups whose path ends with this entry's name are skipped. With an empty
					// name, no group is skipped.
					if(!string.IsNullOrEmpty(connection.Name) && group.EndsWith(connection.Name)) continue;
					var iter = folderStore.AppendValues(group);
					// Rows are selected by selectedGroup. If it matches none and the connection's
					// group is not empty, no row is active and Save returns false until a folder
					// is picked.
					if (group == selectedGroup)
						cbFolderList.SetActiveIter(iter);
				}

				var iterRoot = folderStore.AppendValues(string.Empty);
				if (connection.Group == string.Empty)
					cbFolderList.SetActiveIter(iterRoot);
			}
			else
			{
				cbFolderList.SetActiveIter(folderStore.AppendValues(selectedGroup));
				cbFolderList.Sensitive = false;
			}
		}

		/// <summary>
		/// Offers Default, Embedded and External minus the ignored modes. Tab and Embedded are
		/// always ignored, and External is kept only if at least one of the entry's types supports
		/// it, so an entry with no such type is left with Default alone.
		/// </summary>
		private void FillDisplayMode()
		{
			var ignoredModes = new List<ConnectionDisplayMode>
			{
				ConnectionDisplayMode.Tab,
				ConnectionDisplayMode.Embedded
			};

			var supportExternalView = false;
			foreach (var typeInfo in Connection.DataEntry.ConnectionTypeInfos)
			{
				var type = DataEntryConnectionTypeManager.Find(typeInfo.DataEntryConnectionType, typeInfo.SubConnectionType);
				if (!type.SupportExternal) continue;
				supportExternalView = true;
				break;
			}

			if (!supportExternalView) ignoredModes.Add(ConnectionDisplayMode.External);

			// The open path tells Embedded and External apart and opens any other mode embedded.
			EnumHelper.PopulateLocalizedFromList(
					cbDisplayMode,
					new[] { ConnectionDisplayMode.Default, ConnectionDisplayMode.Embedded, ConnectionDisplayMode.External },
					(ConnectionDisplayMode value) => value == Connection.DisplayMode,
					ignoredModes.ToArray()
			);
		}

		/// <summary>
		/// Opens the group picker on the current folder and, on OK, selects the matching folder
		/// row.
		/// </summary>
		private void OnBrowseFolder(object sender, EventArgs args)
		{
			var frm = new SelectGroupWindow();
			var availableConnections = PrivateConnectionManager.IsCurrent
				? PrivateConnectionManager.Connections
				: ConnectionManager.Connections;

			// Without an active folder row, the handler returns before the picker is shown.
			if (!cbFolderList.GetActiveIter(out var iterGroup)) return;
			var group = folderStore.GetValue(iterGroup, COLUMN_TEXT) as string;

			// With virtual groups allowed, the picker gets every connection; otherwise it gets the
			// groups that GroupConnectionManager reports as available for this entry.
			frm.LoadConnectionList(group, ConnectionManager.DataSourceSettings.AllowVirtualGroups ? availableConnections : GroupConnectionManager.GetAvailableGroups(availableConnections, Connection), true, false, true);
			try
			{
				if (frm.Run() != (int)ResponseType.Ok) return;
				group = GroupConnectionTypeManager.SanitizeGroup(frm.CurrentGroup);
			}
			finally
			{
				// The window is destroyed on every path, including cancel.
				frm.Destroy();
			}

			// When department filters are set, empty segments of the ';'-separated group path are
			// dropped and the remaining parts are joined again with ';'.
			if (!ArrayUtils.IsNullOrEmpty(ConnectionManager.DataSource.Filters.Departments))
			{
				var arr = group.Split(';');
				group = ExtensionUtils.Aggregate(arr.Where(g => !string.IsNullOrEmpty(g)), (p, n) => p + ";" + n, string.Empty);
			}

			// Selects the first row whose text equals the chosen group; if none matches, the
			// previous selection stays.
			folderStore.Foreach((model, path, iter) =>
			{
				if (!(model.GetValue(iter, COLUMN_TEXT) is string s) || !s.Equals(group)) return false;
				cbFolderList.SetActiveIter(iter);
				return true;
			});
		}

		private void OnDisplayModeChanged(object sender, EventArgs args)
		{
			if (!cbDisplayMode.GetActiveIter(out var iterDisplay)) return;

			// The monitor choice is enabled only when the selected display mode is not Default.
			cbDisplayMonitor.Sensitive = (ConnectionDisplayMode)displayStore.GetValue(iterDisplay, COLUMN_ENUM) != ConnectionDisplayMode.Default;

		}
	}
}
