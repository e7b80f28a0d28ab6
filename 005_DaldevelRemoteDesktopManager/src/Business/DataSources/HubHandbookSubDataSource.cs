/*
 * Stores connection handbook pages and their version history in the Hub. Each call is addressed by
 * the vault (Parent.ID), the connection's RepositoryID and the connection's own ID. The write
 * methods look up the connection from the page's ConnectionID through the current data source
 * engine to get its RepositoryID, and then call the matching DaldevelHubDataSourceManager method.
 * Reading history reuses GetHandbookPages and then makes one more request per page. API errors go
 * to the parent's IHubApiExceptionHandler when there is one, and the read methods then return
 * null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Daldevel.Hub.Clients;
using Daldevel.RemoteDesktopManager.Business.Connections;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;


namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    public class HubHandbookSubDataSource : HandbookSubDataSource
    {
        public override bool IsSupported => true;
        /// <summary>
        /// Search over handbook pages is reported as unsupported for this source.
        /// </summary>
        public override bool SearchSupported => false;

        public override void CreateHandbookPage(ConnectionHandbookPage handbook)
        {
            var vaultId = Parent.ID;
            // vaultGuid holds the page's connection ID, and connectionId holds that connection's
            // RepositoryID from the engine. If FindConnection returns null, the RepositoryID
            // access throws. A FormatException from Guid.Parse also escapes, because only
            // ApiException is caught.
            var vaultGuid = Guid.Parse(handbook.ConnectionID);
            var connectionId = Guid.Parse(GetConnectionFromID(vaultGuid).RepositoryID);
            try
            {
                DaldevelHubDataSourceManager.CreateHandbookPage(vaultId, connectionId, vaultGuid, handbook);
            }
            catch (ApiException e)
            {
                HandleApiException(e);
            }
        }

        public override void DeleteHandbookPage(ConnectionHandbookPage handbook)
        {
            var vaultId = Parent.ID;
            var vaultGuid = Guid.Parse(handbook.ConnectionID);
            var connectionId = Guid.Parse(GetConnectionFromID(vaultGuid).RepositoryID);
            // Delete needs the page's own ID, whereas create and update send the whole page
            // object.
            var handbookPageId = Guid.Parse(handbook.ID);

            try
            {
                DaldevelHubDataSourceManager.DeleteHandbookPage(vaultId, connectionId, vaultGuid, handbookPageId);
            }
            catch (ApiException e)
            {
                HandleApiException(e);
            }
        }

        public override void DeleteHandbookPageHistory(ConnectionHandbookPageHistory handbookPageHistory)
        {
            var vaultId = Parent.ID;
            var vaultGuid = Guid.Parse(handbookPageHistory.ConnectionID);
            var connectionId = Guid.Parse(GetConnectionFromID(vaultGuid).RepositoryID);
            var handbookPageId = Guid.Parse(handbookPageHistory.ConnectionHandbookPageID);

            // Version selects the single history entry of the page that is deleted.
            var version = handbookPageHistory.Version;

            try
            {
                DaldevelHubDataSourceManager.DeleteHandbookPageHistory(vaultId, connectionId, vaultGuid, handbookPageId, version);
            }
            catch (ApiException e)
            {
                HandleApiException(e);
            }
        }

        public override ConnectionHandbookPage[] GetHandbookPages(Connection connection)
        {
            var vaultId = Parent.ID;
            var connectionId = Guid.Parse(connection.RepositoryID);

            // When the RepositoryID parses to Guid.Empty, the method returns null without calling
            // the Hub.
            if (Guid.Empty.Equals(connectionId))
                return null;

            try
            {
                return DaldevelHubDataSourceManager.GetHandbookPages(vaultId, connectionId, connection.ID).ToArray();
            }
            catch (ApiException e)
            {
                HandleApiException(e);
                return null;
            }
        }

        public override ConnectionHandbookPageHistory[] GetHandbookPagesHistory(Connection connection)
        {
            var vaultId = Parent.ID;
            var vaultGuid = Guid.Parse(connection.RepositoryID);

            // The wait indicator is shown before any request and hidden in finally. It is
            // therefore cleared on success, on the null early return and when an exception is
            // thrown.
            UIManager.ShowWaitProgress(MsgResources.Loading);
            try
            {
                // GetHandbookPages handles its own ApiException and returns null, which makes this
                // method return null too. Example: a connection with 3 pages costs 1 + 3 requests,
                // and the histories are joined in page order.
                var pages = GetHandbookPages(connection);
                if (pages == null)
                    return null;

                var historyPages = new List<ConnectionHandbookPageHistory>();
                foreach (var page in pages)
                {
                    var history = DaldevelHubDataSourceManager.GetHandbookPageHistories(vaultId, vaultGuid, connection.ID, Guid.Parse(page.ID));
                    historyPages.AddRange(history);
                }

                return historyPages.ToArray();
            }
            catch (ApiException e)
            {
                // An error on any page throws away the histories collected so far.
                HandleApiException(e);
                return null;
            }
            finally
            {
                UIManager.HideWaitProgress();
            }
        }

        public override void UpdateHandbookPage(ConnectionHandbookPage handbookPage)
        {
            var vaultId = Parent.ID;
            var vaultGuid = Guid.Parse(handbookPage.ConnectionID);
            var connectionId = Guid.Parse(GetConnectionFromID(vaultGuid).RepositoryID);
            try
            {
                DaldevelHubDataSourceManager.UpdateHandbookPage(vaultId, connectionId, vaultGuid, handbookPage);
            }
            catch (ApiException e)
            {
                HandleApiException(e);
            }
        }

        /// <summary>
        /// Looks the connection up through the engine of the globally current data source, passing
        /// null as the second argument.
        /// </summary>
        private Connection GetConnectionFromID(Guid connectionID)
        {
            return EngineCurrencyManager.DataSourceEngine.FindConnection(connectionID, null);
        }

        private void HandleApiException(ApiException e)
        {
            var handler = Parent as IHubApiExceptionHandler;
            handler?.HandleApiException(e);
        }
    }
}
