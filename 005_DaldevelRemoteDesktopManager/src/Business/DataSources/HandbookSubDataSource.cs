using Daldevel.RemoteDesktopManager.Business.Connections;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    /// <summary>
    /// Base source for data sources without handbook pages: reads return empty arrays, never null,
    /// and writes change nothing. Data sources that keep pages override it.
    /// </summary>
    public class HandbookSubDataSource : SubDataSource
    {
        /// <summary>
        /// Whether pages may link to documents kept outside the data source.
        /// </summary>
        public virtual bool IsExternalSupported { get; } = false;

        public virtual bool IsSupported { get; } = false;

        public virtual bool SearchSupported => false;

        public virtual void CreateHandbookPage(ConnectionHandbookPage handbook)
        {
        }

        public virtual void DeleteHandbookPage(ConnectionHandbookPage handbook)
        {
        }

        public virtual void DeleteHandbookPageHistory(ConnectionHandbookPageHistory handbookPageHistory)
        {
        }

        public virtual ConnectionHandbookPage[] GetHandbookPages(Connection connection)
        {
            return new ConnectionHandbookPage[0];
        }

        public virtual ConnectionHandbookPageHistory[] GetHandbookPagesHistory(Connection connection)
        {
            return new ConnectionHandbookPageHistory[0];
        }

        public virtual ConnectionHandbookPage[] GetHandbookPagesWithDataFilter(string filter)
        {
            return new ConnectionHandbookPage[0];
        }

        public virtual void UpdateHandbookPage(ConnectionHandbookPage handbookPage)
        {
        }

        public virtual void UpdateHandbookPageSummaries(ConnectionHandbookPageSummary[] summaries)
        {
        }
    }
}
