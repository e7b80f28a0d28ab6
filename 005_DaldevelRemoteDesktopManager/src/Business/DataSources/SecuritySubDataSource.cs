/*
 * Supplies the security side of a data source: a large set of virtual capability flags and mostly
 * virtual operations that, in this class, do nothing or report failure with false, null, an empty
 * value or Error, for derived data sources to override. A few concrete routines for licenses,
 * repositories, roles and security groups are built on those virtuals. Each of them takes users or
 * roles from the caller, or else from UserManager or RoleManager, and changes each matched
 * entity's serialized security data in memory. It then calls the virtual SaveUser or SaveRole and
 * passes the result to ProcessSaveUser or ProcessSaveRole for logging or an error message. Two
 * instance caches are kept: a lazily built upper-case user ID, and a one-shot copy of the
 * connection overrides that GetConnectionOverridesHash fills and GetConnectionOverrides reads and
 * then clears.
 */
namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.IO;
    using System.Linq;
    using System.Security;
    using Daldevel.RemoteDesktopManager.Business.Entities;
    using Daldevel.RemoteDesktopManager.Business.Models;
    using Daldevel.RemoteDesktopManager.Managers;
    using Daldevel.RemoteDesktopManager.Properties;
    using Daldevel.Utils;
    using SecurityManager = Daldevel.RemoteDesktopManager.Managers.SecurityManager;

    /// <summary>
    /// Base for each data source's security part; a flag and its operation are separate virtuals,
    /// so overriding a flag such as IsUserSupported does not by itself make SaveUser succeed.
    /// </summary>
    public class SecuritySubDataSource : SubDataSource
    {
        #region Members

        /// <summary>
        /// Connection overrides read by GetConnectionOverridesHash and kept for a single following
        /// GetConnectionOverrides call, which clears it in its finally block whatever it returns.
        /// </summary>
        private string savedConnectionOverrides;
        /// <summary>
        /// Account ID the saved overrides belong to; GetConnectionOverrides uses the saved string
        /// only when this equals the current user's account ID, so a change of user between the two
        /// calls forces a fresh read.
        /// </summary>
        private Guid? savedConnectionOverridesUserID;
        /// <summary>
        /// Filled on first read of UserID and never reset in this class, so it keeps the first
        /// user's ID for the life of the instance.
        /// </summary>
        private string userID;

        #endregion

        #region Properties

        /// <summary>
        /// Capability flags from here on are defaults; derived classes override the ones they
        /// implement.
        /// </summary>
        public virtual bool CanUserSaveAzureADUser => true;
        public virtual string ConnectionProtocol => string.Empty;
        public virtual bool CreateDynamicUserIntegratedSecurity => false;
        public virtual string CurrentLoggedUserName => SecurityManager.CurrentWindowsUserName;
        public string CurrentWindowsUserName => SecurityManager.CurrentWindowsUserName;
        public bool DisableSaveFailedCommands { get; set; }
        public virtual ServerUserType DynamicUserServerType => ServerUserType.DynamicWindowsUser;
        public virtual bool IsActiveDirectoryRoleSupported => false;
        public virtual bool IsAdministratorChangePasswordAllowed => false;
        public virtual bool IsAllowShortcutSupported => true;
        public virtual bool IsAuthenticationTypeSupported => false;
        public virtual bool IsChangePasswordAllowed => false;
        public virtual bool IsConnectionSecured => false;
        public virtual bool IsConnectionUserOverrideSupported => false;
        public virtual bool IsContainedDatabaseUserSupported => false;
        public virtual bool IsContentEncryptionSupported => false;
        public virtual bool IsCreateDatabaseLoginSupported => false;
        /// <summary>
        /// Derived rather than fixed: true only when user support and Windows authentication are
        /// both on. With the defaults here, Windows authentication is true but IsUserSupported
        /// follows IsSupported, which is false, so the result is false.
        /// </summary>
        public virtual bool IsCreateDynamicUserSupported => this.IsUserSupported && this.IsWindowsAuthenticationSupported;
        public virtual bool IsCustomRoleSupported => false;
        public virtual bool IsCustomUserPasswordPolicySupported => true;
        public virtual bool IsDatabaseAdministrator => true;
        public virtual bool IsDefaultTagsSupported => true;
        public virtual bool IsDisableUserSupported => false;
        public virtual bool IsEditMyAccountInfoSupported => false;
        public virtual bool IsFixSqlLoginSupported => false;
        public virtual bool IsForcePublicIPValidationSupported => false;
        public virtual bool IsGetRepositoryNameSupported => false;
        public virtual bool IsHasAccessSupported => false;
        public virtual bool IsInstalledAddOnsSupported => true;
        public virtual bool IsLicensesSupported => false;
        public virtual bool IsLoginEmailSupported => false;
        public virtual bool IsMaximumUserReached => false;
        public virtual bool IsOfflinePasswordValidationSupported => false;
        public virtual bool IsOfflineTwoFactorSupported => false;
        public virtual bool IsPasswordListRoleSupported => false;
        public virtual bool IsPasswordPwnedUsageRequiredSupported => true;
        public virtual bool IsPermissionChangedSupported => false;
        public virtual bool IsPrivateVaultAsRepositorySupported => false;

        public virtual bool IsPrivateVaultDatabaseSupported => false;

        public virtual bool IsPrivateVaultSecurityProviderSupported => false;

        /// <summary>
        /// Chooses by the parent's resolved private vault connection type: in-memory never counts,
        /// a database vault defers to IsPrivateVaultDatabaseSupported, a file vault needs a
        /// non-empty file name, both security provider kinds always count, and any other value
        /// gives false.
        /// </summary>
        public virtual bool IsPrivateVaultSupported
        {
            get
            {
                switch (this.Parent.PrivateVaultConnectionTypeResolved)
                {
                    case PrivateVaultConnectionType.InMemory:
                        return false;
                    case PrivateVaultConnectionType.Database:
                        return this.IsPrivateVaultDatabaseSupported;
                    case PrivateVaultConnectionType.File:
                        return !string.IsNullOrEmpty(this.Parent.PrivateVaultFileName);
                    case PrivateVaultConnectionType.SecurityProvider_Soft:
                    case PrivateVaultConnectionType.SecurityProvider_Hard:
                        return true;
                    default:
                        return false;
                }
            }
        }

        public virtual bool IsPromptRefreshAllVaultsOnStartupSupported => false;

        public virtual bool IsRepositoryAccessServerSide => false;

        public virtual bool IsRepositoryNotificationSupported => false;
        public virtual bool IsRepositorySupported => false;
        public virtual bool IsRepositorySwitchSupported => false;
        /// <summary>
        /// Not virtual: a derived class changes it only through the two role flags it combines.
        /// </summary>
        public bool IsRoleSupported => this.IsCustomRoleSupported || this.IsActiveDirectoryRoleSupported;
        /// <summary>
        /// Security groups and users both default to the general IsSupported flag, so a derived
        /// class that overrides only IsSupported turns both on.
        /// </summary>
        public virtual bool IsSecurityGroupSupported => this.IsSupported;
        public virtual bool IsSecurityHistorySupported => false;
        public virtual bool IsSQLPermissionsForUserSupported => false;
        public virtual bool IsSQLWindowsAuthenticationSupported => false;
        public virtual bool IsSupported => false;
        public virtual bool IsSystemAdministrator => true;
        public virtual bool IsTlsOptionSupported => false;
        public virtual bool IsTransferRepositoryRemote => false;
        public virtual bool IsTransferRepositorySupported => false;
        public virtual bool IsTwoFactorServerSideSupported => false;
        public virtual bool IsTwoFactorSupported => false;
        public virtual bool IsUnlockUsersSupported => false;
        public virtual bool IsUserAccountSupported => false;
        public virtual bool IsUserEmailInviteSupported => false;
        public virtual bool IsUserEmailRequired => true;
        public virtual bool IsUserGroupsURLSupported => false;
        public virtual bool IsUserLicenceTypeModeSupported => false;
        public virtual bool IsUserMustChangePasswordAtNextLogonSupported => false;
        public virtual bool IsUserProfileJobTitleSupported => false;
        public virtual bool IsUserProfilePhoneNumbersSupported => false;
        public virtual bool IsUserProfileSupported => false;
        public virtual bool IsUserRenameSupported => false;
        public virtual bool IsUserRoleSupported => false;
        public virtual bool IsUserSupported => this.IsSupported;
        public virtual bool IsUserTemplateSupported => false;
        public virtual bool IsWindowsAuthenticationSupported => true;
        public virtual string OfflinePasswordValidationWarning => string.Empty;

        /// <summary>
        /// Upper-case text of the current user's account ID, fetched through GetUser on the first
        /// read and cached in userID; Guid.ToString gives lowercase hex digits, and
        /// ToUpperInvariant turns them to upper case.
        /// </summary>
        public string UserID
        {
            get
            {
                if (this.userID == null)
                {
                    var user = this.GetUser();
                    this.userID = user.UserAccount.ID.ToString().ToUpperInvariant();
                }
                return this.userID;
            }
        }

        #endregion

        #region Methods

        public virtual void ApplyPermissions(DataSourcePermission[] permissions, UserNeedingPermission[] userRoles = null)
        {
        }

        /// <summary>
        /// The out message must be assigned, so the base sets it to null as well as returning
        /// false.
        /// </summary>
        public virtual bool ChangePassword(UserEntity userEntity, SecureString oldPassword, SecureString newPassword, out string message)
        {
            message = null;
            return false;
        }

        public virtual bool ChangeSecurityProvider(ISecurityProvider securityProvider, SecurityProviderConfigurationResult configurationResult)
        {
            return false;
        }

        public virtual bool CreateInternalUserInfo()
        {
            return false;
        }

        public virtual bool DeleteGroupInfo(Guid groupInfoId)
        {
            return false;
        }

        public virtual bool DeleteGroupInfoHistory(int historyID)
        {
            return false;
        }

        /// <summary>
        /// Strips the license's serial from every user that holds it and saves each such user with
        /// only the Serials element.
        /// </summary>
        public virtual void DeleteLicenseFromUsers(DataSourceLicense license)
        {
            var users = UserManager.GetAllUsers();
            foreach (var user in users)
            {
                var serials = user.UserSecurity.GetSerials().ToList();
                // True when at least one serial equals the license's, because All with != fails as
                // soon as one matches. E.g. serials A and B with license B: All fails on B, the
                // negation is true, and the user is saved with just A.
                if (!serials.All(s => s.Serial != license.Serial))
                {
                    user.UserSecurity.SaveSerials(serials.Where(s => s.Serial != license.Serial).ToArray());
                    // The user's group list is read again and passed unchanged, since SaveUser
                    // takes the full group set along with the element to save; the result goes to
                    // ProcessSaveUser for logging or an error message.
                    this.ProcessSaveUser(user, this.SaveUser(user, true, null, new SaveUserInfoAdvancedCustomData(), this.GetUserGroupInfos(user.ID),
                        SaveUserElement.Serials));
                }
            }
        }

        public virtual bool DeleteRepository(Guid repositoryId, Guid? newRepositoryID)
        {
            return false;
        }

        public virtual bool DeleteRole(RoleEntity role)
        {
            return false;
        }

        public virtual bool DeleteUser(UserEntity user)
        {
            return false;
        }

        public virtual bool DeleteUserInfoHistory(int historyID)
        {
            return false;
        }

        public virtual bool FixSqlLogin(UserEntity user)
        {
            return false;
        }

        public virtual bool ForcePublicIPValidation()
        {
            return false;
        }

        public virtual DataTable GetAllUserGroupInfos()
        {
            return null;
        }

        /// <summary>
        /// Returns the current user's connection overrides, reusing the string saved by a just-made
        /// GetConnectionOverridesHash call when it belongs to the same account, and otherwise
        /// reading the user again by its security ID.
        /// </summary>
        public virtual string GetConnectionOverrides()
        {
            try
            {
                var user = this.GetUser();
                if (user == null)
                {
                    return null;
                }

                // The null check keeps a cleared cache from matching; the match is by account ID,
                // while the fresh read below goes by UserSecurity.ID.
                if (this.savedConnectionOverridesUserID != null && this.savedConnectionOverridesUserID == user.UserAccount.ID)
                {
                    return this.savedConnectionOverrides;
                }

                var userRetrieved = this.GetUser(user.UserSecurity.ID);
                if (userRetrieved == null)
                {
                    return null;
                }

                return userRetrieved.UserAccount.ConnectionOverrides;
            }
            finally
            {
                // Runs on every exit, including the early null returns, so the saved value serves
                // at most one call and a second call without a new hash reads again.
                this.savedConnectionOverrides = null;
                this.savedConnectionOverridesUserID = null;
            }
        }

        /// <summary>
        /// Reads the user's stored overrides fresh, saves them for the next GetConnectionOverrides
        /// call, and returns a 32-bit hash of them as text, or null when there is no user or no
        /// overrides. Saving comes before the null check, so null overrides are still saved with
        /// their user ID, and GetConnectionOverrides then returns null without another read.
        /// </summary>
        public virtual string GetConnectionOverridesHash()
        {
            var user = this.GetUser();
            if (user == null)
            {
                return null;
            }

            var userRetrieved = this.GetUser(user.UserSecurity.ID);
            if (userRetrieved == null)
            {
                return null;
            }
            this.savedConnectionOverrides = userRetrieved.UserAccount.ConnectionOverrides;
            this.savedConnectionOverridesUserID = userRetrieved.UserAccount.ID;

            if (userRetrieved.UserAccount.ConnectionOverrides == null)
            {
                return null;
            }

            return StringUtils.GetHashCode32(userRetrieved.UserAccount.ConnectionOverrides).ToString();
        }

        public virtual GroupInfoHistoryEntity[] GetGroupInfoHistories(Guid groupInfoID)
        {
            return null;
        }

        public virtual string GetGroupInfoHistoryData(int historyID)
        {
            return string.Empty;
        }

        public virtual GroupInfoEntity[] GetGroupInfos()
        {
            return null;
        }

        public virtual GroupInfoEntity[] GetGroupInfos(Guid userInfoId)
        {
            return null;
        }

        public virtual LicenseAssignmentEntity[] GetLicenseUsers(string serial)
        {
            return UserManager.GetLicenseUsers(serial);
        }

        public virtual string GetPrivateConnectionCacheID()
        {
            return null;
        }

        public virtual string GetPrivateConnections()
        {
            return null;
        }

        /// <summary>
        /// Without includeDefault the base knows no repositories and returns null. With it, the
        /// result is one built-in default entry with an empty GUID as ID, the localized default
        /// label, minimum dates and System as modifier.
        /// </summary>
        public virtual RepositoryEntity[] GetRepositories(bool includeDefault = false)
        {
            if (includeDefault == true)
            {
                return new[]
                {
                    new RepositoryEntity
                    {
                        ID = Guid.Empty,
                        Name = UIResources.lblDefault,
                        CreationDate = DateTime.MinValue,
                        ModifiedDate = DateTime.MinValue,
                        ModifiedLoggedUserName = "System",
                        ModifiedUserName = "System",
                    },
                };
            }
            return null;
        }

        public virtual RepositoryEntity GetRepository(string repositoryID)
        {
            return null;
        }

        /// <summary>
        /// Counts with the default included, so in this base class the count is 1 for the default
        /// entry; a null or empty result counts as 0.
        /// </summary>
        public virtual int GetRepositoryCount()
        {
            var repositories = this.GetRepositories(true);
            if (repositories.IsNullOrEmpty())
            {
                return 0;
            }

            return repositories.Length;
        }

        public virtual string GetRepositoryName(Guid repositoryID)
        {
            return string.Empty;
        }

        /// <summary>
        /// When roles is null, all roles are loaded from RoleManager; the roles then go through the
        /// same builder as users, which handles each role as a UserEntity.
        /// </summary>
        public virtual RepositoryAssignmentEntity[] GetRepositoryRoles(Guid repositoryId, RoleEntity[] roles = null)
        {
            if (roles == null)
            {
                roles = RoleManager.GetAllRoles();
            }

            return CreateRepositoryAssignmentEntities(repositoryId, roles);
        }

        /// <summary>
        /// When users is null, all users are loaded from UserManager; the shared builder produces
        /// one row per user.
        /// </summary>
        public virtual RepositoryAssignmentEntity[] GetRepositoryUsers(Guid repositoryId, UserEntity[] users = null)
        {
            if (users == null)
            {
                users = UserManager.GetAllUsers();
            }

            return CreateRepositoryAssignmentEntities(repositoryId, users);
        }

        /// <summary>
        /// Builds one row per user, not only for members; IsMember tells whether the role's ID
        /// appears in the user's custom roles.
        /// </summary>
        public virtual RoleAssignment[] GetRoleAssignments(Guid roleId, UserEntity[] users = null)
        {
            if (users == null)
            {
                users = UserManager.GetAllUsers();
            }

            var trustees = new List<RoleAssignment>();

            foreach (var user in users)
            {
                var ra = new RoleAssignment();
                ra.UserId = user.ID;
                ra.Name = user.Display;
                ra.FullName = user.UserAccount.FullName;
                ra.IsAdministrator = user.UserSecurity.IsAdministrator;
                var cs = user.UserSecurity.GetCustomSecurityObject();
                // Role IDs are stored as text in CustomRoles, and the compare ignores case, so an
                // upper-case stored ID still matches the lowercase form that Guid.ToString gives.
                ra.IsMember = cs.CustomRoles.Contains(roleId.ToString(), StringComparer.OrdinalIgnoreCase);
                ra.IsRole = user.UserSecurity.UserType == UserType.Role;
                ra.Email = user.UserAccount.Email;
                ra.GravatarEmail = user.UserProfile.GravatarEmail;

                trustees.Add(ra);
            }

            return trustees.ToArray();
        }

        public virtual RoleEntity[] GetRoles()
        {
            return null;
        }

        public virtual RoleEntity[] GetRolesSummaries()
        {
            return null;
        }

        /// <summary>
        /// One row per user with that user's rights on the group: administrators get all four,
        /// group members get View plus each right allowed by the matching deny list, and everyone
        /// else gets none.
        /// </summary>
        public virtual SecurityGroupAssignment[] GetSecurityGroupAssignments(Guid securityGroupId, UserEntity[] users = null)
        {
            if (users == null)
            {
                users = UserManager.GetAllUsers();
            }

            var trustees = new List<SecurityGroupAssignment>();

            foreach (var user in users)
            {
                var ra = new SecurityGroupAssignment();
                ra.UserId = user.ID;
                ra.Name = user.Display;
                ra.IsAdministrator = user.UserSecurity.IsAdministrator;
                ra.IsRole = user.UserSecurity.UserType == UserType.Role;
                ra.Email = user.UserAccount.Email;
                ra.GravatarEmail = user.UserProfile.GravatarEmail;

                // Membership comes from the virtual GetUserGroupInfos for each user, so a derived
                // class must return that user's group IDs for the member branch to be reached.
                var userGroups = this.GetUserGroupInfos(ra.UserId);
                if (ra.IsAdministrator)
                {
                    ra.View = true;
                    ra.Add = true;
                    ra.Edit = true;
                    ra.Delete = true;
                }
                else if (userGroups.Contains(securityGroupId))
                {
                    var securityGroupIdString = securityGroupId.ToString();
                    var cs = user.UserSecurity.GetCustomSecurityObject();
                    ra.View = true;
                    // Each right is the negation of what SecurityManager.IsDenied returns for the
                    // group's ID string against the matching deny list, so Add, Edit and Delete
                    // are judged independently while View is always true here.
                    ra.Add = !SecurityManager.IsDenied(securityGroupIdString, false, cs.DenyAdd);
                    ra.Edit = !SecurityManager.IsDenied(securityGroupIdString, false, cs.DenyEdit);
                    ra.Delete = !SecurityManager.IsDenied(securityGroupIdString, false, cs.DenyDelete);
                }
                else
                {
                    ra.View = false;
                    ra.Add = false;
                    ra.Edit = false;
                    ra.Delete = false;
                }

                trustees.Add(ra);
            }

            return trustees.ToArray();
        }

        public virtual SQLPermissionEntity GetSQLPermissionsForUser(string username)
        {
            return null;
        }

        public virtual TwoFactorInfo GetTwoFactorInfo(Guid userInfoID)
        {
            return null;
        }

        public virtual UserEntity GetUser()
        {
            return null;
        }

        public virtual UserEntity GetUser(Guid userId)
        {
            return null;
        }

        /// <summary>
        /// Counts through the virtual GetUsers; because the base returns null, the count here is 0.
        /// </summary>
        public virtual int GetUserCount()
        {
            var users = this.GetUsers();
            if (users.IsNullOrEmpty())
            {
                return 0;
            }

            return users.Length;
        }

        public virtual Guid[] GetUserGroupInfos(Guid userInfoID)
        {
            return null;
        }

        public virtual Guid[] GetUserGroupInfos()
        {
            return null;
        }

        public virtual UserInfoHistoryEntity[] GetUserInfoHistories(Guid userInfoID)
        {
            return null;
        }

        public virtual string GetUserInfoHistoryData(int historyID)
        {
            return string.Empty;
        }

        public virtual UserLicenceTypeMode GetUserLicenseType()
        {
            return UserLicenceTypeMode.None;
        }

        public virtual UserLoginData GetUserLoginData(string userName)
        {
            return null;
        }

        public virtual UserEntity[] GetUsers()
        {
            return null;
        }

        /// <summary>
        /// Select is deferred, so UserListItem.Create runs only when the result is enumerated, and
        /// again on each enumeration; a null user array is passed on as null.
        /// </summary>
        public virtual IEnumerable<UserListItem> GetUsersList()
        {
            var users = this.GetUsers();
            if (users == null)
            {
                return null;
            }

            return users.Select(u => UserListItem.Create(u));
        }

        public virtual string[] GetUsersLocked()
        {
            return null;
        }

        public virtual Guid[] GetUsersWithSubscription()
        {
            return null;
        }

        /// <summary>
        /// Templates come from the shared connection settings rather than from the data source
        /// itself.
        /// </summary>
        public virtual UserInfoTemplate[] GetUserTemplates()
        {
            return ConnectionManager.DataSourceSettings.UserTemplatesArray;
        }

        public virtual bool IsRepositoryEmpty(Guid repositoryID)
        {
            return true;
        }

        /// <summary>
        /// Support is judged only by GetWebUIUrl giving a non-empty URL; the base returns null, so
        /// the web UI stays off unless a derived class supplies a URL.
        /// </summary>
        public bool IsWebUISupported(SecurityManagementOpenMode mode)
        {
            return !string.IsNullOrEmpty(this.GetWebUIUrl(mode));
        }

        /// <summary>
        /// Opens the browser at the URL GetWebUIUrl returns for the same mode that IsWebUISupported
        /// checks.
        /// </summary>
        public void OpenWebUI(SecurityManagementOpenMode mode)
        {
            WebBrowserManager.OpenBrowser(this.GetWebUIUrl(mode));
        }

        public virtual bool ResetPassword(UserEntity user, string newPassword)
        {
            return false;
        }

        public virtual void ResetServerCache(ServerCacheElement cacheElement)
        {
            return;
        }

        public virtual void ResetUserCache()
        {
            return;
        }

        public virtual SaveDataRowResult SaveGroupInfo(GroupInfoEntity groupInfo)
        {
            return SaveDataRowResult.Error;
        }

        public virtual bool SavePersonalConnections(string content)
        {
            return false;
        }

        public virtual SaveDataRowResult SaveRepository(RepositoryEntity repository)
        {
            return SaveDataRowResult.Error;
        }

        public virtual SaveDataRowResult SaveRole(RoleEntity role, Guid[] userGroupInfos, SaveRoleElement saveElement)
        {
            return SaveDataRowResult.Error;
        }

        public virtual bool SaveTwoFactorInfo(string userSecurityEntityID, TwoFactorInfo twoFactorInfo)
        {
            return false;
        }

        /// <summary>
        /// The base save always returns Error, and every update routine here passes its result to
        /// ProcessSaveUser, so without an override each matched user produces an error message.
        /// </summary>
        public virtual SaveDataRowResult SaveUser(UserEntity user, bool editMode, string password, SaveUserInfoCustomData saveUserInfoCustomData, Guid[] userGroupInfos, SaveUserElement saveElement)
        {
            return SaveDataRowResult.Error;
        }

        public virtual void SaveUserSettings() { }

        public virtual void SetCachedUserOverrides(string value)
        {
            return;
        }

        public virtual void SetResetTwoFactor(string userid, bool resetTwoFactor) { }

        /// <summary>
        /// Named accounts are the only server user type offered by default.
        /// </summary>
        public virtual ServerUserType[] SupportedServerUserTypes()
        {
            return new[] { ServerUserType.NamedAccount };
        }

        public virtual void TransferConnectionsRemotely(Connection[] connectionsToTransfer, Guid sourceRepositoryID, Guid destinationRepositoryID)
        {
        }

        public virtual SaveDataRowResult UnlockUsers(string[] users)
        {
            return SaveDataRowResult.Error;
        }

        /// <summary>
        /// Applies license membership changes: each item is matched to a user by UserSecurity.ID,
        /// that user's serial list is updated and the user is saved with the Serials element; items
        /// with no matching user are skipped.
        /// </summary>
        public virtual void UpdateLicenseUsers(string serial, IEnumerable<LicenseAssignmentEntity> itemList, UserEntity[] allUsers = null)
        {
            if (allUsers == null)
            {
                allUsers = UserManager.GetAllUsers();
            }

            foreach (LicenseAssignmentEntity item in itemList)
            {
                var user = allUsers.FirstOrDefault(u => u.UserSecurity.ID == item.UserId);
                if (user != null)
                {
                    UpdateLicenseAssignment(user, item);
                    // The save runs for every matched item, even when UpdateLicenseAssignment
                    // found nothing to change.
                    this.ProcessSaveUser(user, this.SaveUser(user, true, null, new SaveUserInfoAdvancedCustomData(), this.GetUserGroupInfos(user.ID), SaveUserElement.Serials));
                }
            }
        }

        /// <summary>
        /// Same flow as UpdateRepositoryUsers, for roles: match on gridItem.UserId, update the
        /// role's repository list, save only the Repositories element, and report through
        /// ProcessSaveRole.
        /// </summary>
        public virtual void UpdateRepositoryRoles(Guid repositoryId, IEnumerable<RepositoryAssignmentEntity> itemList, RoleEntity[] allRoles = null)
        {
            if (allRoles == null)
            {
                allRoles = RoleManager.GetAllRoles();
            }

            foreach (RepositoryAssignmentEntity gridItem in itemList)
            {
                var role = allRoles.FirstOrDefault(u => u.ID == gridItem.UserId);
                if (role != null)
                {
                    UpdateRepositoryAssignment(repositoryId, role, gridItem);
                    this.ProcessSaveRole(role, this.SaveRole(role, this.GetUserGroupInfos(role.ID), SaveRoleElement.Repositories));
                }
            }
        }

        /// <summary>
        /// Matches each grid row to a user by ID, sets or clears the repository in that user's list
        /// and saves the Repositories element; rows without a matching user are ignored.
        /// </summary>
        public virtual void UpdateRepositoryUsers(Guid repositoryId, IEnumerable<RepositoryAssignmentEntity> itemList, UserEntity[] allUsers = null)
        {
            if (allUsers == null)
            {
                allUsers = UserManager.GetAllUsers();
            }

            foreach (RepositoryAssignmentEntity gridItem in itemList)
            {
                var user = allUsers.FirstOrDefault(u => u.ID == gridItem.UserId);
                if (user != null)
                {
                    UpdateRepositoryAssignment(repositoryId, user, gridItem);
                    this.ProcessSaveUser(user, this.SaveUser(user, true, null, new SaveUserInfoAdvancedCustomData(), this.GetUserGroupInfos(user.ID), SaveUserElement.Repositories));
                }
            }
        }

        /// <summary>
        /// Walks the users rather than the assignments, so assignments for users not in users are
        /// ignored; for each matched user the role ID is added to CustomRoles or removed from it.
        /// </summary>
        public virtual void UpdateRoleUsers(Guid roleId, RoleAssignment[] assignments, UserEntity[] users = null)
        {
            if (users == null)
            {
                users = UserManager.GetAllUsers();
            }

            var roleIdString = roleId.ToString();

            foreach (var user in users)
            {
                var assignment = assignments.FirstOrDefault(a => a.UserId == user.ID);
                if (assignment != null)
                {
                    var cs = user.UserSecurity.GetCustomSecurityObject();

                    if (assignment.IsMember)
                    {
                        cs.CustomRoles = cs.CustomRoles.AddToArrayDistinct(roleIdString);
                    }
                    else
                    {
                        cs.CustomRoles = cs.CustomRoles.Remove(roleIdString);
                    }

                    // Serializing the changed object and comparing it with the stored string
                    // detects unchanged users; only a differing string is written back and saved
                    // with the CustomSecurity element.
                    var customSecurity = SerializationManager.SaveObjectToString(cs);

                    if (user.UserSecurity.CustomSecurity != customSecurity)
                    {
                        user.UserSecurity.CustomSecurity = customSecurity;
                        this.ProcessSaveUser(user, this.SaveUser(user, true, null, new SaveUserInfoAdvancedCustomData(), this.GetUserGroupInfos(user.ID), SaveUserElement.CustomSecurity));
                    }
                }
            }
        }

        /// <summary>
        /// Applies a grid of security group rights to non-administrator users: any granted right
        /// makes the user a group member, and each withheld right becomes a deny entry under the
        /// group's ID.
        /// </summary>
        public virtual void UpdateSecurityGroupUsers(Guid securityGroupId, IEnumerable<SecurityGroupAssignment> assignments, UserEntity[] users = null)
        {
            if (users == null)
            {
                users = UserManager.GetAllUsers();
            }

            // Materialized once so the per-user FirstOrDefault does not enumerate the source
            // again; an array that is passed in is used as it is.
            var asArray = assignments as SecurityGroupAssignment[] ?? assignments.ToArray();

            // Created for the whole loop and disposed when the block is left, including when an
            // exception leaves it.
            using (new UserSaveFailedCommandsDisabler())
            {
                foreach (var user in users)
                {
                    // Administrators are skipped, and GetSecurityGroupAssignments shows them with
                    // all rights regardless of their group data.
                    if (!user.UserSecurity.IsAdministrator)
                    {
                        var assignment = asArray.FirstOrDefault(a => a.UserId == user.ID);
                        if (assignment != null)
                        {
                            var userGroups = this.GetUserGroupInfos(user.ID);
                            // Snapshot of the group list before any change, compared as serialized
                            // text afterwards to tell whether membership changed.
                            var groupsStart = SerializationManager.SaveObjectToString(userGroups);
                            var cs = user.UserSecurity.GetCustomSecurityObject();
                            var securityGroupIdString = securityGroupId.ToString();

                            // Any granted right, even View alone, makes the user a member. E.g.
                            // View only: the group is added, and its ID goes into DenyAdd,
                            // DenyEdit and DenyDelete, which GetSecurityGroupAssignments reads
                            // back as view-only.
                            if (assignment.View || assignment.Add || assignment.Edit || assignment.Delete)
                            {
                                userGroups = userGroups.AddToArrayDistinct(securityGroupId);

                                if (assignment.Add)
                                {
                                    cs.DenyAdd = cs.DenyAdd.Remove(securityGroupIdString);
                                    // Granting also sets the user's general CanAdd flag, and the
                                    // Edit and Delete branches below do the same for their flags;
                                    // withholding leaves those flags as they were and only adds
                                    // the deny entry.
                                    user.UserSecurity.CanAdd = true;
                                }
                                else
                                {
                                    cs.DenyAdd = cs.DenyAdd.AddToArrayDistinct(securityGroupIdString);
                                }

                                if (assignment.Edit)
                                {
                                    cs.DenyEdit = cs.DenyEdit.Remove(securityGroupIdString);
                                    user.UserSecurity.CanEdit = true;
                                }
                                else
                                {
                                    cs.DenyEdit = cs.DenyEdit.AddToArrayDistinct(securityGroupIdString);
                                }

                                if (assignment.Delete)
                                {
                                    cs.DenyDelete = cs.DenyDelete.Remove(securityGroupIdString);
                                    user.UserSecurity.CanDelete = true;
                                }
                                else
                                {
                                    cs.DenyDelete = cs.DenyDelete.AddToArrayDistinct(securityGroupIdString);
                                }
                            }
                            else
                            {
                                // No right at all: the user leaves the group and its deny entries
                                // are dropped, so none remain if the user is added again later.
                                userGroups = userGroups.Remove(securityGroupId);
                                cs.DenyAdd = cs.DenyAdd.Remove(securityGroupIdString);
                                cs.DenyEdit = cs.DenyEdit.Remove(securityGroupIdString);
                                cs.DenyDelete = cs.DenyDelete.Remove(securityGroupIdString);
                            }

                            var customSecurity = SerializationManager.SaveObjectToString(cs);
                            var groupsEnd = SerializationManager.SaveObjectToString(userGroups);
                            // A save happens when either serialized form differs from its starting
                            // text; it passes the new group list and the Groups element.
                            if (user.UserSecurity.CustomSecurity != customSecurity || groupsStart != groupsEnd)
                            {
                                user.UserSecurity.CustomSecurity = customSecurity;
                                this.ProcessSaveUser(user, this.SaveUser(user, true, null, new SaveUserInfoAdvancedCustomData(), userGroups, SaveUserElement.Groups));
                            }
                        }
                    }
                }
            }
        }

        public virtual bool UpdateUserName(UserEntity user)
        {
            return false;
        }

        /// <summary>
        /// This overload accepts any input in the base class.
        /// </summary>
        public virtual bool ValidateOfflinePassword(SecurityInfo securityInfo)
        {
            return true;
        }

        /// <summary>
        /// Compares a stored hash with a hash of the password's plain text; an empty hash or an
        /// empty password fails before any hashing.
        /// </summary>
        public virtual bool ValidateOfflinePassword(string offlineHash, SecureString password)
        {
            if (string.IsNullOrEmpty(offlineHash))
            {
                return false;
            }

            if (password.IsNullOrEmpty())
            {
                return false;
            }

            // The SecureString is turned into a plain string for
            // UnsafeEncryptionManager.CreateHash, and the two hashes must match as strings, case
            // included.
            return offlineHash == UnsafeEncryptionManager.CreateHash(password.FromSecureString());
        }

        public virtual bool ValidateUserName(string userName, bool integratedSecurity, bool isNew)
        {
            return true;
        }

        /// <summary>
        /// Builds one row per user for a repository, keyed by UserSecurity.ID; a null or empty
        /// array yields an empty array, not null.
        /// </summary>
        protected static RepositoryAssignmentEntity[] CreateRepositoryAssignmentEntities(Guid repositoryId, UserEntity[] users)
        {
            if (users.IsNullOrEmpty())
            {
                return new RepositoryAssignmentEntity[0];
            }

            var trustees = new List<RepositoryAssignmentEntity>();

            foreach (var user in users)
            {
                var ra = new RepositoryAssignmentEntity();
                ra.RepositoryId = repositoryId;
                ra.UserId = user.UserSecurity.ID;
                ra.Name = user.UserSecurity.Name;
                ra.Description = user.UserAccount.FullName;
                ra.IsAdministrator = user.UserSecurity.IsAdministrator;
                // Administrators count as members of every repository without a lookup; other
                // users are members when their repository list holds this ID.
                ra.IsMember = user.UserSecurity.IsAdministrator || user.UserSecurity.GetRepositories().Any(x => x.ID == repositoryId);
                ra.IsRole = user.UserSecurity.UserType == UserType.Role;
                ra.Email = user.UserAccount.Email;
                ra.GravatarEmail = user.UserProfile.GravatarEmail;

                trustees.Add(ra);
            }

            return trustees.ToArray();
        }

        /// <summary>
        /// Derived classes return the URL for a mode; null here means there is no web UI.
        /// </summary>
        protected virtual string GetWebUIUrl(SecurityManagementOpenMode mode)
        {
            return null;
        }

        /// <summary>
        /// Drops empty serial entries first, then adds the item's serial if it is missing (member)
        /// or removes every copy of it (not a member), and writes the list back only on a change.
        /// E.g. serials A and an empty one, with item A not a member: the empty one is filtered
        /// out, A is removed, changed is set, and an empty list is saved.
        /// </summary>
        private static void UpdateLicenseAssignment(UserEntity user, LicenseAssignmentEntity item)
        {
            var serials = user.UserSecurity.GetSerials().ToList();
            serials = serials.Where(s => !string.IsNullOrEmpty(s.Serial)).ToList();
            var changed = false;
            if (item.IsMember)
            {
                if (!serials.Exists(r => r.Serial == item.Serial))
                {
                    changed = true;
                    serials.Add(new UserSerial { Serial = item.Serial });
                }
            }
            else
            {
                // ToList copies the matches first, so removing from serials inside ForEach does
                // not alter the sequence being looped over.
                serials.Where(s => s.Serial == item.Serial).ToList().ForEach(s =>
                {
                    changed = true;
                    serials.Remove(s);
                });
            }

            // Without a change nothing is written, so the empty entries filtered out above stay in
            // storage.
            if (changed)
            {
                user.UserSecurity.SaveSerials(serials.ToArray());
            }
        }

        /// <summary>
        /// Adds the repository if it is missing, or removes its first matching entry, then writes
        /// the list back even when nothing changed.
        /// </summary>
        private static void UpdateRepositoryAssignment(Guid repositoryId, UserEntity user, RepositoryAssignmentEntity gridItem)
        {
            var repositories = user.UserSecurity.GetRepositories().ToList();
            if (gridItem.IsMember)
            {
                if (!repositories.Exists(r => r.ID == repositoryId))
                {
                    repositories.Add(new Repository(repositoryId));
                }
            }
            else
            {
                var index = repositories.FindIndex(r => r.ID == repositoryId);
                if (index >= 0)
                {
                    repositories.RemoveAt(index);
                }
            }
            user.UserSecurity.SaveRepositories(repositories.ToArray());
        }

        /// <summary>
        /// Only Error shows a message; New and Updated are logged, and any other result passes
        /// silently, unlike ProcessSaveUser.
        /// </summary>
        private void ProcessSaveRole(RoleEntity role, SaveDataRowResult saveDataRowResult)
        {
            switch (saveDataRowResult)
            {
                case SaveDataRowResult.Error:
                    UIManager.ShowErrorMessage(MsgResources.UnableToSaveRole);
                    break;
                case SaveDataRowResult.New:
                    LogManager.LogRoleAdded(role);
                    break;
                case SaveDataRowResult.Updated:
                    LogManager.LogRoleEdited(role);
                    break;
            }
        }

        /// <summary>
        /// Any result other than New or Updated, not only Error, shows the unable-to-save-user
        /// message.
        /// </summary>
        private void ProcessSaveUser(UserEntity user, SaveDataRowResult saveDataRowResult)
        {
            switch (saveDataRowResult)
            {
                case SaveDataRowResult.New:
                    LogManager.LogUserAdded(user);
                    break;
                case SaveDataRowResult.Updated:
                    LogManager.LogUserEdited(user);
                    break;
                default:
                    UIManager.ShowErrorMessage(MsgResources.UnableToSaveUser);
                    break;
            }
        }
        #endregion
        #region Nested Classes

        /// <summary>
        /// Every save in this class passes the parameterless form, so CreateLogin and
        /// IntegratedSecurity stay false there.
        /// </summary>
        public class SaveUserInfoAdvancedCustomData : SaveUserInfoCustomData
        {
            #region Methods

            public SaveUserInfoAdvancedCustomData()
            {
            }

            public SaveUserInfoAdvancedCustomData(bool createLogin, bool integratedSecurity)
            {
                this.CreateLogin = createLogin;
                this.IntegratedSecurity = integratedSecurity;
            }

            #endregion

            #region Properties

            public bool CreateLogin { get; set; }
            public bool IntegratedSecurity { get; set; }

            #endregion
        }

        /// <summary>
        /// Holds no data of its own; SaveUser takes this type as its parameter, and the advanced
        /// subclass carries the login options.
        /// </summary>
        public class SaveUserInfoCustomData
        {
            #region Methods

            public SaveUserInfoCustomData()
            {
            }

            #endregion
        }

        #endregion
    }
}
