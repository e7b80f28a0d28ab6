/*
 * Maps each connection data source class to the view class that edits it and builds that view by
 * reflection. The table is filled once in the static constructor. CreateView looks up the exact
 * runtime type, so an unmapped class, including a subclass of a mapped one, yields null.
 */
using System;
using System.Collections.Generic;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business.DataSources;

namespace Client.Views.DataSources
{
    public static class DataSourceConnectionFactory
    {
        static DataSourceConnectionFactory()
        {
            ModelViewMapping = new Dictionary<Type, Type>();

            // Adding the same key twice makes Add throw, which fails the whole type's
            // initialization.
            ModelViewMapping.Add(typeof(XmlConnectionDataSource), typeof(XmlConnectionView));
            ModelViewMapping.Add(typeof(DaldevelOnlineDriveConnectionDataSource), typeof(DODConnectionView));
            ModelViewMapping.Add(typeof(RDMOConnectionDataSource), typeof(RDMOConnectionView));
            ModelViewMapping.Add(typeof(RDMSConnectionDataSource), typeof(RDMSConnectionView));
            ModelViewMapping.Add(typeof(SQLiteConnectionDataSource), typeof(SQLiteConnectionView));
            ModelViewMapping.Add(typeof(DropBoxConnectionDataSource), typeof(DropboxConnectionView));
            ModelViewMapping.Add(typeof(SQLServerConnectionDataSource), typeof(SQLServerConnectionView));
            ModelViewMapping.Add(typeof(MySQLConnectionDataSource), typeof(MySQLConnectionView));
            // MariaDB sources share the MySQL view.
            ModelViewMapping.Add(typeof(MariaDBConnectionDataSource), typeof(MySQLConnectionView));
            ModelViewMapping.Add(typeof(GoogleDriveConnectionDataSource), typeof(GoogleDriveConnectionView));
            ModelViewMapping.Add(typeof(HubPersonalConnectionDataSource), typeof(HubPersonalConnectionView));
            ModelViewMapping.Add(typeof(HubConnectionDataSource), typeof(HubConnectionView));
        }

        private static Dictionary<Type, Type> ModelViewMapping { get; }

        internal static BaseDataSourceView CreateView(BaseConnectionDataSource dataSource, bool isReadOnly = false)
        {
            // A null dataSource throws here rather than returning null.
            var type = dataSource.GetType();

            if (ModelViewMapping.ContainsKey(type) == false) return null;

            // Each mapped view needs a public constructor taking the data source and a bool, and
            // must derive from BaseDataSourceView. Otherwise the call or the cast throws.
            return (BaseDataSourceView)Activator.CreateInstance(ModelViewMapping[type], dataSource, isReadOnly);
        }
    }
}
