using System;
using System.Collections.Generic;

namespace Daldevel.RemoteDesktopManager.Business.Entities
{
    /// <summary>
    /// When an entry was last used, and by whom.
    /// </summary>
    public class ConnectionLastUsageEntity
    {
    }
}
