/*
 * Edits the user settings for a username, a password and an option to append an RSA SecurID code
 * taken from a chosen connection. The constructor binds the builder widgets, wraps the password
 * entry with visibility and strength controls, and loads the stored values. It also lists the
 * eligible connections in storeRSASecurID and preselects the stored one. RSASecurIDConnection
 * reads the chosen connection back; OnOk validates against it and saves, OnClear resets the
 * fields, and OnAppendRSASecurIDToggle enables the combo only while the option is checked.
 */
using System;
using System.Linq;
using Client.Helpers;
using Client.Views.Controls;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Gtk;
using Connection = Daldevel.RemoteDesktopManager.Business.Connection;

namespace Client.Windows.MyAccountSettings
{
    public class CyberArkMyAccountSettingsWindow : BaseModalDialog
    {
        #region Gtk Widgets

        [Gtk.Builder.Object] private readonly Gtk.Entry txtUsername;
        [Gtk.Builder.Object] private readonly Gtk.CheckButton chkAppendRSACodeToPassword;
        [Gtk.Builder.Object] private readonly Gtk.ComboBox cbRSASecurID;
        [Gtk.Builder.Object] private readonly Gtk.ListStore storeRSASecurID;

        private readonly PasswordEntry txtPassword;

        #endregion

        #region Fields

        /// <summary>
        /// Columns of storeRSASecurID: the connection name is appended at 0 and the Connection
        /// object itself at 1.
        /// </summary>
        private const int COMBOBOX_COLUMN_NAME = 0;
        private const int COMBOBOX_COLUMN_VALUE = 1;

        #endregion

        #region Constructors

        public CyberArkMyAccountSettingsWindow() :
            this(BuilderHelper.CreateBuilder(
                "/opt/daldevel/daldevel/Linux/RemoteDesktopManager/Core/Client/Windows/MyAccountSettings/CyberArkMyAccountSettingsWindow.cs"
                )
            )
        {
        }

        private CyberArkMyAccountSettingsWindow(Gtk.Builder builder) :
            base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            new PasswordVisibilityButton(builder.GetRawOwnedObject("butPasswordVisibility"));
            this.txtPassword = new PasswordEntry(builder.GetRawOwnedObject("txtPassword"),
                builder.GetObject("butPasswordVisibility") as Gtk.Button);

            // The strength indicator is given txtPassword, so it has to be built after that
            // PasswordEntry exists.
            new PasswordStrengthEntry(builder.GetRawOwnedObject("txtPasswordStrength"), this.txtPassword);

            this.txtUsername.Text = DataSourceService.UserSettings.CyberArkUsername;
            this.txtPassword.Password = DataSourceService.UserSettings.CyberArkPassword;
            this.chkAppendRSACodeToPassword.Active = DataSourceService.UserSettings.CyberArkAppendRSASecurIDCodeToPassword;

            // Only RSASecurID connections whose credential type is None are offered.
            foreach (Connection connection in ConnectionManager.Connections.Where(conn => conn.ConnectionType == ConnectionType.RSASecurID && conn.Credentials.CredentialType == CredentialResolverConnectionType.None))
            {
                TreeIter iter = this.storeRSASecurID.AppendValues(connection.Name, connection);
                // Matches by comparing the connection ID as a string with the stored ID; with no
                // match nothing is selected, and RSASecurIDConnection then returns null.
                if (connection.ID.ToString() == DataSourceService.UserSettings.CyberArkRSASecurIDConnectionID)
                    this.cbRSASecurID.SetActiveIter(iter);
            }
        }

        #endregion
        #region Properties

        /// <summary>
        /// The Connection in the selected row, or null when no row is selected or the value column
        /// does not hold a Connection.
        /// </summary>
        private Connection RSASecurIDConnection
        {
            get
            {
                TreeIter iter;
                if (!this.cbRSASecurID.GetActiveIter(out iter))
                    return null;

                return this.storeRSASecurID.GetValue(iter, COMBOBOX_COLUMN_VALUE) as Connection;
            }
        }

        #endregion

        #region Events

        private void OnOk(object sender, EventArgs args)
        {
            // The checks run if the username or password is filled, or if the append option is on
            // with no connection chosen. Example: with every field empty, the option on and no
            // connection, the block is entered and the username message shows before the
            // connection message.
            if (!String.IsNullOrEmpty(this.txtUsername.Text) || !String.IsNullOrEmpty(this.txtPassword.Password) || (this.chkAppendRSACodeToPassword.Active && this.RSASecurIDConnection == null))
            {
                if (String.IsNullOrEmpty(this.txtUsername.Text))
                {
                    UIService.ShowValidationMessage(MsgResources.TheUserNameIsRequired);
                    return;
                }

                if (String.IsNullOrEmpty(this.txtPassword.Password))
                {
                    UIService.ShowValidationMessage(MsgResources.ThePasswordIsRequired);
                    return;
                }

                if (this.chkAppendRSACodeToPassword.Active && this.RSASecurIDConnection == null)
                {
                    UIService.ShowValidationMessage(MsgResources.TheRSASecurIDCredentialIsRequired);
                    return;
                }
            }

            DataSourceService.UserSettings.CyberArkUsername = this.txtUsername.Text;
            DataSourceService.UserSettings.CyberArkPassword = this.txtPassword.Password;
            DataSourceService.UserSettings.CyberArkAppendRSASecurIDCodeToPassword = this.chkAppendRSACodeToPassword.Active;
            // The connection ID is kept only while the option is on; when unchecked, or checked
            // with no connection, it is stored as an empty string.
            DataSourceService.UserSettings.CyberArkRSASecurIDConnectionID = this.chkAppendRSACodeToPassword.Active ? this.RSASecurIDConnection?.ID.ToString() ?? String.Empty : String.Empty;

            DataSourceService.SaveUserSettings();
            this.Respond(Gtk.ResponseType.Ok);
        }

        private void OnClear(object sender, EventArgs args)
        {
            this.txtUsername.Text = String.Empty;
            this.txtPassword.Password = String.Empty;
            this.chkAppendRSACodeToPassword.Active = false;
            // A value of -1 leaves the combo with no selection.
            this.cbRSASecurID.Active = -1;
        }

        private void OnAppendRSASecurIDToggle(object sender, EventArgs args)
        {
            this.cbRSASecurID.Sensitive = this.chkAppendRSACodeToPassword.Active;
        }

        #endregion
    }
}
