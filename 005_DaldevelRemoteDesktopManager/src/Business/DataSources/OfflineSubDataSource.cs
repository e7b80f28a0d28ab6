using Daldevel.RemoteDesktopManager.Business;
using System.Collections.Generic;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    /// <summary>
    /// Default offline support: going offline or online and preparing entries do nothing.
    /// </summary>
    public class OfflineSubDataSource : SubDataSource
    {
        #region Properties

        /// <summary>
        /// By default the offline data is cleared when the data source loads.
        /// </summary>
        public virtual bool ClearOfflineOnLoad => true;

        /// <summary>
        /// this must be used to know if a datasource can not acquire an offline session or can not go offline
        /// for example the local datasource
        /// </summary>
        public bool IsLocked  { get; set; }

        #endregion
        #region Methods

        public virtual void GoOffline()
        {

        }

        public virtual void GoOnline()
        {

        }

        public virtual void PrepareConnections(List<Connection> connections)
        {
            
        }

        #endregion
    }
}
