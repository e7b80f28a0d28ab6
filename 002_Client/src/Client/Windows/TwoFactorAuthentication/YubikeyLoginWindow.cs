/*
 * Asks for a Yubikey value at login and whether to trust this device. OK emits Ok and Cancel emits
 * Cancel, and each hides the dialog. The caller then reads Yubikey and TrustThisDevice from the
 * widgets. The OK button is enabled only while the entry holds text.
 */
using Client.Helpers;
using Daldevel.RemoteDesktopManager.Managers;
using Gtk;
using System;

namespace Client.Windows.TwoFactorAuthentication
{
    public class YubikeyLoginWindow : BaseModalDialog
    {
        #region Private Fields

        [Builder.Object] private readonly Image imgYubikeyFactor;
        [Builder.Object] private readonly Entry txtYubikey;
        [Builder.Object] private readonly Button butCancel;
        [Builder.Object] private readonly Button butOk;
        [Builder.Object] private readonly CheckButton chkTrustDevice;

        #endregion

        #region Constructors

        public YubikeyLoginWindow() : this(BuilderHelper.CreateBuilder())
        {
        }

        private YubikeyLoginWindow(Builder builder) : base(builder.GetRawOwnedObject("YubikeyLoginWindow"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);
            imgYubikeyFactor.Pixbuf = (Gdk.Pixbuf)ImageResources.DashboardYubikeyLarge;
        }

        #endregion

        #region Properties

        public string Yubikey
        {
            get => this.txtYubikey.Text;
            set => this.txtYubikey.Text = value;
        }

        public bool TrustThisDevice
        {
            get => this.chkTrustDevice.Active;
            set => this.chkTrustDevice.Active = value;
        }
        #endregion

        #region Protected & Private Methods

        private void OnYubikeyChange(object sender, EventArgs args)
        {
            // Only emptiness is checked; the key is not validated in this class.
            this.butOk.Sensitive = !string.IsNullOrEmpty(this.txtYubikey.Text);
        }

        private void OnOk(object sender, EventArgs args)
        {
            this.Respond(ResponseType.Ok);
            this.Hide();
        }

        private void OnCancel(object sender, EventArgs args)
        {
            this.Respond(ResponseType.Cancel);
            this.Hide();
        }

        #endregion
    }
}
