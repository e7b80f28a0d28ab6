/*
 * Declares one callback that receives an ApiException for the implementer to handle.
 */
using Daldevel.Hub.Clients;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    public interface IHubApiExceptionHandler
    {
        void HandleApiException(ApiException e);
    }
}
