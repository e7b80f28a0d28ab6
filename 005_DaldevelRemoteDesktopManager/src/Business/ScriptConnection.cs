using System;
using System.Collections.Generic;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Settings of script entries, kept on the entry.
    /// </summary>
    public class ScriptConnection
    {
        public string Arguments { get; set; }

        public string EmbeddedScript { get; set; }

        public bool IsEmbeddedScript { get; set; }
    }
}
