/*
 * Service contract that connects and disconnects by configuration name, each call reporting a
 * bool, with flags to autofill the credentials and the passphrase on connect.
 */
namespace Daldevel.RemoteDesktopManager.Services
{
    public interface ITunnelblickService : IService
    {
        bool Connect(string configuration, bool autofillCredentials, string username, string password, bool autofillPassphrase, string passphrase);

        bool Disconnect(string configuration);
    }
}
