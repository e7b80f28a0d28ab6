/*
 * Gateway connector descriptor with no members of its own; every behaviour is inherited from
 * ConnectionConnectorDescriptor.
 */
using Daldevel.RemoteDesktopManager.Data;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Business.Connectors;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Kernel;

namespace Daldevel.RemoteDesktopManager.Business
{
	public class GatewayConnectionConnectorDescriptor : ConnectionConnectorDescriptor
	{
	}
}
