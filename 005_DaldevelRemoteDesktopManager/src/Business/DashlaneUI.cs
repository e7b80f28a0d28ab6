/*
 * Answers Dashlane's two-factor prompts by showing the app's dialog: each Provide method first
 * reports a rejected previous attempt, then GetPasscode turns the dialog outcome into a Passcode.
 * GetAnswer maps a retry to the text "resend" and a cancel or blank input to empty, and it records
 * the remember choice in a static flag that GetPasscode reads right after.
 */
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Properties;
using PasswordManagerAccess.Dashlane;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class DashlaneUI : Ui
    {
        /// <summary>
        /// Shared across instances and calls; it is only updated when the user submits, so a retry
        /// or a cancel keeps the previous choice.
        /// </summary>
        private static bool RememberMe { get; set; }

        public override Passcode ProvideEmailPasscode(int attempt)
        {
            // An attempt above zero means the code given last time was rejected.
            if (attempt > 0)
            {
                UIService.ShowErrorMessage(MsgResources.DashlaneEmailSecurityTokenInvalid, false);
            }

            var passcode = GetPasscode(DashlanePasscodeType.Email);

            return passcode.Code == "resend"
                ? Passcode.Resend
                : passcode;
        }

        public override Passcode ProvideGoogleAuthPasscode(int attempt)
        {
            if (attempt > 0)
            {
                UIService.ShowErrorMessage(MsgResources.DashlaneGoogleAuthCodeInvalid, false);
            }

            return GetPasscode(DashlanePasscodeType.GoogleAuth);
        }

        private static string GetAnswer(DashlanePasscodeType passcodeType)
        {
            string result;

            var dashlaneLoginResult = UIService.ShowDashlaneTwoFactorLogin(passcodeType);
            if (dashlaneLoginResult.Retry)
            {
                return "resend";
            }

            if (dashlaneLoginResult.Canceled)
            {
                return string.Empty;
            }

            result = dashlaneLoginResult.Result;

            RememberMe = dashlaneLoginResult.Remember;

            // Whitespace-only input trims to empty, which GetPasscode turns into Passcode.Cancel.
            if (!string.IsNullOrEmpty(result))
            {
                return result.Trim();
            }

            return string.Empty;
        }

        private static Passcode GetPasscode(DashlanePasscodeType passcodeType)
        {
            string answer = GetAnswer(passcodeType);

            if (answer != string.Empty)
            {
                return new Passcode(answer, RememberMe);
            }

            return Passcode.Cancel;
        }
    }
}
