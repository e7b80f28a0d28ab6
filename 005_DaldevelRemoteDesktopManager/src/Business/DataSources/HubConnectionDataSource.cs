/*
 * Connects the application to a remote hub as a connection data source. Entries, password
 * templates, settings and secret values are read and written through the hub data source manager,
 * keyed by this data source's ID. Sign-in goes through the HubWebAuthentication created in the
 * constructor, and IsLogged reflects whether the manager holds a hub key for that ID. Most
 * operations first return a neutral value when offline, then call the manager and pass any
 * ApiException to HandleApiException, which logs off on 401 and otherwise shows the error.
 * GetConnections ties these together: it logs in, settles which vault to read, then fetches that
 * vault's entries.
 */
using Daldevel.Hub.Clients;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Business.WebAuthentication;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.RDMOProxy;
using Daldevel.Utils;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    /// <summary>
    /// The XmlIgnore properties, the login info and the authentication helper, are left out of the
    /// serialized form. DefaultValue(true) lets the serializer omit those flags while they hold
    /// true.
    /// </summary>
    [Serializable]
    public class HubConnectionDataSource : BaseConnectionDataSource, ICloudDataSource, IHubApiExceptionHandler
    {
        #region Constants

        public const string DefaultServer = "https://cloud.provider.example";

        #endregion

        #region Properties

        /// <summary>
        /// Always true, so the constructor turns UseDefaultDaldevelOnlineCredentials on for every
        /// new instance.
        /// </summary>
        public bool IsDefaultDaldevelOnlineCredentialsSupported => true;

        #endregion

        #region Constructors

        public HubConnectionDataSource()
        {
            // 600 is the default refresh interval, and ShouldSerializeAutoRefreshInterval keeps
            // exactly this value out of the serialized form.
            this.AutoRefreshInterval = 600;
            this.PromptForMasterKeyPassword = true;
            this.UseDefaultDaldevelOnlineCredentials = this.IsDefaultDaldevelOnlineCredentialsSupported;

            // The helper receives this instance, and Login and Logoff delegate to it.
            WebAuthentication = new HubWebAuthentication(this);
        }

        #endregion

        #region Override Properties

        public override bool AllowCustomImageDefaultValue => false;

        public override bool CachingEnabled => true;

        public override DataSourceCategory DataSourceCategory => DataSourceCategory.Advanced;

        public override DataSourceType DataSourceType => DataSourceType.Hub;

        public override DataSourceUsage DataSourceUsage => DataSourceUsage.File;

        public override bool ForceSecureFieldsWhenAvailable => true;

        public string HubContextJson { get; set; }

        public string HubHost { get; set; }

        public override bool IsAdvancedDataSource => true;

        public override bool IsCustomOffline => false;

        public override bool IsCustomOfflineModeAvailable => false;

        public override bool IsDataSourceSettingsSupported => false;

        /// <summary>
        /// Depends on the manager holding a hub key for this ID, not on a field here, so a
        /// successful Login changes it only through the manager.
        /// </summary>
        public override bool IsLogged => DaldevelHubDataSourceManager.HasHubKey(this.ID);

        [XmlIgnore]
        public RDMOLoginEntity LoginInfo { get; private set; }

        public string LucidEncryptionContextJson { get; set; }

        public override bool MustResolveSensitiveProperties => true;

        [DefaultValue(true)]
        public bool PromptForMasterKeyPassword { get; set; }

        public bool RequiresCloudAuthentication => false;

        public string SafeMasterKeyPassword { get; set; }

        /// <summary>
        /// Fixed to the constant and cannot be set, so every instance points at the same server.
        /// </summary>
        public string Server => DefaultServer;

        public string ServerVersion { get; set; }

        public override bool SupportBackup => false;

        public override bool SupportDataSourceInfoHtml => true;

        public override bool SupportLogOff => true;

        public override bool SupportOfflineMode => true;

        public override bool SupportReports => false;

        public override string SvgName => SvgNames.Hub;

        public override string TypeName => BusinessResources.DataSourceType_Hub;

        [DefaultValue(true)]
        public bool UseDefaultDaldevelOnlineCredentials { get; set; }

        public string UserName { get; set; }

        public Guid UserVaultId { get; set; }

        [XmlIgnore]
        public HubWebAuthentication WebAuthentication { get; private set; }

        #endregion

        #region Override Methods

        protected override OfflineMode OfflineModeOverride => OfflineMode.Online;

        /// <summary>
        /// After base.Assign, the hub-specific values flow from this instance into the passed one,
        /// not the other way. If the argument is not a HubConnectionDataSource, only the base part
        /// is assigned. PromptForMasterKeyPassword, SafeMasterKeyPassword, ServerVersion and
        /// UserVaultId are not copied.
        /// </summary>
        public override void Assign(BaseConnectionDataSource dataSource)
        {
            base.Assign(dataSource);

            if (!(dataSource is HubConnectionDataSource hubDataSource))
                return;

            hubDataSource.UseDefaultDaldevelOnlineCredentials = this.UseDefaultDaldevelOnlineCredentials;
            hubDataSource.UserName = this.UserName;

            hubDataSource.HubHost = this.HubHost;
            hubDataSource.AlwaysAskForPassword = this.AlwaysAskForPassword;

            hubDataSource.LucidEncryptionContextJson = this.LucidEncryptionContextJson;
            hubDataSource.HubContextJson = this.HubContextJson;
        }

        public override void ClearCredentials()
        {
            base.ClearCredentials();

            // Only the user name is cleared here; everything else is left to the base class.
            this.UserName = string.Empty;
        }

        public override BaseConnectionDataSource CreatePrivateVaultDataSource()
        {
            return new HubPrivateConnectionDataSource(this);
        }

        /// <summary>
        /// Returns false when offline without contacting the hub. The entry's RepositoryID is
        /// parsed as a GUID, and Guid.Parse throws for a value that is not one; only ApiException
        /// is caught.
        /// </summary>
        public override bool DeleteConnection(Connection connection)
        {
            if (IsOffline)
                return false;

            try
            {
                var hubVaultId = Guid.Parse(connection.RepositoryID);

                if (!connection.SharedTemplate)
                    return DaldevelHubDataSourceManager.DeleteConnection(this.ID, hubVaultId, connection.ID);

                // A shared template is first deleted as a template. Because || short-circuits,
                // deletion as a vault entry is tried only when that returns false.
                return DaldevelHubDataSourceManager.DeleteTemplate(this.ID, connection.ID) ||
                       DaldevelHubDataSourceManager.DeleteConnection(this.ID, hubVaultId, connection.ID);
            }
            catch (ApiException ex)
            {
                HandleApiException(ex);
                return false;
            }
        }

        /// <summary>
        /// Unlike the entry methods, there is no offline check here. The template ID must parse as
        /// a GUID before the call is made.
        /// </summary>
        public override void DeletePasswordTemplate(PasswordConfiguration template)
        {
            var hubId = this.ID;
            var hubTemplateId = Guid.Parse(template.ID);

            try
            {
                DaldevelHubDataSourceManager.DeletePasswordTemplate(hubId, hubTemplateId);
            }
            catch (ApiException ex)
            {
                HandleApiException(ex);
            }
        }

        public override void DisableDataSourcePassword()
        {
            base.DisableDataSourcePassword();
            // With the data source password disabled, the master key password is asked for again,
            // and the stored value is cleared.
            this.PromptForMasterKeyPassword = true;
            this.SafeMasterKeyPassword = string.Empty;
        }

        /// <summary>
        /// Returns null when no usable vault is found or the hub call fails, and a single
        /// placeholder root when the None repository is in use.
        /// </summary>
        public override Connection[] GetConnections()
        {
            // Login is tried once, and the method goes on whatever the outcome, since Login can
            // swallow failures or switch to offline.
            if (!IsLogged)
                Login();

            if (RepositoryManager.Repositories.Length == 0)
                RepositoryManager.Refresh(true);

            try
            {
                // An empty ID or the default-repository marker is replaced by the ID of the hub's
                // default vault. This becomes null when the hub reports none.
                if (IsDefaultRepository(this.RepositoryID))
                    this.RepositoryID = DaldevelHubDataSourceManager.GetDefaultRepository(this.ID)?.ID.ToString();

                var repo = RepositoryManager.Repositories.FirstOrDefault(r => r.ID == this.RepositoryID.ToGuid());

                // An ID not found among the known repositories falls back to the hub's default
                // vault.
                this.Repository = repo ?? DaldevelHubDataSourceManager.GetDefaultRepository(this.ID);

                // With no vault found, the only recovery is the case where repositories are
                // supported and, after a refresh, the sole repository is the None one. Every other
                // case returns null.
                if (this.Repository == null)
                {
                    if (Security.IsRepositorySupported == false)
                        return null;

                    RepositoryManager.Refresh(true);

                    var repositories = RepositoryManager.Repositories;
                    if (repositories.Length == 1 && repositories[0].ID == RepositoryManager.NoneRepositoryID)
                        this.Repository = RepositoryManager.GetNoneRepository();
                    else
                        return null;
                }

                this.RepositoryID = this.Repository.ID.ToString();

                // The None repository has no entries on the hub, so a placeholder root connection
                // is returned instead of calling it.
                if (string.Equals(this.RepositoryID, RepositoryManager.NoneRepositoryID.ToString()))
                    return new[] { RootConnectionManager.CreateNoneRootConnection() };

                ProfileManager.LogDebug($"Hub Data Source - Getting connections from vault {this.Repository.Name}");

                UIManager.ShowWaitProgress(MsgResources.Loading);

                return DaldevelHubDataSourceManager.GetConnections(this.ID, this.Repository.ID);
            }
            catch (ApiException ex)
            {
                HandleApiException(ex);
                return null;
            }
            finally
            {
                // This finally also runs for the early returns above, where no wait progress was
                // shown.
                UIManager.HideWaitProgress();
            }
        }

        /// <summary>
        /// Login is required here: if Login leaves the data source unlogged,
        /// UserCancelConnectionException is thrown. When offline, the settings come from the
        /// offline engine instead.
        /// </summary>
        public override DataSourceSettings GetDataSourceSettings()
        {
            if (!IsLogged)
            {
                Login();
                if (!IsLogged)
                    throw new UserCancelConnectionException();
            }

            if (IsOffline)
                return OfflineManager.GetDataSourceSettings(this.Engine);

            var serverConfiguration = new ServerConfiguration();
            var systemSettings = new SystemSettings();
            IEnumerable<PasswordConfiguration> configurations = new List<PasswordConfiguration>();
            // This call sits outside the try, so an ApiException from it propagates to the caller
            // instead of going to HandleApiException.
            var authenticatedUser = DaldevelHubDataSourceManager.GetAuthenticatedUser(this.ID);

            this.UserVaultId = authenticatedUser.VaultId;

            try
            {
                // The three calls run in order, so a failure keeps the earlier results and the
                // defaults for the rest. For example, if GetSystemSettings throws, the server
                // configuration is real but the system settings are a fresh instance and the
                // template list is empty.
                serverConfiguration = DaldevelHubDataSourceManager.GetServerConfiguration(this.ID);
                systemSettings = DaldevelHubDataSourceManager.GetSystemSettings(this.ID);
                configurations = DaldevelHubDataSourceManager.GetPasswordTemplates(this.ID);
            }
            catch (ApiException ex)
            {
                HandleApiException(ex);
            }

            var settings = new DataSourceSettings
            {
                DBID = systemSettings.Id.ToString(),
                PasswordConfigurationTemplates = configurations.ToList(),
                DefaultPasswordTemplate = systemSettings.PasswordTemplateId?.ToString(),
                PasswordComplexityUsage = GetPasswordComplexityUsage(systemSettings),
                AllowOfflineMode = true,
                AllowSubConnection = DefaultBoolean.True,
                CheckMinimalVersion = true,
                CheckMaximalVersion = true,
                RDMMinimalVersion = serverConfiguration.Integration?.MinimalRDMVersion,
                RDMMaximalVersion = serverConfiguration.Integration?.MaximalRDMVersion,
                Permissions = new[]
                {
                    new DataSourcePermission
                    {
                        // Each hub permission flag maps true to Allow and false to Deny. Neither
                        // right is ever left unset.
                        Right = SecurityRoleDataSourceRight.ManageEntryTemplates,
                        Override = authenticatedUser.SystemPermission.ManageEntryTemplates
                            ? SecurityRoleOverride.Allow
                            : SecurityRoleOverride.Deny
                    },
                    new DataSourcePermission
                    {
                        Right = SecurityRoleDataSourceRight.ManagePasswordTemplate,
                        Override = authenticatedUser.SystemPermission.ManagePasswordTemplates
                            ? SecurityRoleOverride.Allow
                            : SecurityRoleOverride.Deny
                    }
                }
            };

            return settings;
        }

        /// <summary>
        /// A 401 logs off with resetCredentials false, so stored credentials are kept and no
        /// message is shown. Any other status shows the exception message.
        /// </summary>
        public void HandleApiException(ApiException ex)
        {
            if (ex.StatusCode == 401)
            {
                Logoff(false);
                return;
            }

            UIManager.ShowErrorMessage(string.Format(MsgResources.AnErrorOccuredX, ex.Message));
        }

        /// <summary>
        /// Security counts as changed whenever the source is online and logged in.
        /// </summary>
        public override bool HasSecurityChanged()
        {
            return !IsOffline && IsLogged;
        }

        public override bool HasSessionChanged()
        {
            // The session counts as changed whenever the source is online.
            return !IsOffline;
        }

        /// <summary>
        /// False when ServerVersion is null or empty. For example, ServerVersion "2.1" against
        /// "2.0.5" compares 2.1 with 2.0.5 and returns true. A string that is not a valid version
        /// makes the Version constructor throw.
        /// </summary>
        public bool IsSupportedSince(string version)
        {
            return !string.IsNullOrEmpty(ServerVersion) && new Version(ServerVersion) >= new Version(version);
        }

        /// <summary>
        /// Does nothing when already logged in or offline.
        /// </summary>
        public override void Login()
        {
            if (IsLogged)
                return;

            if (IsOffline)
                return;

            try
            {
                WebAuthentication.Login();
            }
            catch (Exception ex)
            {
                // A user cancellation is rethrown. Any other failure offers to go offline, and if
                // the prompt is declined the source stays online but unlogged.
                if (ErrorManager.IsException<UserCancelConnectionException>(ex))
                    throw;

                if (UIManager.ShowGoOfflinePrompt(this, ex, ex.Message, true))
                    OfflineManager.GoOffline(this, true);
            }
        }

        public override void Logoff(bool resetCredentials = true)
        {
            // The base logoff runs first, then the web authentication session is ended.
            base.Logoff(resetCredentials);

            WebAuthentication.Logoff();
        }

        /// <summary>
        /// The Resolve methods share one pattern: when offline, or after an ApiException has been
        /// handled, they return their input unchanged. The hub-resolved value is returned only on
        /// success.
        /// </summary>
        public override string ResolvePassword(string password)
        {
            if (IsOffline)
                return password;

            ProfileManager.LogDebug("Hub Data Source - Resolving password from string");

            try
            {
                return DaldevelHubDataSourceManager.ResolvePassword(this.ID, password);
            }
            catch (ApiException ex)
            {
                HandleApiException(ex);
                return password;
            }
        }

        public override void ResolvePasswords(Connection connection)
        {
            if (IsOffline)
                return;

            ProfileManager.LogDebug($"Hub Data Source - Resolving password for connection {connection.Name}");

            try
            {
                DaldevelHubDataSourceManager.ResolvePasswords(this.ID, connection);
            }
            catch (ApiException ex)
            {
                HandleApiException(ex);
            }
        }

        public override void ResolvePasswords(Connection connection, AttachmentItem attachmentItem)
        {
            if (IsOffline)
                return;

            ProfileManager.LogDebug($"Hub Data Source - Resolving password for attachment {attachmentItem.Title}");

            try
            {
                DaldevelHubDataSourceManager.ResolvePasswords(this.ID, connection, attachmentItem);
            }
            catch (ApiException ex)
            {
                HandleApiException(ex);
            }
        }

        public override string ResolveSensitive(string sensitive)
        {
            if (IsOffline)
                return sensitive;

            ProfileManager.LogDebug("Hub Data Source - Resolving sensitive from string");

            try
            {
                return DaldevelHubDataSourceManager.ResolveSensitive(this.ID, sensitive);
            }
            catch (ApiException ex)
            {
                HandleApiException(ex);
                return sensitive;
            }
        }

        public override string ResolveSensitiveOrPassword(string value)
        {
            if (IsOffline)
                return value;

            try
            {
                return DaldevelHubDataSourceManager.ResolveSensitiveOrPassword(this.ID, value);
            }
            catch (ApiException ex)
            {
                HandleApiException(ex);
                return value;
            }
        }

        public override string ResolveSensitiveOrPassword(Connection connection, string value)
        {
            if (IsOffline)
                return value;

            try
            {
                return DaldevelHubDataSourceManager.ResolveSensitiveOrPassword(this.ID, connection, value);
            }
            catch (ApiException ex)
            {
                HandleApiException(ex);
                return value;
            }
        }

        public override string ResolveSensitiveOrPassword(Connection connection, PasswordHistory passwordHistory)
        {
            // Unlike the other overloads, offline returns null rather than the stored password,
            // while an API failure still returns the stored password.
            if (IsOffline)
                return null;

            try
            {
                // The history item ID must be an integer; int.Parse throws otherwise, and that is
                // not caught here.
                var hubHistoryId = int.Parse(passwordHistory.ItemID);

                return DaldevelHubDataSourceManager.ResolveSensitiveOrPassword(this.ID, connection,
                    passwordHistory.Password, hubHistoryId);
            }
            catch (ApiException ex)
            {
                HandleApiException(ex);
                return passwordHistory.Password;
            }
        }

        public override void ResolveSensitives(Connection connection)
        {
            if (IsOffline)
                return;

            ProfileManager.LogDebug($"Hub Data Source - Resolving sensitives for connection {connection.Name}");

            try
            {
                DaldevelHubDataSourceManager.ResolveSensitives(this.ID, connection);
            }
            catch (ApiException ex)
            {
                HandleApiException(ex);
            }
        }

        /// <summary>
        /// Returns false when offline, for the None vault, or after an API failure.
        /// </summary>
        public override bool? SaveConnection(Connection connection)
        {
            if (IsOffline)
                return false;

            ProfileManager.LogDebug($"Hub Data Source - Saving connection {connection.Name}");

            try
            {
                // A new entry saved before it is added (a document's content) has no vault yet:
                // it goes to the data source's vault, as its attachment does.
                var hubVaultId = Guid.Parse(string.IsNullOrEmpty(connection.RepositoryID) ? this.RepositoryID : connection.RepositoryID);

                // Entries cannot be stored in the None repository.
                if (hubVaultId == RepositoryManager.NoneRepositoryID)
                    return false;

                // Shared templates are saved without a vault; other entries go to the parsed
                // vault.
                return connection.SharedTemplate
                    ? DaldevelHubDataSourceManager.SaveTemplate(this.ID, connection)
                    : DaldevelHubDataSourceManager.SaveConnection(this.ID, hubVaultId, connection);
            }
            catch (ApiException ex)
            {
                HandleApiException(ex);
                return false;
            }
        }

        /// <summary>
        /// There is no offline check. The template ID must parse as a GUID, and null is returned
        /// when the hub call fails.
        /// </summary>
        public override string SavePasswordTemplate(PasswordConfiguration passwordConfiguration, bool add)
        {
            var hubId = this.ID;
            var hubTemplateId = Guid.Parse(passwordConfiguration.ID);

            try
            {
                return DaldevelHubDataSourceManager.SavePasswordTemplate(hubId, hubTemplateId, passwordConfiguration);
            }
            catch (ApiException ex)
            {
                HandleApiException(ex);
                return null;
            }
        }

        public override bool ShouldSerializeAutoRefreshInterval()
        {
            return this.AutoRefreshInterval != 600;
        }

        /// <summary>
        /// Each factory below supplies the hub-specific implementation of one sub data source.
        /// </summary>
        protected override AttachmentSubDataSource CreateAttachmentSubDataSource()
        {
            return new HubAttachmentSubDataSource();
        }

        protected override ConnectionOverrideSubDataSource CreateConnectionOverrideSubDataSource()
        {
            return new HubConnectionOverrideSubDataSource();
        }

        protected override HandbookSubDataSource CreateHandbookSubDataSource()
        {
            return new HubHandbookSubDataSource();
        }

        protected override LogSubDataSource CreateLogSubDataSource()
        {
            return new HubLogSubDataSource();
        }

        protected override MRUSubDataSource CreateMRUSubDataSource()
        {
            return new HubMRUSubDataSource();
        }

        protected override OfflineSubDataSource CreateOfflineSubDataSource()
        {
            return new HubOfflineSubDataSource();
        }

        protected override PasswordHistorySubDataSource CreatePasswordHistorySubDataSource()
        {
            return new HubPasswordHistorySubDataSource();
        }

        protected override SecuritySubDataSource CreateSecuritySubDataSource()
        {
            return new HubSecuritySubDataSource();
        }

        private static bool IsDefaultRepository(string repositoryID)
        {
            // True for null, empty, or the default-repository marker string. Such IDs are resolved
            // to the hub's default vault in GetConnections.
            return string.IsNullOrEmpty(repositoryID) ||
                   repositoryID == RepositoryManager.DefaultRepositoryIDString;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// PasswordGeneration enforcement means validation only, and PasswordManagement adds
        /// template usage. Any other value, including none, gives NoUsage.
        /// </summary>
        private PasswordComplexityUsage GetPasswordComplexityUsage(SystemSettings systemSettings)
        {
            switch (systemSettings.PasswordTemplateEnforcement)
            {
                case PasswordTemplateEnforcement.PasswordGeneration:
                    return PasswordComplexityUsage.PasswordValidation;

                case PasswordTemplateEnforcement.PasswordManagement:
                    return PasswordComplexityUsage.PasswordValidationAndTemplateUsage;

                default:
                    return PasswordComplexityUsage.NoUsage;
            }
        }

        #endregion
    }
}
