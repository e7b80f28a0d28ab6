/*
 * Service contract that applies a private key to a Connection or resolves it as a DataPrivateKey.
 */
namespace Daldevel.RemoteDesktopManager.Services
{
    using Daldevel.RemoteDesktopManager.Business;

    public interface IPrivateKeyService : IService
    {
        void ApplyPrivateKey(Connection connection);

        DataPrivateKey ResolvePrivateKey(Connection connection);
    }
}
