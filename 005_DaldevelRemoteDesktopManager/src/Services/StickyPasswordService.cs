using System.Linq;
using Daldevel.RemoteDesktopManager.Managers;
using PasswordManagerAccess.StickyPassword;

namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>
    /// The Sticky Password vault opened by Initialize; a failed log-in is logged and leaves the
    /// service uninitialized.
    /// </summary>
    public class StickyPasswordService : IStickyPasswordService
    {
        public bool IsInitialized => this.Vault != null;

        public string ServiceName => "StickyPasswordService";

        public Vault Vault { get; private set; }

        public Account GetAccount(long id) => this.GetAccounts().FirstOrDefault(account => account.Id == id);

        public Account[] GetAccounts() => this.Vault?.Accounts ?? new Account[0];

        public bool Initialize(string username, string password)
        {
            try
            {
                this.Vault = Vault.Open(username, password);
            }
            catch (PasswordManagerAccess.Common.BaseException exception)
            {
                LogManager.LogDebug(exception.Message);
                this.Vault = null;
            }

            return this.IsInitialized;
        }
    }
}
