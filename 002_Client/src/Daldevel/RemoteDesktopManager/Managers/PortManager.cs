using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// Random TCP ports not listened on by this computer: well-known ports (below 1024),
    /// registered ports (1024 to 49151) and the ports of the other entries are left out unless
    /// asked for.
    /// </summary>
    public static class PortManager
    {
        private const int MAX_WELL_KNOWN_PORT = 1023;
        private const int MAX_REGISTERED_PORT = 49151;

        private static readonly Random random = new Random();

        /// <summary>
        /// A dynamic port (49152 to 65535) free on this computer; -1 when none is found.
        /// </summary>
        public static int RandomPort()
        {
            var ports = RandomPorts(MAX_REGISTERED_PORT + 1, ushort.MaxValue, false, false, false, null, 1);
            return ports.Length > 0 ? ports[0] : -1;
        }

        /// <summary>
        /// At most count distinct ports between min and max (included), in random order.
        /// </summary>
        public static int[] RandomPorts(int min, int max, bool includeWellKnownPorts, bool includeRegisteredPorts, bool includePortsUsedByOtherSessions, int[] excludedPorts, int count)
        {
            var excluded = new HashSet<int>(excludedPorts ?? new int[0]);
            excluded.UnionWith(IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpListeners().Select(endPoint => endPoint.Port));
            if (!includePortsUsedByOtherSessions && EngineCurrencyManager.DataSourceEngine != null)
            {
                excluded.UnionWith(EngineCurrencyManager.DataSourceEngine.Connections.Select(connection => connection.HostPort));
            }

            var candidates = Enumerable.Range(Math.Max(0, min), Math.Max(0, Math.Min(max, ushort.MaxValue) - Math.Max(0, min) + 1))
                .Where(port => includeWellKnownPorts || port > MAX_WELL_KNOWN_PORT)
                .Where(port => includeRegisteredPorts || port <= MAX_WELL_KNOWN_PORT || port > MAX_REGISTERED_PORT)
                .Where(port => !excluded.Contains(port))
                .ToList();

            var result = new List<int>();
            while (result.Count < count && candidates.Count > 0)
            {
                var index = random.Next(candidates.Count);
                result.Add(candidates[index]);
                candidates.RemoveAt(index);
            }

            return result.ToArray();
        }
    }
}
