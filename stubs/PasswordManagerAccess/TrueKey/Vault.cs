// Stand-in for PasswordManagerAccess.TrueKey (not served by NuGet): Vault.Open logs in against the
// local "truekey" store (see LocalStore).
namespace PasswordManagerAccess.TrueKey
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

        public static Vault Open(string username, string password)
        {
            return new Vault(LocalStore.Items<Account>(LocalStore.LogIn("truekey", username, password)));
        }
    }
}
