/*
 * Read-only result: a Result flag plus the resolved user name, domain and password.
 */
namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IResolvedAuthAnvilResult
    {
        string Domain { get; }

        string Password { get; }

        bool Result { get; }

        string UserName { get; }
    }
}
