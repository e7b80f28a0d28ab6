/*
 * Service contract that sends key strings, an Enter key, or a sequence with delays that is tied to
 * a Connection and can include its password.
 */
namespace Daldevel.RemoteDesktopManager.Services
{
    using Daldevel.RemoteDesktopManager.Business;

    public interface ISendKeyService : IService
    {
        void Send(string keys);

        void Send(string sequence, int delay, int commandDelay, Connection connection, bool includePassword);

        void SendEnter();
    }
}
