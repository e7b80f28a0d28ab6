using System;
using System.Collections.Generic;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Business.Entities
{
    /// <summary>
    /// A user's local settings of an entry as they are stored.
    /// </summary>
    public class ConnectionOverrideInfoEntity
    {
        public string Data { get; set; }

        public Guid ID { get; set; }
    }
}
