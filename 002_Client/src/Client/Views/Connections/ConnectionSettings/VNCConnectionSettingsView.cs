/*
 * Builds the VNC settings page for a connection, filling widgets from connection.VNC and copying
 * them back in Save. The port is not held in a widget: it lives in the port field, is initialised
 * in LoadSettings from the stored port or 5900, changes through the PortGenerator and SelectPort
 * handlers, and is written by Save. Combo boxes are filled from enum values in LoadSettings and
 * the constructor, and Save reads them back from model column 1. OptionChanged switches the
 * sensitivity of the credential widgets or the host controls, and Save turns disabled fields into
 * empty values before storing them. OnHostChanged forwards host edits to other pages through
 * OptionChangeManager.
 */
using Client.Helpers;
using Client.Interfaces;
using Client.Views.Connections;
using Client.Views.Controls;
using Client.Windows.Select;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Gtk;
using System;

namespace Client.Views.Connections.ConnectionSettings
{
    [EditorForTypeDescriptor(typeof(VNCConnectionTypeDescriptor))]
    public class VNCConnectionSettingsView : BaseConnectionSettingsView, IOptionChangeAware
    {
        /// <summary>
        /// The standard VNC port; LoadSettings uses it when the stored port is 0 or less, and the
        /// port handlers show a translated label when it is selected.
        /// </summary>
        private const int DEFAULT_PORT = 5900;

        [Builder.Object] private readonly Button btnPort;
        [Builder.Object] private readonly Button butHost;

        [Builder.Object] private readonly Entry txtHost;
        [Builder.Object] private readonly Entry txtUsername;
        [Builder.Object] private readonly Entry txtDomain;
        [Builder.Object] private readonly Entry txtProxy;

        [Builder.Object] private readonly CheckButton chkScaled;
        [Builder.Object] private readonly CheckButton chkViewOnly;
        [Builder.Object] private readonly CheckButton chkDisableClipboard;
        [Builder.Object] private readonly CheckButton chkEmulateThreeButton;
        [Builder.Object] private readonly CheckButton chkSwapMouseButtons;
        [Builder.Object] private readonly CheckButton chkTrackMouseMovement;

        [Builder.Object] private readonly ComboBox cbPreferredEncoding;
        [Builder.Object] private readonly ComboBox cbColorDepth;
        [Builder.Object] private readonly ComboBox cbMouseCursor;
        [Builder.Object] private readonly ComboBox cbRenderingEngine;
        [Builder.Object] private readonly ComboBox cbAlt;
        [Builder.Object] private readonly ComboBox cbControl;
        [Builder.Object] private readonly ComboBox cbShift;
        [Builder.Object] private readonly ComboBox cbWindows;
        [Builder.Object] private readonly ComboBox cbCommand;

        [Builder.Object] private readonly SpinButton sbCustomCompressionLevel;
        [Builder.Object] private readonly SpinButton sbJPEGCompressionLevel;
        /// <summary>
        /// OptionChanged sets the sensitivity of every widget in this group at once, so which
        /// controls follow the credential source depends on the group's membership, not on code
        /// here.
        /// </summary>
        [Builder.Object] private readonly SizeGroup grpCredentialConnectionID;

        private readonly PasswordEntry txtVNCPassword;
        private readonly PasswordEntry txtPassword;
        /// <summary>
        /// Key choices shared by the four modifier combos; the constructor builds it before
        /// LoadSettings reads it.
        /// </summary>
        private readonly VNCKeySymbol[] availableVNCKeys;
        private readonly Connection connection;

        public VNCConnectionSettingsView(Connection connection) : this(connection, BuilderHelper.CreateBuilder())
        { }

        private bool UseHostRepository { get; set; }

        /// <summary>
        /// The current port; btnPort's label only displays it, and Save stores this field.
        /// </summary>
        int port = DEFAULT_PORT;

