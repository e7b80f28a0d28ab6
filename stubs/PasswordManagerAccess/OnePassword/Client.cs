// Stand-in for PasswordManagerAccess.OnePassword (not served by NuGet): Client logs in against the
// local "onepassword" store (see LocalStore), whose user holds "AccountKey" and "Vaults":
// [{ "Id": ..., "Name": ..., "Accounts": [{ "Id", "Name", "Username", "Password", "Url", "Note",
// "Fields": [{ "Name", "Value" }] }] }]. A second factor is asked for through the caller's Ui.
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using PasswordManagerAccess.Common;
using PasswordManagerAccess.OnePassword.Ui;

namespace PasswordManagerAccess.OnePassword
{
    // A value, as its callers read the Value of a field that no account holds.
    public struct Field
    {
        public string Name { get; set; }

        public string Value { get; set; }
    }

    public class Account
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string Username { get; set; }

        public string Password { get; set; }

        public string Url { get; set; }

        public string Note { get; set; }

        public Field[] Fields { get; set; } = new Field[0];
    }

    public class VaultInfo
    {
        public string Id { get; set; }

        public string Name { get; set; }
    }

    public class Vault
    {
        public Vault(VaultInfo info, Account[] accounts)
        {
            Id = info.Id;
            Name = info.Name;
            Accounts = accounts;
        }

        public string Id { get; }

        public string Name { get; }

        public Account[] Accounts { get; }
    }

    public class Session
    {
        internal Session(JObject user, string domain)
        {
            User = user;
            Domain = domain;
        }

        internal JObject User { get; }

        public string Domain { get; }
    }

    public static class Client
    {
        public enum Region
        {
            Global,
            Europe,
            Canada
        }

        public static string GetDomain(Region region)
        {
            switch (region)
            {
                case Region.Europe:
                    return "1password.eu";
                case Region.Canada:
                    return "1password.ca";
                default:
                    return "my.1password.com";
            }
        }

        public static string GenerateRandomUuid()
        {
            const string chars = "abcdefghijklmnopqrstuvwxyz0123456789";
            var random = new Random();
            return new string(Enumerable.Range(0, 26).Select(i => chars[random.Next(chars.Length)]).ToArray());
        }

        public static Session LogIn(string username, string password, string accountKey, string uuid, string domain, IUi ui, ISecureStorage storage)
        {
            var user = LocalStore.LogIn("onepassword", username, password);
            LocalStore.CheckSecret(user, "AccountKey", accountKey);
            // A device that passed the second factor with "remember me" is not asked again.
            if (storage.LoadString("remember-me-token") != (string)user["Passcode"])
            {
                LocalStore.CheckPasscode(user, () =>
                {
                    var passcode = ui.ProvideGoogleAuthPasscode();
                    if (passcode != null && passcode.RememberMe)
                    {
                        storage.StoreString("remember-me-token", passcode.Code);
                    }
                    return passcode?.Code;
                });
            }
            return new Session(user, domain);
        }

        public static VaultInfo[] ListAllVaults(Session session)
        {
            return LocalStore.Items<VaultInfo>(session.User, "Vaults");
        }

        public static Vault OpenVault(VaultInfo info, Session session)
        {
            var vault = (session.User["Vaults"] as JArray)?.OfType<JObject>().FirstOrDefault(v => (string)v["Id"] == info.Id);
            if (vault == null)
            {
                throw new BaseException("Vault " + info.Id + " is not found");
            }
            return new Vault(info, LocalStore.Items<Account>(vault));
        }
    }
}
