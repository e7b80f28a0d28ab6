/*
 * Passes private-key work for a connection to the static PrivateKeyManager. ApplyPrivateKey
 * returns nothing, while ResolvePrivateKey returns the DataPrivateKey the manager finds for that
 * same connection.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Business.DataSources;

namespace Daldevel.RemoteDesktopManager.Services
{
    public class PrivateKeyService : IPrivateKeyService
    {
        public string ServiceName
        {
            get
            {
                return "PrivateKeyService";
            }
        }

        public void ApplyPrivateKey(Connection connection)
        {
            PrivateKeyManager.ApplyPrivateKey(connection);
        }

        public DataPrivateKey ResolvePrivateKey(Connection connection)
        {
            return PrivateKeyManager.ResolvePrivateKey(connection);
        }
    }
}