        public void OptionChanged(string optionName, object option)
        {
            switch (optionName)
            {
                case "CredentialConnectionID":

                    if (!(option is CredentialSourceMode type))
                    {
                        break;
                    }

                    var embedded = type == CredentialSourceMode.Empty;

                    // Mode Empty enables every grouped widget and any other mode disables them
                    // all; Save then blanks whichever of them are disabled.
                    foreach (var item in grpCredentialConnectionID.Widgets)
                    {
                        item.Sensitive = embedded;
                    }
                    break;
                case "UseHostRepository":

                    if (!(option is bool))
                    {
                        break;
                    }

                    var useHostRepository = (bool)option;

                    this.UseHostRepository = useHostRepository;
                    // The browse button follows the host entry, so a repository-supplied host can
                    // be neither typed nor picked.
                    txtHost.Sensitive = !useHostRepository;
                    butHost.Sensitive = !useHostRepository;
                    break;
            }
        }

        public override bool Save()
        {
            // A host is required in the full editor (new entries open in it, as NewConnection) when
            // the host repository is not supplying it.
            if (this.ConnectionEditMode == ConnectionEditMode.NewConnection && string.IsNullOrEmpty(txtHost.Text) && !UseHostRepository)
            {
                // Returning false here stops the save before anything is written to
                // connection.VNC.
                UIManager.ShowErrorMessage(MsgResources.TheHostIsRequired);
                return false;
            }

            // Disabled fields are cleared in the widgets themselves before the copies below, so
            // those copies need no sensitivity test of their own.
            this.txtDomain.Text = this.txtDomain.Sensitive ? this.txtDomain.Text : string.Empty;
            this.txtUsername.Text = this.txtUsername.Sensitive ? this.txtUsername.Text : string.Empty;
            this.txtPassword.Password = this.txtPassword.Sensitive ? this.txtPassword.Password : string.Empty;
            this.txtVNCPassword.Password = this.txtVNCPassword.Sensitive ? this.txtVNCPassword.Password : string.Empty;

            // The host is handled differently: sensitivity is tested inline, and txtHost's text is
            // left as it is.
            connection.VNC.Host = txtHost.Sensitive ? txtHost.Text : string.Empty;
            // port is the field kept up to date by the port handlers, not a widget value.
            connection.VNC.Port = port;
            connection.VNC.Password = txtVNCPassword.Password;
            connection.VNC.MsUser = txtUsername.Text;
            connection.VNC.MsDomain = txtDomain.Text;
            connection.VNC.MsPassword = txtPassword.Password;
            connection.VNC.Scaled = chkScaled.Active;
            connection.VNC.ViewOnly = chkViewOnly.Active;
            connection.VNC.DisableClipboard = chkDisableClipboard.Active;
            connection.VNC.EmulateThreeButton = chkEmulateThreeButton.Active;
            connection.VNC.SwapMouseButtons = chkSwapMouseButtons.Active;
            connection.VNC.TrackMouseMovement = chkTrackMouseMovement.Active;
            connection.VNC.CustomCompressionLevel = sbCustomCompressionLevel.ValueAsInt;
            connection.VNC.JPEGCompressionLevel = sbJPEGCompressionLevel.ValueAsInt;
            connection.VNC.ProxyHost = txtProxy.Text;

            // Each combo is read from column 1 of its model and cast to its enum, reusing one iter
            // variable; a combo with no active row leaves the stored value unchanged.
            if (this.cbColorDepth.GetActiveIter(out var item))
            {
                connection.VNC.ScreenColorDepth = (VNCColorDepth)this.cbColorDepth.Model.GetValue(item, 1);
            }

            if (this.cbMouseCursor.GetActiveIter(out item))
            {
                connection.VNC.MouseCursorMode = (VNCCursorMode)this.cbMouseCursor.Model.GetValue(item, 1);
            }

            if (this.cbPreferredEncoding.GetActiveIter(out item))
            {
                connection.VNC.PreferredEncoding = (VNCEncoding)(this.cbPreferredEncoding.Model.GetValue(item, 1));
            }

            if (this.cbAlt.GetActiveIter(out item))
            {
                var value = this.cbAlt.Model.GetValue(item, 1);
                this.connection.VNC.AltKeySymbol = (VNCKeySymbol)value;
            }

            if (this.cbControl.GetActiveIter(out item))
            {
                this.connection.VNC.CtrlKeySymbol = (VNCKeySymbol)(this.cbControl.Model.GetValue(item, 1));
            }

            if (this.cbShift.GetActiveIter(out item))
            {
                this.connection.VNC.ShiftKeySymbol = (VNCKeySymbol)(this.cbShift.Model.GetValue(item, 1));
            }

            // cbCommand is not read here; its value is not saved by this method.
            if (this.cbWindows.GetActiveIter(out item))
            {
                connection.VNC.WindowskeySymbol = (VNCKeySymbol)(this.cbWindows.Model.GetValue(item, 1));
            }

            // The renderer is stored by its enum name, which is how the constructor selects it.
            if (this.cbRenderingEngine.GetActiveIter(out item))
            {
                connection.VNC.RenderingEngine = this.cbRenderingEngine.Model.GetValue(item, 1).ToString();
            }

            return true;
        }

