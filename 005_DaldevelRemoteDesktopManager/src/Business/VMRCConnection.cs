using System;
using System.Collections.Generic;
using Daldevel.RemoteDesktopManager.Business.Connections;
using Daldevel.RemoteDesktopManager.Business.Connections.Attributes;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Settings of vmrc entries, kept on the entry.
    /// </summary>
    public class VMRCConnection
    {
        public bool AuthPassthrough { get; set; }

        public string Domain { get; set; }

        public bool Fullsreen { get; set; }

        public string Hostname { get; set; }

        [SensitiveProperty(SensitivePropertyType.Password)]
        public string Password { get; set; }

        public bool PromptForVMName { get; set; }

        public bool UseVMPlayer { get; set; }

        public string UserName { get; set; }

        public string VMName { get; set; }

        public string VMPathAndFile { get; set; }

        public VMWareConsoleType VMWareConsole { get; set; }

        public string VMid { get; set; }
    }
}
