/*
 * Describes the AuthAnvil Password Server credential resolver type, with its localized name, enum
 * value and icon, and the constructor marks it deprecated. CreateResolver returns null for any
 * connection, so callers get no resolver for this type.
 */
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
	public class AuthAnvilPasswordServerCredentialResolverConnectionTypeDescriptor : CredentialResolverConnectionTypeDescriptor
	{
		public static readonly string ApplicationName = "AuthAnvilPasswordServer";

		public AuthAnvilPasswordServerCredentialResolverConnectionTypeDescriptor()
			: base(BusinessResources.CredentialResolverConnectionType_AuthAnvilPasswordServer, CredentialResolverConnectionType.AuthAnvilPasswordServer, Managers.SvgNames.AuthAnvil)
		{
			IsDeprecated = true;
		}
		
		public override CredentialResolver CreateResolver(CredentialsConnection credentialsConnection)
		{
			return null;
		}
	}
}