        void BrowseHosts(object sender, System.EventArgs args)
        {
            // Only a non-empty selection replaces the host; an empty or null result keeps what is
            // typed.
            var value = UIService.SelectHost();

            if (!string.IsNullOrEmpty(value))
            {
                txtHost.Text = value;
            }
        }

        /// <summary>
        /// Autoconnect runs first so the fields are bound. The rendering combo is filled here from
        /// the stored renderer name instead of in LoadSettings, and availableVNCKeys must be
        /// assigned before LoadSettings passes it to the four key combos.
        /// </summary>
        VNCConnectionSettingsView(Connection connection, Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            InitializeRenderingEngineComboBox(cbRenderingEngine, connection.VNC.RenderingEngine);

            // Visibility buttons for the VNC password and the account password; each widget is
            // also handed to its PasswordEntry below.
            new PasswordVisibilityButton(builder.GetRawOwnedObject("butShowPasswordVNCPassword"));
            new PasswordVisibilityButton(builder.GetRawOwnedObject("butShowPassword"));

            // Only the VNC password entry is given TouchConnection; the account password entry is
            // created without it.
            txtVNCPassword = new PasswordEntry(builder.GetRawOwnedObject("txtVNCPassword"), builder.GetObject("butShowPasswordVNCPassword") as Button) { TouchConnection = connection };
            new PasswordStrengthEntry(builder.GetRawOwnedObject("txtVNCPasswordStrength"), txtVNCPassword);

            txtPassword = new PasswordEntry(builder.GetRawOwnedObject("txtPassword"), builder.GetObject("butShowPassword") as Button);
            new PasswordStrengthEntry(builder.GetRawOwnedObject("txtPasswordStrength"), txtPassword);

            this.connection = connection;

            this.availableVNCKeys = new VNCKeySymbol[]
            {
                VNCKeySymbol.None,
                VNCKeySymbol.Alt,
                VNCKeySymbol.Ctrl,
                VNCKeySymbol.Shift,
                VNCKeySymbol.Windows
            };

            LoadSettings(connection);
        }

