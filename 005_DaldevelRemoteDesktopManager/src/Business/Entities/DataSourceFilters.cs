using System;
using System.Collections.Generic;

namespace Daldevel.RemoteDesktopManager.Business.Entities
{
    /// <summary>
    /// Which entries of a data source are loaded.
    /// </summary>
    public class DataSourceFilters
    {
        public String[] Departments { get; set; }

        public bool HasDepartments { get; set; }

        public bool HasFilters { get; set; }
    }
}
