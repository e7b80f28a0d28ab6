/*
 * Reads a connection's password history from the hub personal service and does not allow that
 * history to be cleared. Both public getters fetch the connection's full entry history through the
 * manager and turn each history entry back into a connection. From each one they keep a password
 * only when it is non-empty and differs from the password kept just before it. API errors go to
 * the parent data source when it can handle them, and whatever was gathered before the error is
 * still returned.
 */
using Daldevel.HubPersonal.Clients;
using Daldevel.RemoteDesktopManager.Managers;
using System.Collections.Generic;
using System.Linq;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    public class HubPersonalPasswordHistorySubDataSource : PasswordHistorySubDataSource
    {
        #region Properties

        public override bool AllowClearHistory
        {
            get { return false; }
        }

        public override bool IsRemote 
        { 
            get { return true; } 
        }

        /// <summary>
        /// Null when the parent is not a hub personal connection data source.
        /// </summary>
        protected HubPersonalConnectionDataSource DataSource
        {
            get { return Parent as HubPersonalConnectionDataSource; }
        }

        #endregion

        #region Methods
        
        /// <summary>
        /// Takes the connection's main password, extracted from each historical connection
        /// snapshot.
        /// </summary>
        public override PasswordHistory[] Get(Connection connection)
        {
            return GetHistories(connection, history =>
            {
                var passwordHistory = new PasswordHistory();
                var historyConnection = DaldevelHubPersonalDataSourceManager.ConvertEntryToConnection(Parent.ID, history.Data);

                // An entry that cannot be converted yields an empty record, which GetHistories
                // then drops because its password is empty.
                if (historyConnection == null)
                    return passwordHistory;

                passwordHistory.ItemID = historyConnection.ID.ToString();
                passwordHistory.LoggedModifiedBy = historyConnection.UpdatedBy;
                passwordHistory.ModifiedBy = historyConnection.UpdatedBy;
                passwordHistory.ModifiedDateTimeString = historyConnection.UpdateDateTimeString;
                passwordHistory.Password = ConnectionManager.ExtractPassword(historyConnection, true);
                return passwordHistory;
            });
        }
        
        /// <summary>
        /// Same as Get, but takes the password of the password-list item whose Id matches
        /// passwordListItemId; a snapshot without that item yields a null password and is dropped.
        /// </summary>
        public override PasswordHistory[] GetForPasswordList(Connection connection, string passwordListItemId)
        {
            return GetHistories(connection, history =>
            {
                var passwordHistory = new PasswordHistory();
                var historyConnection = DaldevelHubPersonalDataSourceManager.ConvertEntryToConnection(Parent.ID, history.Data);
                if (historyConnection == null)
                    return passwordHistory;

                var passwordItem = historyConnection.Credentials.PasswordList.FirstOrDefault(item => item.Id == passwordListItemId);

                passwordHistory.ItemID = historyConnection.ID.ToString();
                passwordHistory.LoggedModifiedBy = historyConnection.UpdatedBy;
                passwordHistory.ModifiedBy = historyConnection.UpdatedBy;
                passwordHistory.ModifiedDateTimeString = historyConnection.UpdateDateTimeString;
                passwordHistory.Password = passwordItem?.Password;
                return passwordHistory;
            });
        }

        /// <summary>
        /// Collapses consecutive duplicates only: histories with passwords A, A, B, A keep A, B, A,
        /// because each item is compared only with the last one kept.
        /// </summary>
        private PasswordHistory[] GetHistories(Connection connection, System.Func<EntryHistory, PasswordHistory> convert)
        {
            var histories = new List<PasswordHistory>();

            try
            {
                var fullHistory = DaldevelHubPersonalDataSourceManager.GetConnectionHistory(Parent.ID, connection.ID);

                foreach (var history in fullHistory)
                {
                    var item = convert(history);
                    if (!string.IsNullOrEmpty(item.Password))
                    {
                        if (histories.Count == 0 || histories.Last().Password != item.Password)
                            histories.Add(item);
                    }
                }

                return histories.ToArray();

            }
            catch (HubPersonalApiException e)
            {
                // Items converted before the exception are still returned rather than an empty
                // array.
                HandleApiException(e);
                return histories.ToArray();
            }
        }
        
        private void HandleApiException(HubPersonalApiException e)
        {
            var handler = Parent as IHubPersonalApiExceptionHandler;
            if (handler != null)
                handler.HandleApiException(e);
        }

        #endregion
    }
}
