// Stand-in for PasswordManagerAccess.ZohoVault (not served by NuGet): Vault.Open logs in against
// the local "zohovault" store (see LocalStore), checks the user's "Passphrase" and asks the
// caller's Ui for the second factor.
using PasswordManagerAccess.Common;
using PasswordManagerAccess.ZohoVault.Ui;

namespace PasswordManagerAccess.ZohoVault
{
    public class Account
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string Username { get; set; }

        public string Password { get; set; }

        public string Url { get; set; }

        public string Note { get; set; }
    }

    public class Vault
    {
        private Vault(Account[] accounts)
        {
            Accounts = accounts;
        }

        public Account[] Accounts { get; }

        public static Vault Open(string username, string password, string passphrase, IUi ui, ISecureStorage storage)
        {
            var user = LocalStore.LogIn("zohovault", username, password);
            LocalStore.CheckPasscode(user, () => ui.ProvideGoogleAuthPasscode()?.Code);
            LocalStore.CheckSecret(user, "Passphrase", passphrase);
            return new Vault(LocalStore.Items<Account>(user));
        }
    }
}

namespace PasswordManagerAccess.ZohoVault.Ui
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

    public interface IUi
    {
        Passcode ProvideGoogleAuthPasscode();
    }
}
