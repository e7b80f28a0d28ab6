// Stand-in for PasswordManagerAccess.LastPass.Ui (not served by NuGet): the second factor prompts
// that LastPassManager answers.
using PasswordManagerAccess.Common;

namespace PasswordManagerAccess.LastPass.Ui
{
    public class OtpResult
    {
        public static readonly OtpResult Cancel = new OtpResult("cancel", false);

        public OtpResult(string passcode, bool rememberMe)
        {
            Passcode = passcode;
            RememberMe = rememberMe;
        }

        public string Passcode { get; }

        public bool RememberMe { get; }
    }

    public class OobResult
    {
        public static readonly OobResult Cancel = new OobResult(false, null, false);

        private OobResult(bool waitForOutOfBand, string passcode, bool rememberMe)
        {
            WaitForOutOfBand = waitForOutOfBand;
            Passcode = passcode;
            RememberMe = rememberMe;
        }

        public bool WaitForOutOfBand { get; }

        public string Passcode { get; }

        public bool RememberMe { get; }

        public static OobResult WaitForApproval(bool rememberMe)
        {
            return new OobResult(true, null, rememberMe);
        }

        public static OobResult ContinueWithPasscode(string passcode, bool rememberMe)
        {
            return new OobResult(false, passcode, rememberMe);
        }
    }

    public interface IUi : IDuoUi
    {
        OtpResult ProvideGoogleAuthPasscode();

        OtpResult ProvideMicrosoftAuthPasscode();

        OtpResult ProvideYubikeyPasscode();

        OobResult ApproveLastPassAuth();

        OobResult ApproveDuo();
    }
}
