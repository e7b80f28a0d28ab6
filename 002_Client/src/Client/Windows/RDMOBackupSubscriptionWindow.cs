/*
 * Manages the online backup settings: signing in to or out of the cloud account, and choosing the
 * backup data source name that is stored on the current data source. The constructor loads the
 * name from the data source and calls SetControlStates. Login, logout and name selection call
 * SetControlStates again, so that visibility, sensitivity and status icons match RDMOManager and
 * the text box. Login and logout also refresh the main window's controls. The name is written back
 * only in OnOk, which also fills in a missing backup connection type, saves options and closes the
 * dialog with Ok.
 */
using System;
using Client.Helpers;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Gtk;

namespace Client.Windows
{
    public class RDMOBackupSubscriptionWindow : BaseModalDialog
    {
        [Builder.ObjectAttribute] private readonly Button butLogout;
        [Builder.ObjectAttribute] private readonly Button butLogin;
        [Builder.ObjectAttribute] private readonly LinkButton lnkCreateAccount;
        [Builder.ObjectAttribute] private readonly Label lblAccount;
        [Builder.ObjectAttribute] private readonly Image imgCloudCheck;
        [Builder.ObjectAttribute] private readonly Entry txtBackupName;
        [Builder.ObjectAttribute] private readonly Button butSelectBackupName;
        [Builder.ObjectAttribute] private readonly Image imgSettingsCheck;

        public RDMOBackupSubscriptionWindow() : this(BuilderHelper.CreateBuilder()) { }
        private RDMOBackupSubscriptionWindow(Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            lnkCreateAccount.Uri = "https://vendor.example/cloud/account/create";
            txtBackupName.Text = ConnectionManager.DataSource.OnlineBackupDataSourceName;
            SetControlStates();
        }

        private void SetControlStates()
        {
            // The login button and the create-account link show only while signed out, and the
            // logout button shows in the opposite case.
            butLogin.Visible = lnkCreateAccount.Visible = !RDMOManager.IsLogged;
            butLogout.Visible = !butLogin.Visible;
            lblAccount.Visible = RDMOManager.IsLogged;
            // A null user name is shown as empty text.
            lblAccount.Text = RDMOManager.LoggedUserName ?? string.Empty;
            imgCloudCheck.Pixbuf = (Gdk.Pixbuf)(RDMOManager.IsLogged ? ImageResources.StatusSuccessSmall : ImageResources.StatusFailSmall);

            // Choosing a backup name requires a signed-in account whose backup is not expired.
            butSelectBackupName.Sensitive = RDMOManager.IsLogged && !BackupManager.IsExpired;
            // A green check means only that the text box is not empty; the name is not checked
            // against the service.
            imgSettingsCheck.Pixbuf = (Gdk.Pixbuf)(!string.IsNullOrEmpty(txtBackupName.Text) ? ImageResources.StatusSuccessSmall : ImageResources.StatusFailSmall);
        }

        private void OnLogin(object sender, EventArgs args)
        {
            // When Login returns false, options and controls are left as they were.
            if (!RDMOManager.Login(true, false))
            {
                return;
            }

            // The account shown is the one that signed in, as the menu's Log in stores it.
            if (!string.IsNullOrEmpty(RDMOManager.WebProxy.Email))
            {
                OptionManager.Options.RDMOUserName = RDMOManager.WebProxy.Email;
            }

            SetControlStates();
            UIManager.FrmMain.SetControlStates();
        }

        private void OnLogout(object sender, EventArgs args)
        {
            RDMOManager.Logout(true);
            SetControlStates();
            UIManager.FrmMain.SetControlStates();
        }

        private void OnSelectName(object sender, EventArgs args)
        {
            Select.SelectRDMOBackupDataSourceWindow selectWindow = new Select.SelectRDMOBackupDataSourceWindow();
            // The finally block destroys the select window whether loading fails, the user
            // cancels, or a name is chosen; an early return still runs finally but skips
            // SetControlStates.
            try
            {
                if (!selectWindow.LoadDataSources() || selectWindow.Run() != (int)ResponseType.Ok)
                {
                    return;
                }

                txtBackupName.Text = selectWindow.SelectedDataSource;
            }
            finally
            {
                selectWindow.Destroy();
            }
            
            SetControlStates();
        }

        [GLib.ConnectBefore]
        private void OnCreateAccount(object sender, ActivateLinkArgs args)
        {
            ActionManager.CreateRDMOAccount();
            // Setting RetVal to true marks the link as handled, so GTK does not open the Uri
            // itself; ConnectBefore makes this handler run ahead of the default handler.
            args.RetVal = true;
        }

        private void OnOk(object sender, EventArgs args)
        {
            ConnectionManager.DataSource.OnlineBackupDataSourceName = txtBackupName.Text;
            // The connection type is set only when a name exists and the type is still 0, so an
            // existing type is kept.
            if (!string.IsNullOrEmpty(ConnectionManager.DataSource.OnlineBackupDataSourceName) && ConnectionManager.DataSource.BackupConnectionType == 0)
            {
                ConnectionManager.DataSource.BackupConnectionType = BackupManager.OnlineBackupDescriptor.BackupConnectionType;
            }
            
            // Within this dialog, options are saved only here, and that includes any RDMOUserName
            // that OnLogin stored.
            OptionManager.SaveOptions();
            Respond(ResponseType.Ok);
            Hide();
        }
    }
}
