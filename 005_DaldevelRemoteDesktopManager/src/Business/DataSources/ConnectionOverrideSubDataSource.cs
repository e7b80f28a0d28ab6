/*
 * Base sub data source for connection overrides whose default members do nothing: adding and
 * removing are no-ops and the getter returns an empty list, so a derived store must override them
 * to keep overrides.
 */
using Daldevel.RemoteDesktopManager.Business;
using System.Collections.Generic;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    public class ConnectionOverrideSubDataSource : SubDataSource
    {
        #region Properties

        public virtual bool AreSavedIndividually { get { return false; } } 

        public virtual bool IsImportSupported => true;

        #endregion

        #region Methods

        public virtual void AddConnectionOverride(BaseConnectionOverride connectionOverride)
        {
        }

        public virtual List<BaseConnectionOverride> GetConnectionOverrides()
        {
            // A new list is built on each call, so callers never share one instance.
            return new List<BaseConnectionOverride>();
        }

        public virtual void RemoveConnectionOverride(BaseConnectionOverride connectionOverride)
        {
        }
        #endregion
    }
}
