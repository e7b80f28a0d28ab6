/*
 * Edits the general fields of a document entry: name, parent group, display mode and monitor. The
 * constructor fills the name, the icon and three combo boxes, with LoadGroups building the group
 * list from the engine's connection cache and FillDisplayMode deciding which display modes to
 * offer. OnBrowseFolder lets the user pick a group in a separate window and selects the matching
 * row, while OnDisplayModeChanged disables the monitor choice for undocked display. Save validates
 * the fields and writes each one back onto the same Connection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Client.Windows.Select;
using Core;
using Core.Graphics;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;
using Daldevel.Utils;

namespace Client.Views.Connections.DocumentSettings
{
    public class GeneralDocumentSettingsView : BaseConnectionSettingsView
    {
        private const int COLUMN_TEXT = 0;
        /// <summary>
        /// Store column that Save and OnDisplayModeChanged read the enum value from.
        /// </summary>
        private const int COLUMN_ENUM = 1;
        [Gtk.Builder.Object]
        private readonly Gtk.ComboBox cbFolderList;
        [Gtk.Builder.Object]
        private readonly Gtk.ComboBox cbDisplayMode;
        [Gtk.Builder.Object]
        private readonly Gtk.ComboBox cbDisplayMonitor;
        /// <summary>
        /// Backing store of cbFolderList; column 0 of each row is a group path, with the empty
        /// string standing for the root.
        /// </summary>
        [Gtk.Builder.Object]
        private readonly Gtk.ListStore folderStore;
        [Gtk.Builder.Object]
        private readonly Gtk.ListStore displayStore;
        [Gtk.Builder.Object]
        private readonly Gtk.ListStore monitorStore;
        [Gtk.Builder.Object]
        private readonly Gtk.Entry txtName;
        [Gtk.Builder.Object]
        private readonly Gtk.Image imgConnectionImage;

        public GeneralDocumentSettingsView(Connection connection, string selectedGroup = null)
            : this(connection, Client.Helpers.BuilderHelper.CreateBuilder(), selectedGroup)
        {
        }

        private GeneralDocumentSettingsView(Connection connection, Gtk.Builder builder, string selectedGroup = null)
            : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            Client.Helpers.BuilderHelper.Translate(this);
            this.Connection = connection;
            this.imgConnectionImage.Pixbuf = connection.LargeImage.ToPixbuf();
            this.txtName.Text = connection.Name;
            this.LoadGroups(connection, selectedGroup);
            this.FillDisplayMode();
            // Lists the DisplayMonitor values and selects the entry's current one.
            Client.Helpers.EnumHelper.PopulateLocalized<DisplayMonitor>(this.cbDisplayMonitor, value => value == this.Connection.DisplayMonitor);
        }

        private Connection Connection { get; }

        public override bool Save()
        {
            // Encrypt is set before any check, so it stays true on the connection even when Save
            // returns false.
            this.Connection.Encrypt = true;
            if (string.IsNullOrEmpty(this.txtName.Text))
            {
                UIManager.ShowErrorMessage(MsgResources.TheDataEntryNameIsRequired);
                return false;
            }
            this.Connection.Name = this.txtName.Text;
            Gtk.TreeIter iterDisplayMode;
            // Each missing selection below returns false, but the name and any fields assigned
            // before that point stay changed on the connection.
            if (!this.cbDisplayMode.GetActiveIter(out iterDisplayMode))
                return false;
            this.Connection.DisplayMode = (ConnectionDisplayMode)this.displayStore.GetValue(iterDisplayMode, COLUMN_ENUM);
            Gtk.TreeIter iterDisplayMonitor;
            if (!this.cbDisplayMonitor.GetActiveIter(out iterDisplayMonitor))
                return false;
            this.Connection.DisplayMonitor = (DisplayMonitor)this.monitorStore.GetValue(iterDisplayMonitor, COLUMN_ENUM);
            Gtk.TreeIter iterFolder;
            if (!this.cbFolderList.GetActiveIter(out iterFolder))
                return false;
            // An empty string from column 0 places the entry at the root.
            string modelValue = this.cbFolderList.Model.GetValue(iterFolder, 0) as string;
            this.Connection.Group = modelValue == string.Empty ? string.Empty : modelValue;
            return true;
        }

        private void LoadGroups(Connection connection, string selectedGroup)
        {
            // A new entry, one with an empty name, opened with a given group gets only that group
            // and cannot change it; in every other case all eligible groups are offered.
            if (selectedGroup == null || connection.Name != string.Empty)
            {
                // The private vault's cache is used when it is current, otherwise the UI engine's;
                // only connections whose group details allow adding entries contribute a group.
                Connection[] connectionArray = PrivateConnectionManager.IsCurrent ? EngineCurrencyManager.PrivateVaultEngine.ConnectionsCache : EngineCurrencyManager.CurrentUIEngine.ConnectionsCache;
                System.Collections.Generic.List<Connection> connectionList = new System.Collections.Generic.List<Connection>();
                foreach (Connection conn in connectionArray)
                {
                    if (conn.GroupDetails.AllowAddEntryInGroup)
                        connectionList.Add(conn);
                }
                // Distinct gives one row per group however many connections share it. For example,
                // with the entry named "Web", the group "Servers\Web" is left out.
                foreach (string group in connectionList.Select(conn => conn.Group).Distinct().ToArray())
                {
                    // Groups ending with this entry's own name are skipped. With an empty name,
                    // no group is skipped. Without a given group, the entry's own one is selected.
                    if (string.IsNullOrEmpty(connection.Name) || !group.EndsWith(connection.Name))
                    {
                        Gtk.TreeIter iter = this.folderStore.AppendValues(group);
                        if (group == (selectedGroup ?? connection.Group))
                            this.cbFolderList.SetActiveIter(iter);
                    }
                }
                // The root row is appended after all named groups and selected only when the entry
                // itself sits at the root.
                Gtk.TreeIter iterRoot = this.folderStore.AppendValues(string.Empty);
                if (connection.Group == string.Empty)
                    this.cbFolderList.SetActiveIter(iterRoot);
            }
            else
            {
                // The fixed group is the only row, and the combo is disabled so Save stores
                // exactly this group.
                this.cbFolderList.SetActiveIter(this.folderStore.AppendValues(selectedGroup));
                this.cbFolderList.Sensitive = false;
            }
        }

        private void FillDisplayMode()
        {
            // External and Fullscreen are always offered.
            System.Collections.Generic.List<ConnectionDisplayMode> connectionDisplayModeList = new System.Collections.Generic.List<ConnectionDisplayMode>(new ConnectionDisplayMode[2]
            {
                ConnectionDisplayMode.External,
                ConnectionDisplayMode.Fullscreen
            });
            bool supportsExternal = false;
            foreach (DataEntryConnectionTypeInfo connectionTypeInfo in this.Connection.DataEntry.ConnectionTypeInfos)
            {
                if (DataEntryConnectionTypeManager.Find(connectionTypeInfo.DataEntryConnectionType, connectionTypeInfo.SubConnectionType).SupportExternal)
                {
                    supportsExternal = true;
                    break;
                }
            }
            // Embed is added only when none of the data entry's connection types reports
            // SupportExternal; a single type that supports it is enough to leave Embed out.
            if (!supportsExternal)
                connectionDisplayModeList.Add(ConnectionDisplayMode.Embed);
            // Only the collected modes are offered, and the entry's current mode is selected when
            // it is among them.
            Client.Helpers.EnumHelper.PopulateLocalizedFromList<ConnectionDisplayMode>(this.cbDisplayMode, connectionDisplayModeList.ToArray(), value => value == this.Connection.DisplayMode);
        }

        private void OnBrowseFolder(object sender, EventArgs args)
        {
            SelectGroupWindow selectGroupWindow = new SelectGroupWindow();
            Connection[] connectionArray = PrivateConnectionManager.IsCurrent ? PrivateConnectionManager.Connections : ConnectionManager.Connections;
            Gtk.TreeIter selectedIter;
            if (!this.cbFolderList.GetActiveIter(out selectedIter))
                return;
            string group = this.folderStore.GetValue(selectedIter, 0) as string;
            // With virtual groups allowed, every connection is passed to the window; otherwise
            // only what GroupConnectionManager.GetAvailableGroups returns for this entry.
            selectGroupWindow.LoadConnectionList(group, ConnectionManager.DataSourceSettings.AllowVirtualGroups ? connectionArray : GroupConnectionManager.GetAvailableGroups(connectionArray, this.Connection), true, false, true);
            try
            {
                // -5 is ResponseType.Ok; any other response keeps the current selection. The
                // finally block destroys the window on both paths.
                if (selectGroupWindow.Run() != -5)
                    return;
                group = GroupConnectionTypeManager.SanitizeGroup(selectGroupWindow.CurrentGroup);
            }
            finally
            {
                selectGroupWindow.Destroy();
            }
            // When department filters are set, empty segments of the ';'-separated group are
            // dropped and the rest are joined back with ';' before the row lookup.
            if (!ArrayUtils.IsNullOrEmpty(ConnectionManager.DataSource.Filters.Departments))
                group = ExtensionUtils.Aggregate(group.Split(new char[1] { ';' }).Where(g => !string.IsNullOrEmpty(g)), (p, n) => p + ";" + n, string.Empty);
            // Selects the first row whose group equals the picked one exactly; returning true ends
            // the walk. If no row matches, the previous selection stays.
            this.folderStore.Foreach((model, path, iter) =>
            {
                string rowGroup = model.GetValue(iter, 0) as string;
                if (rowGroup == null || !rowGroup.Equals(group))
                    return false;
                this.cbFolderList.SetActiveIter(iter);
                return true;
            });
        }

        private void OnDisplayModeChanged(object sender, EventArgs args)
        {
            Gtk.TreeIter iter;
            if (!this.cbDisplayMode.GetActiveIter(out iter))
                return;
            // The monitor choice is disabled only for Undocked; every other mode keeps it
            // editable.
            this.cbDisplayMonitor.Sensitive = (ConnectionDisplayMode)this.displayStore.GetValue(iter, COLUMN_ENUM) != ConnectionDisplayMode.Undocked;
        }
    }
}
