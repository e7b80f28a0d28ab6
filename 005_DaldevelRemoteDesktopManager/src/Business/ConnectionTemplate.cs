using System;
using System.Collections.Generic;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Settings of connection template entries, kept on the entry.
    /// </summary>
    public class ConnectionTemplate
    {
        public string Description { get; set; }

        public string Folder { get; set; }

        public TemplatePortSource PortSource { get; set; }

        public bool UseCredentialsFromTemplate { get; set; }

        public bool UseInHostEntry { get; set; }

        public bool UseInSessionTool { get; set; }
    }
}
