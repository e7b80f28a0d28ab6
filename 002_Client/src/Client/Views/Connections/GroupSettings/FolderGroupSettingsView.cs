/*
 * Edits the user name, domain and password held in a group connection's GroupDetails, for folder,
 * company, site and software group descriptors. The constructor binds widgets from a builder, sets
 * up the password entry and then loads the stored values. Save writes them back. OptionChanged
 * enables or disables the credential widgets when the credential source changes, and Save then
 * empties any Entry left disabled.
 */
using System;
using Daldevel.RemoteDesktopManager.Managers;
using GLib;
using Gtk;
using Client.Helpers;
using Client.Interfaces;
using Client.Views.Controls;
using GtkSharp;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;

namespace Client.Views.Connections.GroupSettings
{
    [EditorForTypeDescriptor(typeof(GroupFolderConnectionTypeDescriptor))]
    [EditorForTypeDescriptor(typeof(GroupCompanyConnectionTypeDescriptor))]
    [EditorForTypeDescriptor(typeof(GroupSiteConnectionTypeDescriptor))]
    [EditorForTypeDescriptor(typeof(GroupSoftwareConnectionTypeDescriptor))]
    public class FolderGroupSettingsView : BaseConnectionSettingsView, IOptionChangeAware
    {
        [Builder.Object] private readonly Entry txtDomain;
        [Builder.Object] private readonly Entry txtUsername;
        [Builder.Object] private readonly SizeGroup grpCredentialConnectionID;
        /// <summary>
        /// Built by hand in the constructor, not filled in by the builder like the fields above.
        /// </summary>
        private readonly PasswordEntry txtPassword;

        private Connection connection;
        private int subMode;

        public FolderGroupSettingsView(Connection connection)
            : this(connection, BuilderHelper.CreateBuilder())
        {

        }

        private FolderGroupSettingsView(Connection connection, Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            // Autoconnect fills the [Builder.Object] fields, so it must run before anything
            // touches txtDomain, txtUsername or the size group.
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            this.connection = connection;

            new PasswordVisibilityButton(builder.GetRawOwnedObject("butPasswordVisibility"));

            txtPassword = new PasswordEntry(builder.GetRawOwnedObject("txtPassword"), builder.GetObject("butPasswordVisibility") as Button) { TouchConnection = this.connection };           
            // Locks the password entry when the data source settings disable shared passwords.
            txtPassword.Sensitive = !ConnectionManager.DataSourceSettings.DisableSharedPassword;

            // Runs last because it writes into txtPassword, which exists only after the line
            // above.
            LoadSettings();
        }

        /// <summary>
        /// Clamps negative values to zero, so a stored SubMode of -3 is held as 0.
        /// </summary>
        private int SubMode
        {
            get { return subMode; }
            set
            {
                if (value < 0)
                {
                    value = 0;
                }
                this.subMode = value;
            }
        }

        public override bool Save()
        {
            // For any group type other than these five, the stored credentials are wiped to empty
            // strings and no widget value is saved.
            if (!(this.connection.GroupDetails.GroupType == GroupConnectionType.Site || this.connection.GroupDetails.GroupType == GroupConnectionType.Generic || this.connection.GroupDetails.GroupType == GroupConnectionType.Company || this.connection.GroupDetails.GroupType == GroupConnectionType.Software || this.connection.GroupDetails.GroupType == GroupConnectionType.Folder))
            {
                this.connection.GroupDetails.UserName = string.Empty;
                this.connection.GroupDetails.Domain = string.Empty;
                this.connection.GroupDetails.Password = string.Empty;
                return true;
            }

            // Empties every disabled Entry in the size group first, so credentials hidden by
            // OptionChanged are saved as empty strings.
            foreach (var oneControl in grpCredentialConnectionID.Widgets)
            {
                var control = oneControl as Entry;
                if (control != null)
                    control.Text = control.Sensitive ? control.Text : string.Empty;
            }

            connection.GroupDetails.UserName = txtUsername.Text;
            connection.GroupDetails.Domain = txtDomain.Text;
            connection.GroupDetails.Password = txtPassword.Password;
            // Returns true on both paths, so saving never reports failure here.
            return true;
        }
             
        public void OptionChanged(string optionName, object option)
        {
            if (optionName != null)
            {
                switch (optionName)
                {
                    // This is the only option name handled; any other name, or a value that is not
                    // a CredentialSourceMode, changes nothing.
                    case "CredentialConnectionID":
                        {
                            if (option is CredentialSourceMode)
                            {
                                CredentialSourceMode mode = (CredentialSourceMode)option;
                                foreach (var oneControl in grpCredentialConnectionID.Widgets)
                                {
                                    // Widgets stay editable only when the mode is None. Any other
                                    // mode disables the whole group, and Save then clears those
                                    // entries.
                                    oneControl.Sensitive = mode == CredentialSourceMode.None;
                                }
                            }

                            break;
                        }
                }
            }
        }

        private void LoadSettings()
        {
            this.SubMode = this.connection.SubMode;
            txtUsername.Text = connection.GroupDetails.UserName;
            txtPassword.Password = connection.GroupDetails.Password;
            txtDomain.Text = connection.GroupDetails.Domain;
        }

        private void ShowPasswordGenerator(object sender, EventArgs args)
        {
            string password = UIManager.ShowPasswordGenerator(true, null);
            // A null or empty result, such as a cancelled generator, keeps the current password.
            txtPassword.Password = !String.IsNullOrEmpty(password) ? password : txtPassword.Password;
        }
    }
}
