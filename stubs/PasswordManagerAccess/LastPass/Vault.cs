// Stand-in for PasswordManagerAccess.LastPass (not served by NuGet): Vault.Open logs in against
// the local "lastpass" store (see LocalStore) and asks the caller's Ui for the second factor.
using PasswordManagerAccess.Common;
using PasswordManagerAccess.LastPass.Ui;

namespace PasswordManagerAccess.LastPass
{
    public enum Platform
    {
        Desktop,
        Mobile
    }

    public class ClientInfo
    {
        public ClientInfo(Platform platform, string id, string description)
        {
            Platform = platform;
            Id = id;
            Description = description;
        }

        public Platform Platform { get; }

        public string Id { get; }

        public string Description { get; }
    }

    public class Account
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string Username { get; set; }

        public string Password { get; set; }

        public string Url { get; set; }

        public string Path { get; set; }

        public string Notes { get; set; }
    }

    public class Vault
    {
        private Vault(Account[] accounts)
        {
            Accounts = accounts;
        }

        public Account[] Accounts { get; }

        public static Vault Open(string username, string password, ClientInfo clientInfo, IUi ui)
        {
            var user = LocalStore.LogIn("lastpass", username, password);
            LocalStore.CheckPasscode(user, () =>
            {
                var otp = ui.ProvideGoogleAuthPasscode();
                return otp == null || otp == OtpResult.Cancel ? null : otp.Passcode;
            });
            return new Vault(LocalStore.Items<Account>(user));
        }
    }
}
