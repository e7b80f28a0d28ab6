/*
 * Reads and writes a connection's handbook pages and their page histories through
 * DaldevelHubPersonalDataSourceManager, keyed by the parent data source's ID. Connection and page
 * IDs arrive as strings and are turned into Guids with Guid.Parse before each remote call. A
 * HubPersonalApiException is forwarded to the parent when it implements
 * IHubPersonalApiExceptionHandler and is dropped otherwise. Search is reported as unsupported.
 */
using System;
using System.Linq;
using Daldevel.HubPersonal.Clients;
using Daldevel.RemoteDesktopManager.Business.Connections;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    public class HubPersonalHandbookSubDataSource : HandbookSubDataSource
    {
        public override bool IsSupported
        {
            get { return true; }
        }

        public override bool SearchSupported
        {
            get { return false; }
        }

        public override void CreateHandbookPage(ConnectionHandbookPage handbook)
        {
            if (handbook == null)
            {
                return;
            }

            var hubPersonalId = this.Parent.ID;
            // Parsed outside the try, so a null or malformed ConnectionID throws to the caller
            // instead of reaching the API handler.
            var connectionId = Guid.Parse(handbook.ConnectionID);

            try
            {
                DaldevelHubPersonalDataSourceManager.CreateHandbookPage(hubPersonalId, connectionId, handbook);
            }
            catch (HubPersonalApiException e)
            {
                this.HandleApiException(e);
            }
        }

        public override void DeleteHandbookPage(ConnectionHandbookPage handbook)
        {
            if (handbook == null)
            {
                return;
            }

            var hubPersonalId = this.Parent.ID;
            var connectionId = Guid.Parse(handbook.ConnectionID);
            var pageId = Guid.Parse(handbook.ID);

            try
            {
                DaldevelHubPersonalDataSourceManager.DeleteHandbookPage(hubPersonalId, connectionId, pageId);
            }
            catch (HubPersonalApiException e)
            {
                this.HandleApiException(e);
            }
        }

        public override void DeleteHandbookPageHistory(ConnectionHandbookPageHistory handbookPageHistory)
        {
            if (handbookPageHistory == null)
            {
                return;
            }

            var hubPersonalId = this.Parent.ID;
            var connectionId = Guid.Parse(handbookPageHistory.ConnectionID);
            // The page ID comes from ConnectionHandbookPageID; the history entry's own ID is
            // passed through without parsing.
            var pageId = Guid.Parse(handbookPageHistory.ConnectionHandbookPageID);

            try
            {
                DaldevelHubPersonalDataSourceManager.DeleteHandbookPageHistory(hubPersonalId, connectionId, pageId, handbookPageHistory.ID);
            }
            catch (HubPersonalApiException e)
            {
                this.HandleApiException(e);
            }
        }

        public override ConnectionHandbookPage[] GetHandbookPages(Connection connection)
        {
            if (connection == null)
            {
                return null;
            }

            var hubPersonalId = this.Parent.ID;

            try
            {
                // On an API error this returns null after the parent's handler has run.
                return DaldevelHubPersonalDataSourceManager.GetHandbookPages(hubPersonalId, connection.ID).ToArray();
            }
            catch (HubPersonalApiException e)
            {
                this.HandleApiException(e);
                return null;
            }
        }

        /// <summary>
        /// Builds the full history in two stages: it fetches the pages, then calls the manager once
        /// per page and concatenates the results, so a connection with 3 pages makes 1 page call
        /// plus 3 history calls.
        /// </summary>
        public override ConnectionHandbookPageHistory[] GetHandbookPagesHistory(Connection connection)
        {
            if (connection == null)
            {
                return null;
            }

            var hubPersonalId = this.Parent.ID;

            // The progress indicator is hidden in the finally block on every exit path, including
            // the early null return and exceptions that the catch does not handle.
            UIManager.ShowWaitProgress(MsgResources.Loading);
            try
            {
                var pages = this.GetHandbookPages(connection);
                // Null means GetHandbookPages already hit an API error and reported it, so no
                // history calls are attempted.
                if (pages == null)
                {
                    return null;
                }

                var histories = new System.Collections.Generic.List<ConnectionHandbookPageHistory>();
                foreach (var page in pages)
                {
                    var pageHistory =
                        DaldevelHubPersonalDataSourceManager.GetHandbookPageHistories(
                            hubPersonalId,
                            connection.ID,
                            Guid.Parse(page.ID));

                    histories.AddRange(pageHistory);
                }

                return histories.ToArray();
            }
            catch (HubPersonalApiException e)
            {
                this.HandleApiException(e);
                return null;
            }
            finally
            {
                UIManager.HideWaitProgress();
            }
        }

        public override void UpdateHandbookPage(ConnectionHandbookPage handbookPage)
        {
            if (handbookPage == null)
            {
                return;
            }

            var hubPersonalId = this.Parent.ID;
            var connectionId = Guid.Parse(handbookPage.ConnectionID);

            try
            {
                DaldevelHubPersonalDataSourceManager.UpdateHandbookPage(hubPersonalId, connectionId, handbookPage);
            }
            catch (HubPersonalApiException e)
            {
                this.HandleApiException(e);
            }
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
