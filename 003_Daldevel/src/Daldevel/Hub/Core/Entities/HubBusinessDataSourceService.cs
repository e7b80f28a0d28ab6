/*
 * Data source description used during hub conversions. HubClientUtils keeps one shared instance
 * and sets its RepositoryID to the target vault. Its get-only properties keep their default
 * values, and MustResolveSensitiveProperties always returns true.
 */
using Daldevel.Hub.Core;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Services;
using Daldevel.RemoteDesktopManager.Managers;
using System;

namespace Daldevel.Hub.Core.Entities
{
    public class HubBusinessDataSourceService : IBusinessDataSourceService
    {
        public Guid? DataSourceID { get; }

        public DataSourceSettings DataSourceSettings { get; }

        public bool IsOffline { get; }

        public bool MustResolveSensitiveProperties => true;

        public string PrivateRepositoryID { get; set; }

        public string RepositoryID { get; set; } = null;

        public bool SupportRemoteTRPRecording { get; }

        public TimeZoneInfo TimeZone { get; set; }
    }
}
