using System;
using System.Collections.Generic;

namespace Daldevel.RemoteDesktopManager.Business.Entities
{
    /// <summary>
    /// The permissions of a data source, one property a right.
    /// </summary>
    public class DataSourcePermissionModel
    {
    }
}
