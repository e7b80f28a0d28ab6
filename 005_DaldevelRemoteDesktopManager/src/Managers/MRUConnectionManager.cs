/*
 * Keeps the most-recently-used connection list for the current data source in one cached MRUItem.
 * The private MRU property fills that cache on demand. It reads from the data source's own MRU
 * store when that store reports remote, and from the current MRU file otherwise. It rebuilds the
 * cache when the data source ID changes. Add and Clear change the cached list first, then push the
 * change to the remote store or rewrite the file, and MRUDetails reads the same list back as
 * connections for display.
 */
namespace Daldevel.RemoteDesktopManager.Managers
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using Daldevel.RemoteDesktopManager;
    using Daldevel.RemoteDesktopManager.Business;
    using Daldevel.RemoteDesktopManager.Business.Base;
    using Daldevel.RemoteDesktopManager.Kernel;

    public static class MRUConnectionManager
    {
        /// <summary>
        /// Cache shared by every member; it is reused only while its DataSourceID matches the
        /// current data source's ID.
        /// </summary>
        private static MRUItem mruItem = null;
                
        /// <summary>
        /// When true, Add still updates the cached list for a remote data source but does not send
        /// the entry to the remote store.
        /// </summary>
        public static bool DisableRemote { get; set; } = false;

        public static bool IsCurrent
        {
            get
            {
                if (ConnectionManager.DataSourceSettings == null)
                {
                    return false;
                }

                return UIService.ViewMode == ViewMode.MRU;
            }
        }

        public static MRUConnectionDetail[] MRUDetails
        {
            get
            {
                // A limit of zero or less disables the list, so neither the cache nor the data
                // source is read.
                if(OptionManager.Options.MRUMaxItem < 1)
                {
                    return new MRUConnectionDetail[] { };
                }

                var result = new List<MRUConnectionDetail>();
                var engine = EngineCurrencyManager.DataSourceEngine;

                foreach (var item in MRU.MRUConnections)
                {                 
                    // Each entry is looked up in the current engine first; an entry whose ID is
                    // not found there is turned into a connection from its own stored data.
                    var conn = engine.FindConnection(item.ID);

                    if (conn == null)
                    {
                        conn = item.CreateConnection();
                    }

                    var detail = new MRUConnectionDetail()
                    {
                        Connection = conn,
                        Date = item.Date
                    };

                    result.Add(detail);

                    // The stored list may hold up to twice the limit, so only the first MRUMaxItem
                    // entries are returned; with a limit of 10 and 20 stored entries the loop
                    // stops after 10.
                    if (result.Count >= OptionManager.Options.MRUMaxItem)
                    {
                        break;
                    }
                }

                return result.ToArray();
            }
        }

        private static int MaxBufferSize
        {
            // With a limit of 10, the stored list may hold 20 entries before Add trims it.
            get { return OptionManager.Options.MRUMaxItem * 2; }
        }

        private static MRUItem MRU
        {
            get
            {
                Guid dataSourceID = ConnectionManager.DataSource.ID;
                if (mruItem != null && mruItem.DataSourceID == dataSourceID)
                {
                    return mruItem;
                }

                // For a remote data source the list is copied once from the store's GetMRUs, then
                // served from the cache until the data source ID changes.
                if (IsRemote())
                {
                    mruItem = CreateMruItem(dataSourceID);

                    mruItem.MRUConnectionArray = ConnectionManager.DataSource.MRU.GetMRUs().ToArray();                    

                    return mruItem;
                }

                string fileName = FileService.CurrentMruFileName;
                if (File.Exists(fileName))
                {
                    try
                    {
                        mruItem = SerializationManager.LoadObjectFromFile<MRUItem>(fileName, true);
                    }
                    catch (Exception ex)
                    {
                        // A file that fails to load is logged and replaced by an empty list, so
                        // the exception does not reach callers.
                        LogManager.LogDebug(ex, false, true);
                        mruItem = CreateMruItem(dataSourceID);                        
                    }
                }
                else
                {
                    mruItem = CreateMruItem(dataSourceID);                    
                }

                return mruItem;
            }
        }

        public static void Add(Connection connection)
        {
            if (ConnectionManager.DataSource == null)
            {
                return;
            }

            // Null connections, group entries and a disabled list are ignored before the cache is
            // touched.
            if (OptionManager.Options.MRUMaxItem < 1
                || connection == null
                || connection.ConnectionType == ConnectionType.Group)
            {
                return;
            }

            var mru = MRU;

            // Removing by ID before adding keeps one entry per connection when the same connection
            // is added again.
            mru.Remove(connection.ID);
            mru.Add(connection);

            // To avoid useless save of the file, 
            // the MRU Item will keep twice the number of
            // allowed MRUs item.
            while (mru.MRUConnections.Count > MaxBufferSize)
            {
                // Trimming drops entries from the end; with a limit of 10, a 21st entry removes
                // the last one, leaving 20.
                mru.MRUConnections.RemoveAt(mru.MRUConnections.Count - 1);
            }

            if (IsRemote())
            {
                // The cache has already been changed at this point, so with DisableRemote the
                // in-memory list and the remote store can differ.
                if (DisableRemote)
                {
                    return;
                }

                ConnectionManager.DataSource.MRU.AddMRU(connection);
            }
            else
            {
                Save();                
            }                                        
        }

        public static void Clear()
        {
            // The cached list is emptied before the store is updated, so the local save writes an
            // empty list.
            MRU.Clear();
            if (IsRemote())
            {
                ConnectionManager.DataSource.MRU.ClearMRUs();                
            }
            else
            {               
                Save();
            }            
        }

        private static MRUItem CreateMruItem(Guid dataSourceId)
        {
            return new MRUItem() { DataSourceID = dataSourceId };
        }

        private static bool IsRemote()
        {
            return ConnectionManager.DataSource.MRU.IsRemote;
        }

        private static void Save()
        {
            try
            {
                // Goes through the MRU property, so it writes the cached item or loads it first; a
                // failed write is only logged.
                SerializationManager.SaveObjectToFile(FileService.CurrentMruFileName, MRU);
            }
            catch (Exception ex)
            {
                LogManager.LogDebug(ex, false, true);
            }
        }
    }       
}
