/*
 * Result of a KeePass entry selection: cancel flag, account, custom credentials and an
 * IsCustomCredentials flag.
 */
namespace Core
{
    using RemoteDesktopManager.AddOn;
    using Daldevel.RemoteDesktopManager.Business;

    public interface ISelectKeePassEntry
    {
        CredentialInfo CustomCredentials { get; }

        bool IsCustomCredentials { get; }

        
        KeePassAccount KeePassAccount { get; }

        bool Canceled { get; }
    }
}
