/*
 * Asks for an organization passphrase in a modal dialog; Passphrase returns the entry text exactly
 * as typed.
 */
using Client.Helpers;
using Daldevel.RemoteDesktopManager;
using Gtk;

namespace Client.Windows
{
    public class PassPortalOrganizationPassphraseWindow : BaseModalDialog
    {
        [Builder.Object] private readonly Entry txtPassphrase;
        [Builder.Object] private readonly Button butOk;
        
        public PassPortalOrganizationPassphraseWindow() : this(BuilderHelper.CreateBuilder())
        {

        }
        

        private PassPortalOrganizationPassphraseWindow(Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);

            BuilderHelper.Translate(this);
        }

        public string Passphrase => txtPassphrase.Text;

        /// <summary>
        /// OK is enabled for any non-empty text, including text made only of spaces.
        /// </summary>
        private void OnPasswordChange(object sender, System.EventArgs args)
        {
            butOk.Sensitive = !string.IsNullOrEmpty(txtPassphrase.Text);
        }
    }
}
