/*
 * Defines the CyberArk Jump connection type: an empty connector descriptor plus a type descriptor
 * whose host, user name, password and domain accessors all work on the connection's CyberArkPSM
 * settings.
 */
using System;
using Daldevel.RemoteDesktopManager.Data;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Business.Connectors;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
	public class CyberArkJumpConnectionConnectorDescriptor : ConnectionConnectorDescriptor
	{
	}

	public class CyberArkJumpConnectionTypeDescriptor : ConnectionTypeDescriptor
	{
		/// <summary>
		/// Allows connection overrides only, with no credentials or credential repository and no
		/// external, embedded or open support. Host repository support follows HostTypeManager, and
		/// the type is excluded from the free edition.
		/// </summary>
		public CyberArkJumpConnectionTypeDescriptor() : base(BusinessResources.ConnectionType_CyberArkJump, Daldevel.RemoteDesktopManager.ConnectionType.CyberArkJump, SvgNames.CyberArkJump)
		{
			SupportConnectionOverrides = true;
			SupportCredentialRepository = false;
			SupportCredentials = false;
			SupportExternal = false;
			SupportEmbedded = false;
			SupportOpen = false;
			SupportHostRepository = HostTypeManager.IsRepositorySupported;
			IsExcludedFromFree = true;
		}

		public override string GetHost(Connection connection)
		{
			return connection.CyberArkPSM.CyberArkServer;
		}
		public override void SetHost(Connection connection, string host)
		{
			connection.CyberArkPSM.Host = host;
		}

		public override string GetHostUserName(Connection connection)
		{
			return connection.CyberArkPSM.Username;
		}
		public override bool SetHostPassword(Connection connection, string password)
		{
			// Returns false without storing anything when the connection or its CyberArkPSM is
			// null; otherwise stores the password and returns true.
			if (connection?.CyberArkPSM == null)
			{
				return false;
			}

			connection.CyberArkPSM.Password = password;
			return true;
		}
		public override void SetHostUserName(Connection connection, string userName)
		{
			connection.CyberArkPSM.Username = userName;
		}

		public override string GetHostPassword(Connection connection, bool resolving = true)
		{
			// A null connection yields the empty string; otherwise the stored password is returned
			// as is.
			if (connection == null)
			{
				return String.Empty;
			}
			return connection.CyberArkPSM.Password;
		}

		public override string GetHostDomain(Connection connection)
		{
			return connection.CyberArkPSM.Domain;
		}

		public override void SetHostDomain(Connection connection, string domain)
		{
			connection.CyberArkPSM.Domain = domain;
		}
	}
}
