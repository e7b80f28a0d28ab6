using System;

namespace Daldevel.RemoteDesktopManager.Business.Importers.RoyalTSV3
{
    /// <summary>
    /// A terminal connection (SSH, or Telnet when IsTelnetConnection is true).
    /// </summary>
    [Serializable]
    public class RoyalSSHConnection : RoyalBase
    {
        public string IsTelnetConnection { get; set; }

        public string Port { get; set; }

        public string URI { get; set; }
    }
}
