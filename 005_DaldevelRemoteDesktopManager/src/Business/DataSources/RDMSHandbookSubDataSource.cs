/*
 * Handbook page reads and writes are forwarded to the Client of the parent data source, reached by
 * casting Parent to RDMSConnectionDataSource. Both support flags report true, and the class keeps
 * no state of its own. Write and delete calls return silently when handed null. The history read
 * returns null for a null connection, while the page and filter reads pass their argument straight
 * to the client.
 */
using Daldevel.RemoteDesktopManager.Business.Connections;
using System;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    public class RDMSHandbookSubDataSource : HandbookSubDataSource
    {
        public override bool IsSupported => true;

        public override bool SearchSupported => true;

        /// <summary>
        /// The cast uses 'as', so this is null whenever Parent is not an RDMSConnectionDataSource.
        /// </summary>
        protected RDMSConnectionDataSource DataSource => Parent as RDMSConnectionDataSource;

        public override void DeleteHandbookPage(ConnectionHandbookPage handbook)
        {
            if (handbook is null)
            {
                return;
            }

            // The page ID is held as a string and converted to a Guid for the client; Guid.Parse
            // throws FormatException if the string is not a valid Guid.
            this.DataSource.Client.DeleteConnectionHandbookPage(Guid.Parse(handbook.ID));
        }

        public override void DeleteHandbookPageHistory(ConnectionHandbookPageHistory handbookPageHistory)
        {
            if (handbookPageHistory is null)
            {
                return;
            }

            // Unlike page deletion, the history ID is passed to the client unchanged.
            this.DataSource.Client.DeleteConnectionHandbookHistory(handbookPageHistory.ID);
        }

        public override ConnectionHandbookPage[] GetHandbookPages(Connection connection)
        {
            // There is no null check on connection here, unlike the history read below.
            return this.DataSource.Client.GetConnectionHandbookPages(connection.ID);
        }

        public override ConnectionHandbookPageHistory[] GetHandbookPagesHistory(Connection connection)
        {
            if (connection is null)
            {
                return null;
            }

            return this.DataSource.Client.GetConnectionHandbookPagesHistory(connection.ID);
        }

        public override ConnectionHandbookPage[] GetHandbookPagesWithDataFilter(string filter)
        {
            return this.DataSource.Client.GetHandbookPagesWithDataFilter(filter);
        }

        public override void CreateHandbookPage(ConnectionHandbookPage handbook)
        {
            if (handbook is null)
            {
                return;
            }

            this.DataSource.Client.CreateConnectionHandbookPage(handbook);
        }

        public override void UpdateHandbookPage(ConnectionHandbookPage handbookPage)
        {
            if (handbookPage is null)
            {
                return;
            }

            this.DataSource.Client.UpdateConnectionHandbookPage(handbookPage);
        }

        public override void UpdateHandbookPageSummaries(ConnectionHandbookPageSummary[] summaries)
        {
            // An empty array makes no client call at all.
            if (summaries.Length != 0)
            {
                this.DataSource.Client.UpdateConnectionHandbookPageSummaries(summaries);
            }
        }
    }
}
