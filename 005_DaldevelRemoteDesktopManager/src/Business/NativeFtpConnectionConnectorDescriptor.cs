/*
 * Native FTP connector descriptor that adds nothing, so all its behaviour comes from
 * ConnectionConnectorDescriptor.
 */
using Daldevel.RemoteDesktopManager.Data;
using Daldevel.RemoteDesktopManager.Business.Connectors;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;


namespace Daldevel.RemoteDesktopManager.Business
{
	public class NativeFtpConnectionConnectorDescriptor : ConnectionConnectorDescriptor
	{
	}
}
