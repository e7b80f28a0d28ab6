
/*
 * Gives static access to the terminal script service by resolving it from the service container on
 * every read, without caching it.
 */
namespace Daldevel.RemoteDesktopManager.Services
{
    internal static class ServicesManager
    {
        public static ITerminalScriptService TerminalScriptService
        {
            get
            {
               return ServiceContainer.Resolve<ITerminalScriptService>();
            }
        }
    }
}
