/*
 * Adapts static managers into one instance that serves both the security and the encryption
 * service interfaces. Each member forwards its arguments to a manager such as SecurityManager,
 * UnsafeEncryptionManager, PasswordQualityHelper, UserManager or RoleManager and returns the
 * result unchanged, and the class keeps no state of its own. The only logic it adds is picking a
 * password strength method from the data source settings.
 */
using System;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Managers;
using System.Data;

namespace Daldevel.RemoteDesktopManager.Services
{
    internal class BusinessSecurityService : IBusinessSecurityService, IBusinessEncryptionService
    {
        /// <summary>
        /// Read from SecurityManager on each access, so these properties follow any change of the
        /// logged-in user rather than holding a copy here.
        /// </summary>
        public string CurrentLoggedUserName { get { return SecurityManager.CurrentLoggedUserName; } }

        public string CurrentUserInfoID { get { return SecurityManager.UserInfoIDValue ; } }

        public string CurrentWindowsUserName { get { return SecurityManager.CurrentWindowsUserName; } }

        public bool IsAdministrator { get { return SecurityManager.IsAdministrator; } }

        public string CalculateMD5(byte[] image)
        {
            return UnsafeEncryptionManager.CalculateMD5(image);
        }

        public string DecryptBasic(string cipherText, string code)
        {
            return UnsafeEncryptionManager.Deobfuscate(cipherText, code);
        }

        public byte[] DecryptWithSalt(byte[] cipherText, string passPhrase, string saltValue)
        {
            return UnsafeEncryptionManager.DecryptWithSalt(cipherText, passPhrase, saltValue);
        }

        public string DecryptWithSalt(string plainText, string passPhrase, string saltValue)
        {
            return UnsafeEncryptionManager.DecryptWithSalt(plainText, passPhrase, saltValue);
        }

        public string EncryptBasic(string text, string code)
        {
            return UnsafeEncryptionManager.Obfuscate(text, code);
        }

        public byte[] EncryptWithSalt(byte[] plainText, string passPhrase, string saltValue)
        {
            return UnsafeEncryptionManager.EncryptWithSalt(plainText, passPhrase, saltValue);
        }

        public string EncryptWithSalt(string plainText, string passPhrase, string saltValue)
        {
            return UnsafeEncryptionManager.EncryptWithSalt(plainText, passPhrase, saltValue);
        }

        public int EstimatePasswordWithGoogleMethod(string password)
        {
            // Despite its name, the method follows the configured PasswordStrengthMethod: Google
            // uses the Google estimate, Default and Zxcvbn use zxcvbn, and any other value falls
            // back to Google; so with Default set, a call here returns the zxcvbn score.
            switch (ConnectionManager.DataSourceSettings.PasswordStrengthMethod)
            {
                case PasswordStrengthCalculator.Google:
                    return PasswordQualityHelper.EstimatePasswordWithGoogleMethod(password);
                case PasswordStrengthCalculator.Default:
                case PasswordStrengthCalculator.Zxcvbn:
                    return PasswordQualityHelper.EstimatePasswordWithZxcvbnMethod(password);
                default:
                    return PasswordQualityHelper.EstimatePasswordWithGoogleMethod(password);
            }
        }

        public int EstimatePasswordWithZxcvbnMethod(string password)
        {
            // Uses zxcvbn whatever the data source setting says.
            return PasswordQualityHelper.EstimatePasswordWithZxcvbnMethod(password);
        }

        public string FormatCustomSecurityRoles(string[] roles)
        {
            return SecurityRoleManager.FormatRoles(roles);
        }

        public GroupInfoEntity[] GetAllGroupInfos()
        {
            return GroupInfoManager.GetAllGroupInfos();
        }

        public RoleEntity[] GetAllRoles()
        {
            // GetAllRoles and GetAllUsers both pass true to their manager, and the interface
            // members take no argument to change it.
            return RoleManager.GetAllRoles(true);
        }

        public UserEntity[] GetAllUsers()
        {
            return UserManager.GetAllUsers(true);
        }

        public int? GetAppearanceCount(string password)
        {
            return PasswordQualityHelper.GetAppearanceCount(password);
        }

        public string GetDeletePermissions(Connection connection)
        {
            return SecurityManager.GetDeletePermissions(connection);
        }

        public string GetEditPermissions(Connection connection)
        {
            return SecurityManager.GetEditPermissions(connection);
        }

        public LicenseAssignmentEntity[] GetLicenseActiveUsers(string serial)
        {
            // Goes through the DefaultManager instance rather than a static call like the other
            // SecurityManager members.
            return SecurityManager.DefaultManager.GetLicenseUsers(serial);
        }

        public PasswordPwnedResult GetPasswordPwned(string value)
        {
            return PwnedManager.IsPasswordPwned(value);
        }

        public string GetPasswordQualityString(int value)
        {
            return PasswordStrengthManager.GetQualityText(value);
        }

        public string GetRoleName(string roleID)
        {
           return RoleManager.GetRoleName(roleID);
        }

        public string GetSecurityGroupName(Guid securityGroup, GroupInfoEntity[] allGroupInfos)
        {
            return SecurityManager.GetSecurityGroupName(securityGroup, allGroupInfos);
        }

        public string GetSecurityGroupNames(Connection connection)
        {
            // The connection's group names come back as one string joined with a comma and a
            // space.
            return SecurityManager.GetSecurityGroupNames(connection, ", ");
        }

        public DataTable GetUserGroupInfosForAdministration()
        {
            return SecurityManager.GetUserGroupInfosForAdministration();
        }

        public string GetUsernameByUserInfoID(Guid userInfoID)
        {
            return UserManager.GetUserNameByUserInfoID(userInfoID);
        }

        public string GetViewPermissions(Connection connection)
        {
            return SecurityManager.GetViewPermissions(connection);
        }
    }
}
