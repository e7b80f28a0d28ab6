// Stand-in for PasswordManagerAccess.OnePassword.Ui (not served by NuGet): the second factor
// prompts that OnePasswordManager answers.
using PasswordManagerAccess.Common;

namespace PasswordManagerAccess.OnePassword.Ui
{
    public class Passcode
    {
        public Passcode(string code, bool rememberMe)
        {
            Code = code;
            RememberMe = rememberMe;
        }

        public string Code { get; }

        public bool RememberMe { get; }
    }

    public interface IUi : IDuoUi
    {
        Passcode ProvideGoogleAuthPasscode();
    }
}
