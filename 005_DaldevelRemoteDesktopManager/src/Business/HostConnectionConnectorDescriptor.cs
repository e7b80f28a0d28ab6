/*
 * Host connector descriptor with no members of its own; every behaviour is inherited from
 * ConnectionConnectorDescriptor.
 */
using Daldevel.RemoteDesktopManager.Business.Connectors;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Data;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
	public class HostConnectionConnectorDescriptor : ConnectionConnectorDescriptor
	{
	}
}
