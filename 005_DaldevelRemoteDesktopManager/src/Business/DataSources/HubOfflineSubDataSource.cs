/*
 * Hub offline mode: GoOffline asks the hub manager to open the offline copy for a
 * HubConnectionDataSource parent, and any failure ends in OfflineNotAvailable, which disconnects,
 * locks offline access and throws. GoOnline undoes those locks and disconnects the parent.
 * PrepareConnections decrypts offline connections with the parent's hub keys.
 */
using System.Collections.Generic;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    public class HubOfflineSubDataSource : OfflineSubDataSource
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
            // A parent of any other type cannot go offline, so it takes the same failure path as a
            // refused offline connect.
            if (!(Parent is HubConnectionDataSource hubDataSource))
            {
                OfflineNotAvailable();
                return;
            }

            if (!DaldevelHubDataSourceManager.ConnectOffline(hubDataSource))
            {
                OfflineNotAvailable();
            }
        }

        public override void GoOnline()
        {
            IsLocked = false;
            // The private data source's offline lock is released together with this one, mirroring
            // OfflineNotAvailable, which sets both.
            PrivateConnectionManager.PrivateDataSource.Offline.IsLocked = false;
            DaldevelHubDataSourceManager.Disconnect(Parent.ID);
        }

        public override void PrepareConnections(List<Connection> connections)
        {
            // Without a hub key nothing can be decrypted, so the list is emptied rather than
            // returned still encrypted.
            if (!DaldevelHubDataSourceManager.HasHubKey(Parent.ID))
            {
                connections.Clear();
                return;
            }

            var id = Parent.ID;
            
            foreach (var connection in connections)
            {
                connection.RepositoryID = DataSourceManager.GetCurrentDataSource().RepositoryID;
                // Runs before the sensitive and password keys are read from connection.Hub on the
                // next two lines.
                DaldevelHubDataSourceManager.DecryptHubConnectionKeys(id, connection);
                connection.DecryptSensitives(connection.Hub.SensitiveKey);
                connection.DecryptPasswords(connection.Hub.PasswordKey);
            }
        }

        /// <summary>
        /// Locks this and the private offline source before throwing, so GoOnline is what clears
        /// both locks.
        /// </summary>
        private void OfflineNotAvailable()
        {
            DaldevelHubDataSourceManager.Disconnect(Parent.ID);
            IsLocked = true;
            PrivateConnectionManager.PrivateDataSource.Offline.IsLocked = true;
            
            throw new DisconnectConnectionException(MsgResources.OfflineNotAvailable, Parent);
        }
    }
}
