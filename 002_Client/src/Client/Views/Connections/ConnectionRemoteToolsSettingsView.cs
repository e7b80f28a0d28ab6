/*
 * Lets the user choose a connection's remote command mode in a Gtk form loaded from a builder
 * layout, and test the proxy that this mode would use. The constructor wires the widgets and then
 * loads two lists: the access modes and the Hub connections that can act as proxy. Changing the
 * mode shows or hides the proxy frame and switches the stack between a typed-server page and a
 * proxy-picker page. Every edit that affects those pages re-checks whether the test button is
 * enabled. Save writes back only the selected mode. The server, port and proxy choices feed only
 * OnTestConnection, which pings through a management client while a wait dialog runs.
 */
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.Utils;
using System;
using System.Linq;
using Client.Windows.Select;

namespace Client.Views.Connections
{
    public class ConnectionRemoteToolsSettingsView : BaseConnectionSettingsView
    {
        #region Constants

        /// <summary>
        /// Port used when none is chosen, and the value that makes the port button show the
        /// localized default label instead of a number.
        /// </summary>
        private const int DEFAULT_PORT = 8999;

        #endregion

        #region Fields - Gtk

#pragma warning disable 649
        [Gtk.Builder.Object]
        private readonly Gtk.ComboBox cbAccessMode;

        [Gtk.Builder.Object]
        private readonly Gtk.ListStore storeAccessMode;

        [Gtk.Builder.Object]
        private readonly Gtk.Label lblNotSupported;

        [Gtk.Builder.Object]
        private readonly Gtk.Frame frame;

        [Gtk.Builder.Object]
        private readonly Gtk.Stack stack;

        [Gtk.Builder.Object]
        private readonly Gtk.Button butTestConnection;

        [Gtk.Builder.Object]
        private readonly Gtk.Entry txtServerName;

        [Gtk.Builder.Object]
        private readonly Gtk.Button butPort;

        [Gtk.Builder.Object]
        private readonly Gtk.ComboBox cbProxy;

        [Gtk.Builder.Object]
        private readonly Gtk.ListStore storeProxy;
#pragma warning restore 649

        #endregion

        #region Fields

        private readonly Connection connection;

        /// <summary>
        /// Starts at DEFAULT_PORT and changes only through the port dialog or the port generator;
        /// nothing loads it from the connection.
        /// </summary>
        private int port = DEFAULT_PORT;

        #endregion

        #region  Constructors

        /// <summary>
        /// Creates a fresh builder and hands it to the private constructor, so the base view gets
        /// its "MainWidget" root from the same builder that fills this view's fields.
        /// </summary>
        public ConnectionRemoteToolsSettingsView(Connection connection) : this(connection, Helpers.BuilderHelper.CreateBuilder())
        {
        }

