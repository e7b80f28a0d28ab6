/*
 * Login prompt for Google Authenticator. The caller can prefill and read the secret key and
 * account through properties, and reads TrustThisDevice once the dialog is done. The OK button
 * follows the key field.
 */
using Client.Helpers;
using Gtk;
using System;

namespace Client.Windows.TwoFactorAuthentication
{
    public class GoogleAuthenticatorLoginWindow : BaseModalDialog
    {
        #region Private Fields

        [Builder.Object] private readonly Image imgGoogleAuthenticator;
        [Builder.Object] private readonly Entry txtSecretKey;
        [Builder.Object] private readonly Entry txtAccount;
        [Builder.Object] private readonly Button butCancel;
        [Builder.Object] private readonly Button butOk;
        [Builder.Object] private readonly CheckButton chkTrustDevice;

        #endregion

        #region Constructors

        public GoogleAuthenticatorLoginWindow() : this(BuilderHelper.CreateBuilder())
        {
        }

        private GoogleAuthenticatorLoginWindow(Builder builder) : base(builder.GetRawOwnedObject("GoogleAuthenticatorLoginWindow"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);
        }

        #endregion

        #region Properties

        public string Key
        {
            get => this.txtSecretKey.Text;
            set => this.txtSecretKey.Text = value;
        }

        public string Account
        {
            get => this.txtAccount.Text;
            set => this.txtAccount.Text = value;
        }

        /// <summary>
        /// Tied to chkTrustDevice, so ticking the box changes it.
        /// </summary>
        public bool TrustThisDevice
        {
            get => this.chkTrustDevice.Active;
            set => this.chkTrustDevice.Active = value;
        }

        #endregion

        #region Protected & Private Methods

        private void OnKeyChange(object sender, EventArgs args)
        {
            // Only emptiness is checked, so a key of whitespace still enables OK.
            this.butOk.Sensitive = !string.IsNullOrEmpty(this.Key);
        }

        #endregion
    }
}
