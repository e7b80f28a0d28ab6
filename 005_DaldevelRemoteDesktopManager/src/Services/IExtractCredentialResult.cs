/*
 * Read-only choices for extracting a credential: the new entry name and two bool switches for how
 * widely it applies and where it is created.
 */
namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IExtractCredentialResult
    {
        bool ApplyToAllMatchingSession { get; }
        bool CreateCredentialInSameGroup { get; }
        string NewCredentialEntryName { get; }
    }
}
