/*
 * Declares a connector descriptor with no members beyond those of the base.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
    public class ConnectionSyncConnectorDescriptor : ConnectionConnectorDescriptor
    {
        public ConnectionSyncConnectorDescriptor()
        {
        }
    }
}
