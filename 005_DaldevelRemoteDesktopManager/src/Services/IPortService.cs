/*
 * Service contract with one call that returns a port number as an int, shaped by optional range
 * and exclusion arguments.
 */
namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IPortService : IService
    {
        /// <summary>
        /// With no arguments, the range is 10000 to 65535, the well-known, registered and session
        /// port classes are excluded, and the in-use check is off.
        /// </summary>
        int RandomPort(
            int fromValue = 10000,
            int toValue = 65535,
            bool excludeWellKnownPorts = true,
            bool excludeRegisteredPorts = true,
            bool excludeSessionsPorts = true,
            int[] excludedCustomPorts = null,
            bool checkPortInUse = false);
    }
}
