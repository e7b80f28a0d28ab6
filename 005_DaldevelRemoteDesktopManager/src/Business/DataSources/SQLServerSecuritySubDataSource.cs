/*
 * Manages users, logins and permissions for a SQL Server or Azure SQL repository, acting as the
 * security part of the connection data source it reaches through Parent. Capability properties
 * report what is offered, and the current user name, server role checks and connection facts are
 * cached in private fields after their first query. Saving a user writes the application tables
 * inside one transaction, then issues GRANT, DENY and REVOKE statements through SetSecurity on the
 * repository database and through SetMasterSecurity on a second connection. Deletes, renames and
 * password changes follow the same order: table rows first, server principals second. Statements
 * that fail can be collected in a failedCommands list and reported afterwards.
 */
namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;
    using System.Linq;
    using System.Security;
    using System.Text;
    using Daldevel.RemoteDesktopManager.Business.Entities;
    using Daldevel.RemoteDesktopManager.Kernel;
    using Daldevel.RemoteDesktopManager.Managers;
    using Daldevel.RemoteDesktopManager.Properties;
    using Daldevel.Utils;
    using SecurityManager = Daldevel.RemoteDesktopManager.Managers.SecurityManager;
    
    /// <summary>
    /// Every member reaches the database through DataSource, which is Parent cast to
    /// SQLServerConnectionDataSource; only some members test that cast for null before using it.
    /// </summary>
    public class SQLServerSecuritySubDataSource : DatabaseSecuritySubDataSource
    {
        /// <summary>
        /// ApplySQLPermission upper-cases these member names and writes them straight into the
        /// statement, so each must spell a T-SQL permission verb.
        /// </summary>
        public enum SqlPermissionMode
        {
            Grant,
            Deny,
            Revoke
        }

        /// <summary>
        /// Upper-cased by ApplySQLPermission into the permission list of a statement, so each
        /// member name must match a T-SQL permission keyword.
        /// </summary>
        public enum SqlPermission
        {
            Select,
            Insert,
            Update,
            Delete
        }

        /// <summary>
        /// Hash type handed to the salted hashing call for the Clear format, both when storing in
        /// EncryptPassword and when checking in ValidateUserPassword; the two uses must agree or
        /// stored hashes stop matching.
        /// </summary>
        public const string DefaultHashPasswordType = "MD5";

        /// <summary>
        /// SQL error numbers treated as a rejected password rather than a failure: ChangePassword
        /// returns the server message for these instead of rethrowing, and CreateSQLLoginOrUser
        /// passes them to ExecuteNonQueryWithFailedCommands.
        /// </summary>
        private readonly int[] passwordValidationFailureCodes = new[] { 15114, 15115, 15116, 15117, 15118, 15119, 15120, 40630, 40631, 40632 };
        
        /// <summary>
        /// Format used for every new password hash: EncryptPassword chooses its algorithm from it,
        /// and ChangePassword, ResetPassword and SavePassword store it in PasswordFormat so
        /// ValidateUserPassword can later pick the matching check.
        /// </summary>
        public UserEntityPasswordFormat DefaultUserEntityPasswordFormat { get; set; } = UserEntityPasswordFormat.SHA256;

        /// <summary>
        /// Filled by LoadConnectionInformation; null means not loaded yet, and an empty string
        /// means the lookup threw.
        /// </summary>
        private string cachedConnectionProtocol;

        /// <summary>
        /// Null until IsDatabaseAdministrator gets a definite answer; once set it is reused for the
        /// life of this object, so a later role change is not seen.
        /// </summary>
        private bool? cachedIsDatabaseAdministrator;

        /// <summary>
        /// Filled together with cachedConnectionProtocol by LoadConnectionInformation, and set to
        /// false when that lookup throws.
        /// </summary>
        private bool? cachedIsSecureConnection;

        /// <summary>
        /// Same caching rule as cachedIsDatabaseAdministrator, used by IsSystemAdministrator.
        /// </summary>
        private bool? cachedIsSystemAdministrator;

        /// <summary>
        /// Remembered login name for CurrentLoggedUserName: set from SUSER_NAME() under integrated
        /// security, or from ConnectionUserName for SQL logins.
        /// </summary>
        private string currentLoggedUserName;

        /// <summary>
        /// Builds a connection string from the data source's own: with contained true it is
        /// returned as the builder renders it, otherwise Initial Catalog is forced to master.
        /// Returns an empty string when parsing fails and the string has no SSPI segment to
        /// rewrite; a parse failure after the rewrite is not caught.
        /// </summary>
        protected string MasterConnectionString(bool contained = false)
        {
            SqlConnectionStringBuilder builder = null;
            try
            {
                builder = new SqlConnectionStringBuilder(this.DataSource.ConnectionString);
            }
            catch (ArgumentException)
            {
                // The retry only triggers on that exact segment with both semicolons, e.g.
                // "Server=s;Integrated Security=SSPI;Database=d" is parsed again as
                // "Server=s;Integrated Security=True;Database=d".
                if (this.DataSource.ConnectionString.Contains(";Integrated Security=SSPI;"))
                {
                    builder = new SqlConnectionStringBuilder(this.DataSource.ConnectionString.Replace(";Integrated Security=SSPI;", ";Integrated Security=True;"));
                }
            }

            if (builder != null)
            {
                if (contained)
                {
                    return builder.ToString();
                }

                builder.InitialCatalog = "master";
                return builder.ToString();
            }
            
            return string.Empty;
        }

        private void UpdateDomainUserInfo(string userName, UserEntity user)
        {
        }

        public override bool IsLicensesSupported => true;

        /// <summary>
        /// Gives the user up to three tries at the offline password, each checked against
        /// securityInfo.OfflineHash; Cancel returns false at once, and three wrong entries also
        /// return false.
        /// </summary>
        internal override bool PromptOfflinePassword(SecurityInfo securityInfo)
        {
            for (int i = 0; i < 3; i++)
            {
                var result = UIService.ShowSQLServerLogin(securityInfo.OfflineUser, false, this.DataSource.ResolvedDatabase, string.Empty, false, true, false, true);
                if (result.Cancel) return false;

                if (this.ValidateOfflinePassword(securityInfo.OfflineHash, result.Password.ToSecureString()))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Outside Azure SQL the base rule applies; on Azure only the three directory-style login
        /// modes allow saving an Azure AD user, and DoSaveUserInfoForSqlAzure relies on this to
        /// decide whether such a user needs a database lookup.
        /// </summary>
        public override bool CanUserSaveAzureADUser
        {
            get
            {
                if (!this.DataSource.SqlAzure) return base.CanUserSaveAzureADUser;

                return this.DataSource.LoginMode == SqlServerLoginMode.AzureActiveDirectoryIntegratedSecurity
                       || this.DataSource.LoginMode == SqlServerLoginMode.ContainedDatabaseUserIntegratedSecurity
                       || this.DataSource.LoginMode == SqlServerLoginMode.AzureActiveDirectory;
            }
        }

        /// <summary>
        /// Loads the protocol on first read and returns an empty string if loading fails; since a
        /// thrown lookup stores an empty string, later reads return it without querying again.
        /// </summary>
        public override string ConnectionProtocol
        {
            get
            {
                if (this.cachedConnectionProtocol == null)
                {
                    if (!this.LoadConnectionInformation()) return string.Empty;
                }

                return this.cachedConnectionProtocol;
            }
        }

        public override bool CreateDynamicUserIntegratedSecurity => this.DataSource.IntegratedSecurity;

        /// <summary>
        /// Resolves the name in a fixed order: the parent vault's name in private vault mode, the
        /// connection or configured user with UseDBLogin, the remembered name, then the
        /// integrated-security or SQL-login paths below. Every result goes through
        /// VariableManager.ExpandVariables except the parent vault's name and the offline engine's
        /// name.
        /// </summary>
        public override string CurrentLoggedUserName
        {
            get
            {
                if (this.DataSource.PrivateVaultMode && this.DataSource.PrivateVaultParentDataSource != null && this.DataSource.PrivateVaultParentDataSource.IsSecuritySupported)
                {
                    return this.DataSource.PrivateVaultParentDataSource.Security.CurrentLoggedUserName;
                }

                var sqlServerDataSource = this.DataSource;
                if (sqlServerDataSource == null) return VariableManager.ExpandVariables(Environment.UserName);

                // With UseDBLogin the connection user name wins over the configured User, and
                // nothing is remembered in the field.
                if (this.DataSource.UseDBLogin)
                {
                    if (!string.IsNullOrEmpty(sqlServerDataSource.ConnectionUserName))
                    {
                        return VariableManager.ExpandVariables(sqlServerDataSource.ConnectionUserName);
                    }

                    return VariableManager.ExpandVariables(sqlServerDataSource.User);
                }

                // Once a non-empty name has been remembered it is returned directly, so
                // SUSER_NAME() is only queried until it first yields a name.
                if (!string.IsNullOrEmpty(this.currentLoggedUserName))
                {
                    return VariableManager.ExpandVariables(this.currentLoggedUserName);
                }

                if (sqlServerDataSource.IntegratedSecurity || sqlServerDataSource.LoginMode is SqlServerLoginMode.AzureActiveDirectoryIntegratedSecurity)
                {
                    // Offline there is no server to ask, so the offline engine's user name is
                    // used, falling back to the Windows account; nothing is remembered here.
                    if (OfflineManager.IsOffline)
                    {
                        string offlineUserName =
                            OfflineManager.CurrentOfflineEngine
                                .OfflineUserName;
                        if (!string.IsNullOrEmpty(
                            offlineUserName))
                            return offlineUserName;
                        return
                            VariableManager.ExpandVariables(
                                SecurityManager
                                    .CurrentWindowsUserName);
                    }

                    // The server is only asked when the data source is ready; when the query is
                    // skipped or fails the Windows name is returned and the field stays empty, so
                    // the next read asks again.
                    if (this.DataSource.ReadyToQueryDatabase)
                    {
                        this.currentLoggedUserName = this.GetIntegratedUser();
                    }

                    if (string.IsNullOrEmpty(this.currentLoggedUserName))
                    {
                        return VariableManager.ExpandVariables(SecurityManager.CurrentWindowsUserName);
                    }
                }
                else
                {
                    // SQL-login path: the connection user name is remembered; if it is empty it is
                    // simply written again on every read.
                    this.currentLoggedUserName = sqlServerDataSource.ConnectionUserName;
                }

                // If expansion yields null, the configured User is the last fallback.
                return VariableManager.ExpandVariables(this.currentLoggedUserName) ?? sqlServerDataSource.User;
            }
        }

        /// <summary>
        /// On Azure SQL the three directory-style login modes make new dynamic users Azure AD
        /// users; every other case uses the base class answer.
        /// </summary>
        public override ServerUserType DynamicUserServerType
        {
            get
            {
                if (this.IsSqlAzure)
                {
                    if (this.DataSource.LoginMode == SqlServerLoginMode.AzureActiveDirectory
                        || this.DataSource.LoginMode == SqlServerLoginMode.ContainedDatabaseUserIntegratedSecurity
                        || this.DataSource.LoginMode == SqlServerLoginMode.AzureActiveDirectoryIntegratedSecurity)
                    {
                        return ServerUserType.AzureActiveDirectory;
                    }
                }

                return base.DynamicUserServerType;
            }
        }

        public override bool IsAdministratorChangePasswordAllowed => true;

        public override bool IsAuthenticationTypeSupported => true;

        /// <summary>
        /// Requires being online, the global permission, an attached data source and a non-empty
        /// SQL connection user other than "sa".
        /// </summary>
        public override bool IsChangePasswordAllowed
        {
            get
            {
                if (OfflineManager.IsOffline)
                {
                    return false;
                }

                if (!SecurityManager.IsChangePasswordAllowed)
                {
                    return false;
                }

                var sqlServerDataSource = this.DataSource;
                if (sqlServerDataSource == null)
                {
                    return false;
                }

                return !string.IsNullOrEmpty(sqlServerDataSource.ConnectionUserName) && sqlServerDataSource.ConnectionUserName != "sa";
            }
        }

        /// <summary>
        /// Same lazy pattern as ConnectionProtocol; a failed lookup reports the connection as not
        /// secured.
        /// </summary>
        public override bool IsConnectionSecured
        {
            get
            {
                if (!this.cachedIsSecureConnection.HasValue)
                {
                    if (!this.LoadConnectionInformation())
                    {
                        return false;
                    }
                }

                return this.cachedIsSecureConnection.GetValueOrDefault();
            }
        }

        public override bool IsConnectionUserOverrideSupported => true;

        /// <summary>
        /// Contained database users are only offered when the data source targets Azure SQL.
        /// </summary>
        public override bool IsContainedDatabaseUserSupported
        {
            get
            {
                return this.IsSqlAzure;
            }
        }

        public override bool IsCreateDatabaseLoginSupported => true;

        public override bool IsCreateDynamicUserSupported => this.IsSqlAzure || base.IsCreateDynamicUserSupported;

        public override bool IsCustomRoleSupported => true;

        /// <summary>
        /// Always false with UseDBLogin. Otherwise one connection answers it: db_owner membership
        /// means administrator; failing that, an empty dbo.UserSecurity table also counts, so the
        /// first user of a fresh repository is treated as administrator. If both queries throw, the
        /// cache stays null, false is returned and the next read queries again.
        /// </summary>
        public override bool IsDatabaseAdministrator
        {
            get
            {
                if (this.DataSource.UseDBLogin)
                {
                    return false;
                }

                if (this.cachedIsDatabaseAdministrator.HasValue)
                {
                    return this.cachedIsDatabaseAdministrator.Value;
                }

                using (var dataConnection = this.DataSource.CreateDbConnection())
                {
                    this.DataSource.OpenConnection(dataConnection);
                    try
                    {
                        // Only a positive result from is_rolemember counts as membership.
                        var result = this.DataSource.ExecuteScalar<int>("SELECT is_rolemember('db_owner');", dataConnection);
                        this.cachedIsDatabaseAdministrator = result > 0;
                    }
                    catch (Exception ex)
                    {
                        LogManager.LogDebug(ex);
                    }

                    if (this.cachedIsDatabaseAdministrator.HasValue && this.cachedIsDatabaseAdministrator.Value)
                    {
                        return this.cachedIsDatabaseAdministrator.Value;
                    }

                    try
                    {
                        // Reached when the role check threw or answered no; a count of 0 caches
                        // true, and any other count caches false.
                        var result = this.DataSource.ExecuteScalar<int>("SELECT COUNT(*) FROM dbo.UserSecurity;", dataConnection);
                        this.cachedIsDatabaseAdministrator = result == 0;
                    }
                    catch (Exception ex)
                    {
                        LogManager.LogDebug(ex);
                    }

                    return this.cachedIsDatabaseAdministrator.GetValueOrDefault();
                }
            }
        }

        public override bool IsFixSqlLoginSupported => true;

        public override bool IsGetRepositoryNameSupported => true;

        public override bool IsHasAccessSupported => true;

        public override bool IsLoginEmailSupported => true;

        /// <summary>
        /// Offered for every login mode except Windows and the two integrated modes, where no
        /// password is typed.
        /// </summary>
        public override bool IsOfflinePasswordValidationSupported
        {
            get
            {
                return this.DataSource.LoginMode != SqlServerLoginMode.Windows && this.DataSource.LoginMode != SqlServerLoginMode.ContainedDatabaseUserIntegratedSecurity && this.DataSource.LoginMode != SqlServerLoginMode.AzureActiveDirectoryIntegratedSecurity;
            }
        }

        public override bool IsOfflineTwoFactorSupported => true;

        public override bool IsPasswordListRoleSupported => true;

        public override bool IsPermissionChangedSupported => true;

        public override bool IsPrivateVaultAsRepositorySupported => true;

        public override bool IsPrivateVaultDatabaseSupported => true;

        public override bool IsPrivateVaultSecurityProviderSupported => true;

        public override bool IsPromptRefreshAllVaultsOnStartupSupported => true;

        /// <summary>
        /// Is the data source is RDMS or standard RDM
        /// </summary>
        public bool IsRDMSMode
        {
            get
            {
                var sqlServerDataSource = this.DataSource;
                if (sqlServerDataSource == null) return false;
                return sqlServerDataSource.IsRDMSMode;
            }
        }

        public override bool IsRepositoryNotificationSupported
        {
            get
            {
                var sqlServerDataSource = this.DataSource;
                if (sqlServerDataSource == null) return false;
                return sqlServerDataSource.IsRDMSMode;
            }
        }

        public override bool IsRepositorySupported => true;

        public override bool IsRepositorySwitchSupported => true;

        public override bool IsSQLPermissionsForUserSupported => true;

        public override bool IsSQLWindowsAuthenticationSupported => true;

        public override bool IsSupported => true;

        /// <summary>
        /// Same two-step rule as IsDatabaseAdministrator but with the server-level sysadmin role:
        /// membership caches true, otherwise an empty dbo.UserSecurity table caches true and any
        /// other count caches false.
        /// </summary>
        public override bool IsSystemAdministrator
        {
            get
            {
                if (DataSource.UseDBLogin)
                {
                    return false;
                }

                if (this.cachedIsSystemAdministrator.HasValue)
                {
                    return this.cachedIsSystemAdministrator.Value;
                }

                using (var dataConnection = DataSource.CreateDbConnection())
                {
                    this.DataSource.OpenConnection(dataConnection);
                    try
                    {
                        var result = this.DataSource.ExecuteScalar<int>("SELECT IS_SRVROLEMEMBER('sysadmin');", dataConnection);
                        this.cachedIsSystemAdministrator = result > 0;
                    }
                    catch (Exception ex)
                    {
                        LogManager.LogDebug(ex);
                    }

                    if (this.cachedIsSystemAdministrator.HasValue && this.cachedIsSystemAdministrator.Value)
                    {
                        return this.cachedIsSystemAdministrator.Value;
                    }

                    try
                    {
                        var result = this.DataSource.ExecuteScalar<int>("SELECT COUNT(*) FROM dbo.UserSecurity;", dataConnection);
                        this.cachedIsSystemAdministrator = result == 0;
                    }
                    catch (Exception ex)
                    {
                        LogManager.LogDebug(ex);
                    }

                    return this.cachedIsSystemAdministrator.GetValueOrDefault();
                }
            }
        }

        public override bool IsTransferRepositorySupported => true;

        public override bool IsUserAccountSupported => true;

        public override bool IsUserLicenceTypeModeSupported => true;

        public override bool IsUserMustChangePasswordAtNextLogonSupported => true;

        public override bool IsUserProfileJobTitleSupported => true;

        public override bool IsUserProfilePhoneNumbersSupported => true;

        public override bool IsUserProfileSupported => true;

        public override bool IsUserRenameSupported => true;

        public override bool IsUserRoleSupported => true;

        public override bool IsUserTemplateSupported => true;

        /// <summary>
        /// Windows authentication is offered only for on-premises servers; Azure SQL and a missing
        /// data source both answer false.
        /// </summary>
        public override bool IsWindowsAuthenticationSupported
        {
            get
            {
                var sqlServerDataSource = this.DataSource;
                if (sqlServerDataSource == null) return false;
                return !sqlServerDataSource.SqlAzure;
            }
        }

        /// <summary>
        /// Builds the warning shown when offline validation is not available, naming the affected
        /// login modes with their localized enum text.
        /// </summary>
        public override string OfflinePasswordValidationWarning
        {
            get
            {
                // Azure is an exception, there are two login mode available
                if (this.IsSqlAzure)
                {
                    return string.Format(UIResources.lblPromptForCredentialsOfflineWarningDouble, LocalizationManager.GetEnumText(SqlServerLoginMode.AzureActiveDirectoryIntegratedSecurity), LocalizationManager.GetEnumText(SqlServerLoginMode.ContainedDatabaseUserIntegratedSecurity));
                }

                return string.Format(UIResources.lblPromptForCredentialsOfflineWarningSingle, LocalizationManager.GetEnumText(SqlServerLoginMode.Windows));
            }
        }

        /// <summary>
        /// Reads false when no data source is attached, so callers need no null check for this
        /// flag.
        /// </summary>
        protected bool IsSqlAzure => this.DataSource?.SqlAzure ?? false;

        /// <summary>
        /// The as cast yields null when Parent is another data source type.
        /// </summary>
        private SQLServerConnectionDataSource DataSource
        {
            get
            {
                return this.Parent as SQLServerConnectionDataSource;
            }
        }

        /// <summary>
        /// Turns data source permission settings into SQL grants for the users they affect. Only an
        /// application administrator runs it, and a null or empty list does nothing. One connection
        /// serves every permission; userRoles is computed on the first permission that needs it and
        /// reused afterwards. Rights without a case below are ignored.
        /// </summary>
        public override void ApplyPermissions(DataSourcePermission[] permissions, UserNeedingPermission[] userRoles = null)
        {
            if (!SecurityManager.IsAdministrator)
            {
                return;
            }

            if (ArrayUtils.IsNullOrEmpty(permissions))
            {
                return;
            }

            var failedCommands = new List<string>();

            using (var dbConnection = this.DataSource.CreateDbConnection())
            {
                this.DataSource.OpenConnection(dbConnection);

                foreach (var permission in permissions)
                {
                    UserEntity[] users;
                    IDbTransaction dbTransaction;
                    switch (permission.Right)
                    {
                        case SecurityRoleDataSourceRight.FullAccess:
                            if (userRoles == null)
                            {
                                userRoles = GetUsersNeedingPermission();
                            }
                            // Permissions resolve to names; each name is mapped back to its entity
                            // through userRoles, and names without a matching entry are dropped.
                            users =
                                GetUsersAffectedByPermission(permission, userRoles)
                                    .Select(name => userRoles.FirstOrDefault(user => user.Name == name)?.Entity)
                                    .Where(entity => entity != null)
                                    .ToArray();

                            // Full access runs SetSecurity for all affected users in one
                            // transaction; any exception rolls it back and is swallowed, so the
                            // loop continues with the next permission. SetMasterSecurity opens its
                            // own connection, so its statements stay applied after such a
                            // rollback.
                            dbTransaction = dbConnection.BeginTransaction();
                            try
                            {
                                foreach (var user in users)
                                {
                                    this.SetSecurity(user, dbTransaction, failedCommands, false, grantPermissions: true);
                                    this.SetMasterSecurity(user, failedCommands, false, grantPermissions: true);
                                }

                                dbTransaction.Commit();
                            }
                            catch (Exception)
                            {
                                this.DataSource.Rollback(dbTransaction);
                            }
                            break;

                        // Grants insert, update and delete on UserSecurity and UserGroupInfo to
                        // each affected user.
                        case SecurityRoleDataSourceRight.DisableWebAccess:
                            if (userRoles == null)
                            {
                                userRoles = GetUsersNeedingPermission();
                            }
                            foreach (var userName in GetUsersAffectedByPermission(permission, userRoles))
                            {
                                ApplySQLPermission(dbConnection, SqlPermissionMode.Grant, new[] { SqlPermission.Insert, SqlPermission.Update, SqlPermission.Delete }, "UserSecurity", null, userName, failedCommands);
                                ApplySQLPermission(dbConnection, SqlPermissionMode.Grant, new[] { SqlPermission.Insert, SqlPermission.Update, SqlPermission.Delete }, "UserGroupInfo", null, userName, failedCommands);
                            }
                            break;

                        // Update is granted only on the repository and audit columns, e.g. "GRANT
                        // UPDATE ON <prefix>UserSecurity(Repositories, ModifiedDate,
                        // ModifiedUserName, ModifiedLoggedUserName) TO [bob];".
                        case SecurityRoleDataSourceRight.CanTransfer:
                            if (userRoles == null)
                            {
                                userRoles = GetUsersNeedingPermission();
                            }
                            foreach (var userName in GetUsersAffectedByPermission(permission, userRoles))
                            {
                                ApplySQLPermission(dbConnection, SqlPermissionMode.Grant, new[] { SqlPermission.Update }, "UserSecurity", new[] { "Repositories", "ModifiedDate", "ModifiedUserName", "ModifiedLoggedUserName" }, userName, failedCommands);
                            }
                            break;

                        // Lets each affected user update UserSecurity rows and fully write
                        // GroupInfo and UserGroupInfo.
                        case SecurityRoleDataSourceRight.CanManageDataSources:
                            if (userRoles == null)
                            {
                                userRoles = GetUsersNeedingPermission();
                            }
                            foreach (var userName in GetUsersAffectedByPermission(permission, userRoles))
                            {
                                ApplySQLPermission(dbConnection, SqlPermissionMode.Grant, new[] { SqlPermission.Update }, "UserSecurity", null, userName, failedCommands);
                                ApplySQLPermission(dbConnection, SqlPermissionMode.Grant, new[] { SqlPermission.Insert, SqlPermission.Update, SqlPermission.Delete }, "GroupInfo", null, userName, failedCommands);
                                ApplySQLPermission(dbConnection, SqlPermissionMode.Grant, new[] { SqlPermission.Insert, SqlPermission.Update, SqlPermission.Delete }, "UserGroupInfo", null, userName, failedCommands);
                            }
                            break;

                        // Update is limited to the DatabaseInfo settings, modifier and cache
                        // columns listed here.
                        case SecurityRoleDataSourceRight.CanManageVault:
                            if (userRoles == null)
                            {
                                userRoles = GetUsersNeedingPermission();
                            }
                            foreach (var userName in GetUsersAffectedByPermission(permission, userRoles))
                            {
                                ApplySQLPermission(dbConnection, SqlPermissionMode.Grant, new[] { SqlPermission.Update }, "DatabaseInfo", new[] { "Settings", "DataSourceSettingModifiedLoggedUserName", "DataSourceSettingModifiedUserName", "ConnectionCacheID", "IntelligentCacheID" }, userName, failedCommands);
                            }
                            break;

                        // Licence managers may update the Licenses column of DatabaseInfo and the
                        // Assigned and audit columns of UserSecurity.
                        case SecurityRoleDataSourceRight.CanManageLicenses:
                            if (userRoles == null)
                            {
                                userRoles = GetUsersNeedingPermission();
                            }
                            foreach (var userName in GetUsersAffectedByPermission(permission, userRoles))
                            {
                                ApplySQLPermission(dbConnection, SqlPermissionMode.Grant, new[] { SqlPermission.Update }, "DatabaseInfo", new[] { "Licenses" }, userName, failedCommands);
                                ApplySQLPermission(dbConnection, SqlPermissionMode.Grant, new[] { SqlPermission.Update }, "UserSecurity", new[] { "Assigned", "ModifiedDate", "ModifiedUserName", "ModifiedLoggedUserName" }, userName, failedCommands);
                            }
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Changes the password of userEntity, or of the current user when null, given the old one.
        /// SQL Server authentication users get ALTER LOGIN or ALTER USER on a second connection;
        /// Windows-type users are checked with AuthenticateCustom and get a new hash in
        /// dbo.UserAccount. Offline, missing, disallowed and assumed-type users get false with no
        /// message; a password the server rejects gets false with the server text in message.
        /// </summary>
        public override bool ChangePassword(UserEntity userEntity, SecureString oldPassword, SecureString newPassword, out string message)
        {
            message = null;

            var sqlServerDataSource = this.DataSource;
            if (sqlServerDataSource == null) return false;
            if (OfflineManager.IsOffline)
            {
                return false;
            }

            if (userEntity == null)
                userEntity = this.GetUser();

            if (userEntity == null)
            {
                return false;
            }

            if (!userEntity.UserAccount.IsChangePasswordAllowed)
            {
                return false;
            }

            if (userEntity.UserSecurity.IsServerUserTypeAssumed) return false;

            // True for a SQL Server authentication user not marked as a contained database user;
            // it is passed to CreateDbConnection and picks the ALTER target: "login" when true,
            // "user" when false.
            bool isContainedDatabase = !(userEntity.UserSecurity.GetCustomSecurityObject() ?? new CustomSecurity()).ContainedDatabaseUser && userEntity.UserSecurity.ServerUserType == ServerUserType.SqlServerAuthentication;

            using (var dbConnection = sqlServerDataSource.CreateDbConnection())
            {
                try
                {
                    this.DataSource.OpenConnection(dbConnection);
                    var dbTransaction = dbConnection.BeginTransaction();
                    try
                    {
                        var connectionStringBuilder = new SqlConnectionStringBuilder(this.DataSource.ConnectionString);

                        
                        switch (userEntity.UserSecurity.ServerUserType)
                        {
                            case ServerUserType.SqlServerAuthentication:
                                // On Azure SQL a name such as "bob@server" is cut to "bob" before
                                // it goes into the statement.
                                var userName = connectionStringBuilder.UserID ?? this.CurrentLoggedUserName;
                                if (sqlServerDataSource.SqlAzure && !string.IsNullOrEmpty(userName) && userName.Contains("@"))
                                {
                                    userName = userName.Split('@').First();
                                }

                                // The password change runs on its own connection and transaction
                                // and is committed before the UserAccount flag is written, so a
                                // later failure does not undo it.
                                using (var connection = sqlServerDataSource.CreateDbConnection(isContainedDatabase))
                                {
                                    this.DataSource.OpenConnection(connection);

                                    var securedConnectionDbTransaction = connection.BeginTransaction();
                                    try
                                    {
                                        // Both passwords leave their SecureString with single
                                        // quotes doubled, e.g. it's becomes it''s inside the
                                        // literal; the name sits in brackets with ] doubled.
                                        sqlServerDataSource.ExecuteNonQuery(string.Format("alter {3} [{0}] with password = '{1}' old_password = '{2}';", userName == null ? string.Empty : EscapeForSQLStatement(userName), StringUtils.FromSecureString(newPassword).Replace("'", "''"), StringUtils.FromSecureString(oldPassword).Replace("'", "''"), isContainedDatabase ? "login" : "user"), securedConnectionDbTransaction);
                                        securedConnectionDbTransaction.Commit();

                                        // Empties every SqlClient connection pool so no pooled
                                        // connection opened with the old password is handed out
                                        // again.
                                        SqlConnection.ClearAllPools();
                                    }
                                    catch (Exception ex)
                                    {
                                        this.DataSource.Rollback(securedConnectionDbTransaction);

                                        // A rejection listed in passwordValidationFailureCodes is
                                        // reported through message and ends the method; any other
                                        // error is logged and rethrown, and the outer catch turns
                                        // it into false.
                                        if (ErrorManager.IsSQLException(ex, this.passwordValidationFailureCodes))
                                        {
                                            message = ex.Message;
                                            return false;
                                        }
                                        
                                        LogManager.LogDebug(ex);

                                        throw;
                                    }
                                }

                                // The flag is cleared inside dbTransaction, which is only
                                // committed after the switch completes.
                                if (this.IsUserMustChangePasswordAtNextLogonSupported)
                                {
                                    var parameters = new[]
                                                         {
                                                             this.DataSource.CreateParameter("@ID", userEntity.UserSecurity.ID),
                                                             this.DataSource.CreateParameter("@UserMustChangePasswordAtNextLogon", false)
                                                         };

                                    sqlServerDataSource.ExecuteNonQuery(@"UPDATE dbo.UserAccount
SET UserMustChangePasswordAtNextLogon = @UserMustChangePasswordAtNextLogon
WHERE ID = @ID", dbTransaction, parameters);
                                }

                                break;
                            case ServerUserType.Windows:
                                // The old password is verified for the current logged user name
                                // before anything is written; a mismatch returns false with the
                                // transaction uncommitted.
                                if (!this.DataSource.AuthenticateCustom(this.CurrentLoggedUserName, oldPassword))
                                {
                                    return false;
                                }

                                // EncryptPassword replaces password with its hash and supplies the
                                // salt, which is null for SHA256, so only the hash reaches the
                                // table.
                                var password = StringUtils.FromSecureString(newPassword);
                                string passwordSalt;
                                this.EncryptPassword(ref password, out passwordSalt);

                                if (this.IsUserMustChangePasswordAtNextLogonSupported)
                                {
                                    var updateParameters = new[]
                                                               {
                                                                   this.DataSource.CreateParameter("@Password", password),
                                                                   this.DataSource.CreateParameter("@PasswordSalt", passwordSalt),
                                                                   this.DataSource.CreateParameter("@UserMustChangePasswordAtNextLogon", false),
                                                                   this.DataSource.CreateParameter("@PasswordFormat", this.DefaultUserEntityPasswordFormat),
                                                                   this.DataSource.CreateParameter("@ID", userEntity.UserSecurity.ID)
                                                               };
                                    sqlServerDataSource.ExecuteNonQuery("update dbo.UserAccount\r\nset Password = @Password, PasswordSalt = @PasswordSalt, UserMustChangePasswordAtNextLogon = @UserMustChangePasswordAtNextLogon, PasswordFormat = @PasswordFormat\r\nwhere ID = @ID", dbTransaction, updateParameters);
                                }
                                else
                                {
                                    var updateParameters = new[]
                                                               {
                                                                   this.DataSource.CreateParameter("@Password", password),
                                                                   this.DataSource.CreateParameter("@PasswordSalt", passwordSalt),
                                                                   this.DataSource.CreateParameter("@ID", userEntity.UserSecurity.ID)
                                                               };
                                    sqlServerDataSource.ExecuteNonQuery("update dbo.UserAccount\r\nset Password = @Password, PasswordSalt = @PasswordSalt\r\nwhere ID = @ID", dbTransaction, updateParameters);
                                }

                                break;
                            default:
                                return false;
                        }

                        // Commits the UserAccount changes; for SQL logins the server password was
                        // already changed on the other connection.
                        dbTransaction.Commit();
                    }
                    catch (Exception ex)
                    {
                        this.DataSource.Rollback(dbTransaction);
                        LogManager.LogDebug(ex);
                        throw;
                    }
                }
                catch
                {
                    // Any exception, including the rethrown ones above, ends in false; message is
                    // only filled for the password-rejection codes.
                    return false;
                }
            }

            
            // Keeps the saved connection password in step unless the data source asks for it each
            // time; the options are saved either way and the live ConnectionPassword is always
            // replaced.
            if (!sqlServerDataSource.AlwaysAskForPassword)
            {
                sqlServerDataSource.Password = StringUtils.FromSecureString(newPassword);
            }
            
            OptionManager.SaveOptions();

            sqlServerDataSource.ConnectionPassword = newPassword;

            return true;
        }

        /// <summary>
        /// Deletes a user's application rows, revokes and drops the database user, and optionally
        /// drops the server login. MustDeleteLogin runs first because it may ask for confirmation.
        /// Table work and DROP USER share one transaction; the login is dropped after commit. Any
        /// error is logged, shown as a validation message and returns false.
        /// </summary>
        public override bool DeleteUser(UserEntity user)
        {
            bool deleteLogin = this.MustDeleteLogin(user);

            try
            {
                var userName = GetFormatedSQLUserName(user);
                using (var dbConnection = this.DataSource.CreateDbConnection())
                {
                    this.DataSource.OpenConnection(dbConnection);

                    var dbTransaction = dbConnection.BeginTransaction();
                    try
                    {
                        const string statement = "DELETE FROM dbo.UserGroupInfo WHERE UserInfoID = ?";
                        var userGroupInfoParams = new IDbDataParameter[]
                                                      {
                                                          this.DataSource.CreateParameter("@UserInfoID", user.UserAccount.ID)
                                                      };
                        this.DataSource.ExecuteNonQuery(statement, dbTransaction, userGroupInfoParams);

                        var connectionLogStatement = "UPDATE dbo.ConnectionLog SET UserInfoID = NULL WHERE UserInfoID = ?";
                        var connectionLogParams = new IDbDataParameter[]
                                                      {
                                                          this.DataSource.CreateParameter("@UserInfoID", user.UserAccount.ID)
                                                      };
                        this.DataSource.ExecuteNonQuery(connectionLogStatement, dbTransaction, connectionLogParams);

                        var todoStatement = "UPDATE dbo.Todo SET UserInfoID = @CurrentUserInfoID WHERE UserInfoID = @OldUserInfoID";
                        var todoParams = new IDbDataParameter[]
                        {
                            this.DataSource.CreateParameter("@CurrentUserInfoID", SecurityManager.UserInfoID),
                            this.DataSource.CreateParameter("@OldUserInfoID", user.UserAccount.ID),
                        };
                        this.DataSource.ExecuteNonQuery(todoStatement, dbTransaction, todoParams);

                        const string profileStatement = "DELETE FROM dbo.UserProfile WHERE ID = ?";
                        var profileParams = new IDbDataParameter[]
                                                      {
                                                          this.DataSource.CreateParameter("@ID", user.UserProfile.ID)
                                                      };
                        this.DataSource.ExecuteNonQuery(profileStatement, dbTransaction, profileParams);

                        // The batch notes the user's latest UserInfoHistory ID before the deletes,
                        // then stamps every later history row for that user with the deleting time
                        // and names; with no earlier history row @HistoryID is NULL and the
                        // comparison matches nothing.
                        const string statement2 = @"DECLARE @HistoryID int;
SELECT @HistoryID = MAX(ID) FROM dbo.UserInfoHistory WHERE UserInfoID = @UserID;
DELETE FROM dbo.UserRole WHERE UserID = @UserID;
DELETE FROM dbo.UserAccount WHERE ID = @UserID;
UPDATE dbo.UserInfoHistory
SET ModifiedDate = @ModifiedDate
   ,ModifiedUsername = @ModifiedUsername
   ,ModifiedLoggedUserName = @ModifiedLoggedUserName
WHERE ID > @HistoryID AND UserInfoID = @UserID;";
                        var parameters = new[]
                                             {
                                                 this.DataSource.CreateParameter("@UserID", user.UserAccount.ID),
                                                 this.DataSource.CreateParameter("@ModifiedDate", DateTime.UtcNow),
                                                 this.DataSource.CreateParameter("@ModifiedUsername", ToDBString(SecurityManager.CurrentWindowsUserName)),
                                                 this.DataSource.CreateParameter("@ModifiedLoggedUserName", ToDBString(SecurityManager.CurrentLoggedUserName))
                                             };
                        this.DataSource.ExecuteNonQuery(statement2, dbTransaction, parameters);

                        // An administrator whose login is going away first loses elevated rights:
                        // IsAdministrator is cleared on a clone rather than on user, and
                        // forceRevoke turns the grant helpers into REVOKE statements.
                        if (user.UserSecurity.IsAdministrator && deleteLogin)
                        {
                            var userClone = (UserEntity)user.Clone();
                            userClone.UserSecurity.IsAdministrator = false;

                            this.SetSecurity(userClone, dbTransaction, null, forceRevoke: true, grantPermissions: false);
                            this.SetMasterSecurity(userClone, null, forceRevoke: true);
                        }

                        // DROP USER only runs while sys.database_principals still lists the name,
                        // so a principal that is already gone does not make the delete fail.
                        if (this.UserExists(userName, dbTransaction))
                        {
                            var statement3 = string.Format("DROP USER [{0}]", EscapeForSQLStatement(userName));
                            this.DataSource.ExecuteNonQuery(statement3, dbTransaction);
                        }

                        dbTransaction.Commit();
                    }
                    catch (Exception ex)
                    {
                        LogManager.LogDebug(ex);
                        this.DataSource.Rollback(dbTransaction);
                        throw;
                    }

                    // With no login to drop the method is done; the transaction is already
                    // committed.
                    if (!deleteLogin)
                    {
                        return true;
                    }

                    var customData = user.UserSecurity.GetCustomSecurityObject() ?? new CustomSecurity();

                    using (var masterConnection = customData.ContainedDatabaseUser ? null : this.DataSource.CreateDbConnection(true))
                    {
                        this.DataSource.OpenConnection(masterConnection);
                        try
                        {
                            this.DropLogin(userName, masterConnection ?? dbConnection);
                        }
                        catch (SqlException ex)
                        {
                            // Other SQL errors propagate to the outer catch; only this number
                            // leads to the kill-and-retry below, and a failure of the retry also
                            // propagates.
                            if (ex.Number != 15434)
                            {
                                throw;
                            }

                            // Since there is an active session that use the login, kill it then retry
                            this.KillSessionForUser(userName, customData.ContainedDatabaseUser, masterConnection ?? dbConnection);
                            this.DropLogin(userName, masterConnection ?? dbConnection);
                        }
                    }

                    return true;
                }
            }
            catch (Exception ex)
            {
                this.Parent.LogError(ex, true);
                UIManager.ShowValidationMessage(MsgResources.UnableToDeleteTheUserCrLfCrLf + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Removes insert, update and delete on Connections and Attachment from every
        /// non-administrator of UserType 0 lacking at least one of CanAdd, CanEdit, CanDelete. Each
        /// name is handled on its own: an error is logged and the loop moves on, and empty names
        /// are skipped.
        /// </summary>
        public void FixReadOnlyUserDBGrants()
        {
            using (var dbConnection = this.DataSource.CreateDbConnection())
            {
                this.DataSource.OpenConnection(dbConnection);
                using (var reader = this.DataSource.ExecuteReader("SELECT Name FROM dbo.UserSecurity WHERE UserType = 0 AND(CanAdd = 0 OR CanDelete = 0 OR CanEdit = 0) AND IsAdministrator = 0;", dbConnection))
                {
                    while (reader.Read())
                    {
                        try
                        {
                            string userName = DataReaderUtils.ReadString(reader, 0);
                            if (string.IsNullOrEmpty(userName))
                            {
                                continue;
                            }
                            
                            DataSource.ExecuteNonQuery("REVOKE INSERT, UPDATE, DELETE ON [dbo].[Connections] TO [" + EscapeForSQLStatement(userName) + "];");
                            DataSource.ExecuteNonQuery("REVOKE INSERT, UPDATE, DELETE ON [dbo].[Attachment] TO [" + EscapeForSQLStatement(userName) + "];");
                        }
                        catch (Exception ex)
                        {
                            LogManager.LogSilentError(ex);
                        }
                    }

                    return;
                }
            }
        }

        /// <summary>
        /// Returns the roles and grants of username; a failed lookup gives an empty entity rather
        /// than null. Only for the currently logged user are the rows found for CURRENT_USER, via a
        /// null name, merged in.
        /// </summary>
        public override SQLPermissionEntity GetSQLPermissionsForUser(string username)
        {
            var entity = this.GetSQLPermissionsForUserInternal(username) ?? new SQLPermissionEntity();

            if (username != SecurityManager.CurrentLoggedUserName)
            {
                return entity;
            }

            var grants = entity.Grants?.ToList() ?? new List<SQLPermissionGrantEntity>();
            var roles = entity.Roles?.ToList() ?? new List<SQLPermissionRoleEntity>();

            var loggedUserEntity = this.GetSQLPermissionsForUserInternal(null) ?? new SQLPermissionEntity();

            if (!ArrayUtils.IsNullOrEmpty(loggedUserEntity.Grants))
            {
                foreach (var grant in loggedUserEntity.Grants)
                {
                    // Grants are merged by statement text, so one found under both lookups appears
                    // once.
                    if (grants.All(e => e.Statement != grant.Statement))
                    {
                        grants.Add(grant);
                    }
                }
            }

            if (!ArrayUtils.IsNullOrEmpty(loggedUserEntity.Roles))
            {
                foreach (var role in loggedUserEntity.Roles)
                {
                    if (roles.All(e => e.Role != role.Role && e.Username != role.Username))
                    {
                        roles.Add(role);
                    }
                }
            }

            entity.Roles = roles.ToArray();
            entity.Grants = grants.ToArray();
            return entity;
        }

        /// <summary>
        /// Reads the stored hash data of a Windows-type user by name; the positional parameters
        /// must stay in the order name, then type. Returns null when no row matches or reading
        /// fails. Missing type and format default to PasswordOnly and Clear, so rows without a
        /// format are checked as salted hashes by ValidateUserPassword.
        /// </summary>
        public override UserLoginData GetUserLoginData(string userName)
        {
            const string statement = @"
SELECT ua.ID, ua.Password, ua.PasswordSalt, us.AuthenticationType, ua.PasswordFormat
FROM UserAccount ua
    INNER JOIN UserSecurity us ON us.ID = ua.ID
WHERE us.Name = ? AND us.AuthenticationType = ?";
            using (var dbConnection = this.DataSource.CreateDbConnection())
            {
                this.DataSource.OpenConnection(dbConnection);
                var parameters = new[]
                                     {
                                         this.DataSource.CreateParameter("@Name", userName),
                                         this.DataSource.CreateParameter("@UserType", ServerUserType.Windows)
                                     };

                using (var reader = this.DataSource.ExecuteReader(statement, dbConnection, parameters))
                {
                    try
                    {
                        if (reader.Read())
                        {
                            return new UserLoginData()
                                       {
                                           UserID = reader.GetGuid(0),
                                           PasswordHash = DataReaderUtils.ReadString(reader, 1),
                                           Salt = DataReaderUtils.ReadString(reader, 2),
                                           ServerUserType = (ServerUserType)DataReaderUtils.ReadInt(reader, 3, (int)ServerUserType.PasswordOnly),
                                           PasswordFormat = (UserEntityPasswordFormat)DataReaderUtils.ReadInt(reader, 4, (int)UserEntityPasswordFormat.Clear)
                                       };
                        }
                    }
                    catch (Exception ex)
                    {
                        LogManager.LogSilentError(ex, true);
                    }

                    return null;
                }
            }
        }

        /// <summary>
        /// Lists distinct users with an active subscription; on error it logs and returns null, not
        /// an empty array.
        /// </summary>
        public override Guid[] GetUsersWithSubscription()
        {
            try
            {
                return this.DataSource.GetData("select distinct UserID from dbo.Subscription where IsActive = 1").Rows.Cast<DataRow>().Select(r => (Guid)r[0]).ToArray();
            }
            catch (Exception ex)
            {
                this.Parent.LogError(ex, true);
                return null;
            }
        }

        /// <summary>
        /// Sets a new password without the old one. SQL Server authentication users get ALTER ...
        /// WITH password on the login or database user, chosen as in ChangePassword; Windows-type
        /// users get a new hash and salt in UserAccount. Integrated-security users, other types and
        /// any error return false, the last after rollback.
        /// </summary>
        public override bool ResetPassword(UserEntity user, string newPassword)
        {
            var sqlServerDataSource = this.DataSource;
            if (sqlServerDataSource == null) return false;
            var customData = user.UserSecurity.GetCustomSecurityObject() ?? new CustomSecurity();
            // Same flag as in ChangePassword: passed to CreateDbConnection, and it makes the
            // statement ALTER a LOGIN when true and a USER when false.
            var isContainedDatabase = !customData.ContainedDatabaseUser && user.UserSecurity.ServerUserType == ServerUserType.SqlServerAuthentication;

            using (var dbConnection = sqlServerDataSource.CreateDbConnection(isContainedDatabase))
            {
                this.DataSource.OpenConnection(dbConnection);
                var dbTransaction = dbConnection.BeginTransaction();
                try
                {
                    switch (user.UserSecurity.ServerUserType)
                    {
                        case ServerUserType.SqlServerAuthentication:
                            if (customData.IntegratedSecurity)
                            {
                                // The user don't need a login, he connect with his windows account, nothing to do
                                return false;
                            }

                            const string statement = "ALTER {2} [{0}] WITH password = '{1}'";
                            // E.g. name "a]b", password "x'y" and the flag true give ALTER LOGIN
                            // [a]]b] WITH password = 'x''y'.
                            string query = string.Format(statement, EscapeForSQLStatement(user.UserSecurity.Name), newPassword.Replace("'", "''"), isContainedDatabase ? "LOGIN" : "USER");
                            sqlServerDataSource.ExecuteNonQuery(query, dbTransaction);

                            if (this.IsUserMustChangePasswordAtNextLogonSupported)
                            {
                                var updateUserMustChangePasswordAtNextLoginParams = new[]
                                                                                        {
                                                                                            this.DataSource.CreateParameter("@ID", user.UserAccount.ID),
                                                                                            this.DataSource.CreateParameter("@UserMustChangePasswordAtNextLogon", false)
                                                                                        };

                                // With the flag true the UserMustChangePasswordAtNextLogon update
                                // runs without dbTransaction, so the rollback in the catch below
                                // does not cover it.
                                if (isContainedDatabase)
                                {
                                    sqlServerDataSource.ExecuteNonQuery("UPDATE dbo.UserAccount SET UserMustChangePasswordAtNextLogon = @UserMustChangePasswordAtNextLogon WHERE ID = @ID", updateUserMustChangePasswordAtNextLoginParams);
                                }
                                else
                                {
                                    sqlServerDataSource.ExecuteNonQuery("UPDATE dbo.UserAccount SET UserMustChangePasswordAtNextLogon = @UserMustChangePasswordAtNextLogon WHERE ID = @ID", dbTransaction, updateUserMustChangePasswordAtNextLoginParams);                                    
                                }
                            }
                            


                            dbTransaction.Commit();
                            break;
                        // Windows-type users keep their password in UserAccount, hashed by
                        // EncryptPassword according to the current default format.
                        case ServerUserType.Windows:
                            var password = newPassword;
                            string passwordSalt;
                            this.EncryptPassword(ref password, out passwordSalt);

                            if (this.IsUserMustChangePasswordAtNextLogonSupported)
                            {
                                var updateParameters = new[]
                                                           {
                                                               this.DataSource.CreateParameter("@Password", password),
                                                               this.DataSource.CreateParameter("@PasswordSalt", passwordSalt),
                                                               this.DataSource.CreateParameter("@ID", user.UserAccount.ID),
                                                               this.DataSource.CreateParameter("@UserMustChangePasswordAtNextLogon", false),
                                                               this.DataSource.CreateParameter("@PasswordFormat", this.DefaultUserEntityPasswordFormat)
                                                           };
                                sqlServerDataSource.ExecuteNonQuery("update dbo.UserAccount \r\nset Password = @Password, PasswordSalt = @PasswordSalt, UserMustChangePasswordAtNextLogon = @UserMustChangePasswordAtNextLogon, PasswordFormat = @PasswordFormat\r\nwhere ID = @ID", dbTransaction, updateParameters);
                            }
                            else
                            {
                                var updateParameters = new[]
                                                           {
                                                               this.DataSource.CreateParameter("@Password", password),
                                                               this.DataSource.CreateParameter("@PasswordSalt", passwordSalt),
                                                               this.DataSource.CreateParameter("@ID", user.UserAccount.ID)
                                                           };
                                sqlServerDataSource.ExecuteNonQuery("update dbo.UserAccount set Password = @Password, PasswordSalt = @PasswordSalt where ID = @ID", dbTransaction, updateParameters);
                            }

                            dbTransaction.Commit();
                            break;
                        default:
                            return false;
                    }
                }
                catch (Exception ex)
                {
                    this.DataSource.Rollback(dbTransaction);
                    LogManager.LogDebug(ex);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Hashes and stores password inside the caller's transaction. A null or empty password
        /// writes null to both Password and PasswordSalt, while PasswordFormat is still written
        /// with the current default. The parameters are positional and must match the order of the
        /// ? markers.
        /// </summary>
        public void SavePassword(UserEntity user, string password, IDbTransaction dbTransaction)
        {
            string passwordSalt = null;

            if (!string.IsNullOrEmpty(password))
            {
                this.EncryptPassword(ref password, out passwordSalt);
            }
            else
            {
                password = null;
            }

            var parameters = new[]
            {
                this.DataSource.CreateParameter("@Password", password),
                this.DataSource.CreateParameter("@PasswordSalt", passwordSalt),
                this.DataSource.CreateParameter("@PasswordFormat", this.DefaultUserEntityPasswordFormat),
                this.DataSource.CreateParameter("@ID", user.UserAccount.ID)
            };
            
            this.DataSource.ExecuteNonQuery("UPDATE dbo.UserAccount SET Password = ?, PasswordSalt = ?, PasswordFormat = ? WHERE ID = ?", dbTransaction, parameters);
        }

        /// <summary>
        /// Stores the two-factor data as the XML of a SecurityKeyInfo in UserAccount.SecurityKey,
        /// outside any transaction; errors are logged and return false.
        /// </summary>
        public override bool SaveTwoFactorInfo(string userSecurityEntityID, TwoFactorInfo twoFactorInfo)
        {
            var parameters = new List<IDbDataParameter>();

            var securityKeyInfo = new SecurityKeyInfo();
            securityKeyInfo.UserInfoID = userSecurityEntityID;
            securityKeyInfo.TwoFactorInfo = twoFactorInfo;

            parameters.Add(DataSource.CreateParameter("@SecurityKey", securityKeyInfo.ToXml()));
            parameters.Add(DataSource.CreateParameter("@ID", userSecurityEntityID));

            // Save two factor info
            try
            {
                this.DataSource.ExecuteNonQuery("update dbo.UserAccount set SecurityKey = @SecurityKey where ID = @ID", parameters.ToArray());
            }
            catch (Exception ex)
            {
                this.Parent.LogError(ex, true);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Partial saves handle repositories and serials separately and strip each flag once
        /// handled. E.g. Repositories|Serials runs both, returns the serial result and stops;
        /// Repositories|UserPermission saves repositories and continues to the full save with
        /// failed-command saving disabled. The full save takes the Azure path on Azure SQL.
        /// </summary>
        public override SaveDataRowResult SaveUser(UserEntity user, bool editMode, string password, SaveUserInfoCustomData saveUserInfoCustomData, Guid[] userGroupInfos, SaveUserElement saveElement)
        {
            if (saveElement != SaveUserElement.All)
            {
                var returnValue = SaveDataRowResult.NoChanges;
                if ((saveElement & SaveUserElement.Repositories) == SaveUserElement.Repositories)
                {
                    returnValue = this.SaveUserRepository(user);
                    saveElement -= SaveUserElement.Repositories;
                }
                if ((saveElement & SaveUserElement.Serials) == SaveUserElement.Serials)
                {
                    returnValue = this.SaveUserSerials(user);
                    saveElement -= SaveUserElement.Serials;
                }
                if (saveElement == SaveUserElement.None) // Other nomenber should be added above
                {
                    return returnValue;                   
                }
            }

            // DisableSaveFailedCommands is switched on only for a pure UserPermission save and
            // restored in finally, even when the save throws.
            bool? oldDisableSaveFailedCommand = null;
            if (saveElement == SaveUserElement.UserPermission)
            {
                oldDisableSaveFailedCommand = this.DisableSaveFailedCommands;
                this.DisableSaveFailedCommands = true;
            }
            
            try
            {
                if (this.IsSqlAzure)
                {
                    return this.DoSaveUserInfoForSqlAzure(user, editMode, password, saveUserInfoCustomData as SaveUserInfoAdvancedCustomData, userGroupInfos);
                }

                return this.DoSaveUserInfo(user, editMode, password, saveUserInfoCustomData as SaveUserInfoAdvancedCustomData, userGroupInfos);
            }
            finally
            {
                if (oldDisableSaveFailedCommand.HasValue)
                {
                    this.DisableSaveFailedCommands = oldDisableSaveFailedCommand.Value;
                }
            }
        }

        /// <summary>
        /// Sets ResetTwoFactor for a user outside any transaction; failures are only logged, so the
        /// caller cannot tell whether it was written.
        /// </summary>
        public override void SetResetTwoFactor(string userID, bool resetTwoFactor)
        {
            var parameters = new List<IDbDataParameter>();

            parameters.Add(DataSource.CreateParameter("@ResetTwoFactor", resetTwoFactor));
            parameters.Add(DataSource.CreateParameter("@ID", userID));

            try
            {
                this.DataSource.ExecuteNonQuery("update dbo.UserAccount set ResetTwoFactor = ? where ID = ?", parameters.ToArray());
            }
            catch (Exception ex)
            {
                this.Parent.LogError(ex, true);
            }
        }

        /// <summary>
        /// A security manager override decides on its own; otherwise SQL Server authentication and
        /// Windows are offered, plus Azure AD on Azure SQL.
        /// </summary>
        public override ServerUserType[] SupportedServerUserTypes()
        {
            if (this.DataSource == null) return base.SupportedServerUserTypes();
            var sqlServerDataSource = this.DataSource;
            if (sqlServerDataSource == null) return base.SupportedServerUserTypes();

            if (sqlServerDataSource.SecurityManagerOverride == null)
            {
                if (sqlServerDataSource.SqlAzure)
                {
                    return new[] { ServerUserType.SqlServerAuthentication, ServerUserType.Windows, ServerUserType.AzureActiveDirectory };
                }
                else
                {
                    return new[] { ServerUserType.SqlServerAuthentication, ServerUserType.Windows };
                }
            }
            else
            {
                return sqlServerDataSource.SecurityManagerOverride.SupportedServerUserTypes();
            }
        }

        /// <summary>
        /// Clears the lock and failed attempt count of each named user in one transaction, so
        /// either all are unlocked or, after an error, none.
        /// </summary>
        public override SaveDataRowResult UnlockUsers(string[] users)
        {
            using (var dbConnection = this.DataSource.CreateDbConnection())
            {
                this.DataSource.OpenConnection(dbConnection);
                var dbTransaction = dbConnection.BeginTransaction();
                try
                {
                    foreach (string userName in users)
                    {
                        var parameters = new[] { this.DataSource.CreateParameter("@Name", userName) };
                        this.DataSource.ExecuteNonQuery("update dbo.UserSecurity set IsLockedOut = 0, FailedPasswordAttemptCount = 0 where Name = ?", dbTransaction, parameters);
                    }

                    dbTransaction.Commit();
                    return SaveDataRowResult.Saved;
                }
                catch (Exception ex)
                {
                    this.DataSource.Rollback(dbTransaction);
                    this.Parent.LogError(ex, true);
                    UIManager.ShowValidationMessage(MsgResources.UnableToSaveTheGroupCrLfCrLf + ex.Message);
                    return SaveDataRowResult.NoChanges;
                }
            }
        }

        /// <summary>
        /// Writes UserSecurity.Name to UserSecurity and UserProfile and renames the matching SQL
        /// principal. Only Windows-type users and SQL Server authentication users without
        /// integrated security are handled; others return false. Any error rolls back and returns
        /// false.
        /// </summary>
        public override bool UpdateUserName(UserEntity user)
        {
            if (user == null)
            {
                return false;
            }

            if (user.UserSecurity.ServerUserType != ServerUserType.Windows && (user.UserSecurity.ServerUserType != ServerUserType.SqlServerAuthentication || user.UserSecurity.GetCustomSecurityObject().IntegratedSecurity))
            {
                return false;
            }

            using (var dbConnection = this.DataSource.CreateDbConnection())
            {
                this.DataSource.OpenConnection(dbConnection);
                var dbTransaction = dbConnection.BeginTransaction();
                try
                {
                    var parameters = new[]
                                         {
                                             this.DataSource.CreateParameter("@Name", user.UserSecurity.Name),
                                             this.DataSource.CreateParameter("@ID", user.UserSecurity.ID)
                                         };

                    // The batch captures the stored name before overwriting it and returns it as
                    // its last result, so the rename below can address the principal by its old
                    // name.
                    const string statement = @"declare @output nvarchar(100);
select @output = Name from dbo.UserSecurity where ID = @ID;
update dbo.UserSecurity set Name = @Name where ID = @ID;
update dbo.UserProfile set Name = @Name where UserID = @ID;
select @output";
                    var oldName = this.DataSource.ExecuteScalar<string>(statement, dbTransaction, parameters);

                    if (user.UserSecurity.ServerUserType == ServerUserType.SqlServerAuthentication)
                    {
                        // Contained users are renamed with ALTER USER, others with ALTER LOGIN,
                        // e.g. ALTER LOGIN [old] WITH name = [new];. Windows-type users keep their
                        // server principal as it is.
                        var loginStatement = $"ALTER {(user.UserSecurity.GetCustomSecurityObject().ContainedDatabaseUser ? "USER" : "LOGIN")} [{EscapeForSQLStatement(oldName)}] WITH name = [{EscapeForSQLStatement(user.UserSecurity.Name)}];";

                        this.DataSource.ExecuteNonQuery(loginStatement, dbTransaction);
                    }

                    dbTransaction.Commit();
                    return true;
                }
                catch (Exception ex)
                {
                    dbTransaction.Rollback();
                    LogManager.LogSilentError(ex, true);
                    return false;
                }
            }

        }

        public override bool ValidateOfflinePassword(SecurityInfo securityInfo)
        {
            if (IsSqlAzure)
            {
                // When logged on Azure, and already connected, we always accept the password so that user can continue to work.
                if (this.DataSource.LoginMode == SqlServerLoginMode.ContainedDatabaseUserIntegratedSecurity || this.DataSource.LoginMode == SqlServerLoginMode.AzureActiveDirectoryIntegratedSecurity)
                {
                    return true;
                }
            }

            // On-premises servers in Windows mode are also accepted without a check; every other
            // case goes to the base class.
            if (!IsSqlAzure && this.DataSource.LoginMode == SqlServerLoginMode.Windows)
            {
                return true;
            }

            return base.ValidateOfflinePassword(securityInfo);
        }

        /// <summary>
        /// Checks a typed password against data from GetUserLoginData. Clear means a salted hash of
        /// type DefaultHashPasswordType compared as text; SHA256 is checked by VerifyHashedPassword
        /// against the stored value; any other format fails. EncryptPassword produces the same two
        /// forms.
        /// </summary>
        public bool ValidateUserPassword(UserLoginData loginData, SecureString password)
        {
            if (loginData.PasswordFormat == UserEntityPasswordFormat.Clear)
            {
                var encryptedPassword = UnsafeEncryptionManager.HashPassword(StringUtils.FromSecureString(password), loginData.Salt, DefaultHashPasswordType);

                return loginData.PasswordHash == encryptedPassword;
            }
            else if (loginData.PasswordFormat == UserEntityPasswordFormat.SHA256)
            {
                return UnsafeAdvancedEncryptionManager.VerifyHashedPassword(loginData.PasswordHash, StringUtils.FromSecureString(password));
            }

            return false;
        }

        /// <summary>
        /// Null or empty names come back unchanged, and off Azure the name is returned as it is.
        /// </summary>
        internal override string GetNameAlias(string user)
        {
            if (string.IsNullOrEmpty(user)) return user;

            if (IsSqlAzure)
            {
                // Extract the alias before the '@'
                return StringUtils.TrimAfter(user, "@", true);
            }

            return user;
        }

        /// <summary>
        /// In RDMS mode users are left as they are; otherwise the base migration runs.
        /// </summary>
        protected override void MigrateUser(UserEntity user)
        {
            if (IsRDMSMode) return;

            base.MigrateUser(user);
        }

        /// <summary>
        /// Prepares a value for a [ ] identifier by doubling each closing bracket, e.g. "a]b"
        /// becomes "a]]b"; null and empty come back unchanged. Single quotes are not touched, so
        /// string literals need their own Replace.
        /// </summary>
        private static string EscapeForSQLStatement(string value)
        {
            if (string.IsNullOrEmpty(value)) return value;

            return value.Replace("]", "]]");
        }

        private static string GetFormatedSQLUserName(UserEntity user, CustomSecurity securityObject = null)
        {
            if (user == null)
                return null;

            if (string.IsNullOrEmpty(user.UserSecurity.Name))
            {
                return null;
            }

            string name = user.UserSecurity.Name;

            if (securityObject == null)
            {
                securityObject = user.UserSecurity.GetCustomSecurityObject();
            }

            if (securityObject == null)
            {
                return name;
            }

            if (string.IsNullOrEmpty(securityObject.AzureADFederation))
            {
                return name;
            }

            return $"{name.Replace("@", "_")}#EXT#@{securityObject.AzureADFederation}";
        }

        /// <summary>
        /// Adds the user to, or drops it from, the dbmanager and loginmanager roles in one batch;
        /// SetMasterSecurity uses it on Azure SQL.
        /// </summary>
        private void AddDropMemberFromDBManagerLoginManager(string userName, bool isAdministrator, IDbConnection connection, List<string> failedCommands)
        {
            string statement =
                $@"
ALTER ROLE [dbmanager] {(isAdministrator ? "ADD" : "DROP")} MEMBER [{EscapeForSQLStatement(userName)}];
ALTER ROLE [loginmanager] {(isAdministrator ? "ADD" : "DROP")} MEMBER [{EscapeForSQLStatement(userName)}];";

            this.ExecuteNonQueryWithFailedCommands(statement, connection, null, failedCommands);
        }

        /// <summary>
        /// Builds one permission statement, e.g. Grant, [Insert, Update], GroupInfo, no columns,
        /// user bob gives "GRANT INSERT, UPDATE ON &lt;SQLTablePrefix&gt;GroupInfo TO [bob];".
        /// Columns are appended in parentheses after the table name. permissions must not be empty,
        /// since Aggregate throws on an empty sequence. Runs on dbConnection without a transaction.
        /// </summary>
        private void ApplySQLPermission(IDbConnection dbConnection, SqlPermissionMode mode, IEnumerable<SqlPermission> permissions, string tableName, string[] columnNames, string userName, List<string> failedCommands)
        {
            var columns = ArrayUtils.IsNullOrEmpty(columnNames) ? string.Empty : "(" + columnNames.Aggregate((p, n) => p + ", " + n) + ")";

            var statement =
                $"{mode.ToString().ToUpper()} {permissions.Select(permission => permission.ToString().ToUpper()).Aggregate((p, n) => p + ", " + n)} ON {this.DataSource.SQLTablePrefix}{tableName}{columns} TO [{EscapeForSQLStatement(userName)}];";

            this.ExecuteNonQueryWithFailedCommands(statement, dbConnection, null, failedCommands);
        }

        /// <summary>
        /// Shortcut for CreateSQLLoginOrUser with contained true, so the statement is always CREATE
        /// USER.
        /// </summary>
        private void CreateContainedUser(string userName, string password, bool integratedSecurity, IDbConnection dbConnection, IDbTransaction dbTransaction, List<string> failedCommands)
        {
            this.CreateSQLLoginOrUser(true, userName, password, integratedSecurity, dbConnection, dbTransaction, failedCommands);
        }

        /// <summary>
        /// Creates a database user from the external directory; only the contained form is
        /// supported, and false is logged and runs nothing.
        /// </summary>
        private void CreateFromExternalProvider(bool contained, string userName, IDbConnection dbConnection, IDbTransaction dbTransaction = null, List<string> failedCommands = null)
        {
            if (!contained)
            {
                LogManager.LogSilentError("Parameter value not supported, CreateFromExternalProvider called with Contained=false", true);
                return;
            }

            var statement = $"CREATE USER [{EscapeForSQLStatement(userName)}] FROM EXTERNAL PROVIDER;";
            this.ExecuteNonQueryWithFailedCommands(statement, dbConnection, dbTransaction, failedCommands);
        }

        /// <summary>
        /// Creates a login, or a contained user when contained is true. Integrated security gives
        /// CREATE ... FROM WINDOWS; otherwise WITH PASSWORD with single quotes doubled, and a null
        /// password becomes an empty literal. The password-rejection codes go to
        /// ExecuteNonQueryWithFailedCommands.
        /// </summary>
        private void CreateSQLLoginOrUser(bool contained, string userName, string password, bool integratedSecurity, IDbConnection dbConnection, IDbTransaction dbTransaction, List<string> failedCommands)
        {
            var kind = contained ? "USER" : "LOGIN";

            if (integratedSecurity)
            {
                kind = $"CREATE {kind} [{EscapeForSQLStatement(userName)}] FROM WINDOWS;";
            }
            else
            {
                kind = $"CREATE {kind} [{EscapeForSQLStatement(userName)}] WITH PASSWORD = '{password?.Replace("'", "''")}';";
            }

            this.ExecuteNonQueryWithFailedCommands(kind, dbConnection, dbTransaction, failedCommands, this.passwordValidationFailureCodes);
        }

        /// <summary>
        /// Saves a user on an on-premises server. After the login-email check, one transaction
        /// covers login and user creation, the account, security, role, profile and group rows and
        /// the database grants; server-level grants and the other permission settings follow the
        /// commit on other connections. Returns Added when UpsertUserAccount returns true, Saved
        /// otherwise, and NoChanges for missing custom data, a duplicate email or a missing
        /// password.
        /// </summary>
        private SaveDataRowResult DoSaveUserInfo(UserEntity user, bool editMode, string password,
            SaveUserInfoAdvancedCustomData customData, Guid[] userGroupInfos)
        {
            if (customData == null)
            {
                return SaveDataRowResult.NoChanges;
            }

            bool isRDMSMode = this.IsRDMSMode;
            bool isWindowsCustomUser = user.UserSecurity.ServerUserType == ServerUserType.Windows;

            if (this.IsLoginEmailSupported)
            {
                if (this.IsLoginEmailAlreadyInUsed(user.UserSecurity.ID.ToString(), user.UserSecurity.LoginEmail))
                {
                    UIManager.ShowMessage(MsgResources.UnableToSaveUserDuplicateLoginEmail);
                    return SaveDataRowResult.NoChanges;
                }
            }

            var dataSourceSettings = this.DataSource.GetDataSourceSettings();
            var roles = this.GetRoles();

            var failedCommands = new List<string>();
            using (var dbConnection = this.DataSource.CreateDbConnection())
            {
                this.DataSource.OpenConnection(dbConnection);
                var dbTransaction = dbConnection.BeginTransaction();
                try
                {
                    var name = user.UserSecurity.Name;
                    var securityObject = user.UserSecurity.GetCustomSecurityObject() ?? new CustomSecurity();

                    // The "sa" name, in any case, never gets a login or database user created and
                    // is always saved as administrator.
                    bool isAdmin = name.Equals("sa", StringComparison.InvariantCultureIgnoreCase);
                    // Only a new, non-Windows, SQL-managed user without a login gets one created;
                    // LoginExists answers true for contained users, so they never reach
                    // CreateSQLLoginOrUser here.
                    bool isJustModify = isWindowsCustomUser || editMode || securityObject.DisableSqlUserManagement || this.LoginExists(securityObject.ContainedDatabaseUser, name, dbTransaction);

                    if (!isAdmin && !isJustModify && customData.CreateLogin)
                    {
                        if (string.IsNullOrEmpty(password) && !customData.IntegratedSecurity)
                        {
                            UIManager.ShowValidationMessage(MsgResources.UnableToAddTheUserNoPasswordSpecified);
                            return SaveDataRowResult.NoChanges;
                        }

                        this.CreateSQLLoginOrUser(securityObject.ContainedDatabaseUser, name, password, customData.IntegratedSecurity, null, dbTransaction, failedCommands);
                    }

                    // Windows users, "sa" and unmanaged users count as existing, so nothing is
                    // linked for them; otherwise sys.database_principals decides.
                    bool userExists = isWindowsCustomUser || isAdmin || securityObject.DisableSqlUserManagement || this.UserExists(name, dbTransaction);
                    // A missing database user is created for the login; an existing one is rebound
                    // with ALTER USER ... WITH LOGIN when no database principal maps to a login of
                    // that name.
                    if (!isAdmin && customData.CreateLogin && !securityObject.DisableSqlUserManagement)
                    {
                        if (!userExists)
                        {
                            this.LinkLoginAndUser(name, null, dbTransaction, failedCommands);
                        }
                        else
                        {
                            if (!this.UserLinked(name, dbTransaction))
                            {
                                this.RelinkLoginAndUser(name, dbTransaction, failedCommands);
                            }
                        }
                    }

                    if (isAdmin)
                    {
                        user.UserSecurity.IsAdministrator = true;
                    }

                    if (!userExists && isRDMSMode && user.UserSecurity.ServerUserType == ServerUserType.Domain)
                    {
                        this.UpdateDomainUserInfo(name, user);
                    }

                    var passwordReset = this.UpsertUserAccount(user, dbTransaction);

                    // Save basic information
                    this.UpsertUserSecurity(user, dbTransaction);

                    if (this.IsUserRoleSupported)
                    {
                        this.UpdateUserRole(user, dbTransaction);
                    }

                    if (this.IsUserProfileSupported)
                    {
                        this.UpsertUserProfile(user, dbTransaction);
                    }

                    // Full access is decided for this user here and passed to SetSecurity and
                    // SetMasterSecurity; it applies only when the FullAccess setting overrides and
                    // this user is among those it affects.
                    var grantFullAccess = false;
                    var permission = dataSourceSettings.Permissions.FirstOrDefault(setting => setting.Right == SecurityRoleDataSourceRight.FullAccess);
                    UserNeedingPermission[] usersWithRoles = null;
                    if (permission != null && permission.Override != SecurityRoleOverride.NoOverride)
                    {
                        usersWithRoles = this.GetUsersNeedingPermission(new[] { user }, roles);
                        grantFullAccess = !ArrayUtils.IsNullOrEmpty(this.GetUsersAffectedByPermission(permission, usersWithRoles));
                    }

                    if (!isRDMSMode && !isWindowsCustomUser && !securityObject.DisableSqlUserManagement)
                    {
                        this.SetSecurity(user, dbTransaction, failedCommands, false, grantPermissions: grantFullAccess);
                    }

                    this.SaveUserInfoGroups(user, userGroupInfos, dbTransaction);

                    // Windows-type users keep their password in UserAccount, so it is hashed and
                    // stored when UpsertUserAccount returned true.
                    if (passwordReset && isWindowsCustomUser)
                    {
                        this.SavePassword(user, password, dbTransaction);
                    }

                    dbTransaction.Commit();

                    // Runs after commit on its own connection; null is passed, so its failures are
                    // not added to failedCommands.
                    if (!isRDMSMode && !isWindowsCustomUser && !securityObject.DisableSqlUserManagement)
                    {
                        this.SetMasterSecurity(user, null, false, grantPermissions: grantFullAccess);
                    }

                    this.ShowFailedCommandsWarning(failedCommands);

                    if (usersWithRoles == null)
                    {
                        usersWithRoles = this.GetUsersNeedingPermission(new[] { user }, roles);
                    }
                    // The remaining settings are applied after commit, reusing the role lookup if
                    // it was made; FullAccess is excluded because grantFullAccess already handled
                    // it.
                    this.ApplyPermissions(dataSourceSettings.Permissions
                                                       .Where(setting => setting.Right != SecurityRoleDataSourceRight.FullAccess)
                                                       .ToArray(),
                                                       usersWithRoles);

                    if (password != null & isJustModify && customData.CreateLogin)
                    {
                        UIManager.ShowMessage(MsgResources.ThePasswordCantBeSetLoginAlreadyExistsButCreated);
                    }

                    return passwordReset ? SaveDataRowResult.Added : SaveDataRowResult.Saved;
                }
                catch (Exception ex)
                {
                    // Any error goes to ProcessUnableToSaveUserInfo with the transaction and the
                    // collected failures, and its result is returned.
                    return this.ProcessUnableToSaveUserInfo(dbTransaction, ex, failedCommands);
                }
            }
        }

        /// <summary>
        /// Saves a user on Azure SQL in steps, each on its own connection: look up and create the
        /// login, look up and create the database user, then write the application rows through
        /// SaveUserInfoInDatabase. Earlier steps are not undone when a later one fails.
        /// failedCommands is shown in finally on every exit, early returns included.
        /// </summary>
        private SaveDataRowResult DoSaveUserInfoForSqlAzure(UserEntity user, bool editMode, string password, SaveUserInfoAdvancedCustomData customData, Guid[] userGroupInfos)
        {
            var failedCommands = new List<string>();

            try
            {
                if (customData == null)
                {
                    return SaveDataRowResult.NoChanges;
                }

                var securityObject = user.UserSecurity.GetCustomSecurityObject() ?? new CustomSecurity();
             
                // Login handling is skipped when no login is requested, and for Azure AD, Windows,
                // contained or unmanaged users.
                bool userExists = !customData.CreateLogin
                                  || user.UserSecurity.ServerUserType == ServerUserType.AzureActiveDirectory
                                  || user.UserSecurity.ServerUserType == ServerUserType.Windows
                                  || securityObject.ContainedDatabaseUser
                                  || securityObject.DisableSqlUserManagement;

                // The database user is taken as present without a lookup for unmanaged and Windows
                // users, and for Azure AD users the current login mode cannot create.
                bool userInDatabaseExists = securityObject.DisableSqlUserManagement
                                            || user.UserSecurity.ServerUserType == ServerUserType.Windows
                                            || (user.UserSecurity.ServerUserType == ServerUserType.AzureActiveDirectory && !this.CanUserSaveAzureADUser);

                var userName = GetFormatedSQLUserName(user, securityObject);

                if (!userExists)
                {
                    using (var masterConnection = this.DataSource.CreateDbConnection(!securityObject.ContainedDatabaseUser))
                    {
                        this.DataSource.OpenConnection(masterConnection);

                        var dbTransaction = masterConnection.BeginTransaction();
                        try
                        {
                            // In edit mode the login is assumed to exist; otherwise LoginExists
                            // checks it.
                            userExists = editMode || this.LoginExists(securityObject.ContainedDatabaseUser, userName, dbTransaction);
                            dbTransaction.Commit();
                        }
                        catch (Exception ex)
                        {
                            return this.ProcessUnableToSaveUserInfo(dbTransaction, ex, failedCommands);
                        }
                    }
                }

                if (!userExists && customData.CreateLogin)
                {
                    if (string.IsNullOrEmpty(password) && !customData.IntegratedSecurity)
                    {
                        UIManager.ShowValidationMessage(MsgResources.UnableToAddTheUserNoPasswordSpecified);
                        return SaveDataRowResult.NoChanges;
                    }

                    using (var masterConnection = this.DataSource.CreateDbConnection(!securityObject.ContainedDatabaseUser))
                    {
                        this.DataSource.OpenConnection(masterConnection);
                        // Integrated security is passed as false here, so this always issues
                        // CREATE ... WITH PASSWORD.
                        this.CreateSQLLoginOrUser(securityObject.ContainedDatabaseUser, userName, password, false, masterConnection, null, failedCommands);
                    }
                }

                if (!userInDatabaseExists)
                {
                    using (var dbConnection = this.DataSource.CreateDbConnection())
                    {
                        this.DataSource.OpenConnection(dbConnection);

                        var dbTransaction = dbConnection.BeginTransaction();
                        try
                        {
                            userInDatabaseExists = this.UserExists(userName, dbTransaction);
                            dbTransaction.Commit();
                        }
                        catch (Exception ex)
                        {
                            return this.ProcessUnableToSaveUserInfo(dbTransaction, ex, failedCommands);
                        }
                    }


                }

                if (!userInDatabaseExists)
                {
                    using (var dbConnection = this.DataSource.CreateDbConnection())
                    {
                        this.DataSource.OpenConnection(dbConnection);

                        // Azure AD users are created from the external provider, contained users
                        // get CREATE USER with their password, and other users are linked to their
                        // login only when one was requested.
                        if (user.UserSecurity.ServerUserType == ServerUserType.AzureActiveDirectory)
                        {
                            this.CreateFromExternalProvider(securityObject.ContainedDatabaseUser, userName, dbConnection, null, failedCommands);
                        }
                        else
                        {
                            if (securityObject.ContainedDatabaseUser)
                            {
                                // A contained user created here counts as new, so
                                // SaveUserInfoInDatabase will not warn that the password could not
                                // be set.
                                userExists = false;

                                this.CreateContainedUser(userName, password, customData.IntegratedSecurity, dbConnection, null, failedCommands);
                            }
                            else
                            {
                                if (customData.CreateLogin)
                                {
                                    this.LinkLoginAndUser(userName, dbConnection, null, failedCommands);
                                }
                            }
                        }
                    }
                }

                // SaveUserInfoInDatabase commits dbTransaction itself; on error the transaction is
                // handed to ProcessUnableToSaveUserInfo.
                using (var dbConnection = this.DataSource.CreateDbConnection())
                {
                    this.DataSource.OpenConnection(dbConnection);
                    var dbTransaction = dbConnection.BeginTransaction();
                    try
                    {
                        return this.SaveUserInfoInDatabase(user, userExists, password, dbTransaction, userGroupInfos, failedCommands);
                    }
                    catch (Exception ex)
                    {
                        return this.ProcessUnableToSaveUserInfo(dbTransaction, ex, failedCommands);
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors outside the per-step handlers are reported without a transaction.
                return this.ProcessUnableToSaveUserInfo(null, ex, failedCommands);
            }
            finally
            {
                this.ShowFailedCommandsWarning(failedCommands);
            }
        }

        /// <summary>
        /// Drops a server login by name without a transaction; a null connection does nothing.
        /// </summary>
        private void DropLogin(string userName, IDbConnection dbConnection)
        {
            if (dbConnection == null) return;

            var statement = $"DROP LOGIN [{EscapeForSQLStatement(userName)}]";
            this.DataSource.ExecuteNonQuery(statement, dbConnection);
        }

        /// <summary>
        /// Replaces password with its stored form per DefaultUserEntityPasswordFormat. Clear gives
        /// a fresh salt and a salted hash of type DefaultHashPasswordType; SHA256 gives a
        /// self-contained hash and a null salt; any other format leaves password as it is with a
        /// null salt. ValidateUserPassword must keep the same mapping.
        /// </summary>
        private void EncryptPassword(ref string password, out string passwordSalt)
        {
            if (this.DefaultUserEntityPasswordFormat == UserEntityPasswordFormat.Clear)
            {
                passwordSalt = UnsafeEncryptionUtils.GenerateSalt();
                password = UnsafeEncryptionManager.HashPassword(password, passwordSalt, DefaultHashPasswordType);
                return;
            }
            else if (this.DefaultUserEntityPasswordFormat == UserEntityPasswordFormat.SHA256)
            {
                password = UnsafeAdvancedEncryptionManager.HashPassword(password);
            }

            passwordSalt = null;
        }

        /// <summary>
        /// allow true emits REVOKE, which lifts an earlier DENY; false emits DENY. E.g. allow
        /// false, action INSERT, user bob gives DENY INSERT ON dbo.Connections TO [bob]; and the
        /// same line for dbo.Attachment.
        /// </summary>
        private string GetDenyRevokeStatement(bool allow, string action, string userName)
        {
            var statement =
                $@"
{(allow ? "REVOKE" : "DENY")} {action} ON dbo.Connections TO [{EscapeForSQLStatement(userName)}];
{(allow ? "REVOKE" : "DENY")} {action} ON dbo.Attachment TO [{EscapeForSQLStatement(userName)}];";

            return statement;
        }

        /// <summary>
        /// Asks for the login name of the current connection with SUSER_NAME(); errors are logged
        /// and give null, and CurrentLoggedUserName then falls back to the Windows name.
        /// </summary>
        private string GetIntegratedUser()
        {
                try
                {
                    return this.DataSource.ExecuteScalar<string>("SELECT SUSER_NAME()");
                }
                catch (Exception ex)
                {
                    LogManager.LogDebug(ex);
                }

            return null;
        }

        /// <summary>
        /// Reads two result sets from one batch: the principal's database roles, then its explicit
        /// permissions with a ready GRANT/DENY statement and the matching REVOKE. A null username
        /// means the current database user. Returns null when the reader is null or anything
        /// throws.
        /// </summary>
        private SQLPermissionEntity GetSQLPermissionsForUserInternal(string username)
        {
            try
            {
                var dbParams = new[] { this.DataSource.CreateParameter("@UserName", (object)username ?? DBNull.Value) };

                using (var dbConnection = this.DataSource.CreateDbConnection())
                {
                    this.DataSource.OpenConnection(dbConnection);
                    const string statement = @"
SELECT r.name Role, u.name Username
FROM sys.database_role_members AS DRM
    INNER JOIN sys.database_principals AS r ON DRM.role_principal_id = r.principal_id
    INNER JOIN sys.database_principals AS u ON DRM.member_principal_id = u.principal_id
WHERE r.type = 'R' AND u.name = ISNULL(@UserName, CURRENT_USER);

SELECT
    CASE sys.database_principals.name WHEN 'dbo' THEN ISNULL(@UserName, SYSTEM_USER) + ' (dbo)' ELSE sys.database_principals.name END AS 'Username'
   , isnull(sys.objects.name, database_permissions.class_desc) [Object]
   , sys.database_permissions.permission_name AS [Permission]
   , sys.database_permissions.state_desc AS [State]
   , CASE class
        WHEN 0 THEN state_desc + ' ' + permission_name + ' TO [' + sys.database_principals.name + ']'
        WHEN 3 THEN state_desc + ' ' + permission_name + ' ON  schema :: [' + p2.name + '] TO ' + sys.database_principals.name
        ELSE state_desc + ' ' + permission_name + ' ON ['+ sys.schemas.name + '].[' + sys.objects.name + '] ' + CASE WHEN sys.columns.Name IS NOT NULL THEN '([' + sys.columns.Name + ']) ' ELSE '' END + 'TO [' + sys.database_principals.name + ']' COLLATE LATIN1_General_CI_AS  END AS [GRANT/DENY]
   , CASE class
        WHEN 0 THEN 'REVOKE ' + permission_name + ' TO [' + sys.database_principals.name + ']'
        WHEN 3 THEN 'REVOKE ' + permission_name + ' ON  schema :: [' + p2.name + '] TO [' + sys.database_principals.name + ']'
        ELSE 'REVOKE ' + permission_name + ' ON ['+ sys.schemas.name + '].[' + sys.objects.name + '] ' + CASE WHEN sys.columns.Name IS NOT NULL THEN '([' + sys.columns.Name + ']) ' ELSE '' END + 'TO [' + sys.database_principals.name + ']' COLLATE LATIN1_General_CI_AS  END AS [REVOKE]
FROM sys.database_permissions
    LEFT OUTER JOIN sys.objects ON sys.database_permissions.major_id = sys.objects.object_id 
    LEFT OUTER JOIN sys.database_principals AS p2 ON sys.database_permissions.major_id = p2.principal_id
    LEFT OUTER JOIN sys.schemas ON sys.objects.schema_id = sys.schemas.schema_id 
    LEFT OUTER JOIN sys.database_principals ON sys.database_permissions.grantee_principal_id =  sys.database_principals.principal_id 
    LEFT OUTER JOIN sys.columns ON sys.columns.object_id = sys.database_permissions.major_id and sys.columns.column_id = sys.database_permissions.minor_id
WHERE sys.database_principals.name = ISNULL(@UserName, CURRENT_USER);
";
                    using (var reader = this.DataSource.ExecuteReader(statement, dbConnection, dbParams))
                    {
                        if (reader == null) return null;
                        var roles = new List<SQLPermissionRoleEntity>();
                        while (reader.Read())
                        {
                            roles.Add(new SQLPermissionRoleEntity { Role = reader.GetString(0), Username = reader.GetString(1) });
                        }

                        var grants = new List<SQLPermissionGrantEntity>();
                        if (reader.NextResult())
                        {
                            while (reader.Read())
                            {
                                grants.Add(new SQLPermissionGrantEntity { Username = reader.GetString(0), DatabaseObject = reader.GetString(1), Permission = reader.GetString(2), State = reader.GetString(3), Statement = reader.GetString(4), ReverseStatement = reader.GetString(5) });
                            }

                            // The grant-with-grant-option state is normalised to GRANT: the
                            // statement gets WITH GRANT OPTION appended and the revoke gets
                            // CASCADE, e.g. "GRANT_WITH_GRANT_OPTION SELECT ..." becomes "GRANT
                            // SELECT ... WITH GRANT OPTION".
                            foreach (var r in grants.Where(r => r.State == "GRANT_WITH_GRANT_OPTION"))
                            {
                                r.State = "GRANT";
                                r.Statement = r.Statement.Replace("GRANT_WITH_GRANT_OPTION", "GRANT") + " WITH GRANT OPTION";
                                r.ReverseStatement = r.ReverseStatement + " CASCADE";
                            }
                        }

                        return new SQLPermissionEntity() { Roles = roles.ToArray(), Grants = grants.ToArray() };
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.LogDebug(ex);
                return null;
            }
        }
        
        /// <summary>
        /// Resolves which names a permission covers. EveryoneAndRenamed returns every supplied
        /// user; SelectedUserAndGroup returns listed users found among the supplied ones plus
        /// supplied users holding a listed role, without duplicates; any other override, a null
        /// permission or no users give an empty array.
        /// </summary>
        private string[] GetUsersAffectedByPermission(DataSourcePermission permission, UserNeedingPermission[] userWithRoles)
        {
            if (ArrayUtils.IsNullOrEmpty(userWithRoles))
            {
                return new string[0];
            }

            if (permission == null)
            {
                return new string[0];
            }

            if (permission.Override == SecurityRoleOverride.EveryoneAndRenamed)
            {
                return userWithRoles.Select(u => u.Name).ToArray();
            }

            if (permission.Override != SecurityRoleOverride.SelectedUserAndGroup)
            {
                return new string[0];
            }

            var users = new List<string>();

            // Listed names absent from userWithRoles are dropped, so only users needing
            // permissions can be returned.
            foreach (var userName in permission.UsersOnly)
            {
                if (!userWithRoles.All(u => u.Name != userName))
                {
                    users.Add(userName);
                }
            }

            foreach (var roleName in permission.RolesOnly)
            {
                var usersForRole =
                    userWithRoles.Where(user => user.Roles.Contains(roleName))
                        .Select(u => u.Name)
                        .ToArray();
                users.AddRange(usersForRole);
            }

            return users.Distinct().ToArray();
        }

        /// <summary>
        /// Builds permission candidates from the given users and roles, loading all of either when
        /// null. Administrators, Windows users and users with SQL user management disabled are left
        /// out. Each custom role ID is matched case-insensitively to a role's ID text and turned
        /// into that role's name; unknown IDs are dropped.
        /// </summary>
        private UserNeedingPermission[] GetUsersNeedingPermission(UserEntity[] users = null, RoleEntity[] roles = null)
        {
            if (users == null)
            {
                users = this.GetUsers();
            }

            if (roles == null)
            {
                roles = this.GetRoles();
            }

            return
                users.Where(
                    user =>
                    user.UserSecurity.IsAdministrator == false
                    && user.UserSecurity.ServerUserType != ServerUserType.Windows
                    && user.UserSecurity.GetCustomSecurityObject()?.DisableSqlUserManagement != true)
                    .Select(
                        user =>
                        new UserNeedingPermission()
                            {
                                Name = user.UserSecurity.Name,
                                Entity = user,
                                Roles =
                                    user.UserSecurity.GetCustomSecurityObject().CustomRoles
                                                                                                             .Select(
                                        id => roles.FirstOrDefault(
                                                    r => string.Equals(r.UserSecurity.ID.ToString(), id, StringComparison.CurrentCultureIgnoreCase)))
                                                                                                             .Where(role => role != null)
                                                                                                             .Select(role => role.UserSecurity.Name)
                                                                                                             .ToArray()
                            })
                        .ToArray();
        }

        /// <summary>
        /// INSERT on Connections and Attachment is revoked, lifting any DENY, when forceRevoke,
        /// CanAdd, administrator or full access applies, and denied otherwise.
        /// </summary>
        private void GrantAdd(UserEntity user, IDbTransaction dbTransaction, string userName,
            List<string> failedCommands, bool forceRevoke, bool grantPermissions)
        {
            string statement =
                this.GetDenyRevokeStatement(forceRevoke || user.UserSecurity.CanAdd || user.UserSecurity.IsAdministrator || grantPermissions, "INSERT", userName);
            this.ExecuteNonQueryWithFailedCommands(statement, null, dbTransaction, failedCommands);
        }

        /// <summary>
        /// Grants ALTER ANY LOGIN with grant option, or revokes it with CASCADE so rights the user
        /// passed on go too.
        /// </summary>
        private void GrantAlterAnyLogin(string userName, bool grant, IDbConnection connection, List<string> failedCommands)
        {
            var statement = $"{(grant ? "GRANT" : "REVOKE")} ALTER ANY LOGIN TO [{EscapeForSQLStatement(userName)}]{(grant ? " WITH GRANT OPTION" : " CASCADE")};";

            this.ExecuteNonQueryWithFailedCommands(statement, connection, null, failedCommands);
        }

        /// <summary>
        /// Database-level counterpart of GrantAlterAnyLogin for ALTER ANY USER, optionally inside a
        /// transaction.
        /// </summary>
        private void GrantAlterAnyUser(string userName, bool grant, IDbConnection connection, List<string> failedCommands, IDbTransaction dbTransaction = null)
        {
            string statement = $"{(grant ? "GRANT" : "REVOKE")} ALTER ANY USER TO [{EscapeForSQLStatement(userName)}]{(grant ? " WITH GRANT OPTION" : " CASCADE")};";

            this.ExecuteNonQueryWithFailedCommands(statement, connection, dbTransaction, failedCommands);
        }

        /// <summary>
        /// Azure SQL counterpart of the ALTER ANY LOGIN right: ALTER on the dbmanager and
        /// loginmanager roles, granted with grant option or revoked with CASCADE.
        /// </summary>
        private void GrantAlterDBManagerLoginManager(string userName, bool grant, IDbConnection connection, List<string> failedCommands)
        {
            string statement =
                $@"
{(grant ? "GRANT" : "REVOKE")} ALTER ON ROLE::dbmanager TO [{EscapeForSQLStatement(userName)}]{(grant ? " WITH GRANT OPTION" : " CASCADE")};
{(grant ? "GRANT" : "REVOKE")} ALTER ON ROLE::loginmanager TO [{EscapeForSQLStatement(userName)}]{(grant ? " WITH GRANT OPTION" : " CASCADE")};";

            this.ExecuteNonQueryWithFailedCommands(statement, connection, null, failedCommands);
        }

        /// <summary>
        /// revoke true emits REVOKE CONNECT, otherwise GRANT CONNECT, on the repository database
        /// inside dbTransaction.
        /// </summary>
        private void GrantConnect(IDbTransaction dbTransaction, string userName, List<string> failedCommands, bool revoke)
        {
            var kind = revoke ? "REVOKE" : "GRANT";
            this.ExecuteNonQueryWithFailedCommands(kind + " CONNECT TO [" + EscapeForSQLStatement(userName) + "];", null, dbTransaction, failedCommands);
        }

        /// <summary>
        /// Adds the user to db_owner for administrators or full access, and drops it otherwise. If
        /// ALTER ROLE fails, the same add or drop is tried with sp_addrolemember or
        /// sp_droprolemember on dbmanager and loginmanager over a second connection; if that fails
        /// too, both messages are logged and the ALTER ROLE text is recorded as failed, without
        /// rethrowing.
        /// </summary>
        private void GrantDBRoles(UserEntity user, IDbTransaction dbTransaction, List<string> failedCommands, bool grantPermissions = false)
        {
            var customData = user.UserSecurity.GetCustomSecurityObject() ?? new CustomSecurity();
            string name = GetFormatedSQLUserName(user, customData);

            var statement = $"ALTER ROLE [db_owner] {(grantPermissions || user.UserSecurity.IsAdministrator ? "ADD" : "DROP")} MEMBER [{EscapeForSQLStatement(name)}];";

            try
            {
                this.DataSource.ExecuteNonQuery(statement, dbTransaction);
            }
            catch (Exception ex)
            {
                var azureStatement = @"
EXEC {0} 'dbmanager', '{1}';
EXEC {0} 'loginmanager', '{1}';";

                azureStatement =
                    string.Format(azureStatement,
                                  grantPermissions || user.UserSecurity.IsAdministrator ? "sp_addrolemember" : "sp_droprolemember",
                                  name.Replace("'", "''"));

                using (var dbConnection = this.DataSource.CreateDbConnection(!customData.ContainedDatabaseUser))
                {
                    this.DataSource.OpenConnection(dbConnection);
                    try
                    {
                        this.DataSource.ExecuteNonQuery(azureStatement, dbConnection);
                    }
                    catch (Exception aex)
                    {
                        LogManager.LogDebug("Assigning db role failed: " + statement + Environment.NewLine + ex.Message + Environment.NewLine + "----" + Environment.NewLine + aex.Message, level: DebugLevel.Error);
                        failedCommands?.Add(statement);
                    }
                }

            }
        }

        /// <summary>
        /// DELETE on Connections and Attachment follows the GrantAdd rule with CanDelete. Then a
        /// user who may not edit gets UPDATE on only the three modified columns of Connections,
        /// otherwise that column right is revoked; with forceRevoke, as SetSecurity passes, it is
        /// always revoked.
        /// </summary>
        private void GrantDelete(UserEntity user, IDbTransaction dbTransaction, string userName, List<string> failedCommands, bool forceRevoke, bool grantPermissions)
        {
            bool grant = grantPermissions || user.UserSecurity.CanDelete || user.UserSecurity.IsAdministrator;
            string statement = this.GetDenyRevokeStatement(forceRevoke || grant, "DELETE", userName);
            this.ExecuteNonQueryWithFailedCommands(statement, null, dbTransaction, failedCommands);

            statement = "{0} UPDATE ON dbo.Connections (ModifiedDate, ModifiedUsername, ModifiedLoggedUserName) TO [{1}];";
            grant = !forceRevoke && !user.UserSecurity.CanEdit && !user.UserSecurity.IsAdministrator && !grantPermissions;
            statement = string.Format(statement, grant ? "GRANT" : "REVOKE", EscapeForSQLStatement(userName));
            this.ExecuteNonQueryWithFailedCommands(statement, null, dbTransaction, failedCommands);
        }

        /// <summary>
        /// UPDATE on Connections and Attachment follows the GrantAdd rule with CanEdit.
        /// </summary>
        private void GrantEdit(UserEntity user, IDbTransaction dbTransaction, string userName, List<string> failedCommands, bool forceRevoke, bool grantPermissions)
        {
            string statement = this.GetDenyRevokeStatement(forceRevoke || user.UserSecurity.CanEdit || user.UserSecurity.IsAdministrator || grantPermissions, "UPDATE", userName);
            this.ExecuteNonQueryWithFailedCommands(statement, null, dbTransaction, failedCommands);
        }

        /// <summary>
        /// Grants or revokes SELECT, INSERT, DELETE and UPDATE on the whole database; the per-table
        /// statements that follow narrow this.
        /// </summary>
        private void GrantReadWrite(IDbTransaction dbTransaction, string userName, List<string> failedCommands, bool revoke)
        {
            var statement = (revoke ? "REVOKE" : "GRANT") +
                            " SELECT, INSERT, DELETE, UPDATE TO [" + EscapeForSQLStatement(userName) + "];";
            this.ExecuteNonQueryWithFailedCommands(statement, null, dbTransaction, failedCommands);
        }

        /// <summary>
        /// Administrators and full-access users get ALTER ANY USER with grant option and lose any
        /// DENY on four security tables. Others lose ALTER ANY USER with CASCADE, are denied writes
        /// on GroupInfo, UserGroupInfo, DatabaseInfo and UserSecurity, and get UPDATE on two
        /// DatabaseInfo cache columns; forceRevoke turns each DENY and GRANT there into REVOKE.
        /// </summary>
        private void GrantSecurityTables(UserEntity user, IDbTransaction dbTransaction, string userName,
            List<string> failedCommands, bool forceRevoke, bool grantPermissions)
        {
            string statement = (grantPermissions || user.UserSecurity.IsAdministrator
                                        ? @"GRANT ALTER ANY USER TO [{0}] WITH GRANT OPTION;
REVOKE INSERT, UPDATE, DELETE ON dbo.GroupInfo TO [{0}];
REVOKE INSERT, UPDATE, DELETE ON dbo.UserGroupInfo TO [{0}];
REVOKE INSERT, UPDATE, DELETE ON dbo.DatabaseInfo TO [{0}];
REVOKE INSERT, UPDATE, DELETE ON dbo.UserSecurity TO [{0}];"
                                        : @"REVOKE ALTER ANY USER TO [{0}] CASCADE;
{1} INSERT, UPDATE, DELETE ON dbo.GroupInfo TO [{0}];
{1} INSERT, UPDATE, DELETE ON dbo.UserGroupInfo TO [{0}];
{1} INSERT, UPDATE, DELETE ON dbo.DatabaseInfo TO [{0}]
{2} UPDATE ON dbo.DatabaseInfo (ConnectionCacheID, IntelligentCacheID) TO [{0}];
{1} INSERT, UPDATE, DELETE ON dbo.UserSecurity TO [{0}];");
            // Placeholders: {0} the bracketed user name, {1} DENY or REVOKE, {2} GRANT or REVOKE.
            statement = string.Format(statement, EscapeForSQLStatement(userName), forceRevoke ? "REVOKE" : "DENY", forceRevoke ? "REVOKE" : "GRANT");
            this.ExecuteNonQueryWithFailedCommands(statement, null, dbTransaction, failedCommands);
        }

        /// <summary>
        /// Grants VIEW DATABASE STATE on Azure SQL, VIEW SERVER STATE elsewhere. Non-privileged
        /// users, or forceRevoke, first get REVOKE ... CASCADE; unless forceRevoke a GRANT follows,
        /// with grant option for administrators or full access. E.g. a plain user gets the REVOKE
        /// and then a GRANT without option.
        /// </summary>
        private void GrantViewState(UserEntity user, IDbConnection masterConnection, List<string> failedCommands, bool forceRevoke = false, bool grantPermissions = false)
        {
            string userName = GetFormatedSQLUserName(user);

            if (forceRevoke || !(user.UserSecurity.IsAdministrator || grantPermissions))
            {
                string revokeStatement = $"{"REVOKE"} VIEW {(IsSqlAzure ? "DATABASE" : "SERVER")} STATE TO [{EscapeForSQLStatement(userName)}]{" CASCADE"};";
                this.ExecuteNonQueryWithFailedCommands(revokeStatement, masterConnection, null, failedCommands);
            }

            if (forceRevoke) return;

            string statement = $"{"GRANT"} VIEW {(IsSqlAzure ? "DATABASE" : "SERVER")} STATE TO [{EscapeForSQLStatement(userName)}]{((grantPermissions || user.UserSecurity.IsAdministrator) ? " WITH GRANT OPTION" : string.Empty)};";
            this.ExecuteNonQueryWithFailedCommands(statement, masterConnection, null, failedCommands);
        }

        /// <summary>
        /// Ends every session of a login so it can be dropped; for a contained user only sessions
        /// in this data source's database are killed. Parameters must stay in the order name, then
        /// database. A null connection does nothing.
        /// </summary>
        private void KillSessionForUser(string userName, bool containedDatabaseUser, IDbConnection dbConnection)
        {
            if (dbConnection == null) return;

            string databaseFilter = containedDatabaseUser ? " AND d.name = ?" : string.Empty;

            string selectQuery = @"
SELECT s.session_id
    FROM sys.dm_exec_sessions s
INNER JOIN sys.databases d on s.database_id = d.database_id
WHERE
    s.login_name = ?
" + databaseFilter;

            var parameters = new List<IDbDataParameter> { DataSource.CreateParameter("@Name", userName), };

            if (containedDatabaseUser)
            {
                parameters.Add(DataSource.CreateParameter("@DatabaseName", this.DataSource.Database));
            }

            var listIDs = new List<short>();
            using (var reader = this.DataSource.ExecuteReader(selectQuery, dbConnection, parameters.ToArray()))
            {
                while (reader.Read())
                {
                    if (reader.IsDBNull(0)) continue;

                    // session_id is a smallint column, hence GetInt16.
                    listIDs.Add(reader.GetInt16(0));
                }
                reader.Close();
            }

            // Builds one batch of KILL statements, one per line, e.g. "KILL 51;" followed by "KILL
            // 52;".
            selectQuery = listIDs.Select(id => $"KILL {id};").Aggregate((p, n) => p + Environment.NewLine + n);

            DataSource.ExecuteNonQuery(selectQuery, dbConnection);
        }

        /// <summary>
        /// Creates a database user bound to the login of the same name, e.g. CREATE USER [bob] FOR
        /// LOGIN [bob];.
        /// </summary>
        private void LinkLoginAndUser(string userName, IDbConnection dbConnection, IDbTransaction dbTransaction = null, List<string> failedCommands = null)
        {
            var statement = $"CREATE USER [{EscapeForSQLStatement(userName)}] FOR LOGIN [{EscapeForSQLStatement(userName)}];";
            this.ExecuteNonQueryWithFailedCommands(statement, dbConnection, dbTransaction, failedCommands);
        }

        /// <summary>
        /// Reads the network transport and encryption flag of the current session and caches both.
        /// A null reader returns false and a missing row returns true, both leaving the caches
        /// unset so the next read queries again; an exception caches empty and false, so it is not
        /// retried.
        /// </summary>
        private bool LoadConnectionInformation()
        {
            try
            {
                using (var dbConnection = this.DataSource.CreateDbConnection())
                {
                    this.DataSource.OpenConnection(dbConnection);
                    using (var r = this.DataSource.ExecuteReader("select net_transport as Protocol, cast(encrypt_option as bit) as Encrypted from sys.dm_exec_connections where session_id = @@SPID;", dbConnection))
                    {
                        if (r == null) return false;

                        if (r.Read())
                        {
                            this.cachedConnectionProtocol = r.GetString(0);
                            this.cachedIsSecureConnection = !r.IsDBNull(1) && r.GetBoolean(1);
                        }

                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                this.cachedConnectionProtocol = string.Empty;
                this.cachedIsSecureConnection = false;

                LogManager.LogDebug(ex);
                return false;
            }
        }

        /// <summary>
        /// Checks for a server login by trying catalog views from newer to older server
        /// generations, since a view may be missing or refused. The first statement finding the
        /// login returns true; if any statement ran without finding it the answer is false; only
        /// when all threw are the errors logged and the first rethrown. Contained users always give
        /// true.
        /// </summary>
        private bool LoginExists(bool contained, string userName, IDbTransaction dbTransaction)
        {
            if (contained)
            {
                // Login don't exist for containted user
                return true;
            }

            var statements = new[]
                                 {
                                     /* SQL_SERVER_2008_SQL_SERVER_2012*/@"If EXISTS (SELECT * FROM sys.server_principals where type = N'S' and name = ?)
                        SELECT 1 AS Result
                    ELSE 
                        SELECT 0 AS Result",

                                     /* AZURE_SQL_VERSION_1_11_0_and_SQL_SERVER_2016*/@"If EXISTS (SELECT * FROM sys.sql_logins WHERE name = ?)
                        SELECT 1 AS Result
                    ELSE 
                        SELECT 0 AS Result",

                                     /* SQL_SERVER_2005*/@"If EXISTS (SELECT * FROM sys.syslogins WHERE name = ?)
                        SELECT 1 AS Result
                    ELSE 
                        SELECT 0 AS Result",

                                     /* SQL_SERVER_7.0_AND_2000*/@"If EXISTS (SELECT * FROM dbo.syslogins WHERE name = ?)
                        SELECT 1 AS Result
                    ELSE 
                        SELECT 0 AS Result",

                                     /* SQL_SERVER_7.0_AND_2000 Fallback*/@"If EXISTS (SELECT * FROM master.dbo.syslogins WHERE name = ?)
                        SELECT 1 AS Result
                    ELSE 
                        SELECT 0 AS Result"
                                 };

            // On Azure SQL the first statement is skipped, so sys.sql_logins is tried first there.
            if (this.IsSqlAzure)
            {
                // Skip Sql Server 2008, 2012.
                statements = statements.Skip(1).ToArray();
            }

            var exceptions = new List<Exception>();

            bool loginNotFound = false;

            foreach (var statement in statements)
            {
                try
                {
                    var parameters = new[]
                                         {
                                             this.DataSource.CreateParameter("@name", userName)
                                         };
                    var loginExists = Convert.ToBoolean(this.DataSource.ExecuteScalar(statement, dbTransaction, parameters));
                    if (loginExists)
                    {
                        return true;
                    }

                    // A statement that ran cleanly without a match makes the final answer false
                    // even if others threw.
                    loginNotFound = true;
                }
                catch (Exception ex) // In the case of databaseuser login are database limited, the query will return an error for other databases than his own
                {
                    // Login not found or other error
                    exceptions.Add(ex);
                }
            }

            if (loginNotFound)
            {
                return false;
            }

            if (exceptions.Any())
            {
                // Log all errors
                exceptions.ForEach(ex => LogManager.LogSilentError(ex, true));

                // Throw first
                throw exceptions.First();
            }

            return false;
        }

        /// <summary>
        /// Decides whether DeleteUser also drops the server login. RDMS mode, unmanaged, contained,
        /// Windows and Azure AD users never do; an explicit DeleteSQLLogin value decides next;
        /// otherwise, when the login exists, the user is asked to confirm.
        /// </summary>
        private bool MustDeleteLogin(UserEntity user)
        {
            if (this.IsRDMSMode) return false;

            var securityObject = user.UserSecurity.GetCustomSecurityObject() ?? new CustomSecurity();
            if (securityObject.DisableSqlUserManagement) return false;
            if (securityObject.ContainedDatabaseUser) return false;
            if (user.UserSecurity.ServerUserType == ServerUserType.Windows) return false;
            if (user.UserSecurity.ServerUserType == ServerUserType.AzureActiveDirectory) return false;

            if (user.UserSecurity.DeleteSQLLogin == DefaultBoolean.True) return true;
            if (user.UserSecurity.DeleteSQLLogin == DefaultBoolean.False) return false;

            using (var masterConnection = this.DataSource.CreateDbConnection(true))
            {
                this.DataSource.OpenConnection(masterConnection);
                var dbTransaction = masterConnection.BeginTransaction();
                try
                {
                    if (!this.LoginExists(securityObject.ContainedDatabaseUser, user.UserSecurity.Name, dbTransaction))
                    {
                        return false;
                    }
                }
                finally
                {
                    // The transaction only wraps a read, so it is always rolled back, also on the
                    // early return.
                    dbTransaction.Rollback();
                }
            }

            return UIManager.ShowConfirmationMessage(string.Format(MsgResources.ASqlServerLoginExistsForThisUserDoWantTodeleteSqlLoginX, user.UserSecurity.Name));
        }

        private void RelinkLoginAndUser(string userName, IDbTransaction dbTransaction, List<string> failedCommands = null)
        {
            var statement = $"ALTER USER [{EscapeForSQLStatement(userName)}] WITH LOGIN = [{EscapeForSQLStatement(userName)}];";
            this.ExecuteNonQueryWithFailedCommands(statement, null, dbTransaction, failedCommands);
        }

        /// <summary>
        /// Writes account, security, profile and database grants, then groups, and commits. After
        /// that it warns when a password was given for an existing non-Windows login, applies all
        /// permission settings, and runs SetMasterSecurity for non-contained users. Returns Added
        /// when UpsertUserAccount returns true.
        /// </summary>
        private SaveDataRowResult SaveUserInfoInDatabase(UserEntity user, bool loginExists, string password, IDbTransaction dbTransaction, Guid[] userGroupInfos, List<string> failedCommands)
        {
            var entity = this.UpsertUserAccount(user, dbTransaction) ? SaveDataRowResult.Added : SaveDataRowResult.Saved;
            this.UpsertUserSecurity(user, dbTransaction);
            this.UpsertUserProfile(user, dbTransaction);
            this.SetSecurity(user, dbTransaction, failedCommands, false, false);

            this.SaveUserInfoGroups(user, userGroupInfos, dbTransaction);

            dbTransaction.Commit();

            if (!string.IsNullOrEmpty(password) & loginExists && user.UserSecurity.ServerUserType != ServerUserType.Windows)
            {
                UIManager.ShowMessage(MsgResources.ThePasswordCantBeSetBecauseLoginAlreadyExistsButCreated);
            }

            this.ApplyPermissions(this.DataSource.GetDataSourceSettings()?.Permissions,
                                  this.GetUsersNeedingPermission(new[] { user }));

            if (user.UserSecurity.GetCustomSecurityObject().ContainedDatabaseUser) return entity;

            this.SetMasterSecurity(user, null);
            return entity;
        }

        private void SetMasterSecurity(UserEntity user, List<string> failedCommands, bool forceRevoke = false, bool grantPermissions = false)
        {
            // If the user is null, return
            if (user == null) return;

            // Azure Active Directory users are skipped
            if (user.UserSecurity.ServerUserType == ServerUserType.AzureActiveDirectory) return;

            // Windows users are skipped
            if (user.UserSecurity.ServerUserType == ServerUserType.Windows) return;

            // RDMS mode is skipped
            if (this.IsRDMSMode) return;

            // If the user name is null or empty, return
            if (string.IsNullOrEmpty(user.UserSecurity.Name)) return;

            // If we are using the built in sa account, return
            if (user.UserSecurity.Name.ToLower() == "sa" && IsSqlAzure == false) return;

            // If this is a contained database user, return
            if ((user.UserSecurity.GetCustomSecurityObject() ?? new CustomSecurity()).ContainedDatabaseUser) return;

            // Server-level rights are set on the connection opened with true. For non-AzureSql
            // types a user is ensured for the login and ALTER ANY USER set; then VIEW STATE off
            // Azure, and dbmanager/loginmanager rights on Azure or ALTER ANY LOGIN elsewhere. Each
            // is granted only for administrators or full access, and revoked otherwise or with
            // forceRevoke.
            using (var masterConnection = this.DataSource.CreateDbConnection(true))
            {
                this.DataSource.OpenConnection(masterConnection);

                // Check if the user account exists; if not, create it with LinkLoginAndUser
                string userName = GetFormatedSQLUserName(user);

                // With forceRevoke no user is created, so revoking rights never creates a
                // principal.
                if (!forceRevoke)
                {
                    if (!this.UserExists(userName, null, masterConnection) && this.DataSource.SqlServerDataSourceType != SqlServerDataSourceType.AzureSql)
                    {
                        this.LinkLoginAndUser(userName, masterConnection, null, failedCommands);
                    }
                }

                if (DataSource.SqlServerDataSourceType != SqlServerDataSourceType.AzureSql)
                {
                    this.GrantAlterAnyUser(userName, !forceRevoke && (user.UserSecurity.IsAdministrator || grantPermissions), masterConnection, failedCommands);
                }

                if (!IsSqlAzure)
                {
                    this.GrantViewState(user, masterConnection, failedCommands, forceRevoke, grantPermissions);
                }

                if (IsSqlAzure)
                {
                    this.GrantAlterDBManagerLoginManager(userName, !forceRevoke && (user.UserSecurity.IsAdministrator || grantPermissions), masterConnection, failedCommands);
                    this.AddDropMemberFromDBManagerLoginManager(userName, !forceRevoke && (user.UserSecurity.IsAdministrator || grantPermissions), masterConnection, failedCommands);
                }
                else
                {
                    this.GrantAlterAnyLogin(userName, !forceRevoke && (user.UserSecurity.IsAdministrator || grantPermissions), masterConnection, failedCommands);
                }
            }
        }

        /// <summary>
        /// Sets all repository rights inside dbTransaction in this order: connect, db_owner
        /// membership, database-wide read/write, the Connections and Attachment rules, then the
        /// security tables. Nothing happens when the database user does not exist. forceRevoke
        /// turns connect, read/write and security-table statements into revokes.
        /// </summary>
        private void SetSecurity(UserEntity user, IDbTransaction dbTransaction, List<string> failedCommands, bool forceRevoke, bool grantPermissions)
        {
            string userName = GetFormatedSQLUserName(user);
            if (!UserExists(userName, dbTransaction))
            {
                return;
            }

            GrantConnect(dbTransaction, userName, failedCommands, forceRevoke);
            GrantDBRoles(user, dbTransaction, failedCommands, grantPermissions);
            GrantReadWrite(dbTransaction, userName, failedCommands, forceRevoke);
            // These three always get forceRevoke true, so from here insert, update and delete on
            // Connections and Attachment are revoked, never denied.
            GrantAdd(user, dbTransaction, userName, failedCommands, true, grantPermissions);
            GrantEdit(user, dbTransaction, userName, failedCommands, true, grantPermissions);
            GrantDelete(user, dbTransaction, userName, failedCommands, true, grantPermissions);
            GrantSecurityTables(user, dbTransaction, userName, failedCommands, forceRevoke, grantPermissions);
        }

        /// <summary>
        /// Looks for a SQL (S), Windows (U) or external (E) user of that name in
        /// sys.database_principals; with a transaction the check runs inside it, otherwise on
        /// dbConnection.
        /// </summary>
        private bool UserExists(string userName, IDbTransaction dbTransaction, IDbConnection dbConnection = null)
        {
            var parameters = new[] { this.DataSource.CreateParameter("@UserName", userName) };

            return Convert.ToBoolean(dbTransaction != null
                ? this.DataSource.ExecuteScalar(@"
IF EXISTS (SELECT name FROM sys.database_principals WHERE type IN ('S', 'U', 'E') AND name = ?)
    SELECT 1
ELSE 
    SELECT 0;", dbTransaction, parameters)
                : this.DataSource.ExecuteScalar(@"
IF EXISTS (SELECT name FROM sys.database_principals WHERE type IN ('S', 'U', 'E') AND name = ?)
    SELECT 1
ELSE 
    SELECT 0;", dbConnection, parameters));
        }

        /// <summary>
        /// True when any database principal's SID maps through suser_sname to a login named
        /// userName; DoSaveUserInfo rebinds the user when this is false.
        /// </summary>
        private bool UserLinked(string userName, IDbTransaction dbTransaction)
        {
            var parameters = new[] { this.DataSource.CreateParameter("@LoginName", userName), };
            return Convert.ToBoolean(this.DataSource.ExecuteScalar(@"
if exists (select L.Login from (select u.name, suser_sname(u.sid) as Login from sys.database_principals as u) L where L.Login = ?)
    select 1
else 
    select 0
", dbTransaction, parameters));
        }
    }
}
