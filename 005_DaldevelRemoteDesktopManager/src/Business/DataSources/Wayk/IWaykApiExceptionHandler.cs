/*
 * Declares one callback that receives a WaykDenException for the implementer to handle.
 */
using Daldevel.WaykDen;

namespace Daldevel.RemoteDesktopManager.Business.DataSources.Wayk
{
    public interface IWaykApiExceptionHandler
    {
        void HandleApiException(WaykDenException e);
    }
}
