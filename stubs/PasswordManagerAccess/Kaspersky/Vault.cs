// Stand-in for PasswordManagerAccess.Kaspersky (not served by NuGet): Vault.Open logs in against
// the local "kaspersky" store (see LocalStore) and checks the user's "MasterPassword"; each account
// holds its credentials.
namespace PasswordManagerAccess.Kaspersky
{
    public class Credentials
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string Username { get; set; }

        public string Password { get; set; }
    }

    public class Account
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string Folder { get; set; }

        public string Url { get; set; }

        public Credentials[] Credentials { get; set; } = new Credentials[0];
    }

    public class Vault
    {
        private Vault(Account[] accounts)
        {
            Accounts = accounts;
        }

        public Account[] Accounts { get; }

        public static Vault Open(string username, string password, string masterPassword)
        {
            var user = LocalStore.LogIn("kaspersky", username, password);
            LocalStore.CheckSecret(user, "MasterPassword", masterPassword);
            return new Vault(LocalStore.Items<Account>(user));
        }
    }
}
