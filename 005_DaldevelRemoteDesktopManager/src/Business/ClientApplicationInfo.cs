using System;
using System.Collections.Generic;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Which client application, and which version, talks to a server.
    /// </summary>
    public class ClientApplicationInfo
    {
        public string ApplicationPlatform { get; set; }

        public string ApplicationSource { get; set; }

        public string Version { get; set; }
    }
}
