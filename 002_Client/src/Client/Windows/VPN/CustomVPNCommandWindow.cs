/*
 * Edits one VPNConnectionCommand. The constructor copies the command's fields into the widgets,
 * and the mode combo picks which stack page is shown: custom commands, route or delay. On OK every
 * widget is copied back onto the same instance and the dialog responds Ok. When the command is
 * null, the constructor stops after binding the widgets and fills nothing.
 */
using Client.Helpers;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Gtk;

namespace Client.Windows.VPN
{
    public class CustomVPNCommandWindow : BaseModalDialog
    {
        #region Constants

        /// <summary>
        /// storeMode columns: 0 holds the name shown in the combo and 1 the
        /// VPNConnectionCommandType value read by OnModeChange and OnOk.
        /// </summary>
        private const int COMBOBOX_COLUMN_NAME = 0;
        private const int COMBOBOX_COLUMN_VALUE = 1;

        #endregion

        #region Public Properties

        /// <summary>
        /// The command being edited; it is set only in the constructor, and only when a non-null
        /// command is given.
        /// </summary>
        public VPNConnectionCommand VpnConnectionCommand { get; private set; }

        #endregion

        #region Builders

        [Builder.Object] private readonly Entry txtName;
        [Builder.Object] private readonly CheckButton chkAfterConnectVpnCommandEnabled;
        [Builder.Object] private readonly CheckButton chkBeforeDisconnectVpnCommandEnabled;
        [Builder.Object] private readonly CheckButton chkRun64BitsMode;
        [Builder.Object] private readonly CheckButton chkRunAsAdministrator;
        [Builder.Object] private readonly ComboBox cbMode;
        [Builder.Object] private readonly ListStore storeMode;
        [Builder.Object] private readonly Stack stack;
        [Builder.Object] private readonly Entry txtAfterConnectRun;
        [Builder.Object] private readonly Entry txtBeforeVpnDisconnectRun;
        [Builder.Object] private readonly Entry txtIP;
        [Builder.Object] private readonly Entry txtMetric;
        [Builder.Object] private readonly Entry txtMask;
        [Builder.Object] private readonly Entry txtInterface;
        [Builder.Object] private readonly CheckButton chkUseVpnIP;
        [Builder.Object] private readonly Entry txtGateway;
        [Builder.Object] private readonly SpinButton sbDelay;
        
        #endregion

        #region Constructors

        public CustomVPNCommandWindow(VPNConnectionCommand command) : this(command, BuilderHelper.CreateBuilder())
        { }

        private CustomVPNCommandWindow(VPNConnectionCommand command, Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);
            if(command == null)
                return;
            this.VpnConnectionCommand = command;

            // Fills the combo from the enum; the predicate matches the entry for the command's
            // current type.
            this.cbMode.PopulateLocalized<VPNConnectionCommandType>(value => value == this.VpnConnectionCommand.VPNConnectionCommandType, VPNConnectionCommandType.VPNDisconnect);

            this.txtName.Text = this.VpnConnectionCommand.Name;
            this.chkRun64BitsMode.Active = this.VpnConnectionCommand.RunIn64Bits;
            this.chkRunAsAdministrator.Active = this.VpnConnectionCommand.RunAsAdmin;
            this.chkBeforeDisconnectVpnCommandEnabled.Active = this.VpnConnectionCommand.IsBeforeDisconnectCommandEnabled;
            this.chkAfterConnectVpnCommandEnabled.Active = this.VpnConnectionCommand.IsAfterConnectCommandEnabled;
            this.txtAfterConnectRun.Text = this.VpnConnectionCommand.AfterConnect;
            this.txtBeforeVpnDisconnectRun.Text = this.VpnConnectionCommand.BeforeDisconnect;
            // Route fields are kept as text and copied unparsed in both directions.
            this.txtIP.Text = this.VpnConnectionCommand.RouteIP;
            this.txtMask.Text = this.VpnConnectionCommand.RouteMask;
            this.txtInterface.Text = this.VpnConnectionCommand.RouteInterface;
            this.txtMetric.Text = this.VpnConnectionCommand.RouteMetric;
            this.txtGateway.Text = this.VpnConnectionCommand.RouteGateway;
            this.chkUseVpnIP.Active = this.VpnConnectionCommand.RouteIsGatewayVpnIp;
            this.sbDelay.Value = this.VpnConnectionCommand.Delay;
        }

