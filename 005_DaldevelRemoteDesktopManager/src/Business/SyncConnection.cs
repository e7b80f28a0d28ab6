using System;
using System.Collections.Generic;
using Daldevel.RemoteDesktopManager.Business.Connections;
using Daldevel.RemoteDesktopManager.Business.Connections.Attributes;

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

        [SensitiveProperty(SensitivePropertyType.Password)]
        public string Password { get; set; }

        public string Region { get; set; }

        public SyncConnectionType SyncType { get; set; }

        public string TemplateID { get; set; }

        public string UserName { get; set; }

        public string CustomImportHost { get; set; }

        public string CustomImportName { get; set; }

        public string CustomImportTags { get; set; }

        public string CustomImportUsername { get; set; }

        public string DestinationGroup { get; set; }

        public ActiveDirectoryDuplicateCheck DuplicateCheck { get; set; }

        public AwsFieldImportSettings ImportHost { get; set; }

        public AwsFieldImportSettings ImportName { get; set; }

        public AwsFieldImportSettings ImportTags { get; set; }

        public AwsFieldImportSettings ImportUsername { get; set; }
    }
}
