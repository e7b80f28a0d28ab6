/*
 * Service contract over a StickyPassword Vault: an Initialize call with username and password that
 * reports a bool, an IsInitialized flag, and account reads, either one account by long id or all
 * of them.
 */
namespace Daldevel.RemoteDesktopManager.Services
{
    using PasswordManagerAccess.StickyPassword;

    public interface IStickyPasswordService : IService
    {
        bool IsInitialized { get; }

        Vault Vault { get; }

        Account GetAccount(long id);

        Account[] GetAccounts();

        bool Initialize(string username, string password);
    }
}
