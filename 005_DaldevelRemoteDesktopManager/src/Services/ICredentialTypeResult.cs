/*
 * A read-only outcome of choosing a credential type: Canceled, the chosen
 * CredentialResolverConnectionType and its sub-type string.
 */
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Services
{
    public interface ICredentialTypeResult
    {
        bool Canceled { get; }
        string ConnectionSubType { get; }
        CredentialResolverConnectionType CredentialType { get; }
    }
}
