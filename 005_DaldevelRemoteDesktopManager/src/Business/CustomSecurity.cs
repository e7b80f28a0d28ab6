using System;
using System.Collections.Generic;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The custom security settings of a data source or entry.
    /// </summary>
    public class CustomSecurity
    {
        public CustomSecurity()
        {
        }

        /// <summary>
        /// The custom security of a user; an administrator's grants everything.
        /// </summary>
        public CustomSecurity(bool isAdministrator)
        {
            if (isAdministrator)
            {
                SetAsAdministrator();
            }
        }

        public bool AllowDragAndDrop { get; set; }

        public bool AllowOfflineMode { get; set; }

        public string AzureADFederation { get; set; }

        public bool CanExport { get; set; }

        public bool CanImport { get; set; }

        public bool CanMove { get; set; }

        public bool CanViewDetails { get; set; }

        public bool CanViewGlobalLogs { get; set; }

        public bool CanViewInformations { get; set; }

        public bool ContainedDatabaseUser { get; set; }

        public string[] CustomRoles { get; set; } = new string[0];

        public string[] DenyAdd { get; set; }

        public bool DenyAddInRoot { get; set; }

        public string[] DenyDelete { get; set; }

        public string[] DenyEdit { get; set; }

        public bool DisableSqlUserManagement { get; set; }

        public bool IntegratedSecurity { get; set; }

        public OfflineMode OfflineMode { get; set; }

        public DataSourceUserSettings UserSettings { get; set; } = new DataSourceUserSettings();

        public string UserSettingsValue { get; set; }

        public int SelectedDayOfWeek { get; set; }

        public TimeBasedConnectionUsageDays TimeBasedUsageDays { get; set; }

        public string TimeBasedUsageEndTime { get; set; }

        public TimeBasedConnectionUsageHours TimeBasedUsageHours { get; set; }

        public string TimeBasedUsageStartTime { get; set; }

        public TlsOption TlsOption { get; set; }

        /// <summary>
        /// Grants everything: no denials, and every action allowed.
        /// </summary>
        public void SetAsAdministrator()
        {
            AllowDragAndDrop = true;
            CanExport = true;
            CanImport = true;
            CanMove = true;
            CanViewDetails = true;
            CanViewGlobalLogs = true;
            CanViewInformations = true;
            DenyAdd = new string[0];
            DenyAddInRoot = false;
            DenyDelete = new string[0];
            DenyEdit = new string[0];
        }

        public string ToXml()
        {
            return SerializationManager.SaveObjectToString(this);
        }
    }
}
