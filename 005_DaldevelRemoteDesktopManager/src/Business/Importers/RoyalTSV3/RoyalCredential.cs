using System;

namespace Daldevel.RemoteDesktopManager.Business.Importers.RoyalTSV3
{
    /// <summary>
    /// A stored credential (user name and password).
    /// </summary>
    [Serializable]
    public class RoyalCredential : RoyalBase
    {
        public string Password { get; set; }

        public string UserName { get; set; }
    }
}
