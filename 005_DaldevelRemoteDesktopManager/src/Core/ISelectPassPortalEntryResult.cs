/*
 * Result of a PassPortal selection: cancel flag, ID, Username, Description, ClientID, ClientName
 * and CredentialName.
 */
namespace Core
{
    public interface ISelectPassPortalEntryResult
    {
        bool Canceled { get; }
        string ID { get; }
        string Username { get; }
        string Description { get; }
        string ClientID { get; }
        string ClientName { get; }
        string CredentialName { get; }
    }
}
