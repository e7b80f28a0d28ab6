/*
 * Read-only result pairing a credential browse result with a connected flag; neither property has
 * a setter.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Client;
using Microsoft.Rest;

namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IAuthAnvilEntryResult {
        CredentialDynamicParameterBrowseResult CredentialDynamicParameter { get; }
        bool IsConnected { get; }
    }
}
