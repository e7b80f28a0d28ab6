/*
 * Service contract that reads an account name and a password from a CredentialsConnection, and
 * turns a stored token into a string.
 */
namespace Daldevel.RemoteDesktopManager.Services
{
    using Daldevel.RemoteDesktopManager.Business;

    public interface IPMProService : IService
    {
        string GetAccountName(CredentialsConnection connection);

        string GetPassword(CredentialsConnection connection);

        string ResolveLocalToken(string storedToken);
    }
}
