/*
 * Read-only login result: a canceled flag and a password.
 */
namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IStickyPasswordLoginResult
    {
        bool Canceled { get; }

        string Password { get; }
    }
}
