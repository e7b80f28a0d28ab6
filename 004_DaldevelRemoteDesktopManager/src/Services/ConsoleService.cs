/*
 * Passes console reset and argument runs to the static ConsoleManager, returning Run's nullable
 * int result unchanged.
 */
namespace Daldevel.RemoteDesktopManager.Services
{
    public class ConsoleService : IConsoleService
    {
        public string ServiceName => "ConsoleService";

        public void Reset()
        {
            RemoteDesktopManager.Managers.ConsoleManager.Reset();
        }

        public int? Run(string[] args)
        {
            return RemoteDesktopManager.Managers.ConsoleManager.Run(args);
        }
    }
}
