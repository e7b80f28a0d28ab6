// Stand-in for PasswordManagerAccess.Dashlane (not served by NuGet): Vault.Open logs in against the
// local "dashlane" store (see LocalStore), whose user may require an e-mailed passcode, asked for
// through the caller's Ui; Import reads the device id kept for that user.
using System;
using PasswordManagerAccess.Common;

namespace PasswordManagerAccess.Dashlane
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

    public class Passcode
    {
        public static readonly Passcode Cancel = new Passcode("cancel", false);

        public static readonly Passcode Resend = new Passcode("resend", false);

        public Passcode(string code, bool rememberMe)
        {
            Code = code;
            RememberMe = rememberMe;
        }

        public string Code { get; }

        public bool RememberMe { get; }
    }

    public abstract class Ui
    {
        public abstract Passcode ProvideEmailPasscode(int attempt);

        public abstract Passcode ProvideGoogleAuthPasscode(int attempt);
    }

    public static class Import
    {
        public static string ImportLocalDeviceId(string username, string password)
        {
            return (string)LocalStore.LogIn("dashlane", username, password)["DeviceId"];
        }
    }

    public class Vault
    {
        private const int MaxAttempts = 3;

        private Vault(Account[] accounts)
        {
            Accounts = accounts;
        }

        public Account[] Accounts { get; }

        public static string GenerateRandomDeviceId()
        {
            return Guid.NewGuid().ToString("N") + Guid.NewGuid().ToString("N").Substring(0, 8);
        }

        public static Vault Open(string username, string password, string deviceId, Ui ui)
        {
            var user = LocalStore.LogIn("dashlane", username, password);
            var knownDevice = (string)user["DeviceId"];
            if (string.IsNullOrEmpty(knownDevice) || knownDevice != deviceId)
            {
                // An unknown device is asked for the code e-mailed to the user; Resend asks again.
                LocalStore.CheckPasscode(user, () =>
                {
                    for (int attempt = 0; attempt < MaxAttempts; attempt++)
                    {
                        var passcode = ui.ProvideEmailPasscode(attempt);
                        if (passcode == Passcode.Cancel)
                        {
                            return null;
                        }
                        if (passcode != Passcode.Resend && passcode.Code == (string)user["Passcode"])
                        {
                            return passcode.Code;
                        }
                    }
                    return string.Empty;
                });
            }
            return new Vault(LocalStore.Items<Account>(user));
        }
    }
}
