/*
 * Reads and clears connection password history from the Hub for the vault in Parent.ID, addressing
 * each connection by its parsed RepositoryID and its own ID. There is no offline check, so every
 * call goes to the Hub. On an ApiException the error is forwarded to the parent's
 * IHubApiExceptionHandler, and the read methods fall back to the base implementation.
 */
using System;
using Daldevel.Hub.Clients;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    public class HubPasswordHistorySubDataSource : PasswordHistorySubDataSource
    {
        public override bool AllowClearHistory => true;
        /// <summary>
        /// Password history is reported as linked to entry history, and clearing it is allowed.
        /// </summary>
        public override bool ArePasswordAndEntryHistoriesLinked => true;
        public override bool IsRemote => true;

        public override void ClearPasswordHistory(Connection connection)
        {
            var vaultId = Parent.ID;
            var connectionId = Guid.Parse(connection.RepositoryID);
            try
            {
                // Clearing goes through ClearConnectionHistory with the vault, repository and
                // connection IDs.
                DaldevelHubDataSourceManager.ClearConnectionHistory(vaultId, connectionId, connection.ID);

            }
            catch (ApiException e)
            {
                HandleApiException(e);
            }
        }

        public override PasswordHistory[] Get(Connection connection)
        {
            var vaultId = Parent.ID;
            var connectionId = Guid.Parse(connection.RepositoryID);
            try
            {
                return DaldevelHubDataSourceManager.GetConnectionPasswordHistory(vaultId, connectionId, connection.ID);
            }
            catch (ApiException e)
            {
                HandleApiException(e);
                return base.Get(connection);
            }
        }

        public override PasswordHistory[] GetForPasswordList(Connection connection, string passwordListItemId)
        {
            var vaultId = Parent.ID;
            var connectionId = Guid.Parse(connection.RepositoryID);
            try
            {
                return DaldevelHubDataSourceManager.GetPasswordListPasswordHistory(vaultId, connectionId, connection.ID, passwordListItemId);
            }
            catch (ApiException e)
            {
                HandleApiException(e);
                // The fallback is base.Get(connection), and passwordListItemId plays no part in
                // it.
                return base.Get(connection);
            }
        }

        private void HandleApiException(ApiException e)
        {
            var handler = Parent as IHubApiExceptionHandler;
            handler?.HandleApiException(e);
        }
    }
}
