/*
 * Holds a user name, domain and password in memory together with a credential connection ID. The
 * password is kept as a SecureString.
 */
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.Utils;
using System.Security;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class InMemoryCredential
    {
        public InMemoryCredential(string username, string domain, string password, string credentialConnectionID)
        {
            InMemoryUsername = username;
            InMemoryDomain = domain;
            // The password is converted once at construction, and this object keeps only its
            // SecureString form.
            InMemoryPassword = password.ToSecureString();
            CredentialConnectionID = credentialConnectionID;
        }

        public string CredentialConnectionID { get; set; }

        public string InMemoryDomain { get; set; }

        public SecureString InMemoryPassword { get; set; }

        public string InMemoryUsername { get; set; }
    }
}
