/*
 * Keeps connections in a remote cloud data source and reaches it over HTTP through a nested web
 * client that applies the proxy settings to each request. DoLogin is the hub. Most read and query
 * operations call it first, while the save and delete calls rely on a client an earlier login has
 * already built. It builds the client lazily and tries three logins in turn: an
 * application-password token, then a refresh token stored for the user, then an interactive
 * authentication. After a successful login it hooks a token-renewal callback and copies the
 * attachment, log and sharing permissions into the sub data sources. GetDataSourceSettings can
 * receive connections along with the settings and park them in a field, and the next
 * GetConnections consumes them once instead of making its own request. HandleWebException wraps
 * remote calls so that an HTTP 401 drops the client, logs in again and retries once.
 */
using Daldevel.Cloud.ApiWrapper;
using Daldevel.Cryptography;
using Daldevel.IdentityModel;
using Daldevel.Utils;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.RDMOProxy;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Serialization;
using RdmCloudManager = Daldevel.RemoteDesktopManager.Managers.CloudManager;
using RdmConnectionEngine = Daldevel.RemoteDesktopManager.Managers.ConnectionEngine;
using RdmDebugStopwatch = Daldevel.RemoteDesktopManager.Managers.DebugStopwatch;
using RdmDebugStopwatchManager = Daldevel.RemoteDesktopManager.Managers.DebugStopwatchManager;
using RdmLogManager = Daldevel.RemoteDesktopManager.Managers.LogManager;
using RdmLucidManager = Daldevel.RemoteDesktopManager.Managers.LucidManager;
using RdmManagers = Daldevel.RemoteDesktopManager.Managers;
using RdmOptionManager = Daldevel.RemoteDesktopManager.Managers.OptionManager;
using RdmPingManager = Daldevel.RemoteDesktopManager.Managers.PingManager;
using RdmProxyManager = Daldevel.RemoteDesktopManager.Managers.ProxyManager;
using RdmManagerSecurityManager = Daldevel.RemoteDesktopManager.Managers.SecurityManager;
using RdmSerializationManager = Daldevel.RemoteDesktopManager.Managers.SerializationManager;
using RdmUIManager = Daldevel.RemoteDesktopManager.Managers.UIManager;
using RdmUnsafeAdvancedEncryptionManager = Daldevel.RemoteDesktopManager.Managers.UnsafeAdvancedEncryptionManager;
using RdmManagerImageResources = Daldevel.RemoteDesktopManager.Managers.ImageResources;
using BusinessResources = Daldevel.RemoteDesktopManager.Properties.BusinessResources;
using RdmWebAuthentication = Daldevel.RemoteDesktopManager.Business.WebAuthentication.WebAuthentication;
using UIResources = Daldevel.RemoteDesktopManager.Properties.UIResources;
using MsgResources = Daldevel.RemoteDesktopManager.Properties.MsgResources;
using SaveResult = Daldevel.RemoteDesktopManager.SaveResult;
using OptionManager = Daldevel.RemoteDesktopManager.Managers.OptionManager;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    /// <summary>
    /// XML serialization writes the public settable properties, so the application password is
    /// persisted only through SafeApplicationPassword. ApplicationPassword, Client and LoginInfo
    /// carry XmlIgnore and are not written.
    /// </summary>
    [Serializable]
    public class RDMOConnectionDataSource : BaseConnectionDataSource, ICloudDataSource
    {
        /// <summary>
        /// Web client for the cloud API whose only addition is applying the application's proxy
        /// settings to every request it prepares.
        /// </summary>
        public class CloudClient : CloudWebClient
        {
            public CloudClient(string baseAddress, DaldevelAuthenticationContext authenticationContext) : base(baseAddress, authenticationContext) { }

            /// <summary>
            /// Runs the base header setup first, then applies the proxy to the same request object.
            /// </summary>
            protected override void SetRequestHeaders(System.Net.HttpWebRequest webRequest)
            {
                base.SetRequestHeaders(webRequest);

                RdmProxyManager.ApplyProxy(webRequest);
            }
        }
        /// <summary>
        /// Used by the Server getter whenever no server is stored, so an unset or empty value still
        /// yields a base address.
        /// </summary>
        public const string DEFAULT_SERVER = "https://cloud.daldevel.net";
        /// <summary>
        /// Appended to Server when DoLogin creates the client, so Server is stored without this
        /// path.
        /// </summary>
        const string API_ROUTE = "/api/";
        /// <summary>
        /// These three keys are written by GetOfflineValues and read back by SetOfflineValues. A
        /// saved offline list is matched by exact string, so their text must stay the same on both
        /// sides.
        /// </summary>
        const string DATASOURCE_ALLOW_ATTACHMENTS = "DataSourceAllowAttachments";
        const string DATASOURCE_ALLOW_LOGS = "DataSourceAllowConnectionLogs";
        const string DATASOURCE_ALLOW_SHARING = "DataSourceAllowSharing";
        /// <summary>
        /// Latest version reported by the server. HasSecurityChanged sets it from the cache info
        /// call, and HasSessionChanged reuses it. A null value, or one equal to a fresh eight-byte
        /// array, makes HasSessionChanged ask the server for the maximum session version instead.
        /// </summary>
        byte[] currentMaxVersion;
        /// <summary>
        /// Connections that arrived together with the settings in GetDataSourceSettings.
        /// GetConnections uses them once and resets this field to null, so the following call goes
        /// back to the server.
        /// </summary>
        RDMOConnectionInfo[] dataSourceSettingsConnectionData = null;
        string server;

        public override Core.Graphics.IImage DashboardImageLarge => RdmManagerImageResources.DashboardRDMOLarge;

        public override Core.Graphics.IImage ImageLarge => RdmManagerImageResources.DataSourceRDMOLarge;

        public override Core.Graphics.IImage ImageSmall => RdmManagerImageResources.DataSourceRDMOSmall;

        /// <summary>
        /// Plain-text view over SafeApplicationPassword, which is the form that gets serialized.
        /// When the options ask for application-password encryption and encryption info exists, the
        /// stored text is encrypted with the master key. Otherwise it is only Base64 over UTF-8
        /// bytes. An empty stored value reads as an empty string.
        /// </summary>
        [XmlIgnore]
        public string ApplicationPassword
        {
            get
            {
                if (string.IsNullOrEmpty(SafeApplicationPassword))
                    return string.Empty;

                string applicationPassword = string.Empty;

                if (OptionManager.Options.ApplicationPasswordEncrypt && OptionManager.Options.EncryptionInfo != null)
                {
                    try
                    {
                        // A decryption failure is logged and swallowed, so a value that cannot be
                        // decrypted reads as an empty string instead of throwing.
                        applicationPassword = Managed.DecryptWithKeyAsUtf8String(SafeApplicationPassword, RdmUnsafeAdvancedEncryptionManager.Masterkey);
                    }
                    catch (Exception ex)
                    {
                        RdmLogManager.LogDebug(ex, false, true);
                    }
                }
                else
                    applicationPassword = Encoding.UTF8.GetString(StringUtils.DecodeBase64(SafeApplicationPassword));

                return applicationPassword;
            }
            set
            {
                // A null or empty value clears the stored text rather than encoding an empty
                // string.
                if (string.IsNullOrEmpty(value))
                    SafeApplicationPassword = string.Empty;
                else
                {
                    // This condition must match the getter's, since the two branches store
                    // different formats. If the option changes, stored values stay in the old
                    // format until RekeyApplicationPassword re-encodes them.
                    if (OptionManager.Options.ApplicationPasswordEncrypt && OptionManager.Options.EncryptionInfo != null)
                    {
                        try
                        {
                            // If encryption throws, the exception is only logged and
                            // SafeApplicationPassword keeps its previous value.
                            SafeApplicationPassword = Managed.EncryptWithKeyAsBase64String(value, RdmUnsafeAdvancedEncryptionManager.Masterkey);
                        }
                        catch (Exception ex)
                        {
                            RdmLogManager.LogDebug(ex, false, true);
                        }
                    }
                    else
                        SafeApplicationPassword = StringUtils.EncodeBase64(Encoding.UTF8.GetBytes(value));
                }
            }
        }

        /// <summary>
        /// Created lazily by DoLogin and set back to null by Logoff and by HandleWebException on a
        /// 401. The save and delete methods call it without logging in first, so they rely on an
        /// earlier login having built it.
        /// </summary>
        [XmlIgnore]
        public CloudClient Client { get; private set; }

        /// <summary>
        /// ApplicationPassword selects the application-password token path, both in DoLogin and in
        /// the renewal callback. Any other value goes through the refresh-token and interactive
        /// steps.
        /// </summary>
        [DefaultValue(RDMOConnectionMode.Default)]
        public RDMOConnectionMode ConnectionMode { get; set; }

        public override DataSourceCategory DataSourceCategory => DataSourceCategory.Database;

        /// <summary>
        /// Sent with every login as the data source ID in the login parameters and exposed as DBID,
        /// so it selects which remote data source this instance works with.
        /// </summary>
        public string DataSourceID { get; set; }

        public DataSourceInfoEntity DataSourceInfo { get; set; }

        public string DataSourceName { get; set; }

        public override DataSourceType DataSourceType => DataSourceType.RDMO;

        public override DataSourceUsage DataSourceUsage => DataSourceUsage.ReadWrite;

        public override string DBID => DataSourceID;

        /// <summary>
        /// Fills the format with the base description and the user name, plus the prompt label only
        /// when AlwaysAskForPassword is set.
        /// </summary>
        public override string Description => string.Format(MsgResources.TeamConnectionDataSourceDescriptionFormat, base.Description, UserName,
                                              (AlwaysAskForPassword) ? UIResources.lblPromptForPassword : string.Empty);

        public string FileName { get; set; }

        public override bool IsAdvancedDataSource => true;

        /// <summary>
        /// True only when a license expiration is known, it lies before the local current time, and
        /// the subscription is not Personal. With no DataSourceInfo, or no expiration date, it is
        /// never expired.
        /// </summary>
        public override bool IsExpired
        {
            get
            {
                return DataSourceInfo?.LicenseExpiration == null ? false : DataSourceInfo.LicenseExpiration < DateTime.Now && (DataSourceInfo.SubscriptionType != RDMOSubscriptionType.Personal);
            }
        }

        [XmlIgnore]
        public RDMOLoginEntity LoginInfo { get; set; }
        /// <summary>
        /// These casts hold because the Create*SubDataSource overrides below build the
        /// RDMO-specific types. A sub data source of any other type would make the cast throw.
        /// </summary>
        public RDMOAttachmentSubDataSource RDMOAttachment => (RDMOAttachmentSubDataSource)Attachment;
        public RDMOLogSubDataSource RDMOLog => (RDMOLogSubDataSource)Log;

        public RDMOSecuritySubDataSource RDMOSecurity => (RDMOSecuritySubDataSource)Security;
        public bool RequiresCloudAuthentication => true;
        /// <summary>
        /// Stored form of the application password. Write it through ApplicationPassword or
        /// RekeyApplicationPassword so its format matches the current encryption option.
        /// </summary>
        public string SafeApplicationPassword { get; set; }

        /// <summary>
        /// The getter falls back to DEFAULT_SERVER for null or empty, but the setter stores
        /// whatever is assigned. So the field can stay empty while the property never is.
        /// </summary>
        public string Server
        {
            get { return string.IsNullOrEmpty(server) ? DEFAULT_SERVER : server; }
            set { server = value; }
        }

        public RDMOSubscriptionType SubscriptionType { get; set; }

        public override bool SupportDataSourceInfoHtml => true;

        public override bool SupportIntelligentCaching => true;

        public override bool SupportLogOff => true;

        public override bool SupportOfflineMode => true;

        public override bool SupportPingOnline => true;

        public override string SvgName => RdmManagers.SvgNames.Cloud;
        public override string TypeName => BusinessResources.DataSourceType_DODB;

        /// <summary>
        /// Key under which refresh tokens are stored and read through RdmLucidManager, and the name
        /// passed to the authentication calls and the login dialog.
        /// </summary>
        public string UserName { get; set; }
        /// <summary>
        /// Builds the wire form of one connection. Data holds what the security provider's Encrypt
        /// returns for it, and the metadata and security group are copied alongside. A null
        /// connection gives null.
        /// </summary>
        public static ConnectionInfoEntity ToConnectionInfoEntity(BaseConnectionDataSource dataSource, Connection connection, ISecurityProvider securityProvider)
        {
            if (connection == null)
                return null;

            ConnectionInfoEntity connectionInfo = new ConnectionInfoEntity
            {
                ID = connection.ID
            };

            string password = securityProvider.Encrypt(dataSource, connection);
            connectionInfo.Data = password;
            connectionInfo.MetaData = connection.ToMetaDataEntity();
            connectionInfo.SecurityGroup = connection.SecurityGroup;

            return connectionInfo;
        }

        /// <summary>
        /// Maps each connection through ToConnectionInfoEntity, keeping order and length. A null
        /// entry becomes a null entry in the result.
        /// </summary>
        public static ConnectionInfoEntity[] ToConnectionInfos(BaseConnectionDataSource dataSource, Connection[] connections, ISecurityProvider securityProvider)
        {
            return connections.Select(c =>
            {
                return ToConnectionInfoEntity(dataSource, c, securityProvider);
            }).ToArray();
        }

        /// <summary>
        /// Copies only the two offline-mode values as fields. Every other setting travels inside
        /// Settings as the whole serialized object, which GetDataSourceSettings tries first when
        /// reading settings back. A null input yields an empty entity rather than null.
        /// </summary>
        public static DataSourceSettingsEntity ToRDMODataSourceSettings(DataSourceSettings dataSourceSettings)
        {
            DataSourceSettingsEntity ds = new DataSourceSettingsEntity();

            if (dataSourceSettings == null)
                return ds;

            ds.AllowOfflineMode = dataSourceSettings.AllowOfflineMode;
            ds.OfflineModeExpiration = dataSourceSettings.OfflineModeExpiration;
            ds.Settings = RdmSerializationManager.SaveObjectToString(dataSourceSettings);

            return ds;
        }

        /// <summary>
        /// Logs in first so the client exists. If login does not succeed, NotLogged is returned and
        /// no license request is sent.
        /// </summary>
        public RDMOApplyLicenseResult ApplyLicense(string key)
        {
            DoLogin();
            if (!IsLogged)
            {
                return RDMOApplyLicenseResult.NotLogged;
            }

            return Client.ApplyLicense(key).Data;
        }
        /// <summary>
        /// After the base step, copies this instance's cloud fields onto the given data source when
        /// it is of this type; other types get only the base step. ApplicationPassword goes through
        /// the property, so it is decoded here and re-encoded with the target's current encryption
        /// option rather than copied as stored text.
        /// </summary>
        public override void Assign(BaseConnectionDataSource dataSource)
        {
            base.Assign(dataSource);
            RDMOConnectionDataSource source = dataSource as RDMOConnectionDataSource;
            if (source == null)
                return;

            source.DataSourceID = DataSourceID;
            source.DataSourceName = DataSourceName;
            source.AlwaysAskForPassword = AlwaysAskForPassword;
            source.ConnectionMode = ConnectionMode;
            source.ApplicationPassword = ApplicationPassword;
            source.PromptForOfflineMode = PromptForOfflineMode;
            source.SessionCachingType = SessionCachingType;
            source.UserName = UserName;
            source.Server = Server;
            source.SubscriptionType = SubscriptionType;
            source.PrivateVaultConnectionType = PrivateVaultConnectionType;
            source.FileName = FileName;
        }
        /// <summary>
        /// Gives every imported connection a new ID, changing the passed objects in place, so
        /// imported entries never reuse the IDs found in the file. A null array gives null.
        /// </summary>
        public override Connection[] BeforeImportFromFile(Connection[] connections)
        {
            if (connections == null)
                return null;

            foreach (Connection session in connections)
                session.ID = Guid.NewGuid();

            return connections;
        }
        public override void ClearCredentials()
        {
            base.ClearCredentials();
            UserName = string.Empty;
        }

        /// <summary>
        /// A null connection sends a null ID. A null response counts as failure, and only
        /// SaveResult.Ok counts as success.
        /// </summary>
        public override bool DeleteConnection(Connection connection)
        {
            return HandleWebException(() =>
            {
                var info = Client.DeleteConnection(connection?.ID.ToString());
                return info == null ? false : info.Result == SaveResult.Ok;
            });
        }

        /// <summary>
        /// Forces a prompt from then on. DoLogin copies AlwaysAskForPassword into the context's
        /// ForcePrompt when it creates the client, and skips the stored refresh token while the
        /// flag is set.
        /// </summary>
        public override void DisableDataSourcePassword()
        {
            base.DisableDataSourcePassword();

            AlwaysAskForPassword = true;
        }
        /// <summary>
        /// Returns the cached LoginInfo when already logged in, unless forceLogin is set. Otherwise
        /// it tries an application-password token, then a stored refresh token, then an interactive
        /// authentication. Failures in the first two paths fall through to the next one. An
        /// exception reaching the outer handler becomes TryGoOfflineException unless going offline
        /// is disabled in the RDMO manager.
        /// </summary>
        public RDMOLoginEntity DoLogin(bool forceLogin = false)
        {
            RdmWebAuthentication webAuth = null;

            // Shared failure result: marks the instance as not logged in and returns a
            // DataSourceError entity, which callers either store in LoginInfo or return directly.
            RDMOLoginEntity LoginFalse()
            {
                IsLogged = false;
                return new RDMOLoginEntity { Result = RDMOLoginResult.DataSourceError };
            }

            // Callback the client invokes to renew its bearer token. In application-password mode
            // it requests a fresh token from the stored password. Otherwise it exchanges the
            // refresh token saved for UserName and replaces the saved one. Any exception, or an
            // empty bearer token at the end, becomes TryGoOfflineException; the original error is
            // only logged.
            string Client_OnRefreshToken()
            {
                try
                {
                    if (ConnectionMode == RDMOConnectionMode.ApplicationPassword && !string.IsNullOrWhiteSpace(ApplicationPassword))
                    {
                        string applicationPasswordToken = webAuth.ApplicationPasswordToken(UserName, ApplicationPassword);
                        // An empty token is not stored, so the old bearer token stays and the
                        // empty check near the end decides whether to throw.
                        if (!string.IsNullOrWhiteSpace(applicationPasswordToken))
                            Client.DaldevelLoginCredentials.BearerToken = applicationPasswordToken;
                    }
                    else
                    {
                        // With no refresh token on the client there is nothing to exchange, so the
                        // current bearer token is returned as is, before the empty-token check.
                        if (string.IsNullOrEmpty(Client.DaldevelLoginCredentials.RefreshToken))
                            return Client.DaldevelLoginCredentials.BearerToken;

                        // Exchanges the token stored under UserName rather than the one on the
                        // client. Item1 is taken as the new refresh token and Item2 as the bearer
                        // token.
                        var tok = new RdmWebAuthentication(Client.AuthenticationContext).RefreshToken(RdmLucidManager.GetRefreshToken(UserName));
                        if (!string.IsNullOrWhiteSpace(tok.Item1))
                        {
                            Client.DaldevelLoginCredentials.BearerToken = tok.Item2;
                            Client.DaldevelLoginCredentials.RefreshToken = tok.Item1;
                            // Removing and then adding replaces the stored refresh token for this
                            // user with the new one.
                            RdmLucidManager.RemoveRefreshToken(UserName);
                            RdmLucidManager.AddRefreshToken(UserName, Client.DaldevelLoginCredentials.RefreshToken);
                        }
                    }
                }
                catch (Exception ex)
                {
                    RdmLogManager.LogDebug(ex, false, true);
                    throw new TryGoOfflineException();
                }

                if (string.IsNullOrWhiteSpace(Client.DaldevelLoginCredentials.BearerToken))
                    throw new TryGoOfflineException();

                return Client.DaldevelLoginCredentials.BearerToken;
            }

            if (IsLogged && !forceLogin)
                return LoginInfo;

            // The client is built only when none exists. ForcePrompt and the dialog's user name
            // are applied only at this point, so changes to AlwaysAskForPassword or UserName take
            // effect only after Client is reset to null.
            if (Client == null)
            {
                var context = RdmCloudManager.CreateAuthenticationContext(null);

                context.ForcePrompt = AlwaysAskForPassword;

                // Server plus the API route becomes the base address for every call on this
                // client.
                Client = new CloudClient(Server + API_ROUTE, context);

                // Pre-fills the user name only when the authentication browser is a dialog that
                // accepts one.
                if (context.Browser is IAuthenticationDialog cloudAuthenticationDialog)
                    cloudAuthenticationDialog.UserName = UserName;
            }

            try
            {
                // The same parameters serve all three login attempts.
                var parameters = new RDMOLoginParameters
                {
                    DataSourceID = DataSourceID
                };

                webAuth = new RdmWebAuthentication(Client.AuthenticationContext);

                // Refresh
                string refreshToken = string.Empty;
                // With AlwaysAskForPassword set, refreshToken stays empty. The stored-token path
                // is then skipped and the interactive step is reached.
                if (!AlwaysAskForPassword)
                {
                    refreshToken = RdmLucidManager.GetRefreshToken(UserName);
                }

                // Bearer Token in ApplicationPassword
                try
                {
                    // Reading the property once decodes or decrypts the stored password a single
                    // time, for both the check and the token request.
                    string appPwd = ApplicationPassword;
                    if (this.ConnectionMode == RDMOConnectionMode.ApplicationPassword && !string.IsNullOrWhiteSpace(appPwd))
                    {
                        string applicationPasswordToken = webAuth.ApplicationPasswordToken(UserName, appPwd);

                        Client.DaldevelLoginCredentials.BearerToken = applicationPasswordToken;

                        var login = Client.Login(parameters);
                        LoginInfo = login?.Data;

                        // Ok and OkInGracePeriod both count as success. This path returns before
                        // the result switch further down, so no grace-period message is shown
                        // here.
                        if (LoginInfo != null && (LoginInfo.Result == RDMOLoginResult.Ok || LoginInfo.Result == RDMOLoginResult.OkInGracePeriod))
                        {
                            IsLogged = true;

                            // The renewal callback is hooked only once login has succeeded, and it
                            // is removed first so this call does not add it twice.
                            Client.OnRefreshToken -= Client_OnRefreshToken;
                            Client.OnRefreshToken += Client_OnRefreshToken;

                            // Pushes the permission flags from the data source info into the sub
                            // data sources. If the info call returns null, the flags keep their
                            // previous values.
                            DataSourceInfo = Client.GetDataSourceInfo()?.Data;
                            if (DataSourceInfo != null)
                            {
                                RDMOAttachment.DataSourceAllowAttachments = DataSourceInfo.AllowAttachments;
                                RDMOLog.DataSourceAllowConnectionLogs = DataSourceInfo.AllowConnectionLogs;
                                RDMOSecurity.DataSourceAllowSharing = DataSourceInfo.AllowSharing;
                            }
                            return LoginInfo;
                        }

                        // A non-successful application-password login ends DoLogin with an error
                        // message. Only an exception in this block lets control continue to the
                        // refresh-token and interactive steps.
                        RdmUIManager.ShowErrorMessage(MsgResources.InvalidApplicationPassword);
                        IsLogged = false;
                        LoginInfo = LoginFalse();
                        return LoginInfo;
                    }
                }
                catch (Exception ex)
                {
                    // An exception in this path is logged, and control moves on to the
                    // refresh-token attempt.
                    RdmLogManager.LogDebug(ex, false, true);
                }

                // Cache refreshtoken
                try
                {
                    if (!string.IsNullOrWhiteSpace(refreshToken))
                    {

                        // Both new tokens must be non-empty before they replace the client's
                        // credentials.
                        var tok = webAuth.RefreshToken(refreshToken);
                        if (!string.IsNullOrEmpty(tok.Item2) && !string.IsNullOrEmpty(tok.Item1))
                        {
                            Client.DaldevelLoginCredentials.BearerToken = tok.Item2;
                            Client.DaldevelLoginCredentials.RefreshToken = tok.Item1;

                            var login = Client.Login(parameters);
                            LoginInfo = login?.Data;

                            if (LoginInfo != null && (LoginInfo.Result == RDMOLoginResult.Ok || LoginInfo.Result == RDMOLoginResult.OkInGracePeriod))
                            {
                                // Stores the refresh token just received, so the next DoLogin can
                                // use it.
                                RdmLucidManager.AddRefreshToken(UserName, Client.DaldevelLoginCredentials.RefreshToken);

                                IsLogged = true;

                                Client.OnRefreshToken -= Client_OnRefreshToken;
                                Client.OnRefreshToken += Client_OnRefreshToken;

                                DataSourceInfo = Client.GetDataSourceInfo()?.Data;
                                if (DataSourceInfo != null)
                                {
                                    RDMOAttachment.DataSourceAllowAttachments = DataSourceInfo.AllowAttachments;
                                    RDMOLog.DataSourceAllowConnectionLogs = DataSourceInfo.AllowConnectionLogs;
                                    RDMOSecurity.DataSourceAllowSharing = DataSourceInfo.AllowSharing;
                                }
                                return LoginInfo;
                            }

                            // A refresh that produced tokens but did not log in discards the
                            // stored token, as does any exception in this block. The next login
                            // therefore does not retry it.
                            RdmLucidManager.RemoveRefreshToken(UserName);
                        }
                    }
                }
                catch
                {
                    RdmLucidManager.RemoveRefreshToken(UserName);
                }

                // Interactive step. A null response is taken as the user cancelling, which sets
                // UserCancelled and returns the failure result.
                var authenticationResponse = webAuth.Authenticate(UserName, true);

                if (authenticationResponse == null)
                {
                    this.UserCancelled = true;
                    return LoginFalse();
                }

                // The authentication response replaces the whole credentials object, refresh token
                // included. That refresh token is the one saved after the result check below.
                Client.DaldevelLoginCredentials = authenticationResponse;


                var loginData = Client.Login(parameters);

                LoginInfo = loginData?.Data;

            }
            catch (Exception ex)
            {
                // Any exception from the steps above, including one from the interactive login, is
                // logged. Unless the RDMO manager's flag disables it, it is rethrown as
                // TryGoOfflineException carrying the original message.
                RdmLogManager.LogSilentError(ex);

                if (!RdmManagers.RDMOManager.DisableGoOfflineFromLucidLogin)
                    throw new TryGoOfflineException(ex.Message);

                return LoginFalse();
            }

            // A missing login response, or a response without data, counts as failure.
            if (LoginInfo == null)
                return LoginFalse();

            // IsLogged starts false and only the Ok cases set it. Account problems (disabled,
            // locked, not found, not approved) throw ActionFailedRetryException. Subscription or
            // data source problems throw UserCancelConnectionException. Any result not listed
            // leaves IsLogged false and returns LoginInfo as received.
            IsLogged = false;
            switch (LoginInfo.Result)
            {
                case RDMOLoginResult.Ok:
                case RDMOLoginResult.OkInGracePeriod:
                    IsLogged = true;
                    if (LoginInfo.Result == RDMOLoginResult.OkInGracePeriod)
                        RdmUIManager.ShowMessage(MsgResources.YourRemoteDesktopManagerOnlineSubscriptionIsExpiredYouAreInGracePeriod);
                    break;
                case RDMOLoginResult.Suspended:
                    RdmUIManager.ShowRDMOExpiredSubscriptionMessage(MsgResources.YourRemoteDesktopManagerOnlineDataSourceIsDisabled);
                    throw new UserCancelConnectionException();

                case RDMOLoginResult.Expired:
                    RdmUIManager.ShowRDMOExpiredSubscriptionMessage(MsgResources.YourRemoteDesktopManagerOnlineDataSourceSubscriptionIsExpiredOnlyTheOwnerCanConnect);
                    throw new UserCancelConnectionException();

                case RDMOLoginResult.Unavailable:
                    RdmUIManager.ShowErrorMessage(MsgResources.TheCurrentDataSourceSubscriptionIsInvalid);
                    throw new UserCancelConnectionException();

                case RDMOLoginResult.TooManyUser:
                    RdmUIManager.ShowErrorMessage(MsgResources.TooManyUsersConfiguredForTheCurrentRemoteDesktopManagerOnlineSubscription);
                    throw new UserCancelConnectionException();

                case RDMOLoginResult.UserDisabled:
                    RdmUIManager.ShowErrorMessage(MsgResources.TheUserIsDisabled);
                    throw new ActionFailedRetryException();

                case RDMOLoginResult.UserLocked:
                    RdmUIManager.ShowErrorMessage(MsgResources.TheUserIsLocked);
                    throw new ActionFailedRetryException();

                case RDMOLoginResult.UserNotFound:
                    RdmUIManager.ShowErrorMessage(MsgResources.TheUserIsNotFound);
                    throw new ActionFailedRetryException();

                case RDMOLoginResult.UserNotApproved:
                    RdmUIManager.ShowErrorMessage(MsgResources.TheUserIsNotApproved);
                    throw new ActionFailedRetryException();

                case RDMOLoginResult.DataSourceNotFound:
                    RdmUIManager.ShowErrorMessage(MsgResources.InvalidOrDeletedDataSource);
                    throw new UserCancelConnectionException();
            }

            if (IsLogged)
            {
                Client.OnRefreshToken -= Client_OnRefreshToken;
                Client.OnRefreshToken += Client_OnRefreshToken;

                DataSourceInfo = Client.GetDataSourceInfo()?.Data;
                if (DataSourceInfo != null)
                {
                    RDMOAttachment.DataSourceAllowAttachments = DataSourceInfo.AllowAttachments;
                    RDMOLog.DataSourceAllowConnectionLogs = DataSourceInfo.AllowConnectionLogs;
                    RDMOSecurity.DataSourceAllowSharing = DataSourceInfo.AllowSharing;
                }

                // Saves the refresh token from the interactive credentials under UserName, so the
                // next DoLogin can take the stored-token path.
                RdmLucidManager.AddRefreshToken(UserName, Client.DaldevelLoginCredentials.RefreshToken);
            }

            return LoginInfo;
        }
        /// <summary>
        /// Returns null when login fails. Uses the connections parked by GetDataSourceSettings if
        /// present; otherwise it requests them with the current ConnectionCacheVersion and keeps
        /// the version from the response. The items are then decrypted and deserialized into
        /// Connection objects.
        /// </summary>
        public override Connection[] GetConnections()
        {
            DoLogin();

            if (!IsLogged)
                return null;

            using (RdmDebugStopwatchManager.Create("RDMO.GetConnections", true))
            {
                List<RDMOConnectionInfoThread> ConnectionInfos;

                // The parked data is used once and cleared right away, so later calls fetch from
                // the server.
                if (dataSourceSettingsConnectionData != null)
                {
                    using (RdmDebugStopwatchManager.Create("this.dataSourceSettingsConnectionData", true))
                    {
                        ConnectionInfos = dataSourceSettingsConnectionData.Select(c =>
                                          new RDMOConnectionInfoThread { ConnectionInfo = c.ToConnectionInfoEntity() }).ToList();
                        dataSourceSettingsConnectionData = null;
                    }
                }
                else
                {
                    using (RdmDebugStopwatchManager.Create("RDMO.Proxy.GetConnectionsSafe", true))
                    {
                        // Sends the last known version; the version in the response replaces it
                        // after the list is read.
                        var connectionsInfos = HandleWebException(() => Client.GetConnectionsEx(ConnectionCacheVersion)?.Data);

                        ConnectionInfos = connectionsInfos.Connections.Select(c =>
                                          new RDMOConnectionInfoThread { ConnectionInfo = c }).ToList();


                        ConnectionCacheVersion = connectionsInfos.Version;
                    }
                }

                RdmLogManager.LogDebug(RdmDebugStopwatchManager.IndentMessage("ConnectionInfos.Count {0}", ConnectionInfos.Count), DebugLevel.VerboseCache, false);

                List<Connection> result = new List<Connection>();

                DecryptAndDesrializeConnections(ConnectionInfos, result);

                RdmLogManager.LogDebug(RdmDebugStopwatchManager.IndentMessage("Processed {0} sessions", result.Count), DebugLevel.VerboseCache, false);

                // In intelligent mode the result can hold placeholder connections marked Remove
                // besides those marked Cache. These counts only feed the debug log.
                RdmLogManager.LogDebug(RdmDebugStopwatchManager.IndentMessage("Fetched {0} sessions",
                                                                               result.Count(s => s.IntelligentCacheAction == IntelligentCacheAction.Cache)),
                                                                               DebugLevel.Verbose, false);
                if (SessionCachingType == SessionCachingType.Intelligent)
                {
                    RdmLogManager.LogDebug(RdmDebugStopwatchManager.IndentMessage("Fetched {0} removed sessions",
                                                                                  result.Count(s => s.IntelligentCacheAction == IntelligentCacheAction.Remove)),
                                                                                  DebugLevel.Verbose, false);
                }

                // Dispose here only clears the references each wrapper holds. The Connection
                // objects already in result are unaffected.
                ConnectionInfos.ForEach(c => c.Dispose());

                return result.ToArray();
            }
        }

        /// <summary>
        /// Builds a four-column table of the user's data sources. serverUrl is only checked for
        /// being non-empty; the request goes to the client's own server. An empty user name or URL
        /// returns an empty table without a request. A failed login returns null, and a null
        /// response returns the empty table.
        /// </summary>
        public DataTable GetDataSources(string serverUrl, string userName)
        {
            DataTable dt = new DataTable();

            dt.Columns.Add("DataSourceID");
            dt.Columns.Add("DataSourceName");
            dt.Columns.Add("DataSourceDescription");
            dt.Columns.Add("DataSourceSubscriptionType");

            RDMODataSourceInfo[] rdmSources = new RDMODataSourceInfo[0];
            if (!string.IsNullOrEmpty(userName) && !string.IsNullOrEmpty(serverUrl))
            {
                DoLogin();

                if (!IsLogged)
                    return null;

                rdmSources = HandleWebException(() => Client.GetDataSources(userName, string.Empty)?.Data);
            }

            if (rdmSources == null)
                return dt;

            foreach (var source in rdmSources)
            {
                dt.Rows.Add(new object[]
                {
                    source.ID,
                    source.Name,
                    source.Description,
                    source.SubscriptionType
                });
            }

            // Marks the added rows as unchanged, so the table starts with no pending edits.
            dt.AcceptChanges();

            return dt;
        }

        /// <summary>
        /// Requires a successful, not-cancelled login and throws UserCancelConnectionException
        /// otherwise. A null response logs off without clearing credentials and throws the same
        /// exception. When the response also carries connections, they are parked for the next
        /// GetConnections together with the cache ID and version.
        /// </summary>
        public override DataSourceSettings GetDataSourceSettings()
        {
            DoLogin();

            // A cancel recorded on the client also stops here, even when IsLogged is true.
            if (!IsLogged || (Client != null && Client.UserCanceled))
                throw new UserCancelConnectionException();

            var rdmoSettings = HandleWebException(() => Client.GetDataSourceSettingsAndConnectionsEx(ConnectionCacheVersion)?.Data);

            // RDMODataSourceSettings to DataSourceSettings
            DataSourceSettings ToDataSourceSettings(RDMODataSourceSettings dataSourceSettings)
            {
                // The serialized Settings string is preferred and returned whole when it loads.
                // The field-by-field copy below runs only when that string is empty or yields
                // null. A null argument gives default settings.
                if (dataSourceSettings == null)
                    return new DataSourceSettings();

                DataSourceSettings ds;


                if (!string.IsNullOrEmpty(dataSourceSettings.Settings))
                {
                    ds = RdmSerializationManager.LoadObjectFromString<DataSourceSettings>(dataSourceSettings.Settings);
                    if (ds != null)
                        return ds;
                }

                // On this fallback path, any setting not copied below keeps its default value.
                ds = new DataSourceSettings();

                ds.AllowLogCommentsEditing = dataSourceSettings.AllowLogCommentsEditing;
                ds.AutoLockOnIdle = dataSourceSettings.AutoLockOnIdle;
                ds.AutoLockOnMinimize = dataSourceSettings.AutoLockOnMinimize;
                ds.AutoLockTimeOut = dataSourceSettings.AutoLockTimeOut;
                ds.ConnectionUnsafePassword = dataSourceSettings.ConnectionUnsafePassword;
                ds.DisableDragAndDrop = dataSourceSettings.DisableDragAndDrop;
                ds.DisableToolPassword = dataSourceSettings.DisableToolPassword;
                ds.DisableUserSpecificSettingsPassword = dataSourceSettings.DisableUserSpecificSettingsPassword;
                ds.DisablePrivateVault = dataSourceSettings.DisablePrivateVault;
                ds.DisableRdmAgentAndJump = dataSourceSettings.DisableRdmAgentAndJump;
                ds.DisableDataSourcePassword = dataSourceSettings.DisableDataSourcePassword;
                ds.ExcludedTypes = dataSourceSettings.ExcludedTypes;
                ds.HideRegistration = dataSourceSettings.HideRegistration;
                ds.EnableSynchronizationByNonAdministrators = dataSourceSettings.EnableSynchronizationByNonAdministrators;
                ds.EnableConnectionAfterExpiration = dataSourceSettings.EnableConnectionAfterExpiration;
                ds.CheckMinimalVersion = dataSourceSettings.CheckMinimalVersion;
                ds.Serial = dataSourceSettings.Serial;
                ds.JumpSerial = dataSourceSettings.JumpSerial;
                ds.SystemMessage = dataSourceSettings.SystemMessage;
                ds.RDMInstallerPath = dataSourceSettings.RDMInstallerPath;
                ds.RDMMinimalVersion = dataSourceSettings.RDMMinimalVersion;
                ds.AllowOfflineCaching = dataSourceSettings.AllowOfflineCaching;
                ds.AllowOfflineMode = dataSourceSettings.AllowOfflineMode;
                ds.AllowOfflineEdit = dataSourceSettings.AllowOfflineEdit;
                ds.SecurityProviderName = dataSourceSettings.SecurityProviderName;
                ds.SecurityProviderSettings = dataSourceSettings.SecurityProviderSettings;
                ds.AllowAttachments = dataSourceSettings.AllowAttachments;
                ds.AllowClipboardPassword = dataSourceSettings.AllowClipboardPassword;
                ds.AllowConnectionLogs = dataSourceSettings.AllowConnectionLogs;
                ds.AllowConnectionStates = dataSourceSettings.AllowConnectionStates;
                ds.AllowLocalSpecificSettings = dataSourceSettings.AllowLocalSpecificSettings;
                ds.AllowRevealPassword = dataSourceSettings.AllowRevealPassword;
                ds.AllowSendKeyPassword = dataSourceSettings.AllowSendKeyPassword;
                ds.AllowUserSpecificSettings = dataSourceSettings.AllowUserSpecificSettings;
                ds.AllowShortcuts = dataSourceSettings.AllowShortcuts;
                ds.ForceApplicationPasswordWindows = dataSourceSettings.ForceApplicationPasswordWindows;
                ds.DisableAutoUpdate = dataSourceSettings.DisableAutoUpdate;
                ds.DisableSharedFavorites = dataSourceSettings.DisableSharedFavorites;
                ds.DisableLocalPassword = dataSourceSettings.DisableLocalPassword;
                ds.DisablePasswordVariable = dataSourceSettings.DisablePasswordVariable;
                ds.AllowDatasourceUsernameVariable = dataSourceSettings.AllowDatasourceUsernameVariable;
                ds.AllowDatasourceDomainVariable = dataSourceSettings.AllowDatasourceDomainVariable;
                ds.AllowDatasourcePasswordVariable = dataSourceSettings.AllowDatasourcePasswordVariable;
                ds.DisableSharedPassword = dataSourceSettings.DisableSharedPassword;
                ds.OfflineModeExpiration = dataSourceSettings.OfflineModeExpiration;
                ds.PasswordClipboard = dataSourceSettings.PasswordClipboard;
                ds.PasswordHistory = dataSourceSettings.PasswordHistory;
                ds.AllowCredentialRepositoryInPrivateVault = dataSourceSettings.AllowCredentialRepositoryInPrivateVault;
                ds.ResolveCredentialsInOverview = dataSourceSettings.ResolveCredentialsInOverview;
                ds.AllowRightsPropagationByRole = dataSourceSettings.AllowRightsPropagationByRole;
                ds.UseLegacySecurity = dataSourceSettings.UseLegacySecurity;
                ds.SSHSessionRecordingType = dataSourceSettings.SSHSessionRecordingType;

                return ds;
            }

            // Logoff(false) drops the client, so the next call logs in from scratch.
            if (rdmoSettings == null)
            {
                Logoff(false);
                throw new UserCancelConnectionException();
            }

            if (rdmoSettings.IncludeConnections)
            {
                RdmLogManager.LogDebug(string.Format("RDMO return {0} connections.", rdmoSettings.Connections.Length), DebugLevel.VerboseCache, false);

                dataSourceSettingsConnectionData = rdmoSettings.Connections;

                // Which cache ID is kept depends on SessionCachingType. HasSecurityChanged
                // compares against the server value chosen the same way.
                ConnectionCacheID = SessionCachingType == SessionCachingType.Intelligent
                                  ? rdmoSettings.IntelligentCacheID
                                  : rdmoSettings.ConnectionCacheID;
                ConnectionCacheVersion = rdmoSettings.Version;
            }

            return ToDataSourceSettings(rdmoSettings);
        }

        /// <summary>
        /// Logs in before checking the arguments, so even blank arguments can trigger a login.
        /// Returns Undefined for blank arguments, a failed login or no matching ID, and
        /// NoSubscriptionFound when the server returns no data sources.
        /// </summary>
        public RDMOSubscriptionType GetDataSourceSubscriptionType(string serverUrl, string username, string datasourceID)
        {
            DoLogin();

            if (string.IsNullOrWhiteSpace(username) || string.IsNullOrWhiteSpace(serverUrl) || string.IsNullOrWhiteSpace(datasourceID) || !IsLogged)
                return RDMOSubscriptionType.Undefined;

            var datasourcesInfo = HandleWebException(() => Client.GetDataSources(username, string.Empty)?.Data);

            if (ArrayUtils.IsNullOrEmpty(datasourcesInfo))
                return RDMOSubscriptionType.NoSubscriptionFound;

            foreach (var datasource in datasourcesInfo)
            {
                // IDs are compared as strings ignoring case, so differently cased forms of the
                // same ID still match.
                if (string.Compare(datasource.ID.ToString(), datasourceID, StringComparison.InvariantCultureIgnoreCase) == 0)
                    return RdmManagers.RDMOManager.ToRDMOSubscriptionType(datasource.SubscriptionType);
            }

            return RDMOSubscriptionType.Undefined;
        }


        /// <summary>
        /// Saves the three permission flags as a list of keys for offline use. A flag that is false
        /// is simply absent, and SetOfflineValues reads an absent key back as false.
        /// </summary>
        public override List<string> GetOfflineValues()
        {
            List<string> list = new List<string>();

            if (RDMOAttachment.DataSourceAllowAttachments)
                list.Add(DATASOURCE_ALLOW_ATTACHMENTS);

            if (RDMOLog.DataSourceAllowConnectionLogs)
                list.Add(DATASOURCE_ALLOW_LOGS);

            if (RDMOSecurity.DataSourceAllowSharing)
                list.Add(DATASOURCE_ALLOW_SHARING);

            return list;
        }
        /// <summary>
        /// Runs the call. Only on a WebException whose response is HTTP 401 does it discard the
        /// client, log in again and run the same delegate once more; a second failure propagates.
        /// Other exceptions and status codes are rethrown unchanged. The delegates read Client when
        /// they run, so the retry uses the new client.
        /// </summary>
        public T HandleWebException<T>(Func<T> method)
        {
            try
            {
                return method();
            }
            catch (WebException ex)
            {
                if ((ex.Response as System.Net.HttpWebResponse)?.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                {
                    IsLogged = false;
                    Client = null;
                    // DoLogin can itself throw, for example TryGoOfflineException, and that
                    // exception then replaces the 401.
                    DoLogin();
                    try
                    {
                        return method();
                    }
                    catch (Exception err)
                    {
                        throw err;
                    }
                }
                throw;
            }
        }

        /// <summary>
        /// Returns true when the server's cache ID differs from the one held locally, or whenever
        /// it cannot tell. With no local cache ID it falls back to the offline engine's ID and
        /// version, and answers true if the engine is missing, its ID is empty or it is expired.
        /// After login it fetches the server's cache ID and version and compares the ID chosen by
        /// caching type, ignoring case.
        /// </summary>
        public override bool HasSecurityChanged()
        {
            if (string.IsNullOrWhiteSpace(ConnectionCacheID))
            {
                // For example, a fresh instance with no ConnectionCacheID and a valid offline
                // cache adopts that cache's ID and version, then checks them against the server.
                if (OfflineEngine == null || OfflineEngine.CacheID == Guid.Empty || OfflineEngine.IsExpired)
                    return true;

                ConnectionCacheID = OfflineEngine.CacheID.ToString();
                ConnectionCacheVersion = OfflineEngine.Version;
            }

            if (string.IsNullOrWhiteSpace(ConnectionCacheID))
                return true;

            DoLogin();

            if (!IsLogged)
                return true;

            var connDsCacheInfo = HandleWebException(() => Client.GetConnectionCacheIDAndVersion(DataSourceID)?.Data);
            // Stored for HasSessionChanged, which then skips its own version request.
            currentMaxVersion = connDsCacheInfo.Version;

            return !StringUtils.AreCaseInsensitiveEquals(ConnectionCacheID,
                                                         SessionCachingType == SessionCachingType.Intelligent
                                                         ? connDsCacheInfo.IntelligentCacheID
                                                         : connDsCacheInfo.ConnectionCacheID);
        }

        public override bool HasSessionChanged()
        {
            DoLogin();
            // Cached entries (the default mode) are merged by version too, so a change, the
            // user's own saves included, is told by the server's version as in intelligent mode.
            if ((SessionCachingType == SessionCachingType.Intelligent || CachingEnabled) && SupportIntelligentCaching)
            {

                // The server is asked only when no version is known yet, so a value left by
                // HasSecurityChanged is reused.
                if (currentMaxVersion == null || currentMaxVersion.SequenceEqual(new byte[8]))
                    currentMaxVersion = HandleWebException(() => Client.GetMaxSessionVersion(DataSourceID)?.Data);

                // A null server answer is compared as an empty eight-byte version instead of
                // failing.
                return VersionEqual(currentMaxVersion ?? new byte[8]) == false;
            }
            else
            {
                return base.HasSessionChanged();
            }
        }

        /// <summary>
        /// Does nothing; logging in happens on demand through DoLogin.
        /// </summary>
        public override void Login()
        {
        }

        /// <summary>
        /// IsLogged is cleared first, so it stays false even if Logout throws. In that case the
        /// error is only logged and Client is not reset.
        /// </summary>
        public override void Logoff(bool resetCredentials = true)
        {
            try
            {
                IsLogged = false;
                Client?.Logout();
                Client = null;
            }
            catch (Exception ex)
            {
                RdmLogManager.LogSilentError(ex);
            }
        }

        /// <summary>
        /// After the base step, marks the offline cache dirty when any login-related setting
        /// differs from the original: the password prompt flag, data source ID, server, user name,
        /// application password or connection mode. If the base already marked it dirty, nothing
        /// here clears it.
        /// </summary>
        public override void OfflineCacheDirty(BaseConnectionDataSource original)
        {
            base.OfflineCacheDirty(original);

            if (IsOfflineCacheDirty)
                return;

            RDMOConnectionDataSource source = original as RDMOConnectionDataSource;

            // An original of another type leaves the flag as the base step left it.
            if (source == null)
                return;

            // The flag is set before the checks. Each early return below leaves it true, and it is
            // cleared only when every check falls through.
            IsOfflineCacheDirty = true;

            if (source.AlwaysAskForPassword != AlwaysAskForPassword)
                return;

            if (OriginalCompare(source.DataSourceID, DataSourceID))
                return;

            if (OriginalCompare(source.Server, Server))
                return;

            if (OriginalCompare(source.UserName, UserName))
                return;

            if (OriginalCompare(source.ApplicationPassword, ApplicationPassword))
                return;

            if (source.ConnectionMode != ConnectionMode)
                return;

            IsOfflineCacheDirty = false;
        }

        /// <summary>
        /// The FromLastLoginStatus method reports online without any network check. Otherwise the
        /// server URL is probed, and any exception counts as offline.
        /// </summary>
        public override bool PingOnline()
        {
            try
            {
                if (string.IsNullOrEmpty(Server))
                    return false;

                if (PingOnlineMethod == PingOnlineMethod.FromLastLoginStatus)
                    return true;

                return RdmPingManager.IsUrlOnline(Server);
            }
            catch (Exception ex)
            {
                RdmLogManager.LogSilentError(ex);
                return false;
            }
        }

        /// <summary>
        /// Re-encodes the stored application password from one master key to another. A null old
        /// key means the stored text is plain Base64, and a null new key writes plain Base64. A
        /// blank decoded password leaves the stored value unchanged, and any failure is only
        /// logged.
        /// </summary>
        public void RekeyApplicationPassword(byte[] oldMasterKey, byte[] newMasterKey)
        {
            try
            {
                string applicationPassword;
                if (oldMasterKey != null)
                    applicationPassword = Managed.DecryptWithKeyAsUtf8String(SafeApplicationPassword, oldMasterKey);
                else
                    applicationPassword = Encoding.UTF8.GetString(StringUtils.DecodeBase64(SafeApplicationPassword));

                // For example, calling with a key and null decrypts with the key and stores the
                // text as Base64 of its UTF-8 bytes.
                if (!string.IsNullOrWhiteSpace(applicationPassword))
                {
                    if (newMasterKey != null)
                        SafeApplicationPassword = Managed.EncryptWithKeyAsBase64String(applicationPassword, newMasterKey);
                    else
                        SafeApplicationPassword = StringUtils.EncodeBase64(Encoding.UTF8.GetBytes(applicationPassword));
                }
            }
            catch (Exception ex)
            {
                RdmLogManager.LogDebug(ex, false, true);
            }
        }
        /// <summary>
        /// Encrypts and sends one connection. Returns null when the server gives no response, and
        /// otherwise the response's Exists value. A result other than Ok is shown to the user but
        /// still returns Exists.
        /// </summary>
        public override bool? SaveConnection(Connection connection)
        {
            using (RdmDebugStopwatchManager.Create("RDMO.SaveConnection", true))
            {
                var connectionInfo = HandleWebException(() => Client.SaveConnection(ToConnectionInfoEntity(this, connection, Engine.SecurityProvider)));

                if (connectionInfo == null)
                    return null;

                if (connectionInfo.Result != SaveResult.Ok)
                {
                    RdmManagers.RDMOManager.ShowSaveResultError(connectionInfo.Result, connectionInfo.ErrorMessage);
                }
                return connectionInfo.Exists;
            }
        }

        /// <summary>
        /// The override record is keyed by the current user info ID, or by an empty GUID when none
        /// is set.
        /// </summary>
        public override void SaveConnectionOverrides(string content)
        {
            var connectionInfo = new ConnectionOverrideInfoEntity();

            connectionInfo.Data = content;
            connectionInfo.ID = RdmManagerSecurityManager.UserInfoID ?? Guid.Empty;
            HandleWebException(() => Client.SaveConnectionOverride(connectionInfo));
        }

        /// <summary>
        /// Returns false on a missing or non-Ok response, showing an error only when a response
        /// exists. On success it returns true only when Exists is present and true.
        /// </summary>
        public override bool SaveConnections(Connection[] connections)
        {
            using (RdmDebugStopwatchManager.Create("RDMO.SaveConnection", true))
            {
                var resultInfo = HandleWebException(() => Client.SaveConnections(ToConnectionInfos(this, connections, Engine.SecurityProvider)));
                if (resultInfo == null || resultInfo.Result != SaveResult.Ok)
                {
                    if (resultInfo != null)
                        RdmManagers.RDMOManager.ShowSaveResultError(resultInfo.Result, resultInfo.ErrorMessage);
                    return false;
                }
                // Every connection is recorded as saved; no per-item outcome is taken from the
                // response.
                ConnectionsResult = connections.Select(c => Tuple.Create(c, true)).ToList();
                return resultInfo.Exists.HasValue && resultInfo.Exists.Value;
            }
        }

        /// <summary>
        /// Sends the settings as serialized text plus the offline fields; a null argument sends an
        /// empty entity.
        /// </summary>
        public override void SaveDataSourceSettings(DataSourceSettings dataSourceSettings)
        {
            HandleWebException(() => Client.SaveDataSourceSettings(ToRDMODataSourceSettings(dataSourceSettings)));
        }
        /// <summary>
        /// Reverse of GetOfflineValues: each flag becomes true only if its key is in the list. A
        /// null list changes nothing, while an empty list sets all three flags to false.
        /// </summary>
        public override void SetOfflineValues(List<string> values)
        {
            if (values == null)
                return;

            if (RDMOAttachment != null)
                RDMOAttachment.DataSourceAllowAttachments = values.Contains(DATASOURCE_ALLOW_ATTACHMENTS);

            if (RDMOLog != null)
                RDMOLog.DataSourceAllowConnectionLogs = values.Contains(DATASOURCE_ALLOW_LOGS);

            if (RDMOSecurity != null)
                RDMOSecurity.DataSourceAllowSharing = values.Contains(DATASOURCE_ALLOW_SHARING);
        }

        /// <summary>
        /// These factories supply the RDMO-specific sub data sources that the RDMOAttachment,
        /// RDMOLog and RDMOSecurity casts depend on.
        /// </summary>
        protected override AttachmentSubDataSource CreateAttachmentSubDataSource()
        {
            return new RDMOAttachmentSubDataSource();
        }

        protected override InformationSubDataSource CreateInformationSubDataSource()
        {
            return new RDMOInformationSubDataSource();
        }

        protected override LogSubDataSource CreateLogSubDataSource()
        {
            return new RDMOLogSubDataSource();
        }

        protected override SecuritySubDataSource CreateSecuritySubDataSource()
        {
            return new RDMOSecuritySubDataSource();
        }

        /// <summary>
        /// Logs only with multi-threaded loading on, verbose cache logging enabled and an item the
        /// bulk pass left without a Connection. The message names decrypt or deserialize depending
        /// on whether the wrapper's Data is empty, and shows at most 20 characters of payload.
        /// </summary>
        static void LogDecryptAndDesrializeConnections(RDMOConnectionInfoThread ConnectionInfoThread)
        {
            if (!RdmOptionManager.Options.DisableMultiThreadLoading
               && RdmOptionManager.Options.IsDebugLevel(DebugLevel.VerboseCache) && ConnectionInfoThread.Connection == null)
            {
                string data = ConnectionInfoThread.Data;
                // Falls back to the raw payload from the server record when the wrapper holds no
                // Data, and to a placeholder when both are empty.
                if (string.IsNullOrEmpty(data))
                {
                    data = ConnectionInfoThread.ConnectionInfo.Data;
                    if (string.IsNullOrEmpty(data))
                        data = "<empty/>";
                }
                // For example, a 50-character payload is logged as its first 20 characters
                // followed by an ellipsis, and a 12-character one is logged whole.
                data = data.Length < 20 ? data : data.Substring(0, 20) + "...";
                RdmLogManager.LogDebug(
                    $"Connection [ID:{ConnectionInfoThread.ConnectionInfo.ID}] did not multi-thread {(string.IsNullOrEmpty(ConnectionInfoThread.Data) ? "decrypt" : "deserialize")} [Data:{data}]", DebugLevel.VerboseCache);
            }
        }
        /// <summary>
        /// Wraps one item for the shared decrypt-and-deserialize helper. Object points back at the
        /// wrapper, so each result can be matched to its source item afterwards.
        /// </summary>
        static DatabaseConnectionInformation ToDatabaseConnectionInformation(RDMOConnectionInfoThread c, RdmConnectionEngine engine)
        {
            return new DatabaseConnectionInformation
            {
                ConnectionID = c.ConnectionInfo.ID,
                Value = c.ConnectionInfo.Data,
                Object = c,
                SecurityGroup = c.ConnectionInfo.SecurityGroup,
                AttachmentCount = c.ConnectionInfo.AttachmentCount,
                AttachmentPrivateCount = c.ConnectionInfo.AttachmentPrivateCount,
                TodoOpenCount = c.ConnectionInfo.TodoOpenCount,
                HandbookCount = c.ConnectionInfo.HandbookCount,
                Engine = engine
            };
        }
        /// <summary>
        /// Runs the bulk decrypt-and-deserialize over all items and writes each Connection back
        /// onto its wrapper, then walks the items in order. Removal markers with no payload become
        /// bare connections built from metadata. Other items go through
        /// VerifyDecryptAndDesrializeConnections and are skipped if they still have no Connection.
        /// Kept connections take their ID, security group, group and cache action from the server
        /// record.
        /// </summary>
        void DecryptAndDesrializeConnections(List<RDMOConnectionInfoThread> connectionInfos, List<Connection> result)
        {
            // In this method the flag only changes the stopwatch labels.
            bool runMultiThreaded = !RdmOptionManager.Options.DisableMultiThreadLoading;

            using (RdmDebugStopwatch ForeachStopwatch = RdmDebugStopwatchManager.Create("ConnectionInfos.Foreach", true))
            using (RdmDebugStopwatch DeserializeStopwatch = RdmDebugStopwatchManager.Create("LoadObjectFromString" + (runMultiThreaded ? " - multi-threaded" : string.Empty), ForeachStopwatch))
            using (RdmDebugStopwatch DecryptStopwatch = RdmDebugStopwatchManager.Create("Decrypt" + (runMultiThreaded ? " - multi-threaded" : string.Empty), ForeachStopwatch))
            {
                // The engine is read once, so every item gets the same engine.
                var engine = Engine;

                var databaseConnectionInformations = connectionInfos.Select(c => ToDatabaseConnectionInformation(c, engine)).ToList();

                DatabaseConnectionInformation.DecryptAndDeserializeData(this, databaseConnectionInformations);

                // Items the bulk pass could not handle keep a null Connection here, which the
                // per-item check below then handles.
                databaseConnectionInformations.ForEach(c => ((RDMOConnectionInfoThread)c.Object).Connection = c.Connection);

                foreach (var ConnectionInfoThread in connectionInfos)
                {

                    var ConnectionInfo = ConnectionInfoThread.ConnectionInfo;

                    // An item counts as removed only when its payload is empty and it is marked
                    // Remove. Such a placeholder carries only its ID, security group, name, group
                    // and type.
                    if (string.IsNullOrEmpty(ConnectionInfo.Data) && ConnectionInfo.IntelligentCacheAction == IntelligentCacheAction.Remove)
                    {

                        Connection removedConnection = new Connection();
                        removedConnection.ID = ConnectionInfo.ID;
                        removedConnection.SecurityGroup = ConnectionInfo.SecurityGroup;
                        removedConnection.Name = ConnectionInfo.MetaData.Name;
                        removedConnection.Group = ConnectionInfo.MetaData.Group;
                        removedConnection.ConnectionType = ConnectionInfo.MetaData.ConnectionType;
                        removedConnection.IntelligentCacheAction = ConnectionInfo.IntelligentCacheAction;

                        result.Add(removedConnection);
                        continue;
                    }

                    LogDecryptAndDesrializeConnections(ConnectionInfoThread);

                    if (!VerifyDecryptAndDesrializeConnections(ConnectionInfoThread, DeserializeStopwatch, DecryptStopwatch))
                    {
                        continue;
                    }

                    Connection connection = ConnectionInfoThread.Connection;

                    connection.ID = ConnectionInfo.ID;
                    connection.SecurityGroup = ConnectionInfo.SecurityGroup;
                    connection.Group = ConnectionInfo.MetaData.Group;
                    connection.IntelligentCacheAction = ConnectionInfo.IntelligentCacheAction;
                    // Shared templates keep their deserialized name instead of the name in the
                    // server metadata.
                    if (!connection.SharedTemplate)
                        connection.Name = ConnectionInfo.MetaData.Name;


                    result.Add(connection);
                }
            }
        }
        /// <summary>
        /// Returns true at once when multi-threaded loading is off and a Connection exists.
        /// Otherwise it decrypts and deserializes this one item again, including items that already
        /// hold a Connection while multi-threaded loading is on. It returns false when decryption
        /// yields no data or deserialization yields no Connection.
        /// </summary>
        bool VerifyDecryptAndDesrializeConnections(RDMOConnectionInfoThread ConnectionInfoThread, RdmDebugStopwatch deserializeStopwatch, RdmDebugStopwatch decryptStopwatch)
        {
            if (RdmOptionManager.Options.DisableMultiThreadLoading && ConnectionInfoThread.Connection != null)
            {
                return true;
            }
            // Only controls extra verbose log lines about whether the retry worked; the outcome is
            // the same either way.
            bool tryAgainIfFail = ConnectionInfoThread.Connection == null && RdmOptionManager.Options.IsDebugLevel(DebugLevel.VerboseCache);
            var c = ToDatabaseConnectionInformation(ConnectionInfoThread, Engine);
            decryptStopwatch.Run(false);
            c.DecryptData(this, false);
            decryptStopwatch.Pause();
            if (tryAgainIfFail)
            {
                RdmLogManager.LogDebug((string.IsNullOrEmpty(c.Data) ? "Decrypt trying again... failed" : "Decrypt trying again... worked"), DebugLevel.VerboseCache);
            }
            if (string.IsNullOrEmpty(c.Data))
            {
                return false;
            }
            deserializeStopwatch.Run(false);
            // The new Connection is written back through Object, which is the same wrapper passed
            // in, so the null check below sees it.
            c.DeserializeData(false);
            ((RDMOConnectionInfoThread)c.Object).Connection = c.Connection;
            deserializeStopwatch.Pause();

            if (tryAgainIfFail)
            {
                RdmLogManager.LogDebug((ConnectionInfoThread.Connection == null ? "Deserialize trying again... failed" : "Deserialize trying again... worked"), DebugLevel.VerboseCache);
            }

            if (ConnectionInfoThread.Connection == null)
            {
                return false;
            }

            return true;
        }
        /// <summary>
        /// Per-item carrier pairing the server record with the Connection built from it. Its
        /// Dispose only clears these references and does not implement IDisposable; GetConnections
        /// calls it on each item once the results are built.
        /// </summary>
        class RDMOConnectionInfoThread
        {
            public Connection Connection { get; set; }
            public ConnectionInfoEntity ConnectionInfo { get; set; }
            public string Data { get; private set; }

            public void Dispose()
            {
                Data = string.Empty;
                ConnectionInfo = null;
                Connection = null;
            }
        }
    }
}
