/*
 * Settings page that shows and edits a connection's general asset metadata: host and network
 * fields, OS, architecture and virtual-machine details. On construction it copies the connection's
 * host, fills the entries from MetaInformation, then sets which controls can be changed. While
 * loading it fills the combo boxes with suggestions: the OS list, two fixed architectures, the
 * VirtualMachineType enum and the VM names and types already used by any connection. Save writes
 * the entry texts back into MetaInformation. Loading and saving are both skipped when there is no
 * connection or SecurityManager.CanViewInformations is false.
 */
using System;
using System.Collections.Generic;
using Client.Helpers;
using Client.Interfaces;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Gtk;

namespace Client.Views.Connections.AssetSettings
{
    public class ConnectionAssetSettingsGeneralView : Grid, ISettingPage
    {
        [Builder.Object]
        private readonly Button butDiscover;
        [Builder.Object]
        private readonly Entry txtHostName;
        [Builder.Object]
        private readonly Entry txtIP;
        [Builder.Object]
        private readonly Entry txtDomain;
        [Builder.Object]
        private readonly Entry txtSite;
        [Builder.Object]
        private readonly Entry txtRack;
        [Builder.Object]
        private readonly Entry txtMAC;
        [Builder.Object]
        private readonly Entry txtBlade;
        [Builder.Object]
        private readonly Entry txtBladeDetails;
        [Builder.Object]
        private readonly Entry txtVersion;
        [Builder.Object]
        private readonly Entry txtOS;
        [Builder.Object]
        private readonly Entry txtArchitecture;
        [Builder.Object]
        private readonly Entry txtVirtualMachineName;
        [Builder.Object]
        private readonly Entry txtVirtualMachineType;
        [Builder.Object]
        private readonly ComboBox cbOS;
        [Builder.Object]
        private readonly ComboBox cbArchitecture;
        [Builder.Object]
        private readonly ComboBox cbVirtualMachineName;
        [Builder.Object]
        private readonly ComboBox cbVirtualMachineType;
        [Builder.Object]
        private readonly CheckButton chkIsVirtualMachine;

        private readonly Connection connection;
        /// <summary>
        /// Set from the connection's Host at construction. OnDiscoverMAC looks up this value, not
        /// the host name entry, so callers can set it to point discovery elsewhere.
        /// </summary>
        public string Host { get; set; }

        public ConnectionAssetSettingsGeneralView(Connection connection) : this(connection, BuilderHelper.CreateBuilder())
        {
        }

        private ConnectionAssetSettingsGeneralView(Connection connection, Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            // Builder objects must be bound before LoadSettings and SetControlStates touch them.
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);
            this.connection = connection;
            this.Host = this.connection.Host;
            LoadSettings();
            // Runs after LoadSettings so the combo sensitivity matches the loaded IsVirtualMachine
            // flag.
            SetControlStates();
        }

        public bool Save()
        {
            if (connection == null || !SecurityManager.CanViewInformations)
            {
                // Returns false and writes nothing when there is no connection or the user lacks
                // the right to view information.
                return false;
            }

            this.connection.MetaInformation.MachineName = this.txtHostName.Text;
            this.connection.MetaInformation.IP = this.txtIP.Text;
            this.connection.MetaInformation.Domain = this.txtDomain.Text;
            this.connection.MetaInformation.Site = this.txtSite.Text;
            this.connection.MetaInformation.Rack = this.txtRack.Text;
            this.connection.MetaInformation.MAC = this.txtMAC.Text;
            this.connection.MetaInformation.Blade = this.txtBlade.Text;
            this.connection.MetaInformation.BladeDetails = this.txtBladeDetails.Text;
            this.connection.MetaInformation.Version = this.txtVersion.Text;
            this.connection.MetaInformation.IsVirtualMachine = this.chkIsVirtualMachine.Active;
            // OS and Architecture come from the text entries; the combo boxes only provide the
            // lists of choices.
            this.connection.MetaInformation.OS = this.txtOS.Text;
            this.connection.MetaInformation.Architecture = this.txtArchitecture.Text;
            // When the checkbox is off, the VM name and type are stored as empty strings, whatever
            // the entries still contain.
            this.connection.MetaInformation.VirtualMachineName = this.chkIsVirtualMachine.Active ? this.txtVirtualMachineName.Text : string.Empty;
            this.connection.MetaInformation.VirtualMachineType = this.chkIsVirtualMachine.Active ? this.txtVirtualMachineType.Text : string.Empty;

            return true;
        }

