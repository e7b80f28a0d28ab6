/*
 * Read-only result: a canceled flag and the chosen BatchActionPuttyRebexConnectionType target.
 */
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IRebexTargetTypeResult
    {
        bool Canceled { get; }

        BatchActionPuttyRebexConnectionType TargetType { get; }
    }
}
