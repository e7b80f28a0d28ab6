/*
 * Describes the connection-string credential resolver type by passing its localized name, enum
 * value and icon to the base class. It also sets IsGeneral to false and overrides no base member.
 */
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
	public class ConnectionStringCredentialResolverConnectionTypeDescriptor : CredentialResolverConnectionTypeDescriptor
	{
		public ConnectionStringCredentialResolverConnectionTypeDescriptor()
			: base(BusinessResources.CredentialResolverConnectionType_ConnectionString, CredentialResolverConnectionType.ConnectionString, Managers.SvgNames.ConnectionString)
		{
			IsGeneral = false;
		}
	}
}
