/*
 * Carries a credential selection result: custom credentials, a KeePass account, and a flag marking
 * custom credentials.
 */
using RemoteDesktopManager.AddOn;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public class KeePassCredentialSelectionResult
    {
        public CredentialInfo CustomCredentials { get; set; }

        public Business.KeePassAccount KeePassAccount { get; set; }

        public bool IsCustomCredentials { get; set; }
    }
}
