using System;
using System.Collections.Generic;
using Daldevel.RemoteDesktopManager.Business.Connections;
using Daldevel.RemoteDesktopManager.Business.Connections.Attributes;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Settings of cmd entries, kept on the entry.
    /// </summary>
    public class CmdConnection
    {
        public string Domain { get; set; }

        public CommandLineExecutionMode ExecutionMode { get; set; }

        public string Host { get; set; }

        [SensitiveProperty(SensitivePropertyType.Password)]
        public string Password { get; set; }

        public int Port { get; set; }

        public bool RunAsAdministrator { get; set; }

        public bool UseDefaultWorkingDirectory { get; set; }

        public bool UseShellExecute { get; set; }

        public string UserName { get; set; }
    }
}
