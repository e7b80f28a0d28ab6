/*
 * Serves activity logs, entry version history, deleted-entry listings and restore operations for a
 * Hub vault. Most methods first find the connection through the parent HubConnectionDataSource's
 * engine to get its RepositoryID, and then query DaldevelHubDataSourceManager with the vault ID
 * from Parent.ID. Log results are fetched in full and filtered in memory by PassesFilter. An
 * ApiException is forwarded to the parent's IHubApiExceptionHandler and replaced by null, an empty
 * array or zero, depending on the method. RevertEntry has no catch, so its exceptions propagate.
 */
using System;
using System.Linq;
using Daldevel.Hub.Clients;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Managers;


namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    public class HubLogSubDataSource : LogSubDataSource
    {
        /// <summary>
        /// Resurrect, revert and version history are reported as supported through the methods
        /// below, while deleting logs and deleting version history are not.
        /// </summary>
        public override bool IsCustomResurrectSupported => true;
        public override bool IsCustomRevertSupported => true;
        public override bool IsDeleteLogSupported => false;
        public override bool IsSupported => true;
        public override bool IsVersionHistoryDeleteSupported => false;
        public override bool IsVersionHistorySupported => true;

        /// <summary>
        /// This is an as-cast, so it is null unless Parent is a HubConnectionDataSource.
        /// GetConnectionFromHistory and GetConnectionFromID dereference it and so need such a
        /// parent.
        /// </summary>
        protected HubConnectionDataSource DataSource => Parent as HubConnectionDataSource;

        public override Connection GetConnectionFromHistory(Guid connectionID, int historyID, Guid historyUuid)
        {
            // Returns null without a request when the connection isn't found locally, because its
            // RepositoryID is needed to address the history.
            var connection = GetConnectionFromID(connectionID);
            if (connection == null)
                return null;
            var vaultId = Parent.ID;
            var vaultGuid = Guid.Parse(connection.RepositoryID);
            try
            {
                var data = DaldevelHubDataSourceManager.GetConnectionHistory(vaultId, vaultGuid, connectionID, historyID);
                // The full history data is stored in a blob, so we need to decrypt and deserialize it.
                var decryptedXml = DataSource.Engine.SecurityProvider.Decrypt(Parent, connectionID, data.Data);

                var deserialized = (Connection)SerializationManager.LoadObjectFromString(decryptedXml, typeof(Connection), false);
                // RepositoryID is overwritten with the value from the history record, so the
                // returned object carries the Hub's repository ID whatever the stored XML
                // contained.
                deserialized.RepositoryID = data.RepositoryID.ToString();
                return deserialized;
            }
            catch (ApiException e)
            {
                HandleApiException(e);
                return null;
            }
        }

        public override ConnectionHistoryEntity[] GetHistory(Guid connectionID)
        {
            var connection = GetConnectionFromID(connectionID);
            if (connection == null) 
                return null;
            var vaultId = Parent.ID;
            var vaultGuid = Guid.Parse(connection.RepositoryID);
            try
            {
                var logs = DaldevelHubDataSourceManager.GetConnectionHistories(vaultId, vaultGuid, connectionID);
                return logs;
            }
            catch (ApiException e)
            {
                HandleApiException(e);
                return null;
            }
        }

        public override ConnectionHistoryEntity[] GetHistoryDeleted()
        {
            // Offline returns an empty array rather than null, and so does the API-error path.
            if (Parent.IsOffline)
                return new ConnectionHistoryEntity[0];
            var vaultId = Parent.ID;
            // Deleted entries are listed for Parent's own RepositoryID, not for a single
            // connection.
            var vaultGuid = Guid.Parse(Parent.RepositoryID);
            try
            {
                var logs = DaldevelHubDataSourceManager.GetDeletedEntries(vaultId, vaultGuid);
                return logs;
            }
            catch (ApiException e)
            {
                HandleApiException(e);
                return new ConnectionHistoryEntity[0];
            }
        }

        public override ConnectionLogEntity[] GetLog(LogFilter filter)
        {
            var vaultId = Parent.ID;
            // ConnectionID takes precedence over RepositoryID, and with neither set the method
            // returns an empty array without a request. Example: a filter with both a connection
            // and a repository queries only that connection's logs.
            if (filter.ConnectionID.HasValue)
            {
                var connectionId = filter.ConnectionID.Value;
                // This lookup runs before the try block. A connection that isn't found, or a
                // malformed RepositoryID, therefore throws out of this method.
                var vaultGuid = Guid.Parse(GetConnectionFromID(connectionId).RepositoryID);
                try
                {
                    var logs = DaldevelHubDataSourceManager.GetConnectionLogs(vaultId, vaultGuid, connectionId).ToList();
                    // Every log for the connection is downloaded, and only then are the filter
                    // criteria applied.
                    return logs.Where(l => PassesFilter(l, filter)).ToArray();

                }
                catch (ApiException e)
                {
                    HandleApiException(e);
                    return new ConnectionLogEntity[0];
                }
            }

            if (!string.IsNullOrEmpty(filter.RepositoryID))
            {
                var repositoryId = Guid.Parse(filter.RepositoryID);
                try
                {
                    var logs = DaldevelHubDataSourceManager.GetVaultLogs(vaultId, repositoryId).ToList();
                    return logs.Where(l => PassesFilter(l, filter)).ToArray();

                }
                catch (ApiException e)
                {
                    HandleApiException(e);
                    return new ConnectionLogEntity[0];
                }
            }

            return new ConnectionLogEntity[0];
        }

        public override int ResurrectEntries(ConnectionHistoryEntity[] connectionsEntities)
        {
            if (Parent.IsOffline)
                return 0;
            var vaultId = Parent.ID;
            try
            {
                var resurrected = 0;
                foreach (var historyEntity in connectionsEntities)
                {
                    // .Value throws InvalidOperationException for an entity with no RepositoryID,
                    // and the catch below does not handle it.
                    var repoId = historyEntity.RepositoryID.Value;
                    var connId = historyEntity.ConnectionID;
                    // Only entries the Hub reports as restored are counted. An ApiException on any
                    // entry makes the method return 0, even if earlier entries were already
                    // restored.
                    if (DaldevelHubDataSourceManager.RestoreDeletedEntry(vaultId, repoId, connId))
                        resurrected++;
                }

                return resurrected;
            }
            catch (ApiException e)
            {
                HandleApiException(e);
                return 0;
            }
        }

        public override void RevertEntry(ConnectionHistoryEntity history)
        {
            var vaultId = Parent.ID;
            var repoId = history.RepositoryID;
            // Entries without a RepositoryID are skipped without notice, and history.ID selects
            // which version is restored.
            if(!repoId.HasValue) return;
            DaldevelHubDataSourceManager.RestoreEntry(vaultId, repoId.Value, history.ConnectionID, history.ID);
        }

        private Connection GetConnectionFromID(Guid connectionID)
        {
            return DataSource.Engine.FindConnection(connectionID, null);
        }

        private void HandleApiException(ApiException e)
        {
            var handler = Parent as IHubApiExceptionHandler;
            handler?.HandleApiException(e);
        }

        /// <summary>
        /// Every criterion that is set must match. Message and UserName use case-sensitive
        /// substring tests. A date bound is skipped when either the filter value or the log's value
        /// is null. Example: a StartDateUTC of 10:00 rejects a log that started at 09:30 UTC, but a
        /// log with no StartDateTimeUTC passes.
        /// </summary>
        private bool PassesFilter(ConnectionLogEntity log, LogFilter filter)
        {
            if (!string.IsNullOrEmpty(filter.Message) && !log.Message.Contains(filter.Message))
                return false;
            if (!string.IsNullOrEmpty(filter.UserName) && !log.Username.Contains(filter.UserName))
                return false;
            if (filter.StartDateUTC != null && log.StartDateTimeUTC != null && log.StartDateTimeUTC.Value < filter.StartDateUTC.Value)
                return false;
            if (filter.EndDateUTC != null && log.EndDateTimeUTC != null && log.EndDateTimeUTC.Value > filter.EndDateUTC.Value)
                return false;
            if (filter.StartDate != null && log.StartDateTime != null && log.StartDateTime.Value < filter.StartDate.Value)
                return false;
            if (filter.EndDate != null && log.EndDateTime != null && log.EndDateTime.Value > filter.EndDate.Value)
                return false;
            return true;
        }
    }
}
