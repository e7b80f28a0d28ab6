/*
 * Connects the app's connection list to a Hub Personal account, storing connections, settings and
 * favorites through DaldevelHubPersonalDataSourceManager, always keyed by this data source's ID.
 * Login goes through the HubPersonalWebAuthentication object built in the constructor, and
 * IsLogged is true only while the manager holds a data key for that ID. Most remote calls catch
 * HubPersonalApiException and pass it to HandleApiException, which logs off on a 401 and otherwise
 * shows the message. The sub data sources created at the bottom forward their own API errors back
 * through IHubPersonalApiExceptionHandler when their Parent implements it. Writes and
 * roaming-setting calls check IsOffline first.
 */
using System;
using Daldevel.HubPersonal.Clients;
using Daldevel.RemoteDesktopManager.Business.Connections;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.RDMOProxy;
using System.Xml.Serialization;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    public class HubPersonalConnectionDataSource : BaseConnectionDataSource, ICloudDataSource, IHubPersonalApiExceptionHandler
    {
        /// <summary>
        /// Used by the Server getter whenever no server has been set or it was set to an empty
        /// string.
        /// </summary>
        public const string DefaultServer = "https://hub-server.example";
        private string server;

        public HubPersonalConnectionDataSource()
        {
            // The 600 here must match the value tested in ShouldSerializeAutoRefreshInterval, or
            // the default would start being serialized.
            this.AutoRefreshInterval = 600;
            // The authentication object gets a reference back to this data source and is created
            // per instance; it is XmlIgnore'd, so a deserialized instance gets a fresh one from
            // this constructor.
            this.WebAuthentication = new HubPersonalWebAuthentication(this);
        }

        public override bool AllowCustomImageDefaultValue
        {
            get { return false; }
        }

        public override bool CachingEnabled
        {
            get { return true; }
        }

        public override DataSourceCategory DataSourceCategory
        {
            get { return DataSourceCategory.Standard; }
        }

        public override DataSourceType DataSourceType
        {
            get { return DataSourceType.HubPersonal; }
        }

        public override DataSourceUsage DataSourceUsage
        {
            get { return DataSourceUsage.Personal; }
        }

        public override bool ForceSecureFieldsWhenAvailable
        {
            get { return true; }
        }

        /// <summary>
        /// An opaque JSON string that this class only copies in Assign.
        /// </summary>
        public string HubContextJson { get; set; }

        public override bool IsLogged
        {
            // Asked of the manager on every read, so login state follows the manager's stored key
            // rather than a field here.
            get { return DaldevelHubPersonalDataSourceManager.HasDataKey(this.ID); }
        }

        public string LucidEncryptionContextJson { get; set; }

        public override bool MustResolveSensitiveProperties
        {
            get { return true; }
        }

        public bool RequiresCloudAuthentication
        {
            get { return false; }
        }

        public string Server
        {
            // A null or empty field reads back as DefaultServer, while the field itself keeps the
            // value that was set.
            get { return string.IsNullOrEmpty(this.server) ? DefaultServer : this.server;}
            set { this.server = value; }
        }

        public override bool SupportLogOff
        {
            get { return true; }
        }

        public override bool SupportMasterKey
        {
            get { return false; }
        }

        public override bool SupportOfflineMode
        {
            get { return true; }
        }

        public override bool SupportReports
        {
            get { return false; }
        }

        public override bool SupportRoamingSettings
        {
            get { return true; }
        }

        public override string SvgName
        {
            get { return SvgNames.HubPersonal; }
        }

        public override string TypeName
        {
            get { return BusinessResources.DataSourceType_HubPersonal; }
        }

        public string UserName { get; set; }

        [XmlIgnore]
        public HubPersonalWebAuthentication WebAuthentication { get; private set; }

        protected override OfflineMode OfflineModeOverride
        {
            get
            {
                return OfflineMode.None;
            }
        }

        /// <summary>
        /// Copies this instance's hub fields onto the argument after the base copy, so the argument
        /// is the one that changes.
        /// </summary>
        public override void Assign(BaseConnectionDataSource dataSource)
        {
            if (dataSource == null)
            {
                return;
            }

            base.Assign(dataSource);
            // A target of another data source type only gets what base.Assign copies.
            var hubPersonal = dataSource as HubPersonalConnectionDataSource;
            if (hubPersonal == null)
            {
                return;
            }

            hubPersonal.UserName = this.UserName;
            // Goes through the getter, so the target receives DefaultServer explicitly when this
            // instance has none set.
            hubPersonal.Server = this.Server;
            hubPersonal.LucidEncryptionContextJson = this.LucidEncryptionContextJson;
            hubPersonal.HubContextJson = this.HubContextJson;
        }

        /// <summary>
        /// Returns false when offline or given no connection; API exceptions are not caught here
        /// and reach the caller.
        /// </summary>
        public override bool DeleteConnection(Connection connection)
        {
            if (base.IsOffline)
            {
                return false;
            }

            if (connection == null)
            {
                return false;
            }

            return DaldevelHubPersonalDataSourceManager.SafeDelete(this.ID, connection.ID);
        }

        /// <summary>
        /// Tries to log in first but goes on even if login failed or switched to offline mode; on
        /// an API error it returns null after HandleApiException has run.
        /// </summary>
        public override Connection[] GetConnections()
        {
            if (!IsLogged)
            {
                Login();
            }

            try
            {
                ProfileManager.LogDebug("Hub Personal Data Source - Getting connections", ProfilerLevel.Application);
                return DaldevelHubPersonalDataSourceManager.GetConnections(this.ID);
            }
            catch (HubPersonalApiException e)
            {
                this.HandleApiException(e);
                return null;
            }
        }

        /// <summary>
        /// If the login attempt still leaves no data key, for example after a cancelled prompt or a
        /// switch to offline mode, this throws UserCancelConnectionException, so the offline branch
        /// below is reached only with a key present.
        /// </summary>
        public override DataSourceSettings GetDataSourceSettings()
        {
            if (!IsLogged)
            {
                Login();
                if (!IsLogged)
                {
                    throw new UserCancelConnectionException();
                }
            }

            if (IsOffline)
            {
                return OfflineManager.GetDataSourceSettings(this.Engine);
            }

            try
            {
                // The result is discarded and every exception is swallowed, so the settings below
                // are returned even when this call fails.
                DaldevelHubPersonalDataSourceManager.GetUserSettings(this.ID);
            }
            catch (Exception)
            {
                // ignored
            }

            // Offline mode is reported as not allowed here even though SupportOfflineMode is true,
            // while offline caching is allowed.
            var allowOfflineMode = false;

            return new DataSourceSettings
            {
                DBID = this.WebAuthentication.AuthenticatedUserId,
                AllowShortcuts = false,
                AllowOfflineMode = allowOfflineMode,
                AllowOfflineCaching = true,
                AllowSubConnection = DefaultBoolean.No,
                AllowAttachments = true
            };
        }

        /// <summary>
        /// Favorites are the only setting type served; every other type, and any call while
        /// offline, gives null.
        /// </summary>
        public override string GetUserRoamingSettings(UserRoamingSettingType settingType, string cacheId)
        {
            if (IsOffline)
            {
                return null;
            }

            if (settingType == UserRoamingSettingType.Favorites)
            {
                return DaldevelHubPersonalDataSourceManager.GetFavoritesAsXMLString(this.ID);
            }
            return null;
        }

        /// <summary>
        /// A 401 logs off with resetCredentials false and shows nothing; any other status code
        /// shows the API message in an error dialog.
        /// </summary>
        public void HandleApiException(HubPersonalApiException e)
        {
            if (e.StatusCode == 401)
            {
                this.Logoff(false);
                return;
            }

            UIManager.ShowErrorMessage(string.Format(MsgResources.AnErrorOccuredX, e.Message));
        }

        /// <summary>
        /// Does nothing when a data key already exists or the source is offline.
        /// </summary>
        public override void Login()
        {
            if (this.IsLogged)
            {
                return;
            }

            if (this.IsOffline)
            {
                return;
            }

            try
            {
                this.WebAuthentication.Login();
            }
            catch (Exception ex)
            {
                // A user cancel is rethrown so callers such as GetDataSourceSettings can stop;
                // other failures offer to go offline, and if the prompt is declined the error is
                // swallowed and IsLogged stays false.
                if (ErrorManager.IsException<UserCancelConnectionException>(ex))
                {
                    throw;
                }

                if (UIManager.ShowGoOfflinePrompt(this, ex, ex.Message))
                {
                    OfflineManager.GoOffline(this, true);
                }
            }
        }

        public override void Logoff(bool resetCredentials = true)
        {
            // Clears base state first, then ends the web session.
            base.Logoff(resetCredentials);
            this.WebAuthentication.Logoff();
        }

        /// <summary>
        /// On an API error, after HandleApiException runs, the input is returned unchanged.
        /// </summary>
        public override string ResolvePassword(string password)
        {
            try
            {
                return DaldevelHubPersonalDataSourceManager.ResolvePassword(this.ID, password);
            }
            catch (HubPersonalApiException e)
            {
                this.HandleApiException(e);
                return password;
            }
        }

        /// <summary>
        /// Every exception is swallowed without reaching HandleApiException, so a 401 here does not
        /// log off.
        /// </summary>
        public override void ResolvePasswords(Connection connection, AttachmentItem attachmentItem)
        {
            try
            {
                DaldevelHubPersonalDataSourceManager.ResolvePasswords(this.ID, connection, attachmentItem);
            }
            catch
            {
                // ignored
            }
        }

        public override void ResolvePasswords(Connection connection)
        {
            ProfileManager.LogDebug("Hub Personal Data Source - Resolving password for connection " + connection.Name, ProfilerLevel.Application);
            try
            {
                DaldevelHubPersonalDataSourceManager.ResolvePasswords(this.ID, connection);
            }
            catch
            {
                // ignored
            }
        }

        public override string ResolveSensitive(string sensitiveValue)
        {
            return this.ResolveSensitiveOrPassword(sensitiveValue);
        }

        /// <summary>
        /// Any failure returns the input unchanged and, unlike ResolvePassword, skips
        /// HandleApiException.
        /// </summary>
        public override string ResolveSensitiveOrPassword(string value)
        {
            try
            {
                return DaldevelHubPersonalDataSourceManager.ResolvePassword(this.ID, value);
            }
            catch
            {
                return value;
            }
        }

        public override string ResolveSensitiveOrPassword(Connection connection, Business.PasswordHistory passwordHistory)
        {
            try
            {
                return DaldevelHubPersonalDataSourceManager.ResolveSensitiveOrPassword(this.ID, connection, passwordHistory.Password);
            }
            catch
            {
                return passwordHistory.Password;
            }
        }

        public override string ResolveSensitiveOrPassword(Connection connection, string value)
        {
            ProfileManager.LogDebug("Hub Personal Data Source - Resolving sensitive for connection " + connection.Name, ProfilerLevel.Application);
            try
            {
                return DaldevelHubPersonalDataSourceManager.ResolveSensitiveOrPassword(this.ID, connection, value);
            }
            catch
            {
                return value;
            }
        }

        /// <summary>
        /// Only API exceptions are handled; any other exception reaches the caller.
        /// </summary>
        public override void ResolveSensitives(Connection connection)
        {
            ProfileManager.LogDebug("Hub Personal Data Source - Resolving sensitives for connection " + connection.Name, ProfilerLevel.Application);
            try
            {
                DaldevelHubPersonalDataSourceManager.ResolveSensitives(this.ID, connection);
            }
            catch (HubPersonalApiException e)
            {
                this.HandleApiException(e);
            }
        }

        /// <summary>
        /// Three results: false when offline or on an API error, null when no connection is given,
        /// otherwise whatever the manager returns.
        /// </summary>
        public override bool? SaveConnection(Connection connection)
        {
            if (this.IsOffline)
            {
                return false;
            }

            if (connection == null)
            {
                return null;
            }

            ProfileManager.LogDebug("Hub Data Source - Saving connection " + connection.Name, ProfilerLevel.Application);
            try
            {
                return DaldevelHubPersonalDataSourceManager.SaveConnection(ID, connection);
            }
            catch (HubPersonalApiException e)
            {
                this.HandleApiException(e);
                return false;
            }
        }

        /// <summary>
        /// Only favorites are saved; other setting types and calls made while offline are silently
        /// ignored.
        /// </summary>
        public override void SaveUserRoamingSettings(UserRoamingSettingType settingType, string cacheId, string data)
        {
            if (IsOffline)
            {
                return;
            }

            if (settingType == UserRoamingSettingType.Favorites)
            {
                DaldevelHubPersonalDataSourceManager.SaveFavorites(this.ID, cacheId, data);
            }
        }

        /// <summary>
        /// Follows the ShouldSerialize naming pattern, so the interval is written only when it
        /// differs from the constructor default of 600.
        /// </summary>
        public override bool ShouldSerializeAutoRefreshInterval()
        {
            return this.AutoRefreshInterval != 600;
        }

        /// <summary>
        /// Each factory returns a new hub-specific sub data source; the ones whose code appears
        /// here cast their Parent to this type or to IHubPersonalApiExceptionHandler.
        /// </summary>
        protected override AttachmentSubDataSource CreateAttachmentSubDataSource()
        {
            return new HubPersonalAttachmentSubDataSource();
        }

        protected override HandbookSubDataSource CreateHandbookSubDataSource()
        {
            return new HubPersonalHandbookSubDataSource();
        }

        protected override LogSubDataSource CreateLogSubDataSource()
        {
            return new HubPersonalLogSubDataSource();
        }

        protected override MRUSubDataSource CreateMRUSubDataSource()
        {
            return new HubPersonalMRUSubDataSource();
        }

        protected override OfflineSubDataSource CreateOfflineSubDataSource()
        {
            return new HubPersonalOfflineSubDataSource();
        }

        protected override PasswordHistorySubDataSource CreatePasswordHistorySubDataSource()
        {
            return new HubPersonalPasswordHistorySubDataSource();
        }

        protected override SecuritySubDataSource CreateSecuritySubDataSource()
        {
            return new HubPersonalSecuritySubDataSource();
        }
    }
}
