/*
 * Edits the SSH gateway settings of a connection's terminal: whether a gateway is used, its host
 * and port, a credential mode with username and password or a credential repository entry, and a
 * private key handled by an embedded CredentialResolverPrivateKeySettingsView. The constructor
 * binds the builder widgets, inserts the private key page into the notebook, wraps the password
 * entry and then calls LoadSettings, which fills the widgets and both list stores from the
 * connection. Save either resets every gateway field when the gateway is off, or lets the private
 * key view save first and then writes the credential source, host, port, username, password and
 * repository ID. The chosen port lives in a field that only the port handlers and LoadSettings
 * change, and the toggle handlers keep widget sensitivity and visibility in step with the
 * checkboxes and the credential combo.
 */
using System;
using System.Collections.Generic;
using Client.Helpers;
using Gtk;
using Client;
using Client.Views.Controls;
using Client.Windows.Select;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;

using UI = Gtk.Builder.ObjectAttribute;

namespace Client.Views.Connections.ConnectionSettings.SshShellConnectionSettings
{
    public class SshShellConnectionSettingsGatewayView : BaseSshShellConnectionSettingsView
    {
        // Store indices
        private const int COMBOBOX_INDEX_VALUE = 1;
        /// <summary>
        /// credentialsStore rows are appended as (label, CredentialMode, ToolCredentialSource), so
        /// column 1 holds the mode and column 2 the source; credentialRepositoryStore rows are
        /// (full name, Connection), which COMBOBOX_INDEX_VALUE reads.
        /// </summary>
        private const int CREDENTIALS_INDEX_SSH_GATEWAY_CREDENTIAL_MODE = 1;
        private const int CREDENTIALS_INDEX_TOOL_CREDENTIAL_SOURCE = 2;

        /// <summary>
        /// When the port equals 22 the port button shows the translated button text instead of the
        /// number.
        /// </summary>
        private const int DEFAULT_PORT = 22;

        /// <summary>
        /// Its state picks the Save branch and, through OnConnectThroughSSHToggle, enables or
        /// disables both the general grid and the private key page.
        /// </summary>
        [UI]
        private readonly CheckButton ckbUseSSHGateway = null;
        [UI]
        private readonly Notebook notebook = null;
        [UI]
        private readonly Grid gridGeneral = null;
        [UI]
        private readonly Entry txtHost = null;
        [UI]
        private readonly Button butPort = null;
        [UI]
        private readonly ComboBox cbCredentials = null;
        [UI]
        private readonly ListStore credentialsStore = null;
        [UI]
        private readonly Entry txtUsername = null;
        [UI]
        private readonly Button butShowPassword = null;
        [UI]
        private readonly CheckButton ckbAlwaysAskPassword = null;
        [UI]
        private readonly ComboBox cbCredentialRepository = null;
        [UI]
        private readonly ListStore credentialRepositoryStore = null;
        /// <summary>
        /// The two size groups are used here as lists of widgets to show or hide for the chosen
        /// credential mode.
        /// </summary>
        [UI]
        private readonly SizeGroup sgGeneral = null;
        [UI]
        private readonly SizeGroup sgCredentialRepository = null;

        private readonly PasswordEntry txtPassword;
        /// <summary>
        /// Private key page; it saves its own fields into the connection from Save.
        /// </summary>
        private readonly CredentialResolverPrivateKeySettingsView view;

        /// <summary>
        /// Holds the chosen gateway port; it is read from the connection in LoadSettings and
        /// written on save.
        /// </summary>
        private int port;

        public SshShellConnectionSettingsGatewayView(Connection connection) : this(connection, BuilderHelper.CreateBuilder())
        {
        }

        // This constructor is required to avoid resources ambiguity.
        // As these views can be used for multiple connections that inherit their parent protocol settings (defined in another <Connection> node), 
        // resources files can cause conflict and throw a build error if resources in XAML have the same name.
        // Therefore, we reuse the same resource for every similar protocol settings views in our app. It also prevent to duplicate multiple Strings [Please update this documentation 
        // if you are planning to move or refactor this class or if a better sample of instruction could be found.Thank you]
        private SshShellConnectionSettingsGatewayView(Connection connection, Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);

            // The private key page is built from the connection's gateway key data and inserted at
            // index 1, making it the second notebook tab.
            view = new CredentialResolverPrivateKeySettingsView(connection.Terminal.ToSSHGatewayPrivateKey());
            notebook.InsertPage(view, new Label {Text = "[Private Key]", Name = "gbPrivateKey"}, 1);

            this.Translate();
            new PasswordVisibilityButton(builder.GetRawOwnedObject("butShowPassword"));
            txtPassword = new PasswordEntry(builder.GetRawOwnedObject("txtPassword"), butShowPassword)
            {
                TouchConnection = connection
            };
            // Runs last because it sets txtPassword.Password, so the password entry must already
            // exist.
            this.LoadSettings(connection);
        }

