/*
 * Collects a Yubikey value when it is set up as a second factor. Save validates the key through
 * YubikeyManager and keeps the dialog open with an error message if validation fails. The check is
 * skipped only when postponing is allowed and the pre-configured box is visible and ticked. The
 * Save button follows the entry and the checkbox.
 */
using Client.Helpers;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Gtk;
using System;

namespace Client.Windows.TwoFactorAuthentication
{
    public class YubikeyFactorWindow : TwoFactorWindow
    {
        #region Private Fields

        [Builder.Object] private readonly Image imgYubikeyFactor;
        [Builder.Object] private readonly Entry txtYubikey;
        [Builder.Object] private readonly Button butCancel;
        [Builder.Object] private readonly Button butSave;
        [Builder.Object] private readonly CheckButton chkPreConfigured;

        #endregion

        #region Constructors

        /// <summary>
        /// Without a canConfigureLater argument the pre-configured checkbox is hidden, since it is only visible
        /// when postponing is allowed.
        /// </summary>
        public YubikeyFactorWindow() : this(false, BuilderHelper.CreateBuilder())
        {
        }

        public YubikeyFactorWindow(bool canConfigureLater) : this(canConfigureLater, BuilderHelper.CreateBuilder())
        {
        }

        private YubikeyFactorWindow(bool canConfigureLater, Builder builder) : base(canConfigureLater,
            builder.GetRawOwnedObject("YubikeyFactorWindow"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            // OnSave also tests Visible, so the box cannot bypass validation when it is hidden.
            this.chkPreConfigured.Visible = canConfigureLater;
        }

        #endregion

        #region Properties

        public string Yubikey
        {
            get => this.txtYubikey.Text;
            set => this.txtYubikey.Text = value;
        }
        #endregion

        #region Protected & Private Methods

        private void OnChange(object sender, EventArgs args)
        {
            // Save is enabled while the entry has text or the box is ticked, so a ticked box
            // allows saving with an empty entry.
            this.butSave.Sensitive = !string.IsNullOrEmpty(this.txtYubikey.Text) || this.chkPreConfigured.Active;
        }

        private void OnSave(object sender, EventArgs args)
        {
            // Validation is skipped only when the checkbox is visible, ticked and postponing is allowed.
            if (!this.chkPreConfigured.Visible || !this.chkPreConfigured.Active || !this.CanConfigureLater)
            {
                if (!YubikeyManager.ValidateKey(this.txtYubikey.Text))
                {
                    UIManager.ShowErrorMessage(MsgResources.YubikeyIsInvalid);
                    return;
                }
            }

            // Reached with a valid key or an allowed postponement; the caller reads Yubikey
            // afterwards.
            this.Respond(ResponseType.Accept);
            this.Hide();
        }

        #endregion
    }
}
