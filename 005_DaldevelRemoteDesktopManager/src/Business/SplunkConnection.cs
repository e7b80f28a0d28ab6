using System;
using System.Collections.Generic;
using Daldevel.RemoteDesktopManager.Business.Connections;
using Daldevel.RemoteDesktopManager.Business.Connections.Attributes;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Settings of splunk entries, kept on the entry.
    /// </summary>
    public class SplunkConnection
    {
        [SensitiveProperty(SensitivePropertyType.Password)]
        public string Password { get; set; }

        public string UserName { get; set; }
    }
}
