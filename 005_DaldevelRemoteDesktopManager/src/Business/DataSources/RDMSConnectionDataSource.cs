/*
 * Implements a data source that talks to a remote server through a web API client. It handles
 * login, two-factor setup and validation, offline fallback, and the loading of settings and
 * connections. Login runs as ordered steps that share LoginInfo, TwoFactorInfo and the client's
 * UserCanceled flag, so a cancel in one step makes the later steps return early:
 * LoginUserNamePasswordStep, Login2FARequirementsStep, Login2FAStep, then ProcessLoginResult.
 * GetDataSourceSettings fetches the settings and stages the connection list, which GetConnections
 * then decrypts and deserializes. Server info, data source info, the cache ID and version, and the
 * last accepted credentials are cached in fields that Logoff and the Reset methods clear.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.AzureAD;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Business.Interfaces;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;
using Daldevel.Server.ApiWrapper;
using Daldevel.Server.ApiWrapper.Models;
using Daldevel.Server.Pam.Dto;
using Daldevel.Server.EntryNextAction;
using Daldevel.Utils;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    using Daldevel.RemoteDesktopManager.Kernel;
    /// <summary>
    /// Remote Desktop Manager Server
    /// </summary>
    [XmlType("RDMSConnectionDataSource")]
    [Serializable()]
    public class RDMSConnectionDataSource : BaseConnectionDataSource, IRDMSConnectionDataSource
    {
        #region Variables

        /// <summary>
        /// Keep-alive timer. The constructor only subscribes it; the IsLogged setter starts and
        /// stops it, and Dispose unsubscribes it.
        /// </summary>
        private readonly System.Timers.Timer timerKeepAlive = new System.Timers.Timer();
        /// <summary>
        /// Client used outside private vault mode. All server access goes through ClientWebApi,
        /// which may hand back the parent data source's client instead of this one.
        /// </summary>
        private RDMSWebApiClient webApiClient = new RDMSWebApiClient();

        /// <summary>
        /// Version reported by the last GetCacheValues call in HasSecurityChanged.
        /// HasSessionChanged uses it once in place of a server query and then sets it to null, so
        /// the following check asks the server again.
        /// </summary>
        private byte[] lastCurrentMaxVersion = new byte[8];
        private const string POPUP_LICENSE_EXPIRATION = "PopupLicenseExpiration";
        /// <summary>
        /// Sentinel that ServerInfo returns whenever server info can't be obtained, so callers test
        /// Failed rather than null. ServerInfo never caches it, so the next read tries again.
        /// </summary>
        private WebServerInfo failedWebServerInfo = new WebServerInfo() { Failed = true };
        /// <summary>
        /// Last complete connection list received from the server. GetDataSourceSettings reuses it
        /// when the reply says IsConnectionCached, meaning the connections were not sent again.
        /// </summary>
        private Entities.ConnectionInfoEntity[] connectionDataCache;
        private WebServerInfo cachedServerInfo = null;
        /// <summary>
        /// Cached result of DataSourceInfo. It stays null after a failed fetch, so the next read
        /// retries.
        /// </summary>
        private Entities.DataSourceInfoEntity dataSourceInfo;
        /// <summary>
        /// Connections staged by GetDataSourceSettings(string) for the GetConnections call that
        /// follows. It is cleared at the start of every settings fetch.
        /// </summary>
        private Entities.ConnectionInfoEntity[] dataSourceSettingsConnectionData = null;
        /// <summary>
        /// Password accepted by the last ProcessLoginResult, held as a SecureString.
        /// RetrievePassword, RefreshUserSecurityContext, ValidateOldPassword read it, and so does
        /// Login when overridePromptFor is set. ResetCredentialCache clears it.
        /// </summary>
        private System.Security.SecureString cachePassword;
        /// <summary>
        /// Set once ProcessLoginResult accepts a result. It makes Login reuse LoggedUserName and
        /// cachePassword, and lets LoginUserNamePasswordStep log in without showing the dialog.
        /// ResetCredentialCache clears it.
        /// </summary>
        private bool overridePromptFor;

        #endregion

        /// <summary>
        /// Returns the Windows account name of the identity; GetResolvedUserName uses it when
        /// Windows authentication is on and the identity is authenticated.
        /// </summary>
        private static string GetResolvedIdentityName(System.Security.Principal.WindowsIdentity identity, bool isOffline = false)
        {
            return identity.Name;
        }

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the RDMSConnectionDataSource class.
        /// </summary>
        public RDMSConnectionDataSource()
        {
            // Writes through to ClientWebApi.Timeout, so the value lives on the client and not on
            // this object.
            Timeout = 15;
            // Only subscribes the handler; the timer starts when IsLogged first becomes true.
            InitializeKeepAliveTimer();

            // Gives the client a back-reference to this data source; Dispose sets it back to null.
            ClientWebApi.DataSource = this;

            CanShowOffline = true;
        }
         

        /// <summary>
        /// Registers RADIUS as the user's configured second factor without any dialog. A failed
        /// save logs off with credentials reset and returns false, so IsUserTwoFactorConfigured
        /// reports Error unless the server makes two-factor optional.
        /// </summary>
        private bool RadiusTwoFactorConfiguration()
        {
            var radiusInfo = new Business.TwoFactorInfo() {
                AccountName = UserName,
                IsConfigured = true,
                AuthenticationType = TwoFactorAuthenticationType.Radius,
            };

            if (Client.SaveTwoFactorInfo(radiusInfo).Result == SaveResult.Success)
            {
                UIManager.ShowMessage(MsgResources.TwoFactorConfigurationSuccessed);
                return true;
            }
            else
            {
                UIManager.ShowMessage(MsgResources.UnableToSaveTwoFactor);
                Logoff(true);
                return false;
            }
        }
        #endregion

        #region Properties

        public static string DefaultServerName => "https://127.0.0.1/dvls";

        public override Core.Graphics.IImage DashboardImageLarge => ImageResources.DashboardDPSLarge;

        public override Core.Graphics.IImage ImageLarge => ImageResources.DataSourceDPSLarge;

        public override Core.Graphics.IImage ImageSmall => ImageResources.DataSourceDPSSmall;

        /// <summary>
        /// Client Web Api
        /// </summary>
        public RDMSWebApiClient Client => ClientWebApi;

        /// <summary>
        /// True only when the user opted in and the server both supports and has enabled Azure AD
        /// authentication. Reading ServerInfo may send a request if it isn't cached yet.
        /// </summary>
        public bool GetAzureADAuthentication()
        {
            return UseAzureADAuthentication
                   && this.ServerInfo.SupportsAzureADAuthentication
                   && this.ServerInfo.AuthenticationWithAzureAD;
        }

        public override Analytics.EventInfos.DataSource.DataSourceEventInfo GetEventInfo(int numberOfConnections)
        {
            // When the user doesn't share usage data, the vault count is reported as 0 instead of
            // the number of repositories.
            bool isNumberOfVaultsPrivate = !Managers.OptionManager.Options.ShareUsageData;

            return new Analytics.EventInfos.DataSource.DataSourceEventInfo(
                this.DataSourceType.ToString(),
                numberOfConnections,
                new Analytics.EventInfos.DataSource.DPSEventInfo(
                    UseAzureADAuthentication,
                    isNumberOfVaultsPrivate ? 0 : RepositoryManager.Repositories.Length)
                );
        }

        /// <summary>
        /// Shows a vault picker and returns the chosen repository, or null when the connection test
        /// fails or the user cancels. With onlyCurrentUser, an administrator sees every repository;
        /// other users see the ones granted to them directly or through any of their roles. If the
        /// current user or their repository list is null, the picker opens with an empty list.
        /// </summary>
        public RepositoryEntity SelectRepository(bool onlyCurrentUser)
        {
            // TestConnection returns its failure text through message, and the text is shown only
            // when it isn't empty.
            if (!TestConnection(out var message))
            {
                if (!string.IsNullOrEmpty(message))
                    Kernel.UIService.ShowValidationMessage(MsgResources.UnableToConnectToTheDatabaseCrLfCrLf + message);
                return null;
            }

            var repositories = Security.GetRepositories(true);

            // Sorting on ID == Guid.Empty descending puts the empty-ID repository first, because
            // true sorts after false. The rest follow by name: Beta, Default (empty ID), Alpha
            // becomes Default, Alpha, Beta.
            if (ArrayUtils.IsNullOrEmpty(repositories))
                repositories = new RepositoryEntity[]
                {
                };
            else
                repositories =
                    (from r in repositories
                     orderby r.ID == Guid.Empty descending, r.Name
                     select r).ToArray();


            List<RepositoryEntity> availableRepositories = new List<RepositoryEntity>();

            Services.ISelectRepositoryResult result;

            if (onlyCurrentUser)
            {
                var user = Security.GetUser();

                var roles = Security.GetRoles();

                // Null roles become an empty array, so the role loop below adds nothing.
                if (roles == null)
                    roles = new RoleEntity[0];

                List<Guid> roleRepos = new List<Guid>();

                // Collects the IDs of every repository reachable through the user's roles.
                // Duplicates are harmless because the list is only used for membership tests.
                roles.ToList().ForEach(x => { roleRepos.AddRange(x.UserSecurity.GetRepositories().Select(rx => rx.ID).ToArray()); });

                if (user != null)
                {
                    var repos = user.UserSecurity.GetRepositories();

                    if (repos != null)
                        foreach (var repository in repositories)
                        {
                            // !All(x != id) is the same as Any(x == id). A repository is kept for
                            // an administrator, for a direct grant, or for a grant through a role.
                            if (user.UserSecurity.IsAdministrator ||
                                !repos.All(r => r.ID != repository.ID) ||
                                !roleRepos.All(x => x != repository.ID))
                                availableRepositories.Add(repository);
                        }
                }
            }
            else
            {
                availableRepositories.AddRange(repositories);
            }

            // Both branches end in the same picker; in the unrestricted case it receives every
            // repository.
            result = Kernel.UIService.ShowSelectRepository(availableRepositories);

            if (result.Canceled)
                return null;

            return result.Repository != null ? result.Repository : null;
        }

        /// <summary>
        /// Fetches the current user again with the cached password and replaces LoginInfo.User; it
        /// does nothing unless the last login succeeded. Any failure logs off but keeps the
        /// credentials. Only a user cancellation is rethrown; other errors are swallowed with no
        /// message.
        /// </summary>
        internal void RefreshUserSecurityContext()
        {
            using (DebugStopwatchManager.Create("RefreshUserSecurityContext", true, ProfilerLevel.Error2))
            {
                try
                {
                    if (LoginInfo == null || LoginInfo.Result != ServerLoginResult.Success)
                        return;

                    var cachePassword = StringUtils.SecureStringToString(this.cachePassword);

                    var securityEntity = Client.GetCurrentUser(cachePassword);

                    LoginInfo.User = securityEntity;
                }
                catch (Exception ex)
                {
                    // Logoff(false) keeps LoggedUserName and cachePassword, so a later Login can
                    // reconnect without prompting.
                    Logoff(false);
                    if (ErrorManager.IsException<UserCancelConnectionException>(ex))
                        throw;
                    // do not show error messages from refreshing the user
                }
            }
        }


        #region Two Factors Configuration Methods

        /// <summary>
        /// Always false, so choosing this provider for configuration makes
        /// IsUserTwoFactorConfigured return Error unless two-factor is optional on the server.
        /// </summary>
        private bool AuthAnvilTwoFactorConfiguration()
        {
            return false;
        }

        /// <summary>
        /// Shows the preconfiguration dialog and saves the result. After a successful save it logs
        /// in again with the new info, and IsLogged follows that login's result. It returns true
        /// after the save even if the new login fails. Cancelling sets Client.UserCanceled, which
        /// stops the remaining login steps.
        /// </summary>
        private bool AzureMFATwoFactorConfiguration()
        {
            var azureInfo = new Business.TwoFactorInfo();
            azureInfo.AccountName = GetTwoFactorUserName();
            azureInfo.AuthenticationType = TwoFactorAuthenticationType.AzureMFA;
            azureInfo.IsConfigured = true;

            if (!Kernel.UIService.ConfigureAzureMFAPreconfigured(azureInfo))
            {
                Client.UserCanceled = true;
                return false;
            }

            if (Client.SaveTwoFactorInfo(azureInfo).Result == SaveResult.Success)
            {
                LoginInfo = DoLogin(LoggedUserName, RetrievePassword(), "", azureInfo);

                IsLogged = LoginInfo.Result == ServerLoginResult.Success;
                return true;
            }

            Kernel.UIService.ShowMessage(MsgResources.UnableToSaveTwoFactor);
            Logoff(true);
            return false;
        }

        /// <summary>
        /// Change-password dialog for internal accounts; ProcessLoginResult picks it when
        /// ServerUserType is Internal. False means the user didn't complete it.
        /// </summary>
        private bool ChangePassword()
        {
            return Kernel.UIService.ShowChangePassword(Security, LoginInfo.User, false, false);
        }

        /// <summary>
        /// Change-password dialog for other account types, keyed by the server's
        /// NeedToChangePasswordID.
        /// </summary>
        private bool ChangeRDMSPassword()
        {
            return Kernel.UIService.ShowRDMSChangePassword(LoginInfo.NeedToChangePasswordID, this.Security, false, null);
        }

        /// <summary>
        /// Always true, so IsUserTwoFactorConfigured never rejects configuration at this check.
        /// </summary>
        private bool CheckConfigureTwoFactorSupported()
        {
            return true;
        }

        /// <summary>
        /// Delegates compare by target and method, so removing a new handler built from the same
        /// method detaches the one added in InitializeKeepAliveTimer.
        /// </summary>
        private void DisposeKeepAliveTimer()
        {
            this.timerKeepAlive.Stop();
            this.timerKeepAlive.Elapsed -= new System.Timers.ElapsedEventHandler(this.timerKeepAlive_Elapsed);
        }

        /// <summary>
        /// Lets the user preconfigure the device-based provider, then saves it. No second login is
        /// made here. The Login2FAStep that follows validates this type through
        /// ProcessTwoFactorDuoLogin.
        /// </summary>
        private bool DuoConfiguration()
        {
            Business.TwoFactorInfo info = new Business.TwoFactorInfo();
            info.AccountName = GetTwoFactorUserName();
            info.AuthenticationType = TwoFactorAuthenticationType.Duo;
            info.IsConfigured = true;

            if (!Kernel.UIService.ConfigureDuoPreconfigured(info, this, TwoFactorUsageMode.Login, SecurityManager.DefaultManager))
            {
                Client.UserCanceled = true;
                return false;
            }

            if (Client.SaveTwoFactorInfo(info).Result == SaveResult.Success)
            {
                Kernel.UIService.ShowMessage(MsgResources.TwoFactorConfigurationSuccessed);
                return true;
            }

            Kernel.UIService.ShowMessage(MsgResources.UnableToSaveTwoFactor);
            Logoff(true);
            return false;
        }

        /// <summary>
        /// Generates a fresh secret and derives the expected code from it using the server's email
        /// interval. The server emails the code before the dialog opens. After a successful save,
        /// the code is sent as the two-factor ID in a new login, and IsLogged follows that login's
        /// result.
        /// </summary>
        private bool EmailTwoFactorConfiguration()
        {
            var emailInfo = new Business.TwoFactorInfo();

            // The account name is the email address the server holds, not a name the user types.
            emailInfo.AccountName = LoginInfo.TwoFactorEntity.Email;
            emailInfo.Key = GoogleAuthenticatorManager.GenerateSecret();
            emailInfo.AuthenticationType = TwoFactorAuthenticationType.Email;

            // Computed here so it can be passed to the follow-up DoLogin once the configuration is
            // saved.
            emailInfo.ValidationCode = GoogleAuthenticatorManager.GetPassword(emailInfo.Key, Client.GetTwoFactorEmailInterval());

            Client.SendValidationCodeEmail(emailInfo.AccountName, emailInfo.Key);

            if (!Kernel.UIService.ConfigureEmailAuthenticatorPreconfigured(emailInfo, LoginInfo.TwoFactorEntity.Email, SecurityManager.DefaultManager, Guid.Empty))
            {
                Client.UserCanceled = true;
                return false;
            }

            var result = Client.SaveTwoFactorInfo(emailInfo);

            if (result.Result == SaveResult.Success)
            {
                // Two Factor Validation
                LoginInfo = DoLogin(LoggedUserName, RetrievePassword(), emailInfo.ValidationCode, null);

                IsLogged = LoginInfo.Result == ServerLoginResult.Success;
                return true;
            }

            Kernel.UIService.ShowMessage(MsgResources.UnableToSaveTwoFactor);
            Logoff(true);
            return false;
        }

        /// <summary>
        /// The dialog fills info with the new authenticator settings. A login carrying that info is
        /// made before the save, and a failed save logs off with credentials reset.
        /// </summary>
        private bool GoogleTwoFactorConfiguration()
        {
            Business.TwoFactorInfo info = new Business.TwoFactorInfo();

            if (!Kernel.UIService.ConfigureGoogleAuthenticatorPreconfigured(info, GetTwoFactorUserName()))
            {
                Client.UserCanceled = true;
                return false;
            }

            DoLogin(UserName, RetrievePassword(), "", info);

            // Setting IsLogged also enables the keep-alive timer; the Logoff below turns both off
            // if the save fails.
            IsLogged = true;

            if (Client.SaveTwoFactorInfo(info).Result == SaveResult.Success)
            {
                Kernel.UIService.ShowMessage(MsgResources.TwoFactorConfigurationSuccessed);
                return true;
            }

            Kernel.UIService.ShowMessage(MsgResources.UnableToSaveTwoFactor);
            Logoff(true);
            return false;
        }

        /// <summary>
        /// Always reports no name, so GetResolvedUserName never returns from its Azure AD branch
        /// and moves on to the next source.
        /// </summary>
        private bool GetAzureADUserName(out string givenName)
        {
            givenName = null;

            return false;
        }

        private void InitializeKeepAliveTimer()
        {
            // System.Timers.Timer intervals are in milliseconds: 600000 ms is ten minutes.
            this.timerKeepAlive.Interval = 600000;
            this.timerKeepAlive.Elapsed += new System.Timers.ElapsedEventHandler(this.timerKeepAlive_Elapsed);
        }

        /// <summary>
        /// Runs every ten minutes while logged in and does nothing when offline or without
        /// internet. When IsLive is false it logs the client off and stops the timer. Errors are
        /// logged at debug level only, and errors whose message reports an invalid session or token
        /// are not logged at all.
        /// </summary>
        private void timerKeepAlive_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            ThreadManager.Invoke(() =>
            {
                if (OfflineManager.IsOffline || !Kernel.ApplicationService.IsInternetConnected)
                    return;

                // do not show any errors for the timer
                try
                {
                    if (!IsLive)
                    {
                        Client.LogOff();
                        this.timerKeepAlive.Enabled = false;
                    }
                }
                catch (Exception ex2)
                {
                    if (!ex2.Message.Contains("Invalid session provided!!!") &&
                        !ex2.Message.Contains("Invalid token provided!!!"))
                    {
                        LogManager.LogDebug(ex2);
                    }
                }
            });
        }



        /// <summary>
        /// Returns false only when the server listed no devices; Login2FAStep then asks the user to
        /// select a valid device. Otherwise it returns true whether the user authenticated or
        /// cancelled. A cancel or a null login result is signalled through Client.UserCanceled,
        /// which the caller checks next.
        /// </summary>
        private bool ProcessTwoFactorDuoLogin(string userName, string password, Business.TwoFactorInfo user2FA)
        {
            if (LoginInfo.TwoFactorEntity == null || ArrayUtils.IsNullOrEmpty(LoginInfo.TwoFactorEntity.DuoDevices))
                return false;

            Business.DuoDevice duoDevice;

            var devices = LoginInfo.TwoFactorEntity.DuoDevices.ToArray();

            // With a single registered device, the device picker is skipped.
            if (devices.Count() == 1)
            {
                duoDevice = devices[0];
            }
            else
            {
                var selectedDevice = Kernel.UIService.SelectDuoDevice(devices);

                if (selectedDevice == null)
                {
                    Client.UserCanceled = true;
                    return false;
                }

                duoDevice = selectedDevice;
            }

            // The dialog receives GetDuoAuthenticationChoice, which logs in for a chosen
            // capability, device and passcode. When the dialog returns no passcode, its own
            // LoginInfo is used instead.
            var result = Kernel.UIService.ShowDuoAuthenticationLogin(duoDevice, TwoFactorUsageMode.Login, userName, GetDuoAuthenticationChoice);

            if (!result.Canceled)
            {
                Business.Entities.RDMSLoginInfo info;

                if (!string.IsNullOrEmpty(result.Passcode))
                {
                    // A typed passcode is checked by a fresh login that sends it as the two-factor
                    // ID.
                    info = DoLogin(userName, password, result.Passcode);
                }
                else
                {
                    info = result.LoginInfo;
                }

                if (info == null)
                {
                    Client.UserCanceled = true;
                    // login failed, cancel
                    return true;
                }

                LoginInfo = info;
            }
            else
            {
                Client.UserCanceled = true;
            }

            return true;
        }

        private bool SafeNetTwoFactorConfiguration()
        {
            return false;
        }

        /// <summary>
        /// Runs one round of code entry. Returns true on a successful login. On a wrong code it
        /// shows the provider's error, decrements attempt and returns false. Closing the dialog
        /// throws GoOfflineException or UserCancelConnectionException. A lambda can't capture a ref
        /// parameter, so attempt is copied to tempAttempt before the dialog call.
        /// </summary>
        private bool Show2FA(ref int attempt, string userName, string password)
        {
            Services.IRDMS2FLoginResult loginResult = null;

            int tempAttempt = attempt;

            ThreadManager.Invoke(() =>
            {
                // The last argument is true only on the first round, while attempt still holds its
                // starting value of 3.
                loginResult = Kernel.UIService.ShowRDMSTwoFactorLogin(TwoFactorInfo, true, IsTwoFactorClientRequired(), tempAttempt == 3);
            });

            if (loginResult != null && !loginResult.Canceled)
            {
                LoginInfo = DoLogin(userName, password, loginResult.ValidationCode);

                if (LoginInfo.Result != ServerLoginResult.Success)
                {
                    ProcessTwoFactorInvalidCode();
                    attempt--;
                }
                else
                {
                    return true;
                }
            }
            else
            {
                if (loginResult != null && loginResult.GoOffline)
                    throw new GoOfflineException();
                else
                    throw new UserCancelConnectionException();
            }

            return false;
        }

        /// <summary>
        /// Shows the login dialog and performs the login it describes, inside a wait-progress
        /// callback. That lambda can't capture ref parameters, so userName and password are copied
        /// to locals and written back at the end. Online, they end up as the name the server
        /// returns and the typed password. Cancel and go-offline choices throw before any login is
        /// attempted.
        /// </summary>
        private void ShowLogin(ref string userName, ref string password, bool canChangeUserName, bool useCredentials, string ip, bool canGoOffline = true, bool unlockMode = false)
        {
            // With PromptForUserName, any name passed in is dropped so the dialog starts blank.
            if (PromptForUserName)
                userName = string.Empty;

            Services.IRDMSLoginResult loginResult = Kernel.UIService.ShowRDMSLogin(!PromptForUserName ? userName : string.Empty, "", canChangeUserName, false, canGoOffline, unlockMode);
            if (loginResult.Canceled)
                throw new UserCancelConnectionException();

            if (loginResult.GoOffline)
                throw new GoOfflineException();

            var loginUserName = userName;
            var loginPassword = password;

            Kernel.UIService.ShowWaitProgress(MsgResources.ConnectingToRemoteDesktopManagerServer, () =>
            {
                // Offline, the password typed in the dialog is checked against the stored offline
                // hash for the offline user name. The name typed in the dialog is not used.
                if (OfflineManager.IsOffline)
                {
                    LoginInfo = DoOfflineLogin(OfflineEngine.OfflineUserName, loginResult.Password, false);

                    if (string.IsNullOrEmpty(LoginInfo.SessionKey))
                    {
                        ProcessLoginResult(loginUserName, loginPassword, true, false);
                        return;

                    }

                    ProcessLoginResult(loginUserName, loginPassword, useCredentials);
                }
                else
                {
                    loginUserName = loginResult.UserName;
                    loginPassword = loginResult.Password;

                    var loginParam = new Business.Entities.LoginParameters();
                    loginParam.Version = Kernel.ApplicationService.Version;
                    loginParam.Client = Kernel.ApplicationService.Descriptor.ClientApplication.ToString();
                    loginParam.Platform = Kernel.ApplicationService.Descriptor.ClientPlatform.ToString();
                    loginParam.Password = loginPassword;
                    loginParam.PublicIPAddress = ip;
                    loginParam.RepositoryID = RepositoryID;

                    LoginInfo = LoginResponseTreatment(loginUserName, loginParam);

                    // Prefers the server's canonical account name. When the user record is
                    // missing, the two-factor entity still carries the name.
                    if (LoginInfo.User != null && LoginInfo.User.UserSecurity != null)
                    {
                        loginUserName = LoginInfo.User.UserSecurity.Name;
                    }
                    else if (LoginInfo.TwoFactorEntity != null && this.ServerInfo != null && !string.IsNullOrWhiteSpace(LoginInfo.TwoFactorEntity.UserName))//if the user was disabled the userInfo is null but we need to be able to restore known user name.
                    {
                        loginUserName = LoginInfo.TwoFactorEntity.UserName;
                    }

                    // With no session key, an accepted result still records the credentials, but
                    // fullLoggedin false keeps IsLogged false so the two-factor steps can run;
                    // refusal results still throw.
                    if (string.IsNullOrEmpty(LoginInfo.SessionKey))
                    {
                        ProcessLoginResult(loginUserName, loginPassword, true, false);
                    }
                    else
                    {
                        ProcessLoginResult(loginUserName, loginPassword, useCredentials);
                    }
                }
            });
            userName = loginUserName;
            password = loginPassword;
        }

        /// <summary>
        /// Shows the expiry warning with the whole days left and returns whether the user chose not
        /// to see it again.
        /// </summary>
        private bool ShowWillExpireMessage(TimeSpan ts)
        {
            return Kernel.UIService.ShowSystemMessage(string.Format(MsgResources.YourLicenseWillExpireInDays, ts.Days)).DontShowMessageAgain;
        }

        /// <summary>
        /// Follows the same shape as the email path, but the account name is the phone number the
        /// server holds, and the expected code also uses the GetTwoFactorEmailInterval value. The
        /// info is published on SmsTwoFactorDescriptor.TwoFactorUserinfo before the dialog opens,
        /// and IsConfigured is set only after the dialog succeeds.
        /// </summary>
        private bool SmsTwoFactorConfiguration()
        {
            var smsInfo = new Business.TwoFactorInfo();

            smsInfo.AccountName = LoginInfo.TwoFactorEntity.Phone;
            smsInfo.Key = GoogleAuthenticatorManager.GenerateSecret();
            smsInfo.AuthenticationType = TwoFactorAuthenticationType.Sms;

            smsInfo.ValidationCode = GoogleAuthenticatorManager.GetPassword(smsInfo.Key, Client.GetTwoFactorEmailInterval());

            SmsTwoFactorDescriptor.TwoFactorUserinfo = smsInfo;

            if (!Kernel.UIService.ConfigureSmsPreconfigured(smsInfo, ServerInfo.Is2FATwilioActivated))
            {
                Client.UserCanceled = true;
                return false;
            }

            smsInfo.IsConfigured = true;

            if (Client.SaveTwoFactorInfo(smsInfo).Result == SaveResult.Success)
            {
                // Two Factor Validation
                LoginInfo = DoLogin(LoggedUserName, RetrievePassword(), "", smsInfo);

                IsLogged = true;
                return true;
            }

            Kernel.UIService.ShowMessage(MsgResources.UnableToSaveTwoFactor);
            Logoff(true);
            return false;
        }

        /// <summary>
        /// Saves hardware-key preconfiguration. Like the authenticator path, it logs in with the
        /// new info before saving and sets IsLogged; a failed save logs off with credentials reset.
        /// </summary>
        private bool YubiKeyConfiguration()
        {
            var yubiKeyInfo = new Business.TwoFactorInfo();

            yubiKeyInfo.AccountName = GetTwoFactorUserName();
            yubiKeyInfo.IsConfigured = true;
            yubiKeyInfo.AuthenticationType = TwoFactorAuthenticationType.Yubikey;

            if (!Kernel.UIService.ConfigureYubikeyPreconfigured(yubiKeyInfo))
            {
                Client.UserCanceled = true;
                return false;
            }

            DoLogin(LoggedUserName, RetrievePassword(), "", yubiKeyInfo);

            IsLogged = true;

            if (Client.SaveTwoFactorInfo(yubiKeyInfo).Result == SaveResult.Success)
            {
                Kernel.UIService.ShowMessage(MsgResources.TwoFactorConfigurationSuccessed);
                return true;
            }

            Kernel.UIService.ShowMessage(MsgResources.UnableToSaveTwoFactor);
            Logoff(true);
            return false;
        }

        #endregion

        public override bool AllowDataSourceSettingsHistory => true;

        public override bool AuthenticationWithActiveDirectory => ServerInfo?.AuthenticationWithDomain ?? false;

        public override bool AuthenticationWithAzureAD => ServerInfo?.AuthenticationWithAzureAD ?? false;

        [DefaultValue(AzureInteractiveMode.Default)]
        public AzureInteractiveMode AzureInteractiveMode { get; set; }

        /// <summary>
        /// Get if the  server is supporting backup
        /// </summary>
        public override bool BackupEnabled => this.ServerInfo.BackupEnabled;

        /// <summary>
        /// Caching needs the base setting and the offline manager's permission to cache connections
        /// for this data source.
        /// </summary>
        public override bool CachingEnabled => base.CachingEnabled && OfflineManager.AllowOffline(this, OfflineMode.ConnectionCache, true);

        public bool CanShowOffline { get; set; }

        /// <summary>
        /// Both certificate properties are stored on the client, so Assign copies them by reading
        /// and writing through Client.
        /// </summary>
        public ClientCertificateAuthentication ClientCertificateAuthentication
        {
            get => Client.ClientCertificateAuthentication;
            set => Client.ClientCertificateAuthentication = value;
        }

        /// <summary>
        /// Get or set the SSL client certificate thumbprint used for the authentication. 
        /// </summary>
        public string ClientCertificateThumbprint
        {
            get => Client.ClientCertificateThumbprint;
            set => Client.ClientCertificateThumbprint = value;
        }

        /// <summary>
        /// Estimates server time from a per-data-source offset kept in SystemEventsManager. The
        /// first online read asks the server and stores local minus server time; later reads
        /// subtract that offset from the local clock. Example: local 10:00:05 against server
        /// 10:00:00 stores 5 seconds, so a later local 10:30:05 returns 10:30:00. Offline with no
        /// stored offset, or with no server answer, it returns local UTC time.
        /// </summary>
        public override DateTime CurrentUtcTime
        {
            get
            {
                var timeOffset = SystemEventsManager.GetTimeOffset(ID);

                if (timeOffset != null)
                    return DateTime.UtcNow - timeOffset.Value;

                if (OfflineManager.IsOffline)
                    return DateTime.UtcNow;

                var date = DateTime.UtcNow;

                var msgOut = Client.GetServerTime();

                if (msgOut == null)
                    return DateTime.UtcNow;

                SystemEventsManager.SetTimeOffset(ID, date - msgOut.Value);

                return msgOut.Value;
            }
        }

        public override DataSourceCategory DataSourceCategory => DataSourceCategory.Repository;

        /// <summary>
        /// Get information about RDMS Data Source
        /// </summary>
        public Entities.DataSourceInfoEntity DataSourceInfo
        {
            // Cached once fetched. Offline, it returns the copy held by the current data source's
            // offline engine, and each successful fetch is copied there. Errors are logged and
            // return null, which isn't cached, so the next read retries. A user cancellation is
            // rethrown instead.
            get
            {
                if (dataSourceInfo != null)
                    return dataSourceInfo;

                if (OfflineManager.IsOffline)
                    return ConnectionManager.DataSource.OfflineEngine.DataSourceInfo;

                if (Client == null)
                    return dataSourceInfo;

                try
                {
                    dataSourceInfo = Client.GetDataSourceInfo();
                    ConnectionManager.DataSource.OfflineEngine.DataSourceInfo = dataSourceInfo;
                }
                catch (Exception ex)
                {
                    if (ErrorManager.IsException<UserCancelConnectionException>(ex))
                        throw;
                    LogManager.LogError(ex);
                }

                return dataSourceInfo;
            }
        }

        public override DataSourceType DataSourceType => DataSourceType.RDMSConnectionDataSource;

        public override DataSourceUsage DataSourceUsage => DataSourceUsage.Repository;

        public override string Description
        {
            get
            {
                // The description shows the configured user name with variables left unexpanded,
                // or the prompt label.
                string userName = PromptForUserName ? UIResources.lblPromptForUserName : GetResolvedUserName(expandVariable: false, isOffline: false);

                string password = string.Empty;

                if (PromptForPassword)
                {
                    password = UIResources.lblPromptForPassword;
                }
                else if (!string.IsNullOrEmpty(Password))
                {
                    password = MsgResources.PasswordFilledIn;
                }

                return string.Format(MsgResources.TeamConnectionDataSourceDescriptionFormat, base.Description, userName, password);
            }
        }

        public override bool IsAccessRequestReady => this.IsLogged;

        /// <summary>
        /// IsSupportedSinceVersion returns true while the server version is unknown, so
        /// version-gated features read as supported before login.
        /// </summary>
        public override bool IsAccessRequestSupported => this.IsSupportedSinceVersion("2021.1.8.0", true);

        public override bool IsAdvancedDataSource => true;

        public override bool IsDuplicateFolderRemovalSupported => true;

        /// <summary>
        /// No license expiration means not expired; otherwise the date is compared with local time.
        /// </summary>
        public override bool IsExpired => DataSourceInfo?.LicenseExpiration == null ? false : DataSourceInfo.LicenseExpiration < DateTime.Now;

        public override bool IsLimitedMode => this.ServerInfo.IsLimitedMode;

        [XmlIgnore]
        public override bool IsLogged
        {
            // In private vault mode the login state belongs to the parent data source: the getter
            // forwards to it and the setter ignores writes.
            get => PrivateVaultMode ? PrivateVaultParentDataSource.IsLogged : base.IsLogged;
            set
            {
                if (PrivateVaultMode)
                    return;

                base.IsLogged = value;

                // The keep-alive timer is started and stopped together with the login flag.
                timerKeepAlive.Enabled = value;
            }
        }

        public override bool IsPrivateVaultFavoritesSupported => this.IsSupportedSinceVersion("2020.3.0.0", true);

        public override bool IsPrivateVaultMigrationSupported => false;

        public bool IsProxyEnabled => ServerInfo != null ? ServerInfo.ProxyEnabled : false;

        public override bool IsServerBackupSupported => true;

        public bool IsTwoFactorServerOptional => ServerInfo != null && ServerInfo.TwoFactorUsageType == TwoFactorUsageType.Optional;

        public bool IsTwoFactorServerRequired => ServerInfo != null && ServerInfo.TwoFactorUsageType == TwoFactorUsageType.Required;

        /// <summary>
        /// Get indicator if the DS is logged on 
        /// </summary>
        [XmlIgnore]
        public bool LoggedOn => IsLogged;

        /// <summary>
        /// Get or set the login user name
        /// </summary>
        [XmlIgnore]
        public string LoggedUserName { get; private set; }

        [XmlIgnore]
        public Entities.RDMSLoginInfo LoginInfo { get; set; }

        public override bool MasterPasswordEnabled => this.IsSupportedSinceVersion("2020.2.2.0", true);

        /// <summary>
        /// Get or set the password for login
        /// </summary>
        [XmlIgnore]
        public string Password
        {
            // Only SafePassword is serialized. Password converts to and from it with
            // UnsafeEncryptionManager and Key(), and an empty value maps to an empty string both
            // ways.
            get => string.IsNullOrEmpty(SafePassword) ? string.Empty : UnsafeEncryptionManager.Deobfuscate(SafePassword, Key());
            set => SafePassword = string.IsNullOrEmpty(value) ? string.Empty : UnsafeEncryptionManager.Obfuscate(value, Key());
        }

        /// <summary>
        /// Indicate if popup license expiration
        /// </summary>
        public PopupLicenseExpirationType PopupLicenseExpiration { get; set; }

        public override PrivateVaultConnectionType PrivateVaultConnectionTypeDefaultValue => PrivateVaultConnectionType.ConnectionSpecific;

        public bool PromptForPassword
        {
            // Alias of the base AlwaysAskForPassword flag.
            get => AlwaysAskForPassword;
            set => AlwaysAskForPassword = value;
        }

        /// <summary>
        /// Get or set indicator if user should be asked for user information before login
        /// </summary>
        public bool PromptForUserName { get; set; }

        public RDMSAttachmentSubDataSource RDMSAttachment
        {
            // These casts hold because the Create*SubDataSource overrides below build the RDMS sub
            // data source types.
            get => (RDMSAttachmentSubDataSource)Attachment;
        }

        public RDMSLogSubDataSource RDMSLog
        {
            get => (RDMSLogSubDataSource)Log;
        }

        public RDMSSecuritySubDataSource RDMSSecurity
        {
            get => (RDMSSecuritySubDataSource)Security;
        }

        public string SafePassword { get; set; }

        /// <summary>
        /// Remote Desktop Manager Server url
        /// </summary>
        public string Server { get; set; }

        /// <summary>
        /// Get Web Server Info
        /// </summary>
        public WebServerInfo ServerInfo
        {
            // Resolves server info in this order: the cached value, the info returned with the
            // login, a failed sentinel when no server is configured, the offline engine's copy
            // when offline or going offline, and finally a server request. Only a non-failed
            // server answer is cached and copied to the offline engine. Failures are returned
            // uncached, so the next read tries again.
            get
            {
                if (cachedServerInfo != null)
                    return cachedServerInfo;

                if (LoginInfo?.ServerInfo != null)
                {
                    cachedServerInfo = LoginInfo.ServerInfo;
                    return cachedServerInfo;
                }

                if (string.IsNullOrEmpty(this.Server))
                    return failedWebServerInfo;

                if (IsOffline || OfflineManager.IsGoingOffline)
                {
                    return OfflineEngine.WebServerInfo ?? failedWebServerInfo;
                }

                WebServerInfo ret = null;
                try
                {
                    // If the request throws, the last info saved by the offline engine is
                    // returned. Without one, the exception is swallowed and the failed sentinel is
                    // returned.
                    ret = Client.GetServerInformation();
                }
                catch (Exception)
                {
                    // if we are resolving the server info and we do not have
                    // internet access we need to display the error message
                    if (OfflineEngine.WebServerInfo != null)
                        return OfflineEngine.WebServerInfo ?? failedWebServerInfo;
                }

                if (ret == null)
                    return failedWebServerInfo;

                if (ret.Failed)
                    return ret;

                cachedServerInfo = ret;
                OfflineEngine.WebServerInfo = ret;
                return cachedServerInfo;
            }
        }

        /// <summary>
        /// Null until a login reply arrives, which makes IsSupportedSinceVersion return its
        /// default.
        /// </summary>
        public string ServerVersion => LoginInfo?.ServerVersion;

        public override bool SupportDatabaseDiagnostic => true;
        public override bool SupportDataSourceInfoHtml => true;
        public override bool SupportDisablingDefaultTemplateEditing => this.IsSupportedSinceVersion("2020.2.0.0", true);
        public override bool SupportDocumentationTabVisibility => true;
        public override bool SupportDynamicRootCreation => false;
        public override bool SupportEntryExpiringNotification => true;
        public override bool SupportHandbookPageSummaries => true;

        /// <summary>
        /// Support shared sessions cache between user
        /// </summary>
        public override bool SupportIntelligentCaching => true;

        public override bool SupportLastUsageLogs => true;

        public override bool SupportLogOff => true;

        /// <summary>
        /// Support multidatasource search
        /// </summary>
        public override bool SupportMultiVaultSearch => true;

        public override bool SupportOfflineMode => true;

        public override bool SupportOverrideConnectionCredentialsWithPAM => this.IsSupportedSinceVersion("2020.2.9.0", true);

        public override bool SupportPAM => true;

        public override bool SupportPAMApproval => this.IsSupportedSinceVersion("2020.2.1.0", true);//Requires server 2020.2.1.0+

        public override bool SupportPingOnline => this.PingOnlineMethod != PingOnlineMethod.Disabled;

        public override bool SupportRecordingServer => ServerInfo.SupportsRecordingServer;

        [XmlIgnore]
        public override bool SupportRemoteCommandsThroughDataSource => IsProxyEnabled;

        public override bool SupportRemoteTRPRecording => ServerInfo.SupportsRemoteTRPRecording;

        public override bool SupportRoamingSettings => true;

        public override bool SupportsChildGroupRename => ServerInfo != null ? ServerInfo.SupportsChildGroupRename : false;

        public override bool SupportServerCacheReset => true;

        public override bool SupportTemplatePermissions => false;

        public override bool SupportTimeBasedAccess => true;

        public override bool SupportUserTimeBasedAccess => this.IsSupportedSinceVersion("2020.2.1.0", true);

        public override bool SupportValidateToken => true;

        public override bool SupportVirtualFolders => false;

        public override string SvgName => SvgNames.DPS;

        public bool TestLoginMode { get; set; }

        /// <summary>
        /// Get or set the web service connection timeout
        /// </summary>
        [DefaultValue(15)]
        public int Timeout
        {
            get => ClientWebApi.Timeout;
            set => ClientWebApi.Timeout = value;
        }

        /// <summary>
        /// Falls back to None if reading ServerInfo throws, so IsTwoFactorClientRequired and the
        /// dialog setup don't fail here.
        /// </summary>
        public TwoFactorUsageType TwoFactorUsageType
        {
            get
            {
                try
                {
                    return ServerInfo?.TwoFactorUsageType ?? TwoFactorUsageType.None;
                }
                catch
                {
                    return TwoFactorUsageType.None;
                }

            }
        }

        public override string TypeName => BusinessResources.DataSourceType_RDMS;

        /// <summary>
        /// Use Azure AD authentication mechanism
        /// </summary>
        public bool UseAzureADAuthentication { get; set; }

        /// <summary>
        /// Maps onto the client's UserCanceled flag, the same flag the login steps set and test.
        /// Cancellation is therefore shared with everything that uses that client.
        /// </summary>
        [XmlIgnore]
        public override bool UserCancelled
        {
            get => this.Client.UserCanceled;
            set => this.Client.UserCanceled = value;
        }

        /// <summary>
        /// Login Remote Desktop Manager User name
        /// </summary>
        public string UserName { get; set; }


        /// <summary>
        /// Use Windows mecanism for authentication
        /// </summary>
        public bool UseWindowsAuthentication { get; set; }
        /// <summary>
        /// In private vault mode the parent data source's client is used, so session, timeout and
        /// cancellation state are shared with the parent; otherwise this instance's own client is
        /// used.
        /// </summary>
        protected RDMSWebApiClient ClientWebApi
        {
            get
            {
                if (PrivateVaultMode)
                {
                    if (PrivateVaultParentDataSource is RDMSConnectionDataSource rdms)
                    {
                        return rdms.ClientWebApi;
                    }
                }

                return webApiClient;
            }
        }

        /// <summary>
        /// Multi-threaded loading is on unless disabled in options. It decides the stopwatch names
        /// and whether a batch result is accepted without a retry on this thread.
        /// </summary>
        private static bool RunMultiThreaded => !OptionManager.Options.DisableMultiThreadLoading;

        /// <summary>
        /// True when the server lists any alternate two-factor types.
        /// </summary>
        private bool UseAlternate2FA
        {
            get
            {
                if (ServerInfo == null)
                    return false;

                return !ArrayUtils.IsNullOrEmpty(ServerInfo.AvailableAlternateTwoFactorTypes);
            }
        }

        #endregion

        #region Methods

        public override void ApproveAccessRequest(Guid id, string message, string authorizedUsername, DateTime? expirationDate)
        {
            Client.ApproveAccessRequest(id, message, authorizedUsername, expirationDate);
        }

        /// <summary>
        /// Copies this data source's configuration onto dataSource, the target. Only a target of
        /// this type receives the extra fields; any other type gets just the base copy. The
        /// password goes through the Password property, so it is encoded again for the target.
        /// </summary>
        public override void Assign(BaseConnectionDataSource dataSource)
        {
            base.Assign(dataSource);

            var rdms = dataSource as RDMSConnectionDataSource;

            if (rdms == null)
                return;

            rdms.Password = Password;
            rdms.AlwaysAskForPassword = AlwaysAskForPassword;

            rdms.PromptForUserName = PromptForUserName;
            rdms.PromptForOfflineMode = PromptForOfflineMode;
            rdms.SessionCachingType = SessionCachingType;
            rdms.UserName = UserName;
            rdms.Server = Server;
            rdms.PopupLicenseExpiration = PopupLicenseExpiration;
            rdms.UseWindowsAuthentication = UseWindowsAuthentication;
            rdms.UseAzureADAuthentication = UseAzureADAuthentication;
            rdms.AzureInteractiveMode = this.AzureInteractiveMode;
            rdms.ClientCertificateThumbprint = this.ClientCertificateThumbprint;
            rdms.ClientCertificateAuthentication = this.ClientCertificateAuthentication;

            // Timeout also writes through to the target's client.
            rdms.Timeout = this.Timeout;
        }

        public override void BackupNow()
        {
            Client.BackupNow();
        }

        public override bool CanMigrateDataSource()
        {
            return true;
        }

        public bool CheckInPamCredential(Guid pamCredentialID)
        {
            return Client.CheckInPamCredential(pamCredentialID);
        }

        public PamCheckout CheckoutPamCredential(PamCheckout checkout)
        {
            return Client.CheckoutPamCredential(checkout);
        }

        public override void ClearCredentials()
        {
            base.ClearCredentials();

            // Clearing Password empties SafePassword through the property setter.
            Password = string.Empty;
            UserName = string.Empty;
        }

        public override void CreateAccessRequest(AccessRequestEntity accessRequest)
        {
            Client.SaveAccessRequest(accessRequest);
        }

        /// <summary>
        /// Builds a plain-text diagnostic report from the server's diagnostic API, or uses the base
        /// report when the server lacks that API.
        /// </summary>
        public override string CreateDataSourceAnalysis()
        {
            if (!ServerInfo.SupportsServerDiagnostics)
                return base.CreateDataSourceAnalysis();

            var serverDiagnostics = ClientWebApi.GetServerDiagnostic();

            StringBuilder builder = new StringBuilder();
            builder.AppendLine("Data source ID:   " + ConnectionManager.DataSource.ID.ToString());
            builder.AppendLine("Server name:      " + serverDiagnostics.ServerName);
            builder.AppendLine("Description:      " + serverDiagnostics.ServerDescription);
            builder.AppendLine("Server version:   " + serverDiagnostics.ServerVersion);
            builder.AppendLine("DB version:       " + serverDiagnostics.DBVersion);
            builder.AppendLine("Repository ID:    " + serverDiagnostics.CurrentRepositoryId);
            builder.AppendLine("Repository name:  " + serverDiagnostics.CurrentRepositoryName);
            builder.AppendLine("Data source type: " + ConnectionManager.DataSource.TypeName);
            builder.AppendLine("Data source size: " + serverDiagnostics.EntriesSize.FormatByteToString());
            builder.AppendLine("Data source settings size: " + serverDiagnostics.SettingsSize.FormatByteToString());
            builder.AppendLine("User specific settings size: " + serverDiagnostics.UserSpecificSettingsSize.FormatByteToString());
            builder.AppendLine("Connection protocol: " + serverDiagnostics.ConnectionProtocol);

            // Starts with whether full offline is allowed. The mode and engine type are appended
            // when full offline or connection caching is allowed.
            string offlineMode = OfflineManager.AllowOffline(OfflineMode.FullOffline).ToString();

            if (OfflineManager.AllowOffline(OfflineMode.FullOffline))
            {
                offlineMode += " (" + OfflineManager.OfflineMode.ToString() + " - " + OfflineManager.OfflineEngineType.ToString() + ")";
            }
            else if (OfflineManager.AllowOffline(OfflineMode.ConnectionCache))
            {
                offlineMode += " (" + OfflineManager.OfflineMode.ToString() + " - " + OfflineManager.OfflineEngineType.ToString() + ")";
            }

            builder.AppendLine("Offline:                      " + offlineMode);
            builder.AppendLine("Allow connection states:      " + serverDiagnostics.AllowConnectionStates.ToString());
            builder.AppendLine("Create read-only user:        " + serverDiagnostics.AutoCreateReadOnlyUser.ToString());
            builder.AppendLine("Only from this AD group:      " + serverDiagnostics.AutoCreateGroupFilter);
            builder.AppendLine(string.Empty);
            builder.AppendLine($@"Vaults:     {serverDiagnostics.RepositoryCount}");

            if (serverDiagnostics.Repositories == null)
            {
                builder.AppendLine();
                builder.AppendLine("Could not get vaults information. The server version is probably out of date.");
                builder.AppendLine();
            }
            else
            {
                builder.AppendLine($@"Total Entries:               {serverDiagnostics.Repositories?.Sum(r => r.EntryCount)}");
                builder.AppendLine($@"Total Items:                 {serverDiagnostics.Repositories?.Sum(r => r.ItemCount)}");
                builder.AppendLine();
                serverDiagnostics.Repositories?.ForEach(repo =>
                {
                    builder.AppendLine($@" {repo.RepositoryName} - {repo.RepositoryId}");
                    builder.AppendLine($@"  Entries/Items:   {repo.EntryCount,5}/{repo.ItemCount}");

                    builder.AppendLine($@"   Sessions:       {repo.SessionCount,5}");
                    builder.AppendLine($@"   Data entries:   {repo.DataEntryCount,5}");
                    builder.AppendLine($@"   Credentials:    {repo.CredentialCount,5}");
                    builder.AppendLine($@"   Sub connections:{repo.SubConnectionCount,5}");
                    builder.AppendLine($@"   Documents:      {repo.DocumentCount,5}");
                    builder.AppendLine($@"   Contacts:       {repo.ContactCount,5}");

                    // Example: 10 sessions, 2 data entries, 3 credentials, 4 sub connections, 1
                    // document and 0 contacts give a sub total of 20.
                    var subTotal = repo.SessionCount + repo.DataEntryCount + repo.CredentialCount + repo.SubConnectionCount + repo.DocumentCount + repo.ContactCount;
                    builder.AppendLine($@"   --> Sub total:  {subTotal,5}");
                    builder.AppendLine();

                    builder.AppendLine($@"   Session tools:  {repo.SessionToolCount,5}");
                    builder.AppendLine($@"   Folders:        {repo.GroupCount,5}");

                    // Sub connections count in the sub total but are taken out of the total, which
                    // adds session tools and folders. With 2 tools and 5 folders, the example
                    // above gives 20 + 2 + 5 - 4 = 23.
                    int total = subTotal + repo.SessionToolCount + repo.GroupCount - repo.SubConnectionCount;
                    builder.AppendLine($@"   --> Total:      {total,5}");
                    builder.AppendLine();

                    builder.AppendLine($@"   Virtual folders:{repo.VirtualFolderCount,5}");
                    builder.AppendLine($@"   Custom images:  {repo.CustomImageCount,5}");
                    builder.AppendLine($@"   RTF notes:      {repo.RTFNoteCount,5}");
                    builder.AppendLine();
                });
            }

            // The client version is shown as hex of the cached ConnectionCacheVersion bytes.
            builder.AppendLine($@"Connection client version:  0x{ConnectionManager.DataSource.ConnectionCacheVersion.ToHex()}");
            builder.AppendLine($@"Connection server version:  {serverDiagnostics.ConnectionServerVersion}");
            builder.AppendLine($@"Connection history version: {serverDiagnostics.ConnectionHistoryVersion}");

            return builder.ToString();
        }

        public override bool DeleteConnection(Connection connection)
        {
            return Client.DeleteConnection(connection);
        }

        public override bool DeleteDataSourceSettingHistory(int historyId)
        {
            return Client.DeleteDataSourceSettingHistory(historyId);
        }

        /// <summary>
        /// With the separate settings APIs, the template is deleted on the server and the settings
        /// are reloaded; otherwise the base implementation handles it.
        /// </summary>
        public override void DeletePasswordTemplate(PasswordConfiguration template)
        {
            if (!ServerInfo.SupportsSeparateDataSourceSettingsSavingAPIs)
            {
                base.DeletePasswordTemplate(template);
                return;
            }

            Client.DeletePasswordConfiguration(template);
            ConnectionManager.RefreshDataSourceSettings();
        }

        public override void DenyAccessRequest(Guid id, string message, string authorizedUserName)
        {
            Client.DenyAccessRequest(id, message, authorizedUserName);
        }

        public override void DisableDataSourcePassword()
        {
            base.DisableDataSourcePassword();

            // SafePassword is cleared directly and the prompt is forced, so the next login asks
            // for the password.
            SafePassword = string.Empty;
            AlwaysAskForPassword = true;
        }

        /// <summary>
        /// Stops and detaches the keep-alive timer and breaks the client's back-reference set in
        /// the constructor.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            DisposeKeepAliveTimer();

            ClientWebApi.DataSource = null;
        }

        public (byte[] zippedContent, string filename) DownloadRecording(Guid recordingID)
        {
            return Client.DownloadRecording(recordingID);
        }

        /// <summary>
        /// Remote commands go through the server only when its proxy is enabled; otherwise the base
        /// implementation runs them. ExecuteRemoteCommand below follows the same rule.
        /// </summary>
        public override void ExecuteBatchRemoteCommands(RemoteCommandBatchContext batch)
        {
            if (!SupportRemoteCommandsThroughDataSource)
            {
                base.ExecuteBatchRemoteCommands(batch);
                return;
            }

            RemoteCommandHelper.ExecuteBatchRemoteCommands(batch, Client.ExecuteBatchRemoteCommands);
        }

        public override T ExecuteRemoteCommand<T, U>(string commandName, ConnectionContext context, U parameter)
        {
            if (SupportRemoteCommandsThroughDataSource)
            {
                return RemoteCommandHelper.ExecuteRemoteCommand<T, U>(commandName, context, parameter, this.Client.ExecuteRemoteCommand);
            }

            return base.ExecuteRemoteCommand<T, U>(commandName, context, parameter);
        }

        public override AccessRequestEntity GetAccessRequest(Guid id)
        {
            return Client.GetAccessRequest(id);
        }

        public override AccessRequestEntity[] GetAccessRequests()
        {
            return Client.GetAccessRequests();
        }

        public PamCheckout[] GetActivePendingPamCheckouts()
        {
            // Returns an empty array instead of calling the server when the data source isn't
            // ready or is offline.
            if (!this.IsReady || this.IsOffline)
                return new PamCheckout[0];

            return Client.GetActivePendingPamCheckouts();
        }

        public override BackupJobEntity GetBackupJob()
        {
            return Client.GetBackupJob();
        }

        public override TwoFactorEntity GetBaseUserTwoFactorEntity(Guid userInfoId, TwoFactorAuthenticationType twoFactorAuthenticationType)
        {
            return Client.GetBaseUserTwoFactorEntity(userInfoId, twoFactorAuthenticationType);
        }

        /// <summary>
        /// Returns the cache ID matching the caching mode, or an empty string when the server
        /// returns no cache values.
        /// </summary>
        public override string GetConnectionCacheID()
        {
            var cacheValues = Client.GetCacheValues(Engine.RepositoryID);
            if (cacheValues == null)
                return string.Empty;

            return SessionCachingType == SessionCachingType.IntelligentCaching ?
                cacheValues.IntelligentCacheID :
                cacheValues.ConnectionCacheID;
        }

        /// <summary>
        /// Returns the connections staged by the last GetDataSourceSettings call, decrypted and
        /// deserialized. That call must come first; with nothing staged, the result is empty. The
        /// None repository yields a single synthetic root. In private vault mode, connections are
        /// fetched directly and the cache ID and version are updated from the reply.
        /// </summary>
        public override Connection[] GetConnections()
        {
            using (GetConnectionsStopwatch())
            {
                if (RepositoryID == RepositoryManager.NoneRepositoryID.ToString())
                    return new Connection[] { RootConnectionManager.CreateNoneRootConnection() };

                var connectionData = dataSourceSettingsConnectionData;

                if (PrivateVaultMode)
                {
                    var data = Client.GetData(ConnectionCacheID, ConnectionCacheVersion, RepositoryID);

                    if (data != null)
                    {
                        connectionData = data.Connections;
                        ConnectionCacheVersion = data.Version;
                        ConnectionCacheID = data.ConnectionCacheID;
                    }
                }

                var ret = ExtractConnectionFromConnectionInfo(connectionData);

                LogGetConnections(ret);

                return ret.ToArray();
            }
        }

        public override Connection[] GetConnectionsWithMultiVaultFilter(Guid[] repositoryIDs, MultiVaultSearchItemParameters searchParameters)
        {
            var ret = Client.GetConnectionsWithMultiVaultFilter(repositoryIDs, searchParameters);

            return ExtractConnectionFromConnectionInfo(ret).ToArray();
        }

        public override ConnectionType[] GetConnectionTypes(Guid[] repositoryIDs)
        {
            return Client.GetConnectionTypes(repositoryIDs);
        }

        public Models.DPS.CredentialEntryDetails GetCredentialEntryDetails(Guid connectionId)
        {
            return Client.GetCredentialEntryDetails(connectionId);
        }

        /// <summary>
        /// Returns the server's tree with a Parent link set on every node.
        /// </summary>
        public Models.DPS.EntrySummary GetCredentialTree(Guid repositoryId)
        {
            var ret = Client.GetCredentialsTree(repositoryId);
            InitializeCredentialTreeParents(ret);
            return ret;
        }

        /// <summary>
        /// A null job returns null, not an empty array.
        /// </summary>
        public override BackupLogEntity[] GetDatabaseBackupLogs(BackupJobEntity backupJobEntity)
        {
            if (backupJobEntity != null)
                return Client.GetDatabaseBackupLogs(backupJobEntity.ID.ToString());

            return null;
        }

        public override DataSourceSettingHistoryEntity[] GetDataSourceSettingHistories()
        {
            return Client.GetDataSourceSettingHistories();
        }

        public override string GetDataSourceSettingHistoryData(int historyID)
        {
            return Client.GetDataSourceSettingHistoryData(historyID);
        }

        /// <summary>
        /// Uses the current repository unless the user can't see it, in which case it falls back to
        /// the first accessible repository. IDs are compared as strings ignoring case. An empty
        /// list keeps the current ID.
        /// </summary>
        public override DataSourceSettings GetDataSourceSettings()
        {
            var repositoryID = RepositoryManager.RepositoryID;
            var repositories = Security?.GetRepositories(true);
            if (repositories != null && repositories.FirstOrDefault(repo => String.Equals(repo.ID.ToString(), repositoryID, StringComparison.CurrentCultureIgnoreCase)) == null && repositories.Length > 0)
                repositoryID = repositories.First().ID.ToString();

            return GetDataSourceSettings(repositoryID);
        }

        /// <summary>
        /// Fetches settings for one repository. When the reply includes connections, it stages them
        /// for GetConnections, updates the cache ID and version, and resolves Repository. Throws
        /// UserCancelConnectionException when the server has Windows authentication disabled or the
        /// user cancelled, and TryGoOfflineException when no settings come back.
        /// </summary>
        public DataSourceSettings GetDataSourceSettings(string repositoryID)
        {
            if (!ValidateUseWindowsAuthentication())
            {
                UIManager.ShowErrorMessage(MsgResources.WindowsAuthenticationIsDisabled);
                throw new UserCancelConnectionException();
            }

            // Cleared first, so a reply without connections leaves nothing stale for
            // GetConnections.
            dataSourceSettingsConnectionData = null;

            Business.Entities.DataSourceSettingsEntity ret = Client.GetData(ConnectionCacheID, ConnectionCacheVersion, repositoryID);

            if (Client.UserCanceled)
                throw new UserCancelConnectionException();

            if (ret == null)
                throw new TryGoOfflineException("Could not obtain data source settings. The server might not be responding.");

            // A reply without connections leaves the cache ID, version and repository unchanged.
            if (!ret.IncludeConnections)
            {
                return ToDataSourceSettings(ret);
            }

            // The stored cache ID depends on the caching mode, matching GetConnectionCacheID and
            // HasSecurityChanged.
            ConnectionCacheID = SessionCachingType == SessionCachingType.IntelligentCaching ? ret.IntelligentCacheID : ret.ConnectionCacheID;
            ConnectionCacheVersion = ret.Version;

            // When the server omits the repository object, the None repository stays None, a
            // missing or "nil" ID falls back to the default repository, and any other ID is looked
            // up through Security.
            if (ret.Repository == null)
            {
                if (RepositoryID == RepositoryManager.NoneRepositoryID.ToString())
                    Repository = RepositoryManager.GetNoneRepository();
                else if (string.IsNullOrEmpty(ret.RepositoryID) || ret.RepositoryID == "nil")
                {
                    RepositoryID = BusinessManager.RepositoryService.DefaultRepositoryIDString;
                    Repository = Security.GetRepository(RepositoryID);
                }
                else
                {
                    RepositoryID = ret.RepositoryID;
                    Repository = Security.GetRepository(RepositoryID);
                }
            }
            else
            {
                RepositoryID = ret.Repository.ID.ToString();
                Repository = ret.Repository;
            }

            // A cached reply means the server didn't resend the connections, so the last full list
            // is reused.
            if (ret.IsConnectionCached)
            {
                this.dataSourceSettingsConnectionData = connectionDataCache;
            }
            else
            {
                this.dataSourceSettingsConnectionData = ret.Connections;
                this.connectionDataCache = ret.Connections;
            }
            return ToDataSourceSettings(ret);
        }

        public override DataSourceSettings GetEditDataSourceSettings()
        {
            if (!ServerInfo.SupportsSeparateDataSourceSettingsSavingAPIs)
                return base.GetEditDataSourceSettings();

            return Client.GetEditDataSourceSettings();
        }

        public override string GetErrorMessageInformation()
        {
            return $"Server version: {ServerVersion}\r\nService type: WebApi\r\n";
        }

        public Daldevel.Server.ApiWrapper.Models.Pam.Dto.BrokeringTreeItem GetPamBrokeringTree()
        {
            return Client.GetPamBrokeringTree();
        }

        public PamCredentialForBrokering GetPamCredentialsForBrokeringById(string credentialPAMID)
        {
            return Client.GetPamCredentialsForBrokeringById(credentialPAMID);
        }

        public EntryNextAction GetPamNextAction(Guid connectionID)
        {
            return Client.GetPamNextAction(connectionID);
        }

        public System.Security.SecureString GetPamPassword(string credentialPAMID)
        {
            return Client.GetPamPassword(credentialPAMID);
        }

        /// <summary>
        /// Wraps the server's permission model so edits go through PermissionProvider and
        /// SavePermissions can send them back.
        /// </summary>
        public override IPermissionsProvider GetPermissionsProvider()
        {
            if (!ServerInfo.SupportsSeparateDataSourceSettingsSavingAPIs)
                return base.GetPermissionsProvider();

            return new PermissionProvider(Client.GetDataSourcePermissions());
        }

        /// <summary>
        /// When not logged on or offline, the user comes from the offline engine after offline
        /// security is loaded; otherwise it is the logged-in user. A null anywhere along the chain
        /// yields null.
        /// </summary>
        public override TwoFactorInfo GetResolvedTwoFactorInfo()
        {
            UserEntity user = null;

            if (!LoggedOn || OfflineManager.IsOffline)
            {
                OfflineManager.LoadSecurity(this);
                var engine = ConnectionManager.DataSource.OfflineEngine;

                if (engine != null)
                    user = engine.User;
            }
            else
            {
                user = SecurityManager.GetCurrentLoggedInUser();
            }

            return user?.UserAccount?.TwoFactorInfo;
        }

        public override byte[][] GetServerVersions()
        {
            return Client.GetServerVersions();
        }

        public override string GetUserRoamingSettings(UserRoamingSettingType settingType, string cacheId)
        {
            if (OfflineManager.IsOffline)
                return null;

            return Client.GetUserRoamingSettings(settingType, cacheId)?.Setting;
        }

        public bool GetWindowsAuthentication()
        {
            return UseWindowsAuthentication;
        }

        /// <summary>
        /// Reports whether the server's cache ID for the repository differs from the one held here,
        /// ignoring case. With no cache ID yet, it adopts the offline engine's ID and version, or
        /// returns true when there is no engine, its ID is empty or it has expired. Returns false
        /// when the server gives no cache values.
        /// </summary>
        public override bool HasSecurityChanged()
        {
            // CacheID
            if (string.IsNullOrEmpty(ConnectionCacheID))
            {
                if (OfflineEngine == null)
                    return true;

                if (OfflineEngine.CacheID == Guid.Empty)
                    return true;

                if (OfflineEngine.IsExpired)
                    return true;

                ConnectionCacheID = OfflineEngine.CacheID.ToString();
                ConnectionCacheVersion = OfflineEngine.Version;
            }

            var cacheValues = Client.GetCacheValues(Engine.RepositoryID);
            if (cacheValues == null)
                return false;


            // Kept for HasSessionChanged, which uses it instead of asking the server again.
            lastCurrentMaxVersion = cacheValues.Version;

            string cacheId = SessionCachingType == SessionCachingType.IntelligentCaching ?
                cacheValues.IntelligentCacheID :
                cacheValues.ConnectionCacheID;

            return !ConnectionCacheID.AreCaseInsensitiveEquals(cacheId);
        }

        /// <summary>
        /// Without caching, the base check is used. Otherwise it takes the version saved by the
        /// preceding HasSecurityChanged, or fetches the server's max session version, and
        /// VersionEqual decides.
        /// </summary>
        public override bool HasSessionChanged()
        {
            if (!CachingEnabled)
            {
                return base.HasSessionChanged();
            }

            var msgOut = lastCurrentMaxVersion ?? Client.GetMaxSessionVersion(Engine.RepositoryID);
            lastCurrentMaxVersion = null;

            return !VersionEqual(msgOut);
        }

        /// <summary>
        /// Compares with System.Version, so each part is numeric: "2020.2.10.0" counts as at least
        /// "2020.2.9.0", even though it sorts earlier as text. An unknown server version returns
        /// defaultValue.
        /// </summary>
        public bool IsSupportedSinceVersion(string version, bool defaultValue = true)
        {
            if (string.IsNullOrEmpty(ServerVersion))
                return defaultValue;

            return new Version(ServerVersion) >= new Version(version);
        }

        public override bool IsVPNTypeSupported(Business.VPNTypeDescriptors.VPNTypeDescriptor descriptor)
        {
            // The gateway VPN type depends on a server flag; every other type is accepted.
            if (descriptor is Business.VPNTypeDescriptors.DaldevelGatewayVPNTypeDescriptor)
            {
                return ServerInfo.DaldevelGatewayEnabled;
            }

            return true;
        }

        public override void LockAccessRequest(Guid id)
        {
            Client.LockAccessRequest(id);
        }

        public override void Login()
        {
            Login(true);
        }

        /// <summary>
        /// Login Action
        /// </summary>
        /// <param name="useCredentials">Indicate if credintial of the present data source should be used to login</param>
        public ServerLoginResult Login(bool useCredentials)
        {
            // Runs the login pipeline in order and returns the final result. The order is: Windows
            // authentication check, immediate success when already logged in, thread check, client
            // preparation, Azure AD name resolution, the credential step, the two-factor
            // requirement and validation steps, creation of the offline hash and a final
            // ProcessLoginResult. Each step reads the LoginInfo left by the one before.
            if (!ValidateUseWindowsAuthentication())
            {
                UIManager.ShowErrorMessage(MsgResources.WindowsAuthenticationIsDisabled);
                UserCancelled = true;
                return ServerLoginResult.Error;
            }

            if (IsLogged)
                return ServerLoginResult.Success;

            // Login can show dialogs, so threads that can't prompt are refused with a
            // cancellation.
            if (!Managers.ThreadManager.CanPromptFromCurrentThread)
                throw new UserCancelConnectionException("Login from current thread is not allowed.");

            Client.PrepareLogin();

            // A null result aborts the login. An empty one means Azure AD is not in use, and the
            // name is resolved below. Otherwise the returned name is used and the password stays
            // empty.
            var userName = ValidateUseOffice365Authentication(VariableManager.ExpandVariables(UserName), false, this.AzureInteractiveMode);
            if (userName == null)
                return ServerLoginResult.Error;

            string password = string.Empty;
            if (string.IsNullOrEmpty(userName))
            {
                userName = GetResolvedUserName();
                password = VariableManager.ExpandVariables(Password);

                // After an earlier accepted login, the cached name and password replace the
                // configured ones, so reconnecting doesn't prompt again.
                if (overridePromptFor)
                {
                    userName = LoggedUserName;
                    password = StringUtils.SecureStringToString(cachePassword);
                }
            }

            LoginUserNamePasswordStep(useCredentials, ref userName, ref password, true);

            Login2FARequirementsStep(userName, password, useCredentials);

            Login2FAStep(password, userName);

            // Saved for offline login; IsOfflineHashValid later checks against this hash.
            OfflineEngine.OfflineHash = CreateOfflineHash(password);
            OfflineEngine.OfflineUserName = GetResolvedUserName(true, true);

            // rememberPassword is the inverse of PromptForPassword. This call returns at once when
            // an earlier step already set IsLogged or UserCanceled.
            ProcessLoginResult(userName, password, !PromptForPassword);

            return LoginInfo.Result;
        }

        /// <summary>
        /// Decides whether the user's second factor is set up, running a configuration dialog when
        /// the server asks for one. If the login already succeeded and forceTwoFactor is false, it
        /// only rebuilds TwoFactorInfo when the provider type changed. Forbidden providers and
        /// configuration errors set Client.UserCanceled and record the result on LoginInfo.
        /// </summary>
        public void Login2FARequirementsStep(string userName, string password, bool useCredentials, bool forceTwoFactor = false)
        {
            if (Client.UserCanceled)
                return;

            // If not required on server no need to continue with authentication process
            if (!IsTwoFactorServerRequired && !IsTwoFactorServerOptional)
                return;

            if (LoginInfo.Result == ServerLoginResult.Success && !forceTwoFactor)
            {
                if (TwoFactorInfo != null && TwoFactorInfo.AuthenticationType != LoginInfo.TwoFactorEntity.TwoFactorAuthenticationType)
                    TwoFactorInfo = GetTwoFactorInfo(LoginInfo);

                return;
            }

            // Rebuilt from the server reply; IsUserTwoFactorConfigured reads it next.
            TwoFactorInfo = GetTwoFactorInfo(LoginInfo);

            switch (IsUserTwoFactorConfigured())
            {
                case ServerLoginResult.UserTwoFactorProviderForbiddenMail:
                    Client.UserCanceled = true;
                    LoginInfo.Result = ServerLoginResult.UserTwoFactorProviderForbiddenMail;
                    ProcessLoginResult(userName, password, useCredentials, false);
                    return;
                case ServerLoginResult.UserTwoFactorProviderForbiddenSms:
                    Client.UserCanceled = true;
                    LoginInfo.Result = ServerLoginResult.UserTwoFactorProviderForbiddenSms;
                    ProcessLoginResult(userName, password, useCredentials, false);
                    return;
                case ServerLoginResult.Error:
                    Client.UserCanceled = true;
                    LoginInfo.Result = ServerLoginResult.Error;
                    ProcessLoginResult(userName, password, useCredentials, false);
                    break;
            }
        }

        /// <summary>
        /// Validates the second factor. Returns true when nothing is needed or validation passes,
        /// and false on cancel, on a missing device or on failure. With throwExceptions false, the
        /// cancel and attempts-exhausted exceptions become false.
        /// </summary>
        public bool Login2FAStep(string password, string userName, bool throwExceptions = true, bool forceTwoFactor = false)
        {
            if (Client.UserCanceled)
                return false;

            // If not required and not needed to validate locally
            if (!IsTwoFactorServerRequired && !IsTwoFactorClientRequired())
                return true;

            if (LoginInfo.Result == ServerLoginResult.Success && !forceTwoFactor)
                return true;

            switch (TwoFactorInfo.AuthenticationType)
            {
                case TwoFactorAuthenticationType.Duo:
                    if (!ProcessTwoFactorDuoLogin(userName, password, TwoFactorInfo))
                    {
                        UIManager.ShowValidationMessage(MsgResources.YouMustSelectAValid2FADevice);
                        return false;
                    }

                    if (UserCancelled)
                    {
                        if (throwExceptions)
                            throw new UserCancelConnectionException();

                        return false;
                    }

                    return true;
                // This type is not validated in this method; it returns false.
                case TwoFactorAuthenticationType.AzureMFA:
                    return false;
                default:
                    {
                        if (Client.UserCanceled)
                            return false;

                        // Three tries: each wrong code decrements attempt, and reaching 0 ends the
                        // loop. Wrong codes at 3, 2 and 1 leave attempt at 0 and stop; a correct
                        // code on the second try makes Show2FA return true.
                        int attempt = 3;

                        while (!Show2FA(ref attempt, userName, password))
                        {
                            if (attempt == 0)
                            {
                                if (throwExceptions)
                                {
                                    throw new UserCancelConnectionException();
                                }
                                else
                                {
                                    return false;
                                }
                            }
                        }

                        break;
                    }
            }

            return true;
        }

        /// <summary>
        /// Ends the server session first. Then it clears the cached server info, the login flag
        /// (which stops the keep-alive timer), the web client, LoginInfo and the cached two-factor
        /// info. With resetCredentials false, session state and cached credentials are kept, so
        /// Login can reconnect without prompting.
        /// </summary>
        public override void Logoff(bool resetCredentials = true)
        {
            LogManager.LogDebug("RDMS Client Logoff", DebugLevel.Debug);
            Client.LogOff();

            cachedServerInfo = null;
            IsLogged = false;

            Client.ResetWebClient();
            this.LoginInfo = null;

            LogManager.LogDebug("RDMS Logoff - ResetWebClient", DebugLevel.Debug);

            ((RDMSSecuritySubDataSource)Security).ResetCachedUserTwoFactorInfo();

            if (!resetCredentials)
                return;

            DataSourceManager.RemoveSessionState(ID.ToString());

            DataSourceAuthenticationManager.Logoff(this);

            ResetCredentialCache();
        }

        public override void Migrate()
        {
            base.Migrate();

            // Migrated full-offline settings switch to the import variant of full offline.
            if (OfflineMode == OfflineMode.FullOffline)
                OfflineMode = OfflineMode.FullOfflineImport;
        }

        /// <summary>
        /// Decides whether differences from original require rebuilding the offline cache. The flag
        /// is set first and cleared only when every compared field matches; the first difference
        /// returns with it still set. A flag that is already dirty, or an original of another type,
        /// leaves things as they are.
        /// </summary>
        public override void OfflineCacheDirty(BaseConnectionDataSource original)
        {
            base.OfflineCacheDirty(original);

            if (IsOfflineCacheDirty)
                return;

            var o = original as RDMSConnectionDataSource;

            if (o == null)
                return;

            IsOfflineCacheDirty = true;

            if (o.PromptForPassword != PromptForPassword)
                return;

            if (o.PromptForUserName != PromptForUserName)
                return;

            // A true result from OriginalCompare counts as a difference here.
            if (OriginalCompare(o.SafePassword, SafePassword))
                return;

            if (OriginalCompare(o.Server, Server))
                return;

            if (OriginalCompare(o.UserName, UserName))
                return;

            if (o.UseWindowsAuthentication != UseWindowsAuthentication)
                return;

            IsOfflineCacheDirty = false;
        }
        
        /// <summary>
        /// No server means offline, and a disabled ping method reports online without checking.
        /// Exceptions are logged silently and report offline.
        /// </summary>
        public override bool PingOnline()
        {
            try
            {
                if (string.IsNullOrEmpty(this.Server))
                    return false;
                
                if(this.PingOnlineMethod == PingOnlineMethod.Disabled)
                    return true;

                return PingManager.IsUrlOnline(this.Server);
            }
            catch(Exception ex)
            {
                LogManager.LogSilentError(ex);
                return false;
            }
        }

        /// <summary>
        /// Runs a fresh login and a forced two-factor check with the current session state's
        /// credentials. It works on a clone, so this instance's LoginInfo and TwoFactorInfo stay
        /// untouched. It returns Login2FAStep's result instead of throwing.
        /// </summary>
        public override bool PromptForTwoFactorBeforeGoingOffline()
        {
            RDMSConnectionDataSource ds = (RDMSConnectionDataSource)Clone();

            var loginParam = new Business.Entities.LoginParameters
            {
                Version = ApplicationManager.Version,
                Client = ApplicationManager.Descriptor.ClientApplication.ToString(),
                Platform = ApplicationManager.Descriptor.ClientPlatform.ToString(),
                Password = DataSourceManager.CurrentSessionState.Password.FromSecureString(),
                RepositoryID = RepositoryID,
                PublicIPAddress = ds.Security.ForcePublicIPValidation() ? NetworkUtils.GetPublicIPAddress() : String.Empty,
                LocalMachineName = System.Environment.MachineName,
                LocalUserName = SecurityManager.CurrentWindowsUserName
            };


            ds.LoginInfo = ds.Client.Login(DataSourceManager.CurrentSessionState.UserName, loginParam);
            // Setting this result marks the factor as configured in GetTwoFactorInfo. With
            // forceTwoFactor true, both steps run even if the login itself succeeded.
            ds.LoginInfo.Result = ServerLoginResult.OfflineSettingsChanged;

            ds.Login2FARequirementsStep(DataSourceManager.CurrentSessionState.UserName, DataSourceManager.CurrentSessionState.Password.FromSecureString(), false, true);
            return ds.Login2FAStep(DataSourceManager.CurrentSessionState.Password.FromSecureString(), DataSourceManager.CurrentSessionState.UserName, false, true);
        }

        public override void RemoveDuplicateFolders()
        {
            // Each duplicate group found by the diagnostic analysis is deleted on the server as a
            // connection.
            DiagnosticManager.AnalyseDuplicateGroups().ForEach(x => Client.DeleteConnection(x));
        }

        public override void ResetConnectionCache()
        {
            base.ResetConnectionCache();
            cachedServerInfo = null;
        }

        /// <summary>
        /// Forgets the credentials cached by the last accepted login and stops Login from reusing
        /// them.
        /// </summary>
        public override void ResetCredentialCache()
        {
            LoggedUserName = null;
            cachePassword = null;
            overridePromptFor = false;
        }

        /// <summary>
        /// Both copies are cleared, because the ServerInfo getter would otherwise adopt
        /// LoginInfo.ServerInfo again.
        /// </summary>
        public override void ResetServerInfoCache()
        {
            this.cachedServerInfo = null;

            if (LoginInfo == null)
                return;

            LoginInfo.ServerInfo = null;
        }

        /// <summary>
        /// The user security context is refreshed from the server before the base cache reset.
        /// </summary>
        public override void RestUserCache()
        {
            RefreshUserSecurityContext();
            base.RestUserCache();
        }

        public override BaseResultEntity SaveBackupJob(BackupJobEntity backupJobEntity)
        {
            return Client.SaveBackupJob(backupJobEntity);
        }

        /// <summary>
        /// Returns null when the server gave no answer. A failed save shows the error but still
        /// returns the server's Exists flag.
        /// </summary>
        public override bool? SaveConnection(Connection connection)
        {
            using (DebugStopwatchManager.Create("RDMS.SaveConnection"))
            {
                var result = Client.SaveConnection(RDMSBusinessHelper.ToConnectionInfoEntity(this, connection, Engine.SecurityProvider));

                if (result == null)
                    return null;

                if (result.Result != SaveResult.Success)
                {
                    RDMOManager.ShowSaveResultError(result.Result, result.ErrorMessage);
                }

                return result.Exists;
            }
        }

        public override void SaveConnectionOverrides(string content)
        {
            // Overrides are saved under the current user's info ID, or under Guid.Empty when there
            // is none.
            ConnectionOverrideInfoEntity parameter = new ConnectionOverrideInfoEntity()
            {
                Data = content,
                ID = SecurityManager.UserInfoID.GetValueOrDefault()
            };

            Client.SaveConnectionOverride(parameter);
        }

        /// <summary>
        /// ConnectionsResult is replaced only on success, marking every connection as saved.
        /// </summary>
        public override bool SaveConnections(Connection[] connections)
        {
            var result = Client.SaveConnections(RDMSBusinessHelper.ToConnectionInfos(this, connections, Engine.SecurityProvider));

            if (result.Result != SaveResult.Success)
            {
                RDMOManager.ShowSaveResultError(result.Result, result.ErrorMessage);
            }
            else
            {
                ConnectionsResult = connections.Select(c => Tuple.Create(c, true)).ToList();
            }

            return result.Result == SaveResult.Success;
        }

        public override void SaveDataSourceSettings(DataSourceSettings dataSourceSettings)
        {
            Client.SaveDataSourceSettings(RDMSBusinessHelper.ToDataSourceSettingsEntity(dataSourceSettings));
        }

        /// <summary>
        /// For a new template, the server-assigned ID is written back onto passwordConfiguration,
        /// and the settings are reloaded afterwards.
        /// </summary>
        public override string SavePasswordTemplate(PasswordConfiguration passwordConfiguration, bool add)
        {
            if (!ServerInfo.SupportsSeparateDataSourceSettingsSavingAPIs)
                return base.SavePasswordTemplate(passwordConfiguration, add);

            if (add)
                passwordConfiguration.ID = Client.CreatePasswordTemplate(passwordConfiguration);
            else
                Client.UpdatePasswordConfiguration(passwordConfiguration);

            ConnectionManager.RefreshDataSourceSettings();
            return passwordConfiguration.ID;
        }

        public override void SavePermissions(IPermissionsProvider permissionsProvider)
        {
            if (!this.ServerInfo.SupportsSeparateDataSourceSettingsSavingAPIs)
            {
                base.SavePermissions(permissionsProvider);
                return;
            }

            // Permissions are converted into the server model before saving.
            var model = new DataSourcePermissionModel();
            model.FillFromPermissions(permissionsProvider.Permissions);
            Client.SavePermissions(model);
        }

        public override void SaveUserRoamingSettings(UserRoamingSettingType settingType, string cacheId, string data)
        {
            if (OfflineManager.IsOffline)
                return;

            var setting = new Daldevel.Server.Models.UserRoamingSettingModel { CacheID = cacheId, SettingType = settingType, Setting = data };
            Client.SaveUserRoamingSetting(setting);
        }

        /// <summary>
        /// Email providers get an email; every other type gets an SMS.
        /// </summary>
        public void SendValidationCode()
        {
            // We need to check what type of email has been locked in the ds.
            if (TwoFactorInfo.AuthenticationType == TwoFactorAuthenticationType.Email)
            {
                Client.SendValidationCodeEmail();
                return;
            }

            Client.SendValidationCodeSms();
        }

        public void SetCachePassword(string newPassword)
        {
            cachePassword = StringUtils.ToSecureString(newPassword);
        }

        /// <summary>
        /// Touches the server through the client inside a GoOfflineDisabler scope. Success means
        /// LoggedOn is true afterwards. A login exception yields the generic failure text; any
        /// other exception yields its own message.
        /// </summary>
        public bool TestConnection(out string message)
        {
            using (new GoOfflineDisabler())
            {
                try
                {
                    TestLoginMode = true;
                    Client.TouchProxy();

                    if (LoggedOn)
                    {
                        message = MsgResources.ConnectionSuccessful;
                        return true;
                    }

                    message = MsgResources.ConnectionFailed;
                    return false;
                }
                catch (RDMSLoginException)
                {
                    message = MsgResources.ConnectionFailed;
                    return false;
                }
                catch (Exception ex)
                {
                    message = ex.Message;
                    return false;
                }
            }
        }

        public override void UnlockAccessRequest(Guid id)
        {
            Client.UnlockAccessRequest(id);
        }

        /// <summary>
        /// IsTwoFactorChecked only ever becomes true here; a failed server-mode validation returns
        /// its previous value.
        /// </summary>
        public override bool UnlockTwoFactor(bool ignoreTwoFactorChecked = false)
        {
            if (TwoFactorManager.ValidateServerMode(TwoFactorInfo))
                IsTwoFactorChecked = true;

            return IsTwoFactorChecked;
        }

        public override void UpdateAccessRequestStatus(Guid id, AccessRequestStatus status)
        {
            Client.UpdateAccessRequestStatus(id, status);
        }

        /// <summary>
        /// Compares the plain strings from both secure strings, ordinal and case-sensitive.
        /// </summary>
        public bool ValidateOldPassword(System.Security.SecureString oldPassword)
        {
            return StringUtils.FromSecureString(oldPassword).Equals(StringUtils.FromSecureString(cachePassword));
        }

        public override bool ValidateToken()
        {
            return Client.ValidateToken();
        }

        /// <summary>
        /// Returns an empty string when Azure AD isn't in use; otherwise returns whatever the
        /// client's Azure login returns. Unless profiling at Error4, this thread's stopwatches are
        /// suspended during the sign-in and resumed in finally, so the sign-in time isn't counted.
        /// </summary>
        public string ValidateUseOffice365Authentication(string username, bool force = false, AzureInteractiveMode azureInteractiveMode = AzureInteractiveMode.Default)
        {
            DebugStopwatch stopWatch = null;
            bool shouldStopwatch = ProfileManager.IsProfilerLevel(ProfilerLevel.Error4);

            if (shouldStopwatch)
                stopWatch = DebugStopwatchManager.Create("Office 365 Authentication (UI)");
            else
                DebugStopwatchManager.Suspend(System.Threading.Thread.CurrentThread);

            try
            {
                if (GetAzureADAuthentication())
                {
                    AzureAuthManager.Initialize(ServerInfo, FileManager.LocalApplicationDirectory, force, azureInteractiveMode);

                    return ClientWebApi.LoginAzure(username);
                }
                else
                {
                    return string.Empty;
                }
            }
            finally
            {
                if (!shouldStopwatch)
                    DebugStopwatchManager.Resume(System.Threading.Thread.CurrentThread);

                stopWatch?.Dispose();
            }
        }

        #endregion

        #region Private Methods

        internal override Business.ISecurityProvider CreateDefaultPrivateVaultSecurityProvider(string defaultPassphrase)
        {
            return new NoSecurityProvider();
        }

        protected override AttachmentSubDataSource CreateAttachmentSubDataSource()
        {
            return new RDMSAttachmentSubDataSource();
        }

        protected override HandbookSubDataSource CreateHandbookSubDataSource()
        {
            return new RDMSHandbookSubDataSource();
        }

        protected override InformationSubDataSource CreateInformationSubDataSource()
        {
            return new RDMSInformationSubDataSource();
        }

        protected override LogSubDataSource CreateLogSubDataSource()
        {
            return new RDMSLogSubDataSource();
        }

        protected override SecuritySubDataSource CreateSecuritySubDataSource()
        {
            return new RDMSSecuritySubDataSource();
        }

        protected override StateSubDataSource CreateStateSubDataSource()
        {
            return new RDMSStateSubDataSource();
        }

        protected override TodoSubDataSource CreateTodoSubDataSource()
        {
            return new RDMSTodoSubDataSource();
        }

        protected override BaseResultEntity SaveLicense(DataSourceLicense[] licenses)
        {
            return Client.SaveLicenses(licenses);
        }

        private static DebugStopwatch DataSourceSettingsStopwatch()
        {
            return DebugStopwatchManager.Create("this.dataSourceSettingsConnectionData");
        }

        private static DebugStopwatch DecryptStopwatch(DebugStopwatch parent)
        {
            return MultiThreadedStopwatch("Decrypt", parent);
        }

        private static DebugStopwatch DeserializeStopwatch(DebugStopwatch parent)
        {
            return MultiThreadedStopwatch("LoadObjectFromString", parent);
        }

        /// <summary>
        /// Looks up the dismissal record keyed by the prefix, dbID and the expiration date
        /// formatted as yyyyMMdd. With allowEmpty, it returns null when none exists. Otherwise it
        /// removes every record for this dbID, including those for older dates, and adds a new
        /// empty one, so at most one record per data source remains.
        /// </summary>
        private static IgnoredSystemMessageInfo FindIgnoredSystemMessageInfo(string dbID, DateTime expirationDate, bool allowEmpty)
        {
            var key = POPUP_LICENSE_EXPIRATION + dbID + expirationDate.ToString("yyyyMMdd");

            IgnoredSystemMessageInfo r;

            foreach (var ignoredSystemMessageInfo in OptionManager.OptionExtension.IgnoredSystemMessageList.Where(ignoredSystemMessageInfo => ignoredSystemMessageInfo.DBID == key))
            {
                return ignoredSystemMessageInfo;
            }

            if (allowEmpty) return null;

            OptionManager.OptionExtension.IgnoredSystemMessageList.RemoveAll(x => x.DBID.StartsWith(POPUP_LICENSE_EXPIRATION + dbID));

            r = new IgnoredSystemMessageInfo(key);

            OptionManager.OptionExtension.IgnoredSystemMessageList.Add(r);
            return r;
        }

        private static DebugStopwatch ForeachStopwatch()
        {
            return DebugStopwatchManager.Create("ConnectionInfos.Foreach");
        }

        private static DebugStopwatch GetConnectionsStopwatch()
        {
            return DebugStopwatchManager.Create("RDMS.GetConnections");
        }

        /// <summary>
        /// Walks the whole tree recursively, setting each child's Parent.
        /// </summary>
        private static void InitializeCredentialTreeParents(Models.DPS.EntrySummary current)
        {
            foreach (var child in current.Children)
            {
                child.Parent = current;
                InitializeCredentialTreeParents(child);
            }
        }

        private static string Key()
        {
            return "{OBFUSCATION-KEY-PLACEHOLDER}";
        }

        /// <summary>
        /// Logs each connection the multi-threaded batch couldn't produce, at connection debug
        /// level. Empty Data means decryption failed; otherwise deserialization failed. At most 20
        /// characters of the payload are shown: a 35-character value logs its first 20 followed by
        /// "...". The time spent is charged to logStopwatch.
        /// </summary>
        private static void LogDecryptAndDesrializeConnections(Guid id, DatabaseConnectionInformation databaseConnectionInformation, DebugStopwatch logStopwatch)
        {
            logStopwatch.Run();

            if (RunMultiThreaded && Managers.OptionManager.Options.IsDebugLevel(DebugLevel.Connection) && databaseConnectionInformation.Connection == null)
            {
                var value = databaseConnectionInformation.Data;

                if (string.IsNullOrEmpty(value))
                {
                    value = databaseConnectionInformation.Value;

                    if (string.IsNullOrEmpty(value))
                    {
                        value = "<empty/>";
                    }
                }

                value = value.Length < 20 ? value : value.Substring(0, 20) + "...";

                LogManager.LogDebug($@"Connection [ID:{id}] did not multi-thread {(string.IsNullOrEmpty(databaseConnectionInformation.Data) ? "decrypt" : "deserialize")} [Data:{value}]",
                    DebugLevel.Connection);
            }

            logStopwatch.Pause();
        }

        /// <summary>
        /// Counts created and removed entries among the fetched connections for the debug log.
        /// </summary>
        private static void LogGetConnections(List<Connection> result)
        {
            LogManager.LogDebug(DebugStopwatchManager.IndentMessage("Fetched {0} sessions", result.Count(s => s.IntelligentCacheAction == IntelligentCacheAction.Create)),
               DebugLevel.Debug);
            LogManager.LogDebug(DebugStopwatchManager.IndentMessage("Fetched {0} removed sessions", result.Count(s => s.IntelligentCacheAction == IntelligentCacheAction.Remove)),
               DebugLevel.Debug);
        }

        private static DebugStopwatch LogStopwatch(DebugStopwatch parent)
        {
            return MultiThreadedStopwatch("Log", parent);
        }

        /// <summary>
        /// Created inactive; callers Run and Pause it around each step. The name records whether
        /// loading is multi-threaded.
        /// </summary>
        private static DebugStopwatch MultiThreadedStopwatch(string name, DebugStopwatch parent)
        {
            return DebugStopwatchManager.Create(name + (RunMultiThreaded ? " - multi-threaded" : string.Empty), parent, active: false);
        }

        /// <summary>
        /// Object keeps the wrapper so results can be mapped back after the batch call. A record
        /// without its own repository takes the engine's.
        /// </summary>
        private static DatabaseConnectionInformation ToDatabaseConnectionInformation(ConnectionInfoThread c, ConnectionEngine engine)
        {
            var ret = new DatabaseConnectionInformation();
            ret.ConnectionID = c.ConnectionInfo.ID;
            ret.RepositoryID = (c.ConnectionInfo.RepositoryID?.ToString() ?? engine.RepositoryID);
            ret.Value = c.ConnectionInfo.Data;
            ret.Object = c;
            ret.SecurityGroup = c.ConnectionInfo.SecurityGroup;
            ret.AttachmentCount = c.ConnectionInfo.AttachmentCount;
            ret.AttachmentPrivateCount = c.ConnectionInfo.AttachmentPrivateCount;
            ret.TodoOpenCount = c.ConnectionInfo.TodoOpenCount;
            ret.HandbookCount = c.ConnectionInfo.HandbookCount;
            ret.Engine = engine;
            return ret;
        }

        /// <summary>
        /// Deserializes the settings string, or returns defaults when the entity or string is
        /// missing or deserialization gives null. AllowVirtualGroups is always false, matching
        /// SupportVirtualFolders.
        /// </summary>
        private static DataSourceSettings ToDataSourceSettings(DataSourceSettingsEntity dataSourceSettings)
        {
            if (dataSourceSettings == null)
                return new DataSourceSettings();

            DataSourceSettings ret = null;

            if (!string.IsNullOrEmpty(dataSourceSettings.Settings))
                ret = SerializationManager.LoadObjectFromString<DataSourceSettings>(dataSourceSettings.Settings);

            if (ret == null)
                ret = new DataSourceSettings();

            ret.AllowVirtualGroups = false;
            return ret;
        }

        /// <summary>
        /// Create the offline password hash.
        /// </summary>
        /// <param name="password">The password.</param>
        /// <returns></returns>
        private string CreateOfflineHash(string password)
        {
            // With Windows authentication, the hash is of the current user's SID, matching the
            // check in IsOfflineHashValid. It falls back to the password when no SID is available.
            if (!GetWindowsAuthentication())
            {
                return UnsafeEncryptionManager.CreateHash(password);
            }

            WindowsIdentity wi = WindowsIdentity.GetCurrent();

            if (wi.User != null)
            {
                return UnsafeEncryptionManager.CreateHash(wi.User.Value);
            }

            return UnsafeEncryptionManager.CreateHash(password);
        }

        /// <summary>
        /// Converts the wrapped server records into connections in one batch, then walks the
        /// results. Removed entries with no data become stub connections built from metadata. Other
        /// entries are verified, retried on this thread if needed, given the server's ID, security
        /// group, flags and any non-empty name and group, and then added. Entries that still fail
        /// are left out.
        /// </summary>
        private void DecryptAndDesrializeConnections(IEnumerable<ConnectionInfoThread> connectionInfos, List<Connection> result)
        {
            using (var foreachStopWatch = ForeachStopwatch())
            using (var deserializeStopWatch = DeserializeStopwatch(foreachStopWatch))
            using (var decryptStopWatch = DecryptStopwatch(foreachStopWatch))
            using (var logStopwatch = LogStopwatch(foreachStopWatch))
            {
                ConnectionEngine engine = Engine;
                List<DatabaseConnectionInformation> databaseConnectionInformations =
                    connectionInfos.Select(c => ToDatabaseConnectionInformation(c, engine)).ToList();

                DatabaseConnectionInformation.DecryptAndDeserializeData(this, databaseConnectionInformations);

                foreach (DatabaseConnectionInformation databaseConnectionInformation in databaseConnectionInformations)
                {
                    ConnectionInfoThread connectionInfoThread = (ConnectionInfoThread)databaseConnectionInformation.Object;

                    connectionInfoThread.Connection = databaseConnectionInformation.Connection;

                    var connectionInfo = connectionInfoThread.ConnectionInfo;

                    // A removal carries no payload, so its metadata alone identifies it to the
                    // cache.
                    if (string.IsNullOrEmpty(databaseConnectionInformation.Data) &&
                        connectionInfo.IntelligentCacheAction ==
                        IntelligentCacheAction.Remove)
                    {
                        result.Add(new Connection() { ID = connectionInfo.ID, SecurityGroup = connectionInfo.SecurityGroup, Name = connectionInfo.MetaData.Name, Group = connectionInfo.MetaData.Group, ConnectionType = connectionInfo.MetaData.ConnectionType, IntelligentCacheAction = connectionInfo.IntelligentCacheAction, IsPrivate = connectionInfo.IsPrivate, RepositoryID = connectionInfo.RepositoryID?.ToString() ?? RepositoryManager.DefaultRepositoryIDString });
                    }
                    else
                    {
                        LogDecryptAndDesrializeConnections(connectionInfo.ID, databaseConnectionInformation, logStopwatch);

                        if (VerifyDecryptAndDesrializeConnections(connectionInfoThread, deserializeStopWatch, decryptStopWatch, logStopwatch))
                        {
                            var connection = connectionInfoThread.Connection;
                            if (connection != null)
                            {
                                connection.ID = connectionInfo.ID;
                                connection.SecurityGroup = connectionInfo.SecurityGroup;
                                if (!string.IsNullOrEmpty(connectionInfo.MetaData.Name))
                                    connection.Name = connectionInfo.MetaData.Name;
                                if (!string.IsNullOrEmpty(connectionInfo.MetaData.Group))
                                    connection.Group = connectionInfo.MetaData.Group;
                                connection.IntelligentCacheAction = connectionInfo.IntelligentCacheAction;
                                connection.IsPrivate = connectionInfo.IsPrivate;

                                result.Add(connection);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Performs one server login and maps transport failures to results. A SOAP fault becomes
        /// Error with its messages. A WebException becomes UnableToReachDPSServer when the offline
        /// manager agrees to go offline, and is rethrown otherwise. A given twoFactorInfo is sent
        /// serialized, and the user name has its variables expanded.
        /// </summary>
        private Business.Entities.RDMSLoginInfo DoLogin(string userName, string password, string twoFactorID = "", Business.TwoFactorInfo twoFactorInfo = null, CancellationToken? cancellationToken = null)
        {
            if (!ValidateUseWindowsAuthentication())
            {
                UIManager.ShowErrorMessage(MsgResources.WindowsAuthenticationIsDisabled);
                UserCancelled = true;
                return new Business.Entities.RDMSLoginInfo() { Result = ServerLoginResult.Error };
            }

            var loginParam = new Business.Entities.LoginParameters();
            loginParam.Version = ApplicationManager.Version;
            loginParam.Client = ApplicationManager.Descriptor.ClientApplication.ToString();
            loginParam.Platform = ApplicationManager.Descriptor.ClientPlatform.ToString();
            loginParam.Password = password;
            loginParam.TwoFactorID = twoFactorID;
            loginParam.RepositoryID = RepositoryID;
            loginParam.UseWindowsAuthentication = GetWindowsAuthentication();
            loginParam.UseAzureADAuthentication = GetAzureADAuthentication();
            loginParam.PublicIPAddress = Security.ForcePublicIPValidation() ? NetworkUtils.GetPublicIPAddress() : String.Empty;

            if (twoFactorInfo != null)
            {
                loginParam.Twofactor = SerializationManager.SaveObjectToString(twoFactorInfo);
            }

            userName = VariableManager.ExpandVariables(userName);

            try
            {
                ProfileManager.LogDebug("RDMS Login");
                return Client.Login(userName, loginParam, cancellationToken);
            }
            catch (SoapException soapEx)
            {
                LogManager.LogSilentError(soapEx);
                return new Business.Entities.RDMSLoginInfo() { Result = ServerLoginResult.Error, ErrorMessage = soapEx.GetAllMessages() };
            }
            catch (System.Net.WebException webEx)
            {
                if (OfflineManager.GoOfflineFromException())
                    return new Business.Entities.RDMSLoginInfo() { Result = ServerLoginResult.UnableToReachDPSServer, ErrorMessage = webEx.GetAllMessages() };
                throw;
            }
        }

        /// <summary>
        /// Only Result changes on the existing LoginInfo, which is created if missing, so fields
        /// such as SessionKey keep their previous values.
        /// </summary>
        private Business.Entities.RDMSLoginInfo DoOfflineLogin(string userName, string password, bool unlockMode = false)
        {
            if (LoginInfo == null)
                LoginInfo = new Business.Entities.RDMSLoginInfo();
            if (IsOfflineHashValid(userName, password, unlockMode))
            {
                LoginInfo.Result = ServerLoginResult.Success;
            }
            else
            {
                LoginInfo.Result = ServerLoginResult.InvalidUserNameOrPassword;
            }

            return LoginInfo;
        }

        private void EnsureServerIsSupported()
        {
            Version minimalSupportedServerVersion = new Version(4, 7);

            // verify if the current general it is compatible
            if (!string.IsNullOrEmpty(ServerVersion) && new Version(ServerVersion) >= minimalSupportedServerVersion)
                return;

            UIManager.ShowWarningMessage(string.Format(MsgResources.YourDaldevelServerXIsNoLongerSupportedTheMinimalSupportedVersionIsY, ServerVersion, minimalSupportedServerVersion));
        }

        /// <summary>
        /// Null input gives an empty list; the wrappers are cleared once the connections are built.
        /// </summary>
        private List<Connection> ExtractConnectionFromConnectionInfo(Entities.ConnectionInfoEntity[] connectionInfos)
        {
            List<ConnectionInfoThread> connectionInfoThreads;

            if (connectionInfos != null)
            {
                using (DataSourceSettingsStopwatch())
                {
                    connectionInfoThreads = connectionInfos.Select(c => new ConnectionInfoThread() { ConnectionInfo = c }).ToList();
                }
            }
            else
            {
                return new List<Connection>();
            }

            var ret = new List<Connection>();

            DecryptAndDesrializeConnections(connectionInfoThreads, ret);

            connectionInfoThreads.ForEach(c => c.Dispose());

            return ret;
        }

        /// <summary>
        /// Callback for the device dialog. It builds two-factor info with the chosen capability,
        /// device and passcode, then logs in with it. The user name is the configured name with
        /// variables expanded, or LoggedUserName when that is empty; the password is the cached
        /// one.
        /// </summary>
        private RDMSLoginInfo GetDuoAuthenticationChoice(DuoCapability capability, string deviceID, string passcode, CancellationToken? cancellationToken = null)
        {
            var info = new TwoFactorInfo();

            info.DuoSelectedCapability = capability;
            info.DuoSelectedDeviceID = deviceID;
            info.ValidationCode = passcode;

            var userName = String.IsNullOrEmpty(VariableManager.ExpandVariables(UserName))
                ? LoggedUserName
                : VariableManager.ExpandVariables(UserName);

            var password = RetrievePassword();

            return DoLogin(userName, password, passcode, info, cancellationToken);
        }

        /// <summary>
        /// Picks the name used for login. First the Windows account, when Windows authentication is
        /// on and the identity is authenticated. Then Azure AD, though GetAzureADUserName never
        /// supplies one. Then the last logged-in name when PromptForUserName is set. Finally the
        /// configured name, optionally with variables expanded.
        /// </summary>
        private string GetResolvedUserName(bool expandVariable = true, bool isOffline = false)
        {
            if (GetWindowsAuthentication())
            {
                var wi = WindowsIdentity.GetCurrent();

                if ((bool)wi?.IsAuthenticated)
                    return GetResolvedIdentityName(wi, isOffline);
            }

            if (GetAzureADAuthentication())
            {
                if (GetAzureADUserName(out var resolvedUserName))
                    return resolvedUserName;
            }

            if (PromptForUserName && !String.IsNullOrEmpty(LoggedUserName))
                return LoggedUserName;

            return expandVariable ?
                VariableManager.ExpandVariables(UserName)
                : UserName;
        }

        /// <summary>
        /// Builds TwoFactorInfo from a login reply. NeedUserTwoFactorConfiguration marks it
        /// preconfigured; NeedUserTwoFactorValidation, OfflineSettingsChanged and Success mark it
        /// configured. Email and SMS take the address or phone number and the secret from the
        /// server; other types use GetTwoFactorUserName.
        /// </summary>
        private Business.TwoFactorInfo GetTwoFactorInfo(Business.Entities.RDMSLoginInfo loginInfo)
        {
            if (loginInfo == null)
                return null;

            var twoFactorInfo = new Business.TwoFactorInfo();
            twoFactorInfo.AuthenticationType = loginInfo.TwoFactorEntity.TwoFactorAuthenticationType;
            twoFactorInfo.IsPreConfigured = loginInfo.Result == ServerLoginResult.NeedUserTwoFactorConfiguration;
            twoFactorInfo.IsConfigured = loginInfo.Result == ServerLoginResult.NeedUserTwoFactorValidation
                        || loginInfo.Result == ServerLoginResult.OfflineSettingsChanged
                        || loginInfo.Result == ServerLoginResult.Success;

            switch (twoFactorInfo.AuthenticationType)
            {
                case TwoFactorAuthenticationType.GoogleAuthenticator:
                    {
                        twoFactorInfo.AccountName = GetTwoFactorUserName();
                        twoFactorInfo.Key = LoginInfo.TwoFactorEntity.SecretKey;
                        break;
                    }
                case TwoFactorAuthenticationType.Email:
                    {
                        twoFactorInfo.AccountName = loginInfo.TwoFactorEntity.Email;
                        twoFactorInfo.Key = loginInfo.TwoFactorEntity.SecretKey;
                        break;
                    }
                case TwoFactorAuthenticationType.Sms:
                    {
                        twoFactorInfo.AccountName = loginInfo.TwoFactorEntity.Phone;
                        twoFactorInfo.Key = loginInfo.TwoFactorEntity.SecretKey;
                        break;
                    }
                default:
                    {
                        twoFactorInfo.AccountName = GetTwoFactorUserName();
                        break;
                    }
            }

            return twoFactorInfo;
        }

        /// <summary>
        /// Null before login. When server info is available, returns the name on the two-factor
        /// entity; otherwise the user's security name.
        /// </summary>
        private string GetTwoFactorUserName()
        {
            if (LoginInfo == null)
                return null;

            if (ServerInfo != null)
                return LoginInfo.TwoFactorEntity.UserName;

            return LoginInfo.User?.UserSecurity?.Name;
        }

        /// <summary>
        /// Check is the current offline has is valid
        /// </summary>
        /// <returns></returns>
        private bool IsOfflineHashValid(string userName, string password, bool unlockMode = false)
        {
            // Azure AD passes without a local check. Windows authentication checks the stored hash
            // against the identity's name and SID, as written by CreateOfflineHash. Unlock mode
            // asks for the password. Otherwise the given name and password are checked.
            if (this.UseAzureADAuthentication)
            {
                return true;
            }
            else if (UseWindowsAuthentication)
            {
                WindowsIdentity wi = WindowsIdentity.GetCurrent();

                if (wi.User != null)
                {
                    // check the hash offline value
                    return SecurityManager.IsOfflineHashValid(this, wi.Name, wi.User.Value);
                }
            }

            if (unlockMode)
                return RDMSSecurity.PromptOfflinePassword(userName, true);

            // check the hash offline value
            return SecurityManager.IsOfflineHashValid(this, userName, password);
        }

        /// <summary>
        /// The client needs a second factor never when the server's type is None, always when it is
        /// Required, and in the optional case only when the user's factor is configured or
        /// preconfigured.
        /// </summary>
        private bool IsTwoFactorClientRequired()
        {
            // verify if the two factor validation is disabled
            if (this.TwoFactorUsageType == TwoFactorUsageType.None)
                return false;

            // verify if the two factor validation is requiered
            if (TwoFactorUsageType == TwoFactorUsageType.Required)
                return true;

            if (TwoFactorInfo == null)
                return false;

            return TwoFactorInfo.IsPreConfigured || TwoFactorInfo.IsConfigured;
        }

        /// <summary>
        /// Ensures the user has a working second factor, possibly through a configuration dialog.
        /// Already configured, or no server info, is Success, and forbidden-provider results pass
        /// through. NeedUserTwoFactorConfiguration configures the type in TwoFactorInfo;
        /// NeedUserTwoFactorConfigurationSuccess uses the server default. An optional server
        /// accepts the outcome even after a failed or cancelled configuration.
        /// </summary>
        private ServerLoginResult IsUserTwoFactorConfigured()
        {
            if ((TwoFactorInfo.IsConfigured && (TwoFactorInfo.AuthenticationType != TwoFactorAuthenticationType.None)) ||
                ServerInfo == null)
                return ServerLoginResult.Success;

            if (LoginInfo.Result == ServerLoginResult.UserTwoFactorProviderForbiddenMail ||
                LoginInfo.Result == ServerLoginResult.UserTwoFactorProviderForbiddenSms)
                return LoginInfo.Result;

            var configured = false;

            var availableType = LoginInfo.Result == ServerLoginResult.NeedUserTwoFactorConfiguration
                ? TwoFactorInfo.AuthenticationType
                : ServerInfo.TwoFactorDefault;

            if (LoginInfo.Result == ServerLoginResult.NeedUserTwoFactorConfigurationSuccess || LoginInfo.Result == ServerLoginResult.NeedUserTwoFactorConfiguration)
            {
                if (!CheckConfigureTwoFactorSupported())
                    return ServerLoginResult.Error;

                switch (availableType)
                {
                    case TwoFactorAuthenticationType.GoogleAuthenticator:
                        configured = GoogleTwoFactorConfiguration();
                        break;
                    case TwoFactorAuthenticationType.Yubikey:
                        configured = this.YubiKeyConfiguration();
                        break;
                    case TwoFactorAuthenticationType.Email:
                        configured = this.EmailTwoFactorConfiguration();
                        break;
                    case TwoFactorAuthenticationType.Duo:
                        configured = this.DuoConfiguration();
                        break;
                    case TwoFactorAuthenticationType.SafeNet:
                        configured = this.SafeNetTwoFactorConfiguration();
                        break;
                    case TwoFactorAuthenticationType.AuthAnvil:
                        configured = this.AuthAnvilTwoFactorConfiguration();
                        break;
                    case TwoFactorAuthenticationType.Sms:
                        configured = this.SmsTwoFactorConfiguration();
                        break;
                    case TwoFactorAuthenticationType.AzureMFA:
                        configured = this.AzureMFATwoFactorConfiguration();
                        break;
                    case TwoFactorAuthenticationType.Radius:
                        configured = this.RadiusTwoFactorConfiguration();
                        break;
                    case TwoFactorAuthenticationType.Vasco:
                        configured = this.VascoTwoFactorConfiguration();
                        break;
                }
            }

            if (IsTwoFactorServerOptional)
                configured = true;

            if (!configured)
                return ServerLoginResult.Error;

            return ServerLoginResult.Success;
        }

        /// <summary>
        /// Shows a wait indicator around one login call and hides it in finally. Any exception
        /// becomes UnableToReachDPSServer with its messages, except an HTTP 401 reply. That one
        /// becomes InvalidUserNameOrPassword, so ProcessLoginResult shows the credentials error
        /// instead of going offline.
        /// </summary>
        private RDMSLoginInfo LoginResponseTreatment(string userName, Business.Entities.LoginParameters parameters)
        {
            if (!ValidateUseWindowsAuthentication())
            {
                UIManager.ShowErrorMessage(MsgResources.WindowsAuthenticationIsDisabled);
                UserCancelled = true;
                return new Business.Entities.RDMSLoginInfo() { Result = ServerLoginResult.Error };
            }

            UIManager.ShowWaitProgress(MsgResources.AuthenticationInProgress);
            try
            {
                return Client.Login(userName, parameters);
            }
            catch (Exception ex)
            {
                var info = new Business.Entities.RDMSLoginInfo() { Result = ServerLoginResult.UnableToReachDPSServer, ErrorMessage = ex.GetAllMessages() };

                if (ex is WebException webEx && webEx.Response is HttpWebResponse response && response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    info.Result = ServerLoginResult.InvalidUserNameOrPassword;
                }

                return info;
            }
            finally
            {
                WaitProgressManager.HideWaitProgress();
            }
        }

        /// <summary>
        /// Credential step of Login; the first matching path wins. Credentials from
        /// FindPowerShellCredentials come first. Then Windows authentication (offline hash, or a
        /// server login without a password) and Azure AD (a server login without a password). Saved
        /// credentials are used directly when both are present and either an earlier login was
        /// accepted or nothing prompts; otherwise the dialog opens. A reply without a session key
        /// passes fullLoggedin false.
        /// </summary>
        private void LoginUserNamePasswordStep(bool useCredentials, ref string userName, ref string password, bool canChangeUserName = true, bool unlockMode = false)
        {
            // The public IP is looked up once, and only when Security.ForcePublicIPValidation is
            // true.
            string publicIP = Security.ForcePublicIPValidation() ? NetworkUtils.GetPublicIPAddress() : String.Empty;

            var powerShellCredentials = DataSourceManager.FindPowerShellCredentials(ID.ToString());

            if (powerShellCredentials != null)
            {
                var loginParam = new Business.Entities.LoginParameters
                {
                    Version = ApplicationManager.Version,
                    Client = ApplicationManager.Descriptor.ClientApplication.ToString(),
                    Platform = ApplicationManager.Descriptor.ClientPlatform.ToString(),
                    Password = powerShellCredentials.Password.FromSecureString(),
                    RepositoryID = RepositoryID,
                    PublicIPAddress = publicIP
                };

                LoginInfo = LoginResponseTreatment(powerShellCredentials.UserName, loginParam);

                if (string.IsNullOrEmpty(LoginInfo.SessionKey))
                {
                    ProcessLoginResult(
                        powerShellCredentials.UserName,
                        powerShellCredentials.Password.FromSecureString(),
                        true,
                        false);
                    return;
                }

                ProcessLoginResult(
                    powerShellCredentials.UserName,
                    powerShellCredentials.Password.FromSecureString(),
                    true);
            }
            else
            {
                if (GetWindowsAuthentication())
                {
                    using (new WaitProgressHandler(MsgResources.ConnectingToRemoteDesktopManagerServer + "..."))
                    {
                        if (OfflineManager.IsOffline)
                        {
                            LoginInfo = DoOfflineLogin(OfflineEngine.OfflineUserName, null, unlockMode);

                            if (string.IsNullOrEmpty(LoginInfo.SessionKey))
                            {
                                ProcessLoginResult(userName, null, true, false);
                                return;
                            }

                            ProcessLoginResult(userName, null, useCredentials);
                            return;
                        }

                        var loginParam = new Business.Entities.LoginParameters();
                        loginParam.Version = ApplicationManager.Version;
                        loginParam.Client = ApplicationManager.Descriptor.ClientApplication.ToString();
                        loginParam.Platform = ApplicationManager.Descriptor.ClientPlatform.ToString();
                        loginParam.RepositoryID = RepositoryID;
                        loginParam.UseWindowsAuthentication = GetWindowsAuthentication();
                        loginParam.UseAzureADAuthentication = GetAzureADAuthentication();

                        loginParam.PublicIPAddress = publicIP;

                        LoginInfo = LoginResponseTreatment(userName, loginParam);

                        if (LoginInfo.User?.UserSecurity != null)
                        {
                            userName = LoginInfo.User.UserSecurity.Name;
                        }
                        else if (LoginInfo.TwoFactorEntity != null && ServerInfo != null) //if the user was disabled the userInfo is null but we need to be able to restore known user name.
                        {
                            userName = LoginInfo.TwoFactorEntity.UserName;
                        }

                        if (string.IsNullOrEmpty(LoginInfo.SessionKey))
                        {
                            ProcessLoginResult(userName, null, true, false);
                            return;
                        }

                        ProcessLoginResult(userName, null, true);
                    }
                }
                else
                {
                    if (GetAzureADAuthentication())
                    {
                        var loginParam = new Business.Entities.LoginParameters();
                        loginParam.Version = ApplicationManager.Version;
                        loginParam.Client = ApplicationManager.Descriptor.ClientApplication.ToString();
                        loginParam.Platform = ApplicationManager.Descriptor.ClientPlatform.ToString();
                        loginParam.RepositoryID = RepositoryID;
                        loginParam.UseWindowsAuthentication = GetWindowsAuthentication();
                        loginParam.UseAzureADAuthentication = GetAzureADAuthentication();

                        loginParam.PublicIPAddress = publicIP;

                        LoginInfo = LoginResponseTreatment(userName, loginParam);

                        if (LoginInfo.User?.UserSecurity != null)
                        {
                            userName = LoginInfo.User.UserSecurity.Name;
                        }
                        else if (LoginInfo.TwoFactorEntity != null && ServerInfo != null)//if the user was disabled the userInfo is null but we need to be able to restore known user name.
                        {
                            userName = LoginInfo.TwoFactorEntity.UserName;
                        }

                        if (string.IsNullOrEmpty(LoginInfo.SessionKey))
                        {
                            ProcessLoginResult(userName, null, true, false);
                            return;
                        }

                        ProcessLoginResult(userName, null, true);
                    }
                    else
                    {
                        if (useCredentials && !string.IsNullOrEmpty(userName) && !string.IsNullOrEmpty(password))
                        {
                            if (overridePromptFor || (!PromptForUserName && !AlwaysAskForPassword))
                            {
                                var loginParam = new Business.Entities.LoginParameters();
                                loginParam.Version = ApplicationManager.Version;
                                loginParam.Client = ApplicationManager.Descriptor.ClientApplication.ToString();
                                loginParam.Platform = ApplicationManager.Descriptor.ClientPlatform.ToString();
                                loginParam.Password = password;
                                loginParam.RepositoryID = RepositoryID;
                                loginParam.PublicIPAddress = publicIP;

                                LoginInfo = LoginResponseTreatment(userName, loginParam);

                                if (LoginInfo.User?.UserSecurity != null)
                                {
                                    userName = LoginInfo.User.UserSecurity.Name;
                                }
                                else if (LoginInfo.TwoFactorEntity != null && ServerInfo != null && !string.IsNullOrWhiteSpace(LoginInfo.TwoFactorEntity.UserName))
                                {
                                    userName = LoginInfo.TwoFactorEntity.UserName;
                                }

                                if (string.IsNullOrEmpty(LoginInfo.SessionKey))
                                {
                                    ProcessLoginResult(userName, password, true, false);
                                    return;
                                }

                                ProcessLoginResult(userName, password, true);

                                return;
                            }
                        }
                        // Also reached when the saved name or password is missing, or when
                        // prompting is configured.
                        ShowLogin(ref userName, ref password, canChangeUserName, useCredentials, publicIP, this.CanShowOffline, unlockMode);
                    }
                }
            }
        }

        /// <summary>
        /// Marks the data source not logged in, forgets the cached credentials and shows the
        /// message; callers then throw or return.
        /// </summary>
        private void ProcessInvalidLogin(Exception ex)
        {
            IsLogged = false;

            ResetCredentialCache();

            UIManager.ShowErrorMessage(ex.Message);
        }

        /// <summary>
        /// Interprets LoginInfo.Result. A missing LoginInfo counts as Success offline and Error
        /// online. Accepted results record the name and password, but only Success and
        /// CriticalLicenseExpired set IsLogged, and fullLoggedin false stops right after that.
        /// Refusals show a message and throw RDMSLoginException. The exceptions are forbidden
        /// two-factor and data source errors, which set the cancel flags and return, and an
        /// unreachable server, which throws TryGoOfflineException.
        /// </summary>
        private void ProcessLoginResult(string userName, string password, bool rememberPassword, bool fullLoggedin = true)
        {
            if (LoginInfo == null)
            {
                LoginInfo = new Business.Entities.RDMSLoginInfo(IsOffline ? ServerLoginResult.Success : ServerLoginResult.Error);
            }

            // if we did not login always ask for the password again
            if (Client.UserCanceled)
                return;

            if (IsLogged)
                return;

            switch (LoginInfo.Result)
            {
                case ServerLoginResult.Success:
                case ServerLoginResult.CriticalLicenseExpired:
                case ServerLoginResult.NeedUserTwoFactorValidation:
                case ServerLoginResult.NeedUserTwoFactorConfiguration:
                case ServerLoginResult.OfflineSettingsChanged:
                case ServerLoginResult.NeedUserTwoFactorConfigurationSuccess:

                    // Two-factor and offline-settings results still cache the credentials so later
                    // steps can log in again, but they leave IsLogged false.
                    IsLogged = LoginInfo.Result == ServerLoginResult.Success || LoginInfo.Result == ServerLoginResult.CriticalLicenseExpired;

                    LoggedUserName = userName;
                    SetCachePassword(password);

                    overridePromptFor = true;

                    if (rememberPassword)
                    {
                        // With AlwaysAskForPassword, the stored password is cleared instead of
                        // saved.
                        Password = AlwaysAskForPassword ? null : password;
                        OptionManager.SaveOptions(false); // The save can be initiated by the AM.
                    }

                    if (!fullLoggedin)
                    {
                        IsLogged = false;
                        return;
                    }

                    if (LoginInfo.Result == ServerLoginResult.CriticalLicenseExpired)
                    {
                        UIManager.ShowMessage(MsgResources.YourRemoteDesktopManagerServerSubscriptionIsExpiredYouAreInGracePeriod);
                    }
                    else
                    {
                        ShowPopupLicenseExpiration(LoginInfo.ServerExpiration, ID.ToString());
                    }

                    // Registers the session with the cached secure password; Logoff(true) removes
                    // it.
                    DataSourceManager.AddSessionState(new DataSourceSessionState(ID.ToString(), LoggedUserName, string.Empty, cachePassword));

                    // If the user doesn't complete the password change, the method returns with
                    // NeedToChangePasswordID still set and skips the server version check.
                    if (LoginInfo.NeedToChangePasswordID != Guid.Empty)
                    {
                        if (LoginInfo.User.UserSecurity.ServerUserType == ServerUserType.Internal)
                        {
                            if (!ChangePassword())
                            {
                                return;
                            }
                        }
                        else if (!ChangeRDMSPassword())
                        {
                            return;
                        }

                        LoginInfo.NeedToChangePasswordID = Guid.Empty;
                    }

                    EnsureServerIsSupported();

                    return;
                case ServerLoginResult.ExpiredSubscription:
                    {
                        var ex = new RDMSLoginException(String.IsNullOrWhiteSpace(LoginInfo.ErrorMessage) ? MsgResources.YourRemoteDesktopManagerServerSubscriptionIsExpired : LoginInfo.ErrorMessage);
                        ProcessInvalidLogin(ex);
                        UserCancelled = true;
                        throw ex;
                    }
                case ServerLoginResult.InvalidSubscriptionForDPS:
                    {
                        var ex = new RDMSLoginException(String.IsNullOrWhiteSpace(LoginInfo.ErrorMessage) ? MsgResources.TheCurrentDataSourceSubscriptionIsInvalid : LoginInfo.ErrorMessage);
                        ProcessInvalidLogin(ex);
                        UserCancelled = true;

                        throw ex;
                    }
                case ServerLoginResult.AccountDisabled:
                    {
                        var ex = new RDMSLoginException(String.IsNullOrWhiteSpace(LoginInfo.ErrorMessage) ? MsgResources.TheUserIsDisabled : LoginInfo.ErrorMessage);
                        ProcessInvalidLogin(ex);
                        UserCancelled = true;

                        throw ex;
                    }
                case ServerLoginResult.UserNotApproved:
                    {
                        var ex = new RDMSLoginException(String.IsNullOrWhiteSpace(LoginInfo.ErrorMessage) ? MsgResources.RDMSUserIsNotApproved : LoginInfo.ErrorMessage);
                        ProcessInvalidLogin(ex);
                        UserCancelled = true;

                        throw ex;
                    }
                case ServerLoginResult.UserLockedOut:
                    {
                        var ex = new RDMSLoginException(String.IsNullOrWhiteSpace(LoginInfo.ErrorMessage) ? MsgResources.TheUserIsLocked : LoginInfo.ErrorMessage);
                        ProcessInvalidLogin(ex);
                        UserCancelled = true;

                        throw ex;
                    }
                case ServerLoginResult.UserTwoFactorProviderForbiddenMail:
                    {
                        var ex = new RDMSLoginException(String.IsNullOrWhiteSpace(LoginInfo.ErrorMessage) ? MsgResources.RDMSTwoFactorYouCantConfigureEmail : LoginInfo.ErrorMessage);
                        ProcessInvalidLogin(ex);
                        UserCancelled = true;

                        throw ex;
                    }
                case ServerLoginResult.UserTwoFactorProviderForbiddenSms:
                    {
                        var ex = new RDMSLoginException(String.IsNullOrWhiteSpace(LoginInfo.ErrorMessage) ? MsgResources.RDMSTwoFactorYouCantConfigureSMS : LoginInfo.ErrorMessage);
                        ProcessInvalidLogin(ex);
                        UserCancelled = true;

                        throw ex;
                    }
                case ServerLoginResult.UserTwoFactorForbidden:
                    {
                        var ex = new RDMSLoginException(String.IsNullOrWhiteSpace(LoginInfo.ErrorMessage) ? MsgResources.RDMSTwoFactorActivatedNotAllowedClientSide : LoginInfo.ErrorMessage);
                        Client.UserCanceled = true;

                        ProcessInvalidLogin(ex);
                        UserCancelled = true;
                        return;
                    }
                case ServerLoginResult.UnableToReachDPSServer:
                    {
                        // offline
                        var error = MsgResources.DVLSNotResponding;

                        if (!String.IsNullOrEmpty(LoginInfo.ErrorMessage))
                        {
                            error += Environment.NewLine +
                                     Environment.NewLine +
                                     LoginInfo.ErrorMessage;
                        }

                        throw new TryGoOfflineException(error);
                    }
                case ServerLoginResult.DataSourceError:
                    {
                        var ex = new RDMSLoginException(String.IsNullOrWhiteSpace(LoginInfo.ErrorMessage) ? MsgResources.AccessToTheDataSourceRefusedPleaseContactYourAdministrator : LoginInfo.ErrorMessage);
                        Client.UserCanceled = true;

                        ProcessInvalidLogin(ex);
                        UserCancelled = true;
                        return;
                    }
                // Anything else, InvalidUserNameOrPassword included, is treated as bad
                // credentials. Unlike the other refusals, it doesn't set UserCancelled.
                default:
                    {
                        var ex = new RDMSLoginException(String.IsNullOrWhiteSpace(LoginInfo.ErrorMessage) ? MsgResources.InvalidUserNameOrPasswordPleaseVerifyYourCredentials : LoginInfo.ErrorMessage);
                        ProcessInvalidLogin(ex);
                        throw ex;
                    }
            }
        }

        /// <summary>
        /// Shows the failure message for the provider type; the Duo and AzureMFA types show nothing
        /// here.
        /// </summary>
        private void ProcessTwoFactorInvalidCode()
        {
            switch (TwoFactorInfo.AuthenticationType)
            {
                case TwoFactorAuthenticationType.GoogleAuthenticator:
                    UIManager.ShowErrorMessage(MsgResources.UnableToValidateYourGoogleAuthenticator);
                    break;
                case TwoFactorAuthenticationType.Yubikey:
                    UIManager.ShowErrorMessage(MsgResources.UnableToValidateYourYubikey);
                    break;
                case TwoFactorAuthenticationType.Email:
                    UIManager.ShowErrorMessage(MsgResources.UnableToValidateYourEmailCode);
                    break;
                case TwoFactorAuthenticationType.Sms:
                    UIManager.ShowErrorMessage(MsgResources.UnableToValidateYourSmsCode);
                    break;
                case TwoFactorAuthenticationType.SafeNet:
                    UIManager.ShowErrorMessage(MsgResources.UnableToValidateYourSafeNetCode);
                    break;
                case TwoFactorAuthenticationType.AuthAnvil:
                    UIManager.ShowErrorMessage(MsgResources.UnableToValidateYourAuthAnvilCode);
                    break;
                case TwoFactorAuthenticationType.Duo:
                    break;
                case TwoFactorAuthenticationType.Radius:
                    UIManager.ShowErrorMessage(MsgResources.UnableToValidateYourRadiusPassCode);
                    break;
                case TwoFactorAuthenticationType.AzureMFA:
                    break;
            }
        }

        /// <summary>
        /// Prefers the password cached by the last accepted login and falls back to the stored
        /// Password.
        /// </summary>
        private string RetrievePassword()
        {
            if (!string.IsNullOrEmpty(StringUtils.FromSecureString(cachePassword)))
                return StringUtils.FromSecureString(cachePassword);

            return Password;
        }

        /// <summary>
        /// Warns about license expiry on the server. Nothing is shown when the setting is Never,
        /// when a non-administrator is in OnlyAdministrator mode, or when more than 7 whole days
        /// remain: 3 days left shows, 8 doesn't. An expiry already passed gives negative days and
        /// still shows.
        /// </summary>
        private void ShowPopupLicenseExpiration(DateTime? expirationDate, string dbID)
        {
            if (PopupLicenseExpiration == PopupLicenseExpirationType.Never ||
                (PopupLicenseExpiration == PopupLicenseExpirationType.OnlyAdministrator && !SecurityManager.IsAdministrator))
                return;

            if (expirationDate == null)
                return;

            var ts = expirationDate.Value.Date - DateTime.Now.Date;

            if (ts.Days > 7)
                return;

            var ignoredSystemMessageInfo = FindIgnoredSystemMessageInfo(dbID, expirationDate.Value, true);

            // The same data source and date always give the same hash, so a stored match means
            // this warning was already dismissed for good.
            var hash = UnsafeEncryptionUtils.CreateSHAHash(dbID + expirationDate.Value.ToString("yyyMMdd"));

            if (ignoredSystemMessageInfo != null && ignoredSystemMessageInfo.Message == hash)
                return;

            if (!ShowWillExpireMessage(ts))
                return;

            // The record is written only when the user chose not to see the message again.
            ignoredSystemMessageInfo = FindIgnoredSystemMessageInfo(dbID, expirationDate.Value, false);
            ignoredSystemMessageInfo.Message = hash;
        }

        /// <summary>
        /// True when Windows authentication isn't used or the server enables it. When server info
        /// failed, it throws TryGoOfflineException with the failure's message.
        /// </summary>
        private bool ValidateUseWindowsAuthentication()
        {
            if (!UseWindowsAuthentication)
                return true;

            var result = ServerInfo;

            if (result.Failed)
                throw new TryGoOfflineException(result.Exception?.Message ?? MsgResources.UnableToReachServer, result.Exception);

            return result.WindowsAuthenticationEnabled;
        }

        /// <summary>
        /// Registers the provider for the logged-in name without any dialog; a failed save logs off
        /// with credentials reset.
        /// </summary>
        private bool VascoTwoFactorConfiguration()
        {
            var info = new Business.TwoFactorInfo()
            {
                AccountName = LoggedUserName,
                IsConfigured = true,
                AuthenticationType = TwoFactorAuthenticationType.Vasco,
            };

            if (this.Client.SaveTwoFactorInfo(info).Result == SaveResult.Success)
            {
                UIManager.ShowMessage(MsgResources.TwoFactorConfigurationSuccessed);
                return true;
            }

            UIManager.ShowMessage(MsgResources.UnableToSaveTwoFactor);
            Logoff(true);
            return false;
        }

        /// <summary>
        /// Accepts a connection already produced by the multi-threaded batch; otherwise decrypts
        /// and deserializes again on this thread. Returns false when either step yields nothing.
        /// Retry outcomes are logged only when the batch produced nothing and connection debug
        /// logging is on.
        /// </summary>
        private bool VerifyDecryptAndDesrializeConnections(ConnectionInfoThread connectionInfoThread, DebugStopwatch deserializeStopwatch, DebugStopwatch decryptStopwatch, DebugStopwatch logStopwatch)
        {
            if (RunMultiThreaded && connectionInfoThread.Connection != null)
                return true;

            var trying = connectionInfoThread.Connection == null && OptionManager.Options.IsDebugLevel(DebugLevel.Connection);

            var databaseConnectionInformation = ToDatabaseConnectionInformation(connectionInfoThread, Engine);

            decryptStopwatch.Run();

            databaseConnectionInformation.DecryptData(this, false);

            decryptStopwatch.Pause();

            if (trying)
            {
                logStopwatch.Run();
                LogManager.LogDebug(
                    $@"Decrypt trying again... {(string.IsNullOrEmpty(databaseConnectionInformation.Data) ? "failed" : "worked")}",
                    DebugLevel.Connection);
                logStopwatch.Pause();
            }

            if (string.IsNullOrEmpty(databaseConnectionInformation.Data))
                return false;

            deserializeStopwatch.Run();

            databaseConnectionInformation.DeserializeData(false);
            ((ConnectionInfoThread)databaseConnectionInformation.Object).Connection =
                databaseConnectionInformation.Connection;

            deserializeStopwatch.Pause();

            if (trying)
            {
                logStopwatch.Run();
                LogManager.LogDebug(
                    $@"Deserialize trying again... {(connectionInfoThread.Connection == null ? "failed" : "worked")}",
                    DebugLevel.Connection);
                logStopwatch.Pause();
            }

            if (connectionInfoThread.Connection == null)
                return false;

            return true;
        }

        #endregion

        #region Classes

        /// <summary>
        /// Pairs a server record with its deserialized connection while loading. Dispose is a plain
        /// method, since the class doesn't implement IDisposable; it drops both references and
        /// ExtractConnectionFromConnectionInfo calls it.
        /// </summary>
        private class ConnectionInfoThread
        {
            #region Properties

            public Connection Connection { get; set; }

            public Entities.ConnectionInfoEntity ConnectionInfo { get; set; }

            #endregion

            #region Methods

            public void Dispose()
            {
                this.ConnectionInfo = null;
                this.Connection = null;
            }

            #endregion
        }

        /// <summary>
        /// Adapts the server permission model to IPermissionsProvider. The Permissions getter
        /// builds a new array from the model on every read, and the setter replaces the model.
        /// </summary>
        private class PermissionProvider : IPermissionsProvider
        {
            private DataSourcePermissionModel Model { get; set; }

            public PermissionProvider(DataSourcePermissionModel model)
            {
                this.Model = model;
            }

            public DataSourcePermission[] Permissions
            {
                get => this.Model.ToArray();
                set
                {
                    this.Model = new DataSourcePermissionModel();
                    this.Model.FillFromPermissions(value);
                }
            }

            /// <summary>
            /// A right with no entry reads as Inherit with null roles.
            /// </summary>
            public PermissionDataSourceSecurityRoleInfo GetPermissions(SecurityRoleDataSourceRight right)
            {
                DataSourcePermission permission = Permissions.FirstOrDefault(p => p.Right == right);

                return new PermissionDataSourceSecurityRoleInfo(right)
                {
                    Override = permission?.Override ?? SecurityRoleOverride.Inherit,
                    Roles = permission?.Roles
                };
            }

            /// <summary>
            /// Null input is ignored, and Override with no roles is stored as Inherit. Entries for
            /// other rights are kept, any old entry for this right is dropped and the new one
            /// appended, then the model is rebuilt.
            /// </summary>
            public void SetPermissions(PermissionDataSourceSecurityRoleInfo roleInfo)
            {
                if (roleInfo == null)
                    return;

                if (roleInfo.Override == SecurityRoleOverride.Override && roleInfo.Roles.IsEmpty())
                {
                    roleInfo.Override = SecurityRoleOverride.Inherit;
                }

                var list = new System.Collections.Generic.List<DataSourcePermission>(Permissions.Where(p => p.Right != roleInfo.Right))
                {
                    roleInfo.ToPermission()
                };

                Permissions = list.ToArray();
            }
        }

        #endregion
    }
}
