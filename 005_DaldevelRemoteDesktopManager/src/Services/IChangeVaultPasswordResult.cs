/*
 * Read-only result carrying a password, its confirmation and a cancel flag.
 */
namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IChangeVaultPasswordResult
    {
        string Password { get; }
        string ConfirmPassword { get; }
        bool Canceled { get; }
    }
}
