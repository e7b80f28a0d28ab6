/*
 * Exposes data source state and lookups from DataSourceService through one static class. This
 * covers flags such as IsReady, IsReadOnly and IsHub, the current and listed data sources, session
 * state tracking and ID lookups. Every getter reads the service at the moment of access, and no
 * member keeps a value. Session states are added as whole objects through AddSessionState but
 * removed by data source ID string through RemoveSessionState.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Kernel;

namespace Daldevel.RemoteDesktopManager.Managers
{
    static class DataSourceManager
    {
        internal static bool AllowDataSourceSettingsHistory
        {
            get
            {
                return DataSourceService.AllowDataSourceSettingsHistory;
            }
        }

        internal static DataSourceSessionState CurrentSessionState
        {
            get
            {
                return DataSourceService.CurrentSessionState;
            }
        }

        /// <summary>
        /// Read-only here, unlike ConnectionManager.DataSource, which also has a setter. This reads
        /// DataSourceService.DataSource, not ConnectionService.DataSource.
        /// </summary>
        internal static BaseConnectionDataSource DataSource
        {
            get
            {
                return DataSourceService.DataSource;
            }
        }

        internal static BaseConnectionDataSource[] DataSources
        {
            get
            {
                return DataSourceService.DataSources;
            }
        }

        internal static string DBID
        {
            get
            {
                return DataSourceService.DBID;
            }
        }

        internal static bool IsAdvancedDataSource
        {
            get
            {
                return DataSourceService.IsAdvancedDataSource;
            }
        }

        internal static bool IsHub
        {
            get
            {
                return DataSourceService.IsHub;
            }
        }

        internal static bool IsReadOnly
        {
            get
            {
                return DataSourceService.IsReadOnly;
            }
        }

        /// <summary>
        /// Reads DataSourceService.IsReady, which is a separate member from the
        /// ConnectionService.IsReady behind ConnectionManager.IsReady, and has no setter here.
        /// </summary>
        internal static bool IsReady
        {
            get
            {
                return DataSourceService.IsReady;
            }
        }

        internal static bool IsReadyOrOffline
        {
            get
            {
                return DataSourceService.IsReadyOrOffline;
            }
        }


        /// <summary>
        /// Takes the whole state object, whereas RemoveSessionState below takes only a data source
        /// ID string.
        /// </summary>
        internal static void AddSessionState(DataSourceSessionState state)
        {
            DataSourceService.AddSessionState(state);
        }

        internal static DataSourceSettings CreateNewDataSourceSettings()
        {
            return DataSourceService.CreateNewDataSourceSettings();
        }

        /// <summary>
        /// The string returned by FindDataSourceIDByDBID is the kind of ID this method takes, so a
        /// DBID can be turned into a data source by calling the two in turn.
        /// </summary>
        internal static BaseConnectionDataSource FindDataSourceByDataSourceID(string dataSourceID)
        {
            return DataSourceService.FindDataSourceByDataSourceID(dataSourceID);
        }

        internal static string FindDataSourceIDByDBID(string dbid)
        {
            return DataSourceService.FindDataSourceIDByDBID(dbid);
        }

        /// <summary>
        /// Takes the same data source ID string as FindDataSourceByDataSourceID and returns the
        /// service's DataSourcePowerShellCredentials as given.
        /// </summary>
        internal static DataSourcePowerShellCredentials FindPowerShellCredentials(string dataSourceId)
        {
            return DataSourceService.FindPowerShellCredentials(dataSourceId);
        }

        internal static BaseConnectionDataSource GetCurrentDataSource()
        {
            return DataSourceService.GetCurrentDataSource();
        }

        internal static BaseConnectionDataSource GetDefaultDataSource()
        {
            return DataSourceService.GetDefaultDataSource();
        }

        internal static string ProcessDataSourceSettingSerial()
        {
            return DataSourceService.ProcessDataSourceSettingSerial();
        }

        internal static void RemoveSessionState(string dataSourceId)
        {
            DataSourceService.RemoveSessionState(dataSourceId);
        } 
    }
}
