using System;
using System.Collections.Generic;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Settings of remote assistance entries, kept on the entry.
    /// </summary>
    public class RemoteAssistanceConnection
    {
        public string Host { get; set; }
    }
}
