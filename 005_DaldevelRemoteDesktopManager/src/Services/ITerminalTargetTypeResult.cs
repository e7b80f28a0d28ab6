/*
 * Read-only result: a canceled flag and the chosen BatchActionDaldevelTerminalConnectionType
 * target.
 */
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Services
{
    public interface ITerminalTargetTypeResult
    {
        bool Canceled { get; }

        BatchActionDaldevelTerminalConnectionType TargetType { get; }
    }
}
