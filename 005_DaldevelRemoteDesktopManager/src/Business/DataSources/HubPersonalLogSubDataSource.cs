/*
 * Provides connection version history, deleted-entry listing, history deletion and resurrection
 * for the Hub Personal data source, all through DaldevelHubPersonalDataSourceManager and the
 * parent data source's ID. Entries and entry histories from the manager are turned into Connection
 * objects and then into ConnectionHistoryEntity rows carrying the serialized connection. Entries
 * that fail to convert are dropped from the lists. API errors are forwarded to the parent's
 * handler; the list methods then return empty arrays and the other methods return false, null or
 * the injected count.
 */
using System;
using System.Linq;
using Daldevel.HubPersonal.Clients;
using Daldevel.RemoteDesktopManager.Business.Connections;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using System.Xml.Serialization;
using FromJsonTableEntity = Daldevel.HubPersonal.Clients.FromJsonTableEntity;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    public class HubPersonalLogSubDataSource : LogSubDataSource
    {
        /// <summary>
        /// Set from outside and never persisted; it alone decides IsSupported.
        /// </summary>
        [XmlIgnore]
        public bool DataSourceAllowConnectionLogs { get; set; }

        public override bool IsCustomResurrectSupported
        {
            get { return true; }
        }

        public override bool IsDeleteLogSupported
        {
            get { return true; }
        }

        public override bool IsSupported
        {
            get { return this.DataSourceAllowConnectionLogs; }
        }

        public override bool IsVersionHistoryDeleteSupported
        {
            get { return true; }
        }

        public override bool IsVersionHistorySupported
        {
            get { return true; }
        }

        public override bool UseLegacyDeleteHistoryMethods
        {
            get { return false; }
        }

        /// <summary>
        /// Null when Parent is another type, and every method below dereferences it, so Parent must
        /// be a HubPersonalConnectionDataSource.
        /// </summary>
        protected HubPersonalConnectionDataSource DataSource
        {
            get { return this.Parent as HubPersonalConnectionDataSource; }
        }

        /// <summary>
        /// Picks exactly one remote operation: Duplicate mode deletes history before ModifiedDate,
        /// or returns false without one; a ConnectionID with a HistoryUuid deletes that one history
        /// entry, and a ConnectionID alone deletes the entry; a ModifiedDate alone clears deleted
        /// entries before it; with none of these set, all entries are deleted. For example,
        /// ConnectionID set and HistoryUuid empty calls DeleteEntry and returns true.
        /// </summary>
        public override bool DeleteHistory(Entities.DeleteHistoryFilter filter)
        {
            if (filter == null)
            {
                // A null filter is replaced by a new one, which then goes through the same checks
                // with whatever defaults the filter type has.
                filter = new Entities.DeleteHistoryFilter();
            }

            try
            {
                if (filter.Mode == DeleteHistoryMode.Duplicate)
                {
                    if (!filter.ModifiedDate.HasValue)
                    {
                        return false;
                    }
                    return DaldevelHubPersonalDataSourceManager.DeleteEntryHistoryBefore(this.DataSource.ID, filter.ModifiedDate.Value);
                }

                if (filter.ConnectionID.HasValue)
                {
                    if (filter.HistoryUuid.HasValue)
                    {
                        DaldevelHubPersonalDataSourceManager.DeleteEntryHistory(this.DataSource.ID, filter.ConnectionID.Value, filter.HistoryUuid.Value);
                        return true;
                    }

                    DaldevelHubPersonalDataSourceManager.DeleteEntry(this.DataSource.ID, filter.ConnectionID.Value);
                    return true;
                }

                if (filter.ModifiedDate.HasValue)
                {
                    return DaldevelHubPersonalDataSourceManager.ClearDeletedEntriesBefore(this.DataSource.ID, filter.ModifiedDate.Value);
                }

                DaldevelHubPersonalDataSourceManager.DeleteAllEntries(this.DataSource.ID);
                return true;
            }
            catch (HubPersonalApiException e)
            {
                this.HandleApiException(e);
                return false;
            }
        }

        /// <summary>
        /// The history item is located by connection ID and history UUID; an entry that cannot be
        /// converted yields null.
        /// </summary>
        public override Connection GetConnectionFromHistory(Guid connectionID, int historyID, Guid historyUuid)
        {
            try
            {
                var entry = DaldevelHubPersonalDataSourceManager.GetConnectionHistory(this.DataSource.ID, connectionID, historyUuid);
                return DaldevelHubPersonalDataSourceManager.ConvertEntryToConnection(this.DataSource.ID, entry.Data);
            }
            catch (HubPersonalApiException e)
            {
                this.HandleApiException(e);
                return null;
            }
        }

        public override ConnectionHistoryEntity[] GetHistory(Guid connectionID)
        {
            try
            {
                return DaldevelHubPersonalDataSourceManager.GetConnectionHistory(this.DataSource.ID, connectionID)
                    .Select(this.ConvertEntryHistoryToConnectionHistoryEntity)
                    .Where(conn => conn != null)
                    .ToArray();
            }
            catch (HubPersonalApiException e)
            {
                this.HandleApiException(e);
                return Array.Empty<ConnectionHistoryEntity>();
            }
        }

        public override ConnectionHistoryEntity[] GetHistoryDeleted()
        {
            try
            {
                // Deleted rows take their UUID and modified date from the entry itself, overriding
                // the date derived from the connection, and are tagged "d".
                return DaldevelHubPersonalDataSourceManager.GetDeletedEntries(this.DataSource.ID)
                    .Select(entry =>
                    {
                        var connection = ConvertEntryToConnectionHistoryEntity(entry);
                        if (connection == null)
                        {
                            return null;
                        }

                        connection.Uuid = entry.Id;
                        connection.ModifiedDate = entry.Timestamp;
                        connection.HistoryType = "d";
                        return connection;
                    })
                    .Where(conn => conn != null)
                    .ToArray();
            }
            catch (HubPersonalApiException e)
            {
                this.HandleApiException(e);
                return Array.Empty<ConnectionHistoryEntity>();
            }
        }

        /// <summary>
        /// On an API error it returns injectedCount, which is 0 unless the manager set the out
        /// value before throwing.
        /// </summary>
        public override int ResurrectEntries(ConnectionHistoryEntity[] connectionHistoryEntities)
        {
            var injectedCount = 0;
            try
            {
                return DaldevelHubPersonalDataSourceManager.ResurrectEntries(this.DataSource.ID, connectionHistoryEntities, out injectedCount);
            }
            catch (HubPersonalApiException e)
            {
                this.HandleApiException(e);
                return injectedCount;
            }
        }

        /// <summary>
        /// The modified-by names fall back to CreatedBy when UpdatedBy is empty. The modified date
        /// uses UpdateDateTime unless it is null or DateTime.MinValue; then it uses
        /// CreationDateTime, and if that is also null the date keeps its default.
        /// </summary>
        private ConnectionHistoryEntity ConvertConnectionToHistoryEntity(Connection connection)
        {
            var chEntity = new ConnectionHistoryEntity();
            chEntity.ConnectionID = connection.ID;
            chEntity.ConnectionType = (int)connection.ConnectionType;
            chEntity.ConnectionSubType = connection.ConnectionSubType;
            chEntity.GroupName = connection.Group;
            chEntity.Name = connection.Name;
            chEntity.CreationDate = connection.CreationDateTime;
            chEntity.Description = connection.Description;
            chEntity.ModifiedUsername = string.IsNullOrEmpty(connection.UpdatedBy) ? connection.CreatedBy : connection.UpdatedBy;
            chEntity.ModifiedLoggedUserName = string.IsNullOrEmpty(connection.UpdatedBy) ? connection.CreatedBy : connection.UpdatedBy;
            // Data holds the whole connection serialized to a string, which is what a history row
            // carries for later restoring.
            chEntity.Data = SerializationManager.SaveObjectToString(connection);

            if (connection.UpdateDateTime == null
                || connection.UpdateDateTime == DateTime.MinValue)
            {
                if (connection.CreationDateTime != null)
                {
                    chEntity.ModifiedDate = connection.CreationDateTime.Value;
                }
            }
            else
            {
                chEntity.ModifiedDate = connection.UpdateDateTime.Value;
            }

            return chEntity;
        }

        private ConnectionHistoryEntity ConvertEntryHistoryToConnectionHistoryEntity(EntryHistory entryHistory)
        {
            var connection = DaldevelHubPersonalDataSourceManager.ConvertEntryToConnection(this.DataSource.ID, entryHistory.Data);
            if (connection == null)
            {
                return null;
            }

            // The entry history's ID becomes the row UUID, which GetConnectionFromHistory later
            // uses for lookup.
            var connectionHistoryEntity = this.ConvertConnectionToHistoryEntity(connection);
            connectionHistoryEntity.Uuid = entryHistory.Id;
            connectionHistoryEntity.HistoryType = this.GetHistoryType(connection);
            return connectionHistoryEntity;
        }

        private ConnectionHistoryEntity ConvertEntryToConnectionHistoryEntity(Entry entry)
        {
            var connection = DaldevelHubPersonalDataSourceManager.ConvertEntryToConnection(this.DataSource.ID, entry);
            if (connection == null)
            {
                return null;
            }

            return this.ConvertConnectionToHistoryEntity(connection);
        }

        /// <summary>
        /// Returns "u" only when an update time exists, is not MinValue and differs from the
        /// creation time; a connection updated at the same instant it was created is tagged "i".
        /// </summary>
        private string GetHistoryType(Connection connection)
        {
            if (connection.UpdateDateTime != null
                && connection.UpdateDateTime != DateTime.MinValue
                && connection.UpdateDateTime != connection.CreationDateTime)
            {
                return "u";
            }

            return "i";
        }

        /// <summary>
        /// When the parent does not implement the handler interface, the exception is silently
        /// dropped.
        /// </summary>
        private void HandleApiException(HubPersonalApiException e)
        {
            var callback = this.Parent as IHubPersonalApiExceptionHandler;
            if (callback != null)
            {
                callback.HandleApiException(e);
            }
        }
    }
}
