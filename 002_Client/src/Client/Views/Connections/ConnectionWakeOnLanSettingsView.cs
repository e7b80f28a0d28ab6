/*
 * Edits a connection's Wake-on-LAN broadcast address and port. The port is kept in a field rather
 * than a widget. LoadSettings reads it from the connection, the generator and the selection dialog
 * change it and relabel butPort, and Save writes it back along with the address text. Port 7
 * counts as the default, and while it is set the button shows a default label instead of the
 * number.
 */
using System;

using Gtk;

using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;

using Client.Helpers;
using Client.Windows.Select;
namespace Client.Views.Connections
{
    public class ConnectionWakeOnLanSettingsView : BaseConnectionSettingsView
    {
        /// <summary>
        /// The port treated as the default. While the port equals this value, butPort shows a
        /// default label rather than the number.
        /// </summary>
        private const int DEFAULT_PORT = 7;

        [Builder.Object]
        private readonly Entry txtLanBroadcastIp;
        [Builder.Object]
        private readonly Button butPort;
        
        private readonly Connection connection;

        private int port;

        public ConnectionWakeOnLanSettingsView(Connection connection) : this(connection, BuilderHelper.CreateBuilder())
        {
        }

        private ConnectionWakeOnLanSettingsView(Connection connection, Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            this.connection = connection;

            this.LoadSettings();
        }

        public override bool Save()
        {
            this.connection.WakeOnLANBroadcastIPAddress = this.txtLanBroadcastIp.Text;
            this.connection.WakeOnLANPort = this.port;
            return true;
        }
        
        private void LoadSettings()
        {
            this.txtLanBroadcastIp.Text = this.connection.WakeOnLANBroadcastIPAddress;
            
            this.port = this.connection.WakeOnLANPort;
            // For port 7 the label set by the builder is left as it is. Any other port, for
            // example 9, makes the button read "9".
            if (this.port != DEFAULT_PORT)
            {
                this.butPort.Label = this.port.ToString();
            }
        }
        
        private void OnPortGenerator(object sender, EventArgs args)
        {
            // GeneratePort receives the current port in its array argument. A result of -1 leaves
            // the port unchanged.
            int newPort = UIService.GeneratePort(new[] { this.port }, null);
            this.port = newPort == -1 ? this.port : newPort;

            // When the port is back at 7, the button label is looked up as a translation keyed by
            // the button's name.
            this.butPort.Label = this.port == 7 ? LocalizationManager.Source.GetTranslationWithNull(this.butPort.Name, LocalizationManager.UICulture) : this.port.ToString();
        }

        private void OnSelectPort(object sender, EventArgs args)
        {
            PortSelectionWindow diag = new PortSelectionWindow(DEFAULT_PORT, this.port);
            int result = diag.Run();

            // Apply takes the port the user chose, and Accept resets to the dialog's default port.
            // Any other response keeps the current port, and the dialog is destroyed in every
            // case.
            if (result == (int) ResponseType.Apply)
            {
                this.port = diag.Port;
                this.butPort.Label = this.port == 7 ? UIResources.lblDefault : diag.Port.ToString();
            }
            else if (result == (int) ResponseType.Accept)
            {
                this.port = diag.DefaultPort;
                this.butPort.Label = UIResources.lblDefault;
            }
            diag.Destroy();
        }


    }
}
