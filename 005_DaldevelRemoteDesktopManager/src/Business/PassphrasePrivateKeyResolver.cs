
/*
 * Caches one passphrase per private key file name in a static dictionary for the life of the
 * process. The user is prompted only when no entry exists for that file. RemoveDatabase forgets an
 * entry so that the next request prompts again.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
    using Daldevel.RemoteDesktopManager.Kernel;
    using System.Collections.Generic;

    public static class PassphrasePrivateKeyResolver
    {
        private static readonly Dictionary<string, string> databaseList = new Dictionary<string, string>();

        public static string GetPassPhrase(string privateKeyFileName)
        {
            if (string.IsNullOrEmpty(privateKeyFileName))
                return null;

            string passphrase;
            if (databaseList.TryGetValue(privateKeyFileName, out passphrase))
                return passphrase;

            var result = Kernel.UIService.ShowPrivateKeyPassphrase();

            // Cancelling returns null and caches nothing. A passphrase entered without cancelling
            // is cached even when it is empty.
            if (result.Canceled)
                return null;

            // TryGetValue above found no entry for this key, so Add does not hit a duplicate here.
            databaseList.Add(privateKeyFileName, result.Passphrase);
            return result.Passphrase;
        }

        public static void RemoveDatabase(string privateKeyFileName)
        {
            if (databaseList.ContainsKey(privateKeyFileName))
            {
                databaseList.Remove(privateKeyFileName);
            }
        }
    }
}
