/*
 * Edits the Passwordstate account settings. There are three credential modes: no credential, a
 * custom user name, domain and password, or a link to a credential entry. The constructor fills
 * the mode combo and the credential combo, whose stores hold a display name and the value itself.
 * It then restores the saved values and keeps the sensitivity of each control group in line with
 * the chosen mode through SetControlStates. OK writes the mode, blanks every field that does not
 * belong to it and saves the user settings.
 */
using Client.Helpers;
using Client.Views.Controls;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Gtk;
using System;
using System.Linq;
using Daldevel.Utils;

namespace Client.Windows.MyAccountSettings
{
    public partial class PasswordStateMyAccountSettingsWindow : BaseModalDialog
    {
        #region Properties
        /// <summary>
        /// Column indexes shared by both stores: the display name, and then the CredentialMode or
        /// Connection the row stands for.
        /// </summary>
        const int COMBO_BOX_NAME = 0;
        const int COMBO_BOX_VALUE = 1;
        [Builder.Object] private readonly ComboBox cbCredentialsMode;
        [Builder.Object] private readonly ListStore storeCredentialsMode;
        [Builder.Object] private readonly Entry txtUsername;
        [Builder.Object] private readonly Entry txtDomain;
        [Builder.Object] private readonly ComboBox cbCredential;
        [Builder.Object] private readonly ListStore storeCredential;
        [Builder.Object] private readonly SizeGroup sgCustom;
        [Builder.Object] private readonly SizeGroup sgLinked;
        private readonly PasswordEntry txtPassword;

        Connection SelectedCredential
        {
            get
            {
                // No active row yields null.
                if (!this.cbCredential.GetActiveIter(out var iter))
                {
                    return null;
                }

                return this.storeCredential.GetValue(iter, COMBO_BOX_VALUE) as Connection;
            }
            set
            {
                // Clears the selection first, so a null value, or one that is not in the list,
                // leaves the combo empty.
                this.cbCredential.Active = -1;

                if (!this.storeCredential.GetIterFirst(out var iter))
                {
                    return;
                }

                do
                {
                    // Matches by reference, not by ID, so only a Connection object that is itself
                    // in the store gets selected.
                    if (ReferenceEquals(this.storeCredential.GetValue(iter, COMBO_BOX_VALUE) as Connection, value))
                    {
                        this.cbCredential.SetActiveIter(iter);
                        return;
                    }
                }
                while (this.storeCredential.IterNext(ref iter));
            }
        }
        #endregion

        #region Constructors and Private Methods
        public PasswordStateMyAccountSettingsWindow() : this(BuilderHelper.CreateBuilder()) { }

        /// <summary>
        /// Loads the modes (no credential, custom, linked credential entry), the credential
        /// entries and the saved account settings.
        /// </summary>
        private PasswordStateMyAccountSettingsWindow(Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            this.txtPassword = new PasswordEntry(builder.GetRawOwnedObject("txtPassword"), builder.GetObject("butPasswordVisibility") as Button);

            var settings = DataSourceManager.UserSettings;
            // This order fixes the combo indexes; index 0 is NoCredential, which OnClear relies
            // on.
            foreach (var mode in new[] { CredentialMode.NoCredential, CredentialMode.Custom, CredentialMode.Link })
            {
                var iter = this.storeCredentialsMode.AppendValues(LocalizationManager.GetEnumText(mode), mode);
                // If the saved mode matches none of these, no row is active, and SetControlStates
                // then acts as NoCredential.
                if (mode == settings.PasswordstateCredentialMode)
                {
                    this.cbCredentialsMode.SetActiveIter(iter);
                }
            }

            foreach (var credential in EngineCurrencyManager.DataSourceEngine.CredentialsAndCredentialDataEntries)
            {
                this.storeCredential.AppendValues(credential.Name, credential);
            }

            this.txtUsername.Text = settings.PasswordstateUsername ?? string.Empty;
            this.txtDomain.Text = settings.PasswordstateDomain ?? string.Empty;
            this.txtPassword.Password = settings.PasswordstatePassword ?? string.Empty;
            // The saved ID is compared as a string; with no match the setter receives null and the
            // combo stays empty.
            this.SelectedCredential = EngineCurrencyManager.DataSourceEngine.CredentialsAndCredentialDataEntries.FirstOrDefault(c => c.ID.ToString() == settings.PasswordstateCredentialID);

            // Subscribed after the initial values are set, so the state is applied once explicitly
            // and then on each change.
            this.cbCredentialsMode.Changed += (sender, args) => SetControlStates();
            SetControlStates();
        }

