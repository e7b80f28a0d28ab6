/*
 * Keeps the most-recently-used connection list on the server through
 * DaldevelHubPersonalDataSourceManager, keyed by the parent data source's ID. Each method first
 * checks the parent's IsOffline: adding and clearing become no-ops, and reading returns an empty
 * list. API errors are forwarded to the parent when it implements IHubPersonalApiExceptionHandler,
 * and GetMRUs then also returns an empty list, so callers never receive null from it.
 */
using System.Collections.Generic;
using Daldevel.HubPersonal.Clients;
using Daldevel.RemoteDesktopManager.Business.Connections;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    public class HubPersonalMRUSubDataSource : MRUSubDataSource 
    {
        public override bool IsRemote
        {
            get { return true; }
        }

        /// <summary>
        /// Null when Parent is another type, and the methods below read its ID, so Parent must be a
        /// HubPersonalConnectionDataSource.
        /// </summary>
        protected HubPersonalConnectionDataSource DataSource
        {
            get { return this.Parent as HubPersonalConnectionDataSource; }
        }

        public override void AddMRU(Connection connection)
        {
            if (this.Parent.IsOffline)
            {
                return;
            }

            try
            {
                DaldevelHubPersonalDataSourceManager.AddRecentlyUsed(
                    this.DataSource.ID, connection);
            }
            catch (HubPersonalApiException e)
            {
                this.HandleApiException(e);
            }
        }

        public override void ClearMRUs()
        {
            if (this.Parent.IsOffline)
            {
                return;
            }

            try
            {
                DaldevelHubPersonalDataSourceManager.ClearRecentlyUsed(
                    this.DataSource.ID);
            }
            catch (HubPersonalApiException e)
            {
                this.HandleApiException(e);
            }
        }

        public override List<MRUConnection> GetMRUs()
        {
            if (this.Parent.IsOffline)
            {
                return new List<MRUConnection>();
            }

            try
            {
                return DaldevelHubPersonalDataSourceManager.GetRecentlyUsed(
                    this.DataSource.ID);
            }
            catch (HubPersonalApiException e)
            {
                this.HandleApiException(e);
                return new List<MRUConnection>();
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
