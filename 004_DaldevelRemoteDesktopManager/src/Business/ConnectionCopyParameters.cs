using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// How entries are copied (Connection.Copy, copy and paste).
    /// </summary>
    [Serializable]
    public class ConnectionCopyParameters
    {
        /// <summary>
        /// The copy gets no folder (it is put in another one).
        /// </summary>
        public bool ResetGroupName { get; set; }
    }
}