        /// <summary>
        /// Lists the renderers; the one named by the entry (by enum name) is selected, else the
        /// first.
        /// </summary>
        static void InitializeRenderingEngineComboBox(ComboBox comboBox, string renderingEngine)
        {
            // The comparison ignores case, so a stored name that differs from the enum name only
            // in case still selects its renderer.
            comboBox.PopulateLocalized<Client.Enums.RendererType>(value => string.Equals(value.ToString(), renderingEngine, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// The lambdas capture the connection parameter, which is the same object as the field at
        /// the one call in the constructor.
        /// </summary>
        void LoadSettings(Connection connection)
        {
            EnumHelper.PopulateLocalized<VNCColorDepth>(cbColorDepth, value => value == connection.VNC.ScreenColorDepth);
            EnumHelper.PopulateLocalized<VNCCursorMode>(cbMouseCursor, value => value == connection.VNC.MouseCursorMode);
            EnumHelper.PopulateLocalized<VNCEncoding>(cbPreferredEncoding, value => value == connection.VNC.PreferredEncoding);

            // All four modifier combos list the same five keys from availableVNCKeys, each
            // preselecting the row that equals its own stored symbol.
            EnumHelper.PopulateLocalizedFromList(cbAlt, availableVNCKeys, value => value == connection.VNC.AltKeySymbol);
            EnumHelper.PopulateLocalizedFromList(cbControl, availableVNCKeys, value => value == connection.VNC.CtrlKeySymbol);
            EnumHelper.PopulateLocalizedFromList(cbShift, availableVNCKeys, value => value == connection.VNC.ShiftKeySymbol);
            EnumHelper.PopulateLocalizedFromList(cbWindows, availableVNCKeys, value => value == connection.VNC.WindowskeySymbol);

            txtHost.Text = connection.VNC.Host;

            // A new entry keeps 0, which stands for the default port: the page starts from that port.
            port = connection.VNC.Port > 0 ? connection.VNC.Port : DEFAULT_PORT;
            // Here the label shows the plain number, such as "5900", while the port handlers show
            // the translated default label when the port is 5900.
            btnPort.Label = port.ToString();

            txtVNCPassword.Password = connection.VNC.Password;
            txtUsername.Text = connection.VNC.MsUser;
            txtDomain.Text = connection.VNC.MsDomain;

            txtPassword.Password = connection.VNC.MsPassword;
            chkScaled.Active = connection.VNC.Scaled;
            chkViewOnly.Active = connection.VNC.ViewOnly;
            chkDisableClipboard.Active = connection.VNC.DisableClipboard;
            chkEmulateThreeButton.Active = connection.VNC.EmulateThreeButton;
            chkSwapMouseButtons.Active = connection.VNC.SwapMouseButtons;
            chkTrackMouseMovement.Active = connection.VNC.TrackMouseMovement;
            sbCustomCompressionLevel.Value = connection.VNC.CustomCompressionLevel;
            sbJPEGCompressionLevel.Value = connection.VNC.JPEGCompressionLevel;
            txtProxy.Text = connection.VNC.ProxyHost;
        }

        void PortGenerator(object sender, System.EventArgs args)
        {
            // The current port is passed in an array; a result of -1 means no port was produced,
            // and the current value is kept.
            var selectedPort = UIService.GeneratePort(new int[] { port });

            port = selectedPort == -1 ? port : selectedPort;

            // Example: generating 5900 restores the translated default label (or "5900" without
            // one), while 5901 shows "5901".
            btnPort.Label = port == DEFAULT_PORT ? LocalizationManager.Source.GetTranslationWithNull(btnPort.Name, LocalizationManager.UICulture) ?? DEFAULT_PORT.ToString() : port.ToString();
        }

        void SelectPort(object sender, System.EventArgs args)
        {
            // message is resolved before the dialog runs: it is the translation keyed by the
            // button's widget name, or "5900" when there is none.
            var portSelectionWindow = new PortSelectionWindow(DEFAULT_PORT, port);
            var message = LocalizationManager.Source.GetTranslationWithNull(btnPort.Name, LocalizationManager.UICulture) ?? DEFAULT_PORT.ToString();
            var result = portSelectionWindow.Run();

            // Apply takes the chosen port, so choosing 5901 shows "5901" and choosing 5900 shows
            // message. Accept resets the port to the window's DefaultPort and always shows
            // message. Any other response leaves port and label unchanged.
            if (result == (int)ResponseType.Apply)
            {
                port = portSelectionWindow.Port;
                btnPort.Label = port == DEFAULT_PORT ? message : port.ToString();
            }
            else if (result == (int)ResponseType.Accept)
            {
                port = portSelectionWindow.DefaultPort;
                btnPort.Label = message;
            }

            // The window is destroyed after every response, including ones that change nothing.
            portSelectionWindow.Destroy();
        }

        void ShowPasswordGenerator(object sender, System.EventArgs args)
        {
            var pwd = UIManager.ShowPasswordGenerator(true);
            // A null or empty result keeps the current account password.
            this.txtPassword.Password = !string.IsNullOrEmpty(pwd) ? pwd : this.txtPassword.Password;
        }

        void ShowPasswordGeneratorVNC(object sender, System.EventArgs args)
        {
            var pwd = UIManager.ShowPasswordGenerator(true);
            // This handler fills the VNC password, while ShowPasswordGenerator fills the account
            // password; both keep the current value when the generator returns nothing.
            this.txtVNCPassword.Password = !string.IsNullOrEmpty(pwd) ? pwd : this.txtVNCPassword.Password;
        }

        void OnHostChanged(object sender, EventArgs args)
        {
            // Sends the current host text under the name "Host", with this view as the sender,
            // each time this handler runs.
            OptionChangeManager.SignalChanges(this, "Host", this.txtHost.Text);
        }
    }
}
