// Stand-in for PasswordManagerAccess.StickyPassword (not served by NuGet): Vault.Open logs in
// against the local "stickypassword" store (see LocalStore); each account holds its credentials.
namespace PasswordManagerAccess.StickyPassword
{
    public class Credentials
    {
        public string Username { get; set; }

        public string Password { get; set; }

        public string Description { get; set; }
    }

    public class Account
    {
        public long Id { get; set; }

        public string Name { get; set; }

        public string Url { get; set; }

        public string Notes { get; set; }

        public Credentials[] Credentials { get; set; } = new Credentials[0];
    }

    public class Vault
    {
        private Vault(Account[] accounts)
        {
            Accounts = accounts;
        }

        public Account[] Accounts { get; }

        public static Vault Open(string username, string password)
        {
            return new Vault(LocalStore.Items<Account>(LocalStore.LogIn("stickypassword", username, password)));
        }
    }
}
