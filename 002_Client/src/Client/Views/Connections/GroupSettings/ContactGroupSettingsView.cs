/*
 * Edits the user name, domain and password kept on a group connection's details. The constructor
 * fills the widget fields from a builder, wraps the password widget and copies the stored values
 * in. Save writes the values back, blanking any disabled credential field first. OptionChanged,
 * reached through IOptionChangeAware, enables the credential widgets only for the None source, and
 * that in turn decides what Save keeps.
 */
using System;
using Client.Helpers;
using Client.Interfaces;
using Client.Views.Controls;
using Client.Windows;
using Client.Windows.ConnectionSettings;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.Utils;
using Gtk;

namespace Client.Views.Connections.GroupSettings
{
    /// <summary>
    /// One view is registered for both identity and customer group descriptors, and Save treats
    /// those two group types alike.
    /// </summary>
    [EditorForTypeDescriptor(typeof(GroupIdentityConnectionTypeDescriptor))]
    [EditorForTypeDescriptor(typeof(GroupCustomerConnectionTypeDescriptor))]
    public class ContactGroupSettingsView : BaseConnectionSettingsView, IOptionChangeAware
    {
        #region Fields

        [Builder.Object]
        private readonly Entry txtDomain;

        [Builder.Object]
        private readonly Entry txtUsername;

        [Builder.Object]
        private readonly SizeGroup grpCredentialConnectionID;

        private readonly PasswordEntry txtPassword;
        private Connection connection;
        #endregion

        #region Constructors

        public ContactGroupSettingsView(Connection connection)
            : this(connection, BuilderHelper.CreateBuilder())
        {
        }
        private ContactGroupSettingsView(Connection connection, Builder builder)
            : base(builder.GetRawOwnedObject("MainWidget"))
        {
            // Autoconnect fills the Builder.Object fields and hooks handlers such as
            // ShowPasswordGenerator, so it has to run before anything reads those fields.
            builder.Autoconnect(this);
            this.Translate();

            this.connection = connection;

            var button = new PasswordVisibilityButton(builder.GetRawOwnedObject("butPasswordVisibility"));
            // The password widget is wrapped by hand rather than autoconnected. It is tied to this
            // connection and uses the visibility toggle button.
            this.txtPassword = new PasswordEntry(builder.GetRawOwnedObject("txtPassword"), builder.GetObject("butPasswordVisibility") as Button) { TouchConnection = this.connection };
            // When shared passwords are disabled in the data source settings the field cannot be
            // edited, but Save still reads back the value that was loaded into it.
            this.txtPassword.Sensitive = !ConnectionManager.DataSourceSettings.DisableSharedPassword;

            this.LoadSettings();

            
        }

        #endregion

        #region Public methods

        public override bool Save()
        {
            // Only identity and customer groups keep credentials; for any other group type all
            // three values are cleared.
            if (this.connection.GroupDetails.GroupType == GroupConnectionType.Identity || this.connection.GroupDetails.GroupType == GroupConnectionType.Customer)
            {
                // Disabled entries in the credential size group are blanked before the fields are
                // read below. A field switched off by OptionChanged therefore saves as empty
                // instead of keeping its old text.
                foreach(var c in grpCredentialConnectionID.Widgets)
                {
                    var entry = c as Entry;
                    if (entry != null)
                        entry.Text = entry.Sensitive ? entry.Text : string.Empty;
                }

                this.connection.GroupDetails.UserName = this.txtUsername.Text;
                this.connection.GroupDetails.Domain = this.txtDomain.Text;
                this.connection.GroupDetails.Password = this.txtPassword.Password;
            }
            else
            {
                this.connection.GroupDetails.UserName = string.Empty;
                this.connection.GroupDetails.Domain = string.Empty;
                this.connection.GroupDetails.Password = string.Empty;
            }
            return true;
        }

        private void ShowPasswordGenerator(Object sender, EventArgs args)
        {
            var pwd = UIManager.ShowPasswordGenerator(true);
            // A null or empty result leaves the current password unchanged.
            this.txtPassword.Password = !string.IsNullOrEmpty(pwd) ? pwd : this.txtPassword.Password;
        }

        #endregion

        #region Private methods

        private void LoadSettings()
        {
            this.txtUsername.Text = this.connection.GroupDetails.UserName;
            this.txtPassword.Password = this.connection.GroupDetails.Password;
            this.txtDomain.Text = this.connection.GroupDetails.Domain;
        }

        #endregion

        #region IOptionChangeAware implementation

        /// <summary>
        /// Only the credential connection option is handled, and only when its value is a
        /// CredentialSourceMode. Other names and values are ignored. For example, choosing any
        /// source other than None greys out every credential widget.
        /// </summary>
        public void OptionChanged(string optionName, object option)
        {
            switch (optionName)
            {
                case nameof(Connection.CredentialConnectionID):
                    {
                        if (option is CredentialSourceMode)
                        {
                            var mode = (CredentialSourceMode)option;

                            foreach (var w in grpCredentialConnectionID.Widgets)
                            {
                                w.Sensitive = mode == CredentialSourceMode.None;
                            }
                        }   
                    }
                    break;

            }
        }

        #endregion
    }
}
