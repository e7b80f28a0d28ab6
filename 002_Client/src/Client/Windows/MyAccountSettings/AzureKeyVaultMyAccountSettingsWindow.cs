/*
 * Loads the Azure Key Vault client ID and client secret from the shared user settings into the
 * dialog's two fields, and writes both back to the user settings and saves them when the OK
 * handler runs.
 */
using Client.Views.Controls;
using Daldevel.RemoteDesktopManager.Managers;
using Gtk;
using Client.Helpers;

namespace Client.Windows.MyAccountSettings
{
    public class AzureKeyVaultMyAccountSettingsWindow : BaseModalDialog
    {
#pragma warning disable 169, 649

        [Builder.Object] private readonly Entry txtClientId;
        [Builder.Object] private readonly Button butOk;
        private readonly PasswordEntry txtClientSecret;

#pragma warning restore 169, 649

        public AzureKeyVaultMyAccountSettingsWindow()
            : this(BuilderHelper.CreateBuilder()) { }

        /// <summary>
        /// The builder's "MainWidget" becomes the dialog, and Autoconnect must run first so that
        /// txtClientId and the signal handlers are bound before the fields are filled.
        /// </summary>
        private AzureKeyVaultMyAccountSettingsWindow(Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            // The visibility button is wrapped before the secret entry is built, and the entry is
            // then given the same button.
            new PasswordVisibilityButton(builder.GetRawOwnedObject("butVisibility"));
            this.txtClientSecret = new PasswordEntry(builder.GetRawOwnedObject("txtClientSecret"), builder.GetObject("butVisibility") as Button);

            this.txtClientId.Text = DataSourceManager.UserSettings.AzureKeyVaultClientID;
            this.txtClientSecret.Password = DataSourceManager.UserSettings.AzureKeyVaultClientSecret;
        }

        /// <summary>
        /// Both values are copied into the settings before SaveUserSettings, so the file is written
        /// with the pair as edited.
        /// </summary>
        private void OnOk(object sender, System.EventArgs args)
        {
            DataSourceManager.UserSettings.AzureKeyVaultClientID = this.txtClientId.Text;
            DataSourceManager.UserSettings.AzureKeyVaultClientSecret = this.txtClientSecret.Password;

            DataSourceManager.SaveUserSettings();
        }
    }
}
