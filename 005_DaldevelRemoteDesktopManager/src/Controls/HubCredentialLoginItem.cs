/*
 * Holds a connection ID and a login flag, and fetches its hub client on first read.
 */
using Daldevel.Hub.Clients;
using Daldevel.RemoteDesktopManager.RDMOProxy;
using System;

namespace Daldevel.RemoteDesktopManager.Controls
{
    using Daldevel.RemoteDesktopManager.Kernel;
    public class HubCredentialLoginItem
    {
        public Guid ConnectionID { get; set; }
        private IRDMOClient hubClient;
        /// <summary>
        /// A non-null proxy from Kernel.RDMOService.WebProxy is cached. A null result is not
        /// stored, so the next read asks again.
        /// </summary>
        public IRDMOClient HubClient => hubClient ?? (hubClient = Kernel.RDMOService.WebProxy);
        public bool IsLogged { get; set; }
        public HubCredentialLoginItem() { }
    }
}