        #endregion
        #region Event Handlers

        /// <summary>
        /// Connect and disconnect share the "custom" page, route uses "route" and delay uses
        /// "delay"; any other value leaves the page unchanged. Only the delay mode disables the
        /// administrator and 64-bit checks, and every other mode enables them again.
        /// </summary>
        private void OnModeChange(object sender, System.EventArgs args)
        {
            if (!this.cbMode.GetActiveIter(out var iter))
                return;

            bool disableElevationForDelay = false;

            var mode = (VPNConnectionCommandType)this.storeMode.GetValue(iter, COMBOBOX_COLUMN_VALUE);
            switch (mode)
            {
                case VPNConnectionCommandType.VPNDisconnect:
                case VPNConnectionCommandType.VPNConnect:
                    this.stack.SetVisibleChildFull("custom", StackTransitionType.None);
                    break;
                case VPNConnectionCommandType.VPNRoute:
                    this.stack.SetVisibleChildFull("route", StackTransitionType.None);
                    break;
                case VPNConnectionCommandType.VPNDelay:
                    this.stack.SetVisibleChildFull("delay", StackTransitionType.None);
                    disableElevationForDelay = true;
                    break;
            }

            this.chkRunAsAdministrator.Sensitive = this.chkRun64BitsMode.Sensitive = !disableElevationForDelay;
        }

        /// <summary>
        /// The gateway entry is disabled while the VPN IP is used as gateway, but OnOk still saves
        /// its text.
        /// </summary>
        private void OnUseVpnIpToggle(object sender, System.EventArgs args)
        {
            this.txtGateway.Sensitive = !this.chkUseVpnIP.Active;
        }

        private void OnOk(object sender, System.EventArgs args)
        {
            // Without an active combo entry, the handler returns without writing any field or
            // responding.
            if (!this.cbMode.GetActiveIter(out var iter))
                return;

            // All fields are written regardless of mode, so values on hidden pages also replace
            // the command's earlier ones.
            this.VpnConnectionCommand.VPNConnectionCommandType = (VPNConnectionCommandType)this.storeMode.GetValue(iter, COMBOBOX_COLUMN_VALUE);
            this.VpnConnectionCommand.Name = this.txtName.Text;
            this.VpnConnectionCommand.RunIn64Bits = this.chkRun64BitsMode.Active;
            this.VpnConnectionCommand.RunAsAdmin = this.chkRunAsAdministrator.Active;
            this.VpnConnectionCommand.IsBeforeDisconnectCommandEnabled = this.chkBeforeDisconnectVpnCommandEnabled.Active;
            this.VpnConnectionCommand.IsAfterConnectCommandEnabled = this.chkAfterConnectVpnCommandEnabled.Active;
            this.VpnConnectionCommand.AfterConnect = this.txtAfterConnectRun.Text;
            this.VpnConnectionCommand.BeforeDisconnect = this.txtBeforeVpnDisconnectRun.Text;
            this.VpnConnectionCommand.RouteIP = this.txtIP.Text;
            this.VpnConnectionCommand.RouteMask = this.txtMask.Text;
            this.VpnConnectionCommand.RouteInterface = this.txtInterface.Text;
            this.VpnConnectionCommand.RouteMetric = this.txtMetric.Text;
            this.VpnConnectionCommand.RouteGateway = this.txtGateway.Text;
            this.VpnConnectionCommand.RouteIsGatewayVpnIp = this.chkUseVpnIP.Active;
            this.VpnConnectionCommand.Delay = this.sbDelay.ValueAsInt;

            // Respond(Ok) makes a pending Run return Ok, and Hide closes the window without
            // destroying it.
            Respond(ResponseType.Ok);
            Hide();
        }
        #endregion
    }
}
