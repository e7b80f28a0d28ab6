using System;
using System.Collections.Generic;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// A private key kept for an entry: its data or file, pass phrase and the credentials it overrides.
    /// </summary>
    public class DataPrivateKey
    {
        public string PrivateKeyConnectionID { get; set; }

        public string PrivateKeyData { get; set; }

        public string PrivateKeyFileName { get; set; }

        public string PrivateKeyOverrideDomain { get; set; }

        public string PrivateKeyOverridePassword { get; set; }

        public string PrivateKeyOverrideUsername { get; set; }

        public string PrivateKeyPassPhrase { get; set; }

        public bool PrivateKeyPromptForPassPhrase { get; set; }

        public PrivateKeyType PrivateKeyType { get; set; }

        public static bool IsEqual(DataPrivateKey first, DataPrivateKey second)
        {
            if (first == null || second == null)
            {
                return first == second;
            }

            return (first.PrivateKeyConnectionID ?? string.Empty) == (second.PrivateKeyConnectionID ?? string.Empty)
                && (first.PrivateKeyData ?? string.Empty) == (second.PrivateKeyData ?? string.Empty)
                && (first.PrivateKeyFileName ?? string.Empty) == (second.PrivateKeyFileName ?? string.Empty)
                && (first.PrivateKeyOverrideDomain ?? string.Empty) == (second.PrivateKeyOverrideDomain ?? string.Empty)
                && (first.PrivateKeyOverridePassword ?? string.Empty) == (second.PrivateKeyOverridePassword ?? string.Empty)
                && (first.PrivateKeyOverrideUsername ?? string.Empty) == (second.PrivateKeyOverrideUsername ?? string.Empty)
                && (first.PrivateKeyPassPhrase ?? string.Empty) == (second.PrivateKeyPassPhrase ?? string.Empty)
                && first.PrivateKeyPromptForPassPhrase == second.PrivateKeyPromptForPassPhrase
                && first.PrivateKeyType == second.PrivateKeyType;
        }
    }
}
