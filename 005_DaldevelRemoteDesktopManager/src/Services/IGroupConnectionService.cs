/*
 * Derives group lists from arrays of connections.
 */
using System.Collections.Generic;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IGroupConnectionService : IService
    {
        /// <summary>
        /// ShowCredentialGroupOnly defaults to false and loadCredentialsInSessions to true. The
        /// result is a mutable List rather than an array.
        /// </summary>
        List<Connection> GetConnectionGroupList(Connection[] connections, bool showCredentialGroupOnly = false, bool loadCredentialsInSessions = true);
        /// <summary>
        /// Takes a single includeConnection alongside the full array, so one specific connection
        /// can be considered in addition to the filtered groups.
        /// </summary>
        Connection[] GetAvailableGroups(Connection[] allConnections, Connection includeConnection);
    }
}
