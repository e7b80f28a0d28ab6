/*
 * Holds the application's persisted settings as one XML-serializable object. The constructor seeds
 * every default, and most members are plain properties whose DefaultValue attributes let
 * XmlSerializer leave unchanged values out of the file. The ShouldSerialize methods near the end
 * skip empty collections and the values that must never be written in clear. Collections live in
 * private readonly lists that are never replaced: an XmlIgnore property hands out each live list,
 * and a paired array property copies it out and refills it for serialization. Sensitive values are
 * written only through encoded companion properties: a layer keyed by Key() through
 * UnsafeEncryptionManager, plus an outer master-key layer when ApplicationPasswordEncrypt is on
 * and EncryptionInfo is non-null. Several members read or write shared static state in Connection,
 * RegistrationManager and OptionManager rather than this instance.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Security;
using System.Text;
using System.Xml.Serialization;
using Daldevel.Cryptography;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Business.Options
{
    /// <summary>
    /// Runtime serializers that honour this attribute copy fields directly, so XmlIgnore and the
    /// ShouldSerialize methods below have no effect on them; those rules only steer XmlSerializer.
    /// </summary>
    [Serializable]
    public class Option : IOption
    {
        /// <summary>
        /// Global add-on settings, one entry per AddOnId as long as entries are added through
        /// SaveGlobalAddOnSettings. The AddOnGlobalSettings array setter copies whatever it is
        /// given, duplicates included, and FindGlobalAddOnSettings then returns the first entry
        /// with a matching id.
        /// </summary>
        private readonly List<OptionGlobalAddOnSettings> addOnGlobalSettings = new List<OptionGlobalAddOnSettings>();

        /// <summary>
        /// Status ids chosen for the connection status report. They are stored as given, with order
        /// and duplicates kept, and written only when at least one is present.
        /// </summary>
        private readonly List<String> connectionStatusReportSelectedStatusIDs = new List<string>();
        /// <summary>
        /// Custom installation paths. The array setter drops entries whose Path is null or empty,
        /// but CustomInstallationPathList hands out this same list, so entries added there bypass
        /// that check until the next load. ResetInstallationPaths clears it.
        /// </summary>
        private readonly List<CustomInstallationPath> customInstallationPathList = new List<CustomInstallationPath>();
        /// <summary>
        /// Backs both CustomToolList (live and bindable) and CustomTools (an array copy for XML).
        /// The field is readonly, so anything bound to CustomToolList keeps seeing the same object
        /// after a reload, which only clears and refills it.
        /// </summary>
        private readonly SortableBindingList<ApplicationToolCustom> customToolList = new SortableBindingList<ApplicationToolCustom>();

        /// <summary>
        /// Live data source list. It is never written under DataSources, because
        /// ShouldSerializeDataSources returns false; EncryptedDataSources is its persisted form.
        /// Both setters clear it through DataSourceListClear and then sort it by Name with an
        /// ordinal comparison.
        /// </summary>
        private readonly SortableBindingList<BaseConnectionDataSource> dataSourceList = new SortableBindingList<BaseConnectionDataSource>();
        /// <summary>
        /// Entries kept for start-up deletion. DeleteOnStartUp returns this list by reference, and
        /// its setter refills it in place instead of replacing it.
        /// </summary>
        private readonly List<string> deleteOnStartUp = new List<string>();
        /// <summary>
        /// Each entry is one encoded record of the form id|Base64 key|friendly name|created|last
        /// used. The record is either the Base64 of its UTF-8 text or, when
        /// ApplicationPasswordEncrypt is on and EncryptionInfo is non-null, ciphertext under
        /// UnsafeAdvancedEncryptionManager.Masterkey. A record can only be read back while the same
        /// mode is in force; otherwise decryption fails and readers skip it.
        /// </summary>
        private readonly List<string> dwlKeys = new List<string>();
        /// <summary>
        /// Type ids tested by IsExludedType. The test uses List.IndexOf, so matching is exact and
        /// case-sensitive.
        /// </summary>
        private readonly List<string> excludedTypes = new List<string>();

        /// <summary>
        /// Executable overrides. Unlike customInstallationPathList, its array setter keeps every
        /// entry without looking at Path.
        /// </summary>
        private readonly List<CustomInstallationPath> executableOverrideList = new List<CustomInstallationPath>();

        /// <summary>
        /// Filter history bound through Filters. Blank entries may sit here, but FilterArray leaves
        /// them out when saving.
        /// </summary>
        private readonly SortableBindingList<string> filters = new SortableBindingList<string>();

        /// <summary>
        /// The three message and comment filter histories share one pattern: a live bindable list,
        /// an array copy that drops blank strings on save, and a MaxItem count property alongside.
        /// Nothing in this class trims a list to its count.
        /// </summary>
        private readonly SortableBindingList<string> logMessageFilters = new SortableBindingList<string>();
        private readonly SortableBindingList<string> logOnCloseCommentsFilters = new SortableBindingList<string>();
        private readonly SortableBindingList<string> logOnOpenCommentsFilters = new SortableBindingList<string>();

        /// <summary>
        /// Each entry encodes user||refresh token in one of the same two modes as dwlKeys. Users
        /// are matched through ToLowerInvariant on both sides, so 'Alice' and 'alice' address the
        /// same entry.
        /// </summary>
        private readonly List<string> lucidRefreshTokens = new List<string>();

        /// <summary>
        /// Quick connect history. QuickConnectArray leaves blank entries out when saving;
        /// QuickConnectMaxItem and QuickConnectSorted are stored beside it, but nothing here trims
        /// or sorts the list.
        /// </summary>
        private readonly SortableBindingList<string> quickConnect = new SortableBindingList<string>();
        /// <summary>
        /// Report definitions, written only when the list has entries (see
        /// ShouldSerializeReportsArray).
        /// </summary>
        private readonly List<OptionReport> reports = new List<OptionReport>();

        /// <summary>
        /// Saved log filters. SavedLogFilterArray leaves null entries out when saving.
        /// </summary>
        private readonly List<LogFilter> savedLogFilterList = new List<LogFilter>();
        /// <summary>
        /// Saved search parameters. The array getter leaves null entries out, and
        /// ShouldSerializeSavedSearchItemParametersArray tests the raw count rather than the
        /// filtered copy.
        /// </summary>
        private readonly List<SearchItemParameters> savedSearchItemParameters = new List<SearchItemParameters>();
        /// <summary>
        /// Session tool overrides. The SessionTools setter filters what it keeps, while
        /// AddSessionTool appends without that filter.
        /// </summary>
        private readonly List<OptionSessionTool> sessionTools = new List<OptionSessionTool>();

        /// <summary>
        /// Shortcut definitions, copied in and out as arrays and written only when there is at
        /// least one.
        /// </summary>
        private readonly List<ShortcutDefinition> shortcutDefinitions = new List<ShortcutDefinition>();

        /// <summary>
        /// Connection templates, and in the next field user templates. Each is exposed live through
        /// an XmlIgnore property and saved through an array property whose setter has no null
        /// guard.
        /// </summary>
        private readonly SortableBindingList<Connection> templates = new SortableBindingList<Connection>();
        private readonly SortableBindingList<UserInfoTemplate> userTemplates = new SortableBindingList<UserInfoTemplate>();

        /// <summary>
        /// Option variables, saved through VariablesArray only when there is at least one.
        /// </summary>
        private readonly List<OptionVariable> variables = new List<OptionVariable>();
        /// <summary>
        /// Initialised here so a fresh object never holds null.
        /// ShouldSerializeDuplicateEntryReportConfiguration reads IsEmpty on it, so the value must
        /// stay non-null through the setter as well.
        /// </summary>
        private DuplicateEntryReportConfiguration duplicateEntryReportConfiguration = new DuplicateEntryReportConfiguration();
        /// <summary>
        /// Raw storage behind RDMOUrl. Null or empty here makes the getter report the built-in
        /// default address.
        /// </summary>
        private string m_rdmoUrl;
        /// <summary>
        /// Instance copy of the value. The property setter also pushes each assignment into the
        /// static Connection.ConnectionConstructorType.
        /// </summary>
        private ConnectionConstructorType connectionConstructorType;

        /// <summary>
        /// Password generator templates. Unlike the readonly lists above, this field and
        /// passwordGenerator can be replaced through their setters, so a caller still holding the
        /// old list won't see later changes.
        /// </summary>
        private List<PasswordConfiguration> passwordConfigurationTemplates = new List<PasswordConfiguration>();
        private PasswordConfiguration passwordGenerator = new PasswordConfiguration();

        /// <summary>
        /// Seeds every default before any XML is applied. XmlSerializer builds the object through
        /// this constructor and then assigns only the members present in the file, so anything
        /// absent keeps the value set here. XmlSerializer also omits any member whose value equals
        /// its DefaultValue. A value set here should therefore match that attribute, or a setting
        /// can fail to round-trip: with DefaultValue(10) and 5 set here, choosing 10 saves nothing
        /// and reloads as 5.
        /// </summary>
        public Option()
        {
            this.ForceRestoreWithDesktopShortcut = true;
            // Must be non-null, because ShouldSerializeUILayoutOption calls IsDefault on it during
            // every save.
            this.UILayoutOption = new OptionUILayout();
            this.IncludeDocumentsInFilter = true;
            this.IncludeContactsInFilter = true;
            this.IncludeCredentialsInFilter = true;
            this.IncludeSessionToolsInFilter = true;
            this.IncludeSessionsInFilter = true;
            this.IncludeShortcutsInFilter = true;
            this.IncludeVPNInFilter = true;
            this.IncludeDataEntryInFilter = true;
            this.IncludeSyncInFilter = true;

            this.IncludeExpiredEntryInReport = true;
            this.IncludeExpiredWarrantyInReport = true;
            this.IncludeExpiredSoftwareRenewalInReport = true;
            this.IncludeStatusMessageInReport = true;
            this.IncludeExpiredPassportInReport = true;

            this.IncludeExpiringEntryInReport = true;
            this.IncludeExpiringWarrantyInReport = true;
            this.IncludeExpiringSoftwareRenewalInReport = true;
            this.IncludeExpiringPassportInReport = true;

            this.IsOnlineVPNPacketCount = 3;
            this.AppActivateAutoFocus = true;
            this.AutoFocusDashboard = true;
            this.AutoFocusTabOnItemSelect = true;
            this.AutoFocusItemOnTabSelect = true;
            this.ForceFullReconnectWithRDPGateway = true;

            this.ClipboardSecureCopyDelay = 100;
            this.ClipboardCopy = ClipboardCopyMethod.KeyBoardEvent;

            this.CredentialCopyOption = CredentialCopyOptionMode.Password;
            this.DefaultConnectionTabVisibility = DefaultBoolean.False;

            // Local log viewer defaults: no date limit with the date filter in use, empty version
            // and message text, and Info as the record type.
            this.LocalLogDateFilter = DateFilter.Infinite;
            this.LocalLogDateUsed = true;
            this.LocalLogVersion = string.Empty;
            this.LocalLogMessage = string.Empty;
            this.LocalLogRecord = LocalLogRecordType.Info;

            this.LogGlobalDateFilter = DateFilter.Infinite;

            this.ReOpenLastDatasource = true;
            this.UseDefaultRegistration = true;
            this.FindRDPGatewayInWindowsVault = true;
            this.ServerRemoteManagementWebBrowserEmbedded = true;
            this.CurrentLanguage = "en-US";

            // The application-password layer starts switched off. With ApplicationPassword null
            // and ApplicationPasswordEncrypt false, every encoded member of a fresh instance uses
            // only the Key() layer or plain Base64.
            this.ApplicationPassword = null;
            this.ApplicationPasswordEncrypt = false;
            // Starts as an empty string, not null. Every encryption test in this class checks
            // EncryptionInfo != null, so an empty string still counts as present once
            // ApplicationPasswordEncrypt becomes true.
            this.EncryptionInfo = string.Empty;
            this.ApplicationLogPath = string.Empty;
            this.AutoUpdateSuffix = string.Empty;
            this.CustomSettings = string.Empty;
            this.DefaultScreenShotFolder = string.Empty;
            this.DefaultSaveAsDocumentPath = string.Empty;

            this.DownloadRecordingPath = string.Empty;
            this.DefaultImagePath = string.Empty;
            this.DefaultTemplatePath = string.Empty;
            this.LastOpenedPlayList = string.Empty;
            this.RDMOUserName = string.Empty;

            this.SelectedNewEntryItem = string.Empty;

            this.CheckForUpdateVersionToSkip = string.Empty;

            this.AutoRefreshStateInterval = 60;
            this.LoadCredentialsInSessions = true;
            this.LoadSessionToolInSessions = true;

            this.UseConnectionLoaderManager = true;

            // ProfilerLevel 1 makes IsProfilerLevel true only for levels whose integer value is 1
            // or 0, since the check is a bit-mask test against this number.
            this.ProfilerLevel = 1;
            this.ProfilerShowByThread = true;

            this.TodoFilterOption = new TodoFilterOption();
            this.CheckForUpdateAtStartup = true;
            this.PingConnectionMode = PingConnectionMode.None;

            this.RDClientAdditionalParameters = string.Empty;
            this.RDClientInstallationPath = string.Empty;

            this.ErrorName = string.Empty;
            this.ErrorCompany = string.Empty;
            this.ErrorEmail = string.Empty;

            this.UseTempFolder = true;
            this.ConfirmExit = true;
            this.ShowSplashscreen = true;
            this.ShowFavoriteInConnectionList = true;

            this.LogConnection = LogConnectionType.Network;
            this.PingTimeout = 100; // 100ms
            this.PingContinuousWaitTime = 500; // 500ms
            this.PingConnectionMethod = PingConnectionMethod.Default;
            this.PortGeneratorBoundaries = true;
            this.PortGeneratorFromValue = 1024;
            this.PortGeneratorToValue = 65535; // 65535

            this.ShowSubTemplateInAddEntry = true;
            this.BatchOpenWaitInterval = 1;

            // Every history list gets a cap of 10. The caps are only stored here; no method in
            // this class trims a list to them.
            this.FilterMaxItem = 10;
            this.MRUMaxItem = 10;
            this.MRUPasswordPatternMaxItem = 10;
            this.QuickConnectMaxItem = 10;
            this.LogMessageFilterMaxItem = 10;
            this.LogOnOpenCommentsFilterMaxItem = 10;
            this.LogOnCloseCommentsFilterMaxItem = 10;

            // The prefix ends in a separator and a space, so a name appended directly after it
            // reads as 'Quick connect - host'.
            this.QuickConnectPrefix = "Quick connect - ";

            this.ScreenshotJpegQuality = 94;

            this.OpenedConnectionAutoRefreshInterval = 10000;

            this.RefreshBeforeEdit = true;

            this.UpdateRepositoryUri = "https://vendor.example/products.htm";

            this.DefaultMD5Hash = String.Empty;

            this.EnsureKeePassPresent = true;
            this.EnsurePasswordVaultManagerPresent = true;
            // Assigns the default explicitly through RDMOUrl, although the getter would already
            // report it for an empty field.
            this.RDMOUrl = "https://cloud.vendor.example";
            this.KeePassDelay = 60;
            this.KeePassNameFilteringMode = KeePassNameFilteringMode.Contains;
            this.KeePassNameFilteringCaseSensitive = DefaultBoolean.Default;
            this.TreeViewFullRowSelect = true;
            this.CommandLineCodePage = 850;
            this.KeepOpenedOnDisconnectPingWait = 2000;

            // Sets the stored form directly instead of going through OfflinePassword; both routes
            // end with an empty stored value.
            this.OfflineSafePassword = String.Empty;
            this.OfflineSecurity = OfflineSecurity.NTFSPermission;

            this.PlayListConfirmationAtStartup = true;
            this.EmbeddedSplitterDistance = 310;

            this.TrayiconIncludeDataSources = true;
            this.TrayiconIncludeVaults = true;
            this.TrayiconIncludeFilter = true;
            this.TrayiconIncludeMaximize = true;
            this.TrayiconIncludeMRU = true;
            this.TrayiconIncludeOpenedSessions = true;
            this.TrayiconIncludePlayList = true;
            this.TrayiconIncludeRestore = true;
            this.TrayiconIncludeSessions = true;
            this.TrayiconIncludeQuickConnect = true;
            this.TrayiconIncludeExternalTools = true;
            this.GrabInput = true;
            this.QuickConnectSorted = true;
            this.QuickConnectType = "RDP";
            this.AutoCloseTabOnDisconnect = true;

            this.UseRDPGenericCredential = true;
            this.UseRDPGatewayGenericCredential = true;

            this.ResetNavigationPaneLayout = true;
            this.ResetFilterSettings = true;
            this.ResetQuickAccessToolBarLayout = true;
            this.ResetWindowsLayout = true;
            this.ResetTreeColumns = true;
            this.ResetFormsPlacement = true;

            this.ShowHeaderSectionPane = true;
            this.ShowFooterSectionPane = true;
            this.ShowSessionSectionPane = true;
            this.ShowTabbedSectionPane = true;
            this.ShowTabbedGroupSectionPane = true;
            this.ShowTabbedGroupSectionBar = true;
            this.ShowImageInTabPage = true;
            this.ShowDashboardSectionPane = true;
            this.ShowTopSectionPane = true;

            this.ShowStatusBar = true;

            this.FavoriteShowSubConnections = true;
            this.BroadcastCopyMessage = true;

            // Goes through AutoLockTimeOut, whose getter would report 5 for any stored value below
            // 1 in any case.
            this.AutoLockTimeOut = 5;

            this.UseSQLConnection = true;
            this.ShowTabTitleInApplicationBar = true;
            this.ApplicationNameOverride = string.Empty;
            this.EmbeddedDelay = 1200; // ms

            this.UseBoldFontInTreeView = true;
            this.CheckOpenedConnectionOnClose = true;
            this.CheckCheckedOutConnectionOnClose = true;

            this.RDPScreenSizingMode = RDPScreenSizingMode.NewSchoolLockBestArea;
            this.RDPVersion = RDPVersion.LastVersion;
            this.RDPLogOffMethod = RDPLogOffMethod.PreferMacro;
            this.RDPLogOffMacroType = RDPLogOffMacroType.VirtualChannelOrFocus;
            this.RDPKeyboardLayout = String.Empty;

            this.UseSmartReconnectAction = true;
            this.VPNExistingSessionWaitTime = 5; // seconds
            this.DetailsRefreshDelay = 300; // always in seconds

            // Must be non-null, because ShouldSerializeDefaultProxy reads its ProxySettingType to
            // decide whether to write it.
            this.DefaultProxy = new ProxySettings();

            this.VirtualMachineThumbnailHeight = 240;
            this.VirtualMachineThumbnailWidth = 320;

            this.DefaultMailToSubject = string.Empty;
            this.DefaultMailToBody = string.Empty;
            this.DefaultPlayList = string.Empty;

            this.TaskbarVisibility = UIElementVisibility.Default;
            this.TrayiconVisibility = UIElementVisibility.Default;

            // Today's date with a zero time part. CreationDate has no DefaultValue, so it is
            // written on every save, and a loaded file that carries it replaces this value.
            this.CreationDate = DateTime.Today;
            this.MultiOpenConnectionWarning = true;
            this.MultiOpenConnectionWarningCount = 1;

            // Goes through the TeamViewerManagerDatabaseInfo setter, which stores an empty
            // TeamViewerManagerSafeDatabaseInfo for empty input without calling the encoder.
            this.TeamViewerManagerDatabaseInfo = string.Empty;
            this.TeamViewerIsIDAutoFormated = true;

            this.LoadSubConnectionInTreeView = true;
            this.ClearRDPPasswordOnDisconnect = true;
            this.GoogleAuthenticatorAccountNameOverride = string.Empty;
            this.RoboFormDevideId = String.Empty;

            this.AMTKVMDisplayMode = ConnectionDisplayMode.Default;
            this.AMTKVMVNCType = VNCType.UltraVnc;
            this.AMTKVMRedirectionType = IntelAMTKVMRedirectionType.Basic;

            this.DefaultVNCSelectDisplayMode = VNCSelectDisplayMode.QueryAlways;
            this.UseDirectXRenderingInVNC = true;
            this.AMTDisplayMode = ConnectionDisplayMode.Default;
            this.AMTWebSecurityType = IntelAMTWebSecurityType.None;
            this.AMTWebAuthMethodType = IntelAMTAuthMethodType.Digest;
            this.ShareUsageData = true;

            this.DefaultAWSConsoleRegion = AmazonRegionEndpoint.USEast1;
            this.TrueKeyDeviceToken = string.Empty;
            this.TrueKeyDeviceID = string.Empty;
            this.SynchronizerAutomaticRefreshTimer = 10;
            this.CheckForServerAvailabilityRefreshTimer = 10;
            this.SynchronizerEnableExecution = true;
            this.HttpBrowserLinkerRDMPort = 19443;
            this.HttpBrowserLinkerPVMPort = 19444;

            this.ConfirmOnDragAndDropMove = true;

            this.WakeOnLanPort = 7;
            this.WakeOnLanAutoCloseMessageSeconds = 10;
            this.WakeOnLanAutoCloseMessage = true;
            this.PortScanTimeout = 5; // in seconds
            this.IntelAMTKVMRedirectionType = IntelAMTKVMRedirectionType.Basic;

            this.OpenSessionShortcutSilent = true;
            this.StandardRegistrationEmail = string.Empty;
            this.StandardRegistrationTag = string.Empty;
            this.StandardRegistrationDate = string.Empty;

            this.FilterInterval = 300;

            this.ClearClipboardDelay = 10;

            this.RibbonExpanded = true;
            this.DefaultOpenEmbedded = true;
            this.ShowCredentialInTrayIcon = true;

            // The same value that ShouldSerializeSelectedNewEntryNode leaves out of the file, so a
            // fresh instance writes nothing for this member.
            this.SelectedNewEntryNode = ItemTypeEnum.Url;
            this.DefaultDataEntryDisplayMode = ConnectionDisplayMode.OpenInTab;
            this.DataSourceLocation = DataSourceLocation.AppData;
            this.TreeViewItemHeight = 20;
            this.UseConnectionColorInTabText = true;
            this.ShowWelcomePage = true;
            this.ShowDataSourceNameInTreeView = true;
            this.LogGlobalDateUsed = true;
            this.LogGlobalGroupName = string.Empty;
            this.LogGlobalMachineName = string.Empty;
            this.LogGlobalMessage = string.Empty;
            this.LogGlobalOnOpenComments = string.Empty;
            this.LogGlobalOnCloseComments = string.Empty;
            this.LogGlobalUserName = string.Empty;
            this.ShowFilterDialogOnDoubleClick = true;
            this.IncludeKeywordInFilter = true;
            this.ClearFilterWhenOpeningPrivateVault = true;
            this.KeepSelectionOnClearFilter = true;
            this.LogMeInProcessTime = 400;
            this.DefaultCertificateCommonName = "localhost";
            this.DefaultCertificateKeySize = CertificateKeySize.Keysize2048;
            this.TodoRefreshDelay = 2; // seconds
            this.AllowEmptyRDPPassword = true;
            this.DefaultRDPClientSpec = RDPClientSpec.AlwaysAsked;
            this.RDPDisplayMode = ConnectionDisplayMode.OpenInTab;
            this.RDPDisplayMonitor = DisplayMonitor.Best;
            this.RDPApplicationIntegrationMode = ApplicationIntegrationMode.Auto;
            this.RDPLoadAddOnsMode = DefaultBoolean.Default;
            this.RDPReconnectOnWorkAreaMonitorChange = true;
            this.FreeRDPGatewayTransport = FreeRDPGatewayTransport.AutoDetect;
            this.FreeRDPCodecLevel = FreeRDPCodecLevel.All;
            this.RDPSendInputAsUnicode = DefaultBoolean.Default;
            this.RDPCustomWidth = 0;
            this.RDPCustomHeight = 0;

            this.NotificationExpiringDays = 30;
            this.NotificationExpiringPassportDays = 30;
            this.NotificationExpiringWarrantyDays = 30;
            this.NotificationExpiringSoftwareRenewalDays = 30;
            this.NotificationTodoDueDays = 7;
            this.WebBrowserUseLegacyClick = DefaultBoolean.Default;

            this.EnablePluginsInEmbeddedChrome = true;
            this.GroupDashboardDisplayMode = GroupDashboardDisplayMode.Enabled;
            this.GroupDashboardDisplayMax = 250;

            this.PowerShellBufferSizeRows = 4000;
            this.PowerShellBufferSizeCols = 192;
            this.PowerShellWindowSizeRows = 84;
            this.PowerShellWindowSizeCols = 192;
            this.PowerShellExecutionMode = PowerShellExecutionMode.RemoteSigned;
            this.PowerShellMode = PowerShellMode.Normal;

            this.TerminalColorBackground = TelnetColors.Black;
            this.TerminalColorForeground = TelnetColors.LightGrey;
            this.TerminalColorBold = TelnetColors.LightGrey;
            this.TerminalColorSingleUnderline = TelnetColors.LightGrey;
            this.TerminalColorDoubleUnderline = TelnetColors.LightGrey;
            this.TerminalColorCustomBackground = "Black";
            this.TerminalColorCustomForeground = "LightGrey";
            this.TerminalColorCustomBold = "LightGrey";
            this.TerminalColorCustomSingleUnderline = "LightGrey";
            this.TerminalColorCustomDoubleUnderline = "LightGrey";
            this.TerminalFont = string.Empty;
            this.TerminalFontSize = 12;
            this.TerminalEncoding = "IBM437";
            this.UsePuttyActiveX = true;
            this.AgentConnectionTimeOut = 15;
            this.DuplicateEntrySuffix = " - Copy";
            this.DuplicateEntrySuffixMethod = DuplicateEntrySuffixMethod.None;
            this.DuplicateEntryStartAtFormat = " - 000";
            this.WakeOnLANBroadcastIPAddress = string.Empty;
            this.NavBarDefaultOpenConnectionMode = OpenConnectionMode.Default;
            this.CapitalizeRibbonTitles = true;
            this.RemoteEventLog = RemoteEventLog.Application;
            this.RemoteEventType = RemoteEventType.Default;
            this.RemoteEventDateFilter = DateFilter.Last24H;
            this.ScreenConnectVersion = ScreenConnectVersion.Version4;
            this.CheckForUpdateType = AutoUpdateType.Check;

            // Initialize only sets TerminalCopyMode, so calling it here rather than at the start
            // or end makes no difference to the other assignments.
            this.Initialize();


            this.LoginAttemptDateFilter = DateFilter.Last24H;
            // Goes through the property setter. Constructing any Option, including the one
            // XmlSerializer creates before reading the file, therefore resets the static
            // Connection.ConnectionConstructorType to None until a value is assigned.
            this.ConnectionConstructorType = ConnectionConstructorType.None;
            // Terminal and Inventory must be non-null, because ShouldSerializeTerminal and
            // ShouldSerializeInventory call IsEmpty and isEmpty on them.
            this.Terminal = new TerminalOption();
            this.Inventory = new InventoryOption();
            this.VideoRecorderFrameSize = VideoRecorderFrameSize.ScreenSize;
            this.VideoRecorderFrameRate = 5;
            this.VideoRecorderShowCursor = true;
            this.VideoRecorderOpenFileLocation = true;
            this.VideoRecorderSource = VideoRecorderSource.Both;
            this.ContextMenuIncludeFavorite = true;
            this.ContextMenuIncludePlayList = true;
            this.ContextMenuIncludeImportExport = true;
            this.ContextMenuIncludeTreeView = true;
            this.ContextMenuIncludeProperties = true;
            // CopyOptionParameters has no DefaultValue and no ShouldSerialize method, so it is
            // written on every save while it is non-null.
            this.CopyOptionParameters = new ConnectionCopyParameters();
            this.PasswordManagerProFilterMode = PasswordManagerProFilterMode.AllPassword;
            this.LastPassIsDesktopMode = true;
            this.PromptForCredentialsOnEmptyPrivateVaultSearchResult = true;
            this.SearchForSimilarCredentialsOnEmptyPrivateVaultSearchResult = true;
            this.CloseAllConnectionAction = CloseAllConnectionAction.CloseAVWelcomePage;
            this.FavoriteListViewShowGroups = true;
            this.RemoteToolsMode = RemoteCommandMode.HttpBrowserLinker;
            this.RemoteToolsCustomProxyServerPort = 8999;
            this.ErrorIncludeDiagnostic = true;
            this.ForceLocalhostWithDynamicPort = DefaultBoolean.Default;
            this.SSHEngine = SSHEngine.ChilknoxCLI;
            // Fills the SSH palette with the same hex strings as the DefaultValue attributes on
            // the SSHTerminalColor properties, so an untouched palette writes nothing.
            this.SetDefaultSSHTerminalColor();
            this.WaykNowDefaultFriendlyName = string.Empty;
            this.WaykNowLogPath = string.Empty;
            this.WaykNowLogFilter = string.Empty;
            this.WaykNowLogLevel = WaykLogLevel.Info;
            // The plain two-factor strings are never serialized, because their ShouldSerialize
            // methods return false; only the Encrypted forms reach the file. Assigning empty to
            // the Encrypted setters has no effect, since they return early on empty input.
            this.TwoFactorYubiKey = String.Empty;
            this.EncryptedTwoFactorYubiKey = String.Empty;
            this.TwoFactorGoogleAuthenticator = String.Empty;
            this.EncryptedTwoFactorGoogleAuthenticator = String.Empty;
            this.NewTwoFactorUpgrade = false;
        }

        [DefaultValue(false)]
        public bool AddAttachmentWithPrompt { get; set; }

        /// <summary>
        /// Array view of addOnGlobalSettings for XML. The getter returns a new copy on each call,
        /// so editing that array changes nothing stored. The setter clears first, so null or empty
        /// input leaves the list empty.
        /// </summary>
        public OptionGlobalAddOnSettings[] AddOnGlobalSettings {
            get => this.addOnGlobalSettings.ToArray();
            set {
                this.addOnGlobalSettings.Clear();
                if (!(value.IsNullOrEmpty()))
                {
                    this.addOnGlobalSettings.AddRange(value);
                }
            }
        }

        [DefaultValue(15)]
        public int AgentConnectionTimeOut { get; set; }

        [DefaultValue(DataEntryAction.Open)]
        public DataEntryAction DefaultDataEntryAction { get; set; }

        [DefaultValue(GroupEntryAction.Open)]
        public GroupEntryAction DefaultGroupEntryAction { get; set; }

        [DefaultValue(CredentialEntryAction.Open)]
        public CredentialEntryAction DefaultCredentialEntryAction { get; set; }

        [DefaultValue(true)]
        public bool AllowEmptyRDPPassword { get; set; }

        /// <summary>
        /// Written as an XML attribute on the root element instead of as a child element, unlike
        /// the other settings.
        /// </summary>
        [XmlAttribute]
        [DefaultValue(false)]
        public bool AllowMultiInstance { get; set; }

        [DefaultValue(false)]
        public bool AllowMultipleConnectionPerSession { get; set; }

        [DefaultValue(false)]
        public bool AllowNonUpgradedDataSource { get; set; }

        [DefaultValue(false)]
        public bool AllowSpecialOpenInDashboard { get; set; }

        [DefaultValue(false)]
        public bool AllowSwitchDisplayOpenInDashboard { get; set; }

        [DefaultValue(false)]
        public bool AllowTabArrangement { get; set; }

        [DefaultValue(false)]
        public bool AllowTabUndocking { get; set; }

        [DefaultValue(false)]
        public bool AllowTreeViewcolumnSorting { get; set; }

        [DefaultValue(false)]
        public bool AlwaysOnTop { get; set; }

        [DefaultValue(false)]
        public bool AlwaysRestoreWhenOpeningExternal { get; set; }

        [DefaultValue(false)]
        public bool AlwaysRetrieveNewRegistration { get; set; }

        [DefaultValue(false)]
        public bool AlwaysShowGoOfflineButton { get; set; }

        [DefaultValue(ConnectionDisplayMode.Default)]
        public ConnectionDisplayMode AMTDisplayMode { get; set; }

        [DefaultValue(ConnectionDisplayMode.Default)]
        public ConnectionDisplayMode AMTKVMDisplayMode { get; set; }

        [DefaultValue(IntelAMTKVMRedirectionType.Basic)]
        public IntelAMTKVMRedirectionType AMTKVMRedirectionType { get; set; }

        [DefaultValue(VNCType.UltraVnc)]
        public VNCType AMTKVMVNCType { get; set; }

        [DefaultValue(IntelAMTAuthMethodType.Digest)]
        public IntelAMTAuthMethodType AMTWebAuthMethodType { get; set; }

        [DefaultValue(IntelAMTWebSecurityType.None)]
        public IntelAMTWebSecurityType AMTWebSecurityType { get; set; }

        [DefaultValue(true)]
        public bool AppActivateAutoFocus { get; set; }

        [DefaultValue("")]
        public string ApplicationLogPath { get; set; }

        [DefaultValue("")]
        public string ApplicationNameOverride { get; set; }

        /// <summary>
        /// Kept only in memory. Whether it is null is what the encrypted setters check to decide if
        /// the application-password layer can be removed yet or the raw text must be parked in a
        /// *Plain property.
        /// </summary>
        [XmlIgnore]
        [DefaultValue(null)]
        public SecureString ApplicationPassword { get; set; }

        /// <summary>
        /// Clear-text view of SafeDaldevelAccountApplicationPassword; only the stored form is ever
        /// written. The encoding mode is read from the shared Managers.OptionManager.Options
        /// instance, not from this object's own fields. That instance having
        /// ApplicationPasswordEncrypt on and EncryptionInfo non-null selects master-key encryption;
        /// otherwise the value is plain UTF-8 Base64.
        /// </summary>
        [XmlIgnore]
        public String DaldevelAccountApplicationPassword
        {
            get
            {
                // Blank stored text returns empty at once, so no decode is attempted on it.
                if (String.IsNullOrWhiteSpace(this.SafeDaldevelAccountApplicationPassword))
                {
                    return string.Empty;
                }

                string decryptedPassword = string.Empty;
                if (Managers.OptionManager.Options.ApplicationPasswordEncrypt && (Managers.OptionManager.Options.EncryptionInfo != null))
                {
                    try
                    {
                        // A decryption failure is only logged at debug level, and the getter then
                        // returns empty. A caller can't tell a wrong master key from an absent
                        // password.
                        decryptedPassword = Cryptography.Managed.DecryptWithKeyAsString(this.SafeDaldevelAccountApplicationPassword, UnsafeAdvancedEncryptionManager.Masterkey);
                    }
                    catch (Exception ex)
                    {
                        LogManager.LogDebug(ex);
                    }
                }
                else
                {
                    // In this mode the stored text is the UTF-8 bytes in Base64; for example,
                    // 'abc' is stored as 'YWJj'.
                    decryptedPassword = Encoding.UTF8.GetString(StringUtils.DecodeBase64(this.SafeDaldevelAccountApplicationPassword));
                }

                return decryptedPassword;
            }
            set
            {
                // Null or empty input clears the stored text in both modes, so the getter's blank
                // check sees the same empty value either way.
                if (String.IsNullOrEmpty(value))
                {
                    this.SafeDaldevelAccountApplicationPassword = String.Empty;
                    return;
                }

                if (Managers.OptionManager.Options.ApplicationPasswordEncrypt && (Managers.OptionManager.Options.EncryptionInfo != null))
                {
                    try
                    {
                        // If encryption throws, the exception is logged and the previously stored
                        // value stays as it was.
                        this.SafeDaldevelAccountApplicationPassword = Cryptography.Managed.EncryptWithKeyAsBase64String(value, UnsafeAdvancedEncryptionManager.Masterkey, CipherTextVersion.V1);
                    }
                    catch (Exception ex)
                    {
                        LogManager.LogDebug(ex);
                    }
                }
                else
                {
                    this.SafeDaldevelAccountApplicationPassword = StringUtils.EncodeBase64(Encoding.UTF8.GetBytes(value));
                } 
            }
        }

        /// <summary>
        /// The serialized form of the account password. It reads back correctly only under the same
        /// mode that was in force when it was written.
        /// </summary>
        [DefaultValue("")]
        public String SafeDaldevelAccountApplicationPassword { get; set; }

        [DefaultValue(false)]
        public bool DisableAllEvents { get; set; }

        [DefaultValue("")]
        public String DaldevelAccountUsername { get; set; }

        /// <summary>
        /// Initialised in its declaration and given a matching DefaultValue, so the constructor
        /// needs no line for it and an unchanged timeout is never written.
        /// </summary>
        [DefaultValue(10)]
        public int DaldevelAccountConnectionTimeout { get; set; } = 10;

        /// <summary>
        /// The account sign-in server (the authority of the web sign-in).
        /// </summary>
        [DefaultValue("https://login.vendor.example")]
        public string DaldevelAccountUrl { get; set; } = "https://login.vendor.example";

        [DefaultValue(false)]
        public bool ApplicationPasswordEncrypt { get; set; }

        [DefaultValue(true)]
        public bool AutoCloseTabOnDisconnect { get; set; }

        [DefaultValue(true)]
        public bool AutoFocusDashboard { get; set; }

        [DefaultValue(true)]
        public bool AutoFocusItemOnTabSelect { get; set; }

        [DefaultValue(true)]
        public bool AutoFocusTabOnItemSelect { get; set; }

        [DefaultValue(false)]
        public bool AutoHideWithMouseHover { get; set; }

        [DefaultValue("")]
        public string AutoHotKeyInstallationPath { get; set; }

        [DefaultValue("")]
        public string AutoIt3InstallationPath { get; set; }

        [DefaultValue(false)]
        public bool AutoLockOnIdle { get; set; }

        [DefaultValue(false)]
        public bool AutoLockOnMinimize { get; set; }

        [DefaultValue(false)]
        public bool AutoLockOnStandby { get; set; }

        [DefaultValue(false)]
        public bool AutoLockOnWindowsLock { get; set; }

        /// <summary>
        /// Raw backing value. It starts at 0, which the getter reports as 5.
        /// </summary>
        int autoLockTimeOut = 0;
        /// <summary>
        /// The getter turns any stored value below 1 into 5: a stored 0 or -3 reads as 5, and a
        /// stored 12 reads as 12. The setter keeps the raw value. Because XmlSerializer compares
        /// the getter's result with DefaultValue(5), a stored 0 is not written either.
        /// </summary>
        [DefaultValue(5)]
        public int AutoLockTimeOut {
            get
            {
                if (this.autoLockTimeOut < 1)
                {
                    return 5; //default value
                }

                return this.autoLockTimeOut;
            }
            set => this.autoLockTimeOut = value;
        }

        [DefaultValue(false)]
        public bool AutomaticallyOpenFileLocationAfterSessionRecording { get; set; }

        [DefaultValue(false)]
        public bool AutoRefreshAwsVirtualMachines { get; set; }

        [DefaultValue(false)]
        public bool AutoRefreshHyperVVirtualMachines { get; set; }

        [DefaultValue(60)] // (in seconds)
        public int AutoRefreshStateInterval { get; set; }

        [DefaultValue(false)]
        public bool AutoRefreshTerminalSessions { get; set; }

        [DefaultValue(false)]
        public bool AutoRefreshTodo { get; set; }

        [DefaultValue(false)]
        public bool AutoRefreshVMwareHostSystem { get; set; }

        [DefaultValue(false)]
        public bool AutoRefreshXenServerVirtualMachines { get; set; }

        [DefaultValue(false)]
        public bool AutoRegisterSSHFingerprint { get; set; }

        [DefaultValue(false)]
        public bool AutoSelectQuickConnectText { get; set; }

        [DefaultValue("")]
        public string AutoUpdateSuffix { get; set; }

        [DefaultValue(1)]
        public int BatchOpenWaitInterval { get; set; }

        [DefaultValue(true)]
        public bool BroadcastCopyMessage { get; set; }

        [DefaultValue(true)]
        public bool CapitalizeRibbonTitles { get; set; }

        [DefaultValue(false)]
        public bool CaseSensitiveFilter { get; set; }

        [DefaultValue(true)]
        public bool CheckCheckedOutConnectionOnClose { get; set; }

        [DefaultValue(false)]
        public bool CheckForServerAvailability { get; set; }

        [DefaultValue(false)]
        public bool CheckForServerAvailabilityForceAutomaticRefresh { get; set; }

        [DefaultValue(10)]
        public int CheckForServerAvailabilityRefreshTimer { get; set; }

        [DefaultValue(true)]
        public bool CheckForUpdateAtStartup { get; set; }

        [DefaultValue(false)]
        public bool CheckForUpdateIncludeBeta { get; set; }

        [DefaultValue(AutoUpdateType.Check)]
        public AutoUpdateType CheckForUpdateType { get; set; }

        [DefaultValue("")]
        public String CheckForUpdateVersionToSkip { get; set; }

        [DefaultValue(true)]
        public bool CheckOpenedConnectionOnClose { get; set; }

        [DefaultValue("")]
        public String ChocolateyInstallationPath { get; set; }

        [DefaultValue("")]
        public string CiscoVPNClientInstallationPath { get; set; }

        [DefaultValue("")]
        public string CitrixInstallationPath { get; set; }

        [DefaultValue(10)]
        public int ClearClipboardDelay { get; set; }

        [DefaultValue(false)]
        public bool ClearFilterOnOpenConnection { get; set; }

        [DefaultValue(true)]
        public bool ClearFilterWhenOpeningPrivateVault { get; set; }

        [DefaultValue(false)]
        public bool ClearQuickConnectOnExit { get; set; }

        [DefaultValue(true)]
        public bool ClearRDPPasswordOnDisconnect { get; set; }

        [DefaultValue(ClipboardCopyMethod.KeyBoardEvent)]
        public ClipboardCopyMethod ClipboardCopy { get; set; }

        [DefaultValue(100)]
        public int ClipboardSecureCopyDelay { get; set; }

        [DefaultValue(CloseAllConnectionAction.CloseAVWelcomePage)]
        public CloseAllConnectionAction CloseAllConnectionAction { get; set; }

        [DefaultValue(false)]
        public bool CollapseOnClearFilter { get; set; }

        [DefaultValue(false)]
        public bool CollapseOnClose { get; set; }

        [DefaultValue(false)]
        public bool CollapseOnOpenEmbedded { get; set; }

        [DefaultValue(false)]
        public bool CollapseRoot { get; set; }

        [DefaultValue(false)]
        public bool CollapseSubConnectionsOnFilter { get; set; }

        [DefaultValue(850)]
        public int CommandLineCodePage { get; set; }

        [DefaultValue(false)]
        public bool CompatibleConsoleMode { get; set; }

        [DefaultValue(true)]
        public bool ConfirmExit { get; set; }

        [DefaultValue(true)]
        public bool ConfirmOnDragAndDropMove { get; set; }

        /// <summary>
        /// The setter writes both this instance's field and the static
        /// Connection.ConnectionConstructorType. Whichever Option instance assigned last therefore
        /// decides the value seen by Connection, while the getter reads only this instance's field
        /// and can differ from the static one.
        /// </summary>
        [DefaultValue(ConnectionConstructorType.None)]
        public ConnectionConstructorType ConnectionConstructorType {
            get => this.connectionConstructorType;
            set {
                this.connectionConstructorType = value;
                Connection.ConnectionConstructorType = value;
            }
        }

        [DefaultValue(ConnectionDetailMode.Default)]
        public ConnectionDetailMode ConnectionDetailMode { get; set; }

        /// <summary>
        /// Status ids are copied out on read and copied in on write; null input only clears the
        /// list.
        /// </summary>
        public String[] ConnectionStatusReportSelectedStatusIDs {
            get => this.connectionStatusReportSelectedStatusIDs.ToArray();
            set {
                this.connectionStatusReportSelectedStatusIDs.Clear();
                if (value == null)
                {
                    return;
                }

                this.connectionStatusReportSelectedStatusIDs.AddRange(value);
            }
        }

        [DefaultValue(true)]
        public bool ContextMenuIncludeFavorite { get; set; }

        [DefaultValue(true)]
        public bool ContextMenuIncludeImportExport { get; set; }

        [DefaultValue(true)]
        public bool ContextMenuIncludePlayList { get; set; }

        [DefaultValue(true)]
        public bool ContextMenuIncludeProperties { get; set; }

        [DefaultValue(true)]
        public bool ContextMenuIncludeTreeView { get; set; }

        /// <summary>
        /// No DefaultValue and no ShouldSerialize method, so the object is written whenever it is
        /// non-null.
        /// </summary>
        public ConnectionCopyParameters CopyOptionParameters { get; set; }

        [DefaultValue(false)]
        public bool CopyOptionResolveVariables { get; set; }

        /// <summary>
        /// No DefaultValue attribute, so XmlSerializer writes the date on every save.
        /// </summary>
        public DateTime CreationDate { get; set; }

        [DefaultValue(CredentialCopyOptionMode.Password)]
        public CredentialCopyOptionMode CredentialCopyOption { get; set; }

        [DefaultValue("en-US")]
        public string CurrentLanguage { get; set; }

        /// <summary>
        /// The setter keeps only entries whose Path is non-empty, so a blank path disappears on the
        /// next load. For example, input paths 'a.exe', '' and null keep only 'a.exe'. Null input
        /// leaves the list empty.
        /// </summary>
        public CustomInstallationPath[] CustomInstallationPathArray {
            get => this.customInstallationPathList.ToArray();
            set {
                this.customInstallationPathList.Clear();
                if (value == null)
                {
                    return;
                }

                foreach (CustomInstallationPath path in value)
                {
                    if (!String.IsNullOrEmpty(path.Path))
                    {
                        this.customInstallationPathList.Add(path);
                    }
                }
            }
        }

        /// <summary>
        /// Exposes the backing list itself, not a copy. Changes made through it are exactly what
        /// CustomInstallationPathArray saves next time.
        /// </summary>
        [XmlIgnore]
        public List<CustomInstallationPath> CustomInstallationPathList => this.customInstallationPathList;

        [DefaultValue("")]
        public string CustomSettings { get; set; }

        [XmlIgnore]
        public SortableBindingList<ApplicationToolCustom> CustomToolList => this.customToolList;

        /// <summary>
        /// The getter copies CustomToolList into a new array on each call. The setter clears and
        /// refills the same bound list and has no null guard, so it expects an array, empty to
        /// clear.
        /// </summary>
        public ApplicationToolCustom[] CustomTools {
            get {
                var l = new List<ApplicationToolCustom>(this.CustomToolList);
                return l.ToArray();
            }
            set {
                this.CustomToolList.Clear();

                foreach (var t in value)
                {
                    this.CustomToolList.Add(t);
                }
            }
        }

        [DefaultValue("")]
        public string DamewareInstallationPath { get; set; }

        /// <summary>
        /// The live list other code reads and binds to. It is written to XML only in encoded form,
        /// through EncryptedDataSources.
        /// </summary>
        [XmlIgnore]
        public SortableBindingList<BaseConnectionDataSource> DataSourceList => this.dataSourceList;

        /// <summary>
        /// The XmlArrayItem attributes list every concrete data source class the array may hold;
        /// XmlSerializer needs them to map each derived element to its class. A type missing from
        /// the list can't be read through this array. ShouldSerializeDataSources returns false, so
        /// saving never writes this array, and the setter runs only when a loaded file contains a
        /// DataSources element.
        /// </summary>
        [XmlArrayItem(typeof(DaldevelOnlineDriveConnectionDataSource))]
        [XmlArrayItem(typeof(DropBoxConnectionDataSource))]
        [XmlArrayItem(typeof(FtpConnectionDataSource))]
        [XmlArrayItem(typeof(GoogleDriveConnectionDataSource))]
        [XmlArrayItem(typeof(MariaDBConnectionDataSource))]
        [XmlArrayItem(typeof(MySQLConnectionDataSource))]
        [XmlArrayItem(typeof(RDMOConnectionDataSource))]
        [XmlArrayItem(typeof(RDMSConnectionDataSource))]
        [XmlArrayItem(typeof(S3ConnectionDataSource))]
        [XmlArrayItem(typeof(SFTPConnectionDataSource))]
        [XmlArrayItem(typeof(SQLServerConnectionDataSource))]
        [XmlArrayItem(typeof(SQLiteConnectionDataSource))]
        [XmlArrayItem(typeof(WebConnectionDataSource))]
        [XmlArrayItem(typeof(WebDavConnectionDataSource))]
        [XmlArrayItem(typeof(XmlConnectionDataSource))]
        public BaseConnectionDataSource[] DataSources {
            get {
                var l = new List<BaseConnectionDataSource>(this.dataSourceList);
                return l.ToArray();
            }
            set {
                // Clearing goes through DataSourceListClear, which also calls
                // PrivateConnectionManager.ClearDataSources before the new set is added. The
                // setter has no null guard.
                this.DataSourceListClear();

                foreach (var dataSource in value)
                {
                    this.dataSourceList.Add(dataSource);
                }

                // Sorted by Name with an ordinal comparison, which orders by UTF-16 code. 'Zeta'
                // therefore sorts before 'alpha', because uppercase letters have lower codes.
                this.dataSourceList.Sort((aDataSourceA, aDataSourceB) => String.CompareOrdinal(aDataSourceA.Name, aDataSourceB.Name));
            }
        }

        [DefaultValue(DataSourceLocation.AppData)]
        public DataSourceLocation DataSourceLocation { get; set; }

        /// <summary>
        /// A bit mask read by IsDebugLevel. The exact value 10 also turns on ShowCommandLineParams.
        /// </summary>
        [DefaultValue(0)] // None
        public int DebugLevel { get; set; }

        [DefaultValue(AmazonRegionEndpoint.USEast1)]
        public AmazonRegionEndpoint DefaultAWSConsoleRegion { get; set; }

        [DefaultValue("localhost")]
        public string DefaultCertificateCommonName { get; set; }

        [DefaultValue(CertificateKeySize.Keysize2048)]
        public CertificateKeySize DefaultCertificateKeySize { get; set; }

        [DefaultValue(DefaultBoolean.False)]
        public DefaultBoolean DefaultConnectionTabVisibility { get; set; }

        [DefaultValue(ConnectionDisplayMode.OpenInTab)]
        public ConnectionDisplayMode DefaultDataEntryDisplayMode { get; set; }

        [DefaultValue(DisplayMonitor.Default)]
        public DisplayMonitor DefaultDisplayMonitor { get; set; }

        [DefaultValue(FtpApplication.LinkerPuttyCLI)]
        public FtpApplication DefaultFtpApplication { get; set; }

        [DefaultValue("")]
        public string DefaultImagePath { get; set; }

        [DefaultValue(WebBrowserApplication.EmbeddedIE)]
        public WebBrowserApplication DefaultLogMeInApplication { get; set; }

        [DefaultValue("")]
        public string DefaultMailToBody { get; set; }

        [DefaultValue("")]
        public string DefaultMailToSubject { get; set; }

        [DefaultValue("")]
        public string DefaultMD5Hash { get; set; }

        [DefaultValue(true)]
        public bool DefaultOpenEmbedded { get; set; }

        [DefaultValue(DefaultBoolean.True)]
        public DefaultBoolean DefaultPinEmbeddedMode { get; set; }

        [DefaultValue("")]
        public string DefaultPlayList { get; set; }

        /// <summary>
        /// Set in the constructor and never null there. ShouldSerializeDefaultProxy writes it only
        /// for a proxy type other than System.
        /// </summary>
        public ProxySettings DefaultProxy { get; set; }

        [DefaultValue(PuttyApplication.LinkerKiTTY)]
        public PuttyApplication DefaultPuttyApplication { get; set; }

        [DefaultValue(RDPClientSpec.AlwaysAsked)]
        public RDPClientSpec DefaultRDPClientSpec { get; set; }

        [DefaultValue("")]
        public string DefaultSaveAsDocumentPath { get; set; }

        [DefaultValue("")]
        public string DefaultScreenShotFolder { get; set; }

        [DefaultValue(RibbonTabType.Home)]
        public RibbonTabType DefaultTabSelectedOnConnection { get; set; }

        [DefaultValue(RibbonTabType.Home)]
        public RibbonTabType DefaultTabSelectedOnItemSelect { get; set; }

        [DefaultValue("")]
        public string DefaultTemplatePath { get; set; }

        [DefaultValue(VNCType.Default)]
        public VNCType DefaultVNCApplication { get; set; }

        [DefaultValue(VNCSelectDisplayMode.QueryAlways)]
        public VNCSelectDisplayMode DefaultVNCSelectDisplayMode { get; set; }

        [DefaultValue(WebBrowserApplication.EmbeddedIE)]
        public WebBrowserApplication DefaultWebBrowserApplication { get; set; }

        /// <summary>
        /// Returns the live list, not a copy. The setter clears and then refills the same list and
        /// has no null guard.
        /// </summary>
        public List<string> DeleteOnStartUp {
            get => this.deleteOnStartUp;
            set {
                this.deleteOnStartUp.Clear();
                this.deleteOnStartUp.AddRange(value);
            }
        }

        // always in seconds
        [DefaultValue(300)]
        public int DetailsRefreshDelay { get; set; }

        [DefaultValue(false)]
        public bool DisableAnalytics { get; set; }

        [DefaultValue(false)]
        public bool DisableAppleScript { get; set; }

        /// <summary>
        /// Read-only mirror of DisableAnalytics. Having no setter, it is not written by
        /// XmlSerializer and always follows that flag.
        /// </summary>
        public Boolean NoInternetConnection { get => this.DisableAnalytics; } 

        [DefaultValue(false)]
        public bool DisableAutoUpdate { get; set; }

        [DefaultValue(false)]
        public bool DisableBackgroundRefresh { get; set; }

        [DefaultValue(false)]
        public bool DisableCustomImages { get; set; }

        [DefaultValue(false)]
        public bool DisableDragAndDrop { get; set; }

        [DefaultValue(false)]
        public bool DisableEmbedded32ShellExecute { get; set; }

        [DefaultValue(false)]
        public bool DisableEmbeddedRDPErrorMessage { get; set; }

        [DefaultValue(false)]
        public bool DisableEscapeCloseHotKey { get; set; }

        [DefaultValue(false)]
        public bool DisableExecuteTypingMacroBalloon { get; set; }

        [DefaultValue(false)]
        public bool DisableFooterMac { get; set; }

        [DefaultValue(false)]
        public bool DisableHDPIScaling { get; set; }

        [DefaultValue(false)]
        public bool DisableHttpLinker { get; set; }

        [DefaultValue(false)]
        public bool DisableHttpLinkerPrivateVault { get; set; }

        [DefaultValue(false)]
        public bool DisableInternetCheck { get; set; }

        [DefaultValue(false)]
        public bool DisableLicensesWarnings { get; set; }

        [DefaultValue(false)]
        public bool DisableLockFileMenu { get; set; }

        [DefaultValue(false)]
        public bool DisableLockRibbonQuickToolBar { get; set; }

        [DefaultValue(false)]
        public bool DisableLogoffConfirmationMessage { get; set; }

        [DefaultValue(false)]
        public bool DisableMultiThreadLoading { get; set; }

        [DefaultValue(false)]
        public bool DisableOfflineMultiThread { get; set; }

        [DefaultValue(false)]
        public bool DisableOpenOnEnterKey { get; set; }

        [DefaultValue(false)]
        public bool DisablePwnedCheck { get; set; }

        [DefaultValue(false)]
        public bool DisableRDPLocalDevices { get; set; }

        [DefaultValue(false)]
        public bool DisableRDPVirtualChannel { get; set; }

        [DefaultValue(false)]
        public bool DisableRDPWinposstr { get; set; }

        [DefaultValue(false)]
        public bool DisableResilientDatabaseConnectionHandling { get; set; }

        [DefaultValue(false)]
        public bool DisableRibbonMac { get; set; }

        [DefaultValue(false)]
        public bool DisableRibbonQuickToolBar { get; set; }

        [DefaultValue(false)]
        public bool DisableSendingAnalytics { get; set; }

        [DefaultValue(false)]
        public bool DisableSmartAutoExpandFilter { get; set; }

        [DefaultValue(false)]
        public bool DisableSmartTrayIconPosition { get; set; }

        [DefaultValue(false)]
        public bool DisableStackTrace { get; set; }

        [DefaultValue(false)]
        public bool DisableTreeListHorizontalScrollBar { get; set; }

        [DefaultValue(false)]
        public bool DisableTypingMacroOptimization { get; set; }

        [DefaultValue(false)]
        public bool DontExpandFoldersInPromptForCredentials { get; set; }

        [DefaultValue(false)]
        public bool DontShowFreeUpgradePeriodOver { get; set; }

        [DefaultValue(false)]
        public bool DontShowSubscriptionExpired { get; set; }

        [DefaultValue("")]
        public string DownloadRecordingPath { get; set; }

        /// <summary>
        /// Plain wrapper over duplicateEntryReportConfiguration. A null assigned here would make
        /// ShouldSerializeDuplicateEntryReportConfiguration throw when it reads IsEmpty.
        /// </summary>
        public DuplicateEntryReportConfiguration DuplicateEntryReportConfiguration {
            get => this.duplicateEntryReportConfiguration;
            set => this.duplicateEntryReportConfiguration = value;
        }

        [DefaultValue(" - 000")]
        public string DuplicateEntryStartAtFormat { get; set; }

        [DefaultValue(" - Copy")]
        public String DuplicateEntrySuffix { get; set; }

        [DefaultValue(DuplicateEntrySuffixMethod.None)]
        public DuplicateEntrySuffixMethod DuplicateEntrySuffixMethod { get; set; }

        /// <summary>
        /// Saves and loads the encoded records exactly as stored. No decoding happens here, so each
        /// record keeps whichever encoding mode it was written in.
        /// </summary>
        public String[] DwlKeyArray {
            get => this.dwlKeys.ToArray();
            set {
                this.dwlKeys.Clear();
                if (value == null)
                {
                    return;
                }

                this.dwlKeys.AddRange(value);
            }
        }

        [DefaultValue(false)]
        public bool EditionSelected { get; set; }

        [DefaultValue(1200)]
        public int EmbeddedDelay { get; set; }

        [DefaultValue(310)]
        public int EmbeddedSplitterDistance { get; set; }

        [DefaultValue(false)]
        public bool EnableOfflineReadWriteLocks { get; set; }

        [DefaultValue(true)]
        public bool EnablePluginsInEmbeddedChrome { get; set; }

        [DefaultValue(false)]
        public bool EnableRebexLogging { get; set; }

        [DefaultValue(false)]
        public bool EnableSelectionInDescription { get; set; }

        [DefaultValue(false)]
        public bool EnableSessionLogging { get; set; }

        [DefaultValue(false)]
        public bool EnableSessionRecording { get; set; }

        /// <summary>
        /// The only persisted form of the data sources. The getter stamps each data source with
        /// LockManager's VersionStamp and ProtectWithFingerprint, so reading the property changes
        /// those objects. It then serializes each one behind a space, its type name and '|',
        /// encodes that with Key() through UnsafeEncryptionManager, and adds the
        /// application-password layer in Base64 when ApplicationPasswordEncrypt is on and
        /// EncryptionInfo is non-null.
        /// </summary>
        public String[] EncryptedDataSources {
            get {
                var sources = new List<string>();
                // Iterates the copied array returned by DataSources rather than the live list.
                foreach (var dataSource in this.DataSources)
                {
                    dataSource.VersionStamp = LockManager.VersionStamp;
                    dataSource.ProtectWithFingerprint = LockManager.ProtectWithFingerprint;

                    // The type name travels with the data so that the setter can find the class
                    // again. The leading space is removed by Trim before lookup, and only the
                    // first '|' separates name from data, so a '|' inside the serialized text does
                    // no harm.
                    string data = " " + dataSource.GetType().Name + "|" + SerializationManager.SaveObjectToString(dataSource);
                    data = UnsafeEncryptionManager.Obfuscate(data, Key());

                    // This outer layer is applied after the Key() layer, so the setter must remove
                    // them in the reverse order.
                    if (this.ApplicationPasswordEncrypt && this.EncryptionInfo != null)
                    {
                        data = Convert.ToBase64String(UnsafeAdvancedEncryptionManager.ApplicationPasswordEncrypt(data));
                    }

                    sources.Add(data);
                }
                return sources.ToArray();
            }
            set {
                // Null or empty input returns before anything is cleared, so a file without this
                // element leaves any data sources already in the list in place.
                if (value == null || value.Length == 0)                
                    return;

                this.DataSourceListClear();

                // When the application-password layer is on but no password is known yet, the raw
                // strings are parked in EncryptedDataSourcesPlain and the method returns. The list
                // has already been cleared at this point, so it stays empty until the parked
                // strings are decoded elsewhere.
                if (this.ApplicationPasswordEncrypt && this.ApplicationPassword == null)
                {
                    EncryptedDataSourcesPlain = value;
                    return;
                }
                
                foreach (var idValuePair in value)
                {
                    // Each entry has its own try, so one unreadable entry is logged and skipped
                    // without losing the others.
                    try
                    {
                        string idValue = idValuePair;

                        if (this.ApplicationPasswordEncrypt)
                        {
                            // ApplicationPassword can't be null in this branch, because that case
                            // returned above. This condition therefore holds whenever
                            // ApplicationPasswordEncrypt is true.
                            if (this.EncryptionInfo != null || this.ApplicationPassword != null)
                            {
                                idValue = Encoding.UTF8.GetString(UnsafeAdvancedEncryptionManager.ApplicationPasswordDecrypt(idValue));
                            }
                        }
                        
                        idValue = UnsafeEncryptionManager.Deobfuscate(idValue, Key());

                        // IndexOf returns -1 when no '|' is present. Substring(0, -1) then throws,
                        // and the catch below logs the exception and skips the entry.
                        int i = idValue.IndexOf("|", StringComparison.Ordinal);

                        string sType = idValue.Substring(0, i);
                        string data = idValue.Substring(i + 1);

                        // An unknown type name only produces a debug log; processing continues
                        // with a null type.
                        Type type = DataSourceTypeManager.FindType(sType.Trim());

                        if (type == null)
                        {
                            LogManager.LogDebug("Unable to find the data source type");
                        }

                        // The 'as' cast yields null when the loaded object isn't a
                        // BaseConnectionDataSource, and Migrate is then skipped for that entry.
                        BaseConnectionDataSource dataSource = SerializationManager.LoadObjectFromString(data, type) as BaseConnectionDataSource;

                        if (dataSource != null)
                        {
                            dataSource.Migrate();
                        }

                        this.DataSourceList.Add(dataSource);
                    }
                    catch (Exception ex)
                    {
                        LogManager.LogDebug(ex);
                    }
                }

                // Uses the same ordinal Name sort as the DataSources setter, so list order doesn't
                // depend on which property loaded it.
                this.DataSourceList.Sort((aDataSourceA, aDataSourceB) => String.CompareOrdinal(aDataSourceA.Name, aDataSourceB.Name));
            }
        }

        /// <summary>
        /// Holds encrypted entries that couldn't be decoded yet because ApplicationPassword was
        /// null. It is never written to XML.
        /// </summary>
        [XmlIgnore]
        public String[] EncryptedDataSourcesPlain { get; set; }

        /// <summary>
        /// Serialized form of TwoFactorDuo. The getter encrypts with Key() as the password. When
        /// the application-password layer is on and EncryptionInfo is non-null, it encrypts that
        /// result again, using the master key's UTF-8 text as the password. Both encrypt calls pass
        /// 10000, the same value the decrypt calls in the setter pass, and the two sides must stay
        /// equal.
        /// </summary>
        [DefaultValue("")]
        public String EncryptedTwoFactorDuo {
            get {
                String encryptedDuo = null;
                try
                {
                    // A DaldevelCryptoException from either layer is logged, and the getter
                    // returns whatever has been assigned so far: null if the first layer failed.
                    encryptedDuo = Cryptography.Managed.EncryptWithPasswordAsString(this.TwoFactorDuo, Key(), 10000, CipherTextVersion.V1);

                    if (this.ApplicationPasswordEncrypt && this.EncryptionInfo != null)
                    {
                        encryptedDuo = Cryptography.Managed.EncryptWithPasswordAsString(encryptedDuo, Encoding.UTF8.GetString(UnsafeAdvancedEncryptionManager.Masterkey), 10000, CipherTextVersion.V1);
                    }
                }
                catch (DaldevelCryptoException ex)
                {
                    LogManager.LogError(ex);
                }
                return encryptedDuo;
            }
            set {
                // Empty input leaves TwoFactorDuo unchanged rather than clearing it, which is why
                // the constructor's empty assignment has no effect.
                if (String.IsNullOrEmpty(value))
                    return;

                // Same deferral as EncryptedDataSources. Without ApplicationPassword the
                // ciphertext is kept in EncryptedTwoFactorDuoPlain, and TwoFactorDuo is left
                // untouched.
                if (this.ApplicationPasswordEncrypt && this.ApplicationPassword == null)
                {
                    this.EncryptedTwoFactorDuoPlain = value;
                    return;
                }

                String decryptedDuo = value;
                try
                {
                    // The layers come off in the reverse order of the getter: the master-key layer
                    // first, then the Key() layer.
                    if (this.ApplicationPasswordEncrypt)
                    {
                        if (this.EncryptionInfo != null || this.ApplicationPassword != null)
                        {
                            decryptedDuo = Cryptography.Managed.DecryptWithPasswordAsString(value, Encoding.UTF8.GetString(UnsafeAdvancedEncryptionManager.Masterkey), 10000);
                        }
                    }

                    decryptedDuo = Cryptography.Managed.DecryptWithPasswordAsString(decryptedDuo, Key(), 10000);
                }
                catch (DaldevelCryptoException ex)
                {
                    LogManager.LogError(ex);
                }

                this.TwoFactorDuo = decryptedDuo;
            }
        }

        /// <summary>
        /// Ciphertext parked while ApplicationPassword was null. It is never written to XML.
        /// </summary>
        [XmlIgnore]
        public String EncryptedTwoFactorDuoPlain { get; set; }

        /// <summary>
        /// Same two-layer scheme as EncryptedTwoFactorDuo, applied to TwoFactorGoogleAuthenticator.
        /// The getter encrypts with Key() and then with the master key's text, and the setter
        /// removes the layers in the reverse order.
        /// </summary>
        [DefaultValue("")]
        public String EncryptedTwoFactorGoogleAuthenticator {
            get {
                String encryptedGA = null;
                try
                {
                    encryptedGA = Cryptography.Managed.EncryptWithPasswordAsString(this.TwoFactorGoogleAuthenticator, Key(), 10000, CipherTextVersion.V1);

                    if (this.ApplicationPasswordEncrypt && this.EncryptionInfo != null)
                    {
                        encryptedGA = Cryptography.Managed.EncryptWithPasswordAsString(encryptedGA, Encoding.UTF8.GetString(UnsafeAdvancedEncryptionManager.Masterkey), 10000, CipherTextVersion.V1);
                    }
                }
                catch (DaldevelCryptoException ex)
                {
                    LogManager.LogError(ex);
                }
                return encryptedGA;
            }
            set {
                // Empty input is ignored, and the stored secret stays as it was.
                if (String.IsNullOrEmpty(value))
                    return;

                // Without ApplicationPassword the ciphertext is parked in
                // EncryptedTwoFactorGoogleAuthenticatorPlain and not decoded.
                if (this.ApplicationPasswordEncrypt && this.ApplicationPassword == null)
                {
                    this.EncryptedTwoFactorGoogleAuthenticatorPlain = value;
                    return;
                }

                String decryptedGA = value;
                try
                {
                    if (this.ApplicationPasswordEncrypt)
                    {
                        if (this.EncryptionInfo != null || this.ApplicationPassword != null)
                        {
                            decryptedGA = Cryptography.Managed.DecryptWithPasswordAsString(value, Encoding.UTF8.GetString(UnsafeAdvancedEncryptionManager.Masterkey), 10000);
                        }
                    }

                    decryptedGA = Cryptography.Managed.DecryptWithPasswordAsString(decryptedGA, Key(), 10000);
                }
                catch (DaldevelCryptoException ex)
                {
                    LogManager.LogError(ex);
                }
                this.TwoFactorGoogleAuthenticator = decryptedGA;
            }
        }

        [XmlIgnore]
        public String EncryptedTwoFactorGoogleAuthenticatorPlain { get; set; }

        /// <summary>
        /// Same two-layer scheme as EncryptedTwoFactorDuo, applied to TwoFactorYubiKey, with the
        /// same empty-input and deferral rules in the setter.
        /// </summary>
        [DefaultValue("")]
        public String EncryptedTwoFactorYubiKey {
            get {
                String encryptedYubiKey = null;
                try
                {
                    encryptedYubiKey = Cryptography.Managed.EncryptWithPasswordAsString(this.TwoFactorYubiKey, Key(), 10000, CipherTextVersion.V1);

                    if (this.ApplicationPasswordEncrypt && this.EncryptionInfo != null)
                    {
                        encryptedYubiKey = Cryptography.Managed.EncryptWithPasswordAsString(encryptedYubiKey, Encoding.UTF8.GetString(UnsafeAdvancedEncryptionManager.Masterkey), 10000, CipherTextVersion.V1);
                    }
                }
                catch (DaldevelCryptoException ex)
                {
                    LogManager.LogError(ex);
                }
                return encryptedYubiKey;
            }
            set {
                if (String.IsNullOrEmpty(value))
                    return;

                // Without ApplicationPassword the ciphertext is parked in
                // EncryptedTwoFactorYubiKeyPlain and not decoded.
                if (this.ApplicationPasswordEncrypt && this.ApplicationPassword == null)
                {
                    this.EncryptedTwoFactorYubiKeyPlain = value;
                    return;
                }

                String decryptedYubiKey = value;
                try
                {
                    if (this.ApplicationPasswordEncrypt)
                    {
                        if (this.EncryptionInfo != null || this.ApplicationPassword != null)
                        {
                            decryptedYubiKey = Cryptography.Managed.DecryptWithPasswordAsString(value, Encoding.UTF8.GetString(UnsafeAdvancedEncryptionManager.Masterkey), 10000);
                        }
                    }

                    decryptedYubiKey = Cryptography.Managed.DecryptWithPasswordAsString(decryptedYubiKey, Key(), 10000);
                }
                catch (DaldevelCryptoException ex)
                {
                    LogManager.LogError(ex);
                }

                this.TwoFactorYubiKey = decryptedYubiKey;
            }
        }

        /// <summary>
        /// Ciphertext parked while ApplicationPassword was null. It is never written to XML.
        /// </summary>
        [XmlIgnore]
        public String EncryptedTwoFactorYubiKeyPlain { get; set; }

        /// <summary>
        /// Only its null-ness matters to this class. Every application-password test checks
        /// EncryptionInfo != null and never reads its content.
        /// </summary>
        [DefaultValue("")]
        public String EncryptionInfo { get; set; }

        [DefaultValue(true)]
        public bool EnsureKeePassPresent { get; set; }

        [DefaultValue(true)]
        public bool EnsurePasswordVaultManagerPresent { get; set; }

        [DefaultValue("")]
        public string ErrorCompany { get; set; }

        [DefaultValue("")]
        public string ErrorEmail { get; set; }

        [DefaultValue(true)]
        public bool ErrorIncludeDiagnostic { get; set; }

        [DefaultValue("")]
        public string ErrorName { get; set; }

        /// <summary>
        /// Copied out on read and copied in on write; null input clears. Entries are matched
        /// exactly by IsExludedType.
        /// </summary>
        public String[] ExcludedTypes {
            get => this.excludedTypes.ToArray();
            set {
                this.excludedTypes.Clear();
                if (value == null)
                {
                    return;
                }

                this.excludedTypes.AddRange(value);
            }
        }

        /// <summary>
        /// Copies through ExecutableOverrideList. Null input clears, and entries are kept even with
        /// an empty Path.
        /// </summary>
        public CustomInstallationPath[] ExecutableOverrideArray {
            get => this.ExecutableOverrideList.ToArray();
            set {
                this.ExecutableOverrideList.Clear();
                if (value == null)
                {
                    return;
                }

                this.ExecutableOverrideList.AddRange(value);
            }
        }

        [XmlIgnore]
        public List<CustomInstallationPath> ExecutableOverrideList => this.executableOverrideList;


        [DefaultValue(false)]
        public bool ExpandSelectionTreeView { get; set; }

        [DefaultValue(false)]
        public bool FavoriteApplyFilter { get; set; }

        [DefaultValue(true)]
        public bool FavoriteListViewShowGroups { get; set; }

        [DefaultValue(true)]
        public bool FavoriteShowSubConnections { get; set; }

        [DefaultValue("")]
        public string FilezillaInstallationPath { get; set; }

        /// <summary>
        /// The getter drops null, empty and whitespace-only strings but keeps the rest untrimmed: '
        /// web ' is saved as it is, while '   ' is dropped. The setter clears and then adds every
        /// given string, blank ones included.
        /// </summary>
        public string[] FilterArray {
            get {
                var l = new List<string>();
                foreach (string s in this.Filters)
                {
                    if (!String.IsNullOrEmpty(StringUtils.NullToEmpty(s).Trim()))
                    {
                        l.Add(s);
                    }
                }

                return l.ToArray();
            }
            set {
                this.Filters.Clear();
                if (value == null)
                {
                    return;
                }

                foreach (String s in value)
                {
                    this.Filters.Add(s);
                }
            }
        }

        [DefaultValue(false)]
        public bool FilterIgnoreDiacriticalMarks { get; set; }

        [DefaultValue(300)]
        public int FilterInterval { get; set; }

        [DefaultValue(FilterLocation.Default)]
        public FilterLocation FilterLocation { get; set; }

        [DefaultValue(10)]
        public int FilterMaxItem { get; set; }

        [DefaultValue(NavigationFilterMode.FullName)]
        public NavigationFilterMode FilterMode { get; set; }

        /// <summary>
        /// The live bindable filter history that FilterArray copies.
        /// </summary>
        [XmlIgnore]
        public SortableBindingList<string> Filters => this.filters;

        [DefaultValue(false)]
        public bool FilterTreeListOnlyOnEnterKey { get; set; }

        [DefaultValue(false)]
        public bool FilterTreeListOnlyOnEnterKeySearchOption { get; set; }

        [DefaultValue(true)]
        public bool FindRDPGatewayInWindowsVault { get; set; }

        [DefaultValue("")]
        public string FirefoxInstallationPath { get; set; }

        [DefaultValue(false)]
        public bool FocusListByDefault { get; set; }

        [DefaultValue(true)]
        public bool ForceFullReconnectWithRDPGateway { get; set; }

        [DefaultValue(DefaultBoolean.Default)]
        public DefaultBoolean ForceLocalhostWithDynamicPort { get; set; }

        [DefaultValue(true)]
        public bool ForceRestoreWithDesktopShortcut { get; set; }

        [DefaultValue(false)]
        public bool ForceShowSessionListAtStartup { get; set; }

        [DefaultValue(false)]
        public bool ForceUpdate { get; set; }

        [DefaultValue(ConnectionLogGridDateKind.DateCreated)]
        public ConnectionLogGridDateKind FreConnectionLogListGridDateKind { get; set; }

        [DefaultValue(FreeRDPCodecLevel.All)]
        public FreeRDPCodecLevel FreeRDPCodecLevel { get; set; }

        [DefaultValue(FreeRDPGatewayTransport.AutoDetect)]
        public FreeRDPGatewayTransport FreeRDPGatewayTransport { get; set; }

        [DefaultValue("")]
        public string GoogleAuthenticatorAccountNameOverride { get; set; }

        [DefaultValue("")]
        public string GoogleChromeInstallationPath { get; set; }

        [DefaultValue(true)]
        public bool GrabInput { get; set; }

        [DefaultValue(250)]
        public int GroupDashboardDisplayMax { get; set; }

        [DefaultValue(GroupDashboardDisplayMode.Enabled)]
        public GroupDashboardDisplayMode GroupDashboardDisplayMode { get; set; }

        [DefaultValue(false)]
        public bool HDPIForceScaleToolStrip { get; set; }

        [DefaultValue(false)]
        public bool HideConnectionInformationPanel { get; set; }

        [DefaultValue(false)]
        public bool HideConnectionMacroScriptPanel { get; set; }

        [DefaultValue(false)]
        public bool HideConnectionOverviewPanel { get; set; }

        [DefaultValue(false)]
        public bool HideConnectionRemoteManagementPanel { get; set; }

        [DefaultValue(false)]
        public bool HideDetailsPanel { get; set; }

        [DefaultValue(false)]
        public bool HideEntryCountLabel { get; set; }

        [DefaultValue(false)]
        public bool HideFollowUs { get; set; }

        [DefaultValue(false)]
        public bool HideLastOpenedPlayListInPlayListManagement { get; set; }

        [DefaultValue(false)]
        public bool HideMacroScriptToolNode { get; set; }

        [DefaultValue(false)]
        public bool HideMdiOverflow { get; set; }

        [DefaultValue(false)]
        public bool HideTabStripPageIcons { get; set; }

        [DefaultValue(false)]
        public bool HideVersionLabel { get; set; }

        [DefaultValue(false)]
        public bool HighlightActiveTab { get; set; }

        [DefaultValue("")]
        public string HpRGSInstallationPath { get; set; }

        [DefaultValue(19444)]
        public int HttpBrowserLinkerPVMPort { get; set; }

        [DefaultValue(19443)]
        public int HttpBrowserLinkerRDMPort { get; set; }

        [DefaultValue("")]
        public string HyperVInstallationPath { get; set; }

        [DefaultValue(false)]
        public bool IncludeAddressInFilter { get; set; }

        [DefaultValue(false)]
        public bool IncludeCellInFilter { get; set; }

        [DefaultValue(false)]
        public bool IncludeCityInFilter { get; set; }

        [DefaultValue(false)]
        public bool IncludeCompanyInFilter { get; set; }

        [DefaultValue(false)]
        public bool IncludeContactNameInFilter { get; set; }

        [DefaultValue(false)]
        public bool IncludeContactReferenceInFilter { get; set; }

        [DefaultValue(true)]
        public bool IncludeContactsInFilter { get; set; }

        [DefaultValue(false)]
        public bool IncludeCountryInFilter { get; set; }

        [DefaultValue(true)]
        public bool IncludeCredentialsInFilter { get; set; }

        [DefaultValue(false)]
        public bool IncludeCustomerNumberInFilter { get; set; }

        [DefaultValue(false)]
        public bool IncludeCustomInFilter { get; set; }

        [DefaultValue(true)]
        public bool IncludeDataEntryInFilter { get; set; }

        [DefaultValue(false)]
        public bool IncludeDescriptionInFilter { get; set; }

        [DefaultValue(true)]
        public bool IncludeDocumentsInFilter { get; set; }

        [DefaultValue(false)]
        public bool IncludeDomainInFilter { get; set; }

        [DefaultValue(false)]
        public bool IncludeEmailInFilter { get; set; }

        [DefaultValue(true)]
        public bool IncludeExpiredEntryInReport { get; set; }

        [DefaultValue(true)]
        public bool IncludeExpiredPassportInReport { get; set; }

        [DefaultValue(true)]
        public bool IncludeExpiredSoftwareRenewalInReport { get; set; }

        [DefaultValue(true)]
        public bool IncludeExpiredWarrantyInReport { get; set; }

        [DefaultValue(true)]
        public bool IncludeExpiringEntryInReport { get; set; }

        [DefaultValue(true)]
        public bool IncludeExpiringPassportInReport { get; set; }

        [DefaultValue(true)]
        public bool IncludeExpiringSoftwareRenewalInReport { get; set; }

        [DefaultValue(true)]
        public bool IncludeExpiringWarrantyInReport { get; set; }

        [DefaultValue(false)]
        public bool IncludeFaxInFilter { get; set; }

        [DefaultValue(false)]
        public bool IncludeGroupContentInFilter { get; set; }

        [DefaultValue(false)]
        public bool IncludeGroupInFilter { get; set; }

        [DefaultValue(false)]
        public bool IncludeHostInFilter { get; set; }

        [DefaultValue(false)]
        public bool IncludeInformationDomainInFilter { get; set; }

        [DefaultValue(false)]
        public bool IncludeInformationIPInFilter { get; set; }

        [DefaultValue(false)]
        public bool IncludeInformationNotesInFilter { get; set; }

        [DefaultValue(false)]
        public bool IncludeInformationSiteInFilter { get; set; }

        [DefaultValue(true)]
        public bool IncludeKeywordInFilter { get; set; }

        [DefaultValue(false)]
        public bool IncludeOnlyFavoriteOnlyInFilter { get; set; }

        [DefaultValue(false)]
        public bool IncludePhoneInFilter { get; set; }

        [DefaultValue(false)]
        public bool IncludeSerialInFilter { get; set; }

        [DefaultValue(false)]
        public bool IncludeServiceTagInFilter { get; set; }

        [DefaultValue(true)]
        public bool IncludeSessionsInFilter { get; set; }

        [DefaultValue(true)]
        public bool IncludeSessionToolsInFilter { get; set; }

        [DefaultValue(true)]
        public bool IncludeShortcutsInFilter { get; set; }

        [DefaultValue(false)]
        public bool IncludeStateInFilter { get; set; }

        [DefaultValue(false)]
        public bool IncludeAlternateHostInFilter { get; set; }

        [DefaultValue(true)]
        public bool IncludeStatusMessageInReport { get; set; }

        [DefaultValue(false)]
        public bool IncludeSubConnectionsInFilter { get; set; }

        [DefaultValue(true)]
        public bool IncludeSyncInFilter { get; set; }

        [DefaultValue(false)]
        public bool IncludeTypeInFilter { get; set; }

        [DefaultValue(false)]
        public bool IncludeUrlInFilter { get; set; }

        [DefaultValue(false)]
        public bool IncludeUserNameInFilter { get; set; }

        [DefaultValue(true)]
        public bool IncludeVPNInFilter { get; set; }

        [DefaultValue(false)]
        public bool IncludeWorkPhoneInFilter { get; set; }

        [DefaultValue(false)]
        public bool IncludeZipCodeInFilter { get; set; }

        /// <summary>
        /// No DefaultValue, no ShouldSerialize method and no constructor value. It starts null, and
        /// XmlSerializer writes nothing for a null array.
        /// </summary>
        public string[] InstalledAddOns { get; set; }

        [DefaultValue(IntelAMTKVMRedirectionType.Basic)]
        public IntelAMTKVMRedirectionType IntelAMTKVMRedirectionType { get; set; }

        public InventoryOption Inventory { get; set; }

        [DefaultValue(3)]
        public int IsOnlineVPNPacketCount { get; set; }

        [DefaultValue(JumpDisplayClue.None)]
        public JumpDisplayClue JumpDisplayClue { get; set; }

        [DefaultValue(60)]
        public int KeePassDelay { get; set; }

        [DefaultValue(TriStateBoolean.Default)]
        public TriStateBoolean KeePassFileChecking { get; set; }

        [DefaultValue("")]
        public string KeePassInstallationPath { get; set; }

        [DefaultValue(KeePassListPromptBehavior.Topmost)]
        public KeePassListPromptBehavior KeePassListPromptBehavior { get; set; }

        [DefaultValue(DefaultBoolean.Default)]
        public DefaultBoolean KeePassNameFilteringCaseSensitive { get; set; }

        [DefaultValue(KeePassNameFilteringMode.Contains)]
        public KeePassNameFilteringMode KeePassNameFilteringMode { get; set; }

        [DefaultValue(TriStateBoolean.True)]
        public TriStateBoolean KeePassOnlyFilterOnEnter { get; set; }

        [DefaultValue(false)]
        public bool KeePassUseCustomCredentials { get; set; }

        [DefaultValue(2000)]
        public int KeepOpenedOnDisconnectPingWait { get; set; }

        [DefaultValue(true)]
        public bool KeepSelectionOnClearFilter { get; set; }

        [DefaultValue(false)]
        public bool LargeFont { get; set; }

        [DefaultValue("")]
        public string LastOpenedPlayList { get; set; }

        [DefaultValue(true)]
        public bool LastPassIsDesktopMode { get; set; }

        [DefaultValue(LastPassTwoFactorAuthenticationTrustMode.Ignore)]
        public LastPassTwoFactorAuthenticationTrustMode LastPassTwoFactorTrustMode { get; set; }

        [DefaultValue(0)]
        public int LastSizeOfAddOnInfos { get; set; }

        [DefaultValue(LinuxUITheme.System)]
        public LinuxUITheme LinuxTheme { get; set; }

        [DefaultValue(true)]
        public bool LoadCredentialsInSessions { get; set; }

        [DefaultValue(true)]
        public bool LoadSessionToolInSessions { get; set; }

        [DefaultValue(true)]
        public bool LoadSubConnectionInTreeView { get; set; }

        /// <summary>
        /// Dirty flag for LocalLicenseTokenCache. It starts true so the first read after a load
        /// decodes SafeLocalLicenseToken. Only the LocalLicenseToken setter raises it again, so
        /// after that first read SafeLocalLicenseToken should be changed through LocalLicenseToken,
        /// or the cached token keeps the old value.
        /// </summary>
        [XmlIgnore]
        public bool LocalLicenseTokenValueChanged { get; set; } = true;
        /// <summary>
        /// With no stored token, the getter builds a new SerialToken from the Registration fields
        /// on every call, without caching. Otherwise it decodes SafeLocalLicenseToken once and
        /// returns the cached object until the setter runs again. Callers share that cached
        /// instance, so changing its fields changes what later reads return without touching the
        /// stored text.
        /// </summary>
        [XmlIgnore]
        public SerialToken LocalLicenseToken {
            get {
                if (this.SafeLocalLicenseToken.IsNullOrEmpty())
                {
                    return new SerialToken { Name = RegistrationName, Email = RegistrationEmail, Serial = RegistrationSerial };
                }

                if (LocalLicenseTokenValueChanged)
                {
                    // Decodes with Key() and deserializes. If this throws, the flag stays set, so
                    // the next read tries again.
                    LocalLicenseTokenCache = SerializationManager.LoadObjectFromString<SerialToken>(UnsafeEncryptionManager.Deobfuscate(this.SafeLocalLicenseToken, Key()), true);
                    LocalLicenseTokenValueChanged = false;
                }

                return LocalLicenseTokenCache;
            }
            set {
                // The flag is raised before the null check, so clearing the token also drops the
                // cache.
                LocalLicenseTokenValueChanged = true;

                if (value == null)
                {
                    this.SafeLocalLicenseToken = String.Empty;
                    return;
                }

                this.SafeLocalLicenseToken = UnsafeEncryptionManager.Obfuscate(SerializationManager.SaveObjectToString(value), Key());
            }
        }

        /// <summary>
        /// The object that LocalLicenseToken returns while the dirty flag is clear. It is never
        /// written to XML.
        /// </summary>
        [XmlIgnore]
        public SerialToken LocalLicenseTokenCache { get; set; }


        [DefaultValue(DateFilter.Infinite)]
        public DateFilter LocalLogDateFilter { get; set; }

        [DefaultValue(true)]
        public bool LocalLogDateUsed { get; set; }

        [DefaultValue(false)]
        public bool LocalLogErrorSilentUsed { get; set; }

        [DefaultValue(false)]
        public bool LocalLogErrorUsed { get; set; }

        [DefaultValue(false)]
        public bool LocalLogFatalErrorUsed { get; set; }

        [DefaultValue(false)]
        public bool LocalLogInfoUsed { get; set; }

        [DefaultValue("")]
        public string LocalLogMessage { get; set; }

        [DefaultValue(false)]
        public bool LocalLogMessageUsed { get; set; }

        [DefaultValue(LocalLogRecordType.Info)]
        public LocalLogRecordType LocalLogRecord { get; set; }

        [DefaultValue("")]
        public string LocalLogVersion { get; set; }

        [DefaultValue(false)]
        public bool LocalLogVersionUsed { get; set; }

        [DefaultValue(false)]
        public bool LockIntegratedSecurityForceCurrentlyLoggedOnUser { get; set; }

        [DefaultValue(LogConnectionType.Network)]
        public LogConnectionType LogConnection { get; set; }

        [DefaultValue(DateFilter.Infinite)]
        public DateFilter LogGlobalDateFilter { get; set; }

        [DefaultValue(ConnectionLogGridDateKind.DateCreated)]
        public ConnectionLogGridDateKind LogGlobalDateKind { get; set; }

        [DefaultValue(true)]
        public bool LogGlobalDateUsed { get; set; }

        [DefaultValue("")]
        public string LogGlobalGroupName { get; set; }

        [DefaultValue("")]
        public string LogGlobalMachineName { get; set; }

        [DefaultValue("")]
        public string LogGlobalMessage { get; set; }

        [DefaultValue("")]
        public string LogGlobalOnCloseComments { get; set; }

        [DefaultValue("")]
        public string LogGlobalOnOpenComments { get; set; }

        [DefaultValue("")]
        public string LogGlobalUserName { get; set; }

        [DefaultValue(DateFilter.Infinite)]
        public DateFilter LoginAttemptDateFilter { get; set; }

        [DefaultValue(true)]
        public bool LoginAttemptDateUsed { get; set; }

        [DefaultValue("")]
        public string LoginAttemptFailType { get; set; }

        [DefaultValue("")]
        public string LoginAttemptIP { get; set; }

        [DefaultValue("")]
        public string LoginAttemptPlatform { get; set; }

        [DefaultValue("")]
        public string LoginAttemptSource { get; set; }

        [DefaultValue("")]
        public string LoginAttemptUserName { get; set; }

        [DefaultValue(400)]
        public int LogMeInProcessTime { get; set; }

        [DefaultValue(10)]
        public int LogMessageFilterMaxItem { get; set; }

        [XmlIgnore]
        public SortableBindingList<string> LogMessageFilters => this.logMessageFilters;

        /// <summary>
        /// Same blank-dropping copy as FilterArray, applied to the log message filter history. Null
        /// input clears it.
        /// </summary>
        public String[] LogMessageFiltersArray {
            get {
                var l = new List<string>();
                foreach (String s in this.LogMessageFilters)
                {
                    if (!String.IsNullOrEmpty(StringUtils.NullToEmpty(s).Trim()))
                    {
                        l.Add(s);
                    }
                }

                return l.ToArray();
            }
            set {
                this.LogMessageFilters.Clear();
                if (value == null)
                {
                    return;
                }

                foreach (String s in value)
                {
                    this.LogMessageFilters.Add(s);
                }
            }
        }

        [DefaultValue(10)]
        public int LogOnCloseCommentsFilterMaxItem { get; set; }

        [XmlIgnore]
        public SortableBindingList<string> LogOnCloseCommentsFilters => this.logOnCloseCommentsFilters;

        /// <summary>
        /// Same blank-dropping copy as FilterArray, applied to the close-comment history.
        /// </summary>
        public String[] LogOnCloseCommentsFiltersArray {
            get {
                var l = new List<string>();
                foreach (String s in this.LogOnCloseCommentsFilters)
                {
                    if (!String.IsNullOrEmpty(StringUtils.NullToEmpty(s).Trim()))
                    {
                        l.Add(s);
                    }
                }

                return l.ToArray();
            }
            set {
                this.LogOnCloseCommentsFilters.Clear();
                if (value == null)
                {
                    return;
                }

                foreach (String s in value)
                {
                    this.LogOnCloseCommentsFilters.Add(s);
                }
            }
        }

        [DefaultValue(10)]
        public int LogOnOpenCommentsFilterMaxItem { get; set; }

        [XmlIgnore]
        public SortableBindingList<string> LogOnOpenCommentsFilters => this.logOnOpenCommentsFilters;

        /// <summary>
        /// Same blank-dropping copy as FilterArray, applied to the open-comment history.
        /// </summary>
        public String[] LogOnOpenCommentsFiltersArray {
            get {
                var l = new List<string>();
                foreach (String s in this.LogOnOpenCommentsFilters)
                {
                    if (!String.IsNullOrEmpty(StringUtils.NullToEmpty(s).Trim()))
                    {
                        l.Add(s);
                    }
                }

                return l.ToArray();
            }
            set {
                this.LogOnOpenCommentsFilters.Clear();

                if (value == null)
                {
                    return;
                }

                foreach (String s in value)
                {
                    this.LogOnOpenCommentsFilters.Add(s);
                }
            }
        }

        /// <summary>
        /// Copies the encoded token entries exactly as stored; as with DwlKeyArray, no decoding
        /// happens here.
        /// </summary>
        public String[] LucidRefreshTokenArray {
            get => this.lucidRefreshTokens.ToArray();
            set {
                this.lucidRefreshTokens.Clear();
                if (value == null)
                {
                    return;
                }

                foreach (String s in value)
                {
                    this.lucidRefreshTokens.Add(s);
                }
            }
        }

        [DefaultValue(0)]
        public int MainFormMinimalHeight { get; set; }

        [DefaultValue(0)]
        public int MainFormMinimalWidth { get; set; }

        [DefaultValue(false)]
        public bool MinimizeOnClose { get; set; }

        [DefaultValue(false)]
        public bool MinimizeOnOpenExternal { get; set; }

        [DefaultValue(10)]
        public int MRUMaxItem { get; set; }

        [DefaultValue(10)]
        public int MRUPasswordPatternMaxItem { get; set; }

        [DefaultValue(true)]
        public bool MultiOpenConnectionWarning { get; set; }

        [DefaultValue(1)]
        public int MultiOpenConnectionWarningCount { get; set; }

        [DefaultValue(OpenConnectionMode.Default)]
        public OpenConnectionMode NavBarDefaultOpenConnectionMode { get; set; }

        [DefaultValue(false)]
        public bool NetworkScanEditImported { get; set; }

        [DefaultValue(false)]
        public bool NewTwoFactorUpgrade { get; set; }

        [DefaultValue(30)]
        public int NotificationExpiringDays { get; set; }

        [DefaultValue(30)]
        public int NotificationExpiringPassportDays { get; set; }

        [DefaultValue(30)]
        public int NotificationExpiringSoftwareRenewalDays { get; set; }

        [DefaultValue(30)]
        public int NotificationExpiringWarrantyDays { get; set; }

        [DefaultValue(7)]
        public int NotificationTodoDueDays { get; set; }

        [DefaultValue(OfflineEngineType.AlwaysCrypto)]
        public OfflineEngineType OfflineEngineType { get; set; }

        [DefaultValue(false)]
        public bool OfflineNtfsEncryption { get; set; }

        /// <summary>
        /// Clear view of OfflineSafePassword as a SecureString. It uses only the Key() layer and
        /// never the master key, so ApplicationPasswordEncrypt doesn't change its stored form.
        /// Empty stored text gives an empty SecureString, not null.
        /// </summary>
        [XmlIgnore]
        public SecureString OfflinePassword {
            get {
                if (String.IsNullOrEmpty(this.OfflineSafePassword))
                {
                    return StringUtils.ToSecureString(String.Empty);
                }

                return StringUtils.ToSecureString(UnsafeEncryptionManager.Deobfuscate(this.OfflineSafePassword, Key()));
            }
            set {
                // When the converted text is empty, the stored value is cleared instead of
                // encoding an empty string.
                if (String.IsNullOrEmpty(StringUtils.FromSecureString(value)))
                {
                    this.OfflineSafePassword = String.Empty;
                    return;
                }

                this.OfflineSafePassword = UnsafeEncryptionManager.Obfuscate(StringUtils.FromSecureString(value), Key());
            }
        }

        /// <summary>
        /// The serialized form of OfflinePassword, encoded with Key() only.
        /// </summary>
        [DefaultValue("")]
        public string OfflineSafePassword { get; set; }

        [DefaultValue(OfflineSecurity.NTFSPermission)]
        public OfflineSecurity OfflineSecurity { get; set; }

        [DefaultValue(10000)]
        public int OpenedConnectionAutoRefreshInterval { get; set; }

        [DefaultValue(true)]
        public bool OpenSessionShortcutSilent { get; set; }

        /// <summary>
        /// No constructor value, so it starts null and is written only once something assigns it.
        /// </summary>
        [DefaultValue("")]
        public string OptionMigrationVersion { get; set; }

        /// <summary>
        /// Returns the live list. The setter replaces the reference rather than refilling it; a
        /// null assigned here would make ShouldSerializePasswordConfigurationTemplates throw when
        /// it reads Count.
        /// </summary>
        public List<PasswordConfiguration> PasswordConfigurationTemplates {
            get
            {
                return this.passwordConfigurationTemplates;
            }
            set
            {
                this.passwordConfigurationTemplates = value;
            }
        }

        /// <summary>
        /// Plain wrapper over passwordGenerator. It has no ShouldSerialize method, so it is written
        /// whenever it is non-null.
        /// </summary>
        public PasswordConfiguration PasswordGenerator {
            get
            {
                return this.passwordGenerator;
            }
            set
            {
                this.passwordGenerator = value;
            }
        }

        [DefaultValue(PasswordManagerProFilterMode.AllPassword)]
        public PasswordManagerProFilterMode PasswordManagerProFilterMode { get; set; }

        [DefaultValue("")]
        public String PasswordVaultManagerInstallationPath { get; set; }

        [DefaultValue("")]
        public string PCAnywhereInstallationPath { get; set; }

        [DefaultValue("")]
        public string PCAnywherePath { get; set; }

        [DefaultValue(false)]
        public bool PersonalApplyFilter { get; set; }

        [DefaultValue(false)]
        public bool PingBeforeLoadFromInventory { get; set; }

        [DefaultValue(PingConnectionMethod.Default)]
        public PingConnectionMethod PingConnectionMethod { get; set; }

        [DefaultValue(PingConnectionMode.None)]
        public PingConnectionMode PingConnectionMode { get; set; }

        [DefaultValue(false)]
        public bool PingContinuousUndocked { get; set; }

        [DefaultValue(500)]
        public int PingContinuousWaitTime { get; set; }

        [DefaultValue(100)]
        public int PingTimeout { get; set; }

        [DefaultValue(true)]
        public bool PlayListConfirmationAtStartup { get; set; }

        [DefaultValue(false)]
        public bool PlayListDisableCountWarningOnOpen { get; set; }

        [DefaultValue(true)]
        public bool PortGeneratorBoundaries { get; set; }

        [DefaultValue(1024)]
        public int PortGeneratorFromValue { get; set; }

        [DefaultValue(false)]
        public bool PortGeneratorIncludePortsUsedInSessions { get; set; }

        [DefaultValue(false)]
        public bool PortGeneratorIncludeRegisteredPorts { get; set; }

        [DefaultValue(false)]
        public bool PortGeneratorIncludeWellKnownPorts { get; set; }

        [DefaultValue(65535)]
        public int PortGeneratorToValue { get; set; }

        [DefaultValue(5)]
        public int PortScanTimeout { get; set; }

        [DefaultValue(192)]
        public int PowerShellBufferSizeCols { get; set; }

        [DefaultValue(4000)]
        public int PowerShellBufferSizeRows { get; set; }

        [DefaultValue(PowerShellExecutionMode.RemoteSigned)]
        public PowerShellExecutionMode PowerShellExecutionMode { get; set; }

        [DefaultValue("")]
        public string PowerShellInstallationPath { get; set; }

        [DefaultValue(PowerShellMode.Normal)]
        public PowerShellMode PowerShellMode { get; set; }

        [DefaultValue(192)]
        public int PowerShellWindowSizeCols { get; set; }

        [DefaultValue(84)]
        public int PowerShellWindowSizeRows { get; set; }

        [DefaultValue(1)]
        public int ProfilerLevel { get; set; }

        [DefaultValue(true)]
        public bool ProfilerShowByThread { get; set; }

        [DefaultValue(false)]
        public bool PromptDataSourceOnStartUp { get; set; }

        [DefaultValue(true)]
        public bool PromptForCredentialsOnEmptyPrivateVaultSearchResult { get; set; }

        [DefaultValue(true)]
        public bool SearchForSimilarCredentialsOnEmptyPrivateVaultSearchResult { get; set; }

        [DefaultValue(false)]
        public bool PromptForOfflineAccess { get; set; }

        [DefaultValue("")]
        public string PSExecInstallationPath { get; set; }

        [DefaultValue("")]
        public String PuttyInstallationPath { get; set; }

        [XmlIgnore]
        public SortableBindingList<string> QuickConnect => this.quickConnect;

        /// <summary>
        /// Same blank-dropping copy as FilterArray, applied to the quick connect history.
        /// </summary>
        public string[] QuickConnectArray {
            get {
                var l = new List<String>();
                foreach (String s in this.QuickConnect)
                {
                    if (!String.IsNullOrEmpty(StringUtils.NullToEmpty(s).Trim()))
                    {
                        l.Add(s);
                    }
                }

                return l.ToArray();
            }
            set {
                this.QuickConnect.Clear();
                if (value == null)
                {
                    return;
                }

                foreach (String s in value)
                {
                    this.QuickConnect.Add(s);
                }
            }
        }

        [DefaultValue(10)]
        public int QuickConnectMaxItem { get; set; }

        [DefaultValue("Quick connect - ")]
        public string QuickConnectPrefix { get; set; }

        [DefaultValue(true)]
        public bool QuickConnectSorted { get; set; }

        [DefaultValue("RDP")]
        public string QuickConnectType { get; set; }

        [DefaultValue("")]
        public string RadminInstallationPath { get; set; }

        [DefaultValue("")]
        public string RDClientAdditionalParameters { get; set; }

        [DefaultValue("")]
        public string RDClientInstallationPath { get; set; }

        [DefaultValue(false)]
        public bool RDMOAutomaticSignIn { get; set; }

        /// <summary>
        /// The getter substitutes the built-in address for null or empty, so assigning empty resets
        /// the setting. That address also equals the DefaultValue, so XmlSerializer then writes
        /// nothing.
        /// </summary>
        [DefaultValue("https://cloud.vendor.example")]
        public string RDMOUrl {
            get {
                if (String.IsNullOrEmpty(this.m_rdmoUrl))
                {
                    return "https://cloud.vendor.example";
                }

                return this.m_rdmoUrl;
            }
            set => this.m_rdmoUrl = value;
        }

        [DefaultValue("")]
        public string RDMOUserName { get; set; }

        [DefaultValue(ApplicationIntegrationMode.Auto)]
        public ApplicationIntegrationMode RDPApplicationIntegrationMode { get; set; }

        [DefaultValue("")]
        public string RDPApplicationPathOverride { get; set; }

        [DefaultValue(0)]
        public int RDPCustomHeight { get; set; }

        [DefaultValue(0)]
        public int RDPCustomWidth { get; set; }

        [DefaultValue(false)]
        public bool RDPDisableExternalSessionPasswordAutoFill { get; set; }

        [DefaultValue(false)]
        public bool RDPDisableRunDialogCheck { get; set; }

        [DefaultValue(ConnectionDisplayMode.OpenInTab)]
        public ConnectionDisplayMode RDPDisplayMode { get; set; }

        [DefaultValue(DisplayMonitor.Best)]
        public DisplayMonitor RDPDisplayMonitor { get; set; }

        [DefaultValue(ScreenSize.Fit)]
        public ScreenSize RDPDisplaySize { get; set; }

        [DefaultValue(false)]
        public bool RDPEnableExternalSessionCertificateValidation { get; set; }

        [DefaultValue("")]
        public string RDPKeyboardLayout { get; set; }

        [DefaultValue(DefaultBoolean.Default)]
        public DefaultBoolean RDPLoadAddOnsMode { get; set; }

        [DefaultValue(false)]
        public bool RDPLogOffDisableOnMultipleSelection { get; set; }

        [DefaultValue(RDPLogOffMacroType.VirtualChannelOrFocus)]
        public RDPLogOffMacroType RDPLogOffMacroType { get; set; }

        [DefaultValue(RDPLogOffMethod.PreferMacro)]
        public RDPLogOffMethod RDPLogOffMethod { get; set; }

        [DefaultValue(false)]
        public bool RDPLogOffWhenDisconnecting { get; set; }

        [DefaultValue(false)]
        public bool RDPOpenPromptCredentialHandleByHost { get; set; }

        [DefaultValue(ReconnectMode.Never)]
        public ReconnectMode RDPReconnectMode { get; set; }

        [DefaultValue(true)]
        public bool RDPReconnectOnWorkAreaMonitorChange { get; set; }

        [DefaultValue(RDPScreenSizingMode.NewSchoolLockBestArea)]
        public RDPScreenSizingMode RDPScreenSizingMode { get; set; }

        [DefaultValue(DefaultBoolean.Default)]
        public DefaultBoolean RDPSendInputAsUnicode { get; set; }

        [DefaultValue(RDPVersion.LastVersion)]
        public RDPVersion RDPVersion { get; set; }

        [DefaultValue(false)]
        public bool ReconnectOnDoubleClick { get; set; }

        [DefaultValue(false)]
        public bool RedirectCrmToStaging { get; set; }

        [DefaultValue(false)]
        public bool RedirectStoreToStaging { get; set; }

        [DefaultValue(true)]
        public bool RefreshBeforeEdit { get; set; }

        [DefaultValue("")]
        public String RegistrationEmail { get; set; }

        [DefaultValue("")]
        public String RegistrationName { get; set; }

        [DefaultValue("")]
        public String RegistrationSerial { get; set; }

        [DefaultValue("")]
        public string RemoteAssistanceInstallationPath { get; set; }

        [DefaultValue(DateFilter.Last24H)]
        public DateFilter RemoteEventDateFilter { get; set; }

        [DefaultValue(RemoteEventLog.Application)]
        public RemoteEventLog RemoteEventLog { get; set; }

        [DefaultValue(RemoteEventType.Default)]
        public RemoteEventType RemoteEventType { get; set; }

        [DefaultValue("")]
        public string RemoteToolsCustomProxyServerHost { get; set; }

        [DefaultValue(8999)]
        public int RemoteToolsCustomProxyServerPort { get; set; }

        [DefaultValue(RemoteCommandMode.HttpBrowserLinker)]
        public RemoteCommandMode RemoteToolsMode { get; set; }

        [DefaultValue(true)]
        public bool ReOpenLastDatasource { get; set; }

        /// <summary>
        /// Copies the report list in and out; null input clears it.
        /// </summary>
        public OptionReport[] ReportsArray {
            get => this.reports.ToArray();
            set {
                this.reports.Clear();
                if (value == null)
                {
                    return;
                }

                this.reports.AddRange(value);
            }
        }

        [DefaultValue(RepositoryLocation.UseRepository)]
        public RepositoryLocation RepositoryLocation { get; set; }

        [DefaultValue(true)]
        public bool ResetFilterSettings { get; set; }

        [DefaultValue(true)]
        public bool ResetFormsPlacement { get; set; }

        [DefaultValue(true)]
        public bool ResetNavigationPaneLayout { get; set; }

        [DefaultValue(true)]
        public bool ResetQuickAccessToolBarLayout { get; set; }

        [DefaultValue(true)]
        public bool ResetTreeColumns { get; set; }

        [DefaultValue(true)]
        public bool ResetWindowsLayout { get; set; }

        [DefaultValue(true)]
        public bool ResolvePMProURLIntoIPAddress { get; set; }

        [DefaultValue(true)]
        public bool RibbonExpanded { get; set; }

        [DefaultValue("")]
        public string RoboFormDevideId { get; set; }

        [DefaultValue("")]
        public string SafariInstallationPath { get; set; }

        /// <summary>
        /// The encoded form of LocalLicenseToken, with the Key() layer only. Writing it directly
        /// does not raise LocalLicenseTokenValueChanged.
        /// </summary>
        [DefaultValue("")]
        public String SafeLocalLicenseToken { get; set; }
        
        /// <summary>
        /// The getter leaves null filters out. The setter refills the same list through the field,
        /// and null input clears it.
        /// </summary>
        public LogFilter[] SavedLogFilterArray {
            get {
                var l = new List<LogFilter>();
                foreach (LogFilter f in this.SavedLogFilterList)
                {
                    if (f != null)
                    {
                        l.Add(f);
                    }
                }

                return l.ToArray();
            }
            set {
                this.savedLogFilterList.Clear();
                if (value == null)
                {
                    return;
                }

                foreach (LogFilter f in value)
                {
                    this.savedLogFilterList.Add(f);
                }
            }
        }

        [XmlIgnore]
        public List<LogFilter> SavedLogFilterList => this.savedLogFilterList;

        /// <summary>
        /// The getter leaves null entries out. Null input to the setter returns at once, leaving
        /// the list as it was.
        /// </summary>
        public SearchItemParameters[] SavedSearchItemParametersArray {
            get {
                var l = new List<SearchItemParameters>();
                foreach (SearchItemParameters f in this.savedSearchItemParameters)
                {
                    if (f != null)
                    {
                        l.Add(f);
                    }
                }

                return l.ToArray();
            }
            set {
                if (value == null)
                {
                    return;
                }

                foreach (SearchItemParameters f in value)
                {
                    this.savedSearchItemParameters.Add(f);
                }
            }
        }

        [XmlIgnore]
        public List<SearchItemParameters> SavedSearchItemParametersList => this.savedSearchItemParameters;

        [DefaultValue(true)]
        public bool SaveViewPasswordMaskPasswordState { get; set; } = true;
        
        [DefaultValue(false)]
        public bool ScreenConnectCloseWithKillProcess { get; set; }

        [DefaultValue(ScreenConnectVersion.Version4)]
        public ScreenConnectVersion ScreenConnectVersion { get; set; }

        [DefaultValue(94)]
        public int ScreenshotJpegQuality { get; set; }

        [DefaultValue(SecretServerVersion.SS10)]
        public SecretServerVersion SecretServerVersion { get; set; }

        [DefaultValue(false)]
        public bool SecureNoteRenderHtmlInPlaintext { get; set; }

        [DefaultValue(ConnectionCategory.Connection)]
        public ConnectionCategory SelectedNewEntryConnectionCategory { get; set; }

        [DefaultValue("")]
        public string SelectedNewEntryItem { get; set; }

        /// <summary>
        /// Has no DefaultValue attribute. ShouldSerializeSelectedNewEntryNode plays that role
        /// instead by leaving the value Url out.
        /// </summary>
        public ItemTypeEnum SelectedNewEntryNode { get; set; }

        [DefaultValue(WebBrowserApplication.EmbeddedIE)]
        public WebBrowserApplication ServerRemoteManagementWebBrowserApplication { get; set; }

        [DefaultValue(true)]
        public bool ServerRemoteManagementWebBrowserEmbedded { get; set; }

        [DefaultValue(0)]
        public int ServicesSearchTimeout { get; set; }

        [DefaultValue(false)]
        public bool SessionPanelRightAligned { get; set; }

        [DefaultValue(SessionRecordingVisualIndicatorMode.None)]
        public SessionRecordingVisualIndicatorMode SessionRecordingVisualIndicatorMode { get; set; }

        /// <summary>
        /// Stores only overrides that differ from the built-in visibility. An entry is dropped when
        /// its ID is empty, or when it is Visible and SessionToolManager.GetDefaultVisibility
        /// reports Default for its id. For a hidden entry the value compared with Default is
        /// Hidden. For example, a visible tool whose default visibility is Default is not kept.
        /// Null or empty input clears the list.
        /// </summary>
        public OptionSessionTool[] SessionTools {
            get => this.sessionTools.ToArray();
            set {
                this.sessionTools.Clear();
                if (value.IsNullOrEmpty())
                {
                    return;
                }

                foreach (var ost in value)
                {
                    if (String.IsNullOrEmpty(ost.ID) || (ost.Visible ? SessionToolManager.GetDefaultVisibility(ost.ID) : MacroScriptToolVisibility.Hidden) == MacroScriptToolVisibility.Default)
                    {
                        continue;
                    }

                    this.sessionTools.Add(ost);
                }
            }
        }

        [DefaultValue(true)]
        public bool ShareUsageData { get; set; }

        public ShortcutDefinition[] ShortcutDefinitions {
            get => this.shortcutDefinitions.ToArray();
            set {
                this.shortcutDefinitions.Clear();
                if (value.IsNullOrEmpty())
                {
                    return;
                }

                this.shortcutDefinitions.AddRange(value);
            }
        }

        [DefaultValue(ShortcutOverlayMode.None)]
        public ShortcutOverlayMode ShortcutOverlayMode { get; set; }

        [DefaultValue(false)]
        public bool ShowAdvancedPVMEntry { get; set; }

        /// <summary>
        /// True only when DebugLevel equals exactly 10. It compares the whole number rather than a
        /// bit, so a DebugLevel of 11 gives false. Being read-only, it is not serialized.
        /// </summary>
        public Boolean ShowCommandLineParams { get { return this.DebugLevel == 10; } }

        [DefaultValue(false)]
        public bool ShowContactSubConnections { get; set; }

        [DefaultValue(true)]
        public bool ShowCredentialInTrayIcon { get; set; }

        [DefaultValue(false)]
        public bool ShowCredentialSubConnections { get; set; }

        [DefaultValue(true)]
        public bool ShowDashboardSectionPane { get; set; }

        [DefaultValue(true)]
        public bool ShowDataSourceNameInTreeView { get; set; }

        [DefaultValue(false)]
        public bool ShowDeprecatedDataSource { get; set; }

        [DefaultValue(false)]
        public bool ShowDeprecatedEntry { get; set; }

        [DefaultValue(true)]
        public bool ShowFavoriteInConnectionList { get; set; }

        [DefaultValue(true)]
        public bool ShowFilterDialogOnDoubleClick { get; set; }

        [DefaultValue(true)]
        public bool ShowFooterSectionPane { get; set; }

        [DefaultValue(false)]
        public bool ShowGroupInTabTitle { get; set; }

        [DefaultValue(true)]
        public bool ShowHeaderSectionPane { get; set; }

        [DefaultValue(true)]
        public bool ShowImageInTabPage { get; set; }

        [DefaultValue(false)]
        public bool ShowLiveSession { get; set; }

        [DefaultValue(false)]
        public bool ShowOnlyFavoriteInTrayIcon { get; set; }

        [DefaultValue(false)]
        public bool ShowPingTimeStamps { get; set; }

        [DefaultValue(false)]
        public bool ShowRootLines { get; set; }

        [DefaultValue(true)]
        public bool ShowSessionSectionPane { get; set; }

        [DefaultValue(true)]
        public bool ShowSplashscreen { get; set; }

        [DefaultValue(true)]
        public bool ShowStatusBar { get; set; }

        [DefaultValue(true)]
        public bool ShowSubTemplateInAddEntry { get; set; }

        [DefaultValue(false)]
        public bool ShowSyncSubConnections { get; set; }

        [DefaultValue(true)]
        public bool ShowTabbedGroupSectionBar { get; set; }

        [DefaultValue(true)]
        public bool ShowTabbedGroupSectionPane { get; set; }

        [DefaultValue(true)]
        public bool ShowTabbedSectionPane { get; set; }

        [DefaultValue(false)]
        public bool ShowTabTitleGroupInApplicationBar { get; set; }

        [DefaultValue(true)]
        public bool ShowTabTitleInApplicationBar { get; set; }

        [DefaultValue(false)]
        public bool ShowTabsOnUndockedWindows { get; set; }

        [DefaultValue(true)]
        public bool ShowTopSectionPane { get; set; }

        [DefaultValue(false)]
        public bool ShowTreeViewGroupLast { get; set; }

        [DefaultValue(false)]
        public bool ShowTreeViewLines { get; set; }

        [DefaultValue(true)]
        public bool ShowWelcomePage { get; set; }

        [DefaultValue("")]
        public string SkypeInstallationPath { get; set; }

        [DefaultValue("")]
        public string SNMPInstallationPath { get; set; }

        [DefaultValue("")]
        public string SonicVPNClientInstallationPath { get; set; }

        [DefaultValue(0)]
        public int SplitterDistance { get; set; }

        [DefaultValue(SSHEngine.ChilknoxCLI)]
        public SSHEngine SSHEngine { get; set; }

        [DefaultValue("#555555")]
        public string SSHTerminalColorBrightBlack { get; set; }

        [DefaultValue("#ADAAFF")]
        public string SSHTerminalColorBrightBlue { get; set; }

        [DefaultValue("#AFFFFF")]
        public string SSHTerminalColorBrightCyan { get; set; }

        [DefaultValue("#4DFF44")]
        public string SSHTerminalColorBrightGreen { get; set; }

        [DefaultValue("#FC2BFF")]
        public string SSHTerminalColorBrightMagenta { get; set; }

        [DefaultValue("#FC3B44")]
        public string SSHTerminalColorBrightRed { get; set; }

        [DefaultValue("#FFFFFF")]
        public string SSHTerminalColorBrightWhite { get; set; }

        [DefaultValue("#FFFFAD")]
        public string SSHTerminalColorBrightYellow { get; set; }

        [DefaultValue("#FFFFFF")]
        public string SSHTerminalColorCursorBackground { get; set; }

        [DefaultValue("#000000")]
        public string SSHTerminalColorCursorForeground { get; set; }

        [DefaultValue("#000000")]
        public string SSHTerminalColorDefaultBackground { get; set; }

        [DefaultValue("#FFFFFF")]
        public string SSHTerminalColorDefaultForeground { get; set; }

        [DefaultValue("#000000")]
        public string SSHTerminalColorNormalBlack { get; set; }

        [DefaultValue("#0000AD")]
        public string SSHTerminalColorNormalBlue { get; set; }

        [DefaultValue("#16AFAD")]
        public string SSHTerminalColorNormalCyan { get; set; }

        [DefaultValue("#00FF00")]
        public string SSHTerminalColorNormalGreen { get; set; }

        [DefaultValue("#AA00AD")]
        public string SSHTerminalColorNormalMagenta { get; set; }

        [DefaultValue("#FF0000")]
        public string SSHTerminalColorNormalRed { get; set; }

        [DefaultValue("#ADADAD")]
        public string SSHTerminalColorNormalWhite { get; set; }

        [DefaultValue("#ADB006")]
        public string SSHTerminalColorNormalYellow { get; set; }

        [DefaultValue("")]
        public string StandardRegistrationDate { get; set; }

        [DefaultValue("")]
        public string StandardRegistrationEmail { get; set; }

        [DefaultValue("")]
        public string StandardRegistrationTag { get; set; }

        [DefaultValue(false)]
        public bool StartKeyAgentOnApplicationStart { get; set; }

        /// <summary>
        /// View over StartupFormState. Reading gives true only for Minimized. Setting true switches
        /// the state to Minimized, while setting false changes nothing, so any other state survives
        /// a false assignment.
        /// </summary>
        [DefaultValue(false)]
        public bool StartMinimized {
            get => this.StartupFormState == StartupFormState.Minimized;
            set {
                if (value)
                {
                    this.StartupFormState = StartupFormState.Minimized;
                }
            }
        }

        [DefaultValue(0)]
        public int StartupDelay { get; set; }

        [DefaultValue(StartupFormState.Default)]
        public StartupFormState StartupFormState { get; set; }

        [DefaultValue(StartupOnlineState.Default)]
        public StartupOnlineState StartupOnlineState { get; set; }

        /// <summary>
        /// No DefaultValue and no constructor value, so it keeps its type's default until assigned,
        /// and it is written whenever XmlSerializer has a value for it.
        /// </summary>
        public WindowUIStyle Style { get; set; }

        [DefaultValue(10)]
        public int SynchronizerAutomaticRefreshTimer { get; set; }

        [DefaultValue(true)]
        public bool SynchronizerEnableExecution { get; set; }

        [DefaultValue(false)]
        public bool SynchronizerForceAutomaticRefresh { get; set; }

        [DefaultValue(UIElementVisibility.Default)]
        public UIElementVisibility TaskbarVisibility { get; set; }

        [DefaultValue("")]
        public String TeamViewerInstallationPath { get; set; }

        [DefaultValue(true)]
        public bool TeamViewerIsIDAutoFormated { get; set; }

        /// <summary>
        /// Clear view over TeamViewerManagerSafeDatabaseInfo, with the Key() layer only. It is
        /// XmlIgnore, so only the encoded form is written. Empty maps to empty in both directions
        /// without calling the encoder.
        /// </summary>
        [XmlIgnore]
        public string TeamViewerManagerDatabaseInfo {
            get {
                if (String.IsNullOrEmpty(this.TeamViewerManagerSafeDatabaseInfo))
                {
                    return string.Empty;
                }

                return UnsafeEncryptionManager.Deobfuscate(this.TeamViewerManagerSafeDatabaseInfo, Key());
            }
            set {
                if (String.IsNullOrEmpty(value))
                {
                    this.TeamViewerManagerSafeDatabaseInfo = string.Empty;
                    return;
                }

                this.TeamViewerManagerSafeDatabaseInfo = UnsafeEncryptionManager.Obfuscate(value, Key());
            }
        }

        [DefaultValue(TeamViewerManagerDatabaseType.MsSQL)]
        public TeamViewerManagerDatabaseType TeamViewerManagerDatabaseType { get; set; }

        [DefaultValue(false)]
        public bool TeamViewerManagerIgnoreExistingSession { get; set; }

        /// <summary>
        /// The encoded form of TeamViewerManagerDatabaseInfo. It decodes only with the same Key()
        /// it was written with.
        /// </summary>
        [DefaultValue("")]
        public string TeamViewerManagerSafeDatabaseInfo { get; set; }

        /// <summary>
        /// The getter copies through the Templates property and the setter works on the field; both
        /// reach the same bound list. The setter has no null guard.
        /// </summary>
        public Connection[] TemplateArray {
            get => this.Templates.ToArray();
            set {
                this.templates.Clear();
                this.templates.AddRange(value);
            }
        }

        [XmlIgnore]
        public SortableBindingList<Connection> Templates => this.templates;

        public TerminalOption Terminal { get; set; }

        [DefaultValue(TelnetColors.Black)]
        public TelnetColors TerminalColorBackground { get; set; }

        [DefaultValue(TelnetColors.LightGrey)]
        public TelnetColors TerminalColorBold { get; set; }

        [DefaultValue("Black")]
        public string TerminalColorCustomBackground { get; set; }

        [DefaultValue("LightGrey")]
        public string TerminalColorCustomBold { get; set; }

        [DefaultValue("LightGrey")]
        public string TerminalColorCustomDoubleUnderline { get; set; }

        [DefaultValue("LightGrey")]
        public string TerminalColorCustomForeground { get; set; }

        [DefaultValue("LightGrey")]
        public string TerminalColorCustomSingleUnderline { get; set; }

        [DefaultValue(TelnetColors.LightGrey)]
        public TelnetColors TerminalColorDoubleUnderline { get; set; }

        [DefaultValue(TelnetColors.LightGrey)]
        public TelnetColors TerminalColorForeground { get; set; }

        [DefaultValue(TelnetColorScheme.Default)]
        public TelnetColorScheme TerminalColorScheme { get; set; }

        [DefaultValue(TelnetColors.LightGrey)]
        public TelnetColors TerminalColorSingleUnderline { get; set; }

        [DefaultValue(TerminalCopyMode.RightClick)]
        public TerminalCopyMode TerminalCopyMode { get; set; }

        [DefaultValue("IBM437")]
        public string TerminalEncoding { get; set; }

        [DefaultValue("")]
        public string TerminalFont { get; set; }

        [DefaultValue(false)]
        public bool TerminalFontEnableExtraWidth { get; set; }

        [DefaultValue(12)]
        public int TerminalFontSize { get; set; }

        [DefaultValue(WindowsUITheme.System)]
        public WindowsUITheme Theme {
            get;
            set;
        }

        [DefaultValue("")]
        public string TightVNCInstallationPath { get; set; }

        /// <summary>
        /// Set in the constructor and has no DefaultValue, so it is written whenever it is
        /// non-null.
        /// </summary>
        public TodoFilterOption TodoFilterOption { get; set; }

        [DefaultValue(false)]
        public bool TodoGlobalAutoRefreshChecked { get; set; }

        // always in seconds
        [DefaultValue(60)]
        public int TodoRefreshDelay { get; set; }

        /// <summary>
        /// Not backed by this instance. The getter packs RegistrationManager's static Serial and
        /// LicenseDatasourceID into a SerialToken encoded with Key(), and the setter decodes a
        /// token and writes both values back into RegistrationManager. Loading an options file
        /// therefore changes global registration state; empty input leaves that state unchanged.
        /// </summary>
        [DefaultValue("")]
        public string Token {
            get => UnsafeEncryptionManager.Obfuscate(SerializationManager.SaveObjectToString(new SerialToken { Serial = RegistrationManager.Serial, DataSourceID = RegistrationManager.LicenseDatasourceID }), Key());
            set {
                if (String.IsNullOrEmpty(value))
                {
                    return;
                }

                // Any failure while decoding or loading the token happens before
                // RegistrationManager is touched, so neither value is changed half-way.
                value = UnsafeEncryptionManager.Deobfuscate(value, Key());
                var license = SerializationManager.LoadObjectFromString<SerialToken>(value, true);
                RegistrationManager.Serial = license.Serial;

                RegistrationManager.LicenseDatasourceID = license.DataSourceID;
            }
        }

        [DefaultValue(false)]
        public bool TrayiconIncludeAdhocRDP { get; set; }

        [DefaultValue(true)]
        public bool TrayiconIncludeDataSources { get; set; }

        [DefaultValue(true)]
        public bool TrayiconIncludeExternalTools { get; set; }

        [DefaultValue(true)]
        public bool TrayiconIncludeFilter { get; set; }

        [DefaultValue(true)]
        public bool TrayiconIncludeMaximize { get; set; }

        [DefaultValue(true)]
        public bool TrayiconIncludeMRU { get; set; }

        [DefaultValue(true)]
        public bool TrayiconIncludeOpenedSessions { get; set; }

        [DefaultValue(true)]
        public bool TrayiconIncludePlayList { get; set; }

        [DefaultValue(true)]
        public bool TrayiconIncludeQuickConnect { get; set; }

        [DefaultValue(true)]
        public bool TrayiconIncludeRestore { get; set; }

        [DefaultValue(true)]
        public bool TrayiconIncludeSessions { get; set; }

        [DefaultValue(true)]
        public bool TrayiconIncludeVaults { get; set; }

        [DefaultValue(UIElementVisibility.Default)]
        public UIElementVisibility TrayiconVisibility { get; set; }

        [DefaultValue(true)]
        public bool TreeViewFullRowSelect { get; set; }

        [DefaultValue(false)]
        public bool TreeViewHideExpiredEntries { get; set; }

        [DefaultValue(20)] //20px
        public int TreeViewItemHeight { get; set; }

        [DefaultValue(0)] // 0px
        public int TreeViewItemIndent { get; set; }

        [DefaultValue("")]
        public String TrueKeyDeviceID { get; set; }

        [DefaultValue("")]
        public String TrueKeyDeviceToken { get; set; }

        [DefaultValue("")]
        public string TSXClientInstallationPath { get; set; }

        /// <summary>
        /// The three plain two-factor secrets are kept in memory only. Their ShouldSerialize
        /// methods return false, so each one reaches the file only through its Encrypted
        /// counterpart.
        /// </summary>
        [DefaultValue("")]
        public String TwoFactorDuo { get; set; }

        [DefaultValue("")]
        public String TwoFactorGoogleAuthenticator { get; set; }

        [DefaultValue("")]
        public String TwoFactorYubiKey { get; set; }

        /// <summary>
        /// Set in the constructor. ShouldSerializeUILayoutOption writes it only when IsDefault
        /// reports false.
        /// </summary>
        public OptionUILayout UILayoutOption { get; set; }

        [DefaultValue("")]
        public string UltraVNCInstallationPath { get; set; }

        [DefaultValue("http://vendor.example/products.htm")]
        public string UpdateRepositoryUri { get; set; }

        [DefaultValue(false)]
        public bool UseBasicUI { get; set; }

        [DefaultValue(true)]
        public bool UseBoldFontInTreeView { get; set; }

        [DefaultValue(false)]
        public bool UseClassicDashboard { get; set; }

        [DefaultValue(false)]
        public bool UseClassicDashboardOverview { get; set; }

        [DefaultValue(false)]
        public bool UseClassicTrayIcon { get; set; }

        [DefaultValue(true)]
        public bool UseConnectionColorInTabText { get; set; }

        [DefaultValue(true)]
        public bool UseConnectionLoaderManager { get; set; }

        [DefaultValue(false)]
        public bool UseCurrentDirectoryForFavoriteFolderList { get; set; }

        [DefaultValue(false)]
        public bool UseCurrentDirectoryForMruList { get; set; }

        [DefaultValue(false)]
        public bool UseCurrentDirectoryForOffline { get; set; }

        [DefaultValue(false)]
        public bool UseCurrentDirectoryForPlayList { get; set; }

        [DefaultValue(true)]
        public bool UseDefaultRegistration { get; set; }

        [DefaultValue(false)]
        public bool UseDefaultSort { get; set; }

        [DefaultValue(true)]
        public bool UseDirectXRenderingInVNC { get; set; }

        [DefaultValue(false)]
        public bool UseLegacyActiveDirectoryComputerLister { get; set; }

        [DefaultValue(false)]
        public bool UseLegacyFavorites { get; set; }

        [DefaultValue(false)]
        public bool UseLegacyKeepAlive { get; set; }

        [DefaultValue(false)]
        public bool UseLegacyLoginMethod { get; set; }

        [DefaultValue(false)]
        public bool UseOldEditContextMenu { get; set; }

        [DefaultValue(false)]
        public bool UseOldPuttyIntegration { get; set; }

        [DefaultValue(false)]
        public bool UseOldRibbon { get; set; }

        [DefaultValue(false)]
        public bool UseOldWebBrowserEngine { get; set; }

        [DefaultValue(true)]
        public bool UseOpenGLRenderingInVNC { get; set; }

        [DefaultValue(true)]
        public bool UsePuttyActiveX { get; set; }

        [DefaultValue(true)]
        public bool UseRDPGatewayGenericCredential { get; set; }

        [DefaultValue(true)]
        public bool UseRDPGenericCredential { get; set; }

        [XmlIgnore]
        public SortableBindingList<UserInfoTemplate> UserTemplates => this.userTemplates;

        /// <summary>
        /// The getter copies through UserTemplates and the setter refills the field's list. The
        /// setter has no null guard, so it expects an array, empty to clear.
        /// </summary>
        public UserInfoTemplate[] UserTemplatesArray {
            get => this.UserTemplates.ToArray();
            set {
                this.userTemplates.Clear();
                this.userTemplates.AddRange(value);
            }
        }

        [DefaultValue(false)]
        public bool UseSecretServerLegacyInterface { get; set; }

        [DefaultValue(true)]
        public bool UseSmartReconnectAction { get; set; }

        [DefaultValue(false)]
        public bool UseSmartReconnectFullscreen { get; set; }

        [DefaultValue(true)]
        public bool UseSQLConnection { get; set; }

        [DefaultValue(true)]
        public bool UseTempFolder { get; set; }

        [DefaultValue(false)]
        public bool UseTouchUI { get; set; }

        [DefaultValue(false)]
        public bool UseWebPageTitleAsMainTabText { get; set; }

        /// <summary>
        /// Copies the variables in and out; null input clears them.
        /// </summary>
        public OptionVariable[] VariablesArray {
            get => this.variables.ToArray();
            set {
                this.variables.Clear();
                if (value == null)
                {
                    return;
                }

                this.variables.AddRange(value);
            }
        }

        [DefaultValue(VideoRecorderFormat.AVI)]
        public VideoRecorderFormat VideoRecorderFormat { get; set; }

        [DefaultValue(10)]
        public int VideoRecorderFrameRate { get; set; }

        [DefaultValue(VideoRecorderFrameSize.ScreenSize)]
        public VideoRecorderFrameSize VideoRecorderFrameSize { get; set; }

        [DefaultValue(DisplayMonitor.Best)]
        public DisplayMonitor VideoRecorderMonitor { get; set; }

        [DefaultValue(true)]
        public bool VideoRecorderOpenFileLocation { get; set; }

        [DefaultValue(true)]
        public bool VideoRecorderShowCursor { get; set; }

        [DefaultValue(VideoRecorderSource.Both)]
        public VideoRecorderSource VideoRecorderSource { get; set; }

        [DefaultValue("")]
        public string VirtualBoxInstallationPath { get; set; }

        [DefaultValue(240)]
        public int VirtualMachineThumbnailHeight { get; set; }

        [DefaultValue(320)]
        public int VirtualMachineThumbnailWidth { get; set; }

        [DefaultValue("")]
        public string VirtualPCInstallationPath { get; set; }

        [DefaultValue("")]
        public string VMRCInstallationPath { get; set; }

        [DefaultValue("")]
        public string VMwareInfrastructureInstallationPath { get; set; }

        [DefaultValue("")]
        public string VMwarePlayerInstallationPath { get; set; }

        [DefaultValue(VMWareConsoleType.VMWareRemoteConsoleORVMRC)]
        public VMWareConsoleType VMWareRemoteConsoleMode { get; set; }

        [DefaultValue(false)]
        public bool VmWareUseLegacyPowerCli { get; set; }

        [DefaultValue("")]
        public string VMwareWorkstationInstallationPath { get; set; }

        [DefaultValue("")]
        public string VNCInstallationPath { get; set; }

        [DefaultValue("")]
        public string VNCPlusInstallationPath { get; set; }

        [DefaultValue(5)]
        public int VPNExistingSessionWaitTime { get; set; }

        [DefaultValue(0)]
        public int VPNOpenedDelay { get; set; }

        [DefaultValue(WaitProgressMode.Classic)]
        public WaitProgressMode WaitProgressMode { get; set; }

        [DefaultValue(true)]
        public bool WakeOnLanAutoCloseMessage { get; set; }

        [DefaultValue(10)]
        public int WakeOnLanAutoCloseMessageSeconds { get; set; }

        [DefaultValue("")]
        public string WakeOnLANBroadcastIPAddress { get; set; }

        [DefaultValue(7)]
        public int WakeOnLanPort { get; set; }

        [DefaultValue("")]
        public string WaykNowDefaultFriendlyName { get; set; }

        [DefaultValue("")]
        public string WaykNowLogFilter { get; set; }

        [DefaultValue(WaykLogLevel.Info)]
        public WaykLogLevel WaykNowLogLevel { get; set; }

        [DefaultValue("")]
        public string WaykNowLogPath { get; set; }

        [DefaultValue("")]
        public string WaykNowInstallationPath { get; set; }

        [DefaultValue(false)]
        public bool WebBrowserScriptErrorsSuppressed { get; set; }

        [DefaultValue(DefaultBoolean.Default)]
        public DefaultBoolean WebBrowserUseLegacyClick { get; set; }

        [DefaultValue("")]
        public string WindowsVirtualPCInstallationPath { get; set; }

        [DefaultValue("")]
        public string WinSCPInstallationPath { get; set; }

        [DefaultValue("")]
        public string XenCenterInstallationPath { get; set; }

        [DefaultValue("")]
        public String XLaunchInstallationPath { get; set; }

        /// <summary>
        /// Appends one record of the form id|Base64 key|friendly name|created|last used, with both
        /// dates set to the current local time as formatted by the current culture. It returns
        /// false for a blank id, a null or empty key, or an encryption failure. It doesn't look for
        /// an existing record with the same id; GetDwlKey later returns the first record whose id
        /// matches.
        /// </summary>
        public bool AddDwlKey(string id, byte[] mixKey, string friendlyName)
        {
            if (String.IsNullOrWhiteSpace(id) || mixKey.IsNullOrEmpty())
            {
                return false;
            }

            // Example: id 'k1', key bytes 1, 2, 3 and name 'disk' give 'k1|AQID|disk|<now>|<now>'
            // before encoding.
            var dataAndMetaData = String.Format("{0}|{1}|{2}|{3}|{4}", id, mixKey.EncodeToBase64String(), friendlyName, DateTime.Now, DateTime.Now);

            // The encoding mode follows ApplicationPasswordEncrypt and EncryptionInfo at the time
            // of the call, the same test that GetDwlKey, GetDwlData and RemoveDwlKey use when
            // reading.
            if (this.ApplicationPasswordEncrypt && this.EncryptionInfo != null)
            {
                try
                {
                    this.dwlKeys.Add(Cryptography.Managed.EncryptWithKeyAsBase64String(dataAndMetaData, UnsafeAdvancedEncryptionManager.Masterkey, CipherTextVersion.V1));
                }
                catch (Exception ex)
                {
                    LogManager.LogDebug(ex);
                    return false;
                }
            }
            else
            {
                this.dwlKeys.Add(StringUtils.EncodeBase64(Encoding.UTF8.GetBytes(dataAndMetaData)));
            }
            return true;
        }

        /// <summary>
        /// Replaces the token in every stored entry whose user matches case-insensitively, and
        /// appends a new entry only if none matched. Null or empty user or token does nothing.
        /// Entries that fail to decrypt are skipped and never count as a match.
        /// </summary>
        public void AddLucidRefreshToken(string user, string refreshtoken)
        {
            if (String.IsNullOrEmpty(user) || String.IsNullOrEmpty(refreshtoken))
            {
                return;
            }

            bool updated = false;
            for (int i = 0; i < this.lucidRefreshTokens.Count; i++)
            {
                try
                {
                    string decrypted;
                    if (this.ApplicationPasswordEncrypt && this.EncryptionInfo != null)
                    {
                        try
                        {
                            decrypted = Cryptography.Managed.DecryptWithKeyAsString(this.lucidRefreshTokens[i], UnsafeAdvancedEncryptionManager.Masterkey);
                        }
                        catch (Exception ex)
                        {
                            LogManager.LogDebug(ex);
                            continue;
                        }
                    }
                    else
                    {
                        decrypted = Encoding.UTF8.GetString(StringUtils.DecodeBase64(this.lucidRefreshTokens[i]));
                    }

                    // Only the part before the first '||' is compared. 'Alice||tok1' matches user
                    // 'alice', and the entry is rewritten as 'alice||<new token>' with the
                    // caller's casing.
                    if (decrypted.Split(new[] { "||" }, StringSplitOptions.None)[0].ToLowerInvariant() != user.ToLowerInvariant())
                    {
                        continue;
                    }

                    if (this.ApplicationPasswordEncrypt && this.EncryptionInfo != null)
                    {
                        try
                        {
                            this.lucidRefreshTokens[i] = Cryptography.Managed.EncryptWithKeyAsBase64String(user + "||" + refreshtoken, UnsafeAdvancedEncryptionManager.Masterkey, CipherTextVersion.V1);
                        }
                        catch (Exception ex)
                        {
                            LogManager.LogDebug(ex);
                        }
                    }
                    else
                    {
                        this.lucidRefreshTokens[i] = StringUtils.EncodeBase64(Encoding.UTF8.GetBytes(user + "||" + refreshtoken));   
                    }

                    // The loop doesn't break here, so duplicate entries for the same user are all
                    // rewritten.
                    updated = true;
                }
                catch (Exception ex)
                {
                    LogManager.LogDebug(ex);
                }
            }

            // Appending happens only when nothing matched. An encryption failure is logged, and
            // nothing is added.
            if (!updated)
            {
                if (this.ApplicationPasswordEncrypt && this.EncryptionInfo != null)
                {
                    try
                    {
                        this.lucidRefreshTokens.Add(Cryptography.Managed.EncryptWithKeyAsBase64String(user + "||" + refreshtoken, UnsafeAdvancedEncryptionManager.Masterkey, CipherTextVersion.V1));
                    }
                    catch (Exception ex)
                    {
                        LogManager.LogDebug(ex);
                    }
                }
                else
                {
                    this.lucidRefreshTokens.Add(StringUtils.EncodeBase64(Encoding.UTF8.GetBytes(user + "||" + refreshtoken)));   
                }
            }
        }

        /// <summary>
        /// Appends without the ID and visibility filter of the SessionTools setter and without
        /// checking for an entry with the same ID; FindSessionTool then returns the first one. Null
        /// input is ignored.
        /// </summary>
        public void AddSessionTool(OptionSessionTool sessionTool)
        {
            if (sessionTool == null)
                return;

            this.sessionTools.Add(sessionTool);
        }

        /// <summary>
        /// Clears the live list and calls PrivateConnectionManager.ClearDataSources in the same
        /// step. Both data source setters rely on this method to keep the two in step.
        /// </summary>
        public void DataSourceListClear()
        {
            this.DataSourceList.Clear();
            PrivateConnectionManager.ClearDataSources();
        }

        /// <summary>
        /// Linear scan that returns the first entry whose AddOnId equals the Guid, or null when
        /// there is none.
        /// </summary>
        public OptionGlobalAddOnSettings FindGlobalAddOnSettings(Guid addOnId)
        {
            foreach (var settings in this.addOnGlobalSettings)
            {
                if (settings.AddOnId == addOnId)
                {
                    return settings;
                }
            }
            return null;
        }

        /// <summary>
        /// Searches the array copy from SessionTools using ordinal, case-sensitive string equality
        /// and returns null when there is no match. The copy holds the same object references, so
        /// changes to the returned object affect the stored entry.
        /// </summary>
        public OptionSessionTool FindSessionTool(String id)
        {
            foreach (var ost in this.SessionTools)
            {
                if (ost.ID == id)
                {
                    return ost;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the full clear text of every decodable record, with the key still in Base64
        /// inside it. Records that fail to decrypt are skipped but kept. Records that decode to
        /// blank text are removed from dwlKeys. The loop walks a copy of the list so that removal
        /// doesn't disturb the enumeration.
        /// </summary>
        public string[] GetDwlData()
        {
            var keys = this.dwlKeys.ToArray();
            var datas = new List<string>();

            foreach (var k in keys)
            {
                string decryptedData;
                if (this.ApplicationPasswordEncrypt && this.EncryptionInfo != null)
                {
                    try
                    {
                        decryptedData = Cryptography.Managed.DecryptWithKeyAsUtf8String(k, UnsafeAdvancedEncryptionManager.Masterkey);
                    }
                    catch (Exception ex)
                    {
                        LogManager.LogDebug(ex);
                        continue; // decryption failure
                    }
                }
                else
                {
                    decryptedData = Encoding.UTF8.GetString(k.DecodeFromBase64());
                }

                if (!String.IsNullOrWhiteSpace(decryptedData))
                {
                    datas.Add(decryptedData);
                }
                else
                {
                    this.dwlKeys.Remove(k);
                }
            }

            return datas.ToArray();
        }

        /// <summary>
        /// Finds the first record whose id equals the argument exactly (ordinal, case-sensitive),
        /// rewrites its last-used field to now, and returns the decoded key bytes. A blank id or no
        /// match gives an empty array, never null. For example, the record 'k1|AQID|disk|d1|d2'
        /// with id 'k1' returns the bytes 1, 2, 3.
        /// </summary>
        public byte[] GetDwlKey(string id)
        {
            // Overwrites part 4 in place and re-encodes the record in the current mode. An
            // encryption failure returns empty, which the caller treats as leave the stored record
            // unchanged. A record with fewer than five parts throws on parts[4], and the loop's
            // handler catches that.
            string UpdateLastUsed(string[] parts)
            {
                parts[4] = DateTime.Now.ToString();

                string dataAndMetaData;
                if (this.ApplicationPasswordEncrypt && this.EncryptionInfo != null)
                {
                    try
                    {
                        dataAndMetaData = Cryptography.Managed.EncryptWithKeyAsBase64String(string.Join("|", parts), UnsafeAdvancedEncryptionManager.Masterkey, CipherTextVersion.V1);
                    }
                    catch (Exception ex)
                    {
                        LogManager.LogDebug(ex);
                        return string.Empty;
                    }
                }
                else
                {
                    dataAndMetaData = StringUtils.EncodeBase64(Encoding.UTF8.GetBytes(string.Join("|", parts)));
                }
                return dataAndMetaData;
            }

            String decryptedData;
            if (String.IsNullOrWhiteSpace(id))
            {
                return new byte[0];
            }

            for (var i = 0; i < this.dwlKeys.Count; i++)
            {
                try
                {
                    if (this.ApplicationPasswordEncrypt && this.EncryptionInfo != null)
                    {
                        try
                        {
                            decryptedData = Cryptography.Managed.DecryptWithKeyAsUtf8String(this.dwlKeys[i], UnsafeAdvancedEncryptionManager.Masterkey);
                        }
                        catch (Exception ex)
                        {
                            LogManager.LogDebug(ex);
                            continue; // decryption failure
                        }
                    }
                    else
                    {
                        decryptedData = Encoding.UTF8.GetString(this.dwlKeys[i].DecodeFromBase64());
                    }

                    var keyData = decryptedData.Split('|'); // id|key|filename|InitializedDate|LastUsed

                    // Ordinal comparison on the first field, so 'K1' does not match 'k1', unlike
                    // the user matching of the refresh-token methods.
                    if (keyData[0] != id)
                    {
                        continue;
                    }

                    // The key is returned even when the last-used update couldn't be stored.
                    String updatedDataAndMeta = UpdateLastUsed(keyData);
                    if (!String.IsNullOrWhiteSpace(updatedDataAndMeta))
                    {
                        this.dwlKeys[i] = updatedDataAndMeta;
                    }

                    var keyBytes = keyData[1].DecodeFromBase64();

                    return keyBytes;
                }
                catch (Exception ex)
                {
                    // Any other failure, such as a short record or bad Base64, is logged silently,
                    // and the search moves on to the next record.
                    LogManager.LogSilentError(ex);
                    continue;
                }
            }
            return new byte[0];
        }

        /// <summary>
        /// Returns the stored Data string, or null when the add-on has no entry; an entry whose
        /// Data is null also gives null.
        /// </summary>
        public String GetGlobalAddOnSettings(Guid addOnId)
        {
            var option = FindGlobalAddOnSettings(addOnId);
            if (option != null)
            {
                return option.Data;
            }

            return null;
        }

        /// <summary>
        /// Walks the list from the end, so RemoveAt in the catch doesn't skip the next entry.
        /// Returns the token of the last stored entry whose user matches case-insensitively, for
        /// example 'r1' for the entry 'bob||r1' and user 'BOB'. Entries that fail master-key
        /// decryption are skipped and kept. Any other exception removes that entry, including a
        /// matching entry that has no '||' part, which throws on index 1. Returns empty, not null,
        /// when nothing matches.
        /// </summary>
        public string GetLucidRefreshToken(string user)
        {
            if (String.IsNullOrEmpty(user))
            {
                return String.Empty;
            }

            for (int i = this.lucidRefreshTokens.Count - 1; i >= 0; i--)
            {
                try
                {
                    string decrypted;
                    if (this.ApplicationPasswordEncrypt && this.EncryptionInfo != null)
                    {
                        try
                        {
                            decrypted = Cryptography.Managed.DecryptWithKeyAsString(this.lucidRefreshTokens[i], UnsafeAdvancedEncryptionManager.Masterkey);
                        }
                        catch (Exception ex)
                        {
                            LogManager.LogDebug(ex);
                            continue;
                        }
                    }
                    else
                    {
                        decrypted = Encoding.UTF8.GetString(StringUtils.DecodeBase64(this.lucidRefreshTokens[i]));
                    }

                    var userrefreshtoken = decrypted.Split(new[] { "||" },StringSplitOptions.None);

                    if (userrefreshtoken[0].ToLowerInvariant() != user.ToLowerInvariant())
                    {
                        continue;
                    }

                    return userrefreshtoken[1];
                }
                catch (Exception ex)
                {
                    LogManager.LogDebug(ex);
                    this.lucidRefreshTokens.RemoveAt(i);
                    continue;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Delegates to BusinessHelper.GetProperty with this object as the root.
        /// </summary>
        public object GetProperty(string containerName, string propertyName)
        {
            return BusinessHelper.GetProperty(this, containerName, propertyName);
        }

        /// <summary>
        /// Maps the flat SSH colour properties onto TerminalColorList. The Normal colours fill the
        /// plain ANSI slots and the Bright ones the Bold slots; the cursor background and
        /// foreground become ColorCursorColor and ColorCursorText.
        /// </summary>
        public TerminalColorList GetSSHTerminalColorList()
        {
            return new TerminalColorList
            {
                ColorDefaultForeground = this.SSHTerminalColorDefaultForeground,
                ColorDefaultBackground = this.SSHTerminalColorDefaultBackground,
                ColorCursorText = this.SSHTerminalColorCursorForeground,
                ColorCursorColor = this.SSHTerminalColorCursorBackground,
                ColorANSIBlack = this.SSHTerminalColorNormalBlack,
                ColorANSIBlackBold = this.SSHTerminalColorBrightBlack,
                ColorANSIRed = this.SSHTerminalColorNormalRed,
                ColorANSIRedBold = this.SSHTerminalColorBrightRed,
                ColorANSIGreen = this.SSHTerminalColorNormalGreen,
                ColorANSIGreenBold = this.SSHTerminalColorBrightGreen,
                ColorANSIYellow = this.SSHTerminalColorNormalYellow,
                ColorANSIYellowBold = this.SSHTerminalColorBrightYellow,
                ColorANSIBlue = this.SSHTerminalColorNormalBlue,
                ColorANSIBlueBold = this.SSHTerminalColorBrightBlue,
                ColorANSIMagenta = this.SSHTerminalColorNormalMagenta,
                ColorANSIMagentaBold = this.SSHTerminalColorBrightMagenta,
                ColorANSICyan = this.SSHTerminalColorNormalCyan,
                ColorANSICyanBold = this.SSHTerminalColorBrightCyan,
                ColorANSIWhite = this.SSHTerminalColorNormalWhite,
                ColorANSIWhiteBold = this.SSHTerminalColorBrightWhite
            };
        }

        /// <summary>
        /// Treats DebugLevel as a bit mask and returns true when every bit of the level's integer
        /// value is set. For example, DebugLevel 6 with a level valued 2 gives 6 &amp; 2 = 2, true;
        /// with a level valued 1 it gives 6 &amp; 1 = 0, false. DebugLevel 0 always gives false,
        /// and a level valued 0 gives true for any non-zero DebugLevel.
        /// </summary>
        public bool IsDebugLevel(DebugLevel level)
        {
            if (this.DebugLevel == 0)
                return false;

            try
            {
                int n = (int)level;
                return ((this.DebugLevel & n) == n);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Exact, case-sensitive lookup in excludedTypes. A null id returns false unless a null
        /// entry was stored.
        /// </summary>
        public bool IsExludedType(String id)
        {
            return this.excludedTypes.IndexOf(id) > -1;
        }

        /// <summary>
        /// Same bit-mask test as IsDebugLevel, applied to ProfilerLevel, which the constructor sets
        /// to 1.
        /// </summary>
        public bool IsProfilerLevel(ProfilerLevel level)
        {
            if (this.ProfilerLevel == 0)
                return false;

            try
            {
                int n = (int)level;
                return ((this.ProfilerLevel & n) == n);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Moves the account password between encodings. A null oldMasterKey means the current
        /// value is read as Base64, and a null newMasterKey means it is rewritten as Base64. A
        /// blank result leaves the value as it was. Any exception is logged, and no assignment
        /// happens.
        /// </summary>
        public void RekeyDaldevelAccountApplicationPassword(byte[] oldMasterKey, byte[] newMasterKey)
        {
            try
            {
                string decryptedString;
                if (oldMasterKey != null)
                {
                    decryptedString = Cryptography.Managed.DecryptWithKeyAsString(this.DaldevelAccountApplicationPassword, oldMasterKey);
                }
                else
                {
                    decryptedString = Encoding.UTF8.GetString(StringUtils.DecodeBase64(this.DaldevelAccountApplicationPassword));
                }

                if (!string.IsNullOrWhiteSpace(decryptedString))
                {
                    if(newMasterKey != null)
                    {
                        this.DaldevelAccountApplicationPassword = Cryptography.Managed.EncryptWithKeyAsBase64String(decryptedString, newMasterKey, CipherTextVersion.V1);
                    }
                    else
                    {
                        this.DaldevelAccountApplicationPassword = StringUtils.EncodeBase64(Encoding.UTF8.GetBytes(decryptedString));
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.LogDebug(ex);
            }
        }

        /// <summary>
        /// Re-encodes every token entry from the old encoding to the new one: a null oldMasterKey
        /// reads Base64 and a null newMasterKey writes Base64. Entries that throw
        /// DaldevelCryptoException on decrypt, or that decode to empty, stay in their old form.
        /// Later reads choose the mode from the current flags and will skip such entries. Other
        /// exceptions are logged per entry, so one bad entry doesn't stop the rest.
        /// </summary>
        public void RekeyLucidRefreshTokens(byte[] oldMasterKey, byte[] newMasterKey)
        {
            for (int i = this.lucidRefreshTokens.Count - 1; i >= 0; i--)
            {
                try
                {
                    var oldToken = this.lucidRefreshTokens[i];

                    string decrypted;
                    if (oldMasterKey != null)
                    {
                        try
                        {
                            decrypted = Cryptography.Managed.DecryptWithKeyAsString(oldToken, oldMasterKey);
                        }
                        catch (DaldevelCryptoException ex)
                        {
                            LogManager.LogDebug(ex);
                            continue;
                        }
                    }
                    else
                    {
                        decrypted = Encoding.UTF8.GetString(StringUtils.DecodeBase64(this.lucidRefreshTokens[i]));
                    }

                    if (string.IsNullOrEmpty(decrypted))
                    {
                        continue;
                    }

                    if (newMasterKey != null)
                    {
                        try
                        {
                            this.lucidRefreshTokens[i] = Cryptography.Managed.EncryptWithKeyAsBase64String(decrypted, newMasterKey, CipherTextVersion.V1);
                        }
                        catch (Exception ex)
                        {
                            LogManager.LogDebug(ex);
                        }
                    }
                    else
                    {
                        this.lucidRefreshTokens[i] = StringUtils.EncodeBase64(Encoding.UTF8.GetBytes(decrypted));
                    }
                }
                catch (Exception ex)
                {
                    LogManager.LogDebug(ex);
                }
            }
        }

        /// <summary>
        /// Removes only the first record whose id matches exactly; records that fail to decrypt are
        /// skipped. The loop iterates a copy, so removal doesn't disturb it. A blank id does
        /// nothing.
        /// </summary>
        public void RemoveDwlKey(string id)
        {
            if (String.IsNullOrWhiteSpace(id))
            {
                return;
            }

            var keys = this.dwlKeys.ToArray();
            foreach (var k in keys)
            {
                string decryptedData;
                if (this.ApplicationPasswordEncrypt && this.EncryptionInfo != null)
                {
                    try
                    {
                        decryptedData = Cryptography.Managed.DecryptWithKeyAsUtf8String(k, UnsafeAdvancedEncryptionManager.Masterkey);
                    }
                    catch (Exception ex)
                    {
                        LogManager.LogDebug(ex);
                        continue; // decryption failure
                    }
                }
                else
                {
                    decryptedData = k.DecodeFromBase64().ByteArrayToUtf8String();
                }

                var kd = decryptedData.Split('|'); // id|key|filename|InitializedDate|LastUsed
                if (!kd.IsNullOrEmpty() && kd[0] == id)
                {
                    this.dwlKeys.Remove(k);
                    break;
                }
            }
        }

        /// <summary>
        /// Removes the first entry whose user matches case-insensitively and stops. Iterating
        /// forward causes no skipped entries, because the loop breaks right after RemoveAt. Entries
        /// that can't be decoded are logged and passed over.
        /// </summary>
        public void RemoveLucidRefreshToken(string user)
        {
            if (String.IsNullOrEmpty(user))
            {
                return;
            }

            for (int i = 0; i < this.lucidRefreshTokens.Count; i++)
            {
                try
                {
                    string decrypted;
                    if (this.ApplicationPasswordEncrypt && this.EncryptionInfo != null)
                    {
                        try
                        {
                            decrypted = Cryptography.Managed.DecryptWithKeyAsString(this.lucidRefreshTokens[i], UnsafeAdvancedEncryptionManager.Masterkey);
                        }
                        catch (Exception ex)
                        {
                            LogManager.LogDebug(ex);
                            continue;
                        }
                    }
                    else
                    {
                        decrypted = Encoding.UTF8.GetString(StringUtils.DecodeBase64(this.lucidRefreshTokens[i]));
                    }

                    var userrefreshtoken = decrypted.Split(new[] { "||" }, StringSplitOptions.None);

                    if (userrefreshtoken[0].ToLowerInvariant() != user.ToLowerInvariant())
                    {
                        continue;
                    }

                    this.lucidRefreshTokens.RemoveAt(i);
                    break;
                }
                catch (Exception ex)
                {
                    LogManager.LogDebug(ex);
                    continue;
                }
            }
        }

        /// <summary>
        /// Clears both path lists and sets every per-tool installation path to empty. Empty equals
        /// each of those properties' DefaultValue(""), so none of them is written on the next save.
        /// </summary>
        public void ResetInstallationPaths()
        {
            this.CustomInstallationPathList.Clear();
            this.ExecutableOverrideList.Clear();

            this.AutoHotKeyInstallationPath = string.Empty;
            this.AutoIt3InstallationPath = string.Empty;
            this.ChocolateyInstallationPath = string.Empty;
            this.CiscoVPNClientInstallationPath = string.Empty;
            this.CitrixInstallationPath = string.Empty;
            this.DamewareInstallationPath = string.Empty;
            this.FilezillaInstallationPath = string.Empty;
            this.FirefoxInstallationPath = string.Empty;
            this.GoogleChromeInstallationPath = string.Empty;
            this.HpRGSInstallationPath = string.Empty;
            this.HyperVInstallationPath = string.Empty;
            this.KeePassInstallationPath = string.Empty;
            this.PCAnywhereInstallationPath = string.Empty;
            this.PCAnywherePath = string.Empty;
            this.PSExecInstallationPath = string.Empty;
            this.PasswordVaultManagerInstallationPath = string.Empty;
            this.PowerShellInstallationPath = string.Empty;
            this.PuttyInstallationPath = string.Empty;
            this.RDClientInstallationPath = string.Empty;
            this.RadminInstallationPath = string.Empty;
            this.RemoteAssistanceInstallationPath = string.Empty;
            this.SNMPInstallationPath = string.Empty;
            this.SafariInstallationPath = string.Empty;
            this.SkypeInstallationPath = string.Empty;
            this.SonicVPNClientInstallationPath = string.Empty;
            this.TSXClientInstallationPath = string.Empty;
            this.TeamViewerInstallationPath = string.Empty;
            this.TightVNCInstallationPath = string.Empty;
            this.UltraVNCInstallationPath = string.Empty;
            this.VMRCInstallationPath = string.Empty;
            this.VMwareInfrastructureInstallationPath = string.Empty;
            this.VMwarePlayerInstallationPath = string.Empty;
            this.VMwareWorkstationInstallationPath = string.Empty;
            this.VNCInstallationPath = string.Empty;
            this.VNCPlusInstallationPath = string.Empty;
            this.VirtualBoxInstallationPath = string.Empty;
            this.VirtualPCInstallationPath = string.Empty;
            this.WinSCPInstallationPath = string.Empty;
            this.WindowsVirtualPCInstallationPath = string.Empty;
            this.XLaunchInstallationPath = string.Empty;
            this.XenCenterInstallationPath = string.Empty;
        }

        /// <summary>
        /// Creates an entry when the add-on has none, otherwise replaces its Data in place. Both
        /// paths return true, and null data is stored as given.
        /// </summary>
        public Boolean SaveGlobalAddOnSettings(Guid addOnId, String data)
        {
            var option = FindGlobalAddOnSettings(addOnId);
            if (option == null)
            {
                option = new OptionGlobalAddOnSettings(addOnId, data);
                this.addOnGlobalSettings.Add(option);
                return true;
            }
            else
            {
                option.Data = data;
            }
            return true;
        }

        public void SetDefaultSSHTerminalColor()
        {
            this.SSHTerminalColorDefaultBackground = "#000000";
            this.SSHTerminalColorDefaultForeground = "#FFFFFF";
            this.SSHTerminalColorCursorBackground = "#FFFFFF";
            this.SSHTerminalColorCursorForeground = "#000000";
            this.SSHTerminalColorNormalBlack = "#000000";
            this.SSHTerminalColorNormalRed = "#FF0000";
            this.SSHTerminalColorNormalGreen = "#00FF00";
            this.SSHTerminalColorNormalYellow = "#ADB006";
            this.SSHTerminalColorNormalBlue = "#0000AD";
            this.SSHTerminalColorNormalMagenta = "#AA00AD";
            this.SSHTerminalColorNormalCyan = "#16AFAD";
            this.SSHTerminalColorNormalWhite = "#ADADAD";
            this.SSHTerminalColorBrightBlack = "#555555";
            this.SSHTerminalColorBrightRed = "#FC3B44";
            this.SSHTerminalColorBrightGreen = "#4DFF44";
            this.SSHTerminalColorBrightYellow = "#FFFFAD";
            this.SSHTerminalColorBrightBlue = "#ADAAFF";
            this.SSHTerminalColorBrightMagenta = "#FC2BFF";
            this.SSHTerminalColorBrightCyan = "#AFFFFF";
            this.SSHTerminalColorBrightWhite = "#FFFFFF";
        }

        public bool SetProperty(string path, string propertyName, object value)
        {
            return BusinessHelper.SetProperty(this, path, propertyName, value);
        }

        /// <summary>
        /// XmlSerializer calls each ShouldSerializeX method to decide whether to write member X.
        /// Most of these return true only for non-empty collections, so an empty list leaves no
        /// element in the file, and loading then keeps the constructor's empty list. This one goes
        /// through the array getter, which allocates a copy only to test it.
        /// </summary>
        public bool ShouldSerializeAddOnGlobalSettings()
        {
            return !this.AddOnGlobalSettings.IsNullOrEmpty();
        }

        /// <summary>
        /// Tests the raw list count directly, so no copy is made.
        /// </summary>
        public bool ShouldSerializeConnectionStatusReportSelectedStatusIDs()
        {
            return this.connectionStatusReportSelectedStatusIDs.Count > 0;
        }

        public bool ShouldSerializeCustomInstallationPathArray()
        {
            return !this.CustomInstallationPathArray.IsNullOrEmpty();
        }

        public bool ShouldSerializeCustomTools()
        {
            return !this.CustomTools.IsNullOrEmpty();
        }

        /// <summary>
        /// Always false, so the unencoded DataSources array never reaches the file;
        /// EncryptedDataSources carries the data sources instead.
        /// </summary>
        public bool ShouldSerializeDataSources()
        {
            return false;
        }

        /// <summary>
        /// Only a proxy type other than System is written. A System proxy therefore reloads as the
        /// constructor's new ProxySettings, whatever its other fields held.
        /// </summary>
        public bool ShouldSerializeDefaultProxy()
        {
            return this.DefaultProxy.ProxySettingType != ProxySettingType.System;
        }

        /// <summary>
        /// DeleteOnStartUp returns the live list, so this reads its Count without copying.
        /// </summary>
        public bool ShouldSerializeDeleteOnStartUp()
        {
            return (this.DeleteOnStartUp.Count > 0);
        }

        /// <summary>
        /// Writes the configuration only when IsEmpty reports false; it must not be null here.
        /// </summary>
        public bool ShouldSerializeDuplicateEntryReportConfiguration()
        {
            return !this.DuplicateEntryReportConfiguration.IsEmpty;
        }

        public bool ShouldSerializeExcludedTypes()
        {
            return !this.ExcludedTypes.IsNullOrEmpty();
        }

        public bool ShouldSerializeExecutableOverrideArray()
        {
            return !this.ExecutableOverrideArray.IsNullOrEmpty();
        }

        /// <summary>
        /// Because FilterArray drops blank strings, a filter list that holds only blank strings is
        /// not written.
        /// </summary>
        public bool ShouldSerializeFilterArray()
        {
            return !this.FilterArray.IsNullOrEmpty();
        }

        /// <summary>
        /// Inventory must be non-null here, since isEmpty is called on it on every save.
        /// </summary>
        public bool ShouldSerializeInventory()
        {
            return !Inventory.isEmpty();
        }

        public bool ShouldSerializeLogMessageFiltersArray()
        {
            return !this.LogMessageFiltersArray.IsNullOrEmpty();
        }

        public bool ShouldSerializeLogOnCloseCommentsFiltersArray()
        {
            return !this.LogOnCloseCommentsFiltersArray.IsNullOrEmpty();
        }

        public bool ShouldSerializeLogOnOpenCommentsFiltersArray()
        {
            return !this.LogOnOpenCommentsFiltersArray.IsNullOrEmpty();
        }

        /// <summary>
        /// Tests the copied array of encoded entries, so any stored entry counts, decodable or not.
        /// </summary>
        public bool ShouldSerializeLucidRefreshTokenArray()
        {
            return !this.LucidRefreshTokenArray.IsNullOrEmpty();
        }

        /// <summary>
        /// Reads Count on the current list, so PasswordConfigurationTemplates must not have been
        /// set to null.
        /// </summary>
        public bool ShouldSerializePasswordConfigurationTemplates()
        {
            return (this.PasswordConfigurationTemplates.Count > 0);
        }

        /// <summary>
        /// The registration name, email and serial are never written as such. LocalLicenseToken
        /// falls back to them only while SafeLocalLicenseToken is empty.
        /// </summary>
        public bool ShouldSerializeRegistrationEmail()
        {
            return false;
        }

        public bool ShouldSerializeRegistrationName()
        {
            return false;
        }

        public bool ShouldSerializeRegistrationSerial()
        {
            return false;
        }

        /// <summary>
        /// Because QuickConnectArray drops blank strings, a history holding only blanks is not
        /// written.
        /// </summary>
        public bool ShouldSerializeQuickConnectArray()
        {
            return !this.QuickConnectArray.IsNullOrEmpty();
        }

        public bool ShouldSerializeReportsArray()
        {
            return (this.reports.Count > 0);
        }

        public bool ShouldSerializeSavedLogFilterArray()
        {
            return !this.SavedLogFilterArray.IsNullOrEmpty();
        }

        public bool ShouldSerializeSavedSearchItemParametersArray()
        {
            return (this.savedSearchItemParameters.Count > 0);
        }

        /// <summary>
        /// Url plays the part of a default value, because the property has no DefaultValue
        /// attribute.
        /// </summary>
        public bool ShouldSerializeSelectedNewEntryNode()
        {
            return this.SelectedNewEntryNode != ItemTypeEnum.Url;
        }

        /// <summary>
        /// Counts the raw list, so entries added through AddSessionTool are written even when the
        /// SessionTools setter's filter would have dropped them on load.
        /// </summary>
        public bool ShouldSerializeSessionTools()
        {
            return (this.sessionTools.Count > 0);
        }

        public bool ShouldSerializeShortcutDefinitions()
        {
            return this.ShortcutDefinitions.IsNullOrEmpty() == false;
        }

        /// <summary>
        /// TemplateArray copies the bound list through ToArray just to test it for emptiness.
        /// </summary>
        public bool ShouldSerializeTemplateArray()
        {
            return !this.TemplateArray.IsNullOrEmpty();
        }

        /// <summary>
        /// Terminal must be non-null, since IsEmpty is called on it on every save.
        /// </summary>
        public bool ShouldSerializeTerminal()
        {
            return !this.Terminal.IsEmpty();
        }

        /// <summary>
        /// Token is written only when RegistrationManager holds a license data source id other than
        /// Guid.Empty, so a file saved without a license leaves RegistrationManager unchanged on
        /// load.
        /// </summary>
        public bool ShouldSerializeToken()
        {
            return RegistrationManager.LicenseDatasourceID != Guid.Empty;
        }

        /// <summary>
        /// Always false, together with the two methods below, so the plain two-factor secrets stay
        /// out of the file.
        /// </summary>
        public bool ShouldSerializeTwoFactorDuo()
        {
            return false;
        }

        public bool ShouldSerializeTwoFactorGoogleAuthenticator()
        {
            return false;
        }

        public bool ShouldSerializeTwoFactorYubiKey()
        {
            return false;
        }

        /// <summary>
        /// UILayoutOption is written only when IsDefault reports false; it must not be null here.
        /// </summary>
        public bool ShouldSerializeUILayoutOption()
        {
            return !this.UILayoutOption.IsDefault();
        }

        public bool ShouldSerializeUserTemplatesArray()
        {
            return !this.UserTemplatesArray.IsNullOrEmpty();
        }

        /// <summary>
        /// Tests a copied array of the variables, so any stored entry counts.
        /// </summary>
        public bool ShouldSerializeVariablesArray()
        {
            return !this.VariablesArray.IsNullOrEmpty();
        }

        /// <summary>
        /// Fixed text used as the key for every UnsafeEncryptionManager call and as the password of
        /// the inner two-factor layer. Every stored encoded value depends on it, so changing it
        /// makes existing files unreadable.
        /// </summary>
        private static string Key()
        {
            return "{OBFUSCATION-KEY-PLACEHOLDER}";
        }

        /// <summary>
        /// Called once from the constructor. It sets the terminal copy mode to the same value as
        /// its DefaultValue, so an unchanged mode is not written.
        /// </summary>
        private void Initialize()
        {
            this.TerminalCopyMode = TerminalCopyMode.RightClick;
        }
    }
}
