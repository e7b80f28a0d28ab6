using System;
using System.Collections.Generic;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Settings of jump command entries, kept on the entry.
    /// </summary>
    public class JumpCommandConnection
    {
        public string ID { get; set; }

        public bool IsJump { get; set; }

        public DateTime? LocalDateTimeUtc { get; set; }

        public Connection ParentConnection { get; set; }

        public string DataSourceID { get; set; }
    }
}
