/*
 * Settings page for a connection's software list, Hyper-V version and server roles. Loading copies
 * the software text, fills the Hyper-V version combo and builds a tree of roles. The tree is
 * grouped into types (from the metadata's Terminal, VMware, Xen and Hyper-V flags), standard roles
 * and custom roles. OnEdit opens a role picker and splits its result back into those flags and
 * role arrays, then rebuilds the tree and the Hyper-V controls. Save stores the software text and,
 * for a Hyper-V server, the chosen version.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Client.Helpers;
using Client.Interfaces;
using Client.Windows;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;
using Gtk;

namespace Client.Views.Connections.AssetSettings
{
    public class ConnectionAssetSettingsSoftwareView : Grid, ISettingPage
    {
        [Builder.Object]
        private readonly Button butEdit;
        [Builder.Object]
        private readonly TextView txtSoftwares;
        [Builder.Object]
        private readonly ComboBox cbHyperVVersion;
        [Builder.Object]
        private readonly Label lblHyperVVersion;
        [Builder.Object]
        private readonly TreeView tvServerRoles;

        private readonly Connection connection;
        /// <summary>
        /// Names of the flag-based roles currently set, rebuilt by LoadServerRoles and passed to
        /// the role picker in OnEdit.
        /// </summary>
        private readonly List<string> types = new List<string>();

        public ConnectionAssetSettingsSoftwareView(Connection connection) : this(connection, BuilderHelper.CreateBuilder())
        {
        }

        private ConnectionAssetSettingsSoftwareView(Connection connection, Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);
            this.connection = connection;
            LoadSettings();
            // Shows the Hyper-V version controls only when the connection is a Hyper-V server.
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

            this.connection.MetaInformation.Softwares = this.txtSoftwares.Buffer.Text;

            // The version is written only for a Hyper-V server whose combo is visible and has a
            // selected row. The value is read from model column 1 and cast to HyperVVersion.
            if (this.connection.MetaInformation.IsHyperVServer && this.cbHyperVVersion.Visible && this.cbHyperVVersion.GetActiveIter(out var iter))
            {
                this.connection.MetaInformation.HyperVVersion = (HyperVVersion)this.cbHyperVVersion.Model.GetValue(iter, 1);
            }

            return true;
        }

        private void LoadSettings()
        {
            if (this.connection == null || !SecurityManager.CanViewInformations)
            {
                return;
            }

            this.txtSoftwares.Buffer.Text = this.connection.MetaInformation.Softwares;

            this.FillHyperVVersion();

            this.LoadServerRoles();
        }

        private void FillHyperVVersion()
        {
            // The predicate compares each enum value with the stored HyperVVersion to pick the row
            // to select.
            this.cbHyperVVersion.PopulateLocalized<HyperVVersion>(value => value == this.connection.MetaInformation.HyperVVersion);
        }

        /// <summary>
        /// Builds up to three top-level rows (Types, Roles, Custom), each with its entries as
        /// children. A group with no entries gets no row. For example, with IsTerminalServer and
        /// IsHyperVServer set and no other roles, the tree has one Types row with TerminalServices
        /// and HyperV under it.
        /// </summary>
        private void LoadServerRoles()
        {
            var store = this.tvServerRoles.Model as TreeStore;
            store?.Clear();
            // Cleared with the store so repeated calls, such as after an edit, do not pile up
            // duplicate types.
            this.types.Clear();

            if (this.connection.MetaInformation.IsTerminalServer)
            {
                this.types.Add(ServerFeatureRole.TerminalServices.ToString());
            }

            if (this.connection.MetaInformation.IsVMwareServer)
            {
                this.types.Add(ServerFeatureRole.VMwareServer.ToString());
            }

            if (this.connection.MetaInformation.IsXenServer)
            {
                this.types.Add(ServerFeatureRole.XenServer.ToString());
            }

            if (this.connection.MetaInformation.IsHyperVServer)
            {
                this.types.Add(ServerFeatureRole.HyperV.ToString());
            }

            if (this.types.Count > 0)
            {
                // If the model is not a TreeStore, store is null, nothing is appended and the
                // parent iterator falls back to TreeIter.Zero.
                var iter = store?.AppendValues(UIResources.lblTypes) ?? TreeIter.Zero;

                foreach (var item in this.types)
                {
                    store?.AppendValues(iter, item);
                }
            }

            if (!this.connection.MetaInformation.ServerFeatureRoles.IsEmpty())
            {
                var iter = store?.AppendValues(UIResources.lblRoles) ?? TreeIter.Zero;

                foreach (var item in this.connection.MetaInformation.ServerFeatureRoles)
                {
                    store?.AppendValues(iter, item);
                }
            }

            if (!this.connection.MetaInformation.CustomServerFeatureRoles.IsEmpty())
            {
                var iter = store?.AppendValues(UIResources.lblCustom) ?? TreeIter.Zero;

                foreach (var item in this.connection.MetaInformation.CustomServerFeatureRoles)
                {
                    store?.AppendValues(iter, item);
                }
            }

            // Every group is expanded so all roles are visible without clicking.
            this.tvServerRoles.ExpandAll();
        }

        private void OnEdit(object sender, EventArgs args)
        {
            var exclude = new ServerFeatureRole[] { };

            if (this.connection.ConnectionType == ConnectionType.HyperVVMConnection)
            {
                // For a Hyper-V VM connection the HyperV role is excluded from the choices.
                exclude = new[] { ServerFeatureRole.HyperV };
            }

            // The picker gets the standard roles plus the flag-based type names, so it shows every
            // role currently set. When ServerFeatureRoles is null, the type names alone are
            // passed.
            var existingRoles = this.connection.MetaInformation.ServerFeatureRoles?.ToList();
            if (existingRoles == null)
            {
                existingRoles = this.types;
            }
            else
            {
                existingRoles.AddRange(this.types);
            }
            var existingCustomRoles = this.connection.MetaInformation.CustomServerFeatureRoles?.ToList();

            var window = new SelectServerRolesWindow();
            window.LoadServerRoles(existingRoles, existingCustomRoles, ConnectionManager.Connections, exclude);
            try
            {
                // Any response other than Ok leaves the metadata unchanged; the finally block
                // destroys the window on both paths.
                if (window.Run() != (int)ResponseType.Ok)
                {
                    return;
                }

                // The four flag-based names are turned back into booleans. The Except call then
                // removes them from ServerFeatureRoles so each is stored in only one place. Except
                // also drops duplicates. For example, a result of HyperV and a role R gives
                // IsHyperVServer true and ServerFeatureRoles [R].
                this.connection.MetaInformation.IsTerminalServer = window.ServerFeatureRoles.Contains(ServerFeatureRole.TerminalServices.ToString());
                this.connection.MetaInformation.IsVMwareServer = window.ServerFeatureRoles.Contains(ServerFeatureRole.VMwareServer.ToString());
                this.connection.MetaInformation.IsXenServer = window.ServerFeatureRoles.Contains(ServerFeatureRole.XenServer.ToString());
                this.connection.MetaInformation.IsHyperVServer = window.ServerFeatureRoles.Contains(ServerFeatureRole.HyperV.ToString());
                this.connection.MetaInformation.ServerFeatureRoles = window.ServerFeatureRoles.Except(new[] { ServerFeatureRole.TerminalServices.ToString(), ServerFeatureRole.VMwareServer.ToString(), ServerFeatureRole.XenServer.ToString(), ServerFeatureRole.HyperV.ToString() }).ToArray();
                this.connection.MetaInformation.CustomServerFeatureRoles = window.CustomServerFeatureRoles;
                // Rebuilds the tree and the Hyper-V control visibility, since the flags may have
                // changed.
                this.LoadServerRoles();
                this.SetControlStates();
            }
            finally
            {
                window.Destroy();
            }
        }

        private void SetControlStates()
        {
            this.cbHyperVVersion.Visible = this.lblHyperVVersion.Visible = this.connection.MetaInformation.IsHyperVServer;
        }
    }
}
