using System.Collections.Generic;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// A Duo pre-authentication result and the devices the user can answer on.
    /// </summary>
    public class DuoPreAuthResponse
    {
        public DuoPreAuthResult DuoPreAuthResult { get; set; }

        public List<DuoDevice> Devices { get; set; } = new List<DuoDevice>();

        public string StatusMessage { get; set; }
    }
}
