using System;
using System.Collections.Generic;
using Daldevel.RemoteDesktopManager.Business;

namespace RemoteDesktopManager.AddOn
{
    /// <summary>
    /// A user name, password and domain as a credential resolves them.
    /// </summary>
    public class CredentialInfo
    {
        public string AssociatedEmail { get; set; }

        public bool CanUseInsecure { get; set; } = true;

        public bool CanUsePassword { get; set; } = true;

        public bool CanViewPassword { get; set; } = true;

        public string Description { get; set; }

        public string Domain { get; set; }

        public bool IsEmpty { get; set; }

        public string Password { get; set; }

        public string PrivateKeyConnectionID { get; set; }

        public string PrivateKeyData { get; set; }

        public string PrivateKeyFileName { get; set; }

        public string PrivateKeyOverrideDomain { get; set; }

        public string PrivateKeyOverridePassword { get; set; }

        public string PrivateKeyOverrideUsername { get; set; }

        public string PrivateKeyPassPhrase { get; set; }

        public bool PrivateKeyPromptForPassPhrase { get; set; }

        public int PrivateKeyType { get; set; }

        public string UPN { get; set; }

        public string UserName { get; set; }

        /// <summary>
        /// Same user name and domain (any case) and the same password.
        /// </summary>
        public bool IsEquals(CredentialInfo other)
        {
            return other != null
                && string.Equals(UserName ?? string.Empty, other.UserName ?? string.Empty, StringComparison.OrdinalIgnoreCase)
                && string.Equals(Domain ?? string.Empty, other.Domain ?? string.Empty, StringComparison.OrdinalIgnoreCase)
                && (Password ?? string.Empty) == (other.Password ?? string.Empty);
        }
    }
}
