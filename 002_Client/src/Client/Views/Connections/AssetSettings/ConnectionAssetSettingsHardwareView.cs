/*
 * Settings page for a connection's hardware metadata: socket, manufacturer, model and asset tag,
 * multi-line monitor, drive and hardware notes, CPU and memory, and three CPU counts. The
 * constructor binds the builder widgets and loads the values from MetaInformation. Loading also
 * fills the CPU and memory combo boxes with the distinct values found across all connections. Save
 * copies widget contents back into MetaInformation.
 */
using System.Collections.Generic;
using Client.Helpers;
using Client.Interfaces;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Gtk;

namespace Client.Views.Connections.AssetSettings
{
    /// <summary>
    /// Settings page for hardware details. Like LoadSettings, Save does nothing when there is
    /// no connection or the user cannot view information.
    /// </summary>
    public class ConnectionAssetSettingsHardwareView : Grid, ISettingPage
    {
        [Builder.Object]
        private readonly Entry txtSocketType;
        [Builder.Object]
        private readonly Entry txtManufacturer;
        [Builder.Object]
        private readonly Entry txtModelInformation;
        [Builder.Object]
        private readonly Entry txtAssetTag;
        [Builder.Object]
        private readonly Entry txtCpu;
        [Builder.Object]
        private readonly Entry txtMemory;
        [Builder.Object]
        private readonly ComboBox cbCpu;
        [Builder.Object]
        private readonly ComboBox cbMemory;
        [Builder.Object]
        private readonly TextView txtMonitors;
        [Builder.Object]
        private readonly TextView txtDrives;
        [Builder.Object]
        private readonly TextView txtHardware;
        [Builder.Object]
        private readonly SpinButton sbSocketCount;
        [Builder.Object]
        private readonly SpinButton sbCPUCoreCount;
        [Builder.Object]
        private readonly SpinButton sbLogicalCPUCount;

        private readonly Connection connection;

        public ConnectionAssetSettingsHardwareView(Connection connection) : this(connection, BuilderHelper.CreateBuilder())
        {
        }

        private ConnectionAssetSettingsHardwareView(Connection connection, Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);
            this.connection = connection;
            // Autoconnect must run first, because LoadSettings reads the [Builder.Object] fields.
            LoadSettings();
        }

        public bool Save()
        {
            if (this.connection == null || !SecurityManager.CanViewInformations)
            {
                // Skips writing but still returns true.
                return true;
            }

            this.connection.MetaInformation.SocketType = this.txtSocketType.Text;
            this.connection.MetaInformation.Manufacturer = this.txtManufacturer.Text;
            this.connection.MetaInformation.ModelInformation = this.txtModelInformation.Text;
            this.connection.MetaInformation.AssetTag = this.txtAssetTag.Text;
            // Multi-line fields are read through each TextView's buffer.
            this.connection.MetaInformation.Monitors = this.txtMonitors.Buffer.Text;
            this.connection.MetaInformation.Drives = this.txtDrives.Buffer.Text;
            this.connection.MetaInformation.Hardware = this.txtHardware.Buffer.Text;
            // Spin button values are stored as integers.
            this.connection.MetaInformation.SocketCount = this.sbSocketCount.ValueAsInt;
            this.connection.MetaInformation.CPUCoreCount = this.sbCPUCoreCount.ValueAsInt;
            this.connection.MetaInformation.LogicalCPUCount = this.sbLogicalCPUCount.ValueAsInt;
            // CPU and memory are taken from the entries; the combo boxes only supply suggestions.
            this.connection.MetaInformation.Cpu = this.txtCpu.Text;
            this.connection.MetaInformation.Memory = this.txtMemory.Text;

            return true;
        }

        private void LoadSettings()
        {
            if (this.connection == null || !SecurityManager.CanViewInformations)
            {
                return;
            }

            // Only SocketType is turned into an empty string when null; the other text fields are
            // assigned as they are.
            this.txtSocketType.Text = this.connection.MetaInformation.SocketType ?? string.Empty;
            this.txtManufacturer.Text = this.connection.MetaInformation.Manufacturer;
            this.txtModelInformation.Text = this.connection.MetaInformation.ModelInformation;
            this.txtAssetTag.Text = this.connection.MetaInformation.AssetTag;
            this.txtMonitors.Buffer.Text = this.connection.MetaInformation.Monitors;
            this.txtDrives.Buffer.Text = this.connection.MetaInformation.Drives;
            this.txtHardware.Buffer.Text = this.connection.MetaInformation.Hardware;
            // GTK clamps a spin button value to its adjustment range, so a stored count outside
            // the range defined in the builder shows clamped, and Save would then write the
            // clamped value.
            this.sbSocketCount.Value = this.connection.MetaInformation.SocketCount;
            this.sbCPUCoreCount.Value = this.connection.MetaInformation.CPUCoreCount;
            this.sbLogicalCPUCount.Value = this.connection.MetaInformation.LogicalCPUCount;
            // The CPU and memory entries are filled only inside FillFoundHardware. When
            // ConnectionManager.Connections is null they stay empty.
            this.FillFoundHardware();
        }

        private void FillCpu()
        {
            // An empty stored CPU leaves the entry unchanged.
            if (!string.IsNullOrEmpty(this.connection.MetaInformation.Cpu))
            {
                this.txtCpu.Text = this.connection.MetaInformation.Cpu;
            }
        }

        private void FillMemory()
        {
            if (!string.IsNullOrEmpty(this.connection.MetaInformation.Memory))
            {
                this.txtMemory.Text = this.connection.MetaInformation.Memory;
            }
        }

        /// <summary>
        /// Lists each distinct non-empty CPU and memory value from every connection's metadata, in
        /// connection order. Duplicates are dropped by exact string match. For example, CPU values
        /// "X", "X", "Y" give two rows. The row equal to this connection's own value becomes
        /// active.
        /// </summary>
        private void FillFoundHardware()
        {
            var connections = ConnectionManager.Connections;
            var cpuList = new List<string>();
            var memList = new List<string>();

            if (connections == null)
            {
                return;
            }

            var cpuStore = this.cbCpu.Model as ListStore;
            cpuStore?.Clear();
            var memStore = this.cbMemory.Model as ListStore;
            memStore?.Clear();

            // Entries are filled before the scan so they show this connection's values whatever
            // the combos contain.
            this.FillCpu();
            this.FillMemory();

            foreach (var aConnection in connections)
            {
                var metainfo = aConnection.MetaInformation;
                // Connections without metadata are skipped.
                if (metainfo != null)
                {
                    if (!string.IsNullOrEmpty(metainfo.Cpu) && !cpuList.Contains(metainfo.Cpu))
                    {
                        var iter = cpuStore?.AppendValues(metainfo.Cpu) ?? TreeIter.Zero;
                        if (this.connection.MetaInformation.Cpu == metainfo.Cpu)
                        {
                            this.cbCpu.SetActiveIter(iter);
                        }
                        // Recorded so later connections with the same CPU are not appended again.
                        cpuList.Add(metainfo.Cpu);
                    }
                    if (!string.IsNullOrEmpty(metainfo.Memory) && !memList.Contains(metainfo.Memory))
                    {
                        var iter = memStore?.AppendValues(metainfo.Memory) ?? TreeIter.Zero;
                        if (this.connection.MetaInformation.Memory == metainfo.Memory)
                        {
                            this.cbMemory.SetActiveIter(iter);
                        }
                        memList.Add(metainfo.Memory);
                    }
                }
            }
        }
    }
}