        /// <summary>
        /// The custom fields for a custom credential, the entry list for a linked one.
        /// </summary>
        private void SetControlStates()
        {
            // With no active mode, NoCredential is assumed, which disables both the custom and the
            // linked group.
            var mode = this.cbCredentialsMode.GetActiveIter(out var iter) ? (CredentialMode)this.storeCredentialsMode.GetValue(iter, COMBO_BOX_VALUE) : CredentialMode.NoCredential;
            this.sgCustom.Widgets.ForEach(widget => widget.Sensitive = mode == CredentialMode.Custom);
            this.sgLinked.Widgets.ForEach(widget => widget.Sensitive = mode == CredentialMode.Link);
        }

        #endregion

        #region UI Handlers
        private void OnBrowse(object sender, EventArgs args)
        {
            // A null result means nothing was picked and the selection is kept; otherwise the
            // setter selects the result only if that same object is in the combo.
            var credential = ActionManager.BrowseCredentials();
            if (credential is null)
                return;
            this.SelectedCredential = credential;
        }

        private void OnClear(object sender, EventArgs args)
        {
            // Setting Active to 0 selects NoCredential and fires Changed, which reapplies the
            // control states; the linked credential selection is left as it is.
            this.cbCredentialsMode.Active = 0;
            this.txtUsername.Text = string.Empty;
            this.txtDomain.Text = string.Empty;
            this.txtPassword.Password = string.Empty;
        }

        private void OnOk(object sender, EventArgs args)
        {
            // With no mode selected, OK does nothing and the dialog stays open.
            if (!this.cbCredentialsMode.GetActiveIter(out var iter))
                return;

            var mode = (CredentialMode)this.storeCredentialsMode.GetValue(iter, COMBO_BOX_VALUE);

            // Link mode needs a chosen credential; without one the warning is shown and the dialog
            // stays open, before any setting is written.
            if (mode == CredentialMode.Link && string.IsNullOrWhiteSpace(this.SelectedCredential?.ID.ToString()))
            {
                UIManager.ShowWarningMessage(Daldevel.RemoteDesktopManager.Properties.MsgResources.CredentialIsRequired);
                return;
            }

            DataSourceManager.UserSettings.PasswordstateCredentialMode = mode;
            // The custom fields are only kept in Custom mode; other modes store empty strings.
            DataSourceManager.UserSettings.PasswordstateUsername = mode == CredentialMode.Custom ? this.txtUsername.Text : string.Empty;
            DataSourceManager.UserSettings.PasswordstateDomain = mode == CredentialMode.Custom ? this.txtDomain.Text : string.Empty;
            DataSourceManager.UserSettings.PasswordstatePassword = mode == CredentialMode.Custom ? this.txtPassword.Password : string.Empty;
            // The ID is only kept in Link mode; a missing Link credential was rejected above before
            // any setting was written.
            DataSourceManager.UserSettings.PasswordstateCredentialID = DataSourceManager.UserSettings.PasswordstateCredentialMode == CredentialMode.Link ? this.SelectedCredential?.ID.ToString() ?? string.Empty : string.Empty;

            // Settings are saved before the dialog responds Ok and hides.
            DataSourceManager.SaveUserSettings();
            this.Respond(ResponseType.Ok);
            this.Hide();
        }
        #endregion
    }
}