        private void LoadSettings()
        {
            if (this.connection == null || !SecurityManager.CanViewInformations)
            {
                return;
            }

            this.txtHostName.Text = this.connection.MetaInformation.MachineName;
            this.txtIP.Text = this.connection.MetaInformation.IP;
            this.txtDomain.Text = this.connection.MetaInformation.Domain;
            this.txtSite.Text = this.connection.MetaInformation.Site;
            this.txtRack.Text = this.connection.MetaInformation.Rack;
            this.txtMAC.Text = this.connection.MetaInformation.MAC;
            this.txtBlade.Text = this.connection.MetaInformation.Blade;
            this.txtBladeDetails.Text = this.connection.MetaInformation.BladeDetails;
            this.txtVersion.Text = this.connection.MetaInformation.Version;
            this.chkIsVirtualMachine.Active = this.connection.MetaInformation.IsVirtualMachine;
            // OS, architecture and VM name/type entries are not set directly here; the Fill
            // methods set them along with their combo lists.
            this.FillOS();
            this.FillArchitecture();
            this.FillFoundVirtualMachine();
        }

        private void FillOS()
        {
            // If the model is not a ListStore, store is null: nothing is appended and
            // TreeIter.Zero is used as the iterator.
            var store = this.cbOS.Model as ListStore;
            store?.Clear();

            foreach (var item in OSManager.OSList)
            {
                var iter = store?.AppendValues(item) ?? TreeIter.Zero;

                // Plain string equality, so a row is only selected when the stored OS matches a
                // list entry exactly, including case.
                if (this.connection.MetaInformation.OS == item)
                {
                    this.cbOS.SetActiveIter(iter);
                }
            }

            // The entry is filled only while it is still empty and metadata has a value, so an OS
            // missing from OSList still shows in the entry.
            if (string.IsNullOrEmpty(this.txtOS.Text) && !string.IsNullOrEmpty(this.connection.MetaInformation.OS))
            {
                this.txtOS.Text = this.connection.MetaInformation.OS;
            }
        }

        private void FillArchitecture()
        {
            var store = this.cbArchitecture.Model as ListStore;
            store?.Clear();

            // Only these two values are offered; any other stored architecture reaches the entry
            // through the fallback below.
            foreach (var item in new[] { "32-bit", "64-bit" })
            {
                var iter = store?.AppendValues(item) ?? TreeIter.Zero;

                if (this.connection.MetaInformation.Architecture == item)
                {
                    this.cbArchitecture.SetActiveIter(iter);
                }
            }

            if (string.IsNullOrEmpty(this.txtArchitecture.Text) && !string.IsNullOrEmpty(this.connection.MetaInformation.Architecture))
            {
                this.txtArchitecture.Text = this.connection.MetaInformation.Architecture;
            }
        }

        private void FillVirtualMachineName()
        {
            // An empty stored name leaves the entry unchanged.
            if (!string.IsNullOrEmpty(this.connection.MetaInformation.VirtualMachineName))
            {
                this.txtVirtualMachineName.Text = this.connection.MetaInformation.VirtualMachineName;
            }
        }

        /// <summary>
        /// typeList is filled with every enum name except None. FillFoundVirtualMachine then uses
        /// it to skip connection types already in the combo.
        /// </summary>
        private void FillVirtualMachineType(List<string> typeList)
        {
            var store = this.cbVirtualMachineType.Model as ListStore;
            store?.Clear();

            foreach (VirtualMachineType item in Enum.GetValues(typeof(VirtualMachineType)))
            {
                if (item != VirtualMachineType.None)
                {
                    var iter = store?.AppendValues(item.ToString()) ?? TreeIter.Zero;
                    typeList.Add(item.ToString());

                    // Compares the stored type string with the enum member name; for example, a
                    // stored value equal to an enum member's name selects that row.
                    if (this.connection.MetaInformation.VirtualMachineType == item.ToString())
                    {
                        this.cbVirtualMachineType.SetActiveIter(iter);
                    }
                }
            }
            if (string.IsNullOrEmpty(this.txtVirtualMachineType.Text) && !string.IsNullOrEmpty(this.connection.MetaInformation.VirtualMachineType))
            {
                this.txtVirtualMachineType.Text = this.connection.MetaInformation.VirtualMachineType;
            }
        }

