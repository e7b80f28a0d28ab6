using System;
using System.Collections.Generic;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Settings of sync entries, kept on the entry.
    /// </summary>
    public class SyncConnection
    {
        public bool AutomaticSync { get; set; }

        public string ConnectionSubType { get; set; }

        public bool CreateVirtualGroups { get; set; }

        public string Domain { get; set; }

        public SyncActionEntryMismatch EntryMismatchAction { get; set; }

        public string EntryMismatchDestinationGroup { get; set; }

        public string EntryMismatchExpirationMessage { get; set; }

        public bool IsSilent { get; set; }

        public string Password { get; set; }

        public string Region { get; set; }

        public SyncConnectionType SyncType { get; set; }

        public string TemplateID { get; set; }

        public string UserName { get; set; }
    }
}
