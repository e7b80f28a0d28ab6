// Stand-in for PasswordManagerAccess.Bitwarden (not served by NuGet): Vault.Open logs in against
// the local "bitwarden" store (see LocalStore); a user with a second factor is asked to choose a
// method and give its code through the caller's Ui.
using PasswordManagerAccess.Bitwarden.Ui;
using PasswordManagerAccess.Common;

namespace PasswordManagerAccess.Bitwarden
{
    public class Account
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string Username { get; set; }

        public string Password { get; set; }

        public string Url { get; set; }

        public string Note { get; set; }

        public string Folder { get; set; }
    }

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

    public class Vault
    {
        private Vault(Account[] accounts)
        {
            Accounts = accounts;
        }

        public Account[] Accounts { get; }

        public static Vault Open(string username, string password, string deviceId, IUi ui, ISecureStorage storage)
        {
            var user = LocalStore.LogIn("bitwarden", username, password);
            if (storage.LoadString("remember-me-token") != (string)user["Passcode"])
            {
                LocalStore.CheckPasscode(user, () =>
                {
                    var method = ui.ChooseMfaMethod(new[] { MfaMethod.GoogleAuth, MfaMethod.Email });
                    var passcode = method == MfaMethod.NONE ? null : ui.ProvidePasscode(method);
                    if (passcode != null && passcode.RememberMe)
                    {
                        storage.StoreString("remember-me-token", passcode.Code);
                    }
                    return passcode?.Code;
                });
            }
            return new Vault(LocalStore.Items<Account>(user));
        }
    }
}

namespace PasswordManagerAccess.Bitwarden.Ui
{
    public enum MfaMethod
    {
        NONE,
        GoogleAuth,
        Email,
        Duo,
        YubiKey
    }

    public interface IUi : IDuoUi
    {
        MfaMethod ChooseMfaMethod(MfaMethod[] availableMethods);

        Passcode ProvidePasscode(MfaMethod method);
    }
}
