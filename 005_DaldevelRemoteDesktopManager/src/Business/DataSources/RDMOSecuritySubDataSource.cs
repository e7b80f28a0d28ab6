/*
 * Serves user, group and permission operations for a parent that must be an
 * RDMOConnectionDataSource. Most operations forward to a DataSource.Client call wrapped in
 * DataSource.HandleWebException, and map SaveResult.OK to a success value. Capability flags are
 * either constants or depend on OfflineManager.IsOffline and the parent's cached LoginInfo. The
 * current user name comes from the "usr" claim of the client's bearer token. GetUser refills the
 * LoginInfo cache by logging in, and ResetUserCache clears it. The offline password check prompts
 * the user and compares hashes.
 */
using System;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    using static Daldevel.RemoteDesktopManager.Kernel.Kernel;
    public class RDMOSecuritySubDataSource : SecuritySubDataSource
    {
        /// <summary>
        /// Returns true without prompting unless the data source settings say Yes. Otherwise it
        /// gives the user up to three tries, and a cancel ends the check at once with false.
        /// </summary>
        public override bool ValidateOfflinePassword(Daldevel.RemoteDesktopManager.Business.SecurityInfo securityInfo)
        {
            if (this.DataSource.Engine.DataSourceSettings.PromptForOfflinePassword != PromptForOfflinePassword.Yes)
                return true;
            if (securityInfo == null)
                return false;
            // Two wrong passwords followed by a correct one return true on the third pass. Three
            // wrong passwords fall out of the loop and return false.
            for (int index = 0; index < 3; ++index)
            {
                IRDMOLoginResult loginResult = UIService.ShowRDMOLogin(securityInfo.OfflineUser, string.Empty, RDMOLoginMode.ValidateOfflinePassword);
                if (loginResult.Canceled)
                    return false;
                // Only the hash of the typed password is compared, by string equality, with the
                // stored OfflineHash.
                string hash = UnsafeEncryptionManager.CreateHash(loginResult.Password);
                if (securityInfo.OfflineHash == hash)
                    return true;
            }
            return false;
        }

        public override string ConnectionProtocol
        {
            get { return "HTTPS"; }
        }

        public override string CurrentLoggedUserName
        {
            get
            {
                if (OfflineManager.IsOffline)
                    return OfflineManager.CurrentOfflineEngine.OfflineUserName;

                // If the parent, the client or the credentials are missing, the chain yields null
                // and the name is empty.
                var accessToken = this.DataSource?.Client?.DaldevelLoginCredentials?.BearerToken;

                if (string.IsNullOrEmpty(accessToken))
                    return string.Empty;

                var jwtHandler = new JwtSecurityTokenHandler();

                var jwtInput = accessToken;
                // ReadJwtToken decodes the token to reach its claims and throws if the string is
                // not a well-formed JWT.
                var jwtToken = jwtHandler.ReadJwtToken(jwtInput);

                // First throws when the token has no "usr" claim.
                return jwtToken.Claims.First(claim => claim.Type == "usr").Value;
            }
        }
        /// <summary>
        /// Left out of XML serialization. IsSupported returns this flag, so the sub data source
        /// reports itself unsupported until the flag is set.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public bool DataSourceAllowSharing { get; set; }

        public override bool IsChangePasswordAllowed
        {
            get
            {
                if (OfflineManager.IsOffline)
                    return false;
                return true;
            }
        }

        public override bool IsConnectionUserOverrideSupported
        {
            get { return true; }
        }

        public override bool IsContentEncryptionSupported
        {
            get
            {
                return true;
            }
        }

        public override bool IsDatabaseAdministrator
        {
            get
            {
                // True only when parent, LoginInfo and UserInfo are all present and IsOwner is
                // true. A null anywhere gives false.
                return this.DataSource?.LoginInfo?.UserInfo?.IsOwner == true;
            }
        }

        public override bool IsDisableUserSupported
        {
            get { return true; }
        }

        public override bool IsMaximumUserReached
        {
            get
            {
                // Asks the server each time it is read. Nothing is cached.
                return DataSource.HandleWebException(() => DataSource.Client.IsMaximumUserReached().Data);
            }
        }

        public override bool IsOfflineTwoFactorSupported
        {
            get { return true; }
        }

        public override bool IsPrivateVaultSupported
        {
            get
            {
                switch (Parent.PrivateVaultConnectionType)
                {
                    case PrivateVaultConnectionType.Default:
                        return false;
                    case PrivateVaultConnectionType.Embedded:
                        return false;
                    case PrivateVaultConnectionType.URL:
                    case PrivateVaultConnectionType.LoginInfo:
                        // URL and LoginInfo vaults count as supported only once a private vault
                        // data source exists on the parent.
                        return DataSource.PrivateVaultDataSource != null;
                    case PrivateVaultConnectionType.LocalOverrideRemote:
                        // Needs the app to be online, a logged-in user and a non-empty private
                        // vault file name.
                        return !OfflineManager.IsOffline && DataSource.LoginInfo != null && !string.IsNullOrEmpty(DataSource.PrivateVaultFileName);
                    default:
                        return false;
                }
            }
        }

        public override bool IsSupported
        {
            get { return this.DataSourceAllowSharing; }
        }

        public override bool IsSystemAdministrator
        {
            get
            {
                // Uses the same owner rule as IsDatabaseAdministrator.
                return this.DataSource?.LoginInfo?.UserInfo?.IsOwner == true;
            }
        }

        public override bool IsUserEmailRequired
        {
            get { return false; }
        }

        public override bool IsUserTemplateSupported
        {
            get { return true; }
        }

        public override bool IsWindowsAuthenticationSupported
        {
            get { return false; }
        }

        protected RDMOConnectionDataSource DataSource
        {
            // The as cast gives null when the parent is some other type. ChangeSecurityProvider
            // checks for that null.
            get { return this.Parent as RDMOConnectionDataSource; }
        }

        /// <summary>
        /// Switches to a new provider by re-encoding every connection with it, then sending them
        /// together with the updated settings in a single server call.
        /// </summary>
        public override bool ChangeSecurityProvider(ISecurityProvider securityProvider, SecurityProviderConfigurationResult configurationResult)
        {
            var dataSource = this.DataSource;

            if (dataSource == null || configurationResult == null)
                return false;

            // Runs outside the try, so a failure while reading connections reaches the caller
            // instead of the error dialog.
            var connections = dataSource.GetConnections();

            try
            {
                // Falls back to fresh settings when the server has none stored.
                var dataSourceSettings = dataSource.GetDataSourceSettings() ?? new DataSourceSettings();

                // The provider is initialized first because ToConnectionInfos uses it to convert
                // the connections.
                securityProvider.Initialize(Parent, configurationResult);

                dataSourceSettings.SecurityProviderName = securityProvider.Name;
                dataSourceSettings.SecurityProviderSettings = configurationResult.Configuration;

                var connectionInfos = RDMOConnectionDataSource.ToConnectionInfos(Parent, connections, securityProvider);
                var result = dataSource.HandleWebException(() => dataSource.Client?.ChangeSecurityProvider(connectionInfos, RDMOConnectionDataSource.ToRDMODataSourceSettings(dataSourceSettings)));

                // A missing client gives a null result, which counts as failure.
                return result?.Result == SaveResult.OK;
            }
            catch (Exception e)
            {
                // Any exception is shown to the user in full text and reported as false.
                UIManager.ShowErrorMessage(e.ToString());
                return false;
            }
        }

        public override bool DeleteGroupInfo(Guid groupInfoId)
        {
            // True only when the server answers OK.
            return DataSource.HandleWebException(() => DataSource.Client.DeleteGroupInfo(groupInfoId).Result == SaveResult.OK);
        }

        public override bool DeleteUser(UserEntity user)
        {
            return DataSource.HandleWebException(() => DataSource.Client.DeleteUserInfo(user.UserSecurity.ID).Result == SaveResult.OK);
        }

        /// <summary>
        /// Starts true. After the first server call that throws, it stays false for the life of
        /// this object, and every later call uses the base implementation.
        /// </summary>
        private bool tryGetConnectionOverridesHash = true;

        public override string GetConnectionOverridesHash()
        {
            if (!tryGetConnectionOverridesHash)
            {
                return base.GetConnectionOverridesHash();
            }

            try
            {
                return DataSource.HandleWebException(() => DataSource.Client.GetConnectionOverridesHash());
            }
            catch
            {
                // Remembers the failure so the server is not asked again.
                tryGetConnectionOverridesHash = false;
                return base.GetConnectionOverridesHash();
            }
        }

        public override GroupInfoEntity[] GetGroupInfos(Guid userInfoId)
        {
            // A null response gives a null array, not an empty one.
            return DataSource.HandleWebException(() => DataSource.Client.GetGroupInfosByUserInfoId(userInfoId)?.Data);
        }

        public override GroupInfoEntity[] GetGroupInfos()
        {
            return DataSource.HandleWebException(() => DataSource.Client.GetGroupInfos()?.Data);
        }

        public override string GetPrivateConnections()
        {
            // Only a private data source of the online-drive type counts. Any other type, or no
            // private data source at all, gives an empty string.
            var privateDataSource = PrivateConnectionManager.GetPrivateDataSource(DataSource) as DaldevelOnlineDriveConnectionDataSource;

            if (privateDataSource == null)
                return string.Empty;

            return privateDataSource.GetXmlConnections();
        }

        /// <summary>
        /// Builds the user from the cached LoginInfo. When the cache is empty and a client exists,
        /// it logs in once to fill it.
        /// </summary>
        public override UserEntity GetUser()
        {
            if (this.DataSource.LoginInfo == null)
            {
                if (this.DataSource.Client == null)
                {
                    return null;
                }

                this.DataSource.DoLogin(true);
            }

            // The login may still leave LoginInfo empty, so it is checked again.
            if (this.DataSource.LoginInfo == null)
            {
                return null;
            }

            var userInfo = this.DataSource.LoginInfo.UserInfo;
            // Only the fields copied below come from the server. All other fields keep the
            // defaults set by UserEntity.Create.
            var userEntity = UserEntity.Create();

            userEntity.UserSecurity.ID = userInfo.ID;
            userEntity.UserSecurity.Name = userInfo.Name;
            userEntity.UserAccount.FullName = userInfo.FullName;
            userEntity.UserSecurity.CanAdd = userInfo.CanAdd;
            userEntity.UserSecurity.CanDelete = userInfo.CanDelete;
            userEntity.UserSecurity.CanEdit = userInfo.CanEdit;
            userEntity.UserSecurity.IsAdministrator = userInfo.IsAdministrator;
            userEntity.UserSecurity.CustomSecurity = userInfo.CustomSecurity;
            userEntity.UserSecurity.IsEnabled = userInfo.IsEnabled;
            userEntity.UserAccount.IsOwner = userInfo.IsOwner;
            userEntity.UserAccount.ConnectionOverrides = userInfo.ConnectionOverrides;
            userEntity.UserSecurity.HasAccessRDM = userInfo.HasAccessRDM;
            userEntity.UserSecurity.HasAccessWeb = userInfo.HasAccessWeb;
            userEntity.UserSecurity.HasAccessWebLogin = userInfo.HasAccessWebLogin;
            userEntity.UserSecurity.HasAccessLauncher = userInfo.HasAccessLauncher;

            return userEntity;
        }

        public override UserEntity GetUser(Guid userId)
        {
            return DataSource.HandleWebException(() => DataSource.Client.GetUser(userId)?.Data);
        }

        public override Guid[] GetUserGroupInfos(Guid userInfoID)
        {
            return DataSource.HandleWebException(() => DataSource.Client.GetUserGroupInfos(userInfoID)?.Data);
        }

        public override UserEntity[] GetUsers()
        {
            return DataSource.HandleWebException(() => DataSource.Client.GetUsers()?.Data);
        }

        public override void ResetUserCache()
        {
            // The next GetUser call will log in again to refill the cache.
            this.DataSource.LoginInfo = null;
        }

        public override SaveDataRowResult SaveGroupInfo(GroupInfoEntity groupInfo)
        {
            // Existence is checked locally before saving, and decides between Updated and Added
            // once the server answers OK.
            var editMode = GroupInfoManager.GroupInfoExists(groupInfo);
            var result = DataSource.HandleWebException(() => DataSource.Client.SaveGroupInfo(groupInfo.Name, RDMOBusinessHelper.ToRDMGroupInfo(groupInfo)));
            if (result.Result == SaveResult.OK)
            {
                if (editMode)
                {
                    return SaveDataRowResult.Updated;
                }
                else
                {
                    return SaveDataRowResult.Added;
                }
            }
            return SaveDataRowResult.Failed;
        }

        public override SaveDataRowResult SaveUser(UserEntity user, bool editMode, string password, SaveUserInfoCustomData customData, Guid[] userGroupInfos, SaveUserElement saveElement)
        {
            // A null list becomes empty, so user.Groups is always assigned.
            if (userGroupInfos == null)
                userGroupInfos = new Guid[0];

            // The group GUIDs are sent to the server as strings.
            user.Groups = userGroupInfos.Select(f => f.ToString()).ToArray();

            var result = DataSource.HandleWebException(() => DataSource.Client.SaveUser(user));
            if (result.Result == SaveResult.OK)
            {
                if (editMode)
                {
                    return SaveDataRowResult.Updated;
                }
                else
                {
                    return SaveDataRowResult.Added;
                }
            }
            // The failure message has the result, cast to string, appended to it.
            UIManager.ShowErrorMessage(MsgResources.UnableToSaveTheUser + (string)result);
            return SaveDataRowResult.Failed;
        }

        public override void SaveUserSettings()
        {
            // Sends the current user's settings value held by SecurityManager.CustomSecurity.
            DataSource.HandleWebException(() => DataSource.Client.SaveUserSettings(SecurityManager.CustomSecurity.UserSettingsValue));
        }

        public override void SetCachedUserOverrides(string value)
        {
            // Does nothing when no user is logged in. It updates only the local cache and makes no
            // server call.
            if (this.DataSource?.LoginInfo?.UserInfo == null)
                return;

            this.DataSource.LoginInfo.UserInfo.ConnectionOverrides = value;
        }

        public override Daldevel.RemoteDesktopManager.ServerUserType[] SupportedServerUserTypes()
        {
            return new ServerUserType[] { Daldevel.RemoteDesktopManager.ServerUserType.RemoteDesktopManagerOnline };
        }

        public override bool ValidateUserName(string userName, bool integratedSecurity, bool isNew)
        {
            // An empty name is rejected silently. A name that is not an email shows a message. The
            // integratedSecurity and isNew arguments are not used.
            if (string.IsNullOrEmpty(userName))
                return false;

            if (!ValidationHelper.IsValidEmail(userName))
            {
                UIManager.ShowErrorMessage(MsgResources.TheUserNameMustBeAValidEmail);
                return false;
            }

            return true;
        }
    }
}
