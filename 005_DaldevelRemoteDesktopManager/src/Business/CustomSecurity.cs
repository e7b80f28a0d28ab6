using System;
using System.Collections.Generic;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The custom security settings of a data source or entry.
    /// </summary>
    public class CustomSecurity
    {
        public bool AllowDragAndDrop { get; set; }

        public string AllowOfflineMode { get; set; }

        public string AzureADFederation { get; set; }

        public bool CanExport { get; set; }

        public bool CanImport { get; set; }

        public bool CanMove { get; set; }

        public bool CanViewDetails { get; set; }

        public bool CanViewGlobalLogs { get; set; }

        public bool CanViewInformations { get; set; }

        public bool ContainedDatabaseUser { get; set; }

        public string[] CustomRoles { get; set; }

        public IEnumerable<string> DenyAdd { get; set; }

        public bool DenyAddInRoot { get; set; }

        public IEnumerable<string> DenyDelete { get; set; }

        public IEnumerable<string> DenyEdit { get; set; }

        public bool DisableSqlUserManagement { get; set; }

        public bool IntegratedSecurity { get; set; }

        public OfflineMode OfflineMode { get; set; }

        public DataSourceUserSettings UserSettings { get; set; }

        public string UserSettingsValue { get; set; }
    }
}
