/*
 * Lets the user edit a credential entry's name and choose the folder (group) it belongs to,
 * filling a combo box from the cached entries of the current vault. The constructor loads the
 * builder layout, shows the entry's image and name, and fills the folder list through LoadGroups.
 * Save later writes the name and the text of the chosen row back into the same Connection.
 * OnBrowseFolder opens a group picker dialog and then selects whichever existing combo row matches
 * the group that was picked.
 */
using System;
using System.Linq;
using Client.Windows.Select;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Services;
using Daldevel.Utils;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Properties;
using Gtk;
using Client.Helpers;

namespace Client.Views.Connections.CredentialSettings
{
	using static Daldevel.RemoteDesktopManager.Kernel.Kernel;
	public class CredentialGeneralSettingsView : BaseConnectionSettingsView
	{
		/// <summary>
		/// Index of the only text column in folderStore. Reading the chosen group in Save and
		/// matching rows in OnBrowseFolder both use it.
		/// </summary>
		const int COMBOBOX_COLUMN_TEXT = 0;

		#pragma warning disable 649

		[Builder.Object] private readonly ComboBox cbFolderList;
		[Builder.Object] private readonly ListStore folderStore;
		[Builder.Object] private readonly Entry txtName;
		[Builder.Object] private readonly Gtk.Image imgConnectionImage;

		#pragma warning restore 649

		public CredentialGeneralSettingsView(Connection connection, string selectedGroup = null) 
                : this(connection, BuilderHelper.CreateBuilder("/opt/daldevel/daldevel/Linux/RemoteDesktopManager/Core/Client/Views/Connections/CredentialSettings/CredentialGeneralSettingsView.cs"), selectedGroup) { }

		private CredentialGeneralSettingsView(Connection connection, Builder builder, string selectedGroup = null)
                : base(builder.GetRawOwnedObject("MainWidget"))
        {
			// Autoconnect fills the Builder.Object fields, so it must run before any of them is
			// used below.
			builder.Autoconnect(this);
			BuilderHelper.Translate(this);

			this.Connection = connection;
			this.imgConnectionImage.Pixbuf = connection.LargeImage.ToPixbuf();
			this.txtName.Text = connection.Name;
			LoadGroups(connection, selectedGroup);
		}

		private Connection Connection { get; }

		public override bool Save()
		{
			// An empty or null name blocks saving and shows an error, and nothing on the
			// Connection is changed.
			if (string.IsNullOrEmpty(this.txtName.Text))
			{
				UIService.ShowErrorMessage(MsgResources.TheCredentialEntryNameIsRequired, false);
				return false;
			}

			Connection.Name = this.txtName.Text;

			//Selected group
			if (this.cbFolderList.GetActiveIter(out TreeIter iter))
			{
				// Reached only when a row is active; with no active row the existing Group is kept
				// as it is.
				string group = this.folderStore.GetValue(iter, COMBOBOX_COLUMN_TEXT) as string;
				Connection.Group = (group == string.Empty) ? string.Empty : group;
			}

			return true;
		}

		void LoadGroups(Connection connection, string selectedGroup)
		{
			// A fixed, read-only folder is used only when a group was passed in and the entry's
			// name is empty. In every other case, including a null name, the full list is built.
			if (selectedGroup == null || connection.Name != string.Empty)
			{
				Connection[] connectionList = PrivateConnectionManager.IsCurrent ? EngineCurrencyManager.PrivateVaultEngine.ConnectionsCache : EngineCurrencyManager.CurrentUIEngine.ConnectionsCache;
				var candidateList = new System.Collections.Generic.List<Connection>();

				foreach (var conn in connectionList)
				{
					// Only folders whose details allow adding entries become candidates. Distinct
					// then leaves one row per group path: three entries in "A" and one in "B" give
					// the rows "A" and "B".
					if (conn.GroupDetails.AllowAddEntryInGroup)
					{
						candidateList.Add(conn);
					}
				}

				var distinctFolderList = candidateList.Select(conn => conn.Group).Distinct().ToArray();
				foreach (string group in distinctFolderList)
				{
					// Groups whose path ends with this entry's name are skipped; with an empty
					// name nothing is skipped.
					if (string.IsNullOrEmpty(connection.Name) || !group.EndsWith(connection.Name))
					{
						TreeIter myiter = folderStore.AppendValues(group);

						if (group == selectedGroup)
						{
							this.cbFolderList.SetActiveIter(myiter);
						}
					}
				}

				// The empty-string row stands for the root and is appended after all folders. It
				// becomes active when the entry has no group, and that overrides any match made
				// earlier.
				TreeIter root = folderStore.AppendValues(string.Empty);
				if (connection.Group == string.Empty)
				{
					this.cbFolderList.SetActiveIter(root);
				}
			}
			else
			{
				// Here the combo holds only the given group and is disabled, so Save stores that
				// group.
				this.cbFolderList.SetActiveIter(folderStore.AppendValues(selectedGroup));
				this.cbFolderList.Sensitive = false;
			}
		}

		void OnBrowseFolder(object sender, EventArgs args)
		{
			SelectGroupWindow selectDialog = new SelectGroupWindow();

			// The list comes from the private connection manager when it is current, and from the
			// main connection manager otherwise.
			var connectionList = PrivateConnectionManager.IsCurrent ? PrivateConnectionManager.Connections : ConnectionManager.Connections;

			// The dialog starts from the group of the active row. Without an active row the method
			// returns before the dialog runs.
			if (!this.cbFolderList.GetActiveIter(out TreeIter iter))
				return;

			string group = this.folderStore.GetValue(iter, COMBOBOX_COLUMN_TEXT) as string;

			// When virtual groups are allowed, the whole connection list is offered. Otherwise the
			// list is first narrowed by GroupConnectionManager.GetAvailableGroups for this entry.
			selectDialog.LoadConnectionList(group, ConnectionManager.DataSourceSettings.AllowVirtualGroups ? connectionList : GroupConnectionManager.GetAvailableGroups(connectionList, Connection), true, false, true);
			try
			{
				//Launch modal window.
				if (selectDialog.Run() != (int)ResponseType.Ok)
					return;

				group = GroupConnectionTypeManager.SanitizeGroup(selectDialog.CurrentGroup);
			}
			finally
			{
				// Runs in finally, so the dialog is destroyed whether it was confirmed, cancelled
				// or threw.
				selectDialog.Destroy();
			}

			// Only when department filters are set is the picked path split on semicolons, its
			// empty segments dropped and the rest combined again.
			if (!ArrayUtils.IsNullOrEmpty(ConnectionManager.DataSource.Filters.Departments))
			{
				string[] groupList = group.Split(';');
				group = groupList.Where(g => !string.IsNullOrEmpty(g)).Aggregate((p, n) => p + ";" + n, string.Empty);
			}

			// Foreach stops at the first row whose text equals the picked group and makes that row
			// active. If no row matches, the selection is left unchanged.
			this.folderStore.Foreach((model, path, iter) =>
			{
				string rowGroup = model.GetValue(iter, COMBOBOX_COLUMN_TEXT) as string;
				if (rowGroup == null || !rowGroup.Equals(group)) return false;
				
				this.cbFolderList.SetActiveIter(iter);
				return true;
			});

		}
	}
}
