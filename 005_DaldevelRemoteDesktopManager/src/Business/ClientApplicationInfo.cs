using System;
using System.Collections.Generic;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Which client application, and which version, talks to a server.
    /// </summary>
    public class ClientApplicationInfo
    {
        public ApplicationPlatform ApplicationPlatform { get; set; }

        public ApplicationSource ApplicationSource { get; set; }

        public string Version { get; set; }
    }
}
