/*
 * Declares one callback that receives a HubPersonalApiException for the implementer to handle.
 */
using Daldevel.HubPersonal.Clients;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    public interface IHubPersonalApiExceptionHandler
    {
        void HandleApiException(HubPersonalApiException e);
    }
}
