/*
 * Supplies MySQL values to the information sub data source, labelling the database as schema and
 * the server as host. The schema and host are read from the parent when it is a
 * MySQLConnectionDataSource; any other parent type falls back to the base values.
 */
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business.DataSources.MySQL
{
    public class MySQLInformationSubDataSource : InformationSubDataSource
    {
        protected override string Database
        {
            get
            {
                // Only a MySQL parent exposes Database and Host, so other parents take the base
                // path.
                if (this.Parent is MySQLConnectionDataSource)
                {
                    MySQLConnectionDataSource client = (MySQLConnectionDataSource)this.Parent;
                    return client.Database;
                }
                return base.Database;
            }
        }

        protected override string DatabaseLabel
        {
            get
            {
                return UIResources.lblSchema;
            }
        }

        protected override string Server
        {
            get
            {
                if (this.Parent is MySQLConnectionDataSource)
                {
                    MySQLConnectionDataSource client = (MySQLConnectionDataSource)this.Parent;
                    return client.Host;
                }
                return base.Database;
            }
        }

        protected override string ServerLabel
        {
            get
            {
                return UIResources.lblHost;
            }
        }
    }
}
