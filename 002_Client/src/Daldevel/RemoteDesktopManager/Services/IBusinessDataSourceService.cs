using System;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>
    /// The current data source as the business layer sees it; the client and the Hub each
    /// supply one.
    /// </summary>
    public interface IBusinessDataSourceService
    {
        Guid? DataSourceID { get; }
        DataSourceSettings DataSourceSettings { get; }
        bool IsOffline { get; }
        bool MustResolveSensitiveProperties { get; }
        string PrivateRepositoryID { get; }
        string RepositoryID { get; }
        bool SupportRemoteTRPRecording { get; }
        TimeZoneInfo TimeZone { get; }
    }
}
