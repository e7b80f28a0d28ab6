using System;
using Client.Helpers;
using Gtk;
using Client;
using Client.Interfaces;
using Client.Views.Controls;
using Client.Windows.Select;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

using GLib;
using UI = Gtk.Builder.ObjectAttribute;

namespace Client.Views.Connections.ConnectionSettings.SshShellConnectionSettings
{
    /// <summary>
    /// Settings page for the main SSH target; it reacts to option changes from other pages and
    /// reports host edits.
    /// </summary>
    public class SshShellConnectionSettingsGeneralView : BaseSshShellConnectionSettingsView , IOptionChangeAware
    {
        private const int DEFAULT_PORT = 22;

        // Private Variables
        [UI] private readonly Entry txtHost = null;
        [UI] private readonly Entry txtUsername = null;
        [UI] private readonly Button butShowPassword = null;
        [UI] private readonly Button butPasswordGenerator = null;
        [UI] private readonly Button butBrowseHost = null;
        [UI] private readonly CheckButton ckbAlwaysAskPassword = null;
        [UI] private readonly Button butPort = null;
        [UI] private readonly SizeGroup grpCredentialConnectionID = null;

        private readonly PasswordEntry txtPassword;

        private int port;
        /// <summary>
        /// Set by the UseHostRepository option; while true an empty host is allowed on save.
        /// </summary>
        private bool UseHostRepository {set; get;}

        public SshShellConnectionSettingsGeneralView(Connection connection) : this(connection, BuilderHelper.CreateBuilder())
        {
        }

        // This constructor is required to avoid resources ambiguity.
        // As these views can be used for multiple connections that inherit their parent protocol settings (defined in another <Connection> node), 
        // resources files can cause conflict and throw a build error if resources in XAML have the same name.
        // Therefore, we reuse the same resource for every similar protocol settings views in our app. It also prevent to duplicate multiple Strings [Please update this documentation 
        // if you are planning to move or refactor this class or if a better sample of instruction could be found.Thank you]
        private SshShellConnectionSettingsGeneralView(Connection connection, Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);

            this.Translate();
            new PasswordVisibilityButton(builder.GetRawOwnedObject("butShowPassword"));
            txtPassword = new PasswordEntry(builder.GetRawOwnedObject("txtPassword"), butShowPassword)
            {
                TouchConnection = connection
            };
            this.LoadSettings(connection);
        }

        public void OptionChanged(string optionName, object option)
        {
            switch (optionName)
            {
                // SSH & ROSH
                case ("CredentialConnectionID"):
                {
                    // Only Manual credential source mode enables the widgets in
                    // grpCredentialConnectionID.
                    if (option is CredentialSourceMode mode)
                    {
                        foreach (Widget widget in grpCredentialConnectionID.Widgets)
                        {
                            widget.Sensitive = (mode == CredentialSourceMode.Manual);
                        }
                    }
                }break;

                case ("UseHostRepository"):
                {
                    if (option is bool useHostRepository)
                    {
                        UseHostRepository = useHostRepository;
                        // Host entry and browse button are disabled while the host repository
                        // supplies the host.
                        txtHost.Sensitive = !useHostRepository;
                        butBrowseHost.Sensitive = !useHostRepository;
                    }
                }break;
            }
        }

        // Save Settings to the Connection in Argument
        public override bool Save(Connection connection)
        {
            // Preconditions
            if (string.IsNullOrEmpty(txtHost.Text) && ! this.UseHostRepository)
            {
                // An empty host is an error only when the host repository is not used.
                UIManager.ShowErrorMessage(MsgResources.TheHostIsRequired);
                return false;
            }

            // Values in disabled fields are cleared in the widgets first, so a disabled field
            // saves as empty.
            txtUsername.Text = txtUsername.Sensitive ? txtUsername.Text : string.Empty;
            txtPassword.Password = txtPassword.Sensitive ? txtPassword.Password : string.Empty;

            // General values
            connection.Terminal.Host = txtHost.Sensitive ? txtHost.Text : string.Empty;
            // The port is saved as held, even when it was never changed from the loaded value.
            connection.Terminal.HostPort = port;
            connection.Terminal.Username = txtUsername.Text;

            connection.Terminal.AlwaysAskForPassword = ckbAlwaysAskPassword.Active;
            if(connection.Terminal.AlwaysAskForPassword)
            {
                // With always-ask on, no password is stored.
                txtPassword.Password = string.Empty;
            }
            connection.Terminal.Password = txtPassword.Password;

            return true;
        }

        private void LoadSettings(Connection connection)
        {
            txtHost.Text = connection.Terminal.Host;
            // A new entry keeps 0, which stands for the default port: the page starts from that port.
            port = connection.Terminal.HostPort > 0 ? connection.Terminal.HostPort : DEFAULT_PORT;
            butPort.Label = port.ToString();
            txtUsername.Text = connection.Terminal.Username;
            txtPassword.Password = connection.Terminal.Password;
            ckbAlwaysAskPassword.Active = connection.Terminal.AlwaysAskForPassword;
        }

        // On Browse button click, display a sorted host selection list
        private void OnBrowseHosts(object sender, EventArgs args)
        {
            // An empty or null selection keeps the current host.
            string host = UIManager.SelectHost();
            if (!string.IsNullOrEmpty(host))
            {
                txtHost.Text = host;
            }
        }

        private void OnPortGenerator(object sender, EventArgs args)
        {
            int port = UIManager.GeneratePort(this.port);
            // -1 from GeneratePort means no port was produced, so the current one stays.
            this.port = port == -1 ? this.port : port;
            butPort.Label = this.port == DEFAULT_PORT ? LocalizationManager.Source.GetTranslationWithNull(butPort.Name, LocalizationManager.UICulture) ?? DEFAULT_PORT.ToString() : this.port.ToString();
        }

        private void OnSelectPort(object sender, EventArgs args)
        {
            PortSelectionWindow window = new PortSelectionWindow(DEFAULT_PORT, this.port);
            string translation = LocalizationManager.Source.GetTranslationWithNull(butPort.Name, LocalizationManager.UICulture) ?? DEFAULT_PORT.ToString();
            int response = window.Run();
            // -10 is Apply (Save: the port typed) and -3 is Accept (Use default); any other
            // response changes nothing.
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
            window.Destroy();
        }

        private void ShowPasswordGenerator(object sender, EventArgs args)
        {
            string output = UIManager.ShowPasswordGenerator();
            // An empty generator result keeps the current password.
            txtPassword.Password = !string.IsNullOrEmpty(output) ? output : txtPassword.Password;
        }

        private void OnAlwaysAskPasswordToggle(object sender, EventArgs args)
        {
            txtPassword.Sensitive = butShowPassword.Sensitive = butPasswordGenerator.Sensitive = !ckbAlwaysAskPassword.Active;
        }

        private void OnHostChanged(object sender, EventArgs args)
        {
            // Other pages are told of every host edit through the option change manager.
            OptionChangeManager.SignalChanges(this, "Host", txtHost.Text);
        }
    }
}
