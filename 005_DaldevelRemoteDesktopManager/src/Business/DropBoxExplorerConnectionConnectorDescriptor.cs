/*
 * DropBox explorer connector descriptor that declares no members, so it behaves exactly like
 * ConnectionConnectorDescriptor.
 */
using Daldevel.RemoteDesktopManager.Business.Connectors;
using Daldevel.RemoteDesktopManager.Data;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.AddOn;

namespace Daldevel.RemoteDesktopManager.Business
{
	public class DropBoxExplorerConnectionConnectorDescriptor : ConnectionConnectorDescriptor
	{
	}
}
