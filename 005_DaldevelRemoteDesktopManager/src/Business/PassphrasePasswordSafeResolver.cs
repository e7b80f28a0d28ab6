/*
 * Caches one passphrase per Password Safe file name in a static dictionary that lives as long as
 * the process. The user is prompted only on the first request for a given file. RemoveDatabase
 * drops the cached entry so that the next request prompts again.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
    using Daldevel.RemoteDesktopManager.Kernel;
    using System.Collections.Generic;

    public static class PassphrasePasswordSafeResolver
    {
        /// <summary>
        /// Uses the default comparer, so file names that differ only in case get separate entries
        /// and separate prompts.
        /// </summary>
        private static readonly Dictionary<string, string> databaseList = new Dictionary<string, string>();

        public static string GetPassPhrase(string passwordSafeFileName)
        {
            if (string.IsNullOrEmpty(passwordSafeFileName))
                return null;

            string passphrase;
            if (databaseList.TryGetValue(passwordSafeFileName, out passphrase))
                return passphrase;

            passphrase = Kernel.UIService.ShowLoginPassword(null, null, null);

            // An empty or cancelled entry returns null and caches nothing, so the next call
            // prompts again.
            if (string.IsNullOrEmpty(passphrase))
                return null;

            // Removing first keeps Add from throwing if the key is already present.
            databaseList.Remove(passwordSafeFileName);
            databaseList.Add(passwordSafeFileName, passphrase);
            return passphrase;

        }

        public static void RemoveDatabase(string passwordSafeFileName)
        {
            if (databaseList.ContainsKey(passwordSafeFileName))
            {
                databaseList.Remove(passwordSafeFileName);
            }
        }
    }
}
