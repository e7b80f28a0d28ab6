/*
 * Base most-recently-used sub data source: it is not remote, adding and clearing do nothing, and
 * GetMRUs returns a new empty list, so derived classes provide the storage.
 */
using Daldevel.RemoteDesktopManager.Business;
using System.Collections.Generic;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    public class MRUSubDataSource : SubDataSource
    {
        #region Properties
        
        public virtual bool IsRemote { get { return false; } } 

        #endregion
        #region Methods

        public virtual void AddMRU(Connection connection)
        {
            
        }

        public virtual List<MRUConnection> GetMRUs()
        {
            return new List<MRUConnection>();
        }

        public virtual void ClearMRUs()
        {

        }

        #endregion
    }
}
