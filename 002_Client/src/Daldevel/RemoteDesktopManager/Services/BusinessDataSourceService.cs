/*
 * Exposes details of the current data source, such as its id, settings, offline state, repository
 * ids, time zone and recording support. It reads them from static managers each time a property is
 * accessed. Nothing is cached.
 */
using System;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Services
{
    class BusinessDataSourceService : IBusinessDataSourceService
    {
        public Guid? DataSourceID
        {
            // Gives null when no data source is loaded, instead of reading ID through a null
            // reference.
            get
            {
                if (DataSourceManager.DataSource == null)
                    return null;

                return DataSourceManager.DataSource.ID;
            }
        }

        public DataSourceSettings DataSourceSettings => ConnectionManager.DataSourceSettings;
        public Boolean IsOffline => OfflineManager.IsOffline;
        /// <summary>
        /// Falls back to false when ConnectionManager has no data source.
        /// </summary>
        public Boolean MustResolveSensitiveProperties => ConnectionManager.DataSource?.MustResolveSensitiveProperties ?? false;
        public String RepositoryID => RepositoryManager.RepositoryID;
        /// <summary>
        /// Gives an empty string when the private connection is not current. It gives null when it
        /// is current but has no private data source.
        /// </summary>
        public String PrivateRepositoryID => !PrivateConnectionManager.IsCurrent ? string.Empty : PrivateConnectionManager.PrivateDataSource?.RepositoryID;
        /// <summary>
        /// Goes through this class's own DataSourceSettings property, which reads
        /// ConnectionManager.DataSourceSettings.
        /// </summary>
        public TimeZoneInfo TimeZone => DataSourceSettings.SelectedTimeZone;
        public Boolean SupportRemoteTRPRecording => DataSourceManager.DataSource.SupportRemoteTRPRecording;
    }
}
