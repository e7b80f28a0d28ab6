using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The result of checking whether an entry's host is online.
    /// </summary>
    public class CheckOnlineInfo
    {
        public ConnectionIsAvailable ConnectionIsAvailable { get; set; }

        /// <summary>
        /// The ID of the entry checked.
        /// </summary>
        public Guid ID { get; set; }
    }
}
