/*
 * Keeps a list of connections as an XML file stored on a remote drive and mirrored in a local file
 * in the data source folder. Reads call RefreshFromDaldevelOnlineDrive, which downloads the remote
 * file only when it changed since the stored timestamp and overwrites the local copy, and then
 * parse that local file. Writes rebuild the whole list, upload its XML, and then rewrite the local
 * file under fileWriteLock. EnsureLoggedIn runs before remote reads, and the remote file URL is
 * cached until an empty response, a 403 or an authentication failure clears it. Between BeginBatch
 * and EndBatch, edits go to an in-memory snapshot that only EndBatch saves, and a
 * FileSystemWatcher on the local file refreshes the main view when the file changes.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using Daldevel.RemoteDesktopManager.Business.Entities;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    using Daldevel.RemoteDesktopManager.Kernel;
    /// <summary>
    /// Properties without XmlIgnore are written out with the data source settings, and the
    /// ShouldSerialize methods below leave default values out of that output.
    /// </summary>
    [Serializable]
    public class DaldevelOnlineDriveConnectionDataSource : BaseXmlConnectionDataSource, IDaldevelOnlineDriveConnectionDataSource, RDMOProxy.ICloudDataSource
    {
        /// <summary>
        /// Server returns this whenever the stored server value is null or empty, and
        /// ShouldSerializeServer leaves it out of the saved settings.
        /// </summary>
        public const string DefaultServer = "https://cloud.daldevel.net";
        /// <summary>
        /// Watches the local copy of the connections file; StartLocalWatch sets its path and
        /// filter, and FileSystemWatcherOnChanged turns it off while a change is being handled.
        /// </summary>
        private readonly FileSystemWatcher fileSystemWatcher = Kernel.FileService.CreateFileSystemWatcher();
        /// <summary>
        /// Snapshot of the connections taken by the outermost BeginBatch; while IsInBatch, DoSave
        /// and DeleteConnection edit this list instead of reloading, and EndBatch writes it.
        /// </summary>
        private readonly System.Collections.Generic.List<Connection> batchConnections = new System.Collections.Generic.List<Connection>();
        /// <summary>
        /// Guards every write to FullFileName, so a download in RefreshFromDaldevelOnlineDrive and
        /// a save in SaveData on this instance never write the file at the same moment.
        /// </summary>
        private readonly object fileWriteLock = new object();
        /// <summary>
        /// Created on first use by Client; EnsureLoggedIn may overwrite it with the shared proxy
        /// from RDMOManager.
        /// </summary>
        private RDMOProxy.IRDMOClient client;
        /// <summary>
        /// Cached download and upload URL for the remote file; it is set to null after an empty
        /// response, a 403 or an upload authentication failure, so the next read of
        /// DaldevelDriveFileUrl asks Client again.
        /// </summary>
        private string daldevelDriveFileUrl;
        private string fileName;
        /// <summary>
        /// Cache for FullFileName; the FileName and UserName setters reset it to null so the path
        /// is built again.
        /// </summary>
        private string fullFileName;
        private string server;
        private string userName;
        /// <summary>
        /// Set only during the single retry that follows a 403, so the recursion in
        /// RefreshFromDaldevelOnlineDrive stops after one extra attempt.
        /// </summary>
        private bool refreshRetrying;

        public DaldevelOnlineDriveConnectionDataSource()
        {
            CompressContent = true;
            AutoRefreshInterval = 30;
            UseDefaultDaldevelOnlineCredentials = IsDefaultDaldevelOnlineCredentialsSupported;
            // DateTime.MinValue is the modified-since date sent with the first download request.
            DevolutionOnlineDriveFileDateTime = DateTime.MinValue;
            server = null;
        }

        private void EnsureOnline()
        {
        }

        public override bool AllowCustomImageDefaultValue => false;

        public override Core.Graphics.IImage DashboardImageLarge => Managers.ImageResources.DashboardDODLarge;

        /// <summary>
        /// Plain-text view over SafeApplicationPassword, which holds the stored form. When
        /// ApplicationPasswordEncrypt is on and EncryptionInfo is set, that form is encrypted with
        /// the master key; otherwise it is Base64 of the UTF-8 bytes. XmlIgnore keeps the plain
        /// value out of the serialized settings.
        /// </summary>
        [XmlIgnore]
        public string ApplicationPassword
        {
            get
            {
                if (string.IsNullOrEmpty(SafeApplicationPassword))
                {
                    return string.Empty;
                }

                string password = string.Empty;
                if (Managers.OptionManager.Options.ApplicationPasswordEncrypt && Managers.OptionManager.Options.EncryptionInfo != null)
                {
                    // When decryption fails, for example with a different master key, the error is
                    // only logged and the getter returns an empty string instead of throwing.
                    try
                    {
                        password = Cryptography.Managed.DecryptWithKeyAsUtf8String(SafeApplicationPassword, Managers.UnsafeAdvancedEncryptionManager.Masterkey);
                    }
                    catch (Exception e)
                    {
                        Managers.LogManager.LogDebug(e);
                    }
                }
                else
                {
                    // Without encryption the stored value is plain Base64, so "YWJj" reads back as
                    // "abc".
                    password = Encoding.UTF8.GetString(Utils.StringUtils.DecodeBase64(SafeApplicationPassword));
                }

                return password;
            }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    SafeApplicationPassword = string.Empty;
                }
                else
                {
                    if (Managers.OptionManager.Options.ApplicationPasswordEncrypt && Managers.OptionManager.Options.EncryptionInfo != null)
                    {
                        // When encryption fails, the error is logged and SafeApplicationPassword
                        // keeps its previous value.
                        try
                        {
                            SafeApplicationPassword = Cryptography.Managed.EncryptWithKeyAsBase64String(value, Managers.UnsafeAdvancedEncryptionManager.Masterkey);
                        }
                        catch (Exception e)
                        {
                            Managers.LogManager.LogDebug(e);
                        }
                    }
                    else
                    {
                        SafeApplicationPassword = Utils.StringUtils.EncodeBase64(Encoding.UTF8.GetBytes(value));
                    }
                }
            }
        }

        /// <summary>
        /// Built once and bound to the UserName current at that time; changing UserName later does
        /// not create a new client.
        /// </summary>
        public RDMOProxy.IRDMOClient Client => client ?? (client = Managers.CloudManager.CreateWebClient(this, UserName));

        [DefaultValue(RDMOConnectionMode.None)]
        public RDMOConnectionMode ConnectionMode { get; set; }

        public override DataSourceType DataSourceType => DataSourceType.Dod;

        public override DataSourceUsage DataSourceUsage => DataSourceUsage.Readable | DataSourceUsage.Writable;

        public string FileName
        {
            get => fileName;
            set
            {
                fileName = value;
                fullFileName = null;
            }
        }

        /// <summary>
        /// Resolves the local file path in this order: the UserName property; when that is empty
        /// and the app is online, the "usr" claim of the client's bearer token; and as a last
        /// resort the single file in the data source directory whose name ends in "-" plus the
        /// optional "private-" plus FileName. For example, user "bob" with private vault mode on
        /// and FileName "connections.dod" gives "bob-private-connections.dod" in that directory,
        /// after illegal file name characters are trimmed.
        /// </summary>
        public string FullFileName
        {
            get
            {
                if (string.IsNullOrEmpty(fullFileName))
                {
                    var userNameLocal = UserName;
                    if (string.IsNullOrEmpty(userNameLocal))
                    {
                        if (!Managers.OfflineManager.IsOffline)
                        {
                            if (!string.IsNullOrEmpty(Client.BearerToken))
                            {
                                var bearerToken = Client.BearerToken;
                                var handler = new System.IdentityModel.Tokens.Jwt.JwtSecurityTokenHandler();
                                // The claim is read from the token payload, and First throws
                                // InvalidOperationException when the token has no "usr" claim.
                                userNameLocal = handler.ReadJwtToken(bearerToken).Claims.First(claim => claim.Type == "usr").Value;
                            }
                        }
                    }

                    if (string.IsNullOrEmpty(userNameLocal))
                    {
                        // use what's in the data source folder
                        var files = Directory.GetFiles(Managers.FileManager.GetDataSourceDirectory(this), "*-" + (PrivateVaultMode ? "private-" : string.Empty) + FileName);

                        // When no file or more than one file matches, the cache stays null: the
                        // getter returns null and searches again on the next call.
                        if (files.Length == 1)
                        {
                            fullFileName = files[0];
                        }
                    }
                    else
                    {
                        fullFileName = Utils.FileUtils.TrimIllegalFileChars(userNameLocal + "-" + (PrivateVaultMode ? "private-" : string.Empty) + FileName);
                        fullFileName = Utils.FileUtils.Combine(Managers.FileManager.GetDataSourceDirectory(this), fullFileName);
                    }
                }

                return fullFileName;
            }
        }

        public override Core.Graphics.IImage ImageLarge => Managers.ImageResources.DataSourceDODLarge;

        public override Core.Graphics.IImage ImageSmall => Managers.ImageResources.DataSourceDODSmall;

        public override bool IsAutoRefreshSupported => false;

        public bool IsDefaultDaldevelOnlineCredentialsSupported => true;

        public override bool IsCustomOffline => true;

        public override bool IsCustomOfflineModeAvailable => true;

        /// <summary>
        /// XmlIgnore keeps the logged-in state out of the serialized settings; the value itself
        /// stays in the base class.
        /// </summary>
        [XmlIgnore]
        public override bool IsLogged
        {
            get => base.IsLogged;
            set => base.IsLogged = value;
        }

        [XmlIgnore]
        public RDMOLoginEntity LoginInfo { get; private set; }

        public bool RequiresCloudAuthentication => true;

        public string SafeApplicationPassword { get; set; }

        public string Server
        {
            get => string.IsNullOrEmpty(server) ? DefaultServer : server;
            set => server = value;
        }

        public override bool SupportBackup => true;

        public override bool SupportDataSourceInfoHtml => true;

        public override bool SupportMasterKey => true;

        public override bool SupportOfflineMode => true;

        public override string SvgName => Managers.SvgNames.DOD;

        public override string TypeName => Properties.BusinessResources.DataSourceType_DOD;

        [DefaultValue(true)]
        public bool UseDefaultDaldevelOnlineCredentials { get; set; }

        public string UserName
        {
            get => userName;
            set
            {
                userName = value;
                fullFileName = null;
            }
        }

        private System.Collections.Generic.List<Connection> BatchConnections => batchConnections;

        private DateTime DevolutionOnlineDriveFileDateTime { get; set; }

        /// <summary>
        /// Returns null when there is no internet connection or the user is not logged in, and
        /// leaves the cache untouched in both cases. Otherwise it returns the cached URL or asks
        /// Client for a new one. A WebException is logged and also gives null, which makes
        /// RefreshFromDaldevelOnlineDrive switch the data source to offline. Every read repeats the
        /// connection and login checks.
        /// </summary>
        private string DaldevelDriveFileUrl
        {
            get
            {
                if (!Managers.BusinessManager.ApplicationService.IsInternetConnected)
                {
                    return null;
                }

                if (!IsLogged)
                {
                    return null;
                }

                if (!string.IsNullOrEmpty(daldevelDriveFileUrl))
                {
                    return daldevelDriveFileUrl;
                }

                try
                {
                    daldevelDriveFileUrl = Client.GetDriveConnectionsFileUrl(FileName);
                    return daldevelDriveFileUrl;
                }
                catch (System.Net.WebException e)
                {
                    Managers.LogManager.LogSilentError(e);
                }

                return null;
            }
        }

        /// <summary>
        /// Copies settings from this instance into the argument, not the other way round.
        /// ApplicationPassword goes through the plain-text getter and setter, so the target stores
        /// it encoded under the current option settings.
        /// </summary>
        public override void Assign(BaseConnectionDataSource dataSource)
        {
            base.Assign(dataSource);

            if (dataSource is DaldevelOnlineDriveConnectionDataSource)
            {
                var source = dataSource as DaldevelOnlineDriveConnectionDataSource;

                source.UseDefaultDaldevelOnlineCredentials = UseDefaultDaldevelOnlineCredentials;
                source.UserName = UserName;
                source.FileName = FileName;
                source.MasterKeyPassword = MasterKeyPassword;
                source.ConnectionMode = ConnectionMode;
                source.AlwaysAskForPassword = AlwaysAskForPassword;
                source.ApplicationPassword = ApplicationPassword;
                source.Server = Server;
            }
        }

        /// <summary>
        /// Only the outermost call takes the snapshot; a nested call keeps the existing list.
        /// Taking the snapshot calls GetConnections, so it can log in and download.
        /// </summary>
        public override void BeginBatch()
        {
            if (!IsInBatch)
            {
                var connections = GetConnections();

                BatchConnections.Clear();
                BatchConnections.AddRange(connections);
            }

            base.BeginBatch();
        }

        public override void ClearCredentials()
        {
            base.ClearCredentials();
            UserName = string.Empty;
        }

        /// <summary>
        /// Outside a batch the current list is loaded fresh, which also logs in and refreshes.
        /// Inside a batch the snapshot is edited, and SaveData returns true without writing
        /// anything.
        /// </summary>
        public override bool DeleteConnection(Connection connection)
        {
            System.Collections.Generic.List<Connection> list;

            if (IsInBatch)
            {
                list = BatchConnections;
            }
            else
            {
                list = new System.Collections.Generic.List<Connection>();
                var connections = GetConnections();

                if (!Utils.ArrayUtils.IsNullOrEmpty(connections))
                {
                    list.AddRange(connections);
                }
            }

            DoRemove(list, connection);

            return SaveData(list);
        }

        /// <summary>
        /// Saves only when IsInBatch is false after base.EndBatch, so nested batches cause a single
        /// write when the outermost one ends.
        /// </summary>
        public override void EndBatch()
        {
            base.EndBatch();

            if (!IsInBatch)
            {
                SaveData(BatchConnections);
            }
        }

        /// <summary>
        /// The order matters: log in, download the remote file if it changed, then parse the local
        /// copy. The finally block starts the local watch even when loading throws, and
        /// StartLocalWatch does nothing when the watch is already running.
        /// </summary>
        public override Connection[] GetConnections()
        {
            EnsureLoggedIn();

            Managers.LogManager.LogDebug("DOD.loading");

            try
            {
                using (Managers.DebugStopwatchManager.Create("DOD.GetConnections", true))
                {
                    RefreshFromDaldevelOnlineDrive();

                    if (!File.Exists(FullFileName))
                    {
                        // With no local copy, for example before the first download or when
                        // FullFileName could not be resolved, the data source reads as empty.
                        return new Connection[] { };
                    }

                    return LoadData();
                }
            }
            finally
            {
                StartLocalWatch(FullFileName);
            }
        }

        public override string GetDataSourceFileName()
        {
            return FullFileName;
        }

        /// <summary>
        /// Throws NoInternetException only when there is no connection and OfflineMode is None; any
        /// offline mode lets loading continue from local data.
        /// </summary>
        public override DataSourceSettings GetDataSourceSettings()
        {
            if (!Managers.BusinessManager.ApplicationService.IsInternetConnected && OfflineMode == OfflineMode.None)
            {
                throw new NoInternetException();
            }

            EnsureLoggedIn();

            try
            {
                return base.GetDataSourceSettings();
            }
            catch (ActionFailedRetryException e)
            {
                Managers.LogManager.LogDebug(e);
                throw;
            }
        }

        /// <summary>
        /// Unlike GetConnections, this does not log in. When the user is not logged in,
        /// DaldevelDriveFileUrl is null, so the refresh switches to offline and the local file is
        /// returned as it stands. Any error is logged and gives an empty string.
        /// </summary>
        public string GetXmlConnections()
        {
            Managers.LogManager.LogDebug("DOD.loading");

            try
            {
                using (Managers.DebugStopwatchManager.Create("DOD.GetConnections", true))
                {
                    RefreshFromDaldevelOnlineDrive();

                    if (!File.Exists(FullFileName))
                    {
                        return string.Empty;
                    }

                    StartLocalWatch(FullFileName);
                    var xml = ReadFileName();
                    return xml;
                }
            }
            catch (Exception e)
            {
                Managers.LogManager.LogSilentError(e);
            }

            return string.Empty;
        }

        /// <summary>
        /// Reads only the local copy, with no login and no download.
        /// </summary>
        public override System.Collections.Generic.IEnumerable<Connection> LoadConnectionsFromCustomOfflineFile()
        {
            using (Managers.DebugStopwatchManager.Create("LoadConnectionsFromCustomOfflineFile", true))
            {
                if (!File.Exists(FullFileName))
                {
                    return new Connection[] { };
                }

                return LoadData();
            }
        }

        /// <summary>
        /// Does nothing when already logged in. Ok and AccessInGracePeriod both persist the login
        /// header on the client and mark the user as logged in; grace period also shows a warning.
        /// Tenant, subscription and missing master key results throw UserCancelConnectionException.
        /// Disabled, locked, unknown and unapproved users, as well as any unlisted result, throw
        /// ActionFailedRetryException.
        /// </summary>
        public override void Login()
        {
            if (IsLogged)
            {
                return;
            }

            LoginInfo = null;

            SetLoginInfo(AlwaysAskForPassword);
            Managers.RDMOManager.ProcessMessages(LoginInfo);

            switch (LoginInfo.Result)
            {
                case RDMOLoginResult.Ok:
                case RDMOLoginResult.AccessInGracePeriod:
                    Client.PersistHeader(LoginInfo);
                    IsLogged = true;
                    if (LoginInfo.Result == RDMOLoginResult.AccessInGracePeriod)
                    {
                        Managers.UIManager.ShowMessage(Properties.MsgResources.YourRemoteDesktopManagerOnlineSubscriptionIsExpiredYouAreInGracePeriod);
                    }

                    break;
                case RDMOLoginResult.TenantNotEnabled:
                    Managers.UIManager.ShowRDMOExpiredSubscriptionMessage(Properties.MsgResources.YourRemoteDesktopManagerOnlineDataSourceIsDisabled);
                    throw new UserCancelConnectionException();
                case RDMOLoginResult.TenantSubscriptionExpiredAsNotOwner:
                    Managers.UIManager.ShowRDMOExpiredSubscriptionMessage(Properties.MsgResources.YourRemoteDesktopManagerOnlineDataSourceSubscriptionIsExpiredOnlyTheOwnerCanConnect);
                    throw new UserCancelConnectionException();
                case RDMOLoginResult.SubscriptionExpired:
                    IsLogged = false;
                    Managers.UIManager.ShowErrorMessage(Properties.MsgResources.TheCurrentDataSourceSubscriptionIsInvalid);
                    throw new UserCancelConnectionException();
                case RDMOLoginResult.SubscriptionLimitReached:
                    IsLogged = false;
                    Managers.UIManager.ShowErrorMessage(Properties.MsgResources.TooManyUsersConfiguredForTheCurrentRemoteDesktopManagerOnlineSubscription);
                    throw new UserCancelConnectionException();
                case RDMOLoginResult.UserIsDisabled:
                    IsLogged = false;
                    Managers.UIManager.ShowErrorMessage(Properties.MsgResources.TheUserIsDisabled);
                    throw new ActionFailedRetryException();
                case RDMOLoginResult.UserIsLockedOut:
                    IsLogged = false;
                    Managers.UIManager.ShowErrorMessage(Properties.MsgResources.TheUserIsLocked);
                    throw new ActionFailedRetryException();
                case RDMOLoginResult.UnknownUsername:
                    Managers.UIManager.ShowErrorMessage(Properties.MsgResources.TheUserIsNotFound);
                    IsLogged = false;
                    throw new ActionFailedRetryException();
                case RDMOLoginResult.UserIsNotApproved:
                    IsLogged = false;
                    Managers.UIManager.ShowErrorMessage(Properties.MsgResources.TheUserIsNotApproved);
                    throw new ActionFailedRetryException();
                case RDMOLoginResult.MissingMasterkey:
                    IsLogged = false;
                    Managers.UIManager.ShowErrorMessage(Properties.MsgResources.InvalidOrDeletedDataSource);
                    throw new UserCancelConnectionException();
                default:
                    IsLogged = false;
                    Managers.UIManager.ShowErrorMessage(Properties.MsgResources.InvalidUserNameOrPasswordPleaseVerifyYourCredentials);
                    throw new ActionFailedRetryException();
            }
        }

        /// <summary>
        /// The web client is reset after the base logoff, so the next request starts without the
        /// persisted login header.
        /// </summary>
        public override void Logoff(bool resetCredentials = true)
        {
            base.Logoff(resetCredentials);
            Client.ResetWebClient();
        }

        /// <summary>
        /// Moves SafeApplicationPassword from one key to another; a null key on either side means
        /// plain Base64. For example, with oldMasterKey null and newMasterKey set, the Base64 text
        /// is decoded and then encrypted with the new key. An empty or whitespace result leaves the
        /// stored value unchanged, and any exception is logged with the old value kept.
        /// </summary>
        public void RekeyApplicationPassword(byte[] oldMasterKey, byte[] newMasterKey)
        {
            try
            {
                string decript;
                if (oldMasterKey != null)
                {
                    decript = Cryptography.Managed.DecryptWithKeyAsUtf8String(SafeApplicationPassword, oldMasterKey);
                }
                else
                {
                    decript = Encoding.UTF8.GetString(Utils.StringUtils.DecodeBase64(SafeApplicationPassword));
                }

                if (!string.IsNullOrWhiteSpace(decript))
                {
                    byte[] encryptedBytes;
                    if (newMasterKey != null)
                    {
                        SafeApplicationPassword = Cryptography.Managed.EncryptWithKeyAsBase64String(decript, newMasterKey);
                    }
                    else
                    {
                        encryptedBytes = Encoding.UTF8.GetBytes(decript);
                        SafeApplicationPassword = Utils.StringUtils.EncodeBase64(encryptedBytes);
                    }
                }
            }
            catch (Exception e)
            {
                Managers.LogManager.LogDebug(e);
            }
        }

        /// <summary>
        /// Replaces the stored timestamp with one tick past DateTime.MinValue, so the next refresh
        /// compares against an almost minimal date instead of the last download time.
        /// </summary>
        public void ResetFileDateTime()
        {
            DevolutionOnlineDriveFileDateTime = new DateTime(1);
        }

        /// <summary>
        /// Writes the given array as the whole content, through the same path as any other save.
        /// </summary>
        public override bool? RestoreConnections(Connection[] connections)
        {
            var list = new System.Collections.Generic.List<Connection>(connections);
            return SaveData(list);
        }

        /// <summary>
        /// An IOException from the first save, for example a local file locked by another process,
        /// asks the user whether to retry. Yes waits one second and tries once more, and a second
        /// failure propagates; No rethrows the original exception.
        /// </summary>
        public override bool? SaveConnection(Connection connection)
        {
            using (Managers.DebugStopwatchManager.Create("DOD.SaveConnection", true))
            {
                try
                {
                    return DoSave(connection);
                }
                catch (IOException)
                {
                    if (Managers.UIManager.ShowYesNoQuestionMessage(Properties.MsgResources.UnableToSaveLockedByAnotherProcess) == System.Windows.Forms.DialogResult.Yes)
                    {
                        Managers.UIManager.Sleep(1000);
                        return DoSave(connection);
                    }
                    else
                    {
                        throw;
                    }
                }
            }
        }

        public override void SetDefaultSettings()
        {
            base.SetDefaultSettings();

            if (string.IsNullOrEmpty(Name))
            {
                Name = Properties.UIResources.lblDaldevelOnlineDrive;
            }

            // "connections.dod" becomes part of FullFileName, for example "bob-connections.dod".
            if (string.IsNullOrEmpty(FileName))
            {
                FileName = "connections.dod";
            }
        }

        /// <summary>
        /// 30 matches the constructor default, so only a changed interval is written out.
        /// </summary>
        public override bool ShouldSerializeAutoRefreshInterval()
        {
            return AutoRefreshInterval != 30;
        }

        /// <summary>
        /// The server is written only when it was set explicitly to something other than
        /// DefaultServer.
        /// </summary>
        public bool ShouldSerializeServer()
        {
            return !string.IsNullOrEmpty(server) && Server != DefaultServer;
        }

        /// <summary>
        /// Mirrors SecondPassEncrypt with the same key and the same salt string; changing either
        /// one in only one method makes stored data unreadable. Null and empty values pass through
        /// unchanged.
        /// </summary>
        protected override string SecondPassDecrypt(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }

            var uploadKey = UploadKey();
            var uploadIV = Guid.Empty;
            var result = Managers.UnsafeEncryptionManager.DecryptWithSalt(value, uploadKey, uploadIV.ToString());
            return result;
        }

        protected override string SecondPassEncrypt(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }

            var uploadKey = UploadKey();
            var uploadIV = Guid.Empty;
            var result = Managers.UnsafeEncryptionManager.EncryptWithSalt(value, uploadKey, uploadIV.ToString());
            return result;
        }

        /// <summary>
        /// Shared by both second-pass methods, so its value must stay the same for existing data to
        /// keep decrypting.
        /// </summary>
        private static string UploadKey()
        {
            return "UPLOAD_KEY_PLACEHOLDER";
        }

        /// <summary>
        /// Inside a batch the snapshot is edited; otherwise the full list is reloaded, which logs
        /// in and downloads first. DoRemove runs before DoAdd on the same list, and the whole list
        /// is then saved.
        /// </summary>
        private bool? DoSave(Connection connection)
        {
            Managers.LogManager.LogDebug("DOD.saving");

            System.Collections.Generic.List<Connection> list;
            if (IsInBatch)
            {
                list = BatchConnections;
            }
            else
            {
                list = GetConnections().ToList();
            }

            DoRemove(list, connection);

            DoAdd(list, connection);

            return SaveData(list);
        }

        /// <summary>
        /// Reuses the global RDMOManager session when no password prompt is forced, that session is
        /// logged in as the same non-blank UserName, and its proxy is an RDMOWebApiClient. That
        /// proxy then replaces the client field. Otherwise Login runs. A client that reports
        /// UserCanceled turns into UserCancelConnectionException.
        /// </summary>
        private void EnsureLoggedIn()
        {
            try
            {
                if (!IsLogged)
                {
                    if (AlwaysAskForPassword == false && Managers.RDMOManager.IsLogged && UserName == Managers.RDMOManager.LoggedUserName && !string.IsNullOrWhiteSpace(UserName))
                    {
                        if ((client = Managers.RDMOManager.WebProxy as RDMOProxy.RDMOWebApiClient) == null)
                        {
                            Login();
                        }
                        else
                        {
                            IsLogged = true;
                        }
                    }
                    else
                    {
                        Login();
                    }

                    if (Client.UserCanceled)
                    {
                        throw new UserCancelConnectionException();
                    }
                }
            }
            catch (RDMSLoginException e)
            {
                Managers.LogManager.LogDebug(e);
                throw;
            }
        }

        /// <summary>
        /// A null response counts as good. An empty body, or a body containing '&lt;' or '&gt;',
        /// counts as bad, so the download is dropped and the local copy kept. An exception while
        /// reading Body is logged and treated as good.
        /// </summary>
        private bool IsBadResponse(ModifiedSinceResponse response)
        {
            using (Managers.DebugStopwatchManager.Create("DOD.IsBadResponse", true))
            {
                if (response == null)
                {
                    return false;
                }

                try
                {
                    var body = response.Body;

                    if (string.IsNullOrEmpty(body))
                    {
                        LogBadResponse(response);
                        return true;
                    }

                    if (body.Contains("<") || body.Contains(">"))
                    {
                        LogBadResponse(response);
                        return true;
                    }
                }
                catch (Exception e)
                {
                    Managers.LogManager.LogSilentError(e);
                }

                return false;
            }
        }

        private Connection[] LoadData()
        {
            var xmlConnections = ReadFileName();
            return ReadXml(xmlConnections);
        }

        /// <summary>
        /// Writes nothing unless DataSource debug logging is on, and writes the body only when the
        /// response has bytes.
        /// </summary>
        private void LogBadResponse(ModifiedSinceResponse response)
        {
            if (!Managers.OptionManager.Options.IsDebugLevel(DebugLevel.DataSource))
            {
                return;
            }

            Managers.LogManager.LogDebug("DOD.loading - Status Code: " + response.StatusCode);

            if (Utils.ArrayUtils.IsNullOrEmpty(response.ByteArray))
            {
                return;
            }

            Managers.LogManager.LogDebug("DOD.loading - Response body: " + (response.Body ?? "NULL"));
        }

        private string ReadFileName()
        {
            return Utils.FileUtils.ReadAllText(FullFileName);
        }

        /// <summary>
        /// A null URL switches the data source to offline and keeps the local copy. A null response
        /// clears the cached URL so the next call requests a new one. NotModified keeps the local
        /// file. Forbidden clears the URL and retries once with a new one. OK stores the new
        /// timestamp and overwrites the local file. Any other status is only logged.
        /// </summary>
        private void RefreshFromDaldevelOnlineDrive()
        {
            if (string.IsNullOrEmpty(DaldevelDriveFileUrl))
            {
                Managers.OfflineManager.GoOffline(this, true);
                return;
            }

            var response = WebBrowserManager.ReadBytesFromWebIfModifiedSince(DaldevelDriveFileUrl, DevolutionOnlineDriveFileDateTime);

            if (response == null)
            {
                // we have a problem, reset our url
                daldevelDriveFileUrl = null;
                return;
            }

            switch (response.StatusCode)
            {
                case System.Net.HttpStatusCode.NotModified:
                    {
                        return;
                    }

                case System.Net.HttpStatusCode.Forbidden:
                    {
                        // url expired.
                        daldevelDriveFileUrl = null;
                        // refreshRetrying is cleared in finally, so a failed retry does not block
                        // the retry on the next 403.
                        if (!refreshRetrying)
                        {
                            refreshRetrying = true;
                            try
                            {
                                RefreshFromDaldevelOnlineDrive();
                            }
                            finally
                            {
                                refreshRetrying = false;
                            }
                        }

                        return;
                    }

                case System.Net.HttpStatusCode.OK:
                    {
                        // An empty OK body leaves the timestamp unchanged, so the next refresh
                        // downloads again.
                        if (Utils.ArrayUtils.IsNullOrEmpty(response.ByteArray))
                        {
                            return;
                        }

                        if (IsBadResponse(response))
                        {
                            return;
                        }

                        // The next request sends this date as its modified-since value, so the
                        // server can answer NotModified until the file changes again.
                        DevolutionOnlineDriveFileDateTime = response.LastModified;
                        Managers.LogManager.LogDebug($"DOD.WatchStorage({System.Threading.Tasks.Task.CurrentId}) - file was updated : {response.LastModified}");

                        // The data source registered under the same ID may be a different object
                        // from this one; copying the timestamp there and saving options keeps the
                        // registered instance from downloading the same file again.
                        var currentDatasource = Managers.DataSourceManager.DataSources.FirstOrDefault(ds => ds.ID == ID) as DaldevelOnlineDriveConnectionDataSource;
                        if (currentDatasource != null)
                        {
                            //to prevent limbo recheck with refresh
                            currentDatasource.DevolutionOnlineDriveFileDateTime = response.LastModified;
                            Managers.OptionManager.SaveOptions(true);
                        }

                        lock (fileWriteLock)
                        {
                            File.WriteAllBytes(FullFileName, response.ByteArray);
                            EnsureOnline();
                        }
                    }

                    return;

                default:
                    {
                        LogBadResponse(response);
                    }

                    return;
            }
        }

        /// <summary>
        /// Inside a batch this returns true without writing. Empty XML returns false. The upload
        /// runs before the local write and its result is not used, so a failed upload leaves the
        /// data source offline while the local file is still written. A missing directory shows an
        /// error and returns false after the upload has already run.
        /// </summary>
        private bool SaveData(System.Collections.Generic.List<Connection> list)
        {
            if (IsInBatch)
            {
                return true;
            }

            var xml = WriteXml(list.ToArray());
            if (string.IsNullOrEmpty(xml))
            {
                return false;
            }

            UploadToDaldevelOnlineDrive(xml);

            var directory = Path.GetDirectoryName(FullFileName);

            if (!string.IsNullOrEmpty(directory))
            {
                if (!Directory.Exists(directory))
                {
                    Managers.UIManager.ShowErrorMessage(Properties.MsgResources.UnableToSaveTheFileDirectoryDoesNotExistCrLfCrLf + directory);
                    return false;
                }
            }

            lock (fileWriteLock)
            {
                File.WriteAllText(FullFileName, xml);
            }

            return true;
        }

        /// <summary>
        /// Runs Client.Login through ThreadManager.InvokeAndReturn behind a wait-progress handler,
        /// passing the application password, forcePromptLucid, and a label such as the type name, "
        /// - ", and the data source name.
        /// </summary>
        private void SetLoginInfo(bool forcePromptLucid)
        {
            using (new Managers.WaitProgressHandler(Properties.MsgResources.ConnectingToRemoteDesktopManagerOnline, 500))
            {
                LoginInfo = Managers.ThreadManager.InvokeAndReturn(() => Client.Login(UserName, null, forcePromptLucid, TypeName + " - " + Name, ApplicationPassword));
            }
        }

        /// <summary>
        /// Events are turned off first, so further writes during the handling do not run this
        /// again. When this is not the active data source, the method returns with events still off
        /// until the next StartLocalWatch turns them on; otherwise the UI thread goes online,
        /// refreshes the main view, and turns events back on.
        /// </summary>
        private void FileSystemWatcherOnChanged(object sender, FileSystemEventArgs args)
        {
            Managers.LogManager.LogDebug("DOD.WatchLocal - changed");

            fileSystemWatcher.EnableRaisingEvents = false;

            if (Managers.ConnectionManager.DataSource != this)
            {
                return;
            }

            Managers.ThreadManager.Invoke(() =>
            {
                Managers.OfflineManager.GoOnline();
                Kernel.UIService.FrmMain.RefreshView(true);

                fileSystemWatcher.EnableRaisingEvents = true;
            });
        }

        /// <summary>
        /// Returns at once while the watch is running. The handler is removed before it is added,
        /// so repeated calls never attach it twice. Raising events is turned on only when the
        /// directory exists.
        /// </summary>
        private void StartLocalWatch(string file)
        {
            if (fileSystemWatcher.EnableRaisingEvents)
            {
                return;
            }

            Managers.LogManager.LogDebug("DOD.Watch local - started");

            fileSystemWatcher.Filter = Path.GetFileName(file);
            fileSystemWatcher.Path = Path.GetDirectoryName(file);
            fileSystemWatcher.NotifyFilter = NotifyFilters.LastWrite;

            // keep it here because of gh-2435 for the raising event at startup.
            fileSystemWatcher.Changed -= FileSystemWatcherOnChanged;
            fileSystemWatcher.Changed += FileSystemWatcherOnChanged;

            if (fileSystemWatcher.Path == null)
            {
                return;
            }

            fileSystemWatcher.EnableRaisingEvents = Directory.Exists(fileSystemWatcher.Path);
        }

        /// <summary>
        /// Empty content, or the offline state, returns true without uploading. A StorageException
        /// with error code "AuthenticationFailure" clears the cached URL and retries once, and that
        /// retry reads a new URL through DaldevelDriveFileUrl. Every other failure switches the
        /// data source to offline, logs the error, and returns false.
        /// </summary>
        private bool UploadToDaldevelOnlineDrive(string content)
        {
            if (string.IsNullOrEmpty(content))
            {
                return true;
            }

            if (Managers.OfflineManager.IsOffline)
            {
                return true;
            }

            try
            {
                UploadText(content);
                return true;
            }
            catch (Microsoft.WindowsAzure.Storage.StorageException se)
            {
                Managers.LogManager.LogSilentError(se);

                if (se.RequestInformation.ErrorCode == "AuthenticationFailure")
                {
                    //maybe expired, try to refresh it
                    daldevelDriveFileUrl = null;
                    try
                    {
                        UploadText(content);
                        return true;
                    }
                    catch (Exception retryException)
                    {
                        Managers.OfflineManager.GoOffline(this, true);
                        Managers.LogManager.LogSilentError(retryException);
                        return false;
                    }
                }
                else
                {
                    Managers.OfflineManager.GoOffline(this, true);
                    return false;
                }
            }
            catch (Exception e)
            {
                Managers.OfflineManager.GoOffline(this, true);
                Managers.LogManager.LogSilentError(e);
                return false;
            }
        }

        /// <summary>
        /// Reads DaldevelDriveFileUrl each time, so after the cache is cleared this call requests a
        /// new URL before saving.
        /// </summary>
        private void UploadText(string content)
        {
            Kernel.WebBrowserService.SaveFileStreamToWeb(DaldevelDriveFileUrl, content);
        }
    }
}
