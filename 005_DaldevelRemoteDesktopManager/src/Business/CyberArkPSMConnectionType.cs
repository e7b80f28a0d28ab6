/*
 * Defines the CyberArk PSM connection type: an empty connector descriptor and a type descriptor
 * that reads and writes the host in the connection's CyberArkPSM settings.
 */
using Daldevel.RemoteDesktopManager.Data;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Business.Connectors;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
	public class CyberArkPSMConnectionConnectorDescriptor : ConnectionConnectorDescriptor
	{
	}

	public class CyberArkPSMConnectionTypeDescriptor : ConnectionTypeDescriptor
	{
		/// <summary>
		/// Opens only embedded, with overrides but without credentials or credential repository.
		/// Host repository support follows HostTypeManager, and the type is excluded from the free
		/// edition.
		/// </summary>
		public CyberArkPSMConnectionTypeDescriptor() : base(BusinessResources.ConnectionType_CyberArkPSM, Daldevel.RemoteDesktopManager.ConnectionType.CyberArkPSM, SvgNames.CyberArkPSM)
		{
			SupportConnectionOverrides = true;
			SupportCredentialRepository = false;
			SupportCredentials = false;
			SupportExternal = false;
			SupportEmbedded = true;
			SupportHostRepository = HostTypeManager.IsRepositorySupported;
			IsExcludedFromFree = true;
		}

		public override string GetHost(Connection connection)
		{
			return connection.CyberArkPSM.Host;
		}
		public override void SetHost(Connection connection, string host)
		{
			connection.CyberArkPSM.Host = host;
		}
	}
}
