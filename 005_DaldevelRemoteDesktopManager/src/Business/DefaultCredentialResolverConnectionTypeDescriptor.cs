/*
 * Describes the default credential type, with no browse or resolver overrides of its own; the
 * constructor marks it general and sets IsExcludedFromFree to false.
 */
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Default credentials
    /// </summary>
    public class DefaultCredentialResolverConnectionTypeDescriptor : CredentialResolverConnectionTypeDescriptor
    {
        public DefaultCredentialResolverConnectionTypeDescriptor() : base(BusinessResources.CredentialResolverConnectionType_Default, CredentialResolverConnectionType.Default, SvgNames.Credentials)
        {
            this.IsExcludedFromFree = false;
            this.IsGeneral = true;
        }
    }
}
