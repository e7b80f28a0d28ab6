/*
 * Asks for a second-factor validation code when connecting to a data source, and can also offer an
 * offline mode. The constructor shows the account name, sets the state of the buttons, and on a
 * first attempt asks the RDMS data source to send an email code. Typing in the code field
 * refreshes the button states. The dialog closes with Ok, Cancel or Apply; Apply also sets
 * GoOffline, and the caller reads ValidationCode, GoOffline and IsTwoFactor afterwards.
 */
using Client.Helpers;
using Gtk;

using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Kernel;

namespace Client.Windows.RDMS
{
    public class RDMS2FAWindow : BaseModalDialog
    {
#pragma warning disable 649
        [Builder.Object] private readonly Image imgGoogleAuthenticator;
        [Builder.Object] private readonly Entry txtValidationCode;
        [Builder.Object] private readonly Entry txtAccount;
        [Builder.Object] private readonly Button butCancel;
        [Builder.Object] private readonly Button butGoOffline;
        [Builder.Object] private readonly Button butConnect;
        [Builder.Object] private readonly Button butResendValidation;
        [Builder.Object] private readonly CheckButton chkTrustDevice;
#pragma warning restore 649

        public RDMS2FAWindow(TwoFactorInfo twoFactorInfo, bool isFirstAttempt)
            : this(twoFactorInfo, isFirstAttempt, BuilderHelper.CreateBuilder()) { }

        private readonly bool firstAttempt = true;

        private string emailTwoFactorSent;

        private TwoFactorInfo twoFactorInfo;
        private bool isEmailAuthenticationType;
        private string twoFactorType;
        private bool isTwoFactor;
        private bool isDuo;

        /// <summary>
        /// The root widget is the builder object named "Window". twoFactorInfo must be stored
        /// before SetControlStates, because that method reads its AuthenticationType.
        /// </summary>
        private RDMS2FAWindow(TwoFactorInfo twoFactorInfo, bool isFirstAttempt, Builder builder)
            : base(builder.GetRawOwnedObject(nameof(Window)))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            this.twoFactorInfo = twoFactorInfo;

            this.txtAccount.Text = this.twoFactorInfo.AccountName;

            this.SetControlStates();

            // Later attempts do not send again; the user can ask for a new code with the resend
            // button.
            if (isFirstAttempt)
                SendConfigurationTwoFactorEmail(this.twoFactorInfo);
        }

        /// <summary>
        /// butGoOffline's visibility is worked out from this flag in SetControlStates, which runs
        /// in the constructor and again on each key change.
        /// </summary>
        public bool ShowGoOffline { get; set; }
        public bool IsTwoFactor { get; set; }
        public bool GoOffline { get; set; }

        public string ValidationCode
        {
            get => this.txtValidationCode.Text;
            set => this.txtValidationCode.Text = value;
        }

        /// <summary>
        /// A code is sent only when the current data source is RDMS, the account name is not empty,
        /// and the type is Email or EmailGoogleAuth. In every other case the method returns
        /// quietly.
        /// </summary>
        private static void SendConfigurationTwoFactorEmail(TwoFactorInfo info)
        {
            if (ConnectionManager.DataSource.DataSourceType != DataSourceType.RDMS)
                return;

            if (string.IsNullOrEmpty(info.AccountName))
                return;

            if (info.AuthenticationType != TwoFactorAuthenticationType.Email
                && info.AuthenticationType != TwoFactorAuthenticationType.EmailGoogleAuth)
                return;

            (ConnectionManager.DataSource as RDMSConnectionDataSource)?.SendValidationCode();
        }

        /// <summary>
        /// Go Offline is shown only when the caller asked for it and offline mode is available.
        /// Resend is shown only for the email-based types. Connect is enabled only while the code
        /// field has text.
        /// </summary>
        private void SetControlStates()
        {
            this.butGoOffline.Visible = ShowGoOffline && OfflineManager.OfflineModeAvailable(DataSourceService.DataSource); ;

            this.butResendValidation.Visible = twoFactorInfo.AuthenticationType == TwoFactorAuthenticationType.Email
                || twoFactorInfo.AuthenticationType == TwoFactorAuthenticationType.EmailGoogleAuth;

            this.butConnect.Sensitive = this.txtValidationCode.Text != string.Empty;
        }

        private void OnKeyChange(object sender, System.EventArgs args)
        {
            this.SetControlStates();
        }

        /// <summary>
        /// Apply marks this path apart from Ok, and GoOffline is set before responding so the
        /// caller sees it.
        /// </summary>
        private void OnGoOffline(object sender, System.EventArgs args)
        {
            GoOffline = true;
            this.Respond(ResponseType.Apply);
            this.Hide();
        }

        private void OnOk(object sender, System.EventArgs args)
        {
            // The empty-code error blocks the dialog only when the caller set IsTwoFactor and the
            // type is known. Otherwise Ok is accepted even with an empty code.
            if (IsTwoFactor && string.IsNullOrEmpty(ValidationCode) && twoFactorInfo.AuthenticationType != TwoFactorAuthenticationType.Unknown)
            {
                Daldevel.RemoteDesktopManager.Managers.UIManager.ShowValidationMessage(MsgResources.TwofactorIsRequired);
                return;
            }

            this.Respond(ResponseType.Ok);
            this.Hide();
        }

        private void OnCancel(object sender, System.EventArgs args)
        {
            this.Respond(ResponseType.Cancel);
            this.Hide();
        }

        /// <summary>
        /// Goes through the same checks as the first send, so for non-email types this does
        /// nothing.
        /// </summary>
        private void OnResendValidationCode(object sender, System.EventArgs args)
        {
            SendConfigurationTwoFactorEmail(twoFactorInfo);
        }
    }
}
