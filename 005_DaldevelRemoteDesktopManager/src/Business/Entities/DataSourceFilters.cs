using System;
using System.Collections.Generic;
using System.Linq;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Business.Entities
{
    /// <summary>
    /// Which entries of a data source are shown: those filed under the given departments (top folders).
    /// </summary>
    public class DataSourceFilters
    {
        public String[] Departments { get; set; }

        /// <summary>
        /// The department given on the command line (or by a protocol link), if any.
        /// </summary>
        public String[] DepartmentCommandLine => string.IsNullOrEmpty(Managers.AutoOpenManager.Department) ? new String[0] : new[] { Managers.AutoOpenManager.Department };

        public bool HasDepartments => Departments != null && Departments.Any(d => !string.IsNullOrEmpty(d));

        public bool HasFilters => HasDepartments;

        public DataSourceFilters Clone()
        {
            return new DataSourceFilters { Departments = (string[])Departments?.Clone() };
        }

        /// <summary>
        /// Whether the entry is filed in one of the departments or below it (all entries when no
        /// department is given).
        /// </summary>
        public bool Include(Connection connection)
        {
            if (!HasDepartments)
            {
                return true;
            }

            return connection.Groups.Any(group => Departments.Any(department => !string.IsNullOrEmpty(department)
                && (string.Equals(group, department, StringComparison.OrdinalIgnoreCase)
                    || group.StartsWith(department + "\\", StringComparison.OrdinalIgnoreCase))));
        }
    }
}
