/*
 * Base box for data source editor views. Each virtual member is a default for subclasses to
 * override: Save does nothing, SaveDataSourceObject returns null, ValidateDataSource accepts, and
 * the type properties report empty or None.
 */
using System;
using Gtk;
using Daldevel.RemoteDesktopManager.Business.DataSources;

namespace Client.Views.DataSources
{
    public class BaseDataSourceView : Gtk.Box 
    {
        protected BaseDataSourceView(IntPtr raw) : base(raw)
        {
            
        }

        public BaseConnectionDataSource ConnectionDataSource { get; set; }

        public virtual string DataSourceSubType => string.Empty;

        public virtual Daldevel.RemoteDesktopManager.DataSourceType DataSourceType => Daldevel.RemoteDesktopManager.DataSourceType.None;

        protected bool upgradeDatabaseMode = false;

        public virtual void Save()
        {

        }

        public virtual BaseConnectionDataSource SaveDataSourceObject(BaseConnectionDataSource dataSource)
        {
            return null;
        }

        public virtual bool ValidateDataSource()
        {
            return true;
        }
    }
}
