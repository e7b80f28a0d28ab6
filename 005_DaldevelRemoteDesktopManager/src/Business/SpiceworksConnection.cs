using System;
using System.Collections.Generic;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Settings of spiceworks entries, kept on the entry.
    /// </summary>
    public class SpiceworksConnection
    {
        public string Password { get; set; }

        public string UserName { get; set; }
    }
}
