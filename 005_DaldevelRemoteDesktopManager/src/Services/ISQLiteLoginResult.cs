/*
 * Read-only login result that holds only a cancel flag and a password.
 */
namespace Daldevel.RemoteDesktopManager.Services
{
    public interface ISQLiteLoginResult
    {
        bool Cancel { get; }

        string Password { get; }
    }
}
