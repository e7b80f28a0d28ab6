/*
 * A delegate signature invoked with the arguments that describe a started service.
 */
namespace Daldevel.RemoteDesktopManager.Services
{
    public delegate void ServiceStartedHandler(ServiceStartedArgs args);
}
