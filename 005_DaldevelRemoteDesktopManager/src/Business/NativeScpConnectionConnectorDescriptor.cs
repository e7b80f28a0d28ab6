/*
 * Connector descriptor for SCP connections, inheriting all behaviour from
 * ConnectionConnectorDescriptor unchanged.
 */
using Daldevel.RemoteDesktopManager.Business.Connectors;

using Core;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class NativeScpConnectionConnectorDescriptor : ConnectionConnectorDescriptor
    {
    }
}
