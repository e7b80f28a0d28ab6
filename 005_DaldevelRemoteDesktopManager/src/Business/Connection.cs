using System;
using System.Collections.Generic;
using Daldevel.RemoteDesktopManager.Business.Connections;
using Daldevel.RemoteDesktopManager.Business.Connections.Attributes;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;
using Newtonsoft.Json;
using Core.Graphics;
using Daldevel.Cryptography;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Managers;
using RemoteDesktopManager.AddOn;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// An entry of a data source: a session, a group, a credential, a document or a data entry, with its settings.
    /// </summary>
    public class Connection : IDisposable
    {
        /// <summary>
        /// The credential IDs that stand for a way of resolving credentials rather than for an entry.
        /// </summary>
        private static readonly string[] StaticCredentialIDs =
        {
            "0C0C8D0A-CE6D-40E7-84D0-343D488E2DBA", // Credential entry
            "9F3C3BCF-068A-4927-B996-CA52154CAE3B", // My personal credential
            "245A4245-48E7-4DF5-9C4C-11861D8E1F81", // Personal credential
            "B87B29D9-9239-4D7B-86D8-9B53DCD3BA9F", // None
            "1310CF82-6FAB-4B7A-9EEA-3E2E451CA2CF", // Inherited
            "E2CC9029-CA3A-4308-BA54-16D5029BC8ED", // Parent
            "88E4BE76-4C5B-4694-AA9C-D53B7E0FE0DC", // Private vault
            "56EDBCA3-E76A-457B-8F6A-6B78F3D084CE"  // PAM
        };

        private string group = string.Empty;
        private string groupMain;

        private string groupNameFormatted;

        private Daldevel.Drawing.Image largeImage;

        private string nameExpanded;

        private string nameFormatted;

        private Daldevel.Drawing.Image smallImage;

        private bool overrideApplied;

        public ActiveDirectoryConsoleConnection ActiveDirectoryConsole { get; set; } = new ActiveDirectoryConsoleConnection();

        public AddOnConnection AddOn { get; set; } = new AddOnConnection();

        public bool AllowClipboard { get; set; }

        public bool AllowPasswordVariable { get; set; }

        public bool AlternalteHostVPNBefore { get; set; }

        public string[] AlternateHostList { get; set; } = new string[0];

        public AlternateHostMode AlternateHostMode { get; set; }

        public string AlternateHosts { get; set; }

        public string AlternateShell { get; set; }

        public ApplicationIntegrationMode ApplicationIntegrationMode { get; set; }

        public AuthentificationLevel AuthentificationLevel { get; set; }

        public bool AutoReconnection { get; set; }

        public AzureStorageConnection AzureStorage { get; set; } = new AzureStorageConnection();

        public BeyondTrustPasswordSafeConsoleConnection BeyondTrustPasswordSafeConsole { get; set; } = new BeyondTrustPasswordSafeConsoleConnection();

        public BoxNetConnection BoxNet { get; set; } = new BoxNetConnection();

        public Connection[] Children { get; set; } = new Connection[0];

        public CitrixConnection Citrix { get; set; } = new CitrixConnection();

        [SensitiveProperty(SensitivePropertyType.Password)]
        public string ClearTextPassword { get; set; }

        public CmdConnection Cmd { get; set; } = new CmdConnection();

        public string CommandLine { get; set; }

        public string CommandLineWorkingDirectory { get; set; }

        public static ConnectionConstructorType ConnectionConstructorType { get; set; }

        public string ConnectionSubType { get; set; }

        public ConnectionType ConnectionType { get; set; }

        [XmlIgnore]
        [JsonIgnore]
        public string ConnectionTypeName => ConnectionTypeManager.GetTypeName(this);

        public bool Console { get; set; }

        public string ContactReference { get; set; }

        public string CreatedBy { get; set; }

        public DateTime? CreationDateTime { get; set; }

        public string CreationSource { get; set; }

        public string CredentialConnectionGroup { get; set; }

        public string CredentialConnectionID { get; set; }

        public string CredentialConnectionSavedPath { get; set; }

        public string CredentialDynamicDescription { get; set; }

        public string CredentialDynamicValue { get; set; }

        public CredentialInheritedMode CredentialInheritedMode { get; set; }

        public string CredentialPrivateVaultSearchString { get; set; }

        public CredentialsConnection Credentials { get; set; } = new CredentialsConnection();

        public string CustomPort { get; set; }

        public CyberArkPSMConnection CyberArkPSM { get; set; } = new CyberArkPSMConnection();

        public DamewareConnection Dameware { get; set; } = new DamewareConnection();

        public string Data { get; set; }

        public DataEntryConnection DataEntry { get; set; } = new DataEntryConnection();

        public string DataFileName { get; set; }

        public DataReportConnection DataReport { get; set; } = new DataReportConnection();

        public Guid DataSourceID { get; set; }

        public string Description { get; set; }

        public DescriptionMode DescriptionMode { get; set; }

        public string DescriptionRtf { get; set; }

        public string DescriptionUrl { get; set; }

        public string DescriptionUrlFormatted { get; set; }

        public DeskRollConnection DeskRoll { get; set; } = new DeskRollConnection();

        public bool DesktopComposition { get; set; }

        public bool DisableBitmapCache { get; set; }

        public bool DisableCursorSetting { get; set; }

        public bool DisableFullWindowDrag { get; set; }

        public bool DisableMenuAnims { get; set; }

        public bool DisableThemes { get; set; }

        public bool DisableUserSpecificSettings { get; set; }

        public bool DisableWallpaper { get; set; }

        public bool DisplayConnectionBar { get; set; }

        public ConnectionDisplayMode DisplayMode { get; set; }

        public DisplayMonitor DisplayMonitor { get; set; }

        public DocumentConnection Document { get; set; } = new DocumentConnection();

        public DropBoxConnection DropBox { get; set; } = new DropBoxConnection();

        public byte[] EmbeddedData { get; set; } = new byte[0];

        public EmbeddedDataInfo EmbeddedDataInfo { get; set; }

        public bool Encrypt { get; set; }

        public ConnectionEvents Events { get; set; } = new ConnectionEvents();

        public bool ExcludeFromNotifications { get; set; }

        [XmlIgnore]
        [JsonIgnore]
        public IImage FavoriteImage { get; set; }

        public FavoriteStatus FavoriteStatus { get; set; }

        public FileExplorerConnection FileExplorer { get; set; } = new FileExplorerConnection();

        public bool FontSmoothing { get; set; }

        public static bool ForceResolveSensitives { get; set; }

        public FtpConnection Ftp { get; set; } = new FtpConnection();

        public bool GoOfflineOnConnect { get; set; }

        public GoogleCloudConnection GoogleCloud { get; set; } = new GoogleCloudConnection();

        public GoogleDriveConnection GoogleDrive { get; set; } = new GoogleDriveConnection();

        public GotoAssistConnection GotoAssist { get; set; } = new GotoAssistConnection();

        /// <summary>
        /// The groups the entry is filed in; a change makes the main group follow it.
        /// </summary>
        public string Group
        {
            get => group;
            set
            {
                group = value;
                groupMain = null;
            }
        }

        public GroupConnection GroupDetails { get; set; } = new GroupConnection();

        /// <summary>
        /// The first of the groups the entry is filed in; taken from Group until set to another one.
        /// </summary>
        public string GroupMain
        {
            get
            {
                if (string.IsNullOrEmpty(groupMain))
                {
                    groupMain = Connection.SplitGroup(Group).FirstOrDefault() ?? string.Empty;
                }

                return groupMain;
            }
            set { groupMain = value; }
        }

        public string GroupMainWithParent { get; set; }

        /// <summary>
        /// The group's name as the tree and the recent list show it; the main group until a format sets it.
        /// </summary>
        [XmlIgnore]
        [JsonIgnore]
        public string GroupNameFormatted
        {
            get => groupNameFormatted ?? GroupMain;
            set => groupNameFormatted = value;
        }

        [XmlIgnore]
        [JsonIgnore]
        public string[] Groups => Connection.SplitGroup(Group);

        public bool HasContact { get; set; }

        public bool HasImage { get; set; }

        [XmlIgnore]
        [JsonIgnore]
        public string Host
        {
            get { return ConnectionTypeManager.GetHost(this); }
            set { ConnectionTypeManager.SetHost(this, value); }
        }

        public string HostConnectionID { get; set; }

        public string HostConnectionSavedPath { get; set; }

        public HostConnection HostDetails { get; set; } = new HostConnection();

        [XmlIgnore]
        [JsonIgnore]
        public string HostDomain
        {
            get { return ConnectionTypeManager.GetHostDomain(this); }
            set { ConnectionTypeManager.SetHostDomain(this, value); }
        }

        public string HostExpanded { get; set; }

        [XmlIgnore]
        [JsonIgnore]
        public string HostExtended => ConnectionTypeManager.GetHostExtended(this);

        [XmlIgnore]
        [JsonIgnore]
        public string HostFull
        {
            get { return ConnectionTypeManager.GetHostFull(this); }
            set { ConnectionTypeManager.SetHostFull(this, value); }
        }

        [XmlIgnore]
        [JsonIgnore]
        public bool HostHasPromptForCredentials => ConnectionTypeManager.GetHostHasPromptForCredentials(this);

        [XmlIgnore]
        [JsonIgnore]
        public string HostPassword
        {
            get { return ConnectionTypeManager.GetHostPassword(this); }
            set { ConnectionTypeManager.SetHostPassword(this, value); }
        }

        [XmlIgnore]
        [JsonIgnore]
        public int HostPort
        {
            get { return ConnectionTypeManager.GetHostPort(this); }
            set { ConnectionTypeManager.SetHostPort(this, value); }
        }

        public HostSourceMode HostSourceMode { get; set; }

        [XmlIgnore]
        [JsonIgnore]
        public string HostUrl => ConnectionTypeManager.GetHostUrl(this);

        [XmlIgnore]
        [JsonIgnore]
        public string HostUserName
        {
            get { return ConnectionTypeManager.GetHostUserName(this); }
            set { ConnectionTypeManager.SetHostUserName(this, value); }
        }

        [XmlIgnore]
        [JsonIgnore]
        public string HostWithPort
        {
            get { return ConnectionTypeManager.GetHostWithPort(this); }
            set { ConnectionTypeManager.SetHostWithPort(this, value); }
        }

        public HubConnection Hub { get; set; } = new HubConnection();

        public HyperVConnection HyperV { get; set; } = new HyperVConnection();

        public Guid ID { get; set; } = Guid.NewGuid();

        public IDracConnection IDrac { get; set; } = new IDracConnection();

        public ILOConnection ILO { get; set; } = new ILOConnection();

        public ITermConnection ITerm { get; set; } = new ITermConnection();

        public byte[] Image { get; set; }

        public string ImageMD5 { get; set; }

        public string ImageName { get; set; }

        public string ImportSource { get; set; }

        public bool IncludeInFavorite { get; set; }

        public IntelConnection Intel { get; set; } = new IntelConnection();

        public IntelligentCacheAction IntelligentCacheAction { get; set; }

        public InventoryReportConnection InventoryReport { get; set; } = new InventoryReportConnection();

        [XmlIgnore]
        [JsonIgnore]
        public bool IsChild => Parent != null;

        public bool IsDynamic { get; set; }

        public bool IsExpired { get; set; }

        public bool IsExpiredPassport { get; set; }

        public bool IsExpiredSoftwareRenewal { get; set; }

        public bool IsExpiredWarranty { get; set; }

        public bool IsExternalRepository { get; set; }

        public bool IsJump { get; set; }

        public bool IsLinux { get; set; }

        public static bool IsLoading { get; set; }

        public bool IsMac { get; set; }

        public bool IsPrepared { get; set; }

        public bool IsPrivate { get; set; }

        public bool IsQuickConnect { get; set; }

        public bool IsSecureGroup { get; set; }

        public bool IsShortcut { get; set; }

        public bool IsShortcutRoot { get; set; }

        [XmlIgnore]
        [JsonIgnore]
        public bool IsTemplate => SharedTemplate || LocalTemplate;

        public bool IsWindowsOrUnknown { get; set; }

        public ConnectionJump Jump { get; set; } = new ConnectionJump();

        public JumpCommandConnection JumpCommand { get; set; } = new JumpCommandConnection();

        public KeyboardHook KeyboardHook { get; set; }

        /// <summary>
        /// The image of the entry's kind (its custom image, else its type's) until one is set.
        /// </summary>
        [XmlIgnore]
        [JsonIgnore]
        public Daldevel.Drawing.Image LargeImage
        {
            get => largeImage ?? Daldevel.Drawing.Image.FromIImage(ImageManager.GetLargeImage(this));
            set => largeImage = value;
        }

        public bool LocalTemplate { get; set; }

        public LogMeInConnection LogMeIn { get; set; } = new LogMeInConnection();

        public ConnectionMetaInformation MetaInformation { get; set; } = new ConnectionMetaInformation();

        public string Name { get; set; } = string.Empty;

        /// <summary>
        /// The name with its variables expanded; the entry's name until an expansion sets it. Not
        /// saved, so a renamed entry and its copies show their own name.
        /// </summary>
        [XmlIgnore]
        [JsonIgnore]
        public string NameExpanded
        {
            get => nameExpanded ?? Name;
            set => nameExpanded = value;
        }

        /// <summary>
        /// The name as the tree shows and filters it; the entry's name until a format sets it.
        /// </summary>
        [XmlIgnore]
        [JsonIgnore]
        public string NameFormatted
        {
            get => nameFormatted ?? Name;
            set => nameFormatted = value;
        }

        [XmlIgnore]
        [JsonIgnore]
        public string NameFull => string.IsNullOrEmpty(GroupMain) ? Name : GroupMain + "\\" + Name;

        public OfflineAction OfflineAction { get; set; }

        public string OfflineOriginalData { get; set; }

        public bool OpenEmbedded { get; set; }

        public string PamCredentialID { get; set; }

        public string PamCredentialName { get; set; }

        [XmlIgnore]
        [JsonIgnore]
        public Connection Parent { get; set; }

        /// <summary>
        /// The folder a folder entry stands in (empty at the root); another entry's own folder.
        /// </summary>
        [XmlIgnore]
        [JsonIgnore]
        public string ParentGroupName => ConnectionType == ConnectionType.Group ? BusinessHelper.GetDirectoryName(GroupMain) : GroupMain;

        public string PasswordAgoLabel { get; set; }

        public bool PermissionChanged { get; set; }

        public string PersonalConnectionID { get; set; }

        public DefaultBoolean PinEmbeddedMode { get; set; }

        public PowerShellConnection PowerShell { get; set; } = new PowerShellConnection();

        public string PrivateKeyConnectionID { get; set; }

        public bool PromptCredentials { get; set; }

        public ProxyTunnelConnection ProxyTunnel { get; set; } = new ProxyTunnelConnection();

        public PuttyConnection Putty { get; set; } = new PuttyConnection();

        public string QuickConnectValue { get; set; }

        public RDPConnection RDP { get; set; } = new RDPConnection();

        public string RDPFileName { get; set; }

        public RadminConnection Radmin { get; set; } = new RadminConnection();

        /// <summary>
        /// The height of a fixed screen size, read from the end of its name (S_1280x1024 gives
        /// 1024) or from the resolution the importers give its standard name (UXGA gives 1200);
        /// the bounds of its screen for a size that names none, as a full-screen entry opens
        /// maximized.
        /// </summary>
        [XmlIgnore]
        [JsonIgnore]
        public int RdpScreenHeight => this.ScreenSizePart(2);

        [XmlIgnore]
        [JsonIgnore]
        public int RdpScreenWidth => this.ScreenSizePart(1);

        private static readonly Dictionary<ScreenSize, string> StandardScreenSizes = new Dictionary<ScreenSize, string>
        {
            [ScreenSize.XGA_SXGAPLUS] = "1400x1050", [ScreenSize.WXGA_Propietary] = "1600x1024", [ScreenSize.UXGA] = "1600x1200", [ScreenSize.UVGA] = "1600x1280",
            [ScreenSize.QXGA] = "2048x1536", [ScreenSize.QSXGA] = "2560x2048", [ScreenSize.QUXGA] = "3200x2400", [ScreenSize.HDTV_WQUAD_UXGA] = "3840x2400"
        };

        private int ScreenSizePart(int group)
        {
            var match = System.Text.RegularExpressions.Regex.Match(StandardScreenSizes.TryGetValue(this.ScreenSize, out var size) ? size : this.ScreenSize.ToString(), @"(\d+)x(\d+)$");
            if (match.Success)
            {
                return int.Parse(match.Groups[group].Value);
            }

            var bounds = ScreenHelperService.GetDestinationScreen(this.DisplayMonitor).Bounds;
            return (int)(group == 1 ? bounds.Width : bounds.Height);
        }

        public ReconnectMode ReconnectMode { get; set; }

        public RecordingConnection Recording { get; set; } = new RecordingConnection();

        public string RemoteAppName { get; set; }

        public RemoteAssistanceConnection RemoteAssistance { get; set; } = new RemoteAssistanceConnection();

        public RemoteCommandConnection RemoteCommand { get; set; } = new RemoteCommandConnection();

        public string RepositoryID { get; set; }

        public RootConnection Root { get; set; } = new RootConnection();

        public RunAsConnection RunAsConnection { get; set; } = new RunAsConnection();

        public S3Connection S3 { get; set; } = new S3Connection();

        public ScpConnection Scp { get; set; } = new ScpConnection();

        public ScreenColor ScreenColor { get; set; }

        public ScreenConnectConnection ScreenConnect { get; set; } = new ScreenConnectConnection();

        public ScreenSize ScreenSize { get; set; }

        public ScriptConnection Script { get; set; } = new ScriptConnection();

        public ConnectionSecurity Security { get; set; } = new ConnectionSecurity();

        public Guid SecurityGroup { get; set; }

        public bool SecurityGroupInherited { get; set; }

        public SerializationMode SerializationMode { get; set; }

        public bool SharedTemplate { get; set; }

        public string ShellWorkingDirectory { get; set; }

        public SecurityRoleOverride ShowDocumentationTab { get; set; }

        public SkyDriveConnection SkyDrive { get; set; } = new SkyDriveConnection();

        /// <summary>
        /// The image of the entry's kind (its custom image, else its type's) until one is set.
        /// </summary>
        [XmlIgnore]
        [JsonIgnore]
        public Daldevel.Drawing.Image SmallImage
        {
            get => smallImage ?? Daldevel.Drawing.Image.FromIImage(ImageManager.GetSmallImage(this));
            set => smallImage = value;
        }

        public int SortPriority { get; set; }

        public SoundHook SoundHook { get; set; }

        public bool Span { get; set; }

        public SpiceworksConnection Spiceworks { get; set; } = new SpiceworksConnection();

        public SplunkConnection Splunk { get; set; } = new SplunkConnection();

        public ConnectionStats Stats { get; set; } = new ConnectionStats();

        public string Status { get; set; }

        public string StatusLockedBy { get; set; }

        public string StatusMessage { get; set; }

        public int SubMode { get; set; }

        public string SvgName { get; set; }

        public SyncConnection Sync { get; set; } = new SyncConnection();

        public string TabTitle { get; set; }

        public string Tag { get; set; }

        public TeamViewerConnection TeamViewer { get; set; } = new TeamViewerConnection();

        public TeamViewerConsoleConnection TeamViewerConsole { get; set; } = new TeamViewerConsoleConnection();

        public ConnectionTemplate Template { get; set; } = new ConnectionTemplate();

        public string TemplateGroup { get; set; }

        public string TemplateGroupData { get; set; }

        public string TemplateName { get; set; }

        public string TemplateSecurityGroup { get; set; }

        public string TemplateSourceID { get; set; }

        public TerminalConnection Terminal { get; set; } = new TerminalConnection();

        public TerminalConsoleConnection TerminalConsole { get; set; } = new TerminalConsoleConnection();

        public TerminalConnection TerminalMac { get; set; }

        public ToolConnection Tools { get; set; } = new ToolConnection();

        public ConnectionType Type { get; set; }

        public bool Undocked { get; set; }

        public DateTime? UpdateDateTime { get; set; }

        public string UpdateDateTimeString { get; set; }

        public string UpdatedBy { get; set; }

        public string Url { get; set; }

        public string UseHostRepository { get; set; }

        public ConnectionUserNameFormat UserNameFormat { get; set; }

        public Guid UserVaultMigrationID { get; set; }

        public bool UsesClipboard { get; set; }

        public bool UsesDevices { get; set; }

        public bool UsesHardDrives { get; set; }

        public bool UsesPrinters { get; set; }

        public bool UsesSerialPorts { get; set; }

        public bool UsesSmartDevices { get; set; }

        public VMRCConnection VMRC { get; set; } = new VMRCConnection();

        public VMWareConnection VMWare { get; set; } = new VMWareConnection();

        public VNCConnection VNC { get; set; } = new VNCConnection();

        public VPNConnection VPN { get; set; } = new VPNConnection();

        public string VPNName { get; set; }

        public VirtualBoxConnection VirtualBox { get; set; } = new VirtualBoxConnection();

        public VirtualPCConnection VirtualPC { get; set; } = new VirtualPCConnection();

        public DefaultBoolean Visibility { get; set; }

        public string WakeOnLANBroadcastIPAddress { get; set; }

        public int WakeOnLANPort { get; set; }

        public WaykConnection Wayk { get; set; } = new WaykConnection();

        public WaykDenConnection WaykDen { get; set; } = new WaykDenConnection();

        public WebConnection Web { get; set; } = new WebConnection();

        public WebBrowserApplication WebBrowserApplication { get; set; }

        public string WebBrowserUrl { get; set; }

        /// <summary>
        /// The entry's URL, as its host and full host are read from it.
        /// </summary>
        public string WebBrowserUrlMain => WebBrowserUrl;

        public WebDavConnection WebDav { get; set; } = new WebDavConnection();

        public WindowsVirtualPCConnection WindowsVirtualPC { get; set; } = new WindowsVirtualPCConnection();

        public XWindowConnection XWindow { get; set; } = new XWindowConnection();

        public XenServerConnection XenServer { get; set; } = new XenServerConnection();

        /// <summary>
        /// Splits a group value into its groups: several groups are separated by ';'.
        /// </summary>
        public static string[] SplitGroup(string group)
        {
            if (string.IsNullOrEmpty(group))
            {
                return new string[0];
            }

            return group.Split(';').Select(g => g.Trim()).Where(g => g.Length > 0).ToArray();
        }

        /// <summary>
        /// A root entry: the one entry of kind ConnectionRoot that holds the settings of a repository.
        /// </summary>
        public static Connection CreateRoot()
        {
            return new Connection
            {
                ConnectionType = ConnectionType.ConnectionRoot,
                Name = RootConnectionManager.DEFAULT_ROOT_NAME
            };
        }

        /// <summary>
        /// Gives the entry and all its sub entries new IDs.
        /// </summary>
        public static void ResetID(Connection connection)
        {
            if (connection == null)
            {
                return;
            }

            connection.ID = Guid.NewGuid();
            foreach (var child in connection.Children)
            {
                Connection.ResetID(child);
            }
        }

        public void AddChild(Connection child)
        {
            child.Parent = this;
            Children = Children.Concat(new[] { child }).ToArray();
        }

        public void RemoveChild(Connection child)
        {
            if (Children.Contains(child))
            {
                Children = Children.Where(c => c != child).ToArray();
                child.Parent = null;
            }
        }

        public bool IsType(ConnectionType connectionType)
        {
            return ConnectionType == connectionType;
        }

        public bool IsRemoteApp(string remoteAppName)
        {
            return string.Equals(RemoteAppName ?? string.Empty, remoteAppName ?? string.Empty, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Sets the group the entry is filed in, and its main group from it.
        /// </summary>
        public void ResetGroupMain(string group)
        {
            groupMain = Connection.SplitGroup(group).FirstOrDefault() ?? string.Empty;
        }

        /// <summary>
        /// Renames a group (and the groups below it) in the groups of the entry. True when one changed.
        /// </summary>
        public bool ReplaceGroup(string oldValue, string newValue)
        {
            var changed = false;
            var groups = Connection.SplitGroup(Group).Select(g =>
            {
                if (string.Equals(g, oldValue, StringComparison.OrdinalIgnoreCase))
                {
                    changed = true;
                    return newValue;
                }

                if (g.StartsWith(oldValue + "\\", StringComparison.OrdinalIgnoreCase))
                {
                    changed = true;
                    return newValue + g.Substring(oldValue.Length);
                }

                return g;
            }).ToArray();

            if (changed)
            {
                Group = string.Join(";", groups);
                ResetGroupMain(Group);
            }

            return changed;
        }

        public void ResetNameFormatted()
        {
            NameFormatted = null;
        }

        public void ResetVPN()
        {
            VPN = new VPNConnection();
        }

        public void ClearFavoriteStatus()
        {
            FavoriteStatus = FavoriteStatus.None;
            IncludeInFavorite = false;
        }

        /// <summary>
        /// Drops the credentials of the entry: the linked credential entry and the ones it keeps itself.
        /// </summary>
        public void ClearCredential()
        {
            CredentialConnectionID = null;
            CredentialConnectionGroup = null;
            CredentialConnectionSavedPath = null;
            CredentialDynamicValue = null;
            Credentials = new CredentialsConnection();
        }

        public int CompareTo(Connection other)
        {
            return string.Compare(NameFull, other?.NameFull, StringComparison.OrdinalIgnoreCase);
        }

        public Connection Clone()
        {
            return Clone(true, true);
        }

        public Connection Clone(bool deep)
        {
            return Clone(deep, true);
        }

        /// <summary>
        /// A deep copy keeps the ID and copies the settings objects too; a shallow one is a new
        /// entry with a new ID that shares them. saveLinkedItems keeps its sub entries (copied when
        /// deep).
        /// </summary>
        public Connection Clone(bool deep, bool saveLinkedItems)
        {
            var clone = (Connection)MemberwiseClone();
            if (deep)
            {
                Connection.CopySettings(this, clone);
            }
            else
            {
                clone.ID = Guid.NewGuid();
            }

            clone.Children = new Connection[0];
            if (saveLinkedItems)
            {
                foreach (var child in Children)
                {
                    clone.AddChild(deep ? child.Clone(true, true) : child);
                }
            }

            return clone;
        }

        /// <summary>
        /// A deep copy that keeps the entry's ID (the engine's cached root, a session's prepared
        /// entry); callers that make a new entry from it reset the ID themselves.
        /// </summary>
        public Connection Copy()
        {
            return Clone(true, true);
        }

        public IsOnlineParameter ToIsOnlineParameter()
        {
            return HostPort > 0 ? new IsOnlineParameter(Host, HostPort) : new IsOnlineParameter(Host);
        }

        public ConnectionMetaDataEntity ToMetaDataEntity()
        {
            return new ConnectionMetaDataEntity
            {
                ConnectionType = ConnectionType,
                Group = Group,
                Name = Name
            };
        }

        public ConnectionMetaDataEntity ToMetaData()
        {
            return ToMetaDataEntity();
        }

        public string GetMetaDataString()
        {
            return SerializationManager.SaveObjectToString(ToMetaData());
        }

        public void SetHost(string host)
        {
            ConnectionTypeManager.SetHost(this, host);
        }

        public void SetUserName(string userName)
        {
            ConnectionTypeManager.SetHostUserName(this, userName);
        }

        /// <summary>
        /// Sets the password of the entry; true when its kind keeps one and it was set.
        /// </summary>
        public bool SetPassword(string password)
        {
            return ConnectionTypeManager.SetHostPassword(this, password);
        }

        public static bool IsStaticCredentialID(string credentialConnectionID)
        {
            return !string.IsNullOrEmpty(credentialConnectionID) && StaticCredentialIDs.Contains(credentialConnectionID, StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Prepares an entry just read from its data source: links its sub entries to it.
        /// </summary>
        public void Initialize()
        {
            foreach (var child in Children)
            {
                child.Parent = this;
                child.Initialize();
            }
        }

        public bool IsTypeMatch(Connection connection)
        {
            return connection != null && ConnectionType == connection.ConnectionType && string.Equals(ConnectionSubType ?? string.Empty, connection.ConnectionSubType ?? string.Empty, StringComparison.OrdinalIgnoreCase);
        }

        public bool IsOfServerRole(ServerFeatureRole role)
        {
            switch (role)
            {
                case ServerFeatureRole.TerminalServices:
                    return MetaInformation.IsTerminalServer;
                case ServerFeatureRole.HyperV:
                    return MetaInformation.IsHyperVServer;
                case ServerFeatureRole.XenServer:
                    return MetaInformation.IsXenServer;
                case ServerFeatureRole.VMwareServer:
                    return MetaInformation.IsVMwareServer;
                default:
                    return MetaInformation.ServerFeatureRoles != null && MetaInformation.ServerFeatureRoles.Contains(role.ToString());
            }
        }

        public bool ShouldSerializeOfflineAction()
        {
            return OfflineAction != default(OfflineAction);
        }

        public IWebConnection AsWebConnection()
        {
            // A data entry keeps its address and login in its own part.
            return ConnectionType == ConnectionType.DataEntry ? DataEntry : new WebConnectionInfo(this);
        }

        public void ClearPasswordHistory()
        {
            MetaInformation.PasswordHistory = new PasswordHistory[0];
        }

        /// <summary>
        /// Applies a user's or the local settings kept for this entry, once until ResetOverrideMode.
        /// The credentials are taken only when asked and when the override replaces them.
        /// </summary>
        public void ApplyOverride(BaseConnectionOverride connectionOverride, bool applyCredentials)
        {
            if (connectionOverride == null || overrideApplied)
            {
                return;
            }

            overrideApplied = true;
            if (!applyCredentials || !connectionOverride.OverrideCredential)
            {
                return;
            }

            CredentialConnectionID = connectionOverride.CredentialConnectionID;
            CredentialConnectionGroup = connectionOverride.CredentialConnectionGroup;
            CredentialDynamicValue = connectionOverride.CredentialDynamicValue;
            CredentialDynamicDescription = connectionOverride.CredentialDynamicDescription;
            PamCredentialID = connectionOverride.PamCredentialId;
            PamCredentialName = connectionOverride.PamCredentialName;
            if (!string.IsNullOrEmpty(connectionOverride.PersonalCredentialConnectionID))
            {
                PersonalConnectionID = connectionOverride.PersonalCredentialConnectionID;
            }

            if (connectionOverride.Credentials != null)
            {
                Credentials = connectionOverride.Credentials;
            }

            if (!string.IsNullOrEmpty(connectionOverride.UserName))
            {
                HostUserName = connectionOverride.UserName;
            }

            if (!string.IsNullOrEmpty(connectionOverride.Domain))
            {
                HostDomain = connectionOverride.Domain;
            }

            if (!string.IsNullOrEmpty(connectionOverride.Password))
            {
                HostPassword = connectionOverride.Password;
            }
        }

        public void ResetOverrideMode()
        {
            overrideApplied = false;
        }

        public static SensitiveProperty LoadSensitivePropertyFromValue(string value)
        {
            if (!string.IsNullOrEmpty(value) && value.TrimStart().StartsWith("{", StringComparison.Ordinal))
            {
                try
                {
                    var sensitiveProperty = JsonManager.LoadObjectFromString<SensitiveProperty>(value);
                    if (sensitiveProperty?.Data != null)
                    {
                        return sensitiveProperty;
                    }
                }
                catch (Exception)
                {
                    // Not the JSON of a sensitive property: the value is a plain one.
                }
            }

            return new SensitiveProperty { Data = value, Type = SensitivePropertyType.Normal };
        }

        public bool IsAnyPasswordEncrypted()
        {
            return IsAnyEncrypted(SensitivePropertyType.Password);
        }

        public bool IsAnySensitiveEncrypted()
        {
            return IsAnyEncrypted(SensitivePropertyType.Normal);
        }

        /// <summary>
        /// Encrypts the passwords of the entry with its password key; each field then keeps the JSON
        /// of a sensitive property that names this entry as the one whose key encrypted it.
        /// </summary>
        public void EncryptPasswords(byte[] key)
        {
            EncryptSensitiveProperties(SensitivePropertyType.Password, key);
        }

        public void EncryptSensitives(byte[] key)
        {
            EncryptSensitiveProperties(SensitivePropertyType.Normal, key);
        }

        /// <summary>
        /// Decrypts the passwords this entry's key encrypted; those of other entries (foreign) stay.
        /// </summary>
        public void DecryptPasswords(byte[] key)
        {
            DecryptSensitiveProperties(SensitivePropertyType.Password, key);
        }

        public void DecryptSensitives(byte[] key)
        {
            DecryptSensitiveProperties(SensitivePropertyType.Normal, key);
        }

        /// <summary>
        /// Gives back the plain value of the passwords kept as sensitive properties but not encrypted.
        /// </summary>
        public void PreparePasswords()
        {
            Prepare(SensitivePropertyType.Password);
        }

        public void PrepareSensitives()
        {
            Prepare(SensitivePropertyType.Normal);
        }

        /// <summary>
        /// The secret fields of that kind encrypted with the key of another entry.
        /// </summary>
        public IEnumerable<KeyValuePair<SensitivePropertyDefinition, SensitiveProperty>> GetForeignSensitivePropertyDefinitions(SensitivePropertyType type)
        {
            foreach (var definition in GetSensitivePropertyDefinitions(type))
            {
                var sensitiveProperty = LoadSensitivePropertyFromValue(definition.GetValue());
                if (sensitiveProperty.IsEncrypted() && !IsOwnSensitiveProperty(sensitiveProperty))
                {
                    yield return new KeyValuePair<SensitivePropertyDefinition, SensitiveProperty>(definition, sensitiveProperty);
                }
            }
        }

        public string DecryptForeignSensitiveOrPassword(SensitiveProperty sensitiveProperty, byte[] key)
        {
            return Managed.DecryptWithKeyAsUtf8String(sensitiveProperty.Data, key);
        }

        public void SetSensitivePropertyValueFromString(KeyValuePair<SensitivePropertyDefinition, SensitiveProperty> sensitive, string value)
        {
            sensitive.Key.SetValue(value);
        }

        private void EncryptSensitiveProperties(SensitivePropertyType type, byte[] key)
        {
            foreach (var definition in GetSensitivePropertyDefinitions(type))
            {
                var value = definition.GetValue();
                if (string.IsNullOrEmpty(value) || LoadSensitivePropertyFromValue(value).IsEncrypted())
                {
                    continue;
                }

                var sensitiveProperty = new SensitiveProperty
                {
                    Data = Managed.EncryptWithKeyAsBase64String(LoadSensitivePropertyFromValue(value).Data, key),
                    SourceConnectionId = ID.ToString(),
                    SourceRepositoryId = RepositoryID,
                    Type = type
                };
                definition.SetValue(JsonManager.SaveObjectToString(sensitiveProperty));
            }
        }

        private void DecryptSensitiveProperties(SensitivePropertyType type, byte[] key)
        {
            if (key == null)
            {
                return;
            }

            foreach (var definition in GetSensitivePropertyDefinitions(type))
            {
                var sensitiveProperty = LoadSensitivePropertyFromValue(definition.GetValue());
                if (sensitiveProperty.IsEncrypted() && IsOwnSensitiveProperty(sensitiveProperty))
                {
                    definition.SetValue(Managed.DecryptWithKeyAsUtf8String(sensitiveProperty.Data, key) ?? sensitiveProperty.Data);
                }
            }
        }

        private void Prepare(SensitivePropertyType type)
        {
            foreach (var definition in GetSensitivePropertyDefinitions(type))
            {
                var value = definition.GetValue();
                var sensitiveProperty = LoadSensitivePropertyFromValue(value);
                if (!sensitiveProperty.IsEncrypted() && sensitiveProperty.Data != value)
                {
                    definition.SetValue(sensitiveProperty.Data);
                }
            }
        }

        private bool IsAnyEncrypted(SensitivePropertyType type)
        {
            return GetSensitivePropertyDefinitions(type).Any(d => LoadSensitivePropertyFromValue(d.GetValue()).IsEncrypted());
        }

        private bool IsOwnSensitiveProperty(SensitiveProperty sensitiveProperty)
        {
            return string.IsNullOrEmpty(sensitiveProperty.SourceConnectionId) || string.Equals(sensitiveProperty.SourceConnectionId, ID.ToString(), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The fields marked secret of that kind, on the entry and on its settings objects.
        /// </summary>
        private IEnumerable<SensitivePropertyDefinition> GetSensitivePropertyDefinitions(SensitivePropertyType type)
        {
            return SensitivePropertyDefinition.Find(this, type);
        }

        /// <summary>
        /// A copy made to be pasted elsewhere, without its group when asked.
        /// </summary>
        public Connection Copy(ConnectionCopyParameters copyParameters)
        {
            var copy = Copy();
            if (copyParameters != null && copyParameters.ResetGroupName)
            {
                copy.Group = string.Empty;
                copy.ResetGroupMain(copy.Group);
            }

            return copy;
        }

        public override string ToString()
        {
            return Name;
        }

        public void Dispose()
        {
            foreach (var child in Children)
            {
                child.Dispose();
            }

            Children = new Connection[0];
            Parent = null;
        }

        private static void CopySettings(object source, object target)
        {
            foreach (var property in source.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (!property.CanRead || !property.CanWrite || property.GetIndexParameters().Length > 0 || property.PropertyType == typeof(Connection))
                {
                    continue;
                }

                // Other values stay shared from MemberwiseClone, unread: a getter such as
                // HostPassword resolves the entry's credential (and may prompt for it).
                var type = property.PropertyType;
                if (!Connection.IsSettings(type) && type != typeof(byte[]) && !(type.IsGenericType && Connection.IsSettings(type.GetGenericArguments()[0])))
                {
                    continue;
                }

                var value = property.GetValue(source, null);
                if (value == null)
                {
                    continue;
                }

                if (Connection.IsSettings(property.PropertyType))
                {
                    property.SetValue(target, Connection.CloneSettings(value), null);
                }
                else if (value is System.Collections.IList list && property.PropertyType.IsGenericType && Connection.IsSettings(property.PropertyType.GetGenericArguments()[0]))
                {
                    var copy = (System.Collections.IList)Activator.CreateInstance(property.PropertyType);
                    foreach (var item in list)
                    {
                        copy.Add(item == null ? null : Connection.CloneSettings(item));
                    }

                    property.SetValue(target, copy, null);
                }
                else if (value is byte[] bytes)
                {
                    property.SetValue(target, bytes.Clone(), null);
                }
            }
        }

        private static object CloneSettings(object value)
        {
            var clone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(value, null);
            Connection.CopySettings(value, clone);
            return clone;
        }

        private static bool IsSettings(Type type)
        {
            return type.IsClass && type != typeof(Connection) && type.Assembly == typeof(Connection).Assembly && (type.Namespace ?? string.Empty).StartsWith("Daldevel.RemoteDesktopManager", StringComparison.Ordinal) && type.GetConstructor(System.Type.EmptyTypes) != null;
        }

        public bool AlternateHostAllowCustomHost { get; set; }

        public bool DomainHostOverride { get; set; }

        public DomainOverrideType DomainOverrideType { get; set; }

        public bool ExludeFromOpenedSession { get; set; }

        public string GroupTab { get; set; }

        public bool HasMetaInformation { get; set; }

        public string NameLabel { get; set; }

        public EmbeddedDataInfo OfflineEmbeddedDataInfo { get; set; }

        [SensitiveProperty(SensitivePropertyType.Password)]
        public string OldPassword { get; set; }

        public PingConnectionMode PingConnectionMode { get; set; }
    }
}
