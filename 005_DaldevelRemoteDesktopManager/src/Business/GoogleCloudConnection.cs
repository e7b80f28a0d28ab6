using System;
using System.Collections.Generic;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Settings of google cloud entries, kept on the entry.
    /// </summary>
    public class GoogleCloudConnection
    {
        public bool Anonymous { get; set; }

        public string Password { get; set; }

        public string UserName { get; set; }
    }
}