        private ConnectionRemoteToolsSettingsView(Connection connection, Gtk.Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            // Must come before anything touches the Gtk fields, since Autoconnect fills the
            // [Gtk.Builder.Object] fields that LoadSettings uses right after.
            builder.Autoconnect(this);
            Helpers.BuilderHelper.Translate(this);

            // Assigned before LoadSettings, which reads connection.RemoteCommand.Mode to pick the
            // current entry.
            this.connection = connection;

            this.LoadSettings();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Recomputed on every read, keeping only Hub connections sorted by their display text, so
        /// the combo and the browse window list them in the same order.
        /// </summary>
        private Connection[] AvailableProxyConnections => Kernel.ConnectionService.Connections.Where(c => c.ConnectionType == ConnectionType.Hub).OrderBy(d => d.ToString()).ToArray();

        /// <summary>
        /// Reads column 1 of storeProxy, where LoadSettings stores the Connection object; returns
        /// null when no row is active.
        /// </summary>
        private Connection SelectedProxyConnection
        {
            get
            {
                if (cbProxy.GetActiveIter(out var iter))
                {
                    return storeProxy.GetValue(iter, 1) as Connection;
                }

                return null;
            }
            // Walks the store and activates the first row whose connection ID matches; returning
            // true stops the Foreach, and if no row matches the active row is left as it was.
            set => storeProxy.Foreach((model, path, iter) =>
            {
                if (model.GetValue(iter, 1) is Connection entry && entry.ID == value.ID)
                {
                    cbProxy.SetActiveIter(iter);
                    return true;
                }
                else
                {
                    return false;
                }
            });
        }

        #endregion

        #region Methods

        #region Overrides

        /// <summary>
        /// With no active row the connection's mode is left unchanged; the method always returns
        /// true, so this view never blocks a save.
        /// </summary>
        public override bool Save()
        {
            if (cbAccessMode.GetActiveIter(out var iter))
            {
                connection.RemoteCommand.Mode = (RemoteCommandMode)storeAccessMode.GetValue(iter, 1);
            }

            return true;
        }

        #endregion

        #region Private

        private void LoadSettings()
        {
            // The predicate is true only for the value equal to the connection's current mode.
            Helpers.EnumHelper.PopulateLocalized<RemoteCommandMode>(cbAccessMode, value => value == connection.RemoteCommand.Mode);

            AvailableProxyConnections.ForEach(conn =>
            {
                // Column 0 holds the display text and column 1 the Connection object, which is the
                // layout SelectedProxyConnection reads back.
                storeProxy.AppendValues($"{conn}", conn);
            });
        }

        private void SetTestConnectionButtonState()
        {
            // && binds tighter than ||, so there are two separate cases. The "customProxy" page
            // needs a non-empty server name, and the "proxy" page needs a selected proxy. For
            // example, on "proxy" with an empty server name but a proxy chosen, the button is
            // enabled.
            butTestConnection.Sensitive = stack.VisibleChildName == "customProxy" && !string.IsNullOrEmpty(txtServerName.Text) ||
                                          stack.VisibleChildName == "proxy" && SelectedProxyConnection != null;
        }

        #endregion

        #region Events

        private void OnAccessModeChange(object sender, EventArgs args)
        {
            if (!cbAccessMode.GetActiveIter(out var iter))
            {
                return;
            }

            var mode = (RemoteCommandMode)storeAccessMode.GetValue(iter, 1);

            // Mode3 and Mode4 show the frame and Mode1 shows the not-supported label. Any other
            // mode hides both, and Mode3 and Mode4 hide the label.
            frame.Visible = mode == RemoteCommandMode.Mode3 || mode == RemoteCommandMode.Mode4;
            lblNotSupported.Visible = mode == RemoteCommandMode.Mode1;

            if (frame.Visible)
            {
                // Mode3 gets the typed-server page, Mode4 the proxy picker; the button state is
                // refreshed only here, while the frame is visible.
                stack.SetVisibleChildFull(mode == RemoteCommandMode.Mode3 ? "customProxy" : "proxy", Gtk.StackTransitionType.None);
                SetTestConnectionButtonState();
            }
        }

        private void OnServerNameChange(object sender, EventArgs args)
        {
            SetTestConnectionButtonState();
        }

        private void OnServerBrowse(object sender, EventArgs args)
        {
            // The { } pattern matches only a non-null host, so cancelling the selection leaves the
            // typed name untouched.
            if (Kernel.UIService.SelectHost() is { } host)
            {
                txtServerName.Text = host;
            }
        }

        private void OnSelectPort(object sender, EventArgs args)
        {
            // The dialog gets both the default and the current port. Apply takes the chosen port,
            // and Accept resets to the default. Any other response changes neither the port nor
            // the label. For example, Apply with 8999 chosen shows the default label rather than
            // "8999".
            PortSelectionWindow window = new PortSelectionWindow(DEFAULT_PORT, port);
            int response = window.Run();

            if (response == (int)Gtk.ResponseType.Apply)
            {
                this.port = window.Port;
                this.butPort.Label = this.port == DEFAULT_PORT ? UIResources.lblDefault : window.Port.ToString();
            }
            else if (response == (int)Gtk.ResponseType.Accept)
            {
                this.port = window.DefaultPort;
                this.butPort.Label = UIResources.lblDefault;
            }

            window.Destroy();
        }

        private void OnPortGenerator(object sender, EventArgs args)
        {
            // The current port goes in as the one-element array; a result of -1 keeps the current
            // port. The label then falls back to the translation keyed by the button's widget name
            // when the port equals DEFAULT_PORT.
            int result = Kernel.UIService.GeneratePort(new int[] { this.port });

            this.port = result == -1 ? this.port : result;
            this.butPort.Label = this.port == DEFAULT_PORT ? LocalizationManager.Source.GetTranslationWithNull(this.butPort.Name, LocalizationManager.UICulture) : this.port.ToString();
        }

        private void OnProxyChange(object sender, EventArgs args)
        {
            SetTestConnectionButtonState();
        }

        private void OnProxyBrowse(object sender, EventArgs args)
        {
            var w = new SelectEntryWindow();
            // The finally block destroys the window even if loading the list or running the dialog
            // throws.
            try
            {
                w.LoadConnectionList(AvailableProxyConnections);

                // Only an OK response with a Connection selected is applied, and it goes through
                // the setter, which matches the store row by ID.
                if (w.Run() == (int)Gtk.ResponseType.Ok && w.SelectedConnection is Connection conn)
                {
                    this.SelectedProxyConnection = conn;
                }
            }
            finally
            {
                w.Destroy();
            }
        }

        private void OnTestConnection(object sender, EventArgs args)
        {
            // With no mode selected the test does nothing and shows no message.
            if (!cbAccessMode.GetActiveIter(out var iter))
            {
                return;
            }

            // Mode4 sends the host of the selected proxy entry on DEFAULT_PORT; Mode3 sends the
            // typed host and chosen port; with no port picked, Mode3 pings DEFAULT_PORT.
            var mode = (RemoteCommandMode)storeAccessMode.GetValue(iter, 1);
            var server = string.Empty;
            var serverPort = DEFAULT_PORT;

            switch (mode)
            {
                case RemoteCommandMode.Mode3:
                    server = txtServerName.Text;
                    serverPort = port;
                    break;

                case RemoteCommandMode.Mode4:
                    server = SelectedProxyConnection.Host;
                    break;
            }

            // Captured inside the callback so the failure is reported after the wait dialog
            // returns, instead of being thrown from inside it.
            Exception exception = null;

            var appInfo = new ClientApplicationInfo
            {
                Version = Kernel.ApplicationService.Version,
                ApplicationPlatform = Kernel.ApplicationService.Descriptor.ClientPlatform,
                ApplicationSource = Kernel.ApplicationService.Descriptor.ClientApplication
            };

            // Built from the running application's version, platform and source plus the chosen
            // server and port.
            var proxyClient = new Daldevel.RemoteDesktopManager.Business.ProxyServer.ServerManagementClient(appInfo, server, serverPort);

            Kernel.UIService.ShowWaitProgress("Contacting Daldevel Proxy...", () =>
            {
                try
                {
                    proxyClient.Ping();
                }
                catch (Exception ex)
                {
                    exception = ex;
                }
            });

            if (exception == null)
            {
                Kernel.UIService.ShowMessage(MsgResources.ConnectionSuccessful);
            }
            else
            {
                // The exception message is appended on its own line beneath the generic failure
                // text.
                Kernel.UIService.ShowErrorMessage(MsgResources.ConnectionFailed + Environment.NewLine + exception.Message, false);
            }
        }

        #endregion

        #endregion
    }
}
