using System;

namespace Daldevel.RemoteDesktopManager.Business.Importers.RoyalTSV3
{
    /// <summary>
    /// The document object; a PasswordHash means its passwords are protected by a file password.
    /// </summary>
    [Serializable]
    public class RoyalDocument : RoyalBase
    {
        public string PasswordHash { get; set; }
    }
}
