/*
 * Holds per-installation interface and integration state that an XmlSerializer saves and restores:
 * connection views, splitter positions, column layouts, tree expansion per data source,
 * recent-entry lists and stored tokens. Each collection lives in a private readonly list and is
 * exposed twice. One is a live list marked XmlIgnore for callers to edit. The other is an array
 * property whose getter copies the list and whose setter clears and refills it, and that array is
 * what the serializer writes and reads. ShouldSerialize methods keep empty arrays out of the
 * output, and DefaultValue attributes let unchanged scalars be omitted, so the constructor has to
 * assign those same defaults for a save and load to round-trip. Token maps are key/value pair
 * arrays whose values are encrypted on add and decrypted on read with the one key from Key().
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Business.Options
{
    /// <summary>
    /// Has a public parameterless constructor. A deserializer runs that constructor first and then
    /// overwrites only the properties present in the stored document, so every value assigned in
    /// the constructor is the fallback for anything the document leaves out.
    /// </summary>
    [Serializable]
    public class OptionExtension
    {
        /// <summary>
        /// Initialize sets both installation strings to empty, which matches this attribute, so an
        /// empty value is left out of saved output and comes back empty on load.
        /// </summary>
        [DefaultValue("")]
        public string InstallationID { get; set; }

        [DefaultValue("")]
        public string InstallationIDHash { get; set; }
        
        /// <summary>
        /// Each backing list is readonly and created once. The live list properties therefore
        /// always hand out the same instance, and the array setters refill that instance in place
        /// instead of replacing it, so a caller holding the list keeps seeing the current contents
        /// after a load.
        /// </summary>
        private readonly List<AnalyticsOpenedConnectionEventItem> analyticsOpenedConnectionEvents = new List<AnalyticsOpenedConnectionEventItem>();
        private readonly List<string> bitwardenRememberMeList = new List<string>();

        /// <summary>
        /// The array getter copies only the outer list, so the inner byte arrays are the same
        /// objects as the ones held in the list.
        /// </summary>
        private readonly List<byte[]> excludedLicenseNotifications = new List<byte[]>();

        private readonly List<string> filesToDeleteAtNextStartUp = new List<string>();
        /// <summary>
        /// Filters and quickConnect keep blank entries while they are edited; only FilterArray and
        /// QuickConnectArray drop them when read for saving.
        /// </summary>
        private readonly SortableBindingList<string> filters = new SortableBindingList<string>();
        /// <summary>
        /// The four MRU holders are readonly but assigned in the constructor, each with the
        /// argument 5. Their contents are saved and loaded through ValuesArray in the matching
        /// Last...Array properties, not through lists in this class.
        /// </summary>
        private readonly MRUStrings lastClosePromptMru;
        private readonly MRUStrings lastOpenPromptMru;
        private readonly MRUStrings lastOpenTicketMru;
        private readonly MRUStrings lastTeamViewerMru;

        /// <summary>
        /// The setters for the ignored notification and system message arrays treat null and empty
        /// input the same way: the list ends up empty.
        /// </summary>
        private readonly List<string> ignoredNotificationList = new List<string>();
        private readonly List<IgnoredSystemMessageInfo> ignoredSystemMessageList = new List<IgnoredSystemMessageInfo>();

        private readonly List<string> keyAgentLoadedPrivateKeyFiles = new List<string>();


        private readonly List<string> onePasswordWebRememberMeList = new List<string>();



        /// <summary>
        /// Favorites expansion records are keyed by data source only, while the main tree records
        /// below are keyed by data source plus repository through IsDataSource.
        /// </summary>
        private readonly List<OpenedNodeInfo> openedFavoritesNodeListByDataSource = new List<OpenedNodeInfo>();

        private readonly List<OpenedNodeInfo> openedNodeListByDataSource = new List<OpenedNodeInfo>();



        /// <summary>
        /// Placement records keyed by ID. SavePlacement replaces the last record carrying a given
        /// ID and appends the updated record at the end of the list.
        /// </summary>
        private readonly List<Placement> placementList = new List<Placement>();
        private readonly SortableBindingList<string> quickConnect = new SortableBindingList<string>();



        private readonly List<string> trayNotifierIDs = new List<string>();

        /// <summary>
        /// Each tree view has its own column layout list, each with its own XmlIgnore list property
        /// and serialized array property, so a change to one never touches another.
        /// </summary>
        private readonly List<TreeListColumnInfo> treeColumns = new List<TreeListColumnInfo>();

        private readonly List<TreeListColumnInfo> treeColumnsFrmSelectCredential = new List<TreeListColumnInfo>();

        private readonly List<TreeListColumnInfo> treeColumnsFrmSelectHost = new List<TreeListColumnInfo>();

        private readonly List<TreeListColumnInfo> treeColumnsFrmSelectPromptForCredential = new List<TreeListColumnInfo>();

        private readonly List<TreeListColumnInfo> treeColumnsFrmSelectPromptForCredentialPrivateVault = new List<TreeListColumnInfo>();

        private readonly List<TreeListColumnInfo> treeColumnsFrmViewConnections = new List<TreeListColumnInfo>();

        private readonly List<TreeListColumnInfo> treeColumnsPrivateVault = new List<TreeListColumnInfo>();
        /// <summary>
        /// Favorite connection ids, saved through UserFavoritesArray.
        /// </summary>
        private readonly List<Guid> userFavorites = new List<Guid>();

        private readonly List<string> variablePriorityList = new List<string>();

        /// <summary>
        /// Not readonly and has no live list property. It is reached only through HiddenWarnings,
        /// AddHiddenWarning and RemoveHiddenWarning.
        /// </summary>
        private List<string> hiddenWarnings = new List<string>();
        /// <summary>
        /// Gates SetOpenedNodes and SetFavoritesOpenedNodes: while it is false, those calls return
        /// without recording anything. It is a private field with no property, so XmlSerializer
        /// never writes it, and every new instance starts with it true.
        /// </summary>
        private bool saveStates = true;

        /// <summary>
        /// Assigns the same defaults that the DefaultValue attributes declare. XmlSerializer omits
        /// a property whose value equals its DefaultValue and then leaves it untouched on load, so
        /// the constructor value is what comes back. For example,
        /// FreDashBoardHorizontalSplitterCollapsed saved as true is not written, and it reads back
        /// as true only because it is set to true here.
        /// </summary>
        public OptionExtension()
        {
            this.FreDashBoardHorizontalSplitterCollapsed = true;
            this.ConnectionLocalOverrides = string.Empty;

            // The fields are readonly, so they can only be created here. The array properties
            // later load stored entries into these same instances.
            this.lastTeamViewerMru = new MRUStrings(5);
            this.lastClosePromptMru = new MRUStrings(5);
            this.lastOpenPromptMru = new MRUStrings(5);
            this.lastOpenTicketMru = new MRUStrings(5);

            // Each ListViewInfo starts as a fresh instance, so callers can read layout data
            // without a null check even when nothing was stored. A layout that is present in the
            // document is deserialized into a new instance and assigned over this one.
            this.DashboardRootGridViewInfo = new ListViewInfo();
            this.DashboardGroupGridViewInfo = new ListViewInfo();
            this.DashboardCredentialListViewInfo = new ListViewInfo();
            this.DashboardSmartFolerViewInfo = new ListViewInfo();
            this.DashboardSyncListViewInfo = new ListViewInfo();
            this.DashboardContactListViewInfo = new ListViewInfo();
            this.DashboardVPNListViewInfo = new ListViewInfo();

            this.FavoriteListViewInfo = new ListViewInfo();
            this.PersonalListViewInfo = new ListViewInfo();

            this.ActiveDirectoryUsersListViewInfo = new ListViewInfo();
            this.ActiveDirectoryGroupsListViewInfo = new ListViewInfo();
            this.ActiveDirectoryComputersListViewInfo = new ListViewInfo();
            this.ActiveDirectoryPrintersListViewInfo = new ListViewInfo();

            this.RemoteProcessesListViewInfo = new ListViewInfo();
            this.RemoteTasksListViewInfo = new ListViewInfo();
            this.RemoteServicesListViewInfo = new ListViewInfo();
            this.RemoteInstalledProgramsListViewInfo = new ListViewInfo();
            this.RemotePrintersListViewInfo = new ListViewInfo();
            this.RemoteEventsListViewInfo = new ListViewInfo();
            this.RemoteSharesListViewInfo = new ListViewInfo();

            this.MruListViewInfo = new ListViewInfo();

            // A new random GUID string is made on each construction. When a saved document
            // contains UUID, the deserializer replaces it, so the value stays the same across
            // loads once it has been saved. UUID has no DefaultValue attribute, so any non-null
            // value is written.
            this.UUID = Guid.NewGuid().ToString();

            // SelectHostByOptionMac has no DefaultValue attribute, so it is written on every save.
            // Each enum view assigned in this block matches the DefaultValue declared on its
            // property.
            this.SelectHostByOptionMac = HostValue.Public;
            this.ConnectionView = AllConnectionView.PrivateRepository;
            this.MRUConnectionView = AllConnectionView.PrivateRepository;
            this.GroupConnectionView = AllConnectionView.OnlyPersonal;
            this.ApplicationToolConnectionView = AllConnectionView.PrivateRepository;
            this.OpenedConnectionView = AllConnectionView.PrivateRepository;
            this.RootConnectionView = AllConnectionView.OnlyPersonal;
            this.PersonalConnectionView = AllConnectionView.PrivateRepository;
            this.AttachmentListView = AllConnectionView.OnlyPublic;
            // Each property declared with DefaultValue(true) in this class is set to true in this
            // constructor. That is what lets an unchanged true be omitted on save and still read
            // back as true.
            this.ShowGroupSubConnections = true;
            this.ShowAllStates = true;
            this.ShowCheckOutStates = true;
            this.ShowLockEditStates = true;
            this.ShowRunningStates = true;
            this.LogSharedAllRepositories = true;
            this.RefactoringExtractCredentialShowMatchingSessions = true;
            this.RefactoringApplyTemplateCredentials = true;
            this.RefactoringApplyTemplateDescription = true;
            this.RefactoringApplyTemplateGroupFolder = true;
            this.RefactoringApplyTemplateHost = true;
            this.RefactoringApplyTemplateInformation = true;
            this.RefactoringApplyTemplateCustomImage = true;

            // These empty strings match their DefaultValue("") attributes, so untouched scan
            // fields and keys are left out of saved output.
            this.NetworkScanFromIP1 = string.Empty;
            this.NetworkScanFromIP2 = string.Empty;
            this.NetworkScanFromIP3 = string.Empty;
            this.NetworkScanFromIP4 = string.Empty;
            this.NetworkScanToIP = string.Empty;
            this.NetworkScanResolveIP = true;
            this.NetworkScanPingBeforeScan = true;
            this.OpenedConnectionSource = OpenedConnectionSource.CurrentVault;
            this.SearchModeFrmSelectCredential = SelectCredentialSearchMode.Comprehensive;
            this.FavoriteConnectionView = AllConnectionView.PrivateRepository;
            this.HttpBrowserLinkerApplicationKey = string.Empty;
            // The token maps start as empty arrays rather than null. The Add methods still check
            // for null because the public setters accept null.
            this.GoToAssistRefreshTokens = new SerializableKeyValuePair<Guid, string>[0];
            this.LastPassTwoFactorTrustTokens = new SerializableKeyValuePair<string, string>[0];
            this.WaykDenRefreshTokens = new SerializableKeyValuePair<Guid, string>[0];
            this.KeeperJsonConfiguration = string.Empty;
            this.StickyPasswordDeviceID = string.Empty;

            this.SecurityDashboardSortOrder = SecurityDashboardSortOrder.Score;
            this.PermissionFilterType = PermissionFilterType.Permission;

            // Runs last and sets the installation id strings. It is the only place in this class
            // that assigns them.
            Initialize();
        }

        public ListViewInfo ActiveDirectoryComputersListViewInfo { get; set; }

        public ListViewInfo ActiveDirectoryGroupsListViewInfo { get; set; }

        public ListViewInfo ActiveDirectoryPrintersListViewInfo { get; set; }

        public ListViewInfo ActiveDirectoryUsersListViewInfo { get; set; }

        /// <summary>
        /// The live list for callers. XmlIgnore makes the serializer use
        /// AnalyticsOpenedConnectionEventsArray instead.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public List<AnalyticsOpenedConnectionEventItem> AnalyticsOpenedConnectionEvents
        {
            get
            {
                return this.analyticsOpenedConnectionEvents;
            }
        }

        /// <summary>
        /// The getter returns a snapshot copy, so edits to the returned array do not reach the
        /// list. The setter clears first and then copies, so assigning null leaves the list empty
        /// and assigning an array replaces every entry. The other list-backed array properties in
        /// this class follow the same clear-then-copy pattern, with differences noted where they
        /// occur.
        /// </summary>
        public AnalyticsOpenedConnectionEventItem[] AnalyticsOpenedConnectionEventsArray
        {
            get
            {
                return this.analyticsOpenedConnectionEvents.ToArray();
            }
            set
            {
                this.analyticsOpenedConnectionEvents.Clear();
                if (value == null)
                {
                    return;
                }
                this.analyticsOpenedConnectionEvents.AddRange(value);
            }
        }

        [DefaultValue(AllConnectionView.PrivateRepository)]
        public AllConnectionView ApplicationToolConnectionView { get; set; }

        [DefaultValue(AllConnectionView.OnlyPublic)]
        public AllConnectionView AttachmentListView { get; set; }

        /// <summary>
        /// Generated lazily. A read that finds an empty or whitespace value stores a new id from
        /// BitwardenManager.GenerateRandomDeviceId, and later reads return that stored value.
        /// Because serializing reads this getter, the generated id is what gets written, and the
        /// next load restores it instead of generating a new one.
        /// </summary>
        [DefaultValue("")]
        public string BitwardenDeviceId
        {
            get {
                if (string.IsNullOrWhiteSpace(bitwardenDeviceId))
                {
                    bitwardenDeviceId = Managers.BitwardenManager.GenerateRandomDeviceId();
                }


                return bitwardenDeviceId;
            }

            // A null or empty value assigned here lasts only until the next read, which replaces
            // it with a newly generated id.
            set
            {
                bitwardenDeviceId = value;
            }
        }

        /// <summary>
        /// The serialized form of BitwardenRememberMeList. Entries keep their list order, because
        /// AddRange appends them in array order.
        /// </summary>
        public string[] BitwardenRememberMeArray
        {
            get
            {
                return this.bitwardenRememberMeList.ToArray();
            }
            set
            {
                this.bitwardenRememberMeList.Clear();
                if (value == null)
                {
                    return;
                }
                this.bitwardenRememberMeList.AddRange(value);
            }
        }

        /// <summary>
        /// The live list. It is the same object that BitwardenRememberMeArray fills on load.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public List<string> BitwardenRememberMeList
        {
            get
            {
                return this.bitwardenRememberMeList;
            }
        }

        [DefaultValue(false)]
        public bool CheckIsOnlineAutoRefresh { get; set; }

        /// <summary>
        /// The splitter and tab values default to 0, which is also the int default. A value never
        /// moved from 0 is therefore omitted on save and reads back as 0 without any constructor
        /// assignment.
        /// </summary>
        [DefaultValue(0)]
        public int ConnectionDashboadHorizontalSplitter { get; set; }

        /// <summary>
        /// Set to empty in the constructor, which matches the attribute.
        /// </summary>
        [DefaultValue("")]
        public string ConnectionLocalOverrides { get; set; }

        [DefaultValue(AllConnectionView.PrivateRepository)]
        public AllConnectionView ConnectionView { get; set; }

        [DefaultValue(0)]
        public int DashboardConnectionSelectedTab { get; set; }

        public ListViewInfo DashboardContactListViewInfo { get; set; }

        [DefaultValue(0)]
        public int DashboardContactSelectedTab { get; set; }

        public ListViewInfo DashboardCredentialListViewInfo { get; set; }

        [DefaultValue(0)]
        public int DashboardCredentialSelectedTab { get; set; }

        [DefaultValue(0)]
        public int DashboardDataEntrySelectedTab { get; set; }

        [DefaultValue(0)]
        public int DashboardDocumentSelectedTab { get; set; }

        public ListViewInfo DashboardGroupGridViewInfo { get; set; }

        [DefaultValue(0)]
        public int DashboardGroupSelectedTab { get; set; }

        [DefaultValue(0)]
        public int DashboardMacroScriptSelectedTab { get; set; }

        public ListViewInfo DashboardRootGridViewInfo { get; set; }

        [DefaultValue(0)]
        public int DashboardSmartFolderSelectedTab { get; set; }

        public ListViewInfo DashboardSmartFolerViewInfo { get; set; }

        public ListViewInfo DashboardSyncListViewInfo { get; set; }

        public ListViewInfo DashboardVPNListViewInfo { get; set; }

        [DefaultValue(0)]
        public int DashboardVPNSelectedTab { get; set; }

        /// <summary>
        /// The live list of excluded license notification entries. It is saved through
        /// ExcludedLicenseNotificationsArray only when it is non-empty.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public List<byte[]> ExcludedLicenseNotifications
        {
            get
            {
                return this.excludedLicenseNotifications;
            }
        }

        public byte[][] ExcludedLicenseNotificationsArray
        {
            get
            {
                return this.excludedLicenseNotifications.ToArray();
            }
            set
            {
                this.excludedLicenseNotifications.Clear();
                if (value == null)
                {
                    return;
                }
                this.excludedLicenseNotifications.AddRange(value);
            }
        }

        [DefaultValue(AllConnectionView.PrivateRepository)]
        public AllConnectionView FavoriteConnectionView { get; set; }

        public ListViewInfo FavoriteListViewInfo { get; set; }

        [System.Xml.Serialization.XmlIgnore]
        public List<string> FilesToDeleteAtNextStartUp
        {
            get
            {
                return this.filesToDeleteAtNextStartUp;
            }
        }

        /// <summary>
        /// The getter goes through the FilesToDeleteAtNextStartUp property, while the setter writes
        /// the field; both refer to the same list object.
        /// </summary>
        public string[] FilesToDeleteAtNextStartUpArray
        {
            get
            {
                return this.FilesToDeleteAtNextStartUp.ToArray();
            }
            set
            {
                this.filesToDeleteAtNextStartUp.Clear();
                if (value == null)
                {
                    return;
                }
                this.filesToDeleteAtNextStartUp.AddRange(value);
            }
        }

        /// <summary>
        /// The getter drops entries that are blank after trimming but returns the kept ones
        /// untrimmed. For Filters ["web", "  ", " db "] it returns ["web", " db "]. The setter adds
        /// every entry as given, blanks included, so a blank only disappears on the next save.
        /// </summary>
        public string[] FilterArray
        {
            get
            {
                List<string> nonBlankFilters = new List<string>();

                foreach (string filter in this.Filters)
                {
                    if (string.IsNullOrEmpty(filter.NullToEmpty().Trim()) == false)
                    {
                        nonBlankFilters.Add(filter);
                    }
                }
                return nonBlankFilters.ToArray();
            }
            set
            {
                this.filters.Clear();
                if (value == null)
                {
                    return;
                }

                // Entries are added one by one in array order, so the stored order of filters is
                // kept.
                foreach (string s in value)
                {
                    this.filters.Add(s);
                }
            }
        }

        /// <summary>
        /// The live filter list. Blank entries stay here until FilterArray filters them out when
        /// saving.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public SortableBindingList<string> Filters
        {
            get
            {
                return this.filters;
            }
        }

        [DefaultValue(true)]
        public bool FreDashBoardHorizontalSplitterCollapsed { get; set; }

        [DefaultValue(0)]
        public int FreDashBoardHorizontalSplitterDistance { get; set; }

        [DefaultValue(0)]
        public int FreDashBoardVerticalSplitterDistance { get; set; }

        [DefaultValue(0)]
        public int FreEmbeddedRemoteEventsHorizontalSplitterDistance { get; set; }
        
        [DefaultValue(false)]
        public bool FrmCloseOnCopy { get; set; }
        
        [DefaultValue(false)]
        public bool FrmSelectTemplateUseCredentialsFromTemplate { get; set; }
        
        [DefaultValue(false)]
        public bool FrmViewPasswordMaskPassword { get; set; }
        
        [DefaultValue(false)]
        public bool FrmViewPasswordShowPasswordHints { get; set; }

        /// <summary>
        /// Pairs of connection id and refresh token. Values are ciphertext from EncryptBasic, so
        /// they should be read through GetGoToAssistRefreshToken rather than directly.
        /// </summary>
        public SerializableKeyValuePair<Guid, string>[] GoToAssistRefreshTokens { get; set; }

        /// <summary>
        /// OnlyPersonal matches the constructor assignment, unlike most views here, which default
        /// to PrivateRepository.
        /// </summary>
        [DefaultValue(AllConnectionView.OnlyPersonal)]
        public AllConnectionView GroupConnectionView { get; set; }

        [DefaultValue(false)]
        public bool HandbookSplitView { get; set; }

        [DefaultValue(0)]
        public int HandbookVerticalSplitter { get; set; }

        /// <summary>
        /// The serialized form of hiddenWarnings. With no live list property, callers change it
        /// through AddHiddenWarning and RemoveHiddenWarning, or by assigning a whole array here.
        /// </summary>
        public string[] HiddenWarnings
        {
            get
            {
                return this.hiddenWarnings.ToArray();
            }
            set
            {
                this.hiddenWarnings.Clear();
                if (value == null)
                {
                    return;
                }
                this.hiddenWarnings.AddRange(value);
            }
        }

        [DefaultValue("")]
        public string HttpBrowserLinkerApplicationKey { get; set; }

        /// <summary>
        /// The setter uses IsNullOrEmpty instead of a null check, so both null and an empty array
        /// leave the list cleared, which is the same result the other array setters produce.
        /// </summary>
        public string[] IgnoredNotificationArray
        {
            get
            {
                return this.ignoredNotificationList.ToArray();
            }
            set
            {
                this.ignoredNotificationList.Clear();
                if (!value.IsNullOrEmpty())
                {
                    this.ignoredNotificationList.AddRange(value);
                }
            }
        }

        /// <summary>
        /// The live list that IgnoredNotificationArray snapshots on save and refills on load.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public List<string> IgnoredNotificationList
        {
            get
            {
                return this.ignoredNotificationList;
            }
        }

        /// <summary>
        /// Like IgnoredNotificationArray: the list is cleared, and entries are copied only when the
        /// value has at least one element.
        /// </summary>
        public IgnoredSystemMessageInfo[] IgnoredSystemMessageArray
        {
            get
            {
                return this.ignoredSystemMessageList.ToArray();
            }
            set
            {
                this.ignoredSystemMessageList.Clear();
                if (!value.IsNullOrEmpty())
                {
                    this.ignoredSystemMessageList.AddRange(value);
                }
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public List<IgnoredSystemMessageInfo> IgnoredSystemMessageList
        {
            get
            {
                return this.ignoredSystemMessageList;
            }
        }

        /// <summary>
        /// Set to empty in the constructor, which matches the attribute, so an unused configuration
        /// is not written.
        /// </summary>
        [DefaultValue("")]
        public string KeeperJsonConfiguration { get; set; }

        /// <summary>
        /// The live list of key files. It is saved through KeyAgentLoadedPrivateKeyFilesArray only
        /// when it has entries.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public List<string> KeyAgentLoadedPrivateKeyFiles
        {
            get
            {
                return this.keyAgentLoadedPrivateKeyFiles;
            }
        }

        public string[] KeyAgentLoadedPrivateKeyFilesArray
        {
            get
            {
                return this.keyAgentLoadedPrivateKeyFiles.ToArray();
            }
            set
            {
                this.keyAgentLoadedPrivateKeyFiles.Clear();
                if (value == null)
                {
                    return;
                }
                this.keyAgentLoadedPrivateKeyFiles.AddRange(value);
            }
        }

        /// <summary>
        /// Reads and writes pass straight to the MRU holder's ValuesArray. The entries live inside
        /// MRUStrings rather than in this class, so their order and handling on load are whatever
        /// MRUStrings does with the assigned array.
        /// </summary>
        public string[] LastClosePromptArray
        {
            get
            {
                return this.LastClosePromptMru.ValuesArray;
            }
            set
            {
                this.LastClosePromptMru.ValuesArray = value;
            }
        }

        /// <summary>
        /// Exposes the holder itself to callers. LastClosePromptArray is the serialized route for
        /// its contents.
        /// </summary>
        public MRUStrings LastClosePromptMru
        {
            get
            {
                return this.lastClosePromptMru;
            }
        }

        [DefaultValue(ViewMode.Normal)]
        public ViewMode LastNavigationViewMode { get; set; }

        /// <summary>
        /// Delegates to lastOpenPromptMru.ValuesArray, like LastClosePromptArray.
        /// </summary>
        public string[] LastOpenPromptArray
        {
            get
            {
                return this.LastOpenPromptMru.ValuesArray;
            }
            set
            {
                this.LastOpenPromptMru.ValuesArray = value;
            }
        }

        public MRUStrings LastOpenPromptMru
        {
            get
            {
                return this.lastOpenPromptMru;
            }
        }

        /// <summary>
        /// Delegates to lastOpenTicketMru.ValuesArray, like LastClosePromptArray.
        /// </summary>
        public string[] LastOpenTicketArray
        {
            get
            {
                return this.LastOpenTicketMru.ValuesArray;
            }
            set
            {
                this.LastOpenTicketMru.ValuesArray = value;
            }
        }

        public MRUStrings LastOpenTicketMru
        {
            get
            {
                return this.lastOpenTicketMru;
            }
        }

        /// <summary>
        /// Pairs of username and encrypted trust token, managed by AddLastPassTrustDeviceToken,
        /// GetLastPassTwoFactorTrustToken and DeleteLastPassTwoFactorTrustTokens.
        /// </summary>
        public SerializableKeyValuePair<string, string>[] LastPassTwoFactorTrustTokens { get; set; }

        /// <summary>
        /// Delegates to lastTeamViewerMru.ValuesArray, like LastClosePromptArray.
        /// </summary>
        public string[] LastTeamViewerArray
        {
            get
            {
                return this.LastTeamViewerMru.ValuesArray;
            }
            set
            {
                this.LastTeamViewerMru.ValuesArray = value;
            }
        }

        public MRUStrings LastTeamViewerMru
        {
            get
            {
                return this.lastTeamViewerMru;
            }
        }

        /// <summary>
        /// Set to true in the constructor, which matches the attribute.
        /// </summary>
        [DefaultValue(true)]
        public bool LogSharedAllRepositories { get; set; }

        [DefaultValue("")]
        public string MarkdownDefaultEmbeddedLanguage { get; set; }

        [DefaultValue(AllConnectionView.PrivateRepository)]
        public AllConnectionView MRUConnectionView { get; set; }

        public ListViewInfo MruListViewInfo { get; set; }

        /// <summary>
        /// The four FromIP parts and NetworkScanToIP are kept as strings and start empty. They are
        /// not checked or parsed in this class.
        /// </summary>
        [DefaultValue("")]
        public string NetworkScanFromIP1 { get; set; }

        [DefaultValue("")]
        public string NetworkScanFromIP2 { get; set; }

        [DefaultValue("")]
        public string NetworkScanFromIP3 { get; set; }

        [DefaultValue("")]
        public string NetworkScanFromIP4 { get; set; }

        [DefaultValue(true)]
        public bool NetworkScanPingBeforeScan { get; set; }

        [DefaultValue(true)]
        public bool NetworkScanResolveIP { get; set; }

        [DefaultValue("")]
        public string NetworkScanToIP { get; set; }

        [DefaultValue(false)]
        public bool OnePasswordForceLoadEveryVaultOnSearch { get; set; }

        /// <summary>
        /// The serialized form of onePasswordWebRememberMeList. It follows the clear-then-copy
        /// pattern and is skipped on save when empty.
        /// </summary>
        public string[] OnePasswordWebRememberMeArray
        {
            get
            {
                return this.onePasswordWebRememberMeList.ToArray();
            }
            set
            {
                this.onePasswordWebRememberMeList.Clear();
                if (value == null)
                {
                    return;
                }
                this.onePasswordWebRememberMeList.AddRange(value);
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public List<string> OnePasswordWebRememberMeList
        {
            get
            {
                return this.onePasswordWebRememberMeList;
            }
        }

        [DefaultValue(OpenedConnectionSource.CurrentVault)]
        public OpenedConnectionSource OpenedConnectionSource { get; set; }

        [DefaultValue(AllConnectionView.PrivateRepository)]
        public AllConnectionView OpenedConnectionView { get; set; }

        /// <summary>
        /// The live favorites expansion records, written and read by SetFavoritesOpenedNodes,
        /// GetFavoritesOpenedNodes and GetFavoritesClosedRoots.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public List<OpenedNodeInfo> OpenedFavoritesNodeListByDataSource
        {
            get
            {
                return this.openedFavoritesNodeListByDataSource;
            }
        }

        /// <summary>
        /// The serialized form of the favorites expansion records. Each OpenedNodeInfo is copied by
        /// reference, so the array shares its records with the list.
        /// </summary>
        public OpenedNodeInfo[] OpenedFavoritesNodeListByDataSourceArray
        {
            get
            {
                return this.openedFavoritesNodeListByDataSource.ToArray();
            }
            set
            {
                this.openedFavoritesNodeListByDataSource.Clear();
                if (value == null)
                {
                    return;
                }
                this.openedFavoritesNodeListByDataSource.AddRange(value);
            }
        }

        /// <summary>
        /// The live main-tree expansion records, one per data source and repository pair, written
        /// by SetOpenedNodes.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public List<OpenedNodeInfo> OpenedNodeListByDataSource
        {
            get
            {
                return this.openedNodeListByDataSource;
            }
        }

        /// <summary>
        /// The serialized form of the main-tree records, with the same reference sharing as the
        /// favorites array.
        /// </summary>
        public OpenedNodeInfo[] OpenedNodeListByDataSourceArray
        {
            get
            {
                return this.openedNodeListByDataSource.ToArray();
            }
            set
            {
                this.openedNodeListByDataSource.Clear();
                if (value == null)
                {
                    return;
                }
                this.openedNodeListByDataSource.AddRange(value);
            }
        }

        [DefaultValue(PermissionFilterType.Permission)]
        public PermissionFilterType PermissionFilterType { get; set; }

        [DefaultValue(AllConnectionView.PrivateRepository)]
        public AllConnectionView PersonalConnectionView { get; set; }

        public ListViewInfo PersonalListViewInfo { get; set; }

        /// <summary>
        /// The serialized form of placementList. Loading replaces all placements at once, and
        /// ResetPlacements clears them again.
        /// </summary>
        public Placement[] PlacementArray
        {
            get
            {
                return this.placementList.ToArray();
            }
            set
            {
                this.placementList.Clear();
                if (value == null)
                {
                    return;
                }
                this.placementList.AddRange(value);
            }
        }

        /// <summary>
        /// The live placement list, read by GetPlacement and changed by SavePlacement and
        /// ResetPlacements.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public List<Placement> PlacementList
        {
            get
            {
                return this.placementList;
            }
        }

        [DefaultValue(0)]
        public int PlaylistDashboadHorizontalSplitter { get; set; }

        /// <summary>
        /// The live quick-connect list. Blank entries stay here until QuickConnectArray drops them
        /// when saving.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public SortableBindingList<string> QuickConnect
        {
            get
            {
                return this.quickConnect;
            }
        }

        /// <summary>
        /// Uses the same blank-dropping rule as FilterArray: ["srv1", ""] saves as ["srv1"].
        /// ShouldSerializeQuickConnectArray sees only the kept entries, so a list holding nothing
        /// but blanks is not written at all.
        /// </summary>
        public string[] QuickConnectArray
        {
            get
            {
                List<string> nonBlankQuickConnects = new List<string>();

                foreach (string qc in this.QuickConnect)
                {
                    if (string.IsNullOrEmpty(qc.NullToEmpty().Trim()) == false)
                    {
                        nonBlankQuickConnects.Add(qc);
                    }
                }
                return nonBlankQuickConnects.ToArray();
            }
            set
            {
                this.quickConnect.Clear();
                if (value == null)
                {
                    return;
                }

                foreach (string s in value)
                {
                    this.quickConnect.Add(s);
                }
            }
        }

        /// <summary>
        /// The template and refactoring flags declared false are left unassigned by the
        /// constructor; false is both their attribute value and the bool default, so they are still
        /// omitted when unchanged.
        /// </summary>
        [DefaultValue(false)]
        public bool RefactoringApplyTemplateAddTemplateSubConnections { get; set; }

        [DefaultValue(false)]
        public bool RefactoringApplyTemplateClearSubConnections { get; set; }

        [DefaultValue(true)]
        public bool RefactoringApplyTemplateCredentials { get; set; }

        [DefaultValue(true)]
        public bool RefactoringApplyTemplateCustomImage { get; set; }

        [DefaultValue(true)]
        public bool RefactoringApplyTemplateDescription { get; set; }

        [DefaultValue(true)]
        public bool RefactoringApplyTemplateGroupFolder { get; set; }

        [DefaultValue(true)]
        public bool RefactoringApplyTemplateHost { get; set; }

        [DefaultValue(true)]
        public bool RefactoringApplyTemplateInformation { get; set; }

        [DefaultValue(false)]
        public bool RefactoringApplyTemplateVPN { get; set; }

        [DefaultValue(false)]
        public bool RefactoringConvertEntryKeepGroupFolder { get; set; }

        [DefaultValue(false)]
        public bool RefactoringExtractCredentialInSameGroup { get; set; }

        [DefaultValue(true)]
        public bool RefactoringExtractCredentialShowMatchingSessions { get; set; }

        [DefaultValue(false)]
        public bool RefactoringParentInheritedParentCredentials { get; set; }

        [DefaultValue(false)]
        public bool RefactoringParentUseInheritedVPN { get; set; }

        /// <summary>
        /// The remote list layouts all start as fresh ListViewInfo instances from the constructor,
        /// the same as the dashboard and Active Directory layouts.
        /// </summary>
        public ListViewInfo RemoteEventsListViewInfo { get; set; }

        public ListViewInfo RemoteInstalledProgramsListViewInfo { get; set; }

        public ListViewInfo RemotePrintersListViewInfo { get; set; }

        public ListViewInfo RemoteProcessesListViewInfo { get; set; }

        public ListViewInfo RemoteServicesListViewInfo { get; set; }

        public ListViewInfo RemoteSharesListViewInfo { get; set; }

        public ListViewInfo RemoteTasksListViewInfo { get; set; }

        [DefaultValue(AllConnectionView.OnlyPersonal)]
        public AllConnectionView RootConnectionView { get; set; }

        [DefaultValue(0)]
        public int RootDashboadHorizontalSplitter { get; set; }

        [DefaultValue(0)]
        public int RootDashboadVerticalSplitter { get; set; }

        [DefaultValue(SelectCredentialSearchMode.Comprehensive)]
        public SelectCredentialSearchMode SearchModeFrmSelectCredential { get; set; }

        [DefaultValue(SelectCredentialSearchMode.Comprehensive)]
        public SelectCredentialSearchMode SearchModeFrmSelectHost { get; set; }

        [DefaultValue(SecurityDashboardSortOrder.Score)]
        public SecurityDashboardSortOrder SecurityDashboardSortOrder { get; set; }

        /// <summary>
        /// Has no DefaultValue attribute, so it is written on every save. The constructor sets
        /// HostValue.Public.
        /// </summary>
        public HostValue SelectHostByOptionMac { get; set; }

        [DefaultValue(true)]
        public bool ShowAllStates { get; set; }

        [DefaultValue(true)]
        public bool ShowCheckOutStates { get; set; }

        [DefaultValue(false)]
        public bool ShowGroupDetails { get; set; }

        [DefaultValue(true)]
        public bool ShowGroupSubConnections { get; set; }

        [DefaultValue(true)]
        public bool ShowLockEditStates { get; set; }

        [DefaultValue(false)]
        public bool ShowOpenedConnectionsFromAllVaults { get; set; }

        [DefaultValue(true)]
        public bool ShowRunningStates { get; set; }

        [DefaultValue("")]
        public string StickyPasswordDeviceID { get; set; }

        [DefaultValue(0)]
        public int SyncDashboadHorizontalSplitter { get; set; }

        /// <summary>
        /// The live list of tray notifier ids. It is saved through TrayNotifierIDsArray only when
        /// non-empty.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public List<string> TrayNotifierIDs
        {
            get
            {
                return this.trayNotifierIDs;
            }
        }

        public string[] TrayNotifierIDsArray
        {
            get
            {
                return this.trayNotifierIDs.ToArray();
            }
            set
            {
                this.trayNotifierIDs.Clear();
                if (value == null)
                {
                    return;
                }
                this.trayNotifierIDs.AddRange(value);
            }
        }

        /// <summary>
        /// Backs TreeListColumns. The other TreeColumns...Array properties below follow the same
        /// pattern for their own lists.
        /// </summary>
        public TreeListColumnInfo[] TreeColumnsArray
        {
            get
            {
                return this.treeColumns.ToArray();
            }
            set
            {
                this.treeColumns.Clear();
                if (value == null)
                {
                    return;
                }
                this.treeColumns.AddRange(value);
            }
        }

        /// <summary>
        /// Backs TreeListColumnsFrmSelectCredential.
        /// </summary>
        public TreeListColumnInfo[] TreeColumnsFrmSelectCredentialArray
        {
            get
            {
                return this.treeColumnsFrmSelectCredential.ToArray();
            }
            set
            {
                this.treeColumnsFrmSelectCredential.Clear();
                if (value == null)
                {
                    return;
                }
                this.treeColumnsFrmSelectCredential.AddRange(value);
            }
        }

        /// <summary>
        /// Backs TreeListColumnsFrmSelectHost.
        /// </summary>
        public TreeListColumnInfo[] TreeColumnsFrmSelectHostArray
        {
            get
            {
                return this.treeColumnsFrmSelectHost.ToArray();
            }
            set
            {
                this.treeColumnsFrmSelectHost.Clear();
                if (value == null)
                {
                    return;
                }
                this.treeColumnsFrmSelectHost.AddRange(value);
            }
        }

        /// <summary>
        /// Backs TreeListColumnsFrmSelectPromptForCredential.
        /// </summary>
        public TreeListColumnInfo[] TreeColumnsFrmSelectPromptForCredentialArray
        {
            get
            {
                return this.treeColumnsFrmSelectPromptForCredential.ToArray();
            }
            set
            {
                this.treeColumnsFrmSelectPromptForCredential.Clear();
                if (value == null)
                {
                    return;
                }
                this.treeColumnsFrmSelectPromptForCredential.AddRange(value);
            }
        }

        /// <summary>
        /// Backs TreeListColumnsFrmSelectPromptForCredentialPrivateVault.
        /// </summary>
        public TreeListColumnInfo[] TreeColumnsFrmSelectPromptForCredentialPrivateVaultArray
        {
            get
            {
                return this.treeColumnsFrmSelectPromptForCredentialPrivateVault.ToArray();
            }
            set
            {
                this.treeColumnsFrmSelectPromptForCredentialPrivateVault.Clear();
                if (value == null)
                {
                    return;
                }
                this.treeColumnsFrmSelectPromptForCredentialPrivateVault.AddRange(value);
            }
        }

        /// <summary>
        /// Backs TreeListColumnsFrmViewConnections.
        /// </summary>
        public TreeListColumnInfo[] TreeColumnsFrmViewConnectionsArray
        {
            get
            {
                return this.treeColumnsFrmViewConnections.ToArray();
            }
            set
            {
                this.treeColumnsFrmViewConnections.Clear();
                if (value == null)
                {
                    return;
                }
                this.treeColumnsFrmViewConnections.AddRange(value);
            }
        }

        /// <summary>
        /// Backs TreeListColumnsPrivateVault.
        /// </summary>
        public TreeListColumnInfo[] TreeColumnsPrivateVaultArray
        {
            get
            {
                return this.treeColumnsPrivateVault.ToArray();
            }
            set
            {
                this.treeColumnsPrivateVault.Clear();
                if (value == null)
                {
                    return;
                }
                this.treeColumnsPrivateVault.AddRange(value);
            }
        }

        /// <summary>
        /// The live column layout for the main tree. Its contents are replaced whenever
        /// TreeColumnsArray is assigned.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public List<TreeListColumnInfo> TreeListColumns
        {
            get
            {
                return this.treeColumns;
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public List<TreeListColumnInfo> TreeListColumnsFrmSelectCredential
        {
            get
            {
                return this.treeColumnsFrmSelectCredential;
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public List<TreeListColumnInfo> TreeListColumnsFrmSelectHost
        {
            get
            {
                return this.treeColumnsFrmSelectHost;
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public List<TreeListColumnInfo> TreeListColumnsFrmSelectPromptForCredential
        {
            get
            {
                return this.treeColumnsFrmSelectPromptForCredential;
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public List<TreeListColumnInfo> TreeListColumnsFrmSelectPromptForCredentialPrivateVault
        {
            get
            {
                return this.treeColumnsFrmSelectPromptForCredentialPrivateVault;
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public List<TreeListColumnInfo> TreeListColumnsFrmViewConnections
        {
            get
            {
                return this.treeColumnsFrmViewConnections;
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public List<TreeListColumnInfo> TreeListColumnsPrivateVault
        {
            get
            {
                return this.treeColumnsPrivateVault;
            }
        }

        /// <summary>
        /// The live favorites list. Duplicate ids are not filtered anywhere in this class.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public List<Guid> UserFavorites
        {
            get
            {
                return this.userFavorites;
            }
        }

        /// <summary>
        /// The serialized form of userFavorites. Order is kept from the array, and an empty list is
        /// skipped on save.
        /// </summary>
        public Guid[] UserFavoritesArray
        {
            get
            {
                return this.userFavorites.ToArray();
            }
            set
            {
                this.userFavorites.Clear();
                if (value == null)
                {
                    return;
                }
                this.userFavorites.AddRange(value);
            }
        }
        
        /// <summary>
        /// Set to a new GUID string by the constructor, then overwritten by any stored value on
        /// load.
        /// </summary>
        public String UUID { get; set; }

        [DefaultValue(false)]
        public bool UUIDRegistered { get; set; }

        /// <summary>
        /// Entries keep their array order through AddRange, so the priority order read back matches
        /// the order saved.
        /// </summary>
        public string[] VariablePriorityArray
        {
            get
            {
                return this.variablePriorityList.ToArray();
            }
            set
            {
                this.variablePriorityList.Clear();
                if (value == null)
                {
                    return;
                }
                this.variablePriorityList.AddRange(value);
            }
        }

        /// <summary>
        /// The live list behind VariablePriorityArray. Its order is the order that gets saved.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public List<string> VariablePriorityList
        {
            get
            {
                return this.variablePriorityList;
            }
        }

        /// <summary>
        /// Pairs of connection id and encrypted refresh token, managed the same way as
        /// GoToAssistRefreshTokens.
        /// </summary>
        public SerializableKeyValuePair<Guid, string>[] WaykDenRefreshTokens { get; set; }

        /// <summary>
        /// A private auto-property backing BitwardenDeviceId. XmlSerializer writes only public
        /// members, so only the public property appears in saved output.
        /// </summary>
        private string bitwardenDeviceId { get; set; }

        /// <summary>
        /// Upserts an encrypted token for one connection, after first pruning every pair whose
        /// connection id FindConnection no longer finds in the current data source engine. The
        /// result is assigned back as a new array, so references to the old array do not see the
        /// change. Example: pairs for A (found) and B (not found) plus a new token for C leave A
        /// and C, with C encrypted. C itself is not checked, because pruning runs before it is
        /// added.
        /// </summary>
        public void AddGoToAssistRefreshToken(Guid connectionId, string refreshToken)
        {
            if (GoToAssistRefreshTokens == null)
            {
                GoToAssistRefreshTokens = new SerializableKeyValuePair<Guid, string>[0];
            }

            // Works on a List copy so that entries can be removed and replaced by index before the
            // array is rebuilt.
            var refreshTokens = GoToAssistRefreshTokens.ToList();

            // Clean
            foreach (var invalidToken in refreshTokens.Where(x => Managers.EngineCurrencyManager.DataSourceEngine.FindConnection(x.Key, null) == null).ToList())
            {
                // The Where result is turned into a list before the loop, so removals do not
                // change the sequence being enumerated. Each pass removes the first pair with that
                // key, so two stale pairs sharing one key take two passes and both are removed.
                refreshTokens.Remove(refreshTokens.Find(x => x.Key == invalidToken.Key));
            }

            // FindIndex returns -1 when the id is absent, which chooses appending over replacing
            // in place.
            var index = refreshTokens.FindIndex(x => x.Key == connectionId);

            if (index == -1)
            {
                // The token is encrypted with the key from Key() before it is stored.
                // GetGoToAssistRefreshToken reverses this with DecryptBasic and the same key, so
                // the two calls must keep using one key.
                refreshTokens.Add(new SerializableKeyValuePair<Guid, string>(connectionId, BusinessManager.EncryptionService.EncryptBasic(refreshToken, Key())));
            }
            else
            {
                refreshTokens[index] = new SerializableKeyValuePair<Guid, string>(connectionId, BusinessManager.EncryptionService.EncryptBasic(refreshToken, Key()));
            }

            // Assigning a new array is what makes the change visible to the serializer and to
            // later reads.
            GoToAssistRefreshTokens = refreshTokens.ToArray();
        }

        /// <summary>
        /// Null, empty or whitespace ids are ignored. There is no duplicate check, so adding the
        /// same id twice stores it twice, and RemoveHiddenWarning then has to be called twice to
        /// clear it.
        /// </summary>
        public void AddHiddenWarning(string warningId)
        {
            if (string.IsNullOrWhiteSpace(warningId))
            {
                return;
            }

            this.hiddenWarnings.Add(warningId);
        }

        /// <summary>
        /// The same upsert as AddGoToAssistRefreshToken, but keyed by username and without the
        /// pruning step, so pairs stay until DeleteLastPassTwoFactorTrustTokens removes them.
        /// Usernames compare with ordinal string equality, so "User" and "user" get separate
        /// entries.
        /// </summary>
        public void AddLastPassTrustDeviceToken(string username, string token)
        {
            if (LastPassTwoFactorTrustTokens == null)
            {
                LastPassTwoFactorTrustTokens = new SerializableKeyValuePair<string, string>[0];
            }

            var lastPassTokens = LastPassTwoFactorTrustTokens.ToList();

            var index = lastPassTokens.FindIndex(x => x.Key == username);

            if (index == -1)
            {
                lastPassTokens.Add(new SerializableKeyValuePair<string, string>(username, BusinessManager.EncryptionService.EncryptBasic(token, Key())));
            }
            else
            {
                lastPassTokens[index] = new SerializableKeyValuePair<string, string>(username, BusinessManager.EncryptionService.EncryptBasic(token, Key()));
            }

            LastPassTwoFactorTrustTokens = lastPassTokens.ToArray();
        }

        /// <summary>
        /// The same prune-then-upsert flow as AddGoToAssistRefreshToken, applied to
        /// WaykDenRefreshTokens.
        /// </summary>
        public void AddWaykDenRefreshToken(Guid connectionId, string refreshToken)
        {
            if (WaykDenRefreshTokens == null)
            {
                WaykDenRefreshTokens = new SerializableKeyValuePair<Guid, string>[0];
            }

            var refreshTokens = WaykDenRefreshTokens.ToList();

            // Clean
            foreach (var invalidToken in refreshTokens.Where(x => Managers.EngineCurrencyManager.DataSourceEngine.FindConnection(x.Key, null) == null).ToList())
            {
                // FirstOrDefault picks the same pair that Find picks in the GoToAssist variant:
                // the first one with the stale key.
                refreshTokens.Remove(refreshTokens.FirstOrDefault(x => x.Key == invalidToken.Key));
            }

            var index = refreshTokens.FindIndex(x => x.Key == connectionId);

            if (index == -1)
            {
                refreshTokens.Add(new SerializableKeyValuePair<Guid, string>(connectionId, BusinessManager.EncryptionService.EncryptBasic(refreshToken, Key())));
            }
            else
            {
                refreshTokens[index] = new SerializableKeyValuePair<Guid, string>(connectionId, BusinessManager.EncryptionService.EncryptBasic(refreshToken, Key()));
            }

            WaykDenRefreshTokens = refreshTokens.ToArray();

        }

        /// <summary>
        /// Guid.Empty counts as no id and is ignored. Otherwise every pair with the id is dropped,
        /// not only the first, and a new array is assigned.
        /// </summary>
        public void DeleteGoToAssistRefreshTokens(Guid connectionID)
        {
            if (connectionID == default(Guid))
            {
                return;
            }

            GoToAssistRefreshTokens = GoToAssistRefreshTokens.Where(x => x.Key != connectionID).ToArray();
        }

        /// <summary>
        /// A null or empty username returns early. Every pair whose key is ordinally equal to the
        /// username is removed.
        /// </summary>
        public void DeleteLastPassTwoFactorTrustTokens(string username)
        {
            if (string.IsNullOrEmpty(username))
            {
                return;
            }

            LastPassTwoFactorTrustTokens = LastPassTwoFactorTrustTokens.Where(x => x.Key != username).ToArray();
        }

        /// <summary>
        /// Same as DeleteGoToAssistRefreshTokens, applied to WaykDenRefreshTokens.
        /// </summary>
        public void DeleteWaykDenRefreshTokens(Guid connectionID)
        {
            if (connectionID == default(Guid))
            {
                return;
            }

            WaykDenRefreshTokens = WaykDenRefreshTokens.Where(x => x.Key != connectionID).ToArray();
        }

        /// <summary>
        /// Stops SetOpenedNodes and SetFavoritesOpenedNodes from recording; the Get methods keep
        /// working. It is a single flag rather than a counter, so one EnableSaveStates call undoes
        /// any number of Disable calls.
        /// </summary>
        public void DisableSaveStates()
        {
            this.saveStates = false;
        }

        public void EnableSaveStates()
        {
            this.saveStates = true;
        }

        /// <summary>
        /// Returns the ClosedRoots of the first record whose DataSourceID matches, or a new empty
        /// array when none matches. It matches on DataSourceID alone, whereas GetOpenedNodes also
        /// compares RepositoryID through IsDataSource. The array returned is the stored instance
        /// itself.
        /// </summary>
        public int[] GetClosedRoots(Guid dataSourceID)
        {
            foreach (OpenedNodeInfo nodeSource in this.OpenedNodeListByDataSource)
            {
                if (nodeSource.DataSourceID == dataSourceID)
                {
                    return nodeSource.ClosedRoots;
                }
            }
            return new int[0];
        }

        /// <summary>
        /// Favorites records are created without a repository, so matching on DataSourceID finds
        /// the record that SetFavoritesOpenedNodes wrote.
        /// </summary>
        public int[] GetFavoritesClosedRoots(Guid dataSourceID)
        {
            foreach (OpenedNodeInfo od in this.OpenedFavoritesNodeListByDataSource)
            {
                if (od.DataSourceID == dataSourceID)
                {
                    return od.ClosedRoots;
                }
            }
            return new int[0];
        }

        /// <summary>
        /// Returns the stored Nodes array of the first matching favorites record, or a new empty
        /// array when there is none.
        /// </summary>
        public string[] GetFavoritesOpenedNodes(Guid dataSourceID)
        {
            foreach (OpenedNodeInfo od in this.OpenedFavoritesNodeListByDataSource)
            {
                if (od.DataSourceID == dataSourceID)
                {
                    return od.Nodes;
                }
            }
            return new string[0];
        }

        /// <summary>
        /// Returns string.Empty when the array is null, empty, or has no pair for the id. Otherwise
        /// it decrypts the stored value with the same key that AddGoToAssistRefreshToken used.
        /// </summary>
        public string GetGoToAssistRefreshToken(Guid connectionId)
        {
            if (GoToAssistRefreshTokens == null || !GoToAssistRefreshTokens.Any())
            {
                return string.Empty;
            }

            // FirstOrDefault yields null when no key matches, and the next check turns that into
            // string.Empty.
            var item = GoToAssistRefreshTokens.FirstOrDefault(x => x.Key == connectionId);

            if (item == null)
            {
                return string.Empty;
            }

            return BusinessManager.EncryptionService.DecryptBasic(item.Value, Key());
        }

        /// <summary>
        /// Looks up the pair by ordinal username equality and decrypts its value with the same key
        /// that AddLastPassTrustDeviceToken used; string.Empty covers every case where no pair is
        /// found.
        /// </summary>
        public string GetLastPassTwoFactorTrustToken(string username)
        {
            if (LastPassTwoFactorTrustTokens == null || !LastPassTwoFactorTrustTokens.Any())
            {
                return string.Empty;
            }

            var item = LastPassTwoFactorTrustTokens.FirstOrDefault(x => x.Key == username);

            if (item == null)
            {
                return string.Empty;
            }

            return BusinessManager.EncryptionService.DecryptBasic(item.Value, Key());
        }

        /// <summary>
        /// Matches through IsDataSource, which treats a default repository id the same as the empty
        /// string that the RepositoryID setter stores. Returns the stored Nodes array itself, or a
        /// new empty array when nothing matches.
        /// </summary>
        public string[] GetOpenedNodes(Guid dataSourceID, string repositoryID)
        {
            foreach (OpenedNodeInfo nodeSource in this.OpenedNodeListByDataSource)
            {
                if (nodeSource.IsDataSource(dataSourceID, repositoryID))
                {
                    return nodeSource.Nodes;
                }
            }
            return new string[0];
        }

        /// <summary>
        /// The first record with an ordinally equal ID wins. It returns null rather than empty when
        /// there is none, so callers can tell an unsaved placement from a saved empty value.
        /// </summary>
        public string GetPlacement(string placementId)
        {
            foreach (Placement plm in this.placementList)
            {
                if (plm.ID == placementId)
                {
                    return plm.Value;
                }
            }
            return null;
        }

        /// <summary>
        /// Same lookup and decryption as GetGoToAssistRefreshToken, over WaykDenRefreshTokens.
        /// </summary>
        public string GetWaykDenRefreshToken(Guid connectionId)
        {
            if (WaykDenRefreshTokens == null || !WaykDenRefreshTokens.Any())
            {
                return string.Empty;
            }

            var item = WaykDenRefreshTokens.FirstOrDefault(x => x.Key == connectionId);

            if (item == null)
            {
                return string.Empty;
            }

            return BusinessManager.EncryptionService.DecryptBasic(item.Value, Key());
        }

        /// <summary>
        /// Ignores blank ids. List.Remove drops only the first matching entry, so an id added twice
        /// needs two calls.
        /// </summary>
        public void RemoveHiddenWarning(string warningId)
        {
            if (string.IsNullOrWhiteSpace(warningId))
            {
                return;
            }

            this.hiddenWarnings.Remove(warningId);
        }

        /// <summary>
        /// Clears only the live list. The change reaches stored output on the next save, through
        /// PlacementArray.
        /// </summary>
        public void ResetPlacements()
        {
            this.placementList.Clear();
        }

        /// <summary>
        /// Replaces or deletes by ID. The loop keeps the last record whose ID matches, removes it
        /// and reuses the object; if none matched, a new Placement is made. A null value stops
        /// after the removal, so SavePlacement(id, null) deletes the placement; otherwise the
        /// record is appended at the end. Example: [a=1, b=2] with SavePlacement("a", "3") gives
        /// [b=2, a=3].
        /// </summary>
        public void SavePlacement(string placementId, string value)
        {
            Placement removePlacement = null;
            foreach (Placement plm in this.placementList)
            {
                // The loop has no break, so when several records share the ID, only the last one
                // is picked and removed.
                if (plm.ID == placementId)
                {
                    removePlacement = plm;
                }
            }
            if (removePlacement != null)
            {
                this.placementList.Remove(removePlacement);
            }
            else
            {
                removePlacement = new Placement();
            }
            // Checked after the removal, so a null value deletes the placement rather than leaving
            // it in place.
            if (value == null)
            {
                return;
            }
            // ID is assigned again even for a reused record; for a newly created one, this is what
            // names it.
            removePlacement.ID = placementId;
            removePlacement.Value = value;
            this.placementList.Add(removePlacement);
        }

        /// <summary>
        /// Does nothing while saveStates is false. Otherwise it overwrites Nodes and ClosedRoots on
        /// the first record for the data source, or appends a new record. The arrays are stored as
        /// given, not copied, so later changes the caller makes to them show up in the stored
        /// state.
        /// </summary>
        public void SetFavoritesOpenedNodes(Guid dataSourceID, String[] nodes, int[] closedRoots)
        {
            if (!this.saveStates)
            {
                return;
            }

            foreach (OpenedNodeInfo od in this.OpenedFavoritesNodeListByDataSource)
            {
                if (od.DataSourceID == dataSourceID)
                {
                    od.Nodes = nodes;
                    od.ClosedRoots = closedRoots;
                    return;
                }
            }
            OpenedNodeInfo nodeSource = new OpenedNodeInfo();
            nodeSource.DataSourceID = dataSourceID;
            nodeSource.Nodes = nodes;
            nodeSource.ClosedRoots = closedRoots;
            this.OpenedFavoritesNodeListByDataSource.Add(nodeSource);
        }
        /// <summary>
        /// Keyed by data source and repository through IsDataSource. A new record's RepositoryID
        /// goes through the setter, which stores the default repository as an empty string, so
        /// later lookups using either form match. The whole call is skipped while saveStates is
        /// false.
        /// </summary>
        public void SetOpenedNodes(Guid dataSourceID, string repositoryID, String[] nodes, int[] closedRoots)
        {
            if (!this.saveStates)
            {
                return;
            }

            foreach (OpenedNodeInfo nodeSource in this.OpenedNodeListByDataSource)
            {
                if (nodeSource.IsDataSource(dataSourceID, repositoryID))
                {
                    nodeSource.Nodes = nodes;
                    nodeSource.ClosedRoots = closedRoots;
                    return;
                }
            }
            OpenedNodeInfo nodeInfo = new OpenedNodeInfo();
            nodeInfo.DataSourceID = dataSourceID;
            nodeInfo.RepositoryID = repositoryID;
            nodeInfo.Nodes = nodes;
            nodeInfo.ClosedRoots = closedRoots;
            this.OpenedNodeListByDataSource.Add(nodeInfo);
        }

        /// <summary>
        /// XmlSerializer calls a ShouldSerialize method matched to a property by name before
        /// writing that property. Returning false for an empty array keeps the property out of the
        /// document, so its setter never runs on load and the list stays empty, as constructed.
        /// </summary>
        public bool ShouldSerializeAnalyticsOpenedConnectionEventsArray()
        {
            return !this.AnalyticsOpenedConnectionEventsArray.IsNullOrEmpty();
        }

        public bool ShouldSerializeExcludedLicenseNotificationsArray()
        {
            return !this.ExcludedLicenseNotificationsArray.IsNullOrEmpty();
        }

        public bool ShouldSerializeFilesToDeleteAtNextStartUpArray()
        {
            return !this.FilesToDeleteAtNextStartUpArray.IsNullOrEmpty();
        }

        /// <summary>
        /// Uses the filtered FilterArray, so a filter list holding only blank entries counts as
        /// empty and is not written.
        /// </summary>
        public bool ShouldSerializeFilterArray()
        {
            return !this.FilterArray.IsNullOrEmpty();
        }

        /// <summary>
        /// Tests the stored token array itself rather than a copy of a list.
        /// </summary>
        public bool ShouldSerializeGoToAssistRefreshTokens()
        {
            return !this.GoToAssistRefreshTokens.IsNullOrEmpty();
        }

        public bool ShouldSerializeIgnoredNotificationArray()
        {
            return !IgnoredNotificationArray.IsNullOrEmpty();
        }

        public bool ShouldSerializeIgnoredSystemMessageArray()
        {
            return !IgnoredSystemMessageArray.IsNullOrEmpty();
        }

        public bool ShouldSerializeKeyAgentLoadedPrivateKeyFilesArray()
        {
            return !KeyAgentLoadedPrivateKeyFilesArray.IsNullOrEmpty();
        }

        public bool ShouldSerializeLastClosePromptArray()
        {
            return !LastClosePromptArray.IsNullOrEmpty();
        }

        public bool ShouldSerializeLastOpenPromptArray()
        {
            return !LastOpenPromptArray.IsNullOrEmpty();
        }

        public bool ShouldSerializeLastOpenTicketArray()
        {
            return !LastOpenTicketArray.IsNullOrEmpty();
        }

        /// <summary>
        /// Also requires the global trust mode not to be Never. When OptionService.Options is null,
        /// the ?. yields null, which is not equal to Never, so stored tokens are still written.
        /// When the mode is Never, the tokens are left out of saved output even though the
        /// in-memory array still holds them.
        /// </summary>
        public bool ShouldSerializeLastPassTwoFactorTrustTokens()
        {
            return !LastPassTwoFactorTrustTokens.IsNullOrEmpty() && OptionService.Options?.LastPassTwoFactorTrustMode != LastPassTwoFactorAuthenticationTrustMode.Never;
        }

        public bool ShouldSerializeLastTeamViewerArray()
        {
            return !LastTeamViewerArray.IsNullOrEmpty();
        }

        public bool ShouldSerializeOnePasswordWebRememberMeArray()
        {
            return !OnePasswordWebRememberMeArray.IsNullOrEmpty();
        }

        /// <summary>
        /// Uses the filtered QuickConnectArray, so only non-blank entries count toward writing it.
        /// </summary>
        public bool ShouldSerializeQuickConnectArray()
        {
            return !this.QuickConnectArray.IsNullOrEmpty();
        }

        public bool ShouldSerializeTrayNotifierIDsArray()
        {
            return !this.TrayNotifierIDsArray.IsNullOrEmpty();
        }

        public bool ShouldSerializeUserFavoritesArray()
        {
            return !UserFavoritesArray.IsNullOrEmpty();
        }

        public bool ShouldSerializeVariablePriorityArray()
        {
            return !VariablePriorityArray.IsNullOrEmpty();
        }

        /// <summary>
        /// The one key shared by every EncryptBasic and DecryptBasic call in this class. Changing
        /// it means the Get...Token methods would no longer recover tokens saved under the previous
        /// key.
        /// </summary>
        private static string Key()
        {
            return "{ENCRYPTION-KEY-PLACEHOLDER}";
        }

        /// <summary>
        /// Called at the end of the constructor, after all other defaults have been assigned.
        /// </summary>
        private void Initialize()
        {
            this.InstallationID = string.Empty;
            this.InstallationIDHash = string.Empty;
        }

        /// <summary>
        /// The expansion state of one tree for one data source and repository: the Nodes strings
        /// and the ClosedRoots values, read and written as a whole by the Set and Get methods of
        /// the outer class.
        /// </summary>
        [Serializable]
        public class OpenedNodeInfo
        {
            /// <summary>
            /// Holds the normalized value, with the default repository kept as an empty string.
            /// </summary>
            private string repositoryId;

            /// <summary>
            /// Starts with empty arrays and an empty repository, so a record loaded without those
            /// elements, which the ShouldSerialize methods below can omit, still has non-null
            /// values.
            /// </summary>
            public OpenedNodeInfo()
            {
                this.RepositoryID = string.Empty;
                this.ClosedRoots = new int[0];
                this.Nodes = new String[0];
            }

            public int[] ClosedRoots { get; set; }

            public Guid DataSourceID { get; set; }

            public String[] Nodes { get; set; }

            [DefaultValue("")]
            public string RepositoryID
            {
                get { return this.repositoryId; }
                set
                {
                    // RepositoryManager.IsDefault decides which ids count as the default
                    // repository. Those are stored as empty, so records written with either form
                    // compare equal in IsDataSource.
                    if (RepositoryManager.IsDefault(value))
                    {
                        value = string.Empty;
                    }
                    this.repositoryId = value;
                }
            }

            /// <summary>
            /// Applies the same normalization to the argument before the ordinal comparison, so it
            /// lines up with the stored form. Example: a record saved with a default repository id
            /// holds "", and a lookup passing that same id is also turned into "" and matches.
            /// </summary>
            public bool IsDataSource(Guid dataSourceId, string repositoryID)
            {
                if (RepositoryManager.IsDefault(repositoryID))
                {
                    repositoryID = string.Empty;
                }
                return this.DataSourceID == dataSourceId && this.RepositoryID == repositoryID;
            }

            /// <summary>
            /// Empty arrays are left out of saved output, and the constructor's empty arrays take
            /// their place on load.
            /// </summary>
            public bool ShouldSerializeClosedRoots()
            {
                return !this.ClosedRoots.IsNullOrEmpty();
            }

            public bool ShouldSerializeNodes()
            {
                return !this.Nodes.IsNullOrEmpty();
            }
        }

        /// <summary>
        /// A plain ID and value pair stored in placementList. SavePlacement and GetPlacement
        /// compare ID with ordinal string equality, so IDs that differ only in case are separate
        /// placements.
        /// </summary>
        public class Placement
        {
            public String ID { get; set; }

            public String Value { get; set; }
        }
    }
}
