/*
 * Implements ISecurityManager for the currently connected data source. Most members forward to
 * static managers (SecurityManager, UserManager, RoleManager, RepositoryManager, GroupInfoManager,
 * LogManager, DataSourceManager) or read ConnectionManager.DataSource and the engine's
 * DataSourceSettings. The class holds no fields, so each property and method reads live static
 * state at call time, and a change of data source changes what an existing instance reports.
 * Capability flags tell callers which security features to offer, the Get, Save, Delete and Update
 * methods do the work, and the Log methods only write audit entries. ResetPassword and
 * SaveTwoFactorInfo add small steps of their own around the forwarded call.
 */
using System;
using System.Collections.Generic;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using static Daldevel.RemoteDesktopManager.Business.DataSources.SecuritySubDataSource;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Business.Models;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// Stateless adapter with no fields of its own, so any number of instances report the same
    /// values.
    /// </summary>
    public class CurrentDataSourceSecurityManager : ISecurityManager
    {
        #region Fields & Properties (public)

        /// <summary>
        /// Flags are evaluated on every read and never cached, so they follow whatever the static
        /// managers hold at that moment.
        /// </summary>
        public bool CanUserSaveAzureADUser => SecurityManager.CanUserSaveAzureADUser;

        /// <summary>
        /// Unlike most flags, this one, IsDisableSqlUserManagementSupported and IsLicensesSupported
        /// come from the data source object rather than from SecurityManager.
        /// </summary>
        public DataSourceType DataSourceType => ConnectionManager.DataSource.DataSourceType;

        /// <summary>
        /// This value and UseLegacySecurity are settings stored with the data source, read through
        /// EngineCurrencyManager.DataSourceEngine.
        /// </summary>
        public TwoFactorAuthenticationType DefaultTwoFactorAuthentication => EngineCurrencyManager.DataSourceEngine.DataSourceSettings.DefaultTwoFactorAuthentication;

        public bool IsActiveDirectoryRoleSupported => SecurityManager.IsActiveDirectoryRoleSupported;

        /// <summary>
        /// Exposed under a different name: it maps to SecurityManager.IsHasAccessSupported.
        /// </summary>
        public bool IsApplicationAccessSupported => SecurityManager.IsHasAccessSupported;

        public bool IsContainedDatabaseUserSupported => SecurityManager.IsContainedDatabaseUserSupported;

        public bool IsUserEmailRequired => SecurityManager.IsUserEmailRequired;

        public bool IsCreateDatabaseLoginSupported => SecurityManager.IsCreateDatabaseLoginSupported;

        public bool IsCustomRoleSupported => SecurityManager.IsCustomRoleSupported;

        public bool IsDataSourceExpired => SecurityManager.IsDataSourceExpired;

        public bool IsDisableSqlUserManagementSupported => ConnectionManager.DataSource.IsDisableSqlUserManagementSupported;

        public bool IsDisableUserSupported => SecurityManager.IsDisableUserSupported;

        public bool IsEntryExpiringNotificationSupported => SecurityManager.IsEntryExpiringNotificationSupported;

        public bool IsFixSqlLoginSupported => SecurityManager.IsFixSqlLoginSupported;

        /// <summary>
        /// Repository capabilities come from RepositoryManager, not SecurityManager.
        /// </summary>
        public bool IsGetRepositoryNameSupported => RepositoryManager.IsGetRepositoryNameSupported;

        /// <summary>
        /// Maps to SecurityManager.IsUserProfileJobTitleSupported, under a shorter name.
        /// </summary>
        public bool IsJobTitleSupported => SecurityManager.IsUserProfileJobTitleSupported;

        public bool IsLicensesSupported => ConnectionManager.DataSource.Security.IsLicensesSupported;

        public bool IsLoginEmailSupported => SecurityManager.IsLoginEmailSupported;

        public bool IsMaximumUserReached => SecurityManager.IsMaximumUserReached;

        public bool IsRepositorySupported => RepositoryManager.IsSupported;

        public bool IsResetPasswordAllowed => SecurityManager.IsResetPasswordAllowed;

        public bool IsRoleSupported => SecurityManager.IsRoleSupported;

        public bool IsSecurityHistorySupported => SecurityManager.IsSecurityHistorySupported;

        public bool IsSQLWindowsAuthenticationSupported => SecurityManager.IsSQLWindowsAuthenticationSupported;

        public bool IsTlsOptionSupported => SecurityManager.IsTlsOptionSupported;

        public bool IsTwoFactorSupported => SecurityManager.IsTwoFactorSupported;

        public bool IsUnlockUsersSupported => SecurityManager.IsUnlockUsersSupported;

        public bool IsUserEmailInviteSupported => SecurityManager.IsUserEmailInviteSupported;

        public bool IsUserLicenceTypeModeSupported => SecurityManager.IsUserLicenceTypeModeSupported;

        public bool IsUserMustChangePasswordAtNextLogonSupported => SecurityManager.IsUserMustChangePasswordAtNextLogonSupported;

        public bool IsUserProfilePhoneNumbersSupported => SecurityManager.IsUserProfilePhoneNumbersSupported;

        public bool IsUserProfileSupported => SecurityManager.IsUserProfileSupported;

        public bool IsUserRenameSupported => SecurityManager.IsUserRenameSupported;

        public bool IsWindowsAuthenticationSupported => SecurityManager.IsWindowsAuthenticationSupported;

        public bool UseLegacySecurity => EngineCurrencyManager.DataSourceEngine.DataSourceSettings.UseLegacySecurity;

        /// <summary>
        /// A constant false that forwards to nothing.
        /// </summary>
        public bool IsDPSConsole => false;
        #endregion
        #region Methods (public)

        /// <summary>
        /// Delete methods return the manager's bool unchanged. This method writes no log entry
        /// itself; LogGroupDeleted is a separate call.
        /// </summary>
        public bool DeleteGroupInfo(Guid groupInfoID)
        {
            return GroupInfoManager.DeleteGroupInfo(groupInfoID);
        }

        public bool DeleteLicense(DataSourceLicense license)
        {
            return SecurityManager.DeleteLicense(license);
        }

        public bool DeleteRepository(Guid repositoryID, Guid? newRepositoryID)
        {
            return RepositoryManager.DeleteRepository(repositoryID, newRepositoryID);
        }

        public bool DeleteRole(RoleEntity role)
        {
            return RoleManager.DeleteRole(role);
        }

        public bool DeleteUser(UserEntity user)
        {
            return UserManager.DeleteUser(user);
        }

        public bool FixSqlLogin(UserEntity user)
        {
            return SecurityManager.FixSqlLogin(user);
        }

        public GroupInfoEntity[] GetAllGroupInfos()
        {
            return GroupInfoManager.GetAllGroupInfos();
        }

        /// <summary>
        /// Passes a fixed true flag to RepositoryManager.GetAllRepositories.
        /// </summary>
        public RepositoryEntity[] GetAllRepositories()
        {
            return RepositoryManager.GetAllRepositories(true);
        }

        /// <summary>
        /// Passes a fixed true flag to RoleManager.GetAllRoles.
        /// </summary>
        public RoleEntity[] GetAllRoles(bool checkWithDomain = false)
        {
            return RoleManager.GetAllRoles(true);
        }

        /// <summary>
        /// useCache is forwarded as given, and the default of true applies when the caller omits
        /// it.
        /// </summary>
        public UserEntity[] GetAllUsers(bool useCache = true)
        {
            return UserManager.GetAllUsers(useCache);
        }

        /// <summary>
        /// Licenses are read from the data source settings, while saving, deleting and log entries
        /// for them go through SecurityManager and LogManager.
        /// </summary>
        public DataSourceLicense[] GetLicenses()
        {
            return EngineCurrencyManager.DataSourceEngine.DataSourceSettings.Licenses;
        }

        public LicenseAssignmentEntity[] GetLicenseUsers(string serial)
        {
            return UserManager.GetLicenseUsers(serial);
        }

        public RepositoryEntity[] GetMyRepositories()
        {
            // Order matters here. Refresh(false) runs before Repositories is read, so the returned
            // array reflects that refresh rather than an earlier one.
            RepositoryManager.Refresh(false);
            return RepositoryManager.Repositories;
        }

        public RepositoryAssignmentEntity[] GetRepositoryRoles(Guid repositoryId)
        {
            return SecurityManager.GetRepositoryRoles(repositoryId);
        }

        public RepositoryAssignmentEntity[] GetRepositoryUsers(Guid repositoryId)
        {
            return SecurityManager.GetRepositoryUsers(repositoryId);
        }

        public RoleAssignment[] GetRoleAssignments(Guid roleId)
        {
            return SecurityManager.GetRoleAssignments(roleId);
        }

        public SecurityGroupAssignment[] GetSecurityGroupAssignments(Guid securityGroupId)
        {
            return SecurityManager.GetSecurityGroupAssignments(securityGroupId);
        }

        /// <summary>
        /// Two-factor info is read by Guid, while SaveTwoFactorInfo and SetResetTwoFactor pass a
        /// string id to SecurityManager.
        /// </summary>
        public TwoFactorInfo GetTwoFactorInfo(Guid userInfoID)
        {
            return SecurityManager.GetTwoFactorInfo(userInfoID);
        }

        public Guid[] GetUserGroupInfos(Guid userInfoID, bool useCache = true)
        {
            return SecurityManager.GetUserGroupInfos(userInfoID, useCache);
        }

        public IEnumerable<UserListItem> GetUsersList(bool useCache = true)
        {
            return UserManager.GetUsersList(useCache);
        }

        public string[] GetUsersLocked()
        {
            return SecurityManager.GetUsersLocked();
        }

        public Guid[] GetUsersWithSubscription(bool useCache = true)
        {
            return UserManager.GetUsersWithSubscription(useCache);
        }

        /// <summary>
        /// User templates come from the data source's Security object instead of SecurityManager.
        /// </summary>
        public UserInfoTemplate[] GetUserTemplates()
        {
            return ConnectionManager.DataSource.Security.GetUserTemplates();
        }

        public bool IsRepositoryEmpty(Guid repositoryID)
        {
            return RepositoryManager.IsRepositoryEmpty(repositoryID);
        }

        /// <summary>
        /// The Log methods only forward to LogManager. They do not save, edit or delete the entity
        /// they describe.
        /// </summary>
        public void LogGroupAdded(GroupInfoEntity groupInfo)
        {
            LogManager.LogGroupAdded(groupInfo);
        }

        public void LogGroupDeleted(GroupInfoEntity groupInfo)
        {
            LogManager.LogGroupDeleted(groupInfo);
        }

        public void LogGroupEdited(GroupInfoEntity groupInfo)
        {
            LogManager.LogGroupEdited(groupInfo);
        }

        public void LogLicenseAdded(DataSourceLicense license)
        {
            LogManager.LogLicenseAdded(license);
        }

        public void LogLicenseDeleted(DataSourceLicense license)
        {
            LogManager.LogLicenseDeleted(license);
        }

        public void LogLicenseEdited(DataSourceLicense license)
        {
            LogManager.LogLicenseEdited(license);
        }

        public void LogRepositoryAdded(RepositoryEntity repository)
        {
            LogManager.LogRepositoryAdded(repository);
        }

        public void LogRepositoryDeleted(RepositoryEntity repository)
        {
            LogManager.LogRepositoryDeleted(repository);
        }

        public void LogRepositoryEdited(RepositoryEntity repository)
        {
            LogManager.LogRepositoryEdited(repository);
        }

        public void LogRoleAdded(RoleEntity role)
        {
            LogManager.LogRoleAdded(role);
        }

        public void LogRoleDeleted(RoleEntity role)
        {
            LogManager.LogRoleDeleted(role);
        }

        public void LogRoleEdited(RoleEntity role)
        {
            LogManager.LogRoleEdited(role);
        }

        /// <summary>
        /// details is optional and is forwarded as null when omitted.
        /// </summary>
        public void LogUserAdded(UserEntity user, string details = null)
        {
            LogManager.LogUserAdded(user, details);
        }

        public void LogUserDeleted(UserEntity user)
        {
            LogManager.LogUserDeleted(user);
        }

        public void LogUserEdited(UserEntity user)
        {
            LogManager.LogUserEdited(user);
        }

        /// <summary>
        /// Forwards to DataSourceManager and returns its string unchanged.
        /// </summary>
        public string ProcessDataSourceSettingSerial()
        {
            return DataSourceManager.ProcessDataSourceSettingSerial();
        }

        public bool ResetPassword(UserEntity user, string newPassword)
        {
            // The reset runs first and the log entry is written afterwards, whether result is true
            // or false. If SecurityManager.ResetPassword throws, no log entry is written.
            bool result = SecurityManager.ResetPassword(user, newPassword);

            LogManager.LogUserResetPassword(user);

            return result;
        }

        public SaveDataRowResult SaveGroupInfo(GroupInfoEntity groupInfo)
        {
            return GroupInfoManager.SaveGroupInfo(groupInfo);
        }

        public SaveDataRowResult SaveLicense(DataSourceLicense license)
        {
            return SecurityManager.SaveLicense(license);
        }

        public SaveDataRowResult SaveRepository(RepositoryEntity repository)
        {
            return RepositoryManager.SaveRepository(repository);
        }

        public SaveDataRowResult SaveRole(RoleEntity role, Guid[] userGroupInfos, SaveRoleElement saveElement)
        {
            return RoleManager.SaveRole(role, userGroupInfos, saveElement);
        }

        public bool SaveTwoFactorInfo(Guid userInfoID, TwoFactorInfo info)
        {
            // A null info is treated as nothing to save and reported as success, without calling
            // SecurityManager.
            if (info == null)
            {
                return true;
            }

            // The Guid is converted to its string form because SecurityManager.SaveTwoFactorInfo
            // receives a string id here.
            return SecurityManager.SaveTwoFactorInfo(userInfoID.ToString(), info);
        }

        public SaveDataRowResult SaveUser(UserEntity user, bool editMode, string password, SaveUserInfoCustomData customData, Guid[] userGroupInfos, SaveUserElement saveElement)
        {
            // Forwards all six arguments unchanged. UserManager interprets editMode and
            // saveElement.
            return UserManager.SaveUser(user, editMode, password, customData, userGroupInfos, saveElement);
        }

        /// <summary>
        /// Takes the user id as a string, unlike the Guid-based GetTwoFactorInfo.
        /// </summary>
        public void SetResetTwoFactor(string userID, bool resetTwoFactor)
        {
            SecurityManager.SetResetTwoFactor(userID, resetTwoFactor);
        }

        public ServerUserType[] SupportedServerUserTypes()
        {
            return SecurityManager.SupportedServerUserTypes();
        }

        /// <summary>
        /// Takes a string array, the same type that GetUsersLocked returns.
        /// </summary>
        public SaveDataRowResult UnlockUsers(string[] users)
        {
            return SecurityManager.UnlockUsers(users);
        }

        public void UpdateLicenseUsers(string serial, LicenseAssignmentEntity[] itemList)
        {
            // The Update methods hand the whole assignment list for the given id to
            // SecurityManager. How existing assignments are replaced or merged is decided there.
            SecurityManager.UpdateLicenseUsers(serial, itemList);
        }

        public void UpdateRepositoryRoles(Guid repositoryId, IEnumerable<RepositoryAssignmentEntity> itemList)
        {
            SecurityManager.UpdateRepositoryRoles(repositoryId, itemList);
        }

        public void UpdateRepositoryUsers(Guid repositoryId, IEnumerable<RepositoryAssignmentEntity> itemList)
        {
            SecurityManager.UpdateRepositoryUsers(repositoryId, itemList);
        }

        public void UpdateRoleUsers(Guid roleId, IEnumerable<RoleAssignment> itemList)
        {
            SecurityManager.UpdateRoleUsers(roleId, itemList);
        }

        public void UpdateSecurityGroupUsers(Guid securityGroupId, IEnumerable<SecurityGroupAssignment> assignments)
        {
            SecurityManager.UpdateSecurityGroupUsers(securityGroupId, assignments);
        }

        public bool UpdateUserName(UserEntity user)
        {
            return SecurityManager.UpdateUserName(user);
        }

        public bool ValidateUserName(string userName, bool isWindowsAuthentication, bool isNew)
        {
            // isWindowsAuthentication and isNew are passed through so that SecurityManager can
            // apply its own validation rules.
            return SecurityManager.ValidateUserName(userName, isWindowsAuthentication, isNew);
        }

        #endregion
    }
}
