namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The restrictions an administrator imposes on the application. A new instance restricts
    /// nothing: every Disable/Force flag is off and every offline right is allowed.
    /// </summary>
    public class PolicyInformation
    {
        public bool DisableAddOn { get; set; }

        public bool DisableAddOnEntries { get; set; }

        public bool DisableAzureInteractivePersistentLogin { get; set; }

        public bool DisableDragAndDrop { get; set; }

        public bool DisableExecuteScriptsViaTerminal { get; set; }

        public bool DisableImportInPrivateVault { get; set; }

        public bool DisableMyAccountSettings { get; set; }

        public bool DisableMyPersonalCredentials { get; set; }

        public bool DisableMyPersonalPrivateKey { get; set; }

        public bool DisableOnlineAccount { get; set; }

        public bool DisableOpenWithParameters { get; set; }

        public bool DisableRegisterProduct { get; set; }

        public bool DisableRevealPassword { get; set; }

        public bool DisableWebsiteCredentialAutoFillAfterDelay { get; set; }

        public bool DisableX64 { get; set; }

        public bool DisableX86 { get; set; }

        public bool EnableConnectionAfterExpiration { get; set; }

        public bool EnableMergeCredentialListWithSessions { get; set; }

        public bool EnableMergeSessionToolListWithSessions { get; set; }

        public bool ForceDisableAllSessionEvents { get; set; }

        public bool ForceHidePasswordForAdministrators { get; set; }

        /// <summary>
        /// The offline rights the policy leaves to data sources; they are combined (AND) with the
        /// data source's own.
        /// </summary>
        public OfflineMode OfflineMode { get; set; } = OfflineMode.All;

        public bool OnlyAllowCredentialsInPrivateVault { get; set; }
    }
}
