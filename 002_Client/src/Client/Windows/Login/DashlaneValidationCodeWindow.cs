using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Gtk;

namespace Client.Windows.Login
{
    /// <summary>
    /// Asks the Dashlane code sent by email or shown by the authenticator app. Ok gives the code
    /// (Token) and RememberMe; Retry (Reject) asks Dashlane for a new code.
    /// </summary>
    public class DashlaneValidationCodeWindow : Dialog
    {
        private readonly Entry txtCode = new Entry { ActivatesDefault = true };
        private readonly CheckButton chkRememberMe = new CheckButton(UIResources.lblRememberMe);

        public DashlaneValidationCodeWindow(DashlanePasscodeType passcodeType)
        {
            Title = "Dashlane";
            Modal = true;
            TransientFor = UIManager.GetCurrentModalWindow();

            var box = new Box(Orientation.Vertical, 6) { BorderWidth = 12 };
            box.PackStart(new Label(passcodeType == DashlanePasscodeType.Email ? MsgResources.VerificationCodeNeeded : UIResources.lblPasscode) { Xalign = 0 }, false, false, 0);
            box.PackStart(txtCode, false, false, 0);
            box.PackStart(chkRememberMe, false, false, 0);
            ContentArea.PackStart(box, true, true, 0);

            if (passcodeType == DashlanePasscodeType.Email)
            {
                AddButton(UIResources.butRetry, ResponseType.Reject);
            }

            AddButton(UIResources.butCancel, ResponseType.Cancel);
            AddButton(UIResources.butOk, ResponseType.Ok);
            DefaultResponse = ResponseType.Ok;

            ShowAll();
        }

        public bool RememberMe => chkRememberMe.Active;

        public string Token => txtCode.Text.Trim();
    }
}
