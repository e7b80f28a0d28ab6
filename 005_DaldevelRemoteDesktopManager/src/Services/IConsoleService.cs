/*
 * Runs command-line style arguments to a nullable int result, and Reset takes no input.
 */
namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IConsoleService : IService
    {
        void Reset();
        int? Run(string[] args);
    }
}
