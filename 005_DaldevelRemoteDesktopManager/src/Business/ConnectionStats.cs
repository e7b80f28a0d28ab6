using System;
using System.Collections.Generic;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Settings of connection stats entries, kept on the entry.
    /// </summary>
    public class ConnectionStats
    {
        public int AttachmentCount { get; set; }

        public int AttachmentPrivateCount { get; set; }

        public int HandbookCount { get; set; }

        public int TodoOpenCount { get; set; }
    }
}
