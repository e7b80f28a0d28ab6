/*
 * Provides an abstract base for connection data sources. It holds one configured source's
 * persisted settings: offline policy, private vault, backup, two-factor, VPN and caching options.
 * It also exposes a set of sub-sections and many virtual members whose defaults do nothing or
 * return fixed answers for subclasses to override. Secrets are stored only as encrypted companion
 * strings, and the plain-text properties are excluded from XML and convert on every read and write
 * using one class-wide key. SetPrivateVaultMode ties a derived private vault source to a parent,
 * after which several online/offline flags read and write the parent's state instead of their own.
 * The connection cache ID and version only report real values while CachingEnabled is true;
 * ResetConnectionCache and LoadConnectionCache empty or refill them, and ShouldSerialize members
 * keep default-looking values out of the XML.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Security;
using System.Text;
using System.Xml.Serialization;
using Daldevel.Analytics.EventInfos.DataSource;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Business.Interfaces;
using Daldevel.RemoteDesktopManager.Business.VPNTypeDescriptors;
using Daldevel.RemoteDesktopManager.Controls;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;
using Core.Graphics;
using SecurityManager = Daldevel.RemoteDesktopManager.Managers.SecurityManager;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    /// <summary>
    /// Represent any RDM sub system that expose connection services like database or files. All datasource are enum and exposed through the ConnectionManager
    /// </summary>
    public abstract class BaseConnectionDataSource : IConnectionDataSource, IImageItem, IDisposable
    {
        /// <summary>
        /// Fixed repository IDs for the private vault sources that CreatePrivateVaultDataSource
        /// builds. The first is used by the online drive branch and the second by the default XML
        /// branch. The Xml clone branch uses the current user's ID instead.
        /// </summary>
        private static readonly Guid dodPrivateVaultRepositoryID = new Guid("D0DD0DD0-DD0D-D0DD-0DD0-DD0DD0DD0DD0");
        private static readonly Guid xmlPrivateVaultRepositoryID = new Guid("76C544E0-EB10-420D-886A-5DDC552EC62B");

        /// <summary>
        /// Maximum byte version
        /// </summary>
        public static readonly byte[] MaxVersion = new byte[] { 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF };
        /// <summary>
        /// Minimum byte version
        /// </summary>
        public static readonly byte[] MinVersion = new byte[8];

        /// <summary>
        /// Backing value for ConnectionCacheID. Being protected, subclasses can read it directly
        /// and bypass the public getter, which returns an empty string whenever CachingEnabled is
        /// false.
        /// </summary>
        protected string connectionCacheId;
        /// <summary>
        /// Raw cache version as last assigned. The ConnectionCacheVersion getter returns MinVersion
        /// instead when this is null or empty, or when caching is disabled.
        /// </summary>
        private byte[] connectionCacheVersion;
        /// <summary>
        /// Offline password hash built on first read of OfflinePassword and reused until
        /// ResetOfflinePassword sets it back to null.
        /// </summary>
        private SecureString connectionPassword;
        /// <summary>
        /// This field, isGoingOnline, isOffline and promptForOfflineMode are used only outside
        /// private vault mode, or when no parent is set. With a parent, the matching properties
        /// read and write the parent's value instead.
        /// </summary>
        private bool hasVerifiedPromptForOfflineMode;
        private bool isGoingOnline;
        /// <summary>
        /// Nesting depth of BeginBatch calls. IsInBatch is true while it is above zero, and
        /// EndBatch clamps it so it never goes below zero.
        /// </summary>
        private int isInBatchCount;
        private bool isOffline;
        /// <summary>
        /// Latching readiness flag. The IsReady setter ORs into it, so once it becomes true no
        /// later assignment can clear it.
        /// </summary>
        private bool isReady;
        private bool promptForOfflineMode;
        /// <summary>
        /// Groups recorded by ExtractProtectedGroups, added back by InjectProtectedGroups and
        /// consulted by IsProtectedGroup. ResetConnectionCache sets it to null.
        /// </summary>
        private Connection[] protectedGroups;
        /// <summary>
        /// Set by the RepositoryID setter only outside private vault mode. SetPrivateVaultMode
        /// writes the field directly, because once PrivateVaultMode is true the setter drops every
        /// write.
        /// </summary>
        private string repositoryId;
        /// <summary>
        /// Holds the stored value as given. The SessionCachingType getter reports CacheAndHistory
        /// as Cache.
        /// </summary>
        private SessionCachingType sessionCachingType;
        /// <summary>
        /// Filled on first access to Upgrader, from CreateDatabaseUpdater.
        /// </summary>
        private DatabaseUpdater upgrader;

        public abstract DataSourceCategory DataSourceCategory
        {
            get;
        }

        public abstract DataSourceType DataSourceType
        {
            get;
        }

        public abstract DataSourceUsage DataSourceUsage
        {
            get;
        }

        public abstract string SvgName
        {
            get;
        }

        public abstract string TypeName
        {
            get;
        }

        public abstract bool DeleteConnection(Connection connection);

        public abstract Connection[] GetConnections();

        public abstract bool? SaveConnection(Connection connection);

        [XmlIgnore]
        public virtual Core.Graphics.IImage DashboardImageLarge
        {
            get
            {
                return ImageResources.DashboardDataSourcesLarge;
            }
        }

        /// <summary>
        /// Image to be displayed in the treeview when selected
        /// </summary>
        public virtual Core.Graphics.IImage ImageLarge
        {
            get
            {
                // Both tree images come from the SVG resource named by the subclass's SvgName,
                // rendered with the Menu palette. Only the size differs between ImageLarge and
                // ImageSmall.
                return ImageResources.GetSvgLargeImage(SvgName, ImagePaletteType.Menu);
            }
        }

        /// <summary>
        /// Image to be displayed in the treeview when selected
        /// </summary>
        public virtual Core.Graphics.IImage ImageSmall
        {
            get
            {
                return ImageResources.GetSvgSmallImage(SvgName, ImagePaletteType.Menu);
            }
        }

        /// <summary>
        /// The IImageItem view of this source shows the small tree image.
        /// </summary>
        Core.Graphics.IImage IImageItem.Image
        {
            get
            {
                return ImageSmall;
            }
        }

        /// <summary>
        /// Builds the private vault companion for this source according to
        /// PrivateVaultConnectionTypeResolved, and returns null when the type is None. Only the Xml
        /// branch stores its result in PrivateVaultDataSource; the other branches just return the
        /// new object.
        /// </summary>
        public virtual BaseConnectionDataSource CreatePrivateVaultDataSource()
        {
            // The resolved type replaces Default with PrivateVaultConnectionTypeDefaultValue. In
            // this base class that value is Default itself, which has no case label, so it falls
            // to the default branch. A source that never overrides it therefore gets the fixed-ID
            // XML private vault.
            switch (PrivateVaultConnectionTypeResolved)
            {
                case PrivateVaultConnectionType.Xml:
                    // The Xml branch copies every assigned setting into a clone and keys its
                    // repository to the current user's ID. The clone is stored as
                    // PrivateVaultDataSource before its engine sets up the private vault security
                    // provider.
                    BaseConnectionDataSource dataSource = Clone();
                    dataSource.SetPrivateVaultMode(this, SecurityManager.UserInfoID);

                    PrivateVaultDataSource = dataSource;

                    dataSource.Engine.InitializePrivateVaultSecurityProvider();
                    return dataSource;
                case PrivateVaultConnectionType.None:
                    return null;
                case PrivateVaultConnectionType.DaldevelOnlineDrive:
                    // The online drive branch copies the master key prompt setting and password
                    // from this source. When this is an RDMO source, an empty PrivateVaultFileName
                    // falls back to the RDMO file name, default online credentials are switched
                    // off, and the RDMO user name is reused. Any other source takes the user name
                    // from the global options.
                    PrivateVaultDaldevelOnlineDriveConnectionDataSource dsOnlineDrive = new PrivateVaultDaldevelOnlineDriveConnectionDataSource();
                    dsOnlineDrive.SetPrivateVaultMode(this, dodPrivateVaultRepositoryID);
                    dsOnlineDrive.PromptForMasterKeyPassword = PrivateVaultPromptForMasterKeyPassword;
                    dsOnlineDrive.MasterKeyPassword = PrivateVaultMasterKeyPassword;
                    RDMOConnectionDataSource rdmoDs = this as RDMOConnectionDataSource;
                    if (rdmoDs != null)
                    {
                        dsOnlineDrive.FileName = PrivateVaultFileName;
                        if (String.IsNullOrEmpty(dsOnlineDrive.FileName))
                        {
                            dsOnlineDrive.FileName = rdmoDs.FileName;
                        }
                        dsOnlineDrive.UseDefaultDaldevelOnlineCredentials = false;
                        dsOnlineDrive.UserName = rdmoDs.UserName;
                    }
                    else
                    {
                        dsOnlineDrive.FileName = PrivateVaultFileName;
                        dsOnlineDrive.UserName = OptionManager.Options.RDMOUserName;
                    }

                    return dsOnlineDrive;
                case PrivateVaultConnectionType.BackupJobServer:
                default:
                    {
                        // The default branch creates a fresh XML private vault under the fixed XML
                        // repository ID. It lets PrivateConnectionManager refresh it before
                        // handing it back.
                        PrivateVaultXmlConnectionDataSource dsXml = new PrivateVaultXmlConnectionDataSource();
                        dsXml.SetPrivateVaultMode(this, xmlPrivateVaultRepositoryID);
                        PrivateConnectionManager.Refresh(dsXml);
                        return dsXml;
                    }
            }
        }

        internal void SubscribeToSystemTimeChange()
        {
        }

        internal void UnSubscribeToSystemTimeChange()
        {
        }

        /// <summary>
        /// Each instance starts with its own random ID. Assign and SetPrivateVaultMode overwrite
        /// it, so clones and private vault companions carry the same ID as their source.
        /// </summary>
        public virtual Guid ID { get; set; } = Guid.NewGuid();

        /// <summary>
        /// The constructor runs InitializeVirtuals first, then creates the sub-sections through
        /// virtual factories. Because C# runs these overrides before a derived constructor's body,
        /// an override must not depend on fields that body sets. Every string setting starts empty
        /// rather than null, so later string checks and comparisons see empty text.
        /// </summary>
        protected BaseConnectionDataSource()
        {
            InitializeVirtuals();
            Name = string.Empty;
            OfflineVersion = -1;
            LockUICode = string.Empty;
            VersionStamp = string.Empty;
            VPN = new VPNConnection();
            CreateSubConnection();
            UserSettings = new DataSourceUserSettings();
            Filters = new DataSourceFilters();

            // Assigning the full combination through the OfflineMode setter sets
            // AllowOfflineCaching, AllowOfflineMode and AllowOfflineEdit to true together.
            // ShouldSerializeOfflineMode treats this combination as the one not worth writing.
            OfflineMode = OfflineMode.ReadOnly | OfflineMode.OfflineMode | OfflineMode.CreateAndModify;
            AllowCustomImage = DefaultBoolean.False;

            TwoFactorInfo = new TwoFactorInfo();
            TwoFactorInfo.AuthenticationType = TwoFactorAuthenticationType.None;

            // PrivateVaultConnectionType.Default is left unresolved here;
            // PrivateVaultConnectionTypeResolved maps it when it is read.
            PrivateVaultConnectionType = PrivateVaultConnectionType.Default;

            PrivateVaultFileName = string.Empty;
            PrivateVaultPromptForMasterKeyPassword = true;

            BackupDirectory = string.Empty;
            BackupFileName = string.Empty;
            BackupConnectionType = BackupConnectionType.None;
            SafeBackupMasterkey = string.Empty;

            OnlineBackupDataSourceName = string.Empty;
            Duo = string.Empty;
            DuoApiHostname = string.Empty;
            RepositoryID = String.Empty;
            RemoteCommandMode = RemoteCommandMode.SessionAndRemoteActivity;
            LastKnownOfflineMode = OfflineMode.Unknown;

            BeforeConnectVPNFileName = string.Empty;
            BeforeConnectVPNDomain = string.Empty;
            BeforeConnectVPNPassword = string.Empty;
            BeforeConnectVPNUsername = string.Empty;
        }

        /// <summary>
        /// Use to identify a sql data source for allowing images
        /// </summary>
        [System.ComponentModel.DefaultValue(DefaultBoolean.False)]
        public DefaultBoolean AllowCustomImage { get; set; }

        public virtual bool AllowCustomImageDefaultValue
        {
            get
            {
                return true;
            }
        }

        public virtual bool AllowDataSourceSettingsHistory => false;

        /// <summary>
        /// If is enabled the cache will active for this datasource
        /// </summary>
        [System.ComponentModel.DefaultValue(true)]
        public bool AllowOfflineCaching { get; set; }

        [System.ComponentModel.DefaultValue(false)]
        public bool AllowOfflineEdit { get; set; }

        /// <summary>
        /// This will enable RDM to deal with offline mode
        /// </summary>
        [System.ComponentModel.DefaultValue(false)]
        public bool AllowOfflineMode { get; set; }

        /// <summary>
        /// Always ask for password before initializing the engine
        /// </summary>
        [System.ComponentModel.DefaultValue(false)]
        public bool AlwaysAskForPassword { get; set; }

        /// <summary>
        /// Return the attachment sub section for any datasource
        /// </summary>
        [XmlIgnore]
        public AttachmentSubDataSource Attachment { get; private set; }

        public virtual bool AttachmentHistorySupported
        {
            get
            {
                return false;
            }
        }

        [System.ComponentModel.DefaultValue("")]
        public string AuthAnvilHost { get; set; }

        [System.ComponentModel.DefaultValue("")]
        public string AuthAnvilSiteId { get; set; }

        public virtual bool AuthenticationWithActiveDirectory
        {
            get
            {
                return false;
            }
        }

        public virtual bool AuthenticationWithAzureAD
        {
            get
            {
                return false;
            }
        }

        [System.ComponentModel.DefaultValue(false)]
        public bool AutoDetectServerReachability { get; set; }

        [System.ComponentModel.DefaultValue(false)]
        public bool AutoGoOffline { get; set; }

        public int AutoRefreshInterval { get; set; }

        [System.ComponentModel.DefaultValue(false)]
        public bool BackupConfirmed { get; set; }

        [System.ComponentModel.DefaultValue(BackupConnectionType.None)]
        public BackupConnectionType BackupConnectionType { get; set; }

        [System.ComponentModel.DefaultValue("")]
        public string BackupDirectory { get; set; }

        public virtual bool BackupEnabled => false;

        [System.ComponentModel.DefaultValue("")]
        public string BackupFileName { get; set; }

        /// <summary>
        /// Plain view of SafeBackupMasterkey and excluded from XML. Reads decrypt and writes
        /// encrypt through EncryptionService with the class key. Null or empty in either direction
        /// maps to an empty SafeBackupMasterkey, so an empty key is never sent through encryption.
        /// </summary>
        [XmlIgnore]
        public string BackupMasterkey
        {
            get
            {
                if (string.IsNullOrEmpty(SafeBackupMasterkey))
                {
                    return string.Empty;
                }
                return BusinessManager.EncryptionService.DecryptBasic(SafeBackupMasterkey, Key());
            }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    SafeBackupMasterkey = string.Empty;
                    return;
                }
                SafeBackupMasterkey = BusinessManager.EncryptionService.EncryptBasic(value, Key());
            }
        }

        [System.ComponentModel.DefaultValue(DataSourceVPNType.None)]
        public DataSourceVPNType BeforeConnectDataSourceVPNType { get; set; }

        [System.ComponentModel.DefaultValue("")]
        public string BeforeConnectVPNDomain { get; set; }

        [System.ComponentModel.DefaultValue("")]
        public string BeforeConnectVPNFileName { get; set; }

        [System.ComponentModel.DefaultValue(false)]
        public bool BeforeConnectVPNOverrideCredentials { get; set; }

        [XmlIgnore]
        public string BeforeConnectVPNPassword
        {
            get
            {
                if (string.IsNullOrEmpty(SafeBeforeConnectVPNPassword))
                {
                    return string.Empty;
                }
                return UnsafeEncryptionManager.Deobfuscate(SafeBeforeConnectVPNPassword, Key());
            }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    SafeBeforeConnectVPNPassword = string.Empty;
                    return;
                }
                SafeBeforeConnectVPNPassword = UnsafeEncryptionManager.Obfuscate(value, Key());
            }
        }

        [System.ComponentModel.DefaultValue("")]
        public string BeforeConnectVPNUsername { get; set; }

        /// <summary>
        /// Requires both subclass support and the Cache setting. The base SupportIntelligentCaching
        /// is false, so caching stays off unless a subclass overrides it. For example, support true
        /// with a stored CacheAndHistory is reported as Cache, so caching is enabled.
        /// </summary>
        public virtual bool CachingEnabled
        {
            get
            {
                return this.SupportIntelligentCaching && this.SessionCachingType == SessionCachingType.Cache;
            }
        }

        public virtual ClearTextPasswordMode ClearTextPasswordMode => ClearTextPasswordMode.Disabled;

        [XmlIgnore]
        public virtual string ConnectionCacheID
        {
            get
            {
                // Hides the ID whenever caching is off, so callers see an empty string even if a
                // value was assigned earlier.
                if (CachingEnabled)
                {
                    return connectionCacheId;
                }
                return String.Empty;
            }
            set
            {
                // A null or empty assignment generates a new GUID. The stored ID is therefore
                // never empty after a set, and ResetConnectionCache starts a fresh ID rather than
                // clearing it.
                connectionCacheId = String.IsNullOrEmpty(value) ? Guid.NewGuid().ToString() : value;
            }
        }

        [XmlIgnore]
        public byte[] ConnectionCacheVersion
        {
            get
            {
                // Returns the eight zero bytes of MinVersion when caching is off or nothing usable
                // was stored. VersionEqual and the diagnostic report therefore always get a
                // non-null array.
                if (CachingEnabled == false)
                {
                    return MinVersion;
                }

                if (ArrayUtils.IsNullOrEmpty(connectionCacheVersion))
                {
                    return MinVersion;
                }

                return connectionCacheVersion;
            }
            set
            {
                connectionCacheVersion = value;
            }
        }

        /// <summary>
        /// Return the connection override sub section for any datasource
        /// </summary>
        [XmlIgnore]
        public ConnectionOverrideSubDataSource ConnectionOverride { get; private set; }

        [XmlIgnore]
        public List<Tuple<Connection, bool>> ConnectionsResult { get; set; }

        public virtual DateTime CurrentTimezoneTime
        {
            get
            {
                // Uses the engine's configured time zone when engine settings exist. When offline
                // without them it returns local machine time. Otherwise it asks
                // GetDataSourceSettings for the zone, which in this base builds a new settings
                // object on each call.
                if (Engine?.DataSourceSettings != null)
                {
                    return TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow, Engine.DataSourceSettings.SelectedTimeZone);
                }

                if (OfflineManager.IsOffline == true)
                {
                    return System.DateTime.Now;
                }

                return TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow, this.GetDataSourceSettings().SelectedTimeZone);
            }
        }

        public virtual DateTime CurrentUtcTime
        {
            get
            {
                return System.DateTime.UtcNow;
            }
        }

        /// <summary>
        /// Return the database version if the datasource is sql
        /// </summary>
        [XmlIgnore]
        public virtual int DatabaseVersion
        {
            // Falls back to the offline engine's recorded version when the global offline manager
            // is offline, when the current ConnectionManager.DataSource is going online, when
            // DataSourceManager is not ready, or when there is no upgrader. Note that the
            // going-online test reads the global current source, not this instance.
            get
            {
                if (OfflineManager.IsOffline)
                {
                    return OfflineEngine.DatabaseVersion;
                }

                if (ConnectionManager.DataSource.IsGoingOnline)
                {
                    return OfflineEngine.DatabaseVersion;
                }

                if (DataSourceManager.IsReady == false)
                {
                    return OfflineEngine.DatabaseVersion;
                }
                else
                {
                    if (Upgrader == null)
                    {
                        return OfflineEngine.DatabaseVersion;
                    }

                    // When online with an upgrader, the live version is written back into the
                    // offline engine if it differs. A later offline read then reports the last
                    // version seen online.
                    int v = Upgrader.DatabaseVersion;
                    if (OfflineEngine.DatabaseVersion != v)
                    {
                        OfflineEngine.DatabaseVersion = v;
                    }
                    return v;
                }
            }
        }

        [System.ComponentModel.DefaultValue("")]
        public virtual string DBID { get; set; }

        public virtual string DefaultPrivateVaultSecurityProvider => NoSecurityProvider.ProviderName;

        [XmlIgnore]
        public virtual bool DefaultSettingsRequired => true;

        /// <summary>
        /// Description and DisplayText both go through ToString, so they include the private vault
        /// and offline suffixes.
        /// </summary>
        public virtual string Description => ToString();

        [System.ComponentModel.DefaultValue(false)]
        public bool DisableLock { get; set; }

        [System.ComponentModel.DefaultValue(false)]
        public bool DisableRevealPassword { get; set; }

        public string DisplayName => Name;

        public string DisplayText => ToString();

        /// <summary>
        /// Duo Security 2FA
        /// </summary>
        [System.ComponentModel.DefaultValue("")]
        public string Duo { get; set; }

        /// <summary>
        /// Duo Security 2FA
        /// </summary>
        [System.ComponentModel.DefaultValue("")]
        public string DuoApiHostname { get; set; }

        /// <summary>
        /// Same encrypt-on-write, decrypt-on-read pattern as BackupMasterkey, backed by
        /// SafeDuoIntegrationKey. An empty value is stored as empty text.
        /// </summary>
        [XmlIgnore]
        public string DuoIntegrationKey
        {
            get
            {
                if (string.IsNullOrEmpty(SafeDuoIntegrationKey))
                {
                    return string.Empty;
                }
                return BusinessManager.EncryptionService.DecryptBasic(SafeDuoIntegrationKey, Key());
            }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    SafeDuoIntegrationKey = string.Empty;
                    return;
                }
                SafeDuoIntegrationKey = BusinessManager.EncryptionService.EncryptBasic(value, Key());
            }
        }

        /// <summary>
        /// Same pattern again, backed by SafeDuoSecretKey and the class key.
        /// </summary>
        [XmlIgnore]
        public string DuoSecretKey
        {
            get
            {
                if (string.IsNullOrEmpty(SafeDuoSecretKey))
                {
                    return string.Empty;
                }
                return BusinessManager.EncryptionService.DecryptBasic(SafeDuoSecretKey, Key());
            }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    SafeDuoSecretKey = string.Empty;
                    return;
                }
                SafeDuoSecretKey = BusinessManager.EncryptionService.EncryptBasic(value, Key());
            }
        }

        [System.ComponentModel.DefaultValue("")]
        public string DuoUsername { get; set; }

        /// <summary>
        /// Return the dynamic sub section for any datasource
        /// </summary>
        [XmlIgnore]
        public DynamicSubDataSource Dynamic { get; private set; }

        /// <summary>
        /// Retrun the engine for the current data source
        /// </summary>
        public ConnectionEngine Engine => EngineCurrencyManager.Engine(this);

        /// <summary>
        /// Datasource filters
        /// </summary>
        public DataSourceFilters Filters { get; set; }

        public virtual bool ForceSecureFieldsWhenAvailable
        {
            get
            {
                return false;
            }
        }

        [System.ComponentModel.DefaultValue("")]
        public string GoogleAuthenticator { get; set; }

        /// <summary>
        /// Return the handbbook sub section for any datasource
        /// </summary>
        [XmlIgnore]
        public HandbookSubDataSource Handbook { get; private set; }

        [System.ComponentModel.DefaultValue(false)]
        public bool HasPromptedForMasterKey { get; set; }

        /// <summary>
        /// Checks only this instance's TwoFactorInfo and does not consult a private vault parent,
        /// unlike IsTwoFactorAvailable and IsTwoFactorLocked. A null TwoFactorInfo counts as not
        /// configured.
        /// </summary>
        public bool HasTwoFactorConfigured
        {
            get
            {
                if (this.TwoFactorInfo != null && this.TwoFactorInfo.AuthenticationType != TwoFactorAuthenticationType.None)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// In private vault mode with a parent, both reading and writing go to the parent, so the
        /// parent and its private vault share one answer.
        /// </summary>
        [XmlIgnore]
        public bool HasVerifiedPromptForOfflineMode
        {
            get
            {
                return PrivateVaultMode ? PrivateVaultParentDataSource?.HasVerifiedPromptForOfflineMode ?? hasVerifiedPromptForOfflineMode : hasVerifiedPromptForOfflineMode;
            }
            set
            {
                if (PrivateVaultMode && PrivateVaultParentDataSource != null)
                {
                    PrivateVaultParentDataSource.HasVerifiedPromptForOfflineMode = value;
                    return;
                }

                hasVerifiedPromptForOfflineMode = value;
            }
        }

        /// <summary>
        /// Return the information sub section for any datasource
        /// </summary>
        [XmlIgnore]
        public InformationSubDataSource Information { get; private set; }

        public virtual bool IsAccessRequestReady
        {
            get
            {
                return true;
            }
        }

        public virtual bool IsAccessRequestSupported
        {
            get
            {
                return false;
            }
        }

        public virtual bool IsAdvancedDataSource => false;

        /// <summary>
        /// Indicate if the datasource is currently authenticated
        /// </summary>
        [XmlIgnore]
        public virtual bool IsAuthenticated => DataSourceAuthenticationManager.IsAuthenticated(this);

        public virtual bool IsAuthenticateSupported => false;

        public virtual bool IsAutoRefreshSupported
        {
            get
            {
                return AutoRefreshInterval > 0;
            }
        }

        /// <summary>
        /// False if the datasource has no connections to save
        /// </summary>
        public virtual bool IsConnectionDataSource => true;

        public virtual bool IsCustomOffline => false;

        public virtual bool IsCustomOfflineModeAvailable => false;

        public virtual bool IsDataSourceSettingsSupported
        {
            get
            {
                return true;
            }
        }

        [System.ComponentModel.DefaultValue(false)]
        public bool IsDefault { get; set; }

        public virtual bool IsDeprecated => false;

        /// <summary>
        /// Sql method to enable this feature (Microsoft / MySql)
        /// </summary>
        public virtual bool IsDisableSqlUserManagementSupported
        {
            get
            {
                return false;
            }
        }

        [XmlIgnore]
        public bool IsDisposed { get; private set; }

        public virtual bool IsDuplicateFolderRemovalSupported
        {
            get
            {
                return false;
            }
        }

        public virtual bool IsEnterpriseDataSource
        {
            get
            {
                return this.DataSourceUsage == DataSourceUsage.Enterprise;
            }
        }

        public virtual bool IsExpired => false;

        /// <summary>
        /// Shared with the private vault parent in the same way as HasVerifiedPromptForOfflineMode.
        /// DatabaseVersion reads this flag on the current global data source to decide whether to
        /// trust the upgrader.
        /// </summary>
        [XmlIgnore]
        public bool IsGoingOnline
        {
            get
            {
                return PrivateVaultMode ? PrivateVaultParentDataSource?.IsGoingOnline ?? isGoingOnline : isGoingOnline;
            }
            set
            {
                if (PrivateVaultMode && PrivateVaultParentDataSource != null)
                {
                    PrivateVaultParentDataSource.IsGoingOnline = value;
                    return;
                }

                isGoingOnline = value;
            }
        }

        /// <summary>
        /// True between an unmatched BeginBatch and its EndBatch. Nested batches stay open until
        /// the outermost EndBatch.
        /// </summary>
        public bool IsInBatch => isInBatchCount > 0;

        /// <summary>
        /// Sql method to enable this feature
        /// </summary>
        public virtual bool IsIndexRebuildSupported
        {
            get
            {
                return false;
            }
        }

        public virtual bool IsInternal => false;

        public virtual bool IsLimitedMode => false;

        /// <summary>
        /// Matches this exact instance within DataSourceManager.DataSources. A clone with the same
        /// ID is not live unless that clone itself is in the list.
        /// </summary>
        public bool IsLive
        {
            get
            {
                foreach (BaseConnectionDataSource ds in DataSourceManager.DataSources)
                {
                    if (ds == this)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        [XmlIgnore]
        public virtual bool IsLogged { get; set; }

        [XmlIgnore]
        public bool IsOffline
        {
            get
            {
                // A private vault with a parent reports the parent's state, so both show offline
                // together.
                return PrivateVaultMode ? PrivateVaultParentDataSource?.IsOffline ?? isOffline : isOffline;
            }
            set
            {
                if (PrivateVaultMode && PrivateVaultParentDataSource != null)
                {
                    PrivateVaultParentDataSource.IsOffline = value;
                    return;
                }

                // Outside private vault delegation, the setter records the new state and passes it
                // to IsReady. Going offline therefore marks the source ready, while going online
                // leaves readiness as it was, because IsReady only ORs. OfflineChanged runs only
                // on a real change; setting true twice calls it once.
                bool prevOfflineMode = isOffline;
                isOffline = value;
                IsReady = value;
                if (prevOfflineMode != value)
                {
                    OfflineChanged();
                }
            }
        }

        [XmlIgnore]
        public bool IsOfflineCacheDirty { get; set; }

        [XmlIgnore]
        public bool IsOfflineInitialized { get; set; }

        public virtual bool IsPrivateVaultFavoritesSupported => true;

        public virtual bool IsPrivateVaultMigrationSupported => false;

        [System.ComponentModel.DefaultValue(false)]
        public virtual bool IsReadOnly { get; set; }

        [XmlIgnore]
        public virtual bool IsReady
        {
            get
            {
                // The null-coalescing operator binds looser than OR, so a private vault with a
                // parent returns the parent's IsReady, and any other source returns its latched
                // flag OR IsLogged. Login can make a source ready, and Logoff removes that again
                // unless the flag has latched.
                return PrivateVaultMode ? PrivateVaultParentDataSource?.IsReady ?? isReady || IsLogged : isReady || IsLogged;
            }
            set
            {
                // OR assignment means false is a no-op and true is permanent for this instance.
                isReady |= value;
            }
        }

        public bool IsSecuritySupported => Security.IsSupported;

        public virtual bool IsServerBackupSupported
        {
            get
            {
                return false;
            }
        }

        public bool IsTwoFactorAvailable
        {
            get
            {
                // A private vault with a parent reads the parent's TwoFactorInfo directly instead
                // of its own.
                if (PrivateVaultMode && PrivateVaultParentDataSource != null)
                {
                    return PrivateVaultParentDataSource.TwoFactorInfo.IsAvailable;
                }
                else
                {
                    if (this.TwoFactorInfo.IsAvailable)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Checks run in order: delegate to the parent, then unlocked if UnlockTwoFactor already
        /// succeeded, unlocked if there is no TwoFactorInfo, and locked if two-factor is available.
        /// So a source stays locked only while two-factor is available and unchecked since the last
        /// Logoff.
        /// </summary>
        public bool IsTwoFactorLocked
        {
            get
            {
                if (PrivateVaultMode && PrivateVaultParentDataSource != null)
                {
                    return PrivateVaultParentDataSource.IsTwoFactorLocked;
                }

                if (IsTwoFactorChecked)
                {
                    return false;
                }

                if (this.TwoFactorInfo == null)
                {
                    return false;
                }

                if (this.TwoFactorInfo.IsAvailable)
                {
                    return true;
                }
                return false;
            }
        }

        [System.ComponentModel.DefaultValue(OfflineMode.Unknown)]
        public OfflineMode LastKnownOfflineMode { get; set; }

        /// <summary>
        /// Communicate with the User what happen
        /// </summary>
        [XmlIgnore]
        public string LastSystemMessage { get; set; }

        /// <summary>
        /// Store a code caller used to lock the datasource (like time)
        /// </summary>
        [System.ComponentModel.DefaultValue("")]
        public string LockUICode { get; set; }

        /// <summary>
        /// Return the log sub section for any datasource
        /// </summary>
        [XmlIgnore]
        public LogSubDataSource Log { get; private set; }

        public virtual bool MasterPasswordEnabled
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Return the MRU sub section for any datasource
        /// </summary>
        [XmlIgnore]
        public MRUSubDataSource MRU { get; private set; }

        public virtual bool MustFetchBadges => false;

        public virtual bool MustResolveSensitiveProperties => false;

        /// <summary>
        /// The display name of the datasource
        /// </summary>
        [System.ComponentModel.DefaultValue("")]
        public string Name { get; set; }

        public virtual string NameID
        {
            get
            {
                return "DataSource" + this.DataSourceType;
            }
        }

        /// <summary>
        /// Return the offline sub section for any datasource
        /// </summary>
        [XmlIgnore]
        public OfflineSubDataSource Offline { get; private set; }

        /// <summary>
        /// Retrun the offline engine for the current data source
        /// </summary>
        public BaseOfflineEngine OfflineEngine => OfflineManager.GetOfflineEngine(this);

        public OfflineMode OfflineMode
        {
            // handle transition
            get
            {
                // A non-Unknown override from a subclass wins outright. Otherwise the widest
                // enabled flag decides. For example, AllowOfflineEdit true with AllowOfflineMode
                // false still yields the full three-flag combination, because edit is tested
                // first. With no flag set the result is the zero value.
                if (OfflineModeOverride != OfflineMode.Unknown)
                {
                    return OfflineModeOverride;
                }

                if (AllowOfflineEdit)
                {
                    return OfflineMode.ReadOnly | OfflineMode.OfflineMode | OfflineMode.CreateAndModify;
                }

                if (AllowOfflineMode)
                {
                    return OfflineMode.ReadOnly | OfflineMode.OfflineMode;
                }

                if (AllowOfflineCaching)
                {
                    return OfflineMode.ReadOnly;
                }

                return 0;
            }
            set
            {
                // Only four exact combinations are handled. Any other value, including a single
                // non-ReadOnly flag or Unknown, matches no case and leaves all three Allow flags
                // unchanged.
                switch (value)
                {
                    case OfflineMode.None:
                        AllowOfflineCaching = false;
                        AllowOfflineMode = false;
                        AllowOfflineEdit = false;
                        break;
                    case OfflineMode.ReadOnly:
                        AllowOfflineCaching = true;
                        AllowOfflineMode = false;
                        AllowOfflineEdit = false;
                        break;
                    case OfflineMode.ReadOnly | OfflineMode.OfflineMode:
                        AllowOfflineCaching = true;
                        AllowOfflineMode = true;
                        AllowOfflineEdit = false;
                        break;
                    case OfflineMode.ReadOnly | OfflineMode.OfflineMode | OfflineMode.CreateAndModify:
                        AllowOfflineCaching = true;
                        AllowOfflineMode = true;
                        AllowOfflineEdit = true;
                        break;
                }
            }
        }

        public SecureString OfflinePassword
        {
            get
            {
                // Built only when missing. Machine security hashes the machine name plus this ID;
                // UserPassword hashes the offline manager's password followed by that same text.
                // Any other OfflineSecurity value leaves it null, so the switch runs again on the
                // next read. A changed password or option has no effect until ResetOfflinePassword
                // clears the cached value.
                if (connectionPassword == null)
                {
                    switch (OptionManager.Options.OfflineSecurity)
                    {
                        case OfflineSecurity.Machine:
                            connectionPassword = UnsafeEncryptionManager.CreateHash(DefaultSecurity).ToSecureString();
                            break;

                        case OfflineSecurity.UserPassword:
                            connectionPassword = (UnsafeEncryptionManager.CreateHash(OfflineManager.Password.FromSecureString() + DefaultSecurity)).ToSecureString();
                            break;
                    }
                }
                return connectionPassword;
            }
        }

        [XmlIgnore]
        public int OfflineVersion { get; set; }

        [System.ComponentModel.DefaultValue("")]
        public string OnlineBackupDataSourceName { get; set; }

        /// <summary>
        /// Use only with XmlDataSource for backward compatibility
        /// </summary>
        [XmlIgnore]
        public PasswordHistorySubDataSource PasswordHistory { get; private set; }

        [System.ComponentModel.DefaultValue(PingOnlineMethod.Ping)]
        public PingOnlineMethod PingOnlineMethod { get; set; } = PingOnlineMethod.Ping;

        [System.ComponentModel.DefaultValue(PrivateVaultConnectionType.Default)]
        public PrivateVaultConnectionType PrivateVaultConnectionType { get; set; }

        public virtual PrivateVaultConnectionType PrivateVaultConnectionTypeDefaultValue
        {
            get { return PrivateVaultConnectionType.Default; }
        }

        public PrivateVaultConnectionType PrivateVaultConnectionTypeResolved
        {
            get
            {
                // Default is replaced by the subclass-defined default. An explicit type, including
                // None, passes through unchanged.
                if (PrivateVaultConnectionType == PrivateVaultConnectionType.Default)
                {
                    return PrivateVaultConnectionTypeDefaultValue;
                }

                return PrivateVaultConnectionType;
            }
        }

        /// <summary>
        /// Stored by the Xml branch of CreatePrivateVaultDataSource, cloned onto targets by Assign,
        /// and disposed together with this source by Dispose. ShouldSerializePrivateVaultDataSource
        /// decides whether it is written to XML.
        /// </summary>
        private BaseConnectionDataSource privateVaultDataSource;
        public BaseConnectionDataSource PrivateVaultDataSource
        {
            get
            {
                return privateVaultDataSource;
            }
            set
            {
                privateVaultDataSource = value;
            }
        }

        /// <summary>
        /// Retrun the private vault engine for the current data source if the current datasource is private vault enabled
        /// </summary>
        public ConnectionEngine PrivateVaultEngine => EngineCurrencyManager.GetPrivateVaultEngineFromDataSource(this);

        [System.ComponentModel.DefaultValue("")]
        public string PrivateVaultFileName { get; set; }

        /// <summary>
        /// Not serialized and not copied by Assign.
        /// </summary>
        [XmlIgnore]
        public SecureString PrivateVaultMasterKey { get; set; }

        // to avoid problem with automatic serialization of SecureString 
        // we use the plain password string and then transform it using a 
        // secure compute key generate from serial and hash key of the database

        [XmlIgnore]
        public virtual string PrivateVaultMasterKeyPassword
        {
            get
            {
                if (string.IsNullOrEmpty(SafePrivateVaultMasterKeyPassword))
                {
                    return string.Empty;
                }
                return UnsafeEncryptionManager.Deobfuscate(SafePrivateVaultMasterKeyPassword, Key());
            }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    SafePrivateVaultMasterKeyPassword = string.Empty;
                    return;
                }
                SafePrivateVaultMasterKeyPassword = UnsafeEncryptionManager.Obfuscate(value, Key());
            }
        }

        /// <summary>
        /// Set to true only by SetPrivateVaultMode, and nothing in this class sets it back to
        /// false.
        /// </summary>
        [XmlIgnore]
        public bool PrivateVaultMode { get; private set; }

        /// <summary>
        /// May be null even in private vault mode, because SetPrivateVaultMode accepts a null
        /// parent. Every delegating property then falls back to this instance's own field.
        /// </summary>
        [XmlIgnore]
        public BaseConnectionDataSource PrivateVaultParentDataSource { get; private set; }

        [System.ComponentModel.DefaultValue(true)]
        public bool PrivateVaultPromptForMasterKeyPassword { get; set; }

        [System.ComponentModel.DefaultValue(false)]
        public bool PromptForOfflineMode
        {
            // Shared with the private vault parent, as with the other offline flags.
            get { return PrivateVaultMode ? PrivateVaultParentDataSource?.PromptForOfflineMode ?? promptForOfflineMode : promptForOfflineMode; }
            set
            {
                if (PrivateVaultMode && PrivateVaultParentDataSource != null)
                {
                    PrivateVaultParentDataSource.PromptForOfflineMode = value;
                    return;
                }

                promptForOfflineMode = value;
            }
        }

        [System.ComponentModel.DefaultValue(false)]
        public bool ProtectWithFingerprint { get; set; }

        [System.ComponentModel.DefaultValue(RemoteCommandMode.SessionAndRemoteActivity)]
        public RemoteCommandMode RemoteCommandMode { get; set; }

        public RepositoryEntity Repository { get; set; }

        [System.ComponentModel.DefaultValue("")]
        public virtual string RepositoryID
        {
            // A null backing value reads as empty, so callers never receive null.
            get
            {
                return repositoryId ?? string.Empty;
            }
            set
            {
                // Writes are ignored in private vault mode. Assign or DoChangeRepository cannot
                // move a private vault to another repository; only SetPrivateVaultMode sets its
                // ID.
                if (!PrivateVaultMode)
                {
                    repositoryId = value;
                }
            }
        }

        // to avoid problem with automatic serialization of SecureString 
        // we use the plain password string and then transform it using a 
        // secure compute key generate from serial and hash key of the database

        [System.ComponentModel.DefaultValue("")]
        public string SafeBackupMasterkey { get; set; }

        /// <summary>
        /// This and the other Safe* strings are the serialized forms; the matching plain properties
        /// are XmlIgnore and convert to and from them with the class key.
        /// </summary>
        [System.ComponentModel.DefaultValue("")]
        public string SafeBeforeConnectVPNPassword { get; set; }

        [System.ComponentModel.DefaultValue("")]
        public string SafeDuoIntegrationKey { get; set; }

        [System.ComponentModel.DefaultValue("")]
        public string SafeDuoSecretKey { get; set; }

        [System.ComponentModel.DefaultValue("")]
        public string SafePrivateVaultMasterKeyPassword { get; set; }

        /// <summary>
        /// Return the security sub section for any datasource
        /// </summary>
        [XmlIgnore]
        public SecuritySubDataSource Security { get; private set; }

        [System.ComponentModel.DefaultValue(SessionCachingType.Cache)]
        public virtual SessionCachingType SessionCachingType
        {
            get
            {
                // Migration: The option "CacheAndHistory" is obsolete and has been merged into the new "Cache" option. As such, anyone upgrading with "CacheAndHistory" will have their session caching data source programmatically migrated to "Cache".
                if (sessionCachingType == SessionCachingType.CacheAndHistory)
                {
                    return SessionCachingType.Cache;
                }

                return sessionCachingType;
            }
            // XML serialization reads through the getter, so a stored CacheAndHistory is written
            // back as Cache on the next save.
            set
            {
                sessionCachingType = value;
            }
        }

        /// <summary>
        /// Return the state sub section for any datasource
        /// </summary>
        [XmlIgnore]
        public StateSubDataSource State { get; private set; }

        public virtual string SubTypeValue => string.Empty;

        public virtual bool SupportBackup => false;

        public virtual bool SupportDatabaseDiagnostic => false;

        public virtual bool SupportDataSourceInfoHtml => false;

        public virtual bool SupportDisablingDefaultTemplateEditing => true;

        public virtual bool SupportDocumentationTabVisibility => true;

        public virtual bool SupportDynamicRootCreation => true;

        public virtual bool SupportEntryExpiringNotification => false;

        public virtual bool SupportHandbookPageSummaries => false;

        public virtual bool SupportIntelligentCaching => false;

        /// <summary>
        /// The data source support the default date creation (remote activity)
        /// </summary>
        /// <returns></returns>
        public virtual bool SupportLastUsageLogs => false;

        public virtual bool SupportLogOff => false;

        public virtual bool SupportMasterKey => false;

        public virtual bool SupportMultiVaultSearch => false;

        public virtual bool SupportOfflineMode => false;

        public virtual bool SupportOverrideConnectionCredentialsWithPAM => false;

        public virtual bool SupportPackDataSource => false;

        public virtual bool SupportPAM => false;

        public virtual bool SupportPAMApproval => false;

        public virtual bool SupportPingOnline => false;

        public virtual bool SupportRecordingServer => false;

        public virtual bool SupportRemoteCommandsThroughDataSource => false;

        public virtual bool SupportRemoteTRPRecording => false;

        public virtual bool SupportReports => true;

        public virtual bool SupportRoamingSettings => false;

        public virtual bool SupportsChildGroupRename => false;

        public virtual bool SupportServerCacheReset => false;

        public virtual bool SupportTemplatePermissions => true;

        public virtual bool SupportTimeBasedAccess => false;

        public virtual bool SupportUserTimeBasedAccess => false;

        public virtual bool SupportValidateToken => false;

        public virtual bool SupportVirtualFolders => true;

        /// <summary>
        /// Return the todo sub section for any datasource
        /// </summary>
        [XmlIgnore]
        public TodoSubDataSource Todo { get; private set; }

        public TwoFactorInfo TwoFactorInfo { get; set; }

        /// <summary>
        /// Return the upgrade being applied to the current database
        /// </summary>
        [XmlIgnore]
        public DatabaseUpdater Upgrader
        {
            get
            {
                // Cached after the first non-null result. The base CreateDatabaseUpdater returns
                // null, so the factory is called again on every access. DatabaseVersion then uses
                // the offline version.
                return upgrader ?? (upgrader = CreateDatabaseUpdater());
            }
        }

        [XmlIgnore]
        public virtual bool UserCancelled { get; set; }

        /// <summary>
        /// Return the user settings for this datasource
        /// </summary>
        public DataSourceUserSettings UserSettings { get; set; }

        [System.ComponentModel.DefaultValue("")]
        public string VersionStamp { get; set; }

        public VPNConnection VPN { get; set; }

        [System.ComponentModel.DefaultValue("")]
        public string Yubikey { get; set; }

        IConnectionEngine IConnectionDataSource.Engine
        {
            get { return Engine; }
        }

        /// <summary>
        /// The image name is NameID plus a size suffix, giving DataSource&lt;type&gt;Large.png and
        /// DataSource&lt;type&gt;Small.png in the default image directory.
        /// </summary>
        protected string DefaultLargeImageFileName => FileManager.GetImageNameFromDefaultDirectory(this.NameID + "Large.png");

        protected string DefaultSmallImageFileName => FileManager.GetImageNameFromDefaultDirectory(this.NameID + "Small.png");

        /// <summary>
        /// Set by a successful UnlockTwoFactor and cleared by Logoff; it lets IsTwoFactorLocked
        /// report unlocked.
        /// </summary>
        protected bool IsTwoFactorChecked { get; set; }

        /// <summary>
        /// Subclasses return a value other than Unknown to force OfflineMode regardless of the
        /// three Allow flags.
        /// </summary>
        protected virtual OfflineMode OfflineModeOverride => OfflineMode.Unknown;

        /// <summary>
        /// Because this combines the machine name with the source ID, Machine-mode offline
        /// passwords differ for each machine and each data source.
        /// </summary>
        private string DefaultSecurity => Environment.MachineName + ID;

        /// <summary>
        /// Replaces any license with the same ID, appends the new one last, and writes the array
        /// into the current settings object before saving. A failed save returns Failed with that
        /// in-memory array already changed and no refresh. Otherwise the result is Success for a
        /// new ID or Updated for a replaced one.
        /// </summary>
        public virtual SaveDataRowResult AddOrUpdateLicense(DataSourceLicense license)
        {
            DataSourceSettings dataSourceSettings = GetDataSourceSettings();
            List<DataSourceLicense> licences = dataSourceSettings.Licenses.ToList();
            bool updating = licences.Any(l => l.ID == license.ID);

            if (updating)
            {
                licences.Remove(l => l.ID == license.ID);
            }
            licences.Add(license);
            dataSourceSettings.Licenses = licences.ToArray();
            if (SaveLicense(licences.ToArray()).Result != SaveResult.Success)
            {
                return SaveDataRowResult.Failed;
            }
            ConnectionManager.RefreshDataSourceSettings();
            return updating == false ? SaveDataRowResult.Success : SaveDataRowResult.Updated;
        }

        public virtual void AfterSelect()
        {
        }

        /// <summary>
        /// Use this method to check OfflineMode availability
        /// </summary>
        /// <returns></returns>
        public bool AllowOffline(OfflineMode offlineMode = OfflineMode.ReadOnly)
        {
            // Intersects the policy mask, a support mask, a repository mask and this source's own
            // OfflineMode, then tests that every requested flag survived. For example, a request
            // for ReadOnly plus OfflineMode, with policy All, support on and own mode ReadOnly,
            // leaves only ReadOnly, so the result is false.
            return ((PolicyManager.Policy.OfflineMode &
                     (SupportOfflineMode ? OfflineMode.All : OfflineMode.None) &
                     (Repository == null || Repository.IsAllowedOffline ? OfflineMode.All : OfflineMode.None) &
                     OfflineMode) & offlineMode) == offlineMode;
        }

        public virtual void ApproveAccessRequest(Guid id, string message, string authorizedUserName, DateTime? expirationDate)
        {
        }

        /// <summary>
        /// Copies this source's settings onto the given target; the copy runs from this into the
        /// argument, not the reverse. VPN, filters, two-factor info, user settings and the private
        /// vault companion are copied through their Clone methods. Members not listed, such as
        /// DBID, Duo, GoogleAuthenticator and Yubikey, keep the target's values.
        /// </summary>
        public virtual void Assign(BaseConnectionDataSource dataSource)
        {
            if (dataSource == null)
            {
                return;
            }

            dataSource.ID = ID;
            dataSource.IsDefault = IsDefault;
            dataSource.AlwaysAskForPassword = AlwaysAskForPassword;
            dataSource.LockUICode = LockUICode;
            dataSource.VersionStamp = VersionStamp;
            dataSource.IsReadOnly = IsReadOnly;
            dataSource.Name = Name;
            dataSource.AllowOfflineCaching = AllowOfflineCaching;
            dataSource.AllowCustomImage = AllowCustomImage;
            dataSource.AllowOfflineEdit = AllowOfflineEdit;
            dataSource.AllowOfflineMode = AllowOfflineMode;
            dataSource.AutoDetectServerReachability = AutoDetectServerReachability;
            dataSource.AutoGoOffline = AutoGoOffline;
            dataSource.PingOnlineMethod = PingOnlineMethod;
            dataSource.PromptForOfflineMode = PromptForOfflineMode;
            dataSource.AutoRefreshInterval = AutoRefreshInterval;
            dataSource.HasPromptedForMasterKey = HasPromptedForMasterKey;
            dataSource.PrivateVaultConnectionType = PrivateVaultConnectionType;
            dataSource.PrivateVaultFileName = PrivateVaultFileName;
            dataSource.PrivateVaultMasterKeyPassword = PrivateVaultMasterKeyPassword;
            dataSource.PrivateVaultPromptForMasterKeyPassword = PrivateVaultPromptForMasterKeyPassword;
            // Cloning the companion goes through Create and Assign again, so a nested private
            // vault is copied recursively.
            dataSource.PrivateVaultDataSource = this.PrivateVaultDataSource?.Clone();
            dataSource.BackupConfirmed = BackupConfirmed;
            dataSource.OnlineBackupDataSourceName = OnlineBackupDataSourceName;
            dataSource.BackupFileName = BackupFileName;
            dataSource.BackupDirectory = BackupDirectory;
            // Encrypted settings are copied through their plain properties: each is decrypted from
            // this source and encrypted again on the target with the same key.
            dataSource.BackupMasterkey = BackupMasterkey;
            dataSource.BackupConnectionType = BackupConnectionType;
            dataSource.SessionCachingType = SessionCachingType;
            dataSource.DisableRevealPassword = DisableRevealPassword;
            dataSource.DisableLock = DisableLock;
            dataSource.VPN = VPN?.Clone();
            dataSource.Filters = this.Filters?.Clone();
            dataSource.TwoFactorInfo = this.TwoFactorInfo?.Clone();
            dataSource.DuoIntegrationKey = DuoIntegrationKey;
            dataSource.DuoSecretKey = DuoSecretKey;
            dataSource.DuoApiHostname = DuoApiHostname;
            dataSource.DuoUsername = DuoUsername;
            dataSource.AuthAnvilHost = AuthAnvilHost;
            dataSource.AuthAnvilSiteId = AuthAnvilSiteId;
            // Has no effect when the target is already in private vault mode, because the
            // RepositoryID setter ignores writes there.
            dataSource.RepositoryID = RepositoryID;
            dataSource.RemoteCommandMode = RemoteCommandMode;
            dataSource.ProtectWithFingerprint = ProtectWithFingerprint;
            dataSource.IsOfflineCacheDirty = IsOfflineCacheDirty;
            dataSource.BeforeConnectVPNFileName = this.BeforeConnectVPNFileName;
            dataSource.BeforeConnectVPNUsername = this.BeforeConnectVPNUsername;
            dataSource.BeforeConnectVPNDomain = this.BeforeConnectVPNDomain;
            dataSource.BeforeConnectVPNPassword = this.BeforeConnectVPNPassword;
            dataSource.BeforeConnectVPNOverrideCredentials = this.BeforeConnectVPNOverrideCredentials;
            dataSource.BeforeConnectDataSourceVPNType = this.BeforeConnectDataSourceVPNType;
            dataSource.UserSettings = this.UserSettings?.Clone();
        }

        public virtual bool Authenticate()
        {
            return true;
        }

        public virtual void BackupNow()
        {
        }

        public virtual Connection[] BeforeImportFromFile(Connection[] connections)
        {
            return connections;
        }

        public virtual void BeforeUnselect()
        {
        }

        /// <summary>
        /// Start a batch command.  Disabele the inner save of connection. It is up to the developper to call commit to save everything in mass
        /// </summary>
        public virtual void BeginBatch()
        {
            // Every BeginBatch must be matched by EndBatch, or IsInBatch stays true. BackupManager
            // is told on every call, nested or not.
            isInBatchCount++;
            BackupManager.BeginBatch();
        }

        public virtual bool CanMigrateDataSource()
        {
            return true;
        }

        public virtual void Clean()
        {
        }

        public virtual void ClearCredentials()
        {
            DuoUsername = string.Empty;
        }

        /// <summary>
        /// For RDM SQL version, the user for it's old style vault needs to be cleared to be considered a RDM or DVLS updated datasource
        /// </summary>
        public virtual void ClearOldStyleUserVault(Guid? userID)
        {
        }

        public virtual void ClearSecurityProvider()
        {
        }

        /// <summary>
        /// Creates an instance of the same runtime type and fills it with Assign. Create uses
        /// Activator.CreateInstance, so a subclass without a public parameterless constructor makes
        /// this throw unless Create is overridden.
        /// </summary>
        public BaseConnectionDataSource Clone()
        {
            BaseConnectionDataSource dataSource = Create();
            if (dataSource == null)
            {
                return null;
            }
            Assign(dataSource);
            return dataSource;
        }

        /// <summary>
        /// Convert the version in byte to its raw format to be used with the database
        /// </summary>
        public virtual object ConvertVersionFromBytes(byte[] bytes)
        {
            // Identity conversion in the base; a subclass can return the database's own version
            // representation.
            return bytes;
        }

        /// <summary>
        /// Convert a raw version to a byte[] one.
        /// </summary>
        public virtual byte[] ConvertVersionToBytes(object value)
        {
            // A null value, or any value that is not a byte array, becomes MinVersion, so callers
            // always receive an array.
            return value as byte[] ?? MinVersion;
        }

        public virtual void CreateAccessRequest(AccessRequestEntity accessRequest)
        {
        }

        /// <summary>
        /// Builds a plain-text diagnostic report. It reads the current
        /// ConnectionManager.DataSource, EngineCurrencyManager.DataSourceEngine and global
        /// connection list, not necessarily this instance. Labels are padded so the values line up
        /// in one column.
        /// </summary>
        public virtual string CreateDataSourceAnalysis()
        {
            StringBuilder builder = new StringBuilder();

            builder.AppendLine("Data source ID:              " + ConnectionManager.DataSource.ID.ToString());
            builder.AppendLine("Repository ID:               " + RepositoryManager.RepositoryID);
            builder.AppendLine("Data source type:            " + ConnectionManager.DataSource.TypeName);
            builder.AppendLine("Data source size:            " + FormatManager.FormatByteToString(GetDataSourceSize(), false, false));
            builder.AppendLine("Data source settings size:   " + FormatManager.FormatByteToString(GetDataSourceSettingSize(), false, false));
            builder.AppendLine("User specific settings size: " + FormatManager.FormatByteToString(GetUserSpecificSettingSize(), false, false));
            builder.AppendLine("Connection protocol:         " +
            (ConnectionManager.DataSource.Security.IsConnectionSecured ? string.Format("{0} - {1}",
            ConnectionManager.DataSource.Security.ConnectionProtocol, UIResources.lblSecured) :
            ConnectionManager.DataSource.Security.ConnectionProtocol));
            // The offline line starts as True or False for ReadOnly plus OfflineMode. When only
            // ReadOnly is allowed it still shows False, followed by the mode and engine type in
            // parentheses.
            string offline = OfflineManager.AllowOffline(OfflineMode.ReadOnly | OfflineMode.OfflineMode).ToString();
            if (OfflineManager.AllowOffline(OfflineMode.ReadOnly | OfflineMode.OfflineMode))
            {
                offline += " (" + OfflineManager.OfflineMode + " - " + OfflineManager.OfflineEngineType + ")";
            }
            else if (OfflineManager.AllowOffline(OfflineMode.ReadOnly))
            {
                offline += " (" + OfflineManager.OfflineMode + " - " + OfflineManager.OfflineEngineType + ")";
            }

            ConnectionEngine engine = EngineCurrencyManager.DataSourceEngine;
            ConnectionEngineStats stats = engine.Stats;
            builder.AppendLine("Offline:                     " + offline);
            builder.AppendLine("Allow connection states:     " + engine.DataSourceSettings.AllowConnectionStates.ToString());
            builder.AppendLine(string.Empty);

            builder.AppendLine(string.Format("Repositories:     {0,5}", engine.DataSource.Security.GetRepositoryCount()));
            builder.AppendLine(string.Format("Entries/Items:    {0,5}/{1}", engine.Connections.Length, stats.ItemCount));
            builder.AppendLine(string.Format("  Sessions:       {0,5}", stats.SessionCount));
            builder.AppendLine(string.Format("  Data entries:   {0,5}", stats.DataEntryCount));
            builder.AppendLine(string.Format("  Credentials:    {0,5}", stats.CredentialCount));
            builder.AppendLine(string.Format("  Sub connections:{0,5}", stats.SubConnectionCount));
            builder.AppendLine(string.Format("  Documents:      {0,5}", stats.DocumentCount));
            builder.AppendLine(string.Format("  Contacts:       {0,5}", stats.ContactCount));

            // The subtotal adds the six item kinds. For example, 10 sessions, 5 data entries, 3
            // credentials, 2 sub connections, 1 document and 0 contacts give 21.
            int subtotal = stats.SessionCount + stats.DataEntryCount + stats.CredentialCount + stats.SubConnectionCount + stats.DocumentCount + stats.ContactCount;
            builder.AppendLine(string.Format("  -->Sub total:   {0,5}", subtotal));

            builder.AppendLine(string.Empty);

            builder.AppendLine(string.Format("  Session tools:  {0,5}", stats.SessionScriptToolCount));
            builder.AppendLine(string.Format("  Folders:        {0,5}", stats.GroupCount));

            // The total adds session tools and folders but subtracts sub connections again. With
            // the numbers above, 4 tools and 6 folders give 21 + 4 + 6 - 2 = 29.
            int total = subtotal + stats.SessionScriptToolCount + stats.GroupCount - stats.SubConnectionCount;

            builder.AppendLine(string.Format("  --> Total:      {0,5}", total));
            builder.AppendLine(string.Empty);

            builder.AppendLine(string.Format("Virtual folders:        {0,5}", stats.VirtualGroupCount));
            builder.AppendLine(string.Format("Custom images:          {0,5}", GetCustomImageCount()));
            builder.AppendLine(string.Format("RTF notes:              {0,5}", GetRTFNoteCount()));
            builder.AppendLine(string.Empty);

            // Versions are printed as hex. Server and history versions appear only for advanced
            // sources whose GetServerVersions returns exactly two arrays, index 0 being the server
            // version and index 1 the history version.
            builder.AppendLine(string.Format("Connection client version:  0x{0}", engine.DataSource.ConnectionCacheVersion.ToHex(false)));
            if (engine.DataSource.IsAdvancedDataSource)
            {
                var versions = engine.DataSource.GetServerVersions();
                if (!ArrayUtils.IsNullOrEmpty(versions) && versions.Length == 2)
                {
                    builder.AppendLine(string.Format("Connection server version:  0x{0}", versions[0].ToHex(false)));
                    builder.AppendLine(string.Format("Connection history version: 0x{0}", versions[1].ToHex(false)));
                }
            }

            return builder.ToString();
        }

        public virtual bool DeleteDataSourceSettingHistory(int historyId)
        {
            return false;
        }

        /// <summary>
        /// Removes the first license with a matching ID, or nothing if none matches, then saves.
        /// Only after a successful save are users' assignments of the license removed and the
        /// settings refreshed; a failed save returns false before touching users.
        /// </summary>
        public virtual bool DeleteLicense(DataSourceLicense license)
        {
            DataSourceSettings dataSourceSettings = GetDataSourceSettings();
            List<DataSourceLicense> licences = new List<DataSourceLicense>(dataSourceSettings.Licenses);
            licences.Remove(licences.FirstOrDefault(l => l.ID == license.ID));
            dataSourceSettings.Licenses = licences.ToArray();
            if (SaveLicense(licences.ToArray()).Result != SaveResult.Success)
            {
                return false;
            }
            Security.DeleteLicenseFromUsers(license);
            ConnectionManager.RefreshDataSourceSettings();
            return true;
        }

        /// <summary>
        /// Removes the first template whose Name matches. It saves and refreshes even when nothing
        /// was found.
        /// </summary>
        public virtual void DeletePasswordTemplate(PasswordConfiguration template)
        {
            DataSourceSettings dataSourceSettings = GetEditDataSourceSettings();

            int index = dataSourceSettings.PasswordConfigurationTemplates.FindIndex(t => t.Name == template.Name);
            if (index >= 0)
            {
                dataSourceSettings.PasswordConfigurationTemplates.RemoveAt(index);
            }
            SaveDataSourceSettings(dataSourceSettings);
            ConnectionManager.RefreshDataSourceSettings();
        }

        public virtual void DenyAccessRequest(Guid id, string message, string authorizedUserName)
        {
        }

        public virtual void DisableDataSourcePassword()
        {
        }

        /// <summary>
        /// Marks the object disposed and drops its option objects. It then disposes and releases
        /// the private vault companion, so a companion shared with other code is disposed too.
        /// </summary>
        public virtual void Dispose()
        {
            IsDisposed = true;
            UserSettings = null;
            Filters = null;
            TwoFactorInfo = null;
            VPN = null;
            PrivateVaultDataSource?.Dispose();
            PrivateVaultDataSource = null;
        }

        /// <summary>
        /// Un block connection database call
        /// </summary>
        public virtual void EndBatch()
        {
            // An unmatched EndBatch is clamped at zero instead of making later batches unbalanced.
            // BackupManager.EndBatch is still called in that case.
            isInBatchCount--;

            if (isInBatchCount < 0)
            {
                isInBatchCount = 0;
            }

            BackupManager.EndBatch();
        }

        /// <summary>
        /// A null batch does nothing; otherwise every command in the batch is executed.
        /// </summary>
        public virtual void ExecuteBatchRemoteCommands(RemoteCommandBatchContext batch)
        {
            if (batch == null)
            {
                return;
            }

            batch.ExecuteAll();
        }

        public virtual T ExecuteRemoteCommand<T, U>(string commandName, ConnectionContext context, U parameter)
        {
            return RemoteCommandDispatcher.ExecuteCommand<T, U>(commandName, context, parameter, true);
        }

        /// <summary>
        /// Records as protected the groups from the first list that have no matching ID in
        /// connections. For example, groups A and B with connections containing A leave only B.
        /// With no connections at all, every group in the first list is kept, and those groups are
        /// not flagged for a session reset.
        /// </summary>
        public void ExtractProtectedGroups(Connection[] connectionsWithProtectedGroups, Connection[] connections)
        {
            protectedGroups = null;

            if (connectionsWithProtectedGroups == null)
            {
                connectionsWithProtectedGroups = new Connection[0];
            }

            if (ArrayUtils.IsNullOrEmpty(connections))
            {
                protectedGroups = connectionsWithProtectedGroups.Where(c => c.ConnectionType == ConnectionType.Group).ToArray();
                return;
            }

            protectedGroups = (from g in connectionsWithProtectedGroups
                               join p in connections on g.ID equals p.ID into ps
                               from p in ps.DefaultIfEmpty()
                               where p == null && g.ConnectionType == ConnectionType.Group
                               select g).ToArray();
            // Groups found through the join are flagged to reset the intelligent cache session.
            protectedGroups.ForEach(g => g.IntelligentCacheAction = IntelligentCacheAction.ResetSession);
        }

        public virtual void FetchBadges(Connection connection)
        {
        }

        public virtual AccessRequestEntity GetAccessRequest(Guid id)
        {
            return null;
        }

        public virtual AccessRequestEntity[] GetAccessRequests()
        {
            return null;
        }

        public virtual BackupJobEntity GetBackupJob()
        {
            return null;
        }

        public virtual TwoFactorEntity GetBaseUserTwoFactorEntity(Guid userInfoId, TwoFactorAuthenticationType twoFactorAuthenticationType)
        {
            return null;
        }

        public virtual string GetClearTextPassword(Connection connection)
        {
            return string.Empty;
        }

        public virtual string GetConnectionCacheID()
        {
            return null;
        }

        /// <summary>
        /// Flattens aggregate exceptions into one message per line. Unless told otherwise, it wraps
        /// the text in the generic data-source-unavailable message.
        /// </summary>
        public virtual string GetConnectionErrorMessage(Exception exception, bool includeGenericMessage = true)
        {
            string errorMessage = GetExceptionMessage(exception);

            if (!includeGenericMessage)
            {
                return errorMessage;
            }

            return string.Format(MsgResources.TheCurrentDatasourceIsUnavailableX, errorMessage);
        }

        public virtual Connection[] GetConnectionsWithMultiVaultFilter(Guid[] vaultIDs, MultiVaultSearchItemParameters parameters)
        {
            return new Connection[] { };
        }

        public virtual Connection[] GetConnectionsWithMultiVaultFilter(Repository[] repositories, MultiVaultSearchItemParameters parameters)
        {
            return new Connection[] { };
        }

        public virtual ConnectionType[] GetConnectionTypes(Guid[] vaultIDs)
        {
            return new ConnectionType[] { };
        }

        public virtual ConnectionType[] GetConnectionTypes(Repository[] repositories)
        {
            return new ConnectionType[] { };
        }

        public virtual BackupLogEntity[] GetDatabaseBackupLogs(BackupJobEntity backupJobEntity)
        {
            return null;
        }

        public virtual string GetDataSourceFileName()
        {
            return null;
        }

        /// <summary>
        /// Return all data source setting histories that has already been made
        /// </summary>
        /// <returns></returns>
        public virtual DataSourceSettingHistoryEntity[] GetDataSourceSettingHistories()
        {
            return null;
        }

        public virtual string GetDataSourceSettingHistoryData(int historyID)
        {
            return null;
        }

        /// <summary>
        /// Return the datasource settings for this datasource
        /// </summary>
        /// <returns></returns>
        public virtual DataSourceSettings GetDataSourceSettings()
        {
            // The base returns a new settings object on each call with no security provider, and
            // SaveDataSourceSettings does nothing. Changes made through GetEditDataSourceSettings
            // in the base are therefore not kept.
            return new DataSourceSettings() { SecurityProviderName = NoSecurityProvider.ProviderName };
        }

        public virtual DataTable GetDiagnosticDataRAW()
        {
            return null;
        }

        /// <summary>
        /// Get DataSourceSettings for edit mode. Sometimes a reduced or masked dataSourceSettings
        /// is used to display information. This call should provide the real dataSourceSettings to be edited
        /// </summary>
        public virtual DataSourceSettings GetEditDataSourceSettings()
        {
            return GetDataSourceSettings();
        }

        public virtual string GetErrorMessageInformation()
        {
            return string.Empty;
        }

        public virtual DataSourceEventInfo GetEventInfo(int numberOfConnections)
        {
            return new DataSourceEventInfo(DataSourceType.ToString(), numberOfConnections);
        }

        public virtual EditionMigrationFileInformation GetMigrationInformation()
        {
            return null;
        }

        public virtual List<string> GetOfflineValues()
        {
            return null;
        }

        /// <summary>
        /// Returns an IPermissionProvider to be used by the permissionEditor at RDM's side
        /// </summary>
        /// <returns></returns>
        public virtual IPermissionsProvider GetPermissionsProvider()
        {
            // The permission editor receives a Clone of the edit settings. SavePermissions later
            // writes back only its Permissions property.
            return GetEditDataSourceSettings().Clone();
        }

        public virtual TwoFactorInfo GetResolvedTwoFactorInfo()
        {
            if (this.TwoFactorInfo == null)
            {
                return null;
            }
            // Resolves variables in the two-factor settings by serializing them to a string,
            // running variable replacement against a new empty Connection, and deserializing the
            // result. The stored TwoFactorInfo is untouched because a new object is returned.
            return SerializationManager.LoadObjectFromString<TwoFactorInfo>(VariableManager.ReplaceVariables(SerializationManager.SaveObjectToString(this.TwoFactorInfo), false, true, new Connection(), 0, true, false, false), false);
        }

        public virtual byte[][] GetServerVersions()
        {
            return null;
        }

        public virtual string GetUserRoamingSettings(UserRoamingSettingType settingType, string cacheId)
        {
            return null;
        }

        public virtual bool HandleLoadError(Exception ex)
        {
            return ErrorManager.HandleError(ex);
        }

        /// <summary>
        /// Compares the override hash the security section reports with a hash of the current
        /// user's stored overrides. It returns false when security is unsupported or there is no
        /// user entity.
        /// </summary>
        public bool HasConnectionOverridesChanged()
        {
            if (Security.IsSupported == false)
            {
                return false;
            }

            string connectionOverride = Security.GetConnectionOverridesHash();
            if (string.IsNullOrEmpty(connectionOverride))
            {
                LogManager.LogDebug("Connection override is null or empty");
                // An empty reported hash is replaced by the hash of empty text. Since missing user
                // overrides are hashed from empty text too, a source with no overrides on either
                // side compares equal and reports no change.
                connectionOverride = string.Empty.GetHashCode32().ToString();
            }

            UserEntity entity = Security.GetUser();
            if (entity == null)
            {
                return false;
            }
            string dsConnectionOverride = (entity.UserAccount.ConnectionOverrides ?? string.Empty).GetHashCode32().ToString();

            return string.Compare(dsConnectionOverride, connectionOverride, System.StringComparison.InvariantCultureIgnoreCase) != 0;
        }

        public virtual bool HasSecurityChanged()
        {
            return true;
        }

        public virtual bool HasSessionChanged()
        {
            return false;
        }

        /// <summary>
        /// Rebuild specified system index
        /// </summary>
        public virtual bool IndexRebuild(int index)
        {
            return true;
        }

        public virtual bool Initialize()
        {
            return true;
        }

        /// <summary>
        /// Appends each protected group whose ID is not already present, at the end of the list.
        /// Null or empty input is returned as is, so groups are never injected into an empty
        /// result.
        /// </summary>
        public Connection[] InjectProtectedGroups(Connection[] connections)
        {
            if (ArrayUtils.IsNullOrEmpty(connections))
            {
                return connections;
            }

            if (ArrayUtils.IsNullOrEmpty(protectedGroups))
            {
                return connections;
            }

            List<Connection> list = connections.ToList();

            foreach (Connection group in protectedGroups)
            {
                if (!list.Any(t => t.ID == group.ID))
                {
                    list.Add(group);
                }
            }
            return list.ToArray();
        }

        /// <summary>
        /// Matches on the Group value, not the ID. Any connection whose Group equals that of a
        /// protected group counts as protected; for example, an entry whose Group equals a
        /// protected folder's Group matches it.
        /// </summary>
        public bool IsProtectedGroup(Connection connection)
        {
            if (connection == null)
            {
                return false;
            }

            if (ArrayUtils.IsNullOrEmpty(protectedGroups))
            {
                return false;
            }

            foreach (Connection g in protectedGroups)
            {
                if (g.Group == connection.Group)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Rejects only the gateway VPN descriptor type in the base; all other descriptors are
        /// accepted.
        /// </summary>
        public virtual bool IsVPNTypeSupported(VPNTypeDescriptor descriptor)
        {
            if (descriptor is DaldevelGatewayVPNTypeDescriptor)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// If the data source contains a custom offline file, this method can be used to load it.
        /// </summary>
        public virtual IEnumerable<Connection> LoadConnectionsFromCustomOfflineFile()
        {
            return null;
        }

        public virtual void LoadEngineData()
        {
            // Does nothing when the offline manager has no engine for this source.
            if (!OfflineManager.HasEngine(this))
            {
                return;
            }

            // With offline availability checks disabled, settings from the offline store are
            // loaded first, then security, then the cached connection ID and version.
            using (new AllowOfflineCheckDisabler())
            {
                // load the offline state + custom offline file
                ConnectionManager.LoadDataSourceSettingsFromOffline(Engine);
                OfflineManager.LoadSecurity(this);

                LoadConnectionCache();
            }
        }

        public virtual void LockAccessRequest(Guid id)
        {
        }

        /// <summary>
        /// Output an error log.
        /// </summary>
        /// <param name="e"></param>
        /// <returns></returns>
        public virtual bool LogError(Exception e, bool goOfflineDisabler = true)
        {
            // By default, logging runs inside a GoOfflineDisabler scope; passing false logs
            // without that scope.
            if (!goOfflineDisabler)
            {
                return LogManager.LogError(e);
            }

            using (new GoOfflineDisabler())
            {
                return LogManager.LogError(e);
            }
        }

        public virtual void Login()
        {
            IsLogged = true;
        }

        /// <summary>
        /// Order matters: the connection cache is reset before the subclass BeforeLogoff hook runs.
        /// The two-factor check is then cleared and the authentication manager logs off, before
        /// IsLogged is set to false.
        /// </summary>
        public virtual void Logoff(bool resetCredentials = true)
        {
            ResetConnectionCache();
            BeforeLogoff();

            IsTwoFactorChecked = false;
            DataSourceAuthenticationManager.Logoff(this);
            IsLogged = false;
        }

        public virtual void Migrate()
        {
        }

        public virtual bool MigrateStandardEdition()
        {
            return false;
        }

        /// <summary>
        /// Once dirty, the flag stays set. Otherwise it is set first and cleared again only if
        /// every compared setting matches the original. An early return for any difference leaves
        /// it dirty.
        /// </summary>
        public virtual void OfflineCacheDirty(BaseConnectionDataSource original)
        {
            if (IsOfflineCacheDirty)
            {
                return;
            }

            IsOfflineCacheDirty = true;

            if (original.AlwaysAskForPassword != AlwaysAskForPassword)
            {
                return;
            }

            if (original.AlwaysAskForPassword != AlwaysAskForPassword)
            {
                return;
            }

            if (original.OfflineMode != OfflineMode)
            {
                return;
            }

            if (original.SessionCachingType != this.SessionCachingType)
            {
                return;
            }

            // OriginalCompare returns true when the values differ, so a changed repository ID
            // keeps the cache dirty.
            if (OriginalCompare(original.RepositoryID, RepositoryID))
            {
                return;
            }

            // Reached only when every compared setting matches the original.
            IsOfflineCacheDirty = false;
        }

        /// <summary>
        /// PingOnline exist to dynamically check if a datasource is currently reachable or not
        /// </summary>
        public virtual bool PingOnline()
        {
            return true;
        }

        /// <summary>
        /// Prepare an index rebuild (for examble, clean index)
        /// </summary>
        /// <returns></returns>
        public virtual string[] PrepareIndexRebuild()
        {
            return null;
        }

        /// <summary>
        /// Forces a fresh two-factor validation even if an earlier unlock succeeded. It returns
        /// false whenever this attempt fails.
        /// </summary>
        public virtual bool PromptForTwoFactorBeforeGoingOffline()
        {
            if (UnlockTwoFactor(ignoreTwoFactorChecked: true))
            {
                return true;
            }
            return false;
        }

        public virtual void RemoveDuplicateFolders()
        {
        }

        /// <summary>
        /// The base ignores the settings argument and saves the connections one by one.
        /// </summary>
        public virtual bool ReSaveConnections(Connection[] connections, DataSourceSettings dataSourceSettings)
        {
            return SaveConnections(connections);
        }

        /// <summary>
        /// This call will be called when the session changed (recall). Each datasource can then reset its own cache.
        /// </summary>
        public virtual void ResetConnectionCache()
        {
            // Assigning an empty ID makes the setter generate a new GUID. The version drops to
            // MinVersion and the protected groups are forgotten.
            ConnectionCacheID = string.Empty;
            ConnectionCacheVersion = MinVersion;
            protectedGroups = null;
        }

        /// <summary>
        /// Use this call to reset internal credential cache.
        /// </summary>
        public virtual void ResetCredentialCache()
        {
        }

        /// <summary>
        /// Offline password will be destroyed and recreated
        /// </summary>
        public void ResetOfflinePassword()
        {
            // The next OfflinePassword read rebuilds the hash from the current options and
            // password.
            connectionPassword = null;
        }

        /// <summary>
        /// Reset the server informations if the datasource has some cache
        /// </summary>
        public virtual void ResetServerInfoCache()
        {
        }

        public virtual string ResolvePassword(string password)
        {
            return password;
        }

        /// <summary>
        /// If some password values are filled or if the connection support PasswordHistory sub system, resolve all password
        /// </summary>
        /// <param name="connection"></param>
        public virtual void ResolvePasswords(Connection connection)
        {
        }

        public virtual void ResolvePasswords(Connection connection, AttachmentItem attachmentItem)
        {
        }

        public virtual string ResolveSensitive(string sensitiveValue)
        {
            return sensitiveValue;
        }

        public virtual string ResolveSensitiveOrPassword(string value)
        {
            return value;
        }

        public virtual string ResolveSensitiveOrPassword(Connection connection, string value)
        {
            return value;
        }

        public virtual string ResolveSensitiveOrPassword(Connection connection, PasswordHistory passwordHistory)
        {
            return passwordHistory.Password; // no need to resolve anything here, we want the HTML representation to be embedded in the document
        }

        /// <summary>
        /// Resolve all connection sensitive values only
        /// </summary>
        /// <param name="connection"></param>
        public virtual void ResolveSensitives(Connection connection)
        {
        }

        public virtual bool? RestoreConnections(Connection[] connections)
        {
            return false;
        }

        /// <summary>
        /// Reset user specific cache in a multiuser environment
        /// </summary>
        public virtual void RestUserCache()
        {
            // Skips the reset when the factory produced no security section.
            if (Security != null)
            {
                Security.ResetUserCache();
            }
        }

        public virtual BaseResultEntity SaveBackupJob(BackupJobEntity backupJobEntity)
        {
            return new SaveInfoEntity(SaveResult.NotNeeded);
        }

        public virtual bool? SaveConnectionCustomOffline(Connection connection)
        {
            return true;
        }

        public virtual void SaveConnectionOverrides(string content)
        {
        }

        /// <summary>
        /// A null array returns false and leaves ConnectionsResult untouched.
        /// </summary>
        public virtual bool SaveConnections(Connection[] connections)
        {
            if (connections == null)
            {
                return false;
            }

            // Each saved entry is listed with whether it changed, for the callers that log it.
            ConnectionsResult = new List<Tuple<Connection, bool>>();
            // The first connection whose save returns null stops the loop with false. Later
            // connections are not saved, and ConnectionsResult keeps only the earlier ones.
            foreach (Connection connection in connections)
            {
                var saved = SaveConnection(connection);
                if (saved == null)
                {
                    return false;
                }

                ConnectionsResult.Add(Tuple.Create(connection, saved.Value));
            }

            return true;
        }

        public virtual void SaveDataSourceSettings(DataSourceSettings dataSourceSettings)
        {
        }

        /// <summary>
        /// Replaces a template with the same Name by removing it and appending the new one, so an
        /// edited template moves to the end of the list. For example, templates A, B, C with an
        /// edited A become B, C, A. Returns the template's ID.
        /// </summary>
        public virtual string SavePasswordTemplate(PasswordConfiguration passwordConfiguration, bool add)
        {
            DataSourceSettings dataSourceSettings = GetEditDataSourceSettings();

            int index = dataSourceSettings.PasswordConfigurationTemplates.FindIndex(t => t.Name == passwordConfiguration.Name);
            if (index >= 0)
            {
                dataSourceSettings.PasswordConfigurationTemplates.RemoveAt(index);
            }
            dataSourceSettings.PasswordConfigurationTemplates.Add(passwordConfiguration);
            SaveDataSourceSettings(dataSourceSettings);
            ConnectionManager.RefreshDataSourceSettings();
            return passwordConfiguration.ID;
        }

        /// <summary>
        /// Applies the new permissions to the security section before saving the settings, then
        /// refreshes the cached settings.
        /// </summary>
        public virtual void SavePermissions(IPermissionsProvider permissionsProvider)
        {
            DataSourceSettings dataSourceSettings = GetEditDataSourceSettings();
            dataSourceSettings.Permissions = permissionsProvider.Permissions;
            this.Security?.ApplyPermissions(dataSourceSettings.Permissions, null);
            SaveDataSourceSettings(dataSourceSettings);
            ConnectionManager.RefreshDataSourceSettings();
        }

        public virtual void SaveUserRoamingSettings(UserRoamingSettingType settingType, string cacheId, string data)
        {
        }

        public virtual void SaveUserSettings()
        {
        }

        public virtual void SetDefaultSettings()
        {
        }

        public virtual void SetOfflineValues(List<string> values)
        {
        }

        /// <summary>
        /// Turns this instance into a private vault. A user ID becomes the lower-case repository
        /// ID, written to the field directly. A parent contributes its ID and Name. Without a
        /// parent, the delegating flags use this instance's own fields.
        /// </summary>
        public void SetPrivateVaultMode(BaseConnectionDataSource parent = null, Guid? userId = null)
        {
            if (userId.HasValue)
            {
                this.repositoryId = userId.ToString().ToLower();
            }

            if (parent != null)
            {
                ID = parent.ID;
                Name = parent.Name;
            }
            PrivateVaultParentDataSource = parent;
            PrivateVaultMode = true;
        }

        /// <summary>
        /// XmlSerializer calls ShouldSerialize members to decide whether to write a property. These
        /// three always say no, because OfflineMode carries the same information.
        /// </summary>
        public bool ShouldSerializeAllowOfflineCaching()
        {
            return false;
        }

        public bool ShouldSerializeAllowOfflineEdit()
        {
            return false;
        }

        public bool ShouldSerializeAllowOfflineMode()
        {
            return false;
        }

        /// <summary>
        /// A zero interval is omitted. IsAutoRefreshSupported also needs a value above zero.
        /// </summary>
        public virtual bool ShouldSerializeAutoRefreshInterval()
        {
            return AutoRefreshInterval != 0;
        }

        /// <summary>
        /// Written only when filters exist and hold departments or filters.
        /// </summary>
        public bool ShouldSerializeFilters()
        {
            return this.Filters != null && (this.Filters.HasDepartments || this.Filters.HasFilters);
        }

        /// <summary>
        /// The full three-flag combination is omitted because the constructor sets it. A file
        /// without OfflineMode therefore loads with that default.
        /// </summary>
        public virtual bool ShouldSerializeOfflineMode()
        {
            return !(OfflineMode == (OfflineMode.ReadOnly | OfflineMode.OfflineMode | OfflineMode.CreateAndModify));
        }

        /// <summary>
        /// The companion is written only when the private vault type is explicitly None.
        /// </summary>
        public bool ShouldSerializePrivateVaultDataSource()
        {
            return PrivateVaultConnectionType == PrivateVaultConnectionType.None;
        }

        /// <summary>
        /// Nothing is written for a private vault or an empty repository ID.
        /// </summary>
        public bool ShouldSerializeRepositoryID()
        {
            return !PrivateVaultMode && !string.IsNullOrEmpty(repositoryId);
        }

        public virtual bool ShouldSerializeTwoFactorInfo()
        {
            if (TwoFactorInfo == null)
            {
                return false;
            }
            // Serializing an empty TwoFactorInfo yields a self-closing element. Finding that tag
            // means nothing worth saving is set.
            return !SerializationManager.SaveObjectToString(TwoFactorInfo).Contains("<TwoFactorInfo />");
        }

        public bool ShouldSerializeUserSettings()
        {
            return UserSettings != null && !UserSettings.IsEmpty;
        }

        /// <summary>
        /// Written only while the VPN is in use.
        /// </summary>
        public bool ShouldSerializeVPN()
        {
            return VPN.Mode == VPNMode.InUse;
        }

        public virtual void Tick()
        {
        }

        public override string ToString()
        {
            // For a source named Main in private vault mode and offline, this gives Main - Private
            // Vault followed by the offline label in parentheses.
            string name = Name.NullToEmpty();
            if (PrivateVaultMode)
            {
                name += " - Private Vault";
            }

            if (IsOffline)
            {
                return name + " (" + UIResources.lblOffline + ")";
            }

            return name;
        }

        /// <summary>
        /// Use this call to unlock an access request that was locked.
        /// </summary>
        public virtual void UnlockAccessRequest(Guid id)
        {
        }

        /// <summary>
        /// Unlock a datasource into logon mode
        /// </summary>
        public virtual bool UnlockTwoFactor(bool ignoreTwoFactorChecked = false)
        {
            // A passing validation sets the checked flag and returns true. On failure with
            // ignoreTwoFactorChecked it returns false. Otherwise it returns the previous flag, so
            // a source unlocked earlier stays unlocked after a failed retry.
            if (TwoFactorManager.ValidateDataSourceMode(GetResolvedTwoFactorInfo(), this))
            {
                IsTwoFactorChecked = true;
            }
            else if (ignoreTwoFactorChecked)
            {
                return false;
            }

            return IsTwoFactorChecked;
        }

        public virtual void UpdateAccessRequestStatus(Guid id, AccessRequestStatus status)
        {
        }

        public virtual bool ValidateToken()
        {
            return true;
        }

        public virtual bool VersionEqual(byte[] version)
        {
            // Compares byte by byte against the reported cache version. With caching off, that is
            // MinVersion, so an all-zero version compares equal.
            return ConnectionCacheVersion.SequenceEqual(version);
        }

        internal virtual ISecurityProvider CreateDefaultPrivateVaultSecurityProvider(string defaultPassphrase)
        {
            return null;
        }

        protected static bool CanMigrateStandardFile(string source, string destination)
        {
            if (!File.Exists(source))
            {
                return false;
            }

            // Verify that the source has a destination match in AppData
            String local = VariableManager.ExpandEnvironmentVariables(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), ApplicationManager.Descriptor.LocalApplicationSubDirectory.Replace("Free", String.Empty)));
            // Migration is allowed only when the source exists, lies under the local
            // application-data folder (with Free removed from the subdirectory name), and the
            // destination does not exist yet.
            if (!source.StartsWith(local))
            {
                return false;
            }

            // Is the destination already taken?
            if (File.Exists(destination))
            {
                return false;
            }

            // we can migrate
            return true;
        }

        /// <summary>
        /// Null lists or connections are ignored silently.
        /// </summary>
        protected static void DoAdd(List<Connection> list, Connection connection)
        {
            if (list == null)
            {
                return;
            }

            if (connection == null)
            {
                return;
            }

            list.Add(connection);
        }

        /// <summary>
        /// Removes every entry with the connection's ID and reports whether at least one was
        /// removed. Null arguments return false.
        /// </summary>
        protected static bool DoRemove(List<Connection> list, Connection connection)
        {
            if (list == null)
            {
                return false;
            }

            if (connection == null)
            {
                return false;
            }

            return list.RemoveAll(i => i.ID == connection.ID) > 0;
        }

        /// <summary>
        /// Treats null and empty as equal and returns true when the values differ. For example,
        /// null and empty give false, while a and b give true.
        /// </summary>
        protected static bool OriginalCompare(string original, string saved)
        {
            return (original ?? string.Empty) != (saved ?? string.Empty);
        }

        /// <summary>
        /// Compares the plain text of both secure strings using the same rule.
        /// </summary>
        protected static bool OriginalCompare(SecureString original, SecureString saved)
        {
            return OriginalCompare(original.FromSecureString(), saved.FromSecureString());
        }

        protected virtual void BeforeLogoff()
        {
        }

        /// <summary>
        /// Creates an instance of the runtime type for Clone to fill. It is virtual for sources
        /// that cannot be built through a parameterless constructor.
        /// </summary>
        protected virtual BaseConnectionDataSource Create()
        {
            return Activator.CreateInstance(GetType()) as BaseConnectionDataSource;
        }

        /// <summary>
        /// Sub-section factories are virtual so subclasses can substitute their own section types.
        /// A null return simply leaves that section unset.
        /// </summary>
        protected virtual AttachmentSubDataSource CreateAttachmentSubDataSource()
        {
            return new AttachmentSubDataSource();
        }

        protected virtual ConnectionOverrideSubDataSource CreateConnectionOverrideSubDataSource()
        {
            return new ConnectionOverrideSubDataSource();
        }

        /// <summary>
        /// The base has no updater, so Upgrader stays null and DatabaseVersion falls back to the
        /// offline engine.
        /// </summary>
        protected virtual DatabaseUpdater CreateDatabaseUpdater()
        {
            return null;
        }

        protected virtual DynamicSubDataSource CreateDynamicSubDataSource()
        {
            return new DynamicSubDataSource();
        }

        protected virtual HandbookSubDataSource CreateHandbookSubDataSource()
        {
            return new HandbookSubDataSource();
        }

        protected virtual InformationSubDataSource CreateInformationSubDataSource()
        {
            return new InformationSubDataSource();
        }

        protected virtual LogSubDataSource CreateLogSubDataSource()
        {
            return new LogSubDataSource();
        }

        protected virtual MRUSubDataSource CreateMRUSubDataSource()
        {
            return new MRUSubDataSource();
        }

        protected virtual OfflineSubDataSource CreateOfflineSubDataSource()
        {
            return new OfflineSubDataSource();
        }

        protected virtual PasswordHistorySubDataSource CreatePasswordHistorySubDataSource()
        {
            return new PasswordHistorySubDataSource();
        }

        protected virtual SecuritySubDataSource CreateSecuritySubDataSource()
        {
            return new SecuritySubDataSource();
        }

        protected virtual StateSubDataSource CreateStateSubDataSource()
        {
            return new StateSubDataSource();
        }

        protected virtual TodoSubDataSource CreateTodoSubDataSource()
        {
            return new TodoSubDataSource();
        }

        /// <summary>
        /// Captures both IDs before deferring the work. The deferred code finds the configured
        /// entry by data source ID in the option list, sets its repository ID, saves options,
        /// switches the repository and refreshes the UI; a missing entry ends it quietly.
        /// </summary>
        protected void DoChangeRepository(RepositoryEntity repo)
        {
            Guid repoID = repo.ID;
            Guid datasourceID = ConnectionManager.DataSource.ID;

            ThreadManager.Push(() =>
            {
                BaseConnectionDataSource s = OptionManager.Options.DataSourceList.FirstOrDefault(d => d.ID == datasourceID);
                if (s == null)
                {
                    return;
                }

                s.RepositoryID = repoID.ToString();
                OptionManager.SaveOptions(true);
                RepositoryManager.ChangeRepository(repoID);

                UIManager.FrmMain.RefreshRepositories();
                UIManager.RefreshView();
            }, 100);
        }

        protected virtual void LoadConnectionCache()
        {
            // Returns quietly when offline read is not allowed or there is no offline engine. It
            // also returns when the engine holds no cache ID or its cache is expired.
            if (!OfflineManager.AllowOffline(this, OfflineMode.ReadOnly, true))
            {
                return;
            }

            if (OfflineEngine == null)
            {
                return;
            }

            if (OfflineEngine.CacheID == Guid.Empty)
            {
                return;
            }

            if (OfflineEngine.IsExpired)
            {
                return;
            }

            // The offline cache's ID and version become this source's connection cache state, but
            // the getters show them only while CachingEnabled.
            ConnectionCacheID = OfflineEngine.CacheID.ToString();
            ConnectionCacheVersion = OfflineEngine.Version;
        }

        /// <summary>
        /// Called from the IsOffline setter only when the offline state actually changes.
        /// </summary>
        protected virtual void OfflineChanged()
        {
        }

        /// <summary>
        /// The base only reports NotNeeded; license changes are persisted only by sources that
        /// override this.
        /// </summary>
        protected virtual BaseResultEntity SaveLicense(DataSourceLicense[] licenses)
        {
            return new SaveInfoEntity(SaveResult.NotNeeded);
        }

        /// <summary>
        /// Counts connections in the global list that carry a custom image.
        /// </summary>
        private static int GetCustomImageCount()
        {
            int count = 0;

            foreach (Connection connection in ConnectionManager.Connections)
            {
                if (connection.HasImage)
                {
                    count++;
                }
            }

            return count;
        }

        /// <summary>
        /// Measures the serialized size of the current engine's data source settings.
        /// </summary>
        private static long GetDataSourceSettingSize()
        {
            byte[] buffer = SerializationManager.SaveObjectToBytes(EngineCurrencyManager.DataSourceEngine.DataSourceSettings);
            return buffer.Length;
        }

        /// <summary>
        /// Measures the connections exported as text, in UTF-8 bytes; an empty export counts as
        /// zero.
        /// </summary>
        private static long GetDataSourceSize()
        {
            string buffer = ImportExportManager.ExportToRDMString(ConnectionManager.Connections, false, false, false);
            if (string.IsNullOrEmpty(buffer))
            {
                return 0;
            }
            return Encoding.UTF8.GetBytes(buffer).Length;
        }

        /// <summary>
        /// Counts each connection once if it has an RTF description, or else if it is a secure note
        /// data entry of the RTF type with RTF content.
        /// </summary>
        private static int GetRTFNoteCount()
        {
            int count = 0;

            foreach (Connection connection in ConnectionManager.Connections)
            {
                if (!string.IsNullOrEmpty(connection.DescriptionRtf))
                {
                    count++;
                }
                else if (connection.ConnectionType == ConnectionType.DataEntry &&
                         connection.DataEntry.HasType(DataEntryConnectionType.SecureNote) &&
                         connection.DataEntry.SecureNoteType == SecureNoteType.RDMRtf &&
                         !string.IsNullOrEmpty(connection.DataEntry.SecureNoteRtf))
                {
                    count++;
                }
            }

            return count;
        }

        /// <summary>
        /// Measures the serialized user override string, or zero when there is none.
        /// </summary>
        private static long GetUserSpecificSettingSize()
        {
            string s = ConnectionOverrideManager.ConnectionUserOverridesSaverString;

            if (s == null)
            {
                return 0;
            }

            byte[] buffer = SerializationManager.SaveObjectToBytes(s);
            return buffer.Length;
        }

        private static string Key()
        {
            return "{ENCRYPTION-KEY-PLACEHOLDER}";
        }

        /// <summary>
        /// Builds each sub-section through its factory and links the section back to this source as
        /// Parent. A factory that returns null leaves that section null and is skipped.
        /// </summary>
        private void CreateSubConnection()
        {
            Attachment = CreateAttachmentSubDataSource();
            if (Attachment != null)
            {
                Attachment.Parent = this;
            }
            Dynamic = CreateDynamicSubDataSource();
            if (Dynamic != null)
            {
                Dynamic.Parent = this;
            }
            Information = CreateInformationSubDataSource();
            if (Information != null)
            {
                Information.Parent = this;
            }
            Log = CreateLogSubDataSource();
            if (Log != null)
            {
                Log.Parent = this;
            }
            Security = CreateSecuritySubDataSource();
            if (Security != null)
            {
                Security.Parent = this;
            }
            State = CreateStateSubDataSource();
            if (State != null)
            {
                State.Parent = this;
            }
            Todo = CreateTodoSubDataSource();
            if (Todo != null)
            {
                Todo.Parent = this;
            }
            Handbook = CreateHandbookSubDataSource();
            if (Handbook != null)
            {
                Handbook.Parent = this;
            }
            MRU = CreateMRUSubDataSource();
            if (MRU != null)
            {
                MRU.Parent = this;
            }
            PasswordHistory = CreatePasswordHistorySubDataSource();
            if (PasswordHistory != null)
            {
                PasswordHistory.Parent = this;
            }
            Offline = CreateOfflineSubDataSource();
            if (Offline != null)
            {
                Offline.Parent = this;
            }
            ConnectionOverride = CreateConnectionOverrideSubDataSource();
            if (ConnectionOverride != null)
            {
                ConnectionOverride.Parent = this;
            }
        }

        private string GetExceptionMessage(Exception exception)
        {
            if (exception == null)
            {
                return null;
            }

            // A plain exception yields its Message. An aggregate is flattened recursively,
            // skipping inner messages that are empty and returning null if none remain.
            AggregateException a = exception as AggregateException;
            if (a == null)
            {
                return exception.Message;
            }

            List<string> strings = new List<string>();

            foreach (Exception e in a.InnerExceptions)
            {
                string message = GetExceptionMessage(e);

                if (!string.IsNullOrEmpty(message))
                {
                    strings.Add(message);
                }
            }

            if (ArrayUtils.IsNullOrEmpty(strings))
            {
                return null;
            }

            // Joins the collected messages with the platform newline. For example, inner messages
            // A and B become A, newline, B.
            return strings.Aggregate((p, n) => p + Environment.NewLine + n);
        }

        /// <summary>
        /// Runs first in the constructor and assigns through the virtual properties, so a subclass
        /// override of either property is used here.
        /// </summary>
        private void InitializeVirtuals()
        {
            DBID = string.Empty;
            SessionCachingType = SessionCachingType.Cache;
        }
        /// <summary>
        /// Describes one file migration for a source: where it comes from, where it should go, and
        /// whether the target already exists.
        /// </summary>
        public class EditionMigrationFileInformation
        {
            public EditionMigrationFileInformation(BaseConnectionDataSource dataSource)
            {
                Datasource = dataSource;
            }


            public BaseConnectionDataSource Datasource
            {
                get;
                set;
            }

            public string Destination
            {
                get;
                set;
            }

            /// <summary>
            /// Checked against the file system on every read, so the answer can change between
            /// calls.
            /// </summary>
            public bool IsConflicted
            {
                get
                {
                    return File.Exists(Destination);
                }
            }


            public string Source
            {
                get;
                set;
            }


            public virtual void Migrate()
            {
            }
        }
    }
}
