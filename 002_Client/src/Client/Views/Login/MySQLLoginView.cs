/*
 * Modal MySQL credential prompt whose properties read and write the widgets directly. Values set
 * before showing appear in the fields, and values read afterwards are whatever the fields hold.
 * The isOfflinePrompt flag picks between the offline and MySQL logo, title and OK-button text. No
 * OK or Cancel handler is defined here, so reading the properties does not depend on which button
 * closed the dialog.
 */
using System;

using Client.Helpers;
using Client.Windows;
using Daldevel.RemoteDesktopManager.Managers;
using Gtk;
using Client.Views.Controls;
using Properties = Daldevel.RemoteDesktopManager.Properties;

namespace Client.Views.Login
{
    public class MySQLLoginView : BaseModalDialog
    {
        [Builder.Object] readonly Button butOk;
        [Builder.Object] readonly Image imgLogo;
        [Builder.Object] readonly Label lblTitle;
        [Builder.Object] readonly Entry txtUsername;
        [Builder.Object] readonly Entry txtSchema;
        private readonly PasswordEntry txtPassword;

        public MySQLLoginView (bool isOfflinePrompt) : this (isOfflinePrompt, BuilderHelper.CreateBuilder ())
        {
        }

        private MySQLLoginView (bool isOfflinePrompt, Builder builder) : base (builder.GetRawOwnedObject ("MainWidget"))
        {
            builder.Autoconnect (this);
            BuilderHelper.Translate (this);

            // One flag drives all three choices. For example, true gives the offline image, the
            // offline security title and the go-offline button label.
            imgLogo.Pixbuf = isOfflinePrompt ? ImageResources.RibbonGoOfflineLarge : ImageResources.DataSourceMySQLLarge;
            lblTitle.Text = isOfflinePrompt ? Daldevel.RemoteDesktopManager.Properties.UIResources.FrmOfflineSecurity_WizardTitle : Daldevel.RemoteDesktopManager.Properties.UIResources.FrmMySQLLogin_WizardTitle;
            butOk.Label = isOfflinePrompt ? Daldevel.RemoteDesktopManager.Properties.UIResources.butGoOffline : Daldevel.RemoteDesktopManager.Properties.UIResources.butLogin;

            new PasswordVisibilityButton(builder.GetRawOwnedObject("butPasswordVisibility"));
            txtPassword = new PasswordEntry(builder.GetRawOwnedObject("txtPassword"), builder.GetObject("butPasswordVisibility") as Button);
        }

        public string Password {
            get => txtPassword.Password;
            set => txtPassword.Password = value;
        }
        public string Schema {
            get => txtSchema.Text;
            set => txtSchema.Text = value;
        }

        public string Username {
            get => txtUsername.Text;
            set => txtUsername.Text = value;
        }

        /// <summary>
        /// Setting this to false disables the username entry; its text stays readable and writable
        /// through Username.
        /// </summary>
        public bool UsernameEditable {
            get => txtUsername.Sensitive;
            set => txtUsername.Sensitive = value;
        }
    }
}
