/*
 * Gathers the application's options into one interface. Most members are settable flags and values
 * for filtering, reporting, notifications, licensing, offline use and integrations. The
 * Include…InFilter booleans are named after the fields they cover, and the Include…InReport flags
 * sit beside the Notification…Days counts. Several KeePass values and NoInternetConnection have
 * only getters, so they cannot be changed through this interface. The methods store and fetch byte
 * keys by id and refresh tokens by user.
 */
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Business.Options;
using System;
using System.Collections.Generic;
using System.Security;

namespace Daldevel.RemoteDesktopManager.Business
{
    public interface IOption
    {
        bool AddAttachmentWithPrompt { get; set; }

        int AgentConnectionTimeOut { get; set; }

        bool AllowMultipleConnectionPerSession { get; set; }

        bool AllowNonUpgradedDataSource { get; set; }

        bool AlwaysRetrieveNewRegistration { get; set; }

        bool ApplicationPasswordEncrypt { get; set; }

        bool AutomaticallyOpenFileLocationAfterSessionRecording { get; set; }

        bool AutoRefreshTodo { get; set; }

        bool CaseSensitiveFilter { get; set; }

        DateTime CreationDate { get; set; }

        /// <summary>
        /// Only a getter is declared, but SortableBindingList is a list type, so its items can
        /// still be added or removed through the returned object. DataSources below gives the data
        /// sources as an array instead.
        /// </summary>
        SortableBindingList<BaseConnectionDataSource> DataSourceList { get; }

        /// <summary>
        /// Array view of the data sources. Only a getter is declared.
        /// </summary>
        BaseConnectionDataSource[] DataSources { get; }

        int DebugLevel { get; set; }

        CredentialEntryAction DefaultCredentialEntryAction { get; set; }

        GroupEntryAction DefaultGroupEntryAction { get; set; }

        string DefaultMD5Hash { get; set; }

        string DefaultSaveAsDocumentPath { get; set; }

        /// <summary>
        /// Entries to delete on start-up, held as strings. The setter swaps the whole list, and
        /// List&lt;string&gt; can also be edited in place.
        /// </summary>
        List<string> DeleteOnStartUp { get; set; }

        string DaldevelAccountApplicationPassword { get; set; }

        int DaldevelAccountConnectionTimeout { get; set; }

        string DaldevelAccountUsername { get; set; }

        bool DisableAnalytics { get; set; }

        bool DisableHttpLinker { get; set; }

        bool DisableResilientDatabaseConnectionHandling { get; set; }

        bool DisableSendingAnalytics { get; set; }

        bool DisableStackTrace { get; set; }

        string RoboFormDevideId { get; set; }

        bool DisableHttpLinkerPrivateVault { get; set; }

        bool DisableMultiThreadLoading { get; set; }

        bool DisableOfflineMultiThread { get; set; }

        bool DontShowFreeUpgradePeriodOver { get; set; }

        bool DontShowSubscriptionExpired { get; set; }

        bool EnableOfflineReadWriteLocks { get; set; }

        string EncryptionInfo { get; set; }

        bool FilterIgnoreDiacriticalMarks { get; set; }

        FilterLocation FilterLocation { get; set; }

        int FilterMaxItem { get; set; }

        NavigationFilterMode FilterMode { get; set; }

        DefaultBoolean ForceLocalhostWithDynamicPort { get; set; }

        bool IncludeAddressInFilter { get; set; }

        bool IncludeCellInFilter { get; set; }

        bool IncludeCityInFilter { get; set; }

        bool IncludeCompanyInFilter { get; set; }

        bool IncludeContactNameInFilter { get; set; }

        bool IncludeContactReferenceInFilter { get; set; }

        bool IncludeContactsInFilter { get; set; }

        bool IncludeCountryInFilter { get; set; }

        bool IncludeCredentialsInFilter { get; set; }

        bool IncludeCustomerNumberInFilter { get; set; }

        bool IncludeCustomInFilter { get; set; }

        bool IncludeDataEntryInFilter { get; set; }

        bool IncludeDescriptionInFilter { get; set; }

        bool IncludeDocumentsInFilter { get; set; }

        bool IncludeDomainInFilter { get; set; }

        bool IncludeEmailInFilter { get; set; }

        bool IncludeExpiredEntryInReport { get; set; }

        bool IncludeExpiredPassportInReport { get; set; }

        bool IncludeExpiredSoftwareRenewalInReport { get; set; }

        bool IncludeExpiredWarrantyInReport { get; set; }

        bool IncludeExpiringEntryInReport { get; set; }

        bool IncludeExpiringPassportInReport { get; set; }

        bool IncludeExpiringSoftwareRenewalInReport { get; set; }

        bool IncludeExpiringWarrantyInReport { get; set; }

        bool IncludeFaxInFilter { get; set; }

        bool IncludeGroupContentInFilter { get; set; }

        bool IncludeGroupInFilter { get; set; }

        bool IncludeHostInFilter { get; set; }

        bool IncludeInformationDomainInFilter { get; set; }

        bool IncludeInformationIPInFilter { get; set; }

        bool IncludeInformationNotesInFilter { get; set; }

        bool IncludeInformationSiteInFilter { get; set; }

        bool IncludeKeywordInFilter { get; set; }

        bool IncludeOnlyFavoriteOnlyInFilter { get; set; }

        bool IncludePhoneInFilter { get; set; }

        bool IncludeAlternateHostInFilter { get; set; }

        bool IncludeSerialInFilter { get; set; }

