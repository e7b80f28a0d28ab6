/*
 * Modal SQL Server login prompt configured entirely through its public constructor, which stores
 * the arguments and immediately fills the widgets via SetControlStates. The username, database and
 * password fields are each editable only when their starting value is empty. OK copies the three
 * fields into UserName, Password and database and sets Cancel to false before responding. OnCancel
 * only responds and hides.
 */
using System;

using Client.Helpers;
using Client.Windows;
using Daldevel.RemoteDesktopManager.Managers;
using Gtk;
using Properties = Daldevel.RemoteDesktopManager.Properties;

namespace Client.Views.Login
{
    public class SQLServerLoginView : BaseModalDialog
    {
        [Builder.Object] readonly Button butGoOffline;
        [Builder.Object] readonly Button butOk;
        [Builder.Object] readonly Image imgLogo;
        [Builder.Object] readonly Image imgShowPassword;
        [Builder.Object] readonly Label lblTitle;
        [Builder.Object] readonly Entry txtUsername;
        [Builder.Object] readonly Entry txtPassword;
        [Builder.Object] readonly Entry txtDatabase;

        private bool showGoOffline;

        public SQLServerLoginView (string userName, bool userNameEditable, string database, string domain, bool integratedSecurity, bool isOfflinePrompt,
                                   bool isUnlockMode, bool rememberCredentialsVisible) : this (BuilderHelper.CreateBuilder ())
        {
            // RememberCredentials receives the visibility flag passed by the caller.
            RememberCredentials = rememberCredentialsVisible;
            UserName = userName;
            UserNameEditable = userNameEditable;
            this.database = database;
            Domain = domain;
            this.integratedSecurity = integratedSecurity;
            IsOfflinePrompt = isOfflinePrompt;
            this.isUnlockMode = isUnlockMode;

            // Must run after the properties above are assigned, since it reads them to fill and
            // lock the fields.
            SetControlStates ();
        }

        private SQLServerLoginView (Builder builder) : base (builder.GetRawOwnedObject ("MainWidget"))
        {
            builder.Autoconnect (this);
            BuilderHelper.Translate (this);
        }

        private bool CanChangeUser { get; set; }

        private bool UserNameEditable { get; set; }

        private bool integratedSecurity { get; set; }

        private bool isUnlockMode { get; set; }

        private bool IsOfflinePrompt { get; set; }

        public bool Cancel { get; private set; }

        public string Domain { get; private set; }

        public string database { get; private set; }

        public string Password { get; private set; }

        public bool RememberCredentials { get; private set; }

        public string UserName { get; private set; }

        private void SetControlStates ()
        {
            // controls population
            txtUsername.Text = UserName;
            txtDatabase.Text = database;
            // Password is still null at this point because only OnOk assigns it, so the password
            // entry starts empty and editable.
            txtPassword.Text = Password;

            // For example, userName "sa" with an empty database locks the username entry and
            // leaves the database entry editable.
            txtUsername.Sensitive = string.IsNullOrEmpty (UserName);
            txtDatabase.Sensitive = string.IsNullOrEmpty (database);
            txtPassword.Sensitive = string.IsNullOrEmpty (Password);

            imgLogo.Pixbuf = IsOfflinePrompt ? ImageResources.RibbonGoOfflineLarge : ImageResources.DataSourceDPSLarge;
            lblTitle.Text = IsOfflinePrompt ? Daldevel.RemoteDesktopManager.Properties.UIResources.FrmOfflineSecurity_WizardTitle : Daldevel.RemoteDesktopManager.Properties.UIResources.FrmRDMSLogin_WizardTitle;

            // These assignments replace the two above. A normal prompt therefore ends with the SQL
            // Server logo and title, and an offline prompt with the offline ones.
            imgLogo.Pixbuf = IsOfflinePrompt ? ImageResources.RibbonGoOfflineLarge : ImageResources.DataSourceSQLServerLarge;
            lblTitle.Text = IsOfflinePrompt ? Daldevel.RemoteDesktopManager.Properties.UIResources.FrmOfflineSecurity_WizardTitle : Daldevel.RemoteDesktopManager.Properties.UIResources.FrmSQLServerLogin_WizardTitle;
            // The window title follows the same choice as the label.
            Title = IsOfflinePrompt ? Daldevel.RemoteDesktopManager.Properties.UIResources.FrmOfflineSecurity_WizardTitle : Daldevel.RemoteDesktopManager.Properties.UIResources.FrmSQLServerLogin_WizardTitle;
        }

        private void OnCancel (object sender, EventArgs args)
        {
            Respond (ResponseType.Cancel);
            Hide ();
        }

        private void OnOk (object sender, EventArgs args)
        {
            // Fields the constructor locked still hold their initial values, so those values come
            // back unchanged.
            UserName = txtUsername.Text;
            Password = txtPassword.Text;
            database = txtDatabase.Text;
            Cancel = false;

            Respond (ResponseType.Ok);
            Hide ();
        }
    }
}
