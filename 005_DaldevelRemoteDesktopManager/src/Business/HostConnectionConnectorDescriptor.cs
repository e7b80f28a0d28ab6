using Daldevel.RemoteDesktopManager.Business.Connectors;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Data;
using Daldevel.RemoteDesktopManager.Business.ConnectionTypes;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Utils;

namespace Daldevel.RemoteDesktopManager.Business
{
	/// <summary>
	/// Uses the base connector behaviour, with no connector or export overrides of its own.
	/// </summary>
	public class HostConnectionConnectorDescriptor : ConnectionConnectorDescriptor
	{
	}
}
