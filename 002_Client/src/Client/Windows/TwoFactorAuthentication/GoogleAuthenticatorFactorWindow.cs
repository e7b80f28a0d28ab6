/*
 * Sets up Google Authenticator for an account. Each window generates a fresh secret, shows it in
 * Base32 for manual entry, and renders it as a QR code once the caller calls SetQRCodeImage.
 * Validate accepts a typed code that checks against the secret. When postponing is offered and the
 * pre-configured box is ticked, Validate instead accepts without a code and sets
 * CanConfigureLater. The Validate button is enabled only while a code is typed or the box is
 * ticked.
 */
using Client.Helpers;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Gtk;
using System;

namespace Client.Windows.TwoFactorAuthentication
{
    public class GoogleAuthenticatorFactorWindow : TwoFactorWindow
    {
        #region Private Fields

        [Builder.Object] private readonly Image imgGoogleAuthQR;
        [Builder.Object] private readonly Entry txtSecretKey;
        [Builder.Object] private readonly Entry txtAccount;
        [Builder.Object] private readonly Entry txtValidationCode;
        [Builder.Object] private readonly Button butValidate;
        [Builder.Object] private readonly CheckButton chkPreConfigured;

        #endregion

        #region Constructors

        public GoogleAuthenticatorFactorWindow(bool canConfigureLater = false) : this(canConfigureLater,
            BuilderHelper.CreateBuilder())
        {
        }

        private GoogleAuthenticatorFactorWindow(bool canConfigureLater, Builder builder) : base(canConfigureLater,
            builder.GetRawOwnedObject("GoogleAuthenticatorFactorWindow"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);
            // The account name starts from the descriptor's static AccountName and can be edited
            // in the entry. The QR code uses whatever AccountName holds when SetQRCodeImage runs.
            this.AccountName = GoogleAuthenticatorTwoFactorDescriptor.AccountName;
            this.RawKey = GoogleAuthenticatorManager.GenerateSecret();
            this.txtSecretKey.Text = GoogleAuthenticatorManager.GetBase32Secret(this.RawKey);

            this.chkPreConfigured.Visible = canConfigureLater;

            // The code entry is still empty here, so the button starts enabled only when
            // postponing is allowed.
            this.butValidate.Sensitive = canConfigureLater || !string.IsNullOrEmpty(this.ValidationCode);
        }

        #endregion

        #region Properties

        public string AccountName
        {
            get => this.txtAccount.Text;
            set => this.txtAccount.Text = value;
        }

        /// <summary>
        /// The secret is fixed for the window's lifetime. The Base32 text, the QR code and
        /// validation all use it, so a caller reading RawKey after Accept gets the secret the user
        /// enrolled.
        /// </summary>
        public string RawKey { get; }

        public string ValidationCode => this.txtValidationCode.Text;

        #endregion

        #region Public Methods

        /// <summary>
        /// The constructor does not call this, so set AccountName first. The manager returns
        /// encoded image bytes, which Gdk.Pixbuf decodes.
        /// </summary>
        public void SetQRCodeImage()
        {
            byte[] imageBytes = GoogleAuthenticatorManager.GetQRCodeImage(ApplicationService.ApplicationName, this.AccountName,
                this.RawKey);
            this.imgGoogleAuthQR.Pixbuf = new Gdk.Pixbuf(imageBytes);
        }

        #endregion

        #region Protected & Private Methods

        private void OnValidate(object sender, EventArgs args)
        {
            // Visible is checked as well, so a ticked box has no effect when postponing was not
            // offered.
            if (this.chkPreConfigured.Visible && this.chkPreConfigured.Active)
            {
                this.CanConfigureLater = true;
                this.Respond(ResponseType.Accept);
                this.Hide();
            }
            else
            {
                if (GoogleAuthenticatorManager.IsValid(this.RawKey, this.ValidationCode, 1))
                {
                    this.Respond(ResponseType.Accept);
                    this.Hide();
                }
                else
                {
                    // A wrong code leaves the dialog open so the user can try again.
                    UIManager.ShowErrorMessage(MsgResources.UnableToValidateYourGoogleAuthenticator);
                }
            }
        }

        private void OnChange(object sender, EventArgs args)
        {
            this.butValidate.Sensitive = !string.IsNullOrEmpty(this.ValidationCode) || this.chkPreConfigured.Active;
        }

        #endregion
    }
}
