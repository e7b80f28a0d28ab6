/*
 * Edits host, IP, domain, user name and password for printer, device, server and workstation group
 * entries. The constructor wraps the password field with its visibility button and loads the
 * values from the connection. OptionChanged, given the credential source, enables the credential
 * fields only for a local source. Save blanks any field left disabled before copying all values
 * back onto the connection.
 */
using System;
using Client.Helpers;
using Client.Interfaces;
using Client.Views.Controls;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Gtk;

namespace Client.Views.Connections.GroupSettings
{
    [EditorForTypeDescriptor(typeof(GroupPrinterConnectionTypeDescriptor))]
    [EditorForTypeDescriptor(typeof(GroupDeviceConnectionTypeDescriptor))]
    [EditorForTypeDescriptor(typeof(GroupServerConnectionTypeDescriptor))]
    [EditorForTypeDescriptor(typeof(GroupWorkstationConnectionTypeDescriptor))]
    public class PrinterGroupSettingsView : BaseConnectionSettingsView, IOptionChangeAware
    {
        private readonly Connection connection;

        [Builder.Object]
        private readonly Entry txtDomain;
        [Builder.Object]
        private readonly Entry txtUsername;
        [Builder.Object]
        private readonly Entry txtHost;
        [Builder.Object]
        private readonly Entry txtIp;
        /// <summary>
        /// Size group holding the credential widgets; OptionChanged toggles them together and Save
        /// walks it to find disabled entries.
        /// </summary>
        [Builder.Object]
        private readonly SizeGroup grpCredentialConnectionID;
        private readonly PasswordEntry txtPassword;

        public PrinterGroupSettingsView(Connection connection)
            : this(connection, BuilderHelper.CreateBuilder())
        {
        }

        private PrinterGroupSettingsView(
            Connection connection,
            Builder builder)
            : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            this.connection = connection;

            new PasswordVisibilityButton(builder.GetRawOwnedObject("butPasswordVisibility"));
            // Wraps the raw password widget together with the visibility button, linking it to the
            // edited connection through TouchConnection.
            this.txtPassword = new PasswordEntry(builder.GetRawOwnedObject("txtPassword"), builder.GetObject("butPasswordVisibility") as Button)
            {
                TouchConnection = this.connection
            };

            LoadSettings(connection);
        }

        public override bool Save()
        {
            // Disabled entries are blanked first, so with a non-local credential source those
            // fields are saved as empty strings.
            foreach (Widget widget in grpCredentialConnectionID.Widgets)
            {
                Entry entry = widget as Entry;
                if (entry != null)
                    entry.Text = entry.Sensitive ? entry.Text : string.Empty;
            }

            connection.GroupDetails.Host = txtHost.Text;
            connection.GroupDetails.IP = txtIp.Text;
            connection.HostDomain = txtDomain.Text;
            connection.GroupDetails.UserName = txtUsername.Text;
            connection.HostPassword = this.txtPassword.Password;

            return true;
        }

        public void OptionChanged(string optionName, object option)
        {
            // Only the CredentialConnectionID option carrying a CredentialSourceMode is handled;
            // every other option is ignored.
            if (optionName != null && optionName == "CredentialConnectionID" && option is CredentialSourceMode)
            {
                foreach (Widget widget in grpCredentialConnectionID.Widgets)
                    widget.Sensitive = (CredentialSourceMode)option == CredentialSourceMode.Local;
            }
        }

        private void LoadSettings(Connection connection)
        {
            txtHost.Text = connection.GroupDetails.Host;
            txtIp.Text = connection.GroupDetails.IP;
            txtUsername.Text = connection.HostUserName;
            this.txtPassword.Password = connection.HostPassword;
            txtDomain.Text = connection.HostDomain;
        }

        void ShowPasswordGenerator(object sender, EventArgs args)
        {
            string password = UIManager.ShowPasswordGenerator(true);
            // A cancelled or empty generator result keeps the current password.
            this.txtPassword.Password = !string.IsNullOrEmpty(password) ? password : this.txtPassword.Password;
        }

        void ShowPossibleHost(object sender, EventArgs args)
        {
        }
    }
}
