/*
 * Service contract with one settable Visible flag.
 */
namespace Daldevel.RemoteDesktopManager.Services
{
    public interface ITrayiconService : IService
    {
        bool Visible { get; set; }
    }
}
