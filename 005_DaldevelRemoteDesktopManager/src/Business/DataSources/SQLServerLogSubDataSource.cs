/*
 * Declares which log features SQL Server supports: every capability flag returns true, and legacy
 * history deletion is off. It also narrows log queries to one repository. The base log class calls
 * AddCustomWhereFilters while building a query. That method appends SQL condition text and the
 * matching parameters to the lists it is given, so the base class can combine them.
 */
using System.Collections.Generic;
using System.Web;
using System.Data.SqlClient;
using System.Data;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    public class SQLServerLogSubDataSource : DatabaseLogSubDataSource
    {
        public override bool IsAdministrationLogSupported
        {
            get { return true; }
        }

        public override bool IsSessionRecordingSupported
        {
            get { return true; }
        }

        public override bool IsSupported
        {
            get
            {
                return true;
            }
        }

        public override bool IsTicketNumberSupported
        {
            get
            {
                return true;
            }
        }

        public override bool IsVersionHistoryDeleteSupported
        {
            get { return true; }
        }

        public override bool IsVersionHistorySupported
        {
            get { return true; }
        }

        public override bool UseLegacyDeleteHistoryMethods
        {
            get { return false; }
        }

        protected SQLServerConnectionDataSource DataSource
        {
            get
            {
                return Parent as SQLServerConnectionDataSource;
            }
        }
        protected override void AddCustomWhereFilters(LogServerFilter filter, List<string> conditions, List<IDbDataParameter> dbDataParameters)
        {
            // Outside RDMS mode the repository filter always applies. In RDMS mode it applies only
            // when the filter names a repository; otherwise logs from all repositories are
            // returned.
            if (!DataSource.IsRDMSMode || (string.IsNullOrEmpty(filter.RepositoryID) == false))
            {
                // Rows with a null RepositoryID are treated as belonging to the default
                // repository.
                conditions.Add("ISNULL(RepositoryID, @DefaultRepositoryID) = @RepositoryID");
                dbDataParameters.Add(DataSource.CreateParameter("@DefaultRepositoryID", ConnectionDefinitionManager.DefaultRepositoryID));

                // A blank or whitespace-only ID falls back to the default repository. For example,
                // with an empty filter outside RDMS mode, the query matches rows that are null or
                // set to the default repository.
                object repositoryID = ToDBGuid(string.IsNullOrWhiteSpace(filter.RepositoryID) ? ConnectionDefinitionManager.DefaultRepositoryID.ToString() : filter.RepositoryID);
                dbDataParameters.Add(DataSource.CreateParameter("@RepositoryID", repositoryID));
            }
        }
    }
}
