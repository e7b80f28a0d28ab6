/*
 * Holds a process-wide list of data source prototypes, one for each storage back end, which the
 * static constructor builds before any member is used. DataSourceTypes hands out copies of the
 * list, and FindType maps a class name back to its type by scanning it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class DataSourceTypeManager
    {
        private static readonly List<BaseConnectionDataSource> dataSourceTypes = new List<BaseConnectionDataSource>();

        public static BaseConnectionDataSource[] DataSourceTypes => dataSourceTypes.ToArray();

        static DataSourceTypeManager()
        {
            dataSourceTypes.Clear();

            RegisterDataSource(new SQLServerConnectionDataSource());
            // A second instance of the same class, built with a different constructor argument, so
            // the list holds two entries that share one type.
            RegisterDataSource(new SQLServerConnectionDataSource(true));
            RegisterDataSource(new SQLiteConnectionDataSource());
            RegisterDataSource(new XmlConnectionDataSource());
            RegisterDataSource(new RDMOConnectionDataSource());
            RegisterDataSource(new RDMSConnectionDataSource());
            RegisterDataSource(new DropBoxConnectionDataSource());
            RegisterDataSource(new MySQLConnectionDataSource());
            RegisterDataSource(new MariaDBConnectionDataSource());
            RegisterDataSource(new DaldevelOnlineDriveConnectionDataSource());
            RegisterDataSource(new GoogleDriveConnectionDataSource());
            RegisterDataSource(new HubPersonalConnectionDataSource());
            RegisterDataSource(new HubConnectionDataSource());
        }

        /// <summary>
        /// Compares the class name without its namespace, case-sensitively, and returns the first
        /// match or null. For example, both SQL Server entries resolve
        /// "SQLServerConnectionDataSource" to the same type.
        /// </summary>
        public static Type FindType(string name)
        {
            foreach (BaseConnectionDataSource dataSource in DataSourceTypes)
            {
                Type type = dataSource.GetType();
                if (type.Name == name)
                {
                    return type;
                }
            }

            return null;
        }

        public static void RegisterDataSource(BaseConnectionDataSource dataSource)
        {
            dataSourceTypes.Add(dataSource);
        }

        public static void SetDefaultSettings(BaseConnectionDataSource connectionDataSource)
        {
            connectionDataSource.SetDefaultSettings();
        }
    }
}
