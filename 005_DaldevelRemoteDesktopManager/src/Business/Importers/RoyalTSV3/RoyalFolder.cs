using System;

namespace Daldevel.RemoteDesktopManager.Business.Importers.RoyalTSV3
{
    /// <summary>
    /// A folder of the tree.
    /// </summary>
    [Serializable]
    public class RoyalFolder : RoyalBase
    {
    }
}
