using System;
using System.Collections.Generic;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Business.Entities
{
    /// <summary>
    /// When an entry was last used, and by whom.
    /// </summary>
    public class ConnectionLastUsageEntity
    {
    }
}