        // Credentials
        private CredentialMode CurrentCredentialMode
        {
            get
            {
                // With no active row the mode falls back to Inherit, which also makes
                // CurrentCredentials null.
                return cbCredentials.GetActiveIter(out TreeIter iter)
                    ? (CredentialMode) credentialsStore.GetValue(iter, CREDENTIALS_INDEX_SSH_GATEWAY_CREDENTIAL_MODE)
                    : CredentialMode.Inherit;
            }
        }

        private Connection CurrentCredentials
        {
            get
            {
                // Only Host mode reads the repository combo; in any other mode, or with no
                // repository row selected, this is null and Save writes an empty connection ID.
                return CurrentCredentialMode == CredentialMode.Host && cbCredentialRepository.GetActiveIter(out TreeIter iter)
                    ? (Connection) credentialRepositoryStore.GetValue(iter, COMBOBOX_INDEX_VALUE) : null;
            }
        }

        // Save Settings to the Connection in Argument
        public override bool Save(Connection connection)
        {
            connection.Terminal.UseSSHGateway = ckbUseSSHGateway.Active;
            // Turning the gateway off discards all gateway values: texts become empty, the port 0,
            // the source Inherit, the key type PrivateKeyData and the passphrase prompt true.
            if (!connection.Terminal.UseSSHGateway)
            {
                connection.Terminal.SSHGatewayHost = string.Empty;
                connection.Terminal.SSHGatewayPort = 0;
                connection.Terminal.SSHGatewayUsername = string.Empty;
                connection.Terminal.SSHGatewayPassword = string.Empty;
                connection.Terminal.SSHGatewayCredentialSource = ToolCredentialSource.Inherit;
                connection.Terminal.SSHGatewayCredentialConnectionID = string.Empty;
                connection.Terminal.SSHGatewayCredentialDynamicValue = string.Empty;
                connection.Terminal.SSHGatewayCredentialDynamicDescription = string.Empty;
                connection.Terminal.SSHGatewayCredentialConnectionGroup = string.Empty;
                connection.Terminal.SSHGatewayPrivateKeyType = PrivateKeyType.PrivateKeyData;
                connection.Terminal.SSHGatewayPrivateKeyConnectionID = string.Empty;
                connection.Terminal.SSHGatewayPrivateKeyFileName = string.Empty;
                connection.Terminal.SSHGatewayPrivateKeyData = string.Empty;
                connection.Terminal.SSHGatewayPrivateKeyPassPhrase = string.Empty;
                connection.Terminal.SSHGatewayPrivateKeyPromptForPassPhrase = true;
            }
            else
            {
                // Private Key
                if (!view.SaveGatewayPrivateKeyData(connection))
                {
                    // The private key is saved first; if that fails Save returns false before any
                    // credential field is written, though UseSSHGateway has already been set
                    // above.
                    return false;
                }

                // Credential
                if (!cbCredentials.GetActiveIter(out TreeIter iter))
                {
                    // Normally a row is active, since LoadSettings forces row 0 when the saved
                    // source matched none.
                    return false;
                }
                // The source comes from column 2 of the chosen row, e.g. the Dynamic row stores
                // ToolCredentialSource.DynamicCredential.
                connection.Terminal.SSHGatewayCredentialSource = (ToolCredentialSource)credentialsStore.GetValue(iter, CREDENTIALS_INDEX_TOOL_CREDENTIAL_SOURCE);
                connection.Terminal.SSHGatewayHost = txtHost.Text;
                // Written from the field as it stands, so a port loaded as 0 and never changed is
                // saved as 0.
                connection.Terminal.SSHGatewayPort = port;
                connection.Terminal.SSHGatewayUsername = txtUsername.Text;
                connection.Terminal.SSHGatewayPassword = txtPassword.Password;
                connection.Terminal.SSHGatewayCredentialConnectionID = CurrentCredentials?.ID.ToString() ?? string.Empty;
            }

            return true;
        }

        // On using SSH Gateway, toggle on or off the view entries 
        private void OnConnectThroughSSHToggle(object sender, EventArgs args)
        {
            // The private key page and the general grid share the checkbox state, so both are
            // editable only while a gateway is used.
            view.Sensitive = gridGeneral.Sensitive = ckbUseSSHGateway.Active;
        }

        // Prepare view with the selected credential mode
        // Show and hide some entries depending on the credential mode
        private void OnCredentialsChange(object sender, EventArgs args)
        {
            // The two groups are exclusive: sgGeneral widgets show for every mode but Host,
            // sgCredentialRepository widgets only for Host.
            sgGeneral.Widgets.ForEach(widget => widget.Visible = CurrentCredentialMode != CredentialMode.Host);
            sgCredentialRepository.Widgets.ForEach(widget => widget.Visible = CurrentCredentialMode == CredentialMode.Host);
        }

        private void OnPortGenerator(object sender, EventArgs args)
        {
            // A result of -1 keeps the current port, e.g. with 2222 selected and -1 returned the
            // port stays 2222 and the label reads 2222; a result of 22 shows the translated text.
            int port = UIManager.GeneratePort(this.port);
            this.port = port == -1 ? this.port : port;
            butPort.Label = this.port == DEFAULT_PORT ? LocalizationManager.Source.GetTranslationWithNull(butPort.Name, LocalizationManager.UICulture) : this.port.ToString();
        }

