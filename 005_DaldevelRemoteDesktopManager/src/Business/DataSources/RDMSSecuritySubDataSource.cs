/*
 * Implements the security side of a server-backed connection data source. It answers capability
 * questions, manages users, roles, groups, repositories and two-factor data, changes passwords and
 * checks offline passwords. Nearly every operation goes through DataSource.Client, where
 * DataSource is the parent cast to RDMSConnectionDataSource. Where a ServerInfo flag shows that a
 * newer server API is missing, the base SecuritySubDataSource implementation is used instead.
 * Three pieces of per-instance state change behaviour between calls: a two-factor cache keyed by
 * user ID, a five-second cache of supported user types, and a flag that stops server requests for
 * the connection overrides hash after one failure. Offline checks compare a hash of the entered
 * password, and the user name, with values held by the offline engine.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Entities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;
using static Daldevel.RemoteDesktopManager.Managers.ErrorManager;
using Daldevel.Server.ApiWrapper.Models;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    using static Daldevel.RemoteDesktopManager.Kernel.Kernel;
    public class RDMSSecuritySubDataSource : SecuritySubDataSource
    {
        #region Properties

        public override bool IsLicensesSupported
        {
            get { return true; }
        }

        /// <summary>
        /// Shows the login dialog at most three times and returns true on the first attempt that
        /// passes the private ValidateOfflinePassword. Cancelling returns false at once, and three
        /// wrong attempts also return false. An empty user name returns false without showing any
        /// dialog.
        /// </summary>
        internal bool PromptOfflinePassword(string userName, bool unlockMode = false)
        {
            if (string.IsNullOrEmpty(userName) == true) { return false; }

            var count = 3;
            for (var i = 0; i < count; i++)
            {
                var login = UIService.ShowRDMSLogin(userName, string.Empty, false, true, false, unlockMode);
                if (login.Canceled == true) { return false; }
                if (ValidateOfflinePassword(login.Password, login.UserName) == true) { return true; }
            }

            return false;
        }

        public override string ConnectionProtocol
        {
            get
            {
                var isUri = Uri.TryCreate(this.DataSource.Server, UriKind.Absolute, out var uriResult);
                return uriResult?.Scheme.ToUpper() ?? String.Empty;
            }
        }

        /// <summary>
        /// Gets the current logged user name.
        /// In private vault mode, the parent data source's user name is used first.
        /// </summary>
        public override string CurrentLoggedUserName
        {
            get
            {
                // The parent is used only when it exists and supports security; otherwise the name
                // comes from this data source's own login.
                if (DataSource.PrivateVaultMode && DataSource.PrivateVaultParentDataSource != null && DataSource.PrivateVaultParentDataSource.IsSecuritySupported)
                {
                    return DataSource.PrivateVaultParentDataSource.Security.CurrentLoggedUserName;
                }


                return DataSource.LoggedUserName;
            }
        }

        /// <summary>
        /// Determines if Active Directory roles are supported by the server.
        /// </summary>
        public override bool IsActiveDirectoryRoleSupported => DataSource?.ServerInfo != null && !string.IsNullOrEmpty(DataSource.ServerInfo.DomainName);

        /// <summary>
        /// Determines if a user can change an other password.
        /// </summary>
        public override bool IsAdministratorChangePasswordAllowed
        {
            get
            {
                // SupportedServerUserTypes may call the server, though no more than once every
                // five seconds because of its cache.
                var types = this.SupportedServerUserTypes();
                return types.Contains(ServerUserType.Local) || types.Contains(ServerUserType.Machine);
            }
        }

        public override bool IsAllowShortcutSupported
        {
            get { return true; }
        }

        public override bool IsChangePasswordAllowed
        {
            get
            {
                // Offline mode and the global SecurityManager switch take priority over any check
                // on the user.
                if (OfflineManager.IsOffline == true) { return false; }
                if (SecurityManager.IsChangePasswordAllowed == false) { return false; }

                // GetUser may touch the server proxy when no login info exists yet, and a null
                // result here means no change is allowed.
                var user = GetUser();
                if (user == null) { return false; }

                // Only a Local user whose name lowercases to "sa" is refused. A Local user named
                // "SA" gives false, while a Machine user named "sa" gives true.
                return user.UserSecurity.ServerUserType != ServerUserType.Local || !(user.UserSecurity.Name.ToLower() == "sa");
            }
        }

        public override bool IsConnectionUserOverrideSupported
        {
            get { return true; }
        }

        public override bool IsContentEncryptionSupported
        {
            get { return true; }
        }

        public override bool IsCreateDatabaseLoginSupported
        {
            get
            {
                return true;
            }
        }

        public override bool IsCustomRoleSupported
        {
            get { return true; }
        }

        public override bool IsCustomUserPasswordPolicySupported
        {
            get { return true; }
        }

        public override bool IsDatabaseAdministrator
        {
            get
            {
                // Offline mode always reports false, whatever the cached login user says.
                if (OfflineManager.IsOffline == true) { return false; }
                var user = GetUser();
                if (user == null) { return false; }

                // Ownership of the logged user account is the only criterion;
                // IsSystemAdministrator below uses the same rule.
                return user.UserAccount.IsOwner == true;
            }
        }

        public override bool IsDefaultTagsSupported
        {
            get { return true; }
        }

        public override bool IsDisableUserSupported
        {
            get { return true; }
        }

        public override bool IsEditMyAccountInfoSupported
        {
            get { return true; }
        }

        public override bool IsForcePublicIPValidationSupported
        {
            get { return true; }
        }

        public override bool IsGetRepositoryNameSupported
        {
            get { return true; }
        }

        public override bool IsHasAccessSupported
        {
            get { return true; }
        }

        public override bool IsInstalledAddOnsSupported
        {
            get { return true; }
        }

        public override bool IsLoginEmailSupported
        {
            // Reads ServerInfo without a null check, so this requires server info to have been
            // loaded.
            get { return this.DataSource.ServerInfo.LoginEmailEnabled; }
        }

        public override bool IsPromptRefreshAllVaultsOnStartupSupported
        {
            get
            {
                return true;
            }
        }

        public override bool IsOfflinePasswordValidationSupported
        {
            get { return true; }
        }

        public override bool IsOfflineTwoFactorSupported
        {
            get { return false; }
        }

        public override bool IsPasswordPwnedUsageRequiredSupported
        {
            get
            {
                return true;
            }
        }

        public override bool IsPrivateVaultDatabaseSupported
        {
            // Private vaults are reported as available either offline or once a login has produced
            // LoginInfo.
            get { return OfflineManager.IsOffline || DataSource.LoginInfo != null; }
        }

        public override bool IsRepositoryNotificationSupported
        {
            get
            {
                return true;
            }
        }

        public override bool IsRepositorySupported
        {
            get { return true; }
        }

        public override bool IsRepositorySwitchSupported
        {
            get { return true; }
        }

        public override bool IsSecurityHistorySupported
        {
            get
            {
                return true;
            }
        }

        public override bool IsSupported
        {
            get { return true; }
        }

        public override bool IsSystemAdministrator
        {
            get
            {
                if (OfflineManager.IsOffline == true) { return false; }
                var user = GetUser();
                if (user == null) { return false; }

                return user.UserAccount.IsOwner == true;
            }
        }

        public override bool IsTransferRepositorySupported
        {
            get { return true; }
        }

        public override bool IsTwoFactorServerSideSupported
        {
            get { return true; }
        }

        public override bool IsTwoFactorSupported
        {
            get { return true; }
        }

        public override bool IsUnlockUsersSupported
        {
            get
            {
                return true;
            }
        }

        public override bool IsUserAccountSupported
        {
            // Kept equal to IsUserProfileSupported, so both flags always agree.
            get { return IsUserProfileSupported; }
        }

        public override bool IsUserEmailInviteSupported
        {
            get
            {
                return true;
            }
        }

        public override bool IsUserGroupsURLSupported
        {
            get
            {
                // When this is true, GetWebUIUrl links the Roles page to "user-groups" rather than
                // "roles".
                return this.DataSource.IsSupportedSinceVersion("2020.3.5.0", true);
            }
        }
        /// <summary>
        /// Like IsLoginEmailSupported, this requires ServerInfo to be non-null.
        /// </summary>
        public override bool IsUserLicenceTypeModeSupported => this.DataSource.ServerInfo.SupportsUserLicenceTypeMode;

        public override bool IsUserMustChangePasswordAtNextLogonSupported
        {
            get { return true; }
        }

        public override bool IsUserProfileJobTitleSupported
        {
            get
            {
                return true;
            }
        }

        public override bool IsUserProfileSupported
        {
            get { return true; }
        }

        public override bool IsUserRenameSupported
        {
            get
            {
                return true;
            }
        }

        public override bool IsUserRoleSupported
        {
            get { return true; }
        }

        public override bool IsUserTemplateSupported
        {
            get { return true; }
        }

        public override bool IsWindowsAuthenticationSupported
        {
            get { return true; }
        }

        public override string OfflinePasswordValidationWarning
        {
            get { return UIResources.lblPromptForCredentialsOfflineWarningDPS; }
        }

        protected RDMSConnectionDataSource DataSource
        {
            // The `as` cast yields null when the parent is another data source type. Members that
            // dereference DataSource without a check require the parent to be an
            // RDMSConnectionDataSource.
            get { return Parent as RDMSConnectionDataSource; }
        }
        #endregion
        #region Methods

        /// <summary>
        /// Returns <c>true</c> if user name is valid.
        /// Some special validation is done in the RDMS version for personnal account.
        /// </summary>
        public static bool Validate(string userName, bool integratedSecurity, bool isNew)
        {
            // If username is nothing, then it is not valid.
            if (string.IsNullOrEmpty(userName) == true) { return false; }

            // If integrated security is false and the user contains any forbidden character, then it is not valid.
            if (integratedSecurity == false && userName.Contains("\\") && isNew)
            {
                // Showing the message here is a side effect of validation, so callers do not need
                // to report this failure themselves.
                UIManager.ShowErrorMessage(MsgResources.TheUserNameIsInvalidUseTheWindowsAuthentication);
                // The backslash rule applies only to new users without integrated security;
                // existing users with a backslash still pass.
                return false; //Active Directory backslash is forbidden for personal user
            }

            return true;
        }

        public bool ChangePassword(Guid changePasswordID, string newPassword)
        {
            // Offline mode returns false before any server call, so nothing is changed locally
            // either.
            if (OfflineManager.IsOffline == true)
            {
                return false;
            }
            // The change is identified by the changePasswordID request, so no old password is
            // checked in this overload.
            var changePasswordResult = DataSource.Client.ChangePassword(changePasswordID, newPassword);

            // Local credentials are touched only after the server reports success, which keeps
            // them from differing from the server on failure.
            if (changePasswordResult.Result != SaveResult.Success) { return false; }

            // The body runs once for each registered data source whose ID equals the parent's, and
            // each match updates the parent.
            foreach (var d in DataSourceManager.DataSources)
            {
                if (d.ID != this.Parent.ID)
                {
                    continue;
                }

                if (this.Parent is RDMSConnectionDataSource source)
                {
                    // The cached password is always refreshed; the stored Password is replaced
                    // only when the source does not prompt for one each time.
                    source.SetCachePassword(newPassword);

                    if (!source.PromptForPassword)
                    {
                        source.Password = newPassword;
                    }
                }
            }

            return true;
        }

        public override bool ChangePassword(UserEntity userEntity, System.Security.SecureString oldPassword, System.Security.SecureString newPassword, out string message)
        {
            message = null;
            if (OfflineManager.IsOffline == true)
            {
                return false;
            }

            // The old password is checked locally through the data source before the server is
            // asked, and a missing data source fails as well.
            if (DataSource == null || DataSource.ValidateOldPassword(oldPassword) == false)
            {
                return false;
            }

            // Both secure strings are converted to plain strings because the client API takes
            // strings.
            var changePasswordResult = DataSource.Client.ChangePassword(oldPassword.FromSecureString(), newPassword.FromSecureString());

            if (changePasswordResult.Result != SaveResult.Success) { return false; }

            foreach (var d in DataSourceManager.DataSources)
            {
                if (d.ID != this.Parent.ID)
                {
                    continue;
                }

                // As in the request-ID overload, the cache is always updated and the stored
                // password only when the source does not prompt for one.
                if (this.Parent is RDMSConnectionDataSource source)
                {
                    source.SetCachePassword(newPassword.FromSecureString());

                    if (!source.PromptForPassword)
                    {
                        source.Password = newPassword.FromSecureString();
                    }
                }
            }

            return true;
        }


        public override bool DeleteGroupInfo(Guid groupInfoId)
        {
            return DataSource.Client.DeleteGroupInfo(groupInfoId).Result == SaveResult.Success;
        }

        public override bool DeleteGroupInfoHistory(int historyID)
        {
            return DataSource.Client.DeleteGroupInfoHistory(historyID).Result == SaveResult.Success;
        }

        public override void DeleteLicenseFromUsers(DataSourceLicense license)
        {
        }

        public override bool DeleteRepository(Guid repositoryId, Guid? newRepositoryID)
        {
            return DataSource.Client.DeleteRepository(repositoryId, newRepositoryID).Result == SaveResult.Success;
        }

        public override bool DeleteRole(RoleEntity role)
        {
            return DataSource.Client.DeleteRoleInfo(role.UserAccount.ID).Result == SaveResult.Success;
        }

        public override bool DeleteUser(UserEntity user)
        {
            return DataSource.Client.DeleteUserInfo(user.UserSecurity.ID).Result == SaveResult.Success;
        }

        public override bool DeleteUserInfoHistory(int historyID)
        {
            return DataSource.Client.DeleteUserInfoHistory(historyID).Result == SaveResult.Success;
        }

        public override bool ForcePublicIPValidation()
        {
            if (OfflineManager.IsOffline == true)
            {
                return false;
            }

            if (IsForcePublicIPValidationSupported == false) { return false; }

            try
            {
                return DataSource.Client.GetForcePublicIPValidation();
            }
            catch (Exception exception)
            {
                // A user cancelling the connection is rethrown so the cancellation reaches the
                // caller. Every other exception is swallowed, and the method reports false.
                if (ErrorManager.IsException<UserCancelConnectionException>(exception))
                {
                    throw;
                }
            }

            return false;
        }
        /// <summary>
        /// Caches two-factor info by user ID string, compared without regard to case. Entries stay
        /// until ResetCachedUserTwoFactorInfo clears them.
        /// </summary>
        readonly Dictionary<string, TwoFactorInfo> cachedUserTwoFactorInfos = new Dictionary<string, TwoFactorInfo>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Starts true and becomes false after the first failed server request, after which this
        /// instance always uses the base hash.
        /// </summary>
        bool tryGetConnectionOverridesHash = true;

        public override string GetConnectionOverridesHash()
        {
            // Once the latch is off, later calls skip the server entirely, so a single failure
            // stops server requests for the lifetime of this object.
            if (!this.tryGetConnectionOverridesHash)
                return base.GetConnectionOverridesHash();
            try
            {
                return this.DataSource.Client.GetConnectionOverridesHash();
            }
            catch
            {
                this.tryGetConnectionOverridesHash = false;
                return base.GetConnectionOverridesHash();
            }
        }

        public override GroupInfoHistoryEntity[] GetGroupInfoHistories(Guid groupInfoID)
        {
            return DataSource.Client.GetGroupInfoHistories(groupInfoID);
        }

        public override string GetGroupInfoHistoryData(int historyID)
        {
            return DataSource.Client.GetGroupInfoHistoryData(historyID);
        }

        public override GroupInfoEntity[] GetGroupInfos(Guid userInfoId)
        {
            return DataSource.Client.GetGroupInfosByUserInfoId(userInfoId);
        }

        public override GroupInfoEntity[] GetGroupInfos()
        {
            return DataSource.Client.GetGroupInfos();
        }

        public override RepositoryEntity[] GetRepositories(bool includeDefault = false)
        {
            var repositories = DataSource.Client.GetRepositories();

            // Database versions below 318 do not put the default repository in the list. When
            // includeDefault is set, a synthetic entry named by lblDefault with minimum dates is
            // added to the list.
            if (DataSource.ServerInfo.DatabaseVersion < 318)
            {
                if (!includeDefault)
                {
                    return repositories;
                }

                var list = repositories.ToList();

                list.Add(new RepositoryEntity()
                {
                    ID = ConnectionDefinitionManager.DefaultRepositoryID,
                    Name = UIResources.lblDefault,
                    CreationDate = DateTime.MinValue,
                    ModifiedDate = DateTime.MinValue,
                    ModifiedLoggedUserName = "System",
                    ModifiedUserName = "System",
                });

                return list.ToArray();
            }
            else
            {
                if (!includeDefault)
                {
                    // Version 318 and later return the default repository from the server, so it
                    // is filtered out by ID when it is not wanted. For example, with
                    // includeDefault false and server IDs {default, A}, only A is returned.
                    return repositories.Where(r => r.ID != ConnectionDefinitionManager.DefaultRepositoryID).ToArray();
                }
            }

            return repositories;
        }

        public override RepositoryEntity GetRepository(string repositoryID)
        {
            // A string that is not a GUID returns null without a server call, so the Guid
            // constructor never sees bad input.
            if (repositoryID.IsGuid() == false) { return null; }

            return DataSource.Client.GetRepository(new Guid(repositoryID));
        }

        public override string GetRepositoryName(Guid repositoryID)
        {
            return DataSource.Client.GetRepositoryName(repositoryID);
        }

        public override RepositoryAssignmentEntity[] GetRepositoryRoles(Guid repositoryId, RoleEntity[] roles = null)
        {
            // The roles argument is not passed on; the server decides which assignments to return.
            return DataSource.Client.GetRepositoryRoles(repositoryId);
        }

        public override RepositoryAssignmentEntity[] GetRepositoryUsers(Guid repositoryId, UserEntity[] users = null)
        {
            return DataSource.Client.GetRepositoryUsers(repositoryId);
        }

        public override RoleAssignment[] GetRoleAssignments(Guid roleId, UserEntity[] users = null)
        {
            // Servers that support role assignment answer directly; others use the base
            // implementation, which can work from the users passed in.
            if (DataSource.ServerInfo.SupportsRoleAssignment)
            {
                return DataSource.Client.GetRoleAssignments(roleId);
            }

            return base.GetRoleAssignments(roleId, users);
        }

        public override RoleEntity[] GetRoles()
        {
            return DataSource.Client.GetRoles();
        }

        /// <summary>
        /// Returns a list of RoleEntity with only the basic information needed to list roles in the UI
        /// </summary>
        public override RoleEntity[] GetRolesSummaries()
        {
            // Builds a lightweight role: the reference's ID, name and administrator flag go to
            // UserSecurity, and its description is stored as the account's FullName.
            RoleEntity ToRoleEntity(RoleBaseReference basicRef)
            {
                var role = RoleEntity.Create();
                role.UserSecurity.ID = basicRef.Id;
                role.UserSecurity.Name = basicRef.Name;
                role.UserSecurity.IsAdministrator = basicRef.IsAdministrator;
                role.UserAccount.FullName = basicRef.Description;
                return role;
            }

            // A null response becomes an empty array, so callers always get an array and never
            // null.
            var roleRefs = DataSource.Client.GetRoleSummaries() ?? new RoleBaseReference[] { };

            return roleRefs.Select(ToRoleEntity).ToArray();
        }

        public override SecurityGroupAssignment[] GetSecurityGroupAssignments(Guid securityGroupId,
            UserEntity[] users = null)
        {
            // Works like GetRoleAssignments: it checks the server capability flag and otherwise
            // falls back to the base implementation.
            if (DataSource.ServerInfo.SupportsSecurityGroupAssignment)
            {
                return DataSource.Client.GetSecurityGroupAssignments(securityGroupId);
            }

            return base.GetSecurityGroupAssignments(securityGroupId, users);
        }

        public override TwoFactorInfo GetTwoFactorInfo(Guid userInfoID)
        {
            if (IsTwoFactorSupported == false) { return null; }

            var key = userInfoID.ToString();

            // Only successful lookups are cached, including a null returned by the client. A
            // thrown exception returns null without caching, so the next call tries the server
            // again.
            if (!cachedUserTwoFactorInfos.ContainsKey(key))
            {
                try
                {
                    var userTwoFactorInfo = DataSource.Client.GetTwoFactorInfo(userInfoID.ToString());
                    cachedUserTwoFactorInfos.Add(key, userTwoFactorInfo);
                    return userTwoFactorInfo;
                }
                catch
                {
                    return null;
                }
            }
            else
            {
                return cachedUserTwoFactorInfos[key];
            }
        }

        public override UserEntity GetUser()
        {
            if (DataSource == null) { return null; }
            // When there is no login info, TouchProxy is tried first. A false result means no
            // user, and the next check still returns null if LoginInfo stays unset after a
            // successful touch.
            if (DataSource.LoginInfo == null && DataSource.Client.TouchProxy() == false) { return null; }
            if (DataSource.LoginInfo == null) { return null; }
            if (DataSource.LoginInfo.User != null)
            {
                // Callers receive the result of Clone rather than the login's own user object.
                return (UserEntity)DataSource.LoginInfo.User.Clone();
            }

            return null;
        }

        public override UserEntity GetUser(Guid userId)
        {
            return DataSource.Client.GetUser(userId);
        }

        public override int GetUserCount()
        {
            // Count() enumerates the sequence, and a null list counts as zero.
            var users = GetUsersList();
            if (users == null)
            {
                return 0;
            }
            else
            {
                return users.Count();
            }
        }

        public override Guid[] GetUserGroupInfos(Guid userInfoID)
        {
            return DataSource.Client.GetUserGroupInfos(userInfoID);
        }

        public override UserInfoHistoryEntity[] GetUserInfoHistories(Guid userInfoID)
        {
            return DataSource.Client.GetUserInfoHistories(userInfoID);
        }

        public override string GetUserInfoHistoryData(int historyID)
        {
            return DataSource.Client.GetUserInfoHistoryData(historyID);
        }

        public override UserLicenceTypeMode GetUserLicenseType()
        {
            // Undefined is returned when no login has happened, instead of throwing on a missing
            // data source or login info.
            if (DataSource == null) { return UserLicenceTypeMode.Undefined; }
            if (DataSource.LoginInfo == null) { return UserLicenceTypeMode.Undefined; }
            return DataSource.LoginInfo.UserLicenseType;
        }

        public override UserEntity[] GetUsers()
        {
            return DataSource.Client.GetUsers();
        }

        public override IEnumerable<Models.UserListItem> GetUsersList()
        {
            // Servers without the user list item API fall back to the base implementation.
            if (!DataSource.ServerInfo.SupportsUserListItem)
                return base.GetUsersList();
            return DataSource.Client.GetUsersList();
        }

        public override string[] GetUsersLocked()
        {
            return DataSource.Client.GetUsersLocked();
        }

        public override Guid[] GetUsersWithSubscription()
        {
            return DataSource.Client.GetUsersWithSubscription();
        }

        public override UserInfoTemplate[] GetUserTemplates()
        {
            // Only servers with the separate settings-saving APIs supply templates directly; other
            // servers use the base implementation.
            if (!DataSource.ServerInfo.SupportsSeparateDataSourceSettingsSavingAPIs)
                return base.GetUserTemplates();
            return DataSource.Client.GetUserTemplates();
        }

        public override bool IsRepositoryEmpty(Guid repositoryID)
        {
            return DataSource.Client.IsRepositoryEmpty(repositoryID);
        }

        public void ResetCachedUserTwoFactorInfo()
        {
            // Empties the whole two-factor cache, so the next GetTwoFactorInfo for each user asks
            // the server again.
            cachedUserTwoFactorInfos.Clear();
        }
        public override bool ResetPassword(UserEntity user, string newPassword)
        {
            return DataSource.Client.ResetPassword(user, newPassword);
        }

        public override void ResetServerCache(ServerCacheElement cacheElement)
        {
            this.DataSource.Client.ResetServerCache(cacheElement);
        }

        public override SaveDataRowResult SaveGroupInfo(GroupInfoEntity groupInfo)
        {
            // Existence is read before the save, so the result reflects whether the group was new
            // at the time of the call.
            var groupInfoExists = GroupInfoManager.GroupInfoExists(groupInfo);
            var result = DataSource.Client.SaveGroupInfo(groupInfo.Name, groupInfo);

            if (result.Result == SaveResult.Success)
            {
                return groupInfoExists == true ? SaveDataRowResult.Updated : SaveDataRowResult.Added;
            }
            else
            {
                return SaveDataRowResult.Fail;
            }
        }

        public override SaveDataRowResult SaveRepository(RepositoryEntity repository)
        {
            // A name conflict shows an error and fails before any server call is made.
            if (RepositoryManager.RepositoryNameExists(repository.Name, repository.ID.ToString(), SecurityManager.DefaultManager) == true)
            {
                UIManager.ShowErrorMessage(MsgResources.TheRepositoryAlreadyExists);
                return SaveDataRowResult.Fail;
            }

            // Checked before saving; afterwards every repository would exist, and Added could not
            // be told apart from Updated.
            var repositoryExists = RepositoryManager.RepositoryExists(repository.ID.ToString(), SecurityManager.DefaultManager);

            if (DataSource.Client.SaveRepository(repository).Result != SaveResult.Success) { return SaveDataRowResult.Fail; }
            if (repositoryExists == false) { return SaveDataRowResult.Added; }

            return SaveDataRowResult.Updated;
        }

        public override SaveDataRowResult SaveRole(RoleEntity role, Guid[] userGroupInfos, SaveRoleElement saveElement)
        {
            var roleExists = RoleManager.RoleExists(role);

            if (userGroupInfos != null)
            {
                // Group IDs replace the role's Groups as strings only when provided; a null array
                // leaves the existing Groups unchanged.
                role.Groups = userGroupInfos.Select(g => g.ToString()).ToArray();
            }

            var result = DataSource.Client.SaveRole(role, SaveRoleElement.All);

            if (result.Result != SaveResult.Success) { return SaveDataRowResult.Fail; }
            // The server's Exists flag, when present, overrides the local guess. For example, a
            // local false with a server true reports Updated.
            roleExists = result.Exists ?? roleExists;

            if (roleExists == false) { return SaveDataRowResult.Added; }

            return SaveDataRowResult.Updated;
        }

        public override bool SaveTwoFactorInfo(string userSecurityEntityID, TwoFactorInfo twoFactorInfo)
        {
            if (IsTwoFactorSupported == false) { return false; }
            // A two-factor lock on the data source blocks the save as well as an unsupported
            // feature.
            if (DataSource.IsTwoFactorLocked == true) { return false; }

            if (DataSource.Client.SaveTwoFactorInfo(userSecurityEntityID, twoFactorInfo).Result == SaveResult.Success)
            {
                return true;
            }

            return false;
        }

        public override SaveDataRowResult SaveUser(UserEntity user, bool editMode, string password, SecuritySubDataSource.SaveUserInfoCustomData customData, Guid[] userGroupInfos, SaveUserElement saveElement)
        {
            // A null array is normalised to empty, so the user's Groups is cleared rather than
            // left as it was.
            if (userGroupInfos == null) { userGroupInfos = new Guid[0]; }
            user.Groups = userGroupInfos.Select(g => g.ToString()).ToArray();

            BaseResultEntity result;

            // Edit mode updates only the parts selected by saveElement; otherwise the user is
            // created on the server with the given password.
            if (editMode == true)
            {
                result = DataSource.Client.SaveUser(user, saveElement);
            }
            else
            {
                result = DataSource.Client.AddUser(user, password);
            }

            if (result.Result == SaveResult.Success)
            {
                return editMode == false ? SaveDataRowResult.Added : SaveDataRowResult.Updated;
            }
            else if (result.Result == SaveResult.DuplicateLoginEmail)
            {
                UIManager.ShowErrorMessage(MsgResources.UnableToSaveUserDuplicateLoginEmail);
                return SaveDataRowResult.Fail;
            }

            // Any other failure shows a generic message that includes the result converted to a
            // string.
            UIManager.ShowErrorMessage(MsgResources.UnableToSaveTheUser, (string)result);

            return SaveDataRowResult.Fail;
        }

        public override void SaveUserSettings()
        {
            DataSource.Client.SaveUserSettings(SecurityManager.CustomSecurity.UserSettingsValue);
        }
        public override void SetCachedUserOverrides(string value)
        {
            // Returns quietly with nothing to update when there is no data source, no login, or no
            // login user.
            if (DataSource == null) { return; }
            if (DataSource.LoginInfo == null) { return; }
            if (DataSource.LoginInfo.User != null)
            {
                DataSource.LoginInfo.User.UserAccount.ConnectionOverrides = value;
            }
        }

        public override void SetResetTwoFactor(string userID, bool resetTwoFactor)
        {
            DataSource.Client.SetResetTwoFactor(userID, resetTwoFactor);
        }

        /// <summary>
        /// Holds the last server answer, and null means nothing is cached. Together with the
        /// timestamp below, it gives a five-second lifetime.
        /// </summary>
        ServerUserType[] cachedSupportedServerUserTypes = null;
        DateTime cacheSupportedServerUserTypesTimeStamp;

        public override ServerUserType[] SupportedServerUserTypes()
        {
            if (cachedSupportedServerUserTypes != null)
            {
                // Example: a fetch at t=0 is reused at t=3s and fetched again at t=6s. A null
                // answer from the server is never reused and is fetched again on the next call.
                if ((DateTime.UtcNow - cacheSupportedServerUserTypesTimeStamp).TotalMilliseconds < 5000)
                {
                    return cachedSupportedServerUserTypes;
                }
            }

            cachedSupportedServerUserTypes = DataSource.Client.SupportedServerUserTypes();
            cacheSupportedServerUserTypesTimeStamp = DateTime.UtcNow;
            return cachedSupportedServerUserTypes;
        }

        public override SaveDataRowResult UnlockUsers(string[] users)
        {
            if (DataSource.Client.UnlockUsers(users).Result == SaveResult.Success)
            {
                return SaveDataRowResult.Updated;
            }

            return SaveDataRowResult.Fail;
        }

        public override void UpdateLicenseUsers(string serial, IEnumerable<LicenseAssignmentEntity> licenseAssigment, UserEntity[] allUsers = null)
        {
            // A null assignment sequence is sent as a null array through the null-conditional
            // operator.
            DataSource.Client.SaveLicenseUsers(licenseAssigment?.ToArray());
        }

        public override void UpdateRepositoryRoles(Guid repositoryId, IEnumerable<RepositoryAssignmentEntity> roleAssignment, RoleEntity[] roles = null)
        {
            DataSource.Client.SaveRepositoryRoles(repositoryId, roleAssignment.ToArray());
        }

        public override void UpdateRepositoryUsers(Guid repositoryId, IEnumerable<RepositoryAssignmentEntity> userAssignment, UserEntity[] users = null)
        {
            DataSource.Client.SaveRepositoryUsers(repositoryId, userAssignment.ToArray());
        }

        public override void UpdateRoleUsers(Guid roleId, RoleAssignment[] assignments, UserEntity[] users = null)
        {
            // The capability flag picks the server API or the base implementation, matching
            // GetRoleAssignments.
            if (DataSource.ServerInfo.SupportsRoleAssignment)
            {
                DataSource.Client.SaveRoleAssignments(roleId, assignments);
            }
            else
            {
                base.UpdateRoleUsers(roleId, assignments, users);
            }
        }

        public override void UpdateSecurityGroupUsers(Guid securityGroupId, IEnumerable<SecurityGroupAssignment> assignments,
            UserEntity[] users = null)
        {
            // Uses the same flag as GetSecurityGroupAssignments, so reads and writes go through
            // the same path.
            if (DataSource.ServerInfo.SupportsSecurityGroupAssignment)
            {
                DataSource.Client.SaveSecurityGroupsAssignments(securityGroupId, assignments.ToArray());
            }
            else
            {
                base.UpdateSecurityGroupUsers(securityGroupId, assignments, users);
            }
        }

        public override bool UpdateUserName(UserEntity user)
        {
            try
            {
                // Any exception from the client is reported as false instead of being passed to
                // the caller.
                return DataSource.Client.UpdateUserName(user).Result == SaveResult.Success;
            }
            catch
            {
                return false;
            }
        }

        public override bool ValidateOfflinePassword(Business.SecurityInfo securityInfo)
        {
            // Windows and Azure AD authentication skip the offline password check entirely.
            if (this.DataSource.UseWindowsAuthentication) { return true; }
            if (DataSource.GetAzureADAuthentication()) { return true; }

            switch (DataSource.Engine.DataSourceSettings.PromptForOfflinePassword)
            {
                case PromptForOfflinePassword.Never:
                    {
                        return true;
                    }
                case PromptForOfflinePassword.ChallengeUser:
                    {
                        // With no security info there is no offline user to challenge, so the
                        // check passes.
                        if (securityInfo == null) { return true; }

                        return PromptOfflinePassword(securityInfo.OfflineUser);
                    }
                default:
                    {
                        // Any setting other than Never or ChallengeUser checks the stored
                        // credentials with no prompt, giving the same hash and user comparison as
                        // a typed password.
                        return ValidateOfflinePassword(DataSource.Password, DataSource.UserName);
                    }
            }
        }


        public override bool ValidateUserName(string userName, bool integratedSecurity, bool isNew)
        {
            return Validate(userName, integratedSecurity, isNew);
        }

        protected override string GetWebUIUrl(SecurityManagementOpenMode mode)
        {
            // Returns null when the parent is not this data source type or has no server address,
            // so no URL is built.
            if (!(Parent is RDMSConnectionDataSource parent))
            {
                return null;
            }

            var server = parent.Server;
            if (string.IsNullOrEmpty(server))
            {
                return null;
            }

            server += server.EndsWith("/") ? string.Empty : "/";
            server += "administration/";

            switch (mode)
            {
                case SecurityManagementOpenMode.Repositories:
                    {
                        return server + "vaults";
                    }
                case SecurityManagementOpenMode.Users:
                    {
                        return server + "users";
                    }
                case SecurityManagementOpenMode.Roles:
                    {
                        return server + (IsUserGroupsURLSupported ? "user-groups" : "roles");
                    }
                // Modes without a web page return null.
                default:
                    {
                        return null;
                    }
            }
        }

        private bool ValidateOfflinePassword(string password, string userName)
        {
            // Under Windows authentication, the current identity's name and SID string are used in
            // place of the given credentials. Because the public override returns before this
            // under Windows authentication, the branch matters for calls that come through
            // PromptOfflinePassword.
            if (this.DataSource.UseWindowsAuthentication)
            {
                var windowsIdentity = System.Security.Principal.WindowsIdentity.GetCurrent();
                var windowsUserSid = windowsIdentity.User;

                if (windowsUserSid != null)
                {
                    userName = windowsIdentity.Name;
                    password = windowsUserSid.Value;
                }
            }

            // The password is hashed with UnsafeEncryptionManager.CreateHash and compared with the
            // offline engine's stored hash. The user name must also match exactly, case included,
            // for the check to pass.
            var offlinePassword = UnsafeEncryptionManager.CreateHash(password);
            if (DataSource.OfflineEngine.OfflineHash != offlinePassword) { return false; }
            if (DataSource.OfflineEngine.OfflineUserName != userName) { return false; }

            return true;
        }

        #endregion
    }
}
