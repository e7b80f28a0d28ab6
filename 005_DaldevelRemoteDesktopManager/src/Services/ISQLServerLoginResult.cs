/*
 * Read-only login result: a cancel flag, user name, domain, password and a remember-credentials
 * flag.
 */
namespace Daldevel.RemoteDesktopManager.Services
{
    public interface ISQLServerLoginResult
    {
        bool Cancel { get; }

        string Domain { get; }

        string Password { get; }

        bool RememberCredentials { get; }

        string UserName { get; }
    }
}
