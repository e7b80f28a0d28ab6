/*
 * Builds an audit entry for administrative changes to users, security groups, roles, repositories,
 * licenses and the vault master password. The constructor ties the entry to the current
 * RepositoryManager.RepositoryID. It fills Message either from the caller's text or, through
 * GetMessage, from the localized resource string that matches the ConnectionLogMessage value.
 */
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// The base constructor stamps the local and UTC start times and sets HandleException to true
    /// before this constructor's body runs.
    /// </summary>
    public class LogAdministrationAuditInfo : LogAuditInfo
    {
        #region ctor

        /// <summary>
        /// A null message selects the resource text for logMessage, and any non-null message is
        /// used as given. LogMessage is stored in both cases.
        /// </summary>
        public LogAdministrationAuditInfo(string dataSourceId, ConnectionLogMessage logMessage, string name, string message = null) : base(dataSourceId, RepositoryManager.RepositoryID)
        {
            if (message == null)
            {
                this.Message = GetMessage(logMessage);
            }
            else
            {
                Message = message;
            }

            this.Name = name;
            this.LogMessage = logMessage;
        }
        #endregion

        #region Prop
        /// <summary>
        /// Keeps the event kind available even when a custom text has replaced the resource string
        /// in Message.
        /// </summary>
        public ConnectionLogMessage LogMessage
        {
            get; protected set;
        }

        public string Name
        {
            get; private set;
        }
        #endregion
        #region Method
        /// <summary>
        /// Maps each listed administrative event to its resource string. ChangeVaultMasterPassword
        /// maps to the VaultMasterPasswordChanged resource, whose name does not match the enum
        /// member.
        /// </summary>
        private static string GetMessage(ConnectionLogMessage logMessage)
        {
            switch (logMessage)
            {
                case ConnectionLogMessage.UserAdded:
                    return BusinessResources.ConnectionLogMessage_UserAdded;
                case ConnectionLogMessage.UserDeleted:
                    return BusinessResources.ConnectionLogMessage_UserDeleted;
                case ConnectionLogMessage.UserEdited:
                    return BusinessResources.ConnectionLogMessage_UserEdited;
                case ConnectionLogMessage.UserResetPassword:
                    return BusinessResources.ConnectionLogMessage_UserResetPassword;
                case ConnectionLogMessage.SecurityGroupAdded:
                    return BusinessResources.ConnectionLogMessage_SecurityGroupAdded;
                case ConnectionLogMessage.SecurityGroupDeleted:
                    return BusinessResources.ConnectionLogMessage_SecurityGroupDeleted;
                case ConnectionLogMessage.SecurityGroupEdited:
                    return BusinessResources.ConnectionLogMessage_SecurityGroupEdited;
                case ConnectionLogMessage.RoleAdded:
                    return BusinessResources.ConnectionLogMessage_RoleAdded;
                case ConnectionLogMessage.RoleDeleted:
                    return BusinessResources.ConnectionLogMessage_RoleDeleted;
                case ConnectionLogMessage.RoleEdited:
                    return BusinessResources.ConnectionLogMessage_RoleEdited;
                case ConnectionLogMessage.RepositoryAdded:
                    return BusinessResources.ConnectionLogMessage_RepositoryAdded;
                case ConnectionLogMessage.RepositoryDeleted:
                    return BusinessResources.ConnectionLogMessage_RepositoryDeleted;
                case ConnectionLogMessage.RepositoryEdited:
                    return BusinessResources.ConnectionLogMessage_RepositoryEdited;
                case ConnectionLogMessage.ConnectionHistoryVersionReset:
                    return BusinessResources.ConnectionLogMessage_ConnectionHistoryVersionReset;
                case ConnectionLogMessage.LicenseAdded:
                    return BusinessResources.ConnectionLogMessage_LicenseAdded;
                case ConnectionLogMessage.LicenseEdited:
                    return BusinessResources.ConnectionLogMessage_LicenseEdited;
                case ConnectionLogMessage.LicenseDeleted:
                    return BusinessResources.ConnectionLogMessage_LicenseDeleted;
                case ConnectionLogMessage.ChangeVaultMasterPassword:
                    return BusinessResources.ConnectionLogMessage_VaultMasterPasswordChanged;
            }

            // Any value without a case, such as ConnectionOpened, falls through to an empty
            // message instead of throwing.
            return string.Empty;
        }
        #endregion
    }
}
