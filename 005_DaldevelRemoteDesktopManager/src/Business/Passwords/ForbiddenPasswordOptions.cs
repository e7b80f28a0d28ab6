using System.Collections.Generic;

namespace Daldevel.RemoteDesktopManager.Business.Passwords
{
    /// <summary>
    /// The passwords a data source forbids and how a password is compared with them.
    /// </summary>
    public class ForbiddenPasswordOptions
    {
        public IEnumerable<string> ForbiddenPasswords { get; set; }

        public bool IsCaseSensitive { get; set; }

        /// <summary>
        /// "Contains" forbids any password that contains a listed one; any other value forbids
        /// only an exact match.
        /// </summary>
        public string VerificationMode { get; set; }
    }
}
