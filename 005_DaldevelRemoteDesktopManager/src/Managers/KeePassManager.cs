/*
 * Reads the entry list of a KeePass-format database, opened either from a local file or from a
 * copy downloaded with server credentials. It then shows selection dialogs that return the chosen
 * entry, or custom credentials with a flag. Helpers handle the following: replacing a fixed marker
 * with backslashes, parsing a version with a fallback, checking that every path in a
 * semicolon-separated list exists (subject to an option), and writing debug lines with a class
 * prefix. PasswordCache is a static, process-wide map keyed by Guid.
 */
#region

using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Properties;
using System;
using System.Collections.Generic;
using System.Net;
using Daldevel.RemoteDesktopManager.Kernel;
using System.IO;
using PasswordManagerAccess.Kdbx;
using Daldevel.Utils;

#endregion

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class KeePassManager
    {
        public const string HashKey = "HASH_KEY_PLACEHOLDER";
        public const string KEEPASS_PLUGIN_URL = "https://downloads.example/download/KeePassPlugin.2.1.2.0.zip";
        public enum KeePassStatus
        {
            Running = 0,
            NotRunning = 1,
            UserAbort = 2,
            WrongVersion = 3,
        }
        private const string DebugPrefix = "KeePassManager.";
        /// <summary>
        /// Created once when the type loads and shared by every caller of this static class.
        /// </summary>
        public static Dictionary<Guid, Byte[]> PasswordCache { get; set; } = new Dictionary<Guid, Byte[]>();
        /// <summary>
        /// Never returns null. On any failure it shows an error, logs silently and returns the
        /// entries collected before the exception, which may be none.
        /// </summary>
        public static KeePassAccount[] GetEntriesDirect(KeePassSettings settings)
        {
            var accountList = new List<KeePassAccount>();
            try
            {
                Vault vault = settings.OpenFromUrl ? OpenVaultFromUrl(settings.Database, settings.Password, settings.Keyfile, settings.ServerUsername, settings.ServerPassword) : Vault.Open(settings.Database, settings.Password, settings.Keyfile);
                foreach (var account in vault.Accounts)
                {
                    // Builds a display path with backslashes. For example, Path "Root/Servers" and
                    // Name "Web01" become "Root\Servers\Web01".
                    accountList.Add(new KeePassAccount(account.Id, (account.Path.Replace('/', '\\') + "\\" + account.Name)));
                }
            }
            catch(Exception ex)
            {
                UIManager.ShowErrorMessage(MsgResources.ThereWasAnErrorConnectingToTheDatabase);
                LogManager.LogSilentErrorWithoutErrorHandling(ex);
            }

            return accountList.ToArray();

        }
        public static string Normalize(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }

            return value.Replace("@@||@@", "\\");
        }
        /// <summary>
        /// Downloads the whole database into memory using the given network credentials. The key
        /// file is read from a local path only when one is given; otherwise null is passed.
        /// Download and open errors propagate to the caller.
        /// </summary>
        public static Vault OpenVaultFromUrl(string database, string password, string keyfile, string serverUsername, string serverPassword)
        {
            using (WebClient client = new WebClient())
            {
                client.Credentials = new NetworkCredential(serverUsername, serverPassword);
                return Vault.Open(client.DownloadData(database), password, !string.IsNullOrEmpty(keyfile) ? FileUtils.ReadAllBytes(keyfile) : null);
            }
        }
        /// <summary>
        /// Returns null when the dialog was canceled; otherwise returns whatever account the dialog
        /// holds.
        /// </summary>
        public static KeePassAccount SelectKeePassAccount(KeePassSettings settings)
        {
            var keePassEntrySelectWindow = UIService.ShowSelectKeePassEntry(settings);
            if (keePassEntrySelectWindow.Canceled)
            {
                LogDebug("SelectKeePassEntry", "user did not press ok, returning null");

                return null;
            }

            return keePassEntrySelectWindow.KeePassAccount;
        }
        /// <summary>
        /// Uses the same dialog as SelectKeePassAccount, but also passes along whether the user
        /// chose custom credentials and what they entered.
        /// </summary>
        public static KeePassCredentialSelectionResult SelectKeePassCredential(KeePassSettings settings)
        {
            var keePassEntrySelectWindow = UIService.ShowSelectKeePassEntry(settings);
            // If the user cancels / aborts then nothing is returned (no credentials)
            if (keePassEntrySelectWindow.Canceled)
            {
                return null;
            }

            return new KeePassCredentialSelectionResult()
            {
                IsCustomCredentials = keePassEntrySelectWindow.IsCustomCredentials,
                CustomCredentials = keePassEntrySelectWindow.CustomCredentials,
                KeePassAccount = keePassEntrySelectWindow.KeePassAccount
            };

        }
        private static Version getVersion(string version)
        {
            try
            {
                return new Version(version);
            }
            catch (Exception ex)
            {
                LogManager.LogSilentError(ex);
                LogManager.LogSilentError($"getVersion with version =\"{version}\"");
                return new Version("0.0.0.0");
            }
        }
        /// <summary>
        /// Returns true when the name is empty or the file checking option is FALSE. Otherwise it
        /// returns false at the first listed path that does not exist. Because empty entries are
        /// kept, "a.kdbx;" yields an empty second path and therefore false.
        /// </summary>
        private static bool KeePassDatabaseExists(string keePassFilename)
        {
            if (string.IsNullOrEmpty(keePassFilename))
            {
                LogDebug(nameof(KeePassDatabaseExists), "KeepassFilename empty, short exit");
                return true;
            }

            if (OptionManager.Options.KeePassFileChecking == TriStateBoolean.FALSE)
            {
                LogDebug(nameof(KeePassDatabaseExists), "KeePassFileChecking is No, short exit");
                return true;
            }

            var keePassFileList = keePassFilename.Split(new[] { ";" }, StringSplitOptions.None);
            foreach (var keePassFilePath in keePassFileList)
            {
                LogDebug(nameof(KeePassDatabaseExists), "about to check if file exists: " + keePassFilePath);
                if (System.IO.File.Exists(keePassFilePath))
                {
                    LogDebug(nameof(KeePassDatabaseExists), "file does exist, on to next file : " + keePassFilePath);
                    continue;
                }
                else
                {
                    LogDebug(nameof(KeePassDatabaseExists),"file does not exist, returning false: " + keePassFilePath);
                    return false;
                }

            }
            LogDebug(nameof(KeePassDatabaseExists), "about to exit returning true" );

            return true;
        }
        private static void LogDebug(string methodName, string message)
        {
            // Produces lines such as "KeePassManager.KeePassDatabaseExists:file does exist, ...".
            LogManager.LogDebug($"{DebugPrefix}{methodName}:{message}");
        }
    }
}