        private void OnSelectPort(object sender, EventArgs args)
        {
            // The window gets the default and the current port; the translation is looked up
            // before Run so both accepted responses can use it.
            PortSelectionWindow window = new PortSelectionWindow(DEFAULT_PORT, this.port);
            string translation = LocalizationManager.Source.GetTranslationWithNull(butPort.Name, LocalizationManager.UICulture);
            int response = window.Run();
            // -10 is Gtk Apply, taking the port typed in the window; -3 is Accept, resetting to
            // the default; any other response leaves port and label unchanged.
            if (response == -10)
            {
                port = window.Port;
                butPort.Label = port == DEFAULT_PORT ? translation : window.Port.ToString();
            }
            else if(response == -3)
            {
                port = window.DefaultPort;
                butPort.Label = translation;
            }
            // The window is destroyed whatever the response.
            window.Destroy();
        }

        private void OnAlwaysAskPasswordToggle(object sender, EventArgs args)
        {
            // The show-password button is disabled together with the entry while the password is
            // always asked.
            txtPassword.Sensitive = butShowPassword.Sensitive = !ckbAlwaysAskPassword.Active;
        }

        private void OnCredentialRepositoryBrowse(object sender, EventArgs args)
        {

        }

        private void LoadSettings(Connection connection)
        {
            ckbUseSSHGateway.Active = connection.Terminal.UseSSHGateway;
            txtHost.Text = connection.Terminal.SSHGatewayHost;
            txtUsername.Text = connection.Terminal.SSHGatewayUsername;
            txtPassword.Password = connection.Terminal.SSHGatewayPassword;
            port = connection.Terminal.SSHGatewayPort;
            // A saved port of 0 or 22 leaves the button label as the builder defined it.
            if (port > 0 && port != DEFAULT_PORT)
            {
                butPort.Label = port.ToString();
            }

            // Maps each mode to the source stored in column 2 and appends one row per mode; Manual
            // maps to None.
            void AppendCredentialMode(CredentialMode mode, string value)
            {
                ToolCredentialSource type;
                switch(mode)
                {
                    case CredentialMode.Host:
                        type = ToolCredentialSource.HostCredential;
                        break;
                    case CredentialMode.Dynamic:
                        type = ToolCredentialSource.DynamicCredential;
                        break;
                    case CredentialMode.Manual:
                        type = ToolCredentialSource.None;
                        break;
                    case CredentialMode.Inherit:
                        type = ToolCredentialSource.Inherit;
                        break;
                    case CredentialMode.PrivateKey:
                        type = ToolCredentialSource.PrivateKey;
                        break;
                    case CredentialMode.Vault:
                        type = ToolCredentialSource.Vault;
                        break;
                    default:
                        type = ToolCredentialSource.Undefined;
                        break;
                }
                // Each appended mode maps to a distinct source, so at most one row matches the
                // saved source.
                TreeIter iter = credentialsStore.AppendValues(value, mode, type);
                if(type == connection.Terminal.SSHGatewayCredentialSource)
                {
                    // The row whose source matches the saved one becomes active; if none match,
                    // the first row is made active below.
                    cbCredentials.SetActiveIter(iter);
                }
            }

            // Inherit is never appended, so a connection saved with Inherit matches no row.
            AppendCredentialMode(CredentialMode.Manual, Resources.SshShell_GeneralTabUsernameLabel + " / " + Resources.SshShell_GeneralTabPasswordLabel);
            AppendCredentialMode(CredentialMode.Dynamic, Resources.DynamicCredential);
            AppendCredentialMode(CredentialMode.PrivateKey, Resources.PrivateKeyAndPassPhrase);
            AppendCredentialMode(CredentialMode.Host, Resources.CredentialRepository);
            AppendCredentialMode(CredentialMode.Vault, Resources.VaultCredential);

            // Forces a selection when the saved source matches no row, since Save fails with no
            // active credential mode.
            if (cbCredentials.Active < 0)
            {
                // Row 0 is the Manual row, the first one appended.
                cbCredentials.Active = 0;
            }

            // The engine's entries are copied into a list so they can be sorted before being
            // shown.
            List<Connection> credentials = new List<Connection>();
            foreach (Connection credential in EngineCurrencyManager.CurrentUIEngine.CredentialsAndCredentialDataEntries)
            {
                credentials.Add(credential);
            }

            // Ordinal comparison orders by character code, so "Zeta" comes before "alpha".
            credentials.Sort((a, b) => string.Compare(a.NameFull, b.NameFull, System.StringComparison.Ordinal));
            credentials.ForEach(value =>
            {
                TreeIter iter = credentialRepositoryStore.AppendValues(value.NameFull, value);
                // The match is by ID string; if no entry matches, the repository combo stays
                // unselected and CurrentCredentials stays null.
                if(value.ID.ToString() == connection.Terminal.SSHGatewayCredentialConnectionID)
                {
                    cbCredentialRepository.SetActiveIter(iter);
                }
            });
        }
    }
}
