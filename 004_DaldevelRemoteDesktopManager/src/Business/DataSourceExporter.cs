/*
 * Holds a list of connection data sources in a form that XmlSerializer can write and read back.
 * The serializer works through the DataSources array, whose XmlArrayItem attributes name the
 * concrete data source types it may meet. Callers and data binding use the sortable binding list,
 * which the serializer ignores. Reading the array returns a copy of the list, and assigning it
 * replaces the list's contents in place.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    [Serializable]
    public class DataSourceExporter
    {
        /// <summary>
        /// Readonly: the DataSources setter refills this one instance, so a list obtained from
        /// DataSourceList beforehand still sees the deserialized items.
        /// </summary>
        private readonly SortableBindingList<BaseConnectionDataSource> dataSourceList = new SortableBindingList<BaseConnectionDataSource>();

        /// <summary>
        /// Each attribute lets XmlSerializer write and recognize one derived data source type;
        /// serializing an instance of a type that is not listed fails.
        /// </summary>
        [XmlArrayItem(typeof(MySQLConnectionDataSource))]
        [XmlArrayItem(typeof(MariaDBConnectionDataSource))]
        [XmlArrayItem(typeof(HubConnectionDataSource))]
        [XmlArrayItem(typeof(HubPersonalConnectionDataSource))]
        [XmlArrayItem(typeof(SQLServerConnectionDataSource))]
        [XmlArrayItem(typeof(SQLiteConnectionDataSource))]
        [XmlArrayItem(typeof(XmlConnectionDataSource))]
        [XmlArrayItem(typeof(RDMOConnectionDataSource))]
        [XmlArrayItem(typeof(RDMSConnectionDataSource))]
        [XmlArrayItem(typeof(S3ConnectionDataSource))]
        [XmlArrayItem(typeof(WebConnectionDataSource))]
        [XmlArrayItem(typeof(FtpConnectionDataSource))]
        [XmlArrayItem(typeof(SFTPConnectionDataSource))]
        [XmlArrayItem(typeof(DropBoxConnectionDataSource))]
        [XmlArrayItem(typeof(DaldevelOnlineDriveConnectionDataSource))]
        [XmlArrayItem(typeof(WebDavConnectionDataSource))]
        [XmlArrayItem(typeof(GoogleDriveConnectionDataSource))]
        public BaseConnectionDataSource[] DataSources
        {
            get
            {
                // Changing the returned array does not change the list.
                var list = new List<BaseConnectionDataSource>(this.DataSourceList);
                return list.ToArray();
            }
            set
            {
                this.dataSourceList.Clear();
                // A null array throws here; an empty one leaves the list empty.
                foreach (BaseConnectionDataSource dataSource in value)
                {
                    this.dataSourceList.Add(dataSource);
                }
            }
        }

        [XmlIgnore]
        public SortableBindingList<BaseConnectionDataSource> DataSourceList => this.dataSourceList;


    }
}
