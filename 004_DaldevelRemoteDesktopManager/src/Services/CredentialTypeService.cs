/*
 * Provides credential-resolver descriptors and lookups by forwarding to the static
 * CredentialTypeManager, implementing IBaseConnectionTypeService directly instead of deriving from
 * BaseConnectionTypeService. Find works from either a whole connection or a type plus subtype
 * pair.
 */
namespace Daldevel.RemoteDesktopManager.Services
{
    public class CredentialTypeService : IBaseConnectionTypeService<CredentialResolverConnectionType, RemoteDesktopManager.Business.CredentialResolverConnectionTypeDescriptor>
    {
        public RemoteDesktopManager.Business.IConnectionTypeDescriptor[] Descriptors => RemoteDesktopManager.Managers.CredentialTypeManager.Descriptors;

        public string ServiceName => "CredentialTypeService";

        RemoteDesktopManager.Business.CredentialResolverConnectionTypeDescriptor[] IBaseConnectionTypeService<CredentialResolverConnectionType, RemoteDesktopManager.Business.CredentialResolverConnectionTypeDescriptor>.Descriptors
        {
            get
            {
                // Casts the general array to CredentialResolverConnectionTypeDescriptor[] without
                // copying it; an array whose runtime element type is neither that type nor derived
                // from it throws InvalidCastException.
                return (RemoteDesktopManager.Business.CredentialResolverConnectionTypeDescriptor[])this.Descriptors;
            }
        }

        public RemoteDesktopManager.Business.CredentialResolverConnectionTypeDescriptor Find(RemoteDesktopManager.Business.Connection connection)
        {
            return RemoteDesktopManager.Managers.CredentialTypeManager.Find(connection);
        }

        public RemoteDesktopManager.Business.CredentialResolverConnectionTypeDescriptor Find(CredentialResolverConnectionType connectionType, string connectionSubType)
        {
            return RemoteDesktopManager.Managers.CredentialTypeManager.Find(connectionType, connectionSubType);
        }
    }
}
