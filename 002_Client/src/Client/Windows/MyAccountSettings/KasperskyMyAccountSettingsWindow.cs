/*
 * Edits the Kaspersky email, password and master password that are kept in the shared user
 * settings. The constructor fills the three fields from the settings, two generator handlers can
 * replace either password, and a clear handler blanks all three fields. On OK the fields are saved
 * either all filled or all empty; a partly filled set is refused with an error and the dialog
 * stays open.
 */
using Client.Views.Controls;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Gtk;
using Client.Helpers;

namespace Client.Windows.MyAccountSettings
{
    public class KasperskyMyAccountSettingsWindow : BaseModalDialog
    {
#pragma warning disable 169, 649

        [Builder.Object] private readonly Entry txtEmail;
        private readonly PasswordEntry txtPassword;
        private readonly PasswordEntry txtMasterPassword;
#pragma warning restore 169, 649

        public KasperskyMyAccountSettingsWindow()
            : this(BuilderHelper.CreateBuilder()) { }

        /// <summary>
        /// Autoconnect has to run before the fields are used, because txtEmail and the handlers
        /// come from the builder. The two password entries are built by hand, each paired with its
        /// own visibility button.
        /// </summary>
        private KasperskyMyAccountSettingsWindow(Builder builder)
            : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            new PasswordVisibilityButton(builder.GetRawOwnedObject("butPasswordVisibility"));
            this.txtPassword = new PasswordEntry(builder.GetRawOwnedObject("txtPassword"), builder.GetObject("butPasswordVisibility") as Button);
            // The strength widget reads from txtPassword, so the password entry must exist before
            // this line.
            new PasswordStrengthEntry(builder.GetRawOwnedObject("txtPasswordVisibility"), this.txtPassword);

            new PasswordVisibilityButton(builder.GetRawOwnedObject("butMasterPasswordVisibility"));
            this.txtMasterPassword = new PasswordEntry(builder.GetRawOwnedObject("txtMasterPassword"), builder.GetObject("butMasterPasswordVisibility") as Button);

            // Null settings are shown as empty text, so a user who never set them sees blank
            // fields instead of a null.
            this.txtEmail.Text = DataSourceManager.UserSettings.KasperskyEmail ?? string.Empty;
            this.txtPassword.Password = DataSourceManager.UserSettings.KasperskyPassword ?? string.Empty;
            this.txtMasterPassword.Password = DataSourceManager.UserSettings.KasperskyMasterPassword ?? string.Empty;
        }

        /// <summary>
        /// A null or empty result from the generator leaves the current password unchanged.
        /// </summary>
        private void OnPasswordGenerator(object sender, System.EventArgs args)
        {

            var tempPwd = UIManager.ShowPasswordGenerator(true);

            if (!string.IsNullOrEmpty(tempPwd))
            {
                this.txtPassword.Password = tempPwd;

            }
        }

        private void OnMasterPasswordGenerator(object sender, System.EventArgs args)
        {
            var tempPwd = UIManager.ShowPasswordGenerator(true);

            if (!string.IsNullOrEmpty(tempPwd))
            {
                this.txtMasterPassword.Password = tempPwd;
            }
        }

        /// <summary>
        /// Only the fields are cleared; nothing is saved until OK, so Cancel keeps the stored
        /// values.
        /// </summary>
        private void OnClear(object sender, System.EventArgs args)
        {
            this.txtEmail.Text = this.txtPassword.Password = this.txtMasterPassword.Password = string.Empty;
        }

        /// <summary>
        /// Nothing is written unless the checks pass. After a successful save the dialog answers Ok
        /// and hides itself.
        /// </summary>
        private void OnOk(object sender, System.EventArgs args)
        {
            // The checks run only when at least one field has text, so three empty fields pass and
            // overwrite the stored credentials with blanks. Example: email filled and password
            // empty shows ThePasswordIsRequired, saves nothing and keeps the dialog open. Only the
            // first missing field, in the order email, password, master password, is reported.
            if (!string.IsNullOrEmpty(this.txtEmail.Text) || !string.IsNullOrEmpty(this.txtPassword.Password) || !string.IsNullOrEmpty(this.txtMasterPassword.Password))
            {
                if (string.IsNullOrEmpty(this.txtEmail.Text))
                {
                    Daldevel.RemoteDesktopManager.Managers.UIManager.ShowErrorMessage(MsgResources.TheUserNameIsRequired);
                    return;
                }

                if (string.IsNullOrEmpty(this.txtPassword.Password))
                {
                    Daldevel.RemoteDesktopManager.Managers.UIManager.ShowErrorMessage(MsgResources.ThePasswordIsRequired);
                    return;
                }

                if (string.IsNullOrEmpty(this.txtMasterPassword.Password))
                {
                    Daldevel.RemoteDesktopManager.Managers.UIManager.ShowErrorMessage(MsgResources.TheMasterPasswordIsRequired);
                    return;
                }
            }

            DataSourceManager.UserSettings.KasperskyEmail = this.txtEmail.Text;
            DataSourceManager.UserSettings.KasperskyPassword = this.txtPassword.Password;
            DataSourceManager.UserSettings.KasperskyMasterPassword = this.txtMasterPassword.Password;

            DataSourceManager.SaveUserSettings();

            this.Respond(ResponseType.Ok);
            this.Hide();
        }
    }
}
