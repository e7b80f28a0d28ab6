/*
 * Edits a True Key credential entry: email, master password and a chosen account title and ID, or
 * the option to always pick an account from a list. The constructor binds the builder widgets,
 * builds the password entry with its visibility button, and then loads the stored values. Save
 * requires the email and password, and also an account unless the list prompt is on, before
 * writing into connection.Credentials. OnBrowseAccount writes the typed email and password into
 * the credentials first, because the selection dialog is given the Credentials object rather than
 * the field values.
 */
using System;
using Client.Views.Controls;
using Core;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;
using Gtk;
using Client.Helpers;

namespace Client.Views.Connections.CredentialSettings
{
	/// <summary>
	/// Registers this view as the editor for the True Key credential resolver descriptor.
	/// </summary>
	[EditorForTypeDescriptor(typeof(TrueKeyCredentialResolverConnectionTypeDescriptor))]
    public class TrueKeyCredentialSettingsView : BaseConnectionSettingsView
    {
        #pragma warning disable 649

        [Builder.Object] private readonly Entry txtEmail;
        [Builder.Object] private readonly Entry txtAccount;
        [Builder.Object] private readonly Entry txtAccountID;
        [Builder.Object] private readonly CheckButton chkPromptList;
        [Builder.Object] private readonly SizeGroup sgAccount;

        #pragma warning restore 649

        /// <summary>
        /// Created in the constructor rather than by Autoconnect, since it wraps the raw builder
        /// widget.
        /// </summary>
        private readonly Controls.PasswordEntry txtPassword;

        private readonly Connection connection;

        public TrueKeyCredentialSettingsView(Connection connection) 
                : this(connection, BuilderHelper.CreateBuilder("/opt/daldevel/daldevel/Linux/RemoteDesktopManager/Core/Client/Views/Connections/CredentialSettings/TrueKeyCredentialSettingsView.cs")) { }

        private TrueKeyCredentialSettingsView(Connection connection, Builder builder) 
                : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);
            this.connection = connection;

            new PasswordVisibilityButton(builder.GetRawOwnedObject("butPasswordVisibility"));
            this.txtPassword = new Controls.PasswordEntry(builder.GetRawOwnedObject("txtPassword"), builder.GetObject("butPasswordVisibility") as Button)
            {
                TouchConnection = this.connection
            };

			LoadSettings();
        }

        public override bool Save()
        {
            // Email and password are checked together and share one error message.
            if (string.IsNullOrEmpty(txtEmail.Text) || string.IsNullOrEmpty(txtPassword.Password))
            {
                UIService.ShowErrorMessage(MsgResources.TheEmailAndPasswordAreRequired, false);
                return false;
            }
            if (!chkPromptList.Active && string.IsNullOrEmpty(txtAccount.Text))
            {
                UIService.ShowErrorMessage(MsgResources.ATrueKeyAccountMustBeSelected, false);
                return false;
            }

            // The account title and ID are cleared when the list prompt is on, so no fixed account
            // is stored.
            if (chkPromptList.Active)
                txtAccount.Text = txtAccountID.Text = String.Empty;

            this.connection.Credentials.TrueKeyEmail = txtEmail.Text;
            this.connection.Credentials.TrueKeyPassword = txtPassword.Password;
            this.connection.Credentials.TrueKeyAccountTitle = txtAccount.Text;
            this.connection.Credentials.TrueKeyAccountID = txtAccountID.Text;
            this.connection.Credentials.TrueKeyAlwaysPromptWithList = chkPromptList.Active;

            return true;
        }

        private void LoadSettings()
        {
            txtEmail.Text = this.connection.Credentials.TrueKeyEmail;
            txtPassword.Password = this.connection.Credentials.TrueKeyPassword;
            txtAccount.Text = this.connection.Credentials.TrueKeyAccountTitle;
            txtAccountID.Text = this.connection.Credentials.TrueKeyAccountID;
            chkPromptList.Active = this.connection.Credentials.TrueKeyAlwaysPromptWithList;
        }

        private void OnPromptWithListToggle(object sender, EventArgs args)
        {
            // Every widget grouped in sgAccount is disabled while the list prompt is active.
            sgAccount.Widgets.ForEach(widget => widget.Sensitive = !chkPromptList.Active);
        }

        private void OnBrowseAccount(object sender, EventArgs args)
        {
            if (string.IsNullOrEmpty(txtEmail.Text) || string.IsNullOrEmpty(txtPassword.Password))
            {
                UIService.ShowErrorMessage(MsgResources.TheEmailAndPasswordAreRequired, false);
                return;
            }

            // These two values stay on the credentials even if the dialog is then cancelled.
            this.connection.Credentials.TrueKeyEmail = txtEmail.Text;
            this.connection.Credentials.TrueKeyPassword = txtPassword.Password;

            ISelectTrueKeyEntryResult result = UIService.ShowSelectTrueKeyEntry(this.connection.Credentials);

            if (result.Canceled)
                return;

            // A confirmed dialog with no account selected also leaves the fields unchanged.
            if (result.SelectedAccount == null)
                return;

            txtAccount.Text = result.SelectedAccount.Name;
            // Adding string.Empty turns Id into a string, and turns a null Id into an empty
            // string.
            txtAccountID.Text = result.SelectedAccount.Id + string.Empty;
        }
    }
}
