/*
 * Edits the password-manager credentials stored on a connection. The constructor binds the
 * widgets, then copies the stored values into them. The toggle handlers enable or disable grouped
 * widgets. Save validates the form, clears fields that the checkboxes make redundant, and writes
 * everything back through CommitDataIntoConnection. OnBrowse commits too, so that the service can
 * be initialized from a clone of the current form values before an entry is picked. The view works
 * on the Credentials object of the connection it was given and never replaces it.
 */
using System;
using Client.Helpers;
using Client.Views.Controls;
using Client.Views.Connections;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;
using Gtk;
using Builder = Gtk.Builder;

namespace Client.Views.Connections.CredentialSettings
{
    [EditorForTypeDescriptor(typeof(LastPassCredentialResolverConnectionTypeDescriptor))]
    public class LastPassCredentialSettingsView : BaseConnectionSettingsView
    {
        #region Fields

        /// <summary>
        /// Not bound by Autoconnect: the constructor wraps the raw entry and its visibility button
        /// into this object.
        /// </summary>
        private readonly PasswordEntry txtPassword;
        
        [Builder.Object] private readonly Entry txtEmail;
        [Builder.Object] private readonly CheckButton chkAlwaysAskPassword;
        [Builder.Object] private readonly Entry txtTitle;
        [Builder.Object] private readonly Button butBrowse;
        [Builder.Object] private readonly CheckButton chkAlwaysPromptWithList;
        [Builder.Object] private readonly SizeGroup sgPassword;
        [Builder.Object] private readonly SizeGroup sgTitle;

        private readonly Connection connection;
        private string uuid;

        #endregion Fields

        public LastPassCredentialSettingsView(Connection credentialsConnection)
            : this(credentialsConnection, BuilderHelper.CreateBuilder("/opt/daldevel/daldevel/Linux/RemoteDesktopManager/Core/Client/Views/Connections/CredentialSettings/LastPassCredentialSettingsView.cs"))
        { }

        private LastPassCredentialSettingsView(Connection credentialsConnection, Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            // Autoconnect must run first so the Builder.Object fields are set before Translate and
            // LoadSettings touch them.
            builder.Autoconnect(this);
            this.Translate();
            connection = credentialsConnection;
            // The visibility button wrapper is not stored; the same widget is fetched again as a
            // Button and handed to the PasswordEntry.
            new PasswordVisibilityButton(builder.GetRawOwnedObject("butPasswordVisibility"));
            txtPassword = new PasswordEntry(builder.GetRawOwnedObject("txtPassword"), builder.GetObject("butPasswordVisibility") as Button) { TouchConnection = connection };

            // Loading runs last, once txtPassword and every bound widget exist.
            LoadSettings();
        }

        #region ISaveable implementation

        /// <summary>
        /// Returns false only on a validation failure. When the connection uses another credential
        /// type, these fields are ignored and true lets the save go on. For example, an email with
        /// an empty password and always-ask checked passes, and the stored password becomes empty.
        /// </summary>
        public override bool Save()
        {
            if (connection.Credentials.CredentialType != CredentialResolverConnectionType.LastPass)
            {
                return true;
            }

            if (string.IsNullOrEmpty(txtEmail.Text))
            {
                UIService.ShowValidationMessage(MsgResources.RequiredLastPassAccountName);
                return false;
            }

            // A password is required only when it will not be asked for at use time.
            if (!chkAlwaysAskPassword.Active && string.IsNullOrEmpty(txtPassword.Password))
            {
                UIService.ShowValidationMessage(MsgResources.RequiredLastPassEntryName);
                return false;
            }

            // Cleared before the commit below, so no stored password remains once always-ask is
            // chosen.
            if(chkAlwaysAskPassword.Active)
            {
                txtPassword.Password = string.Empty;
            }
            // The entry name and the selected uuid are dropped when list prompting is on.
            if (chkAlwaysPromptWithList.Active)
            {
                txtTitle.Text = string.Empty;
                uuid = string.Empty;
            }

            // These fixed web-mode values are written on every successful save, whatever was
            // stored before.
            connection.Credentials.WebFillerPort = 9999;
            connection.Credentials.WebBrowserApplication = WebBrowserApplication.Chrome;
            connection.Credentials.LastPassMode = LastPassModeType.Web;
            CommitDataIntoConnection();
            return true;
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Copies the widget values into the credentials without validation; both Save and OnBrowse
        /// rely on it.
        /// </summary>
        private void CommitDataIntoConnection()
        {
            connection.Credentials.LastPassAccountName = txtEmail.Text;
            connection.Credentials.LastPassPassword = txtPassword.Password;
            connection.Credentials.LastPassAlwaysPromptForPassword = chkAlwaysAskPassword.Active;
            connection.Credentials.LastPassName = txtTitle.Text;
            connection.Credentials.LastPassAlwaysPromptWithList = chkAlwaysPromptWithList.Active;
        }

        /// <summary>
        /// The inverse of CommitDataIntoConnection, field for field.
        /// </summary>
        private void LoadSettings()
        {
            txtEmail.Text = connection.Credentials.LastPassAccountName;
            txtPassword.Password = connection.Credentials.LastPassPassword;
            chkAlwaysAskPassword.Active = connection.Credentials.LastPassAlwaysPromptForPassword;
            txtTitle.Text = connection.Credentials.LastPassName;
            chkAlwaysPromptWithList.Active = connection.Credentials.LastPassAlwaysPromptWithList;
        }

        /// <summary>
        /// Commits the unsaved form first so the service sees the typed email and password, but
        /// passes a clone rather than the live credentials. If initialization fails, IsInitialized
        /// stays false and the method returns silently.
        /// </summary>
        private void OnBrowse(object sender, System.EventArgs args)
        {
            CommitDataIntoConnection();
            LastPassService.Init(connection.Credentials.Clone());
            if (!LastPassService.IsInitialized)
            {
                return;
            }
            var results = UIService.ShowSelectLastPassEntry(LastPassService.AccountList(), txtEmail.Text);
            if (results.Canceled)
            {
                return;
            }

            // Only a confirmed selection changes the title. The commit at the top has already
            // written the form into the connection, even when the picker is cancelled.
            txtTitle.Text = results.Name;
            uuid = results.UuId;
        }

        /// <summary>
        /// A null or empty result from the generator leaves the current password unchanged.
        /// </summary>
        private void OnPasswordGenerator(object sender, System.EventArgs args)
        {
            var password = UIManager.ShowPasswordGenerator(true);
            if (!string.IsNullOrEmpty(password))
            {
                txtPassword.Password = password;
            }
        }

        /// <summary>
        /// Every widget in the password size group is greyed out while always-ask is checked.
        /// </summary>
        private void OnAlwaysAskPasswordToggle(object sender, System.EventArgs args)
        {
            sgPassword.Widgets.ForEach(widget => widget.Sensitive = !chkAlwaysAskPassword.Active);
        }

        /// <summary>
        /// Every widget in the title size group is greyed out while list prompting is checked.
        /// </summary>
        private void OnAlwaysPromptListToggle(object sender, System.EventArgs args)
        {
            sgTitle.Widgets.ForEach(widget => widget.Sensitive = !chkAlwaysPromptWithList.Active);
        }
        #endregion
    }
}
