/*
 * Edits a VPNConnectionAdvancedSettings object in place. The constructor copies its ping host,
 * ping port and network adapter name into the widgets, and OK writes all three back onto the same
 * instance. The VPN mode only decides which group is visible: the network adapter group for
 * FortiGateSSL, and the ping host group for any other mode.
 */
using Client.Helpers;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Gtk;
using System;

namespace Client.Windows.VPN
{
    public class ConnectionVPNAdvancedSettingsWindow : BaseModalDialog
    {
        #region Builder

        [Builder.Object] private readonly Grid boxNetworkAdapter;
        [Builder.Object] private readonly TextView txtNetworkAdapter;
        [Builder.Object] private readonly Grid boxPingCustomHost;
        [Builder.Object] private readonly TextView txtPingCustomHost;
        [Builder.Object] private readonly SpinButton sbPingCustomPort;
        #endregion

        #region Private Fields

        private readonly VPNConnectionAdvancedSettings settings;
        private readonly VPNMode vpnMode;

        #endregion

        #region Constructors

        public ConnectionVPNAdvancedSettingsWindow(VPNConnectionAdvancedSettings vpnAdvancedSettings, VPNMode vpnMode = VPNMode.Default) : this(vpnAdvancedSettings, vpnMode, BuilderHelper.CreateBuilder())
        { }

        private ConnectionVPNAdvancedSettingsWindow(VPNConnectionAdvancedSettings vpnAdvancedSettings, VPNMode vpnMode, Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            this.vpnMode = vpnMode;
            this.settings = vpnAdvancedSettings;

            // Null strings are shown as empty text, so OK later writes an empty string back
            // instead of null.
            this.txtPingCustomHost.Buffer.Text = this.settings.PingCustomHost ?? string.Empty;
            this.sbPingCustomPort.Value = this.settings.PingCustomPort;

            this.txtNetworkAdapter.Buffer.Text = this.settings.DetectNetworkAdapterName ?? string.Empty;

            this.boxNetworkAdapter.Visible = this.vpnMode == VPNMode.FortiGateSSL;
            this.boxPingCustomHost.Visible = this.vpnMode != VPNMode.FortiGateSSL;
        }
        #endregion
        #region Event Handlers

        /// <summary>
        /// Opens a nested dialog seeded with the current adapter name, takes its choice only on OK,
        /// and destroys the dialog either way.
        /// </summary>
        private void OnBrowseNetworkAdapter(object sender, EventArgs args)
        {
            var win = new SelectNetworkAdapterWindow(this.txtNetworkAdapter.Buffer.Text);

            if (win.Run() == (int)ResponseType.Ok)
            {
                this.txtNetworkAdapter.Buffer.Text = win.AdapterName;
            }

            win.Destroy();
        }

        /// <summary>
        /// Writes every field back, including those in the hidden group, onto the settings object
        /// the caller passed in.
        /// </summary>
        private void OnOk(object sender, EventArgs args)
        {
            this.settings.PingCustomHost = this.txtPingCustomHost.Buffer.Text;
            this.settings.PingCustomPort = this.sbPingCustomPort.ValueAsInt;
            this.settings.DetectNetworkAdapterName = this.txtNetworkAdapter.Buffer.Text;
        }        
        #endregion

    }
}
