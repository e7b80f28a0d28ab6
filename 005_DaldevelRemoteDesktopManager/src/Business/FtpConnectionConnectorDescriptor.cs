/*
 * Chooses the connector for an FTP entry by its sub mode: the application sub mode gets the
 * factory's connector for this descriptor.
 */
using Daldevel.RemoteDesktopManager.Data;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Business.Connectors;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
	public class FtpConnectionConnectorDescriptor : ConnectionConnectorDescriptor
	{
		protected override Connectors.BaseConnector CreateConnector(Core.IConnectorFactory connectorFactory, Connection connection, OpenConnectionMode openConnectionMode)
		{
			if (connection.SubMode == FtpConnectionTypeDescriptor.SubModeApplicationIndex)
			{
				return connectorFactory.ConnectorForConnectionTypeDescriptor(Descriptor);
			}
			// Every other sub mode ends with null, native FTP in External mode included, because
			// this branch only returns early when the mode is not External.
			if (connection.SubMode == FtpConnectionTypeDescriptor.SubModeNativeFTPIndex)
			{
				if (openConnectionMode != OpenConnectionMode.External)
				{
					return null;
				}
			}
			if (connection.SubMode == FtpConnectionTypeDescriptor.SubModeNativeSFTPIndex)
			{
				return null;
			}
			return null;
		}
	}
}
