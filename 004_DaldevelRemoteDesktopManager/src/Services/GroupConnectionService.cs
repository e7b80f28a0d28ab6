/*
 * Forwards group-connection queries to the static GroupConnectionManager, and keeps no state of
 * its own.
 */
using System.Collections.Generic;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Services
{
    public class GroupConnectionService : IGroupConnectionService
    {
        public string ServiceName
        {
            get
            {
                return "GroupConnectionService";
            }
        }

        /// <summary>
        /// includeConnection is handed to the manager together with the full connection array.
        /// </summary>
        public Connection[] GetAvailableGroups(Connection[] allConnections, Connection includeConnection)
        {
            return GroupConnectionManager.GetAvailableGroups(allConnections, includeConnection);
        }

        /// <summary>
        /// By default the list is not limited to credential groups, and credentials are loaded in
        /// sessions. Both flags reach the manager unchanged.
        /// </summary>
        public List<Connection> GetConnectionGroupList(Connection[] connections, bool showCredentialGroupOnly = false, bool loadCredentialsInSessions = true)
        {
            return GroupConnectionManager.GetConnectionGroupList(connections, showCredentialGroupOnly, loadCredentialsInSessions);
        }
    }
}
