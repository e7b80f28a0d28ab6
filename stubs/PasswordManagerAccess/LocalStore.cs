// Stand-in for PasswordManagerAccess (not served by NuGet): the online vault services it talks to
// are not here, so each service's users and items live in a local JSON file that this class reads:
// $PASSWORD_MANAGER_ACCESS_DIR/<service>.json, else ~/.local/share/PasswordManagerAccess/<service>.json,
// an array of users: [{ "Username": "...", "Password": "...", "Accounts": [ { "Id": "...", ... } ] }].
// A user may also hold the service's other secrets ("Passphrase", "AccountKey", "MasterPassword")
// and a second factor ("Passcode"), which Vault.Open then asks for through the caller's Ui.
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using PasswordManagerAccess.Common;

namespace PasswordManagerAccess
{
    public static class LocalStore
    {
        public static string GetFileName(string service)
        {
            var folder = Environment.GetEnvironmentVariable("PASSWORD_MANAGER_ACCESS_DIR");
            if (string.IsNullOrEmpty(folder))
            {
                folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "PasswordManagerAccess");
            }
            return Path.Combine(folder, service + ".json");
        }

        /// <summary>
        /// The user whose name and password match; else BadCredentialsException, as the service answers.
        /// </summary>
        public static JObject LogIn(string service, string username, string password)
        {
            var fileName = GetFileName(service);
            var users = File.Exists(fileName) ? JArray.Parse(File.ReadAllText(fileName)) : new JArray();
            var user = users.OfType<JObject>().FirstOrDefault(u =>
                string.Equals((string)u["Username"], username, StringComparison.OrdinalIgnoreCase));
            if (user == null || (string)user["Password"] != password)
            {
                throw new BadCredentialsException("Invalid username or password");
            }
            return user;
        }

        /// <summary>
        /// Checks one more secret of the user; a user without it accepts any value.
        /// </summary>
        public static void CheckSecret(JObject user, string name, string value)
        {
            var expected = (string)user[name];
            if (!string.IsNullOrEmpty(expected) && expected != value)
            {
                throw new BadCredentialsException("Invalid " + name);
            }
        }

        /// <summary>
        /// Asks for the user's second factor when it has one: null means the user cancelled.
        /// </summary>
        public static void CheckPasscode(JObject user, Func<string> provide)
        {
            var expected = (string)user["Passcode"];
            if (string.IsNullOrEmpty(expected))
            {
                return;
            }
            var code = provide();
            if (code == null)
            {
                throw new CanceledMultiFactorException("Second factor step is canceled by the user");
            }
            if (code != expected)
            {
                throw new BadMultiFactorException("Second factor code is not correct");
            }
        }

        public static T[] Items<T>(JObject user, string name = "Accounts")
        {
            return user[name]?.ToObject<T[]>() ?? new T[0];
        }
    }
}
