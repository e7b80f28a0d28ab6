/*
 * Result of a TeamPass selection: Cancel flag, account name and ID, login and password.
 */
namespace Core
{
    public interface ITeamPassCredentialSelectionResult
    {
        bool Cancel { get; }

        string AccountName { get; }

        string AccountID { get; }

        string Login { get; }

        string Password { get; }
    }
}
