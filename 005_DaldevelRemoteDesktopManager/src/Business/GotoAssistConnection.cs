using System;
using System.Collections.Generic;
using Daldevel.RemoteDesktopManager.Business.Connections;
using Daldevel.RemoteDesktopManager.Business.Connections.Attributes;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Settings of goto assist entries, kept on the entry.
    /// </summary>
    public class GotoAssistConnection
    {
        public string Email { get; set; }

        [SensitiveProperty(SensitivePropertyType.Password)]
        public string Password { get; set; }
    }
}
