/*
 * Exposes the data source layer as an IDataSourceService by passing each property, event and
 * method straight to the static DataSourceManager, and it keeps no state of its own. Because the
 * manager is reached through its type, every instance of this class reads and writes the same
 * current data source, flags, user settings and session states. IsHub is the one member with logic
 * of its own: it checks for a current data source before it asks DaldevelHubDataSourceManager.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Managers;
using System;

namespace Daldevel.RemoteDesktopManager.Services
{
    public class DataSourceService : IDataSourceService
    {

        /// <summary>
        /// A fixed identifier string; each service in this folder returns its own class name in the
        /// same way.
        /// </summary>
        public string ServiceName
        {
            get
            {
                return "DataSourceService";
            }
        }

        /// <summary>
        /// The custom add and remove accessors keep no handler list here. Subscribing registers the
        /// delegate on DataSourceManager's event, so a handler stays attached to the shared manager
        /// even after this service instance is dropped. Removal needs a delegate equal to the one
        /// that was added.
        /// </summary>
        public event EventHandler DataSourceChanged
        {
            add
            {
                DataSourceManager.DataSourceChanged += value;
            }

            remove
            {
                DataSourceManager.DataSourceChanged -= value;
            }
        }

        public bool AllowDataSourceSettingsHistory
        {
            get
            {
                return DataSourceManager.AllowDataSourceSettingsHistory;
            }
        }

        public DataSourceSessionState CurrentSessionState
        {
            get
            {
                return DataSourceManager.CurrentSessionState;
            }
        }

        public string DBID
        {
            get
            {
                return DataSourceManager.DBID;
            }
        }

        /// <summary>
        /// The setter replaces the manager's shared current data source, so every other caller of
        /// DataSourceManager sees the change as well, not only this instance.
        /// </summary>
        public BaseConnectionDataSource DataSource
        {
            get
            {
                return DataSourceManager.DataSource;
            }

            set
            {
                DataSourceManager.DataSource = value;
            }
        }

        public BaseConnectionDataSource[] DataSources
        {
            get
            {
                return DataSourceManager.DataSources;
            }
        }

        /// <summary>
        /// The flag lives on DataSourceManager, so a value set through one service instance is the
        /// value that every other instance reads.
        /// </summary>
        public bool DisableDataSourceChanged
        {
            get
            {
                return DataSourceManager.DisableDataSourceChanged;
            }

            set
            {
                DataSourceManager.DisableDataSourceChanged = value;
            }
        }

        public bool IsAdvancedDataSource
        {
            get
            {
                return DataSourceManager.IsAdvancedDataSource;
            }
        }

        /// <summary>
        /// Returns false whenever there is no current data source, without asking the hub manager.
        /// Only a non-null DataSource lets DaldevelHubDataSourceManager.IsCurrentDataSource decide
        /// the answer.
        /// </summary>
        public bool IsHub
        {
            get
            {
                // DataSource here is this class's own property, which reads
                // DataSourceManager.DataSource.
                if (DataSource == null)
                    return false;

                return DaldevelHubDataSourceManager.IsCurrentDataSource;
            }
        }

        public bool IsReady
        {
            get
            {
                return DataSourceManager.IsReady;
            }
        }

        public bool IsReadyOrOffline
        {
            get
            {
                return DataSourceManager.IsReadyOrOffline;
            }
        }

        public bool MergeCredentials
        {
            get
            {
                return DataSourceManager.MergeCredentials;
            }
        }

        public DataSourceUserSettings UserSettings
        {
            get
            {
                return DataSourceManager.UserSettings;
            }
        }

        public bool IsReadOnly { get => DataSourceManager.IsReadOnly; }

        /// <summary>
        /// Session states are added as whole objects but are removed only by their data source id
        /// string, through RemoveSessionState.
        /// </summary>
        public void AddSessionState(DataSourceSessionState state)
        {
            DataSourceManager.AddSessionState(state);
        }

        public bool ApplyPolicies(DataSourceSettings dataSourceSettings)
        {
            return DataSourceManager.ApplyPolicies(dataSourceSettings);
        }

        public bool CanSaveDataSourcePassword(BaseConnectionDataSource dataSource)
        {
            return DataSourceManager.CanSaveDataSourcePassword(dataSource);
        }

        public DataSourceSettings CreateNewDataSourceSettings()
        {
            return DataSourceManager.CreateNewDataSourceSettings();
        }

        /// <summary>
        /// Three lookups find a data source by different keys: a Guid here, a data source id
        /// string, or a DBID. FindDataSourceIDByDBID returns only the id string, not the object.
        /// </summary>
        public BaseConnectionDataSource FindDataSource(Guid id)
        {
            return DataSourceManager.FindDataSource(id);
        }

        public BaseConnectionDataSource FindDataSourceByDataSourceID(string dataSourceID)
        {
            return DataSourceManager.FindDataSourceByDataSourceID(dataSourceID);
        }

        public BaseConnectionDataSource FindDataSourceByDBID(string dbid)
        {
            return DataSourceManager.FindDataSourceByDBID(dbid);
        }

        public string FindDataSourceIDByDBID(string dbid)
        {
           return DataSourceManager.FindDataSourceIDByDBID(dbid);
        }

        public DataSourcePowerShellCredentials FindPowerShellCredentials(string dataSourceId)
        {
           return DataSourceManager.FindPowerShellCredentials(dataSourceId);
        }

        public BaseConnectionDataSource GetCurrentDataSource()
        {
            return DataSourceManager.GetCurrentDataSource();
        }

        public BaseConnectionDataSource GetDefaultDataSource()
        {
            return DataSourceManager.GetDefaultDataSource();
        }

        /// <summary>
        /// The candidate data source is passed in explicitly, so this can test a source other than
        /// the current one.
        /// </summary>
        public bool IsDataSourceOnline(BaseConnectionDataSource newDataSource)
        {
            return DataSourceManager.IsDataSourceOnline(newDataSource);
        }

        public string ProcessDataSourceSettingSerial()
        {
            return DataSourceManager.ProcessDataSourceSettingSerial();
        }

        public void RemoveSessionState(string dataSourceId)
        {
            DataSourceManager.RemoveSessionState(dataSourceId);
        }

        /// <summary>
        /// Both the target data source and the new settings object go to the manager together in a
        /// single call.
        /// </summary>
        public void SaveDataSourceSettings(BaseConnectionDataSource dataSource, DataSourceSettings newDataSourceSettings)
        {
            DataSourceManager.SaveDataSourceSettings(dataSource, newDataSourceSettings);
        }

        public void SaveUserSettings()
        {
            DataSourceManager.SaveUserSettings();
        }

        public void SelectDataSource()
        {
            DataSourceManager.SelectDataSource();
        }

        /// <summary>
        /// Forwards the call to DataSourceManager.Tick with no arguments; this class owns no timer
        /// of its own.
        /// </summary>
        public void Tick()
        {
            DataSourceManager.Tick();
        }
    }
}
