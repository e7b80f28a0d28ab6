/*
 * Read-only login result with a cancel flag, a user name and a password held as a SecureString.
 */
namespace Daldevel.RemoteDesktopManager.Services
{
    using System.Security;

    public interface IMySQLLoginResult
    {
        bool Cancel { get; }

        SecureString Password { get; }

        string UserName { get; }
    }
}
