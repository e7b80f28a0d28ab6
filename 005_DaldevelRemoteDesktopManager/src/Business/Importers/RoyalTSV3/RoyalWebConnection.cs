using System;

namespace Daldevel.RemoteDesktopManager.Business.Importers.RoyalTSV3
{
    /// <summary>
    /// A web page connection.
    /// </summary>
    [Serializable]
    public class RoyalWebConnection : RoyalBase
    {
        public string AutoFillMapping { get; set; }

        public string URI { get; set; }
    }
}
