/*
 * Service contract that maps a DisplayMonitor setting to an IScreen, gives the main destination
 * screen, and moves an IWindow to a monitor.
 */
using Core;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IScreenHelperService : IService
    {
        IScreen GetDestinationScreen(DisplayMonitor displayMonitor);

        IScreen GetMainDestinationScreen();

        void MoveToDisplayMonitor(IWindow window, DisplayMonitor displayMonitor);
    }
}
