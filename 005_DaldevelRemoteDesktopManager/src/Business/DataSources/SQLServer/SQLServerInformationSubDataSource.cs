/*
 * Gives the information sub data source the resolved database and server of a
 * SQLServerConnectionDataSource parent, keeping the base values for any other parent; the labels
 * are inherited unchanged.
 */
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business.DataSources.SQLServer
{
    public class SQLServerInformationSubDataSource : InformationSubDataSource
    {
        protected override string Database
        {
            get
            {
                // Uses the parent's resolved values, not the raw settings.
                if (this.Parent is SQLServerConnectionDataSource)
                {
                    return ((SQLServerConnectionDataSource)this.Parent).ResolvedDatabase;
                }
                return base.Database;
            }
        }

        protected override string Server
        {
            get
            {
                if (this.Parent is SQLServerConnectionDataSource)
                {
                    return ((SQLServerConnectionDataSource)this.Parent).ResolvedServer;
                }
                return base.Server;
            }
        }
    }
}