        bool IncludeServiceTagInFilter { get; set; }

        bool IncludeSessionsInFilter { get; set; }

        bool IncludeSessionToolsInFilter { get; set; }

        bool IncludeShortcutsInFilter { get; set; }

        bool IncludeStateInFilter { get; set; }

        bool IncludeStatusMessageInReport { get; set; }

        bool IncludeSubConnectionsInFilter { get; set; }

        bool IncludeSyncInFilter { get; set; }

        bool IncludeTypeInFilter { get; set; }

        bool IncludeUrlInFilter { get; set; }

        bool IncludeUserNameInFilter { get; set; }

        bool IncludeVPNInFilter { get; set; }

        bool IncludeWorkPhoneInFilter { get; set; }

        bool IncludeZipCodeInFilter { get; set; }

        InventoryOption Inventory { get; set; }

        /// <summary>
        /// This member and the KeePass members down to KeePassUseCustomCredentials have only
        /// getters, so code that holds just an IOption can read them but never change them.
        /// </summary>
        TriStateBoolean KeePassFileChecking { get; }

        KeePassListPromptBehavior KeePassListPromptBehavior { get; }

        KeePassNameFilteringMode KeePassNameFilteringMode { get; }

        DefaultBoolean KeePassNameFilteringCaseSensitive { get; }

        bool KeePassUseCustomCredentials { get; }

        LastPassTwoFactorAuthenticationTrustMode LastPassTwoFactorTrustMode { get; set; }

        /// <summary>
        /// The license token and its cache share the SerialToken type.
        /// LocalLicenseTokenValueChanged is a separate settable flag beside them, and this
        /// interface does not link the three.
        /// </summary>
        SerialToken LocalLicenseToken { get; set; }

        SerialToken LocalLicenseTokenCache { get; set; }

        bool LocalLicenseTokenValueChanged { get; set; }

        LocalLogRecordType LocalLogRecord { get; set; }

        LogConnectionType LogConnection { get; set; }

        int MRUMaxItem { get; set; }

        /// <summary>
        /// Has only a getter, unlike MRUMaxItem above, which can be set.
        /// </summary>
        int MRUPasswordPatternMaxItem { get; }

        /// <summary>
        /// Read-only, so callers can check connectivity through options but not change it here.
        /// </summary>
        bool NoInternetConnection { get; }

        int NotificationExpiringDays { get; set; }

        int NotificationExpiringPassportDays { get; set; }

        int NotificationExpiringSoftwareRenewalDays { get; set; }

        int NotificationExpiringWarrantyDays { get; set; }

        int NotificationTodoDueDays { get; set; }

        OfflineEngineType OfflineEngineType { get; set; }

        /// <summary>
        /// Held as a SecureString rather than a string, so callers must read it through
        /// SecureString-aware code instead of using it as text directly.
        /// </summary>
        SecureString OfflinePassword { get; set; }

        OfflineSecurity OfflineSecurity { get; set; }

        /// <summary>
        /// A list of password configurations. The setter replaces the whole list, and the list can
        /// also be edited in place.
        /// </summary>
        List<PasswordConfiguration> PasswordConfigurationTemplates { get; set; }

        PingConnectionMethod PingConnectionMethod { get; set; }

        int PingTimeout { get; set; }

        bool PlayListDisableCountWarningOnOpen { get; set; }

        bool PromptForCredentialsOnEmptyPrivateVaultSearchResult { get; set; }

        bool PromptForOfflineAccess { get; set; }

        string RDMOUrl { get; set; }

        string RDMOUserName { get; set; }

        string RegistrationEmail { get; set; }

        string RegistrationName { get; set; }

        string RegistrationSerial { get; set; }

        bool RibbonExpanded { get; set; }

        string SafeLocalLicenseToken { get; set; }

        bool SearchForSimilarCredentialsOnEmptyPrivateVaultSearchResult { get; set; }

        SecretServerVersion SecretServerVersion { get; set; }

        bool SecureNoteRenderHtmlInPlaintext { get; set; }

        bool ShareUsageData { get; set; }

        bool ShowDeprecatedDataSource { get; set; }

        TerminalOption Terminal { get; set; }

        /// <summary>
        /// Variables come as an array; setting the property replaces the whole array, while writing
        /// to one element changes the existing array.
        /// </summary>
        OptionVariable[] VariablesArray { get; set; }

        bool UseLegacyLoginMethod { get; set; }

        bool WakeOnLanAutoCloseMessage { get; set; }

        int WakeOnLanAutoCloseMessageSeconds { get; set; }

        /// <summary>
        /// Stores a byte key under an id together with a friendly name and returns a bool.
        /// GetDwlKey takes the same id and returns a byte array.
        /// </summary>
        bool AddDwlKey(string id, byte[] mixKey, string friendlyName);

        /// <summary>
        /// Lucid refresh tokens are keyed by a user string: this adds one, GetLucidRefreshToken
        /// returns it for that user, and RemoveLucidRefreshToken drops it.
        /// </summary>
        void AddLucidRefreshToken(string user, string refreshtoken);

        /// <summary>
        /// Looks up a session tool option by its string id.
        /// </summary>
        OptionSessionTool FindSessionTool(string id);

        byte[] GetDwlKey(string id);

        string GetLucidRefreshToken(string user);

        /// <summary>
        /// Takes a DebugLevel value and returns a bool, whereas the DebugLevel property above is a
        /// plain int.
        /// </summary>
        bool IsDebugLevel(DebugLevel level);

        void RemoveLucidRefreshToken(string user);
    }
}
