using System;

namespace Daldevel.RemoteDesktopManager.Business.Importers.RoyalTSV3
{
    /// <summary>
    /// A VNC connection.
    /// </summary>
    [Serializable]
    public class RoyalVNCConnection : RoyalBase
    {
        public string Port { get; set; }

        public string SwapMouseButtons { get; set; }

        public string URI { get; set; }

        public string ViewOnly { get; set; }
    }
}
