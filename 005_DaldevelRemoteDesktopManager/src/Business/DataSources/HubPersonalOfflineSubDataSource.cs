/*
 * Offline mode for a personal hub data source: a HubPersonalConnectionDataSource parent is
 * connected offline through the personal hub manager, and a wrong parent type or a refused connect
 * disconnects, locks this source and throws. GoOnline unlocks and disconnects. PrepareConnections
 * decrypts offline connections with the parent's data key or empties the list when no key exists.
 */
using System.Collections.Generic;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    public class HubPersonalOfflineSubDataSource : OfflineSubDataSource
    {
        /// <summary>
        /// False keeps offline data when the parent loads.
        /// </summary>
        public override bool ClearOfflineOnLoad
        {
            get { return false; }
        }

        public override void GoOffline()
        {
            // Any other parent type cannot go offline and takes the same failure path as a refused
            // connect.
            if (!(Parent is HubPersonalConnectionDataSource hubDataSource))
            {
                OfflineNotAvailable();
                return;
            }

            if (!DaldevelHubPersonalDataSourceManager.ConnectOffline(hubDataSource))
            {
                OfflineNotAvailable();
            }
        }

        public override void GoOnline()
        {
            IsLocked = false;
            DaldevelHubPersonalDataSourceManager.Disconnect(Parent.ID);
        }

        public override void PrepareConnections(List<Connection> connections)
        {
            if (!DaldevelHubPersonalDataSourceManager.HasDataKey(Parent.ID))
            {
                // With no data key the connections cannot be decrypted, so none are returned.
                connections.Clear();
                return;
            }

            var id = Parent.ID;

            foreach (var connection in connections)
            {
                // One data key per parent decrypts both the sensitive fields and the passwords.
                connection.DecryptSensitives(DaldevelHubPersonalDataSourceManager.GetDataKey(id));
                connection.DecryptPasswords(DaldevelHubPersonalDataSourceManager.GetDataKey(id));
            }
        }

        /// <summary>
        /// Only this source's lock is set, so GoOnline clears only this one.
        /// </summary>
        private void OfflineNotAvailable()
        {
            DaldevelHubPersonalDataSourceManager.Disconnect(Parent.ID);
            IsLocked = true;

            throw new DisconnectConnectionException(MsgResources.OfflineNotAvailable, Parent);
        }
    }
}
