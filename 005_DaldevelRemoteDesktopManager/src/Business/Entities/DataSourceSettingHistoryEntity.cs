using System;
using System.Collections.Generic;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Business.Entities
{
    /// <summary>
    /// A saved former version of the data source settings.
    /// </summary>
    public class DataSourceSettingHistoryEntity
    {
        public string Data { get; set; }

        public bool EventProcessed { get; set; }

        public int ID { get; set; }

        public DateTime ModifiedDate { get; set; }

        public string ModifiedLoggedUserName { get; set; }

        public string ModifiedUserName { get; set; }
    }
}