        /// <summary>
        /// Combines suggestions from all connections in ConnectionManager.Connections. The enum
        /// types come first, then each distinct non-empty VM name and type found in connection
        /// metadata, in connection order. Duplicates are dropped by exact string match. For
        /// example, names "A", "A", "B" give two rows: A, B. If Connections is null the method
        /// returns early, so the VM name and type entries are not filled from this connection's
        /// metadata either.
        /// </summary>
        private void FillFoundVirtualMachine()
        {
            var connections = ConnectionManager.Connections;
            var typeList = new List<string>();
            var nameList = new List<string>();

            if (connections == null)
            {
                return;
            }

            var mnStore = this.cbVirtualMachineName.Model as ListStore;
            mnStore?.Clear();
            var mtStore = this.cbVirtualMachineType.Model as ListStore;
            mtStore?.Clear();

            // The entries are filled before scanning, so they show this connection's values even
            // when no other connection shares them.
            FillVirtualMachineName();
            FillVirtualMachineType(typeList);

            foreach (var aConnection in connections)
            {
                var metainfo = aConnection.MetaInformation;
                // Connections without metadata add nothing to either list.
                if (metainfo != null)
                {
                    if (!string.IsNullOrEmpty(metainfo.VirtualMachineName) && !nameList.Contains(metainfo.VirtualMachineName))
                    {
                        var iter = mnStore?.AppendValues(metainfo.VirtualMachineName) ?? TreeIter.Zero;
                        // When a listed name equals this connection's stored name, that row
                        // becomes the active one.
                        if (this.connection.MetaInformation.VirtualMachineName == metainfo.VirtualMachineName)
                        {
                            this.cbVirtualMachineName.SetActiveIter(iter);
                        }
                        // Recorded so later connections with the same name are skipped.
                        nameList.Add(metainfo.VirtualMachineName);
                    }
                    if (!string.IsNullOrEmpty(metainfo.VirtualMachineType) && !typeList.Contains(metainfo.VirtualMachineType))
                    {
                        var iter = mtStore?.AppendValues(metainfo.VirtualMachineType) ?? TreeIter.Zero;
                        if (this.connection.MetaInformation.VirtualMachineType == metainfo.VirtualMachineType)
                        {
                            this.cbVirtualMachineType.SetActiveIter(iter);
                        }
                        // typeList already holds the enum names, so only types outside the enum
                        // are appended here.
                        typeList.Add(metainfo.VirtualMachineType);
                    }
                }
            }
        }

        private void OnIsVirtualMachine(object sender, EventArgs args)
        {
            // Runs whenever the VM checkbox changes, so combo sensitivity follows the checkbox.
            this.SetControlStates();
        }

        private void OnDiscoverMAC(object sender, EventArgs args)
        {
            // Without a host there is nothing to look up, so the user is asked to set a server or
            // IP in the session configuration.
            if (string.IsNullOrEmpty(this.Host))
            {
                UIManager.ShowMessage(MsgResources.PleaseEnterAnServerOrIPAddressInTheSessionConfiguration);
                return;
            }

            var MACAddress = PingManager.GetMACAddress(this.Host);

            // A null or empty result shows a message and leaves the MAC entry unchanged.
            if (string.IsNullOrEmpty(MACAddress))
            {
                UIManager.ShowMessage(MsgResources.UnableToDiscoverTheMACAddress);
                return;
            }

            this.txtMAC.Text = MACAddress;
        }

        private void SetControlStates()
        {
            // Only the two VM combo boxes follow the checkbox; the VM name and type entries stay
            // editable either way.
            this.cbVirtualMachineName.Sensitive = this.cbVirtualMachineType.Sensitive = this.chkIsVirtualMachine.Active;
        }
    }
}
