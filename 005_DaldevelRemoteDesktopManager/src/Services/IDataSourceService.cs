/*
 * Tracks the current data source and the list of known ones. DataSource is settable,
 * DataSourceChanged is an event, and DisableDataSourceChanged is a separate settable flag. Data
 * sources can be looked up by Guid, by data source ID or by DBID. Session states are added as
 * whole objects but removed by a data source ID string.
 */
using System;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;

namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IDataSourceService : IService
    {
        /// <summary>
        /// Uses the plain EventHandler, so handlers receive no typed payload describing the change.
        /// </summary>
        event EventHandler DataSourceChanged;

        bool AllowDataSourceSettingsHistory { get; }
        DataSourceSessionState CurrentSessionState { get; }
        string DBID { get; }
        BaseConnectionDataSource DataSource { get; set; }
        BaseConnectionDataSource[] DataSources { get; }
        bool DisableDataSourceChanged { get; set; }
        bool IsAdvancedDataSource { get; }
        bool IsHub { get; }
        bool IsReadOnly { get; }
        bool IsReady { get; }
        /// <summary>
        /// Kept separate from IsReady so callers can accept an offline state without treating it as
        /// ready.
        /// </summary>
        bool IsReadyOrOffline { get; }
        DataSourceUserSettings UserSettings { get; }

        bool ApplyPolicies(DataSourceSettings dataSourceSettings);
        /// <summary>
        /// The ID string given to RemoveSessionState below acts as the key for removal, while
        /// adding takes the full state object.
        /// </summary>
        void AddSessionState(DataSourceSessionState state);
        bool CanSaveDataSourcePassword(BaseConnectionDataSource dataSource);
        DataSourceSettings CreateNewDataSourceSettings();
        BaseConnectionDataSource FindDataSource(Guid id);
        BaseConnectionDataSource FindDataSourceByDataSourceID(string dataSourceID);
        BaseConnectionDataSource FindDataSourceByDBID(string dbid);
        /// <summary>
        /// Returns only the data source ID string for a DBID, where FindDataSourceByDBID above
        /// returns the whole data source.
        /// </summary>
        string FindDataSourceIDByDBID(string dbid);
        DataSourcePowerShellCredentials FindPowerShellCredentials(string dataSourceId);
        BaseConnectionDataSource GetCurrentDataSource();
        BaseConnectionDataSource GetDefaultDataSource();
        string ProcessDataSourceSettingSerial();
        bool IsDataSourceOnline(BaseConnectionDataSource newDataSource);
        void RemoveSessionState(string dataSourceId);
        void SaveUserSettings();
        void SelectDataSource();
        /// <summary>
        /// Takes both the data source and its new settings, so the settings being saved need not
        /// come from the data source object.
        /// </summary>
        void SaveDataSourceSettings(BaseConnectionDataSource dataSource, DataSourceSettings newDataSourceSettings);
        void Tick();
    }
}
