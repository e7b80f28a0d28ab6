using System;
using System.Collections.Generic;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Business.Entities
{
    /// <summary>
    /// The permissions granted on a data source.
    /// </summary>
    public class DataSourcePermissionModel
    {
        private readonly List<DataSourcePermission> permissions = new List<DataSourcePermission>();

        /// <summary>
        /// Takes the given permissions in place of the ones it held.
        /// </summary>
        public void FillFromPermissions(DataSourcePermission[] dataSourcePermissions)
        {
            permissions.Clear();
            if (dataSourcePermissions != null)
            {
                permissions.AddRange(dataSourcePermissions);
            }
        }

        public DataSourcePermission[] ToArray()
        {
            return permissions.ToArray();
        }
    }
}
