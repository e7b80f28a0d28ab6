using System;
using System.Collections.Generic;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Settings of remote command entries, kept on the entry.
    /// </summary>
    public class RemoteCommandConnection
    {
        public RemoteCommandMode Mode { get; set; }

        public RemoteCommandConnection Clone()
        {
            return (RemoteCommandConnection)MemberwiseClone();
        }
    }
}
