/*
 * Keeps the current user's recently used connections in the Hub, keyed by vault ID and by the user
 * account ID from Parent.Security. While Parent is offline, adding and clearing do nothing and
 * reading returns an empty list. API errors go to the parent's IHubApiExceptionHandler when there
 * is one, and reads then return an empty list.
 */
using System;
using System.Collections.Generic;
using Daldevel.Hub.Clients;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    public class HubMRUSubDataSource : MRUSubDataSource
    {
        public override bool IsRemote => true;

        public override void AddMRU(Connection connection)
        {
            if (Parent.IsOffline)
                return;
            var vaultId = Parent.ID;
            // The user ID is fetched from the security sub data source on every call, so Add,
            // Clear and Get all rely on GetUser returning a user.
            var userId = Parent.Security.GetUser().UserAccount.ID;
            // The connection's RepositoryID must parse as a GUID; a FormatException is not caught
            // here.
            var connectionId = Guid.Parse(connection.RepositoryID);
            try
            {
                DaldevelHubDataSourceManager.AddRecentlyUsed(vaultId, connectionId, userId, connection);

            }
            catch (ApiException e)
            {
                HandleApiException(e);
            }
        }

        public override void ClearMRUs()
        {
            if (Parent.IsOffline)
                return;
            var vaultId = Parent.ID;
            var userId = Parent.Security.GetUser().UserAccount.ID;
            try
            {
                // Removes every recently used entry for this user in this vault.
                DaldevelHubDataSourceManager.ClearRecentlyUsed(vaultId, userId);

            }
            catch (ApiException e)
            {
                HandleApiException(e);
            }
        }

        public override List<MRUConnection> GetMRUs()
        {
            if (Parent.IsOffline)
                return new List<MRUConnection>();
            var vaultId = Parent.ID;
            var userId = Parent.Security.GetUser().UserAccount.ID;
            try
            {
                return DaldevelHubDataSourceManager.GetRecentlyUsed(vaultId, userId);
            }
            catch (ApiException e)
            {
                HandleApiException(e);
                return new List<MRUConnection>();
            }
        }

        private void HandleApiException(ApiException e)
        {
            var handler = Parent as IHubApiExceptionHandler;
            handler?.HandleApiException(e);
        }
    }
}
