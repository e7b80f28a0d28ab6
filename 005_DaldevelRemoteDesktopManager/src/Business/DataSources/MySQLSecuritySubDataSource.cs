/*
 * Implements user security for a data source whose Parent is a MySQLConnectionDataSource. It
 * reports which security features are available, works out who the current user is and whether
 * that user has MySQL administrator rights, and creates, updates, re-passwords and deletes users.
 * A user save runs in one transaction on a fresh connection. It writes the application's user
 * tables and, unless the user's custom security turns SQL user management off, the matching MySQL
 * login and its grants. Statements run through the failed-command helpers go into a list that is
 * shown as a warning after commit. Connection protocol, TLS state and administrator status are
 * cached in fields on first use and never reset.
 */
using Daldevel.RemoteDesktopManager.Managers;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Security;
using System.Security.Cryptography;
using System.Xml.Serialization;
using Daldevel.Utils;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Properties;
using SecurityManager = Daldevel.RemoteDesktopManager.Managers.SecurityManager;

// ReSharper disable once CheckNamespace
namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    /// <summary>
    /// Every database call opens a new connection from DataSource, so each public operation is
    /// independent of the others, apart from the cached fields.
    /// </summary>
    public class MySQLSecuritySubDataSource : DatabaseSecuritySubDataSource
    {
        /// <summary>
        /// Precedence, highest first: the private-vault parent's security user, then the OS user
        /// when there is no MySQL parent, then the Windows user for integrated security, then the
        /// connection's user name.
        /// </summary>
        public override string CurrentLoggedUserName
        {
            get
            {
                // If private vault are supported and we are in a private vault use the parent security instead.
                if (DataSource.PrivateVaultMode && DataSource.PrivateVaultParentDataSource != null && DataSource.PrivateVaultParentDataSource.IsSecuritySupported)
                {
                    return DataSource.PrivateVaultParentDataSource.Security.CurrentLoggedUserName;
                }

                var mysqlDataSource = DataSource;
                if (mysqlDataSource == null)
                {
                    return Environment.UserName;
                }

                var connectionUserName = mysqlDataSource.ConnectionUserName;
                if (string.IsNullOrEmpty(connectionUserName))
                {
                    // The ConnectionString value is thrown away. Only the getter's evaluation
                    // matters here, after which ConnectionUserName is read again.
                    _ = mysqlDataSource.ConnectionString;
                    connectionUserName = mysqlDataSource.ConnectionUserName;
                }

                // This check comes after the user-name lookup, so that lookup still runs, but
                // under integrated security its result is ignored and the Windows name wins.
                if (mysqlDataSource.IntegratedSecurity)
                {
                    return SecurityManager.CurrentWindowsUserName;
                }

                return connectionUserName;
            }
        }

        public override bool IsLicensesSupported => true;

        /// <summary>
        /// The user gets up to three prompts. Cancelling any prompt returns false at once. A wrong
        /// password loops to the next prompt, and three wrong passwords in a row return false.
        /// </summary>
        internal override bool PromptOfflinePassword(SecurityInfo securityInfo)
        {
            const int MaxAttempts = 3;
            for (var i = 0; i < MaxAttempts; i++)
            {
                var result = UIService.ShowMySQLLogin(securityInfo.OfflineUser, false, DataSource.Database, true);
                if (result.Cancel)
                {
                    return false;
                }
                // The typed password is checked against the stored offline hash for the offline
                // user, not against the server.
                if (ValidateOfflinePassword(securityInfo.OfflineHash, result.Password))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// These are null until LoadConnectionInformation or IsMySqlAdministrator fills them.
        /// Nothing in this class clears them, so the values stay fixed for the object's lifetime.
        /// </summary>
        private string cachedConnectionProtocol;
        private bool? cachedIsSecureConnection;
        private bool? cachedIsSystemAdministrator;

        public override string ConnectionProtocol
        {
            get
            {
                // A null protocol means the connection has not been probed yet.
                // LoadConnectionInformation sets both this field and cachedIsSecureConnection.
                if (cachedConnectionProtocol == null)
                {
                    if (!LoadConnectionInformation())
                    {
                        // this means that connection failed
                        return String.Empty;
                    }
                }

                // After probing, this holds the Ssl_cipher value, the performance_schema
                // CONNECTION_TYPE, or an empty string when both queries failed.
                return cachedConnectionProtocol;
            }
        }

        /// <summary>
        /// This value is stored in the PasswordFormat column next to every hash that ResetPassword
        /// and SavePassword write, and it selects the hashing branch in EncryptPassword.
        /// </summary>
        public UserEntityPasswordFormat DefaultUserEntityPasswordFormat => UserEntityPasswordFormat.PBKDF2;

        public override bool IsAdministratorChangePasswordAllowed => true;

        /// <summary>
        /// Returns false when offline, when password changes are disabled globally, when there is
        /// no MySQL parent, when the connection user name is empty, or when that name is root in
        /// any letter case.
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

                var mysqlDataSource = DataSource;
                if (mysqlDataSource == null)
                {
                    return false;
                }

                return !string.IsNullOrEmpty(mysqlDataSource.ConnectionUserName) &&
                       mysqlDataSource.ConnectionUserName.ToLower() != "root";
            }
        }

        public override bool IsConnectionSecured
        {
            get
            {
                if (cachedIsSecureConnection == null)
                {
                    if (!LoadConnectionInformation())
                    {
                        // this means that connection failed
                        return false;
                    }
                }

                // If probing left the field null, GetValueOrDefault reports the connection as not
                // secured.
                return cachedIsSecureConnection.GetValueOrDefault();
            }
        }

        public override bool IsConnectionUserOverrideSupported => true;

        public override bool IsCreateDatabaseLoginSupported => true;

        public override bool IsCustomRoleSupported => true;

        public override bool IsDatabaseAdministrator => IsSystemAdministrator;

        public override bool IsGetRepositoryNameSupported => true;

        /// <summary>
        /// Offline validation needs a typed password, and integrated-security connections carry
        /// none.
        /// </summary>
        public override bool IsOfflinePasswordValidationSupported => !DataSource.IntegratedSecurity;

        public override bool IsOfflineTwoFactorSupported => true;

        public override bool IsPasswordListRoleSupported => true;
        public override bool IsPrivateVaultDatabaseSupported => true;
        public override bool IsPrivateVaultSecurityProviderSupported => true;
        public override bool IsPromptRefreshAllVaultsOnStartupSupported => true;

        public override bool IsRepositorySupported => true;

        public override bool IsRepositorySwitchSupported => IsRepositorySupported;

        public override bool IsSQLWindowsAuthenticationSupported => true;

        public override bool IsSupported => true;

        /// <summary>
        /// Only the first call actually checks CurrentLoggedUserName. After that,
        /// IsMySqlAdministrator returns the cached answer whatever name is passed.
        /// </summary>
        public override bool IsSystemAdministrator => IsMySqlAdministrator(CurrentLoggedUserName);

        public override bool IsTlsOptionSupported => true;
        
        public override bool IsTransferRepositorySupported => IsRepositorySupported;

        public override bool IsUserAccountSupported => true;

        public override bool IsUserProfileJobTitleSupported => true;

        public override bool IsUserProfilePhoneNumbersSupported => true;

        public override bool IsUserProfileSupported => true;

        public override bool IsUserRoleSupported => true;

        public override bool IsUserTemplateSupported => true;

        public override bool IsWindowsAuthenticationSupported => true;

        public override string OfflinePasswordValidationWarning => string.Format(UIResources.lblPromptForCredentialsOfflineWarningSingle, LocalizationManager.GetEnumText(SqlServerLoginMode.Mixed));

        /// <summary>
        /// The as-cast yields null when Parent is of another type. ChangePassword, ResetPassword
        /// and IsChangePasswordAllowed test for null, while other members dereference it directly.
        /// </summary>
        private MySQLConnectionDataSource DataSource => Parent as MySQLConnectionDataSource;

        /// <summary>
        /// Checks the old password against the remembered Password, or against the session's
        /// ConnectionPassword when AlwaysAskForPassword is on. It then changes the MySQL password
        /// with the private overload without forceForUser, so its SET PASSWORD fallback targets the
        /// connected account. Finally it updates the stored copies. message is never set to
        /// anything other than null.
        /// </summary>
        public override bool ChangePassword(UserEntity userEntity, SecureString oldPassword, SecureString newPassword,
            out string message)
        {
            message = null;

            var dataSource = DataSource;
            if (dataSource == null)
            {
                return false;
            }

            if (userEntity == null)
            {
                // A null userEntity means the change applies to the currently logged-in user.
                userEntity = SecurityManager.GetCurrentLoggedInUser();
            }

            var oldPass = dataSource.Password;
            if (dataSource.AlwaysAskForPassword)
            {
                oldPass = dataSource.ConnectionPassword.FromSecureString();
            }

            // This is a plain string comparison. For example, an old password of "abc" against a
            // stored "abd" returns false before any server call.
            if (oldPassword.FromSecureString() != oldPass)
            {
                return false;
            }

            // The server password is changed before anything local is saved. If that fails, the
            // remembered password and the options stay as they were.
            if (!ChangePassword(userEntity, newPassword))
            {
                return false;
            }

            // The new password is persisted only when the data source remembers it. With
            // AlwaysAskForPassword on, it lives only in ConnectionPassword for this session.
            if (!dataSource.AlwaysAskForPassword)
            {
                dataSource.Password = newPassword.FromSecureString();
            }

            OptionManager.SaveOptions(false);

            // Keeps the correct password in the login box for the next connection attempt.
            dataSource.ConnectionPassword = newPassword;
            return true;
        }

        public override bool DeleteUser(UserEntity user)
        {
            var integratedSecurity = false;
            CustomSecurity customSecurity = null;

            if (!string.IsNullOrEmpty(user.UserSecurity.CustomSecurity))
            {
                // The custom security blob decides two things: whether the login is a
                // Windows-mapped name, and whether MySQL logins are managed at all.
                customSecurity = SerializationManager.LoadObjectFromString<CustomSecurity>(user.UserSecurity.CustomSecurity, true);
                integratedSecurity = customSecurity.IntegratedSecurity;
            }

            using (var dbConnection = DataSource.CreateDbConnection())
            {
                DataSource.OpenConnection(dbConnection);
                var transaction = dbConnection.BeginTransaction();
                try
                {
                    var userId = user.UserSecurity.ID;

                    var sql = @"DELETE FROM UserGroupInfo WHERE UserInfoID = ?";
                    IDbDataParameter[] param =
                    {
                        DataSource.CreateParameter("@UserInfoID", userId)
                    };
                    DataSource.ExecuteNonQuery(sql, transaction, param);

                    // Log rows are kept and only detached from the user, so connection history
                    // survives the deletion.
                    sql = @"UPDATE ConnectionLog SET UserInfoID = null WHERE UserInfoID = ?";
                    param = new IDbDataParameter[]
                    {
                        DataSource.CreateParameter("@UserInfoID", userId)
                    };
                    DataSource.ExecuteNonQuery(sql, transaction, param);

                    userId = user.UserSecurity.ID;
                    sql = @"UPDATE Todo SET UserInfoID = @CurrentUserInfoID WHERE UserInfoID = @OldUserInfoID";
                    param = new IDbDataParameter[]
                    {
                        DataSource.CreateParameter("@CurrentUserInfoID", SecurityManager.UserInfoID),
                        DataSource.CreateParameter("@OldUserInfoID", user.UserAccount.ID)
                    };
                    DataSource.ExecuteNonQuery(sql, transaction, param);

                    sql = @"delete from UserProfile where UserID = ?";
                    param = new IDbDataParameter[]
                    {
                        DataSource.CreateParameter("@ID", userId)
                    };
                    DataSource.ExecuteNonQuery(sql, transaction, param);

                    // The script first stores the user's highest existing UserInfoHistory ID in a
                    // session variable. After the role and account deletes, it stamps modification
                    // date and names only on history rows with a higher ID, leaving older history
                    // untouched.
                    sql = @"
select @HistoryID := max(ID) from UserInfoHistory where UserInfoID = @UserID;
delete from UserRole where UserID = @UserID;
delete from UserAccount where ID = @UserID;
update UserInfoHistory
set ModifiedDate = @ModifiedDate
   ,ModifiedUsername = @ModifiedUsername
   ,ModifiedLoggedUserName = @ModifiedLoggedUserName
where ID > @HistoryID and UserInfoID = @UserID;";
                    param = new IDbDataParameter[]
                    {
                        DataSource.CreateParameter("@UserID", user.UserAccount.ID),
                        DataSource.CreateParameter("@ModifiedDate", DateTime.UtcNow),
                        DataSource.CreateParameter("@ModifiedUsername", ToDBString(SecurityManager.CurrentWindowsUserName)),
                        DataSource.CreateParameter("@ModifiedLoggedUserName", ToDBString(SecurityManager.CurrentLoggedUserName))
                    };
                    DataSource.ExecuteNonQuery(sql, transaction, param);

                    var userName = user.UserSecurity.Name;

                    // With DisableSqlUserManagement set, the MySQL login is left on the server and
                    // only application records are removed.
                    if (customSecurity == null || !customSecurity.DisableSqlUserManagement)
                    {
                        // A Windows login is looked up and dropped under the MySQL name it was
                        // created with.
                        if (UserExists(integratedSecurity ? MySQLConnectionDataSource.GetMySqlUserNameFromDomainName(userName) : userName))
                        {
                            if (integratedSecurity)
                            {
                                userName = MySQLConnectionDataSource.GetMySqlUserNameFromDomainName(userName);
                            }

                            // A failing DROP USER is logged silently and does not abort, so the
                            // application records are still deleted and committed.
                            try
                            {
                                sql = $"DROP USER `{userName.ProtectBacktick()}`";
                                DataSource.ExecuteNonQuery(sql, transaction);
                            }
                            catch (Exception ex)
                            {
                                LogManager.LogSilentError(ex, true);
                            }
                        }
                    }

                    transaction.Commit();
                }
                catch (Exception ex)
                {
                    DataSource.Rollback(transaction);
                    LogManager.LogError(ex);
                    UIManager.ShowValidationMessage(MsgResources.UnableToDeleteTheUserCrLfCrLf + ex.Message);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Standard users keep a hashed password in UserAccount, so this branch updates that row.
        /// Advanced users are MySQL logins, so their server password is changed instead. Any other
        /// ServerUserType commits an empty transaction and returns false.
        /// </summary>
        public override bool ResetPassword(UserEntity user, string newPassword)
        {
            var dataSource = DataSource;
            if (dataSource == null)
            {
                return false;
            }

            using (var dbConnection = dataSource.CreateDbConnection())
            {
                DataSource.OpenConnection(dbConnection);
                var transaction = dbConnection.BeginTransaction();
                try
                {
                    var result = false;
                    switch (user.UserSecurity.ServerUserType)
                    {
                        case ServerUserType.Standard:
                        {
                            // An empty newPassword makes EncryptPassword return null, which stores
                            // a null hash.
                            string sql = "UPDATE UserAccount SET Password = ?, PasswordFormat = ? WHERE ID = ?";
                            IDbDataParameter[] sqlParameters =
                            {
                                DataSource.CreateParameter("@Password", EncryptPassword(newPassword)),
                                DataSource.CreateParameter("@PasswordFormat", DefaultUserEntityPasswordFormat),
                                DataSource.CreateParameter("@ID", user.UserAccount.ID)
                            };

                            DataSource.ExecuteNonQuery(sql, transaction, sqlParameters);
                            result = true;
                            break;
                        }
                        case ServerUserType.Advanced:
                            // ChangePassword opens its own connection and transactions, so the
                            // outer transaction commits nothing for this case. forceForUser makes
                            // the SET PASSWORD fallback name this user instead of the connected
                            // account.
                            result = ChangePassword(user, newPassword.ToSecureString(), true);
                            break;
                    }

                    transaction.Commit();

                    return result;
                }
                catch (Exception e)
                {
                    DataSource.Rollback(transaction);

                    // Failures are only logged at debug level. The caller gets false without a
                    // message.
                    LogManager.LogDebug(e, false, true);
                    return false;
                }
            }
        }

        /// <summary>
        /// Writes within the caller's transaction, so the hash becomes visible only when that
        /// transaction commits. An empty password stores null, as EncryptPassword returns null for
        /// it.
        /// </summary>
        public void SavePassword(UserEntity user, string password, IDbTransaction dbTransaction)
        {
            string sql = "UPDATE UserAccount SET Password = ?, PasswordFormat = ? WHERE ID = ?";
            IDbDataParameter[] sqlParameters =
            {
                DataSource.CreateParameter("@Password", EncryptPassword(password)),
                DataSource.CreateParameter("@PasswordFormat", DefaultUserEntityPasswordFormat),
                DataSource.CreateParameter("@ID", user.UserAccount.ID)
            };

            DataSource.ExecuteNonQuery(sql, dbTransaction, sqlParameters);
        }

        /// <summary>
        /// Repository and serial saves can be requested on their own. For each flag that is set,
        /// the matching save runs and the flag is removed. If no flags remain, the method returns
        /// without touching the user record. For example, Repositories|Serials saves both and
        /// returns the Serials result. Repositories|Profile saves repositories, then continues with
        /// a Profile-only save.
        /// </summary>
        public override SaveDataRowResult SaveUser(UserEntity user, bool editMode, string password, SaveUserInfoCustomData customData,
            Guid[] userGroupInfos, SaveUserElement saveElement)
        {
            if (customData == null)
            {
                return SaveDataRowResult.None;
            }

            if (saveElement != SaveUserElement.All)
            {
                var result = SaveDataRowResult.None;
                if ((saveElement & SaveUserElement.Repositories) == SaveUserElement.Repositories)
                {
                    result = SaveUserRepository(user);
                    // Subtraction works as flag removal here only because the bit is known to be
                    // set.
                    saveElement -= SaveUserElement.Repositories;
                }

                if ((saveElement & SaveUserElement.Serials) == SaveUserElement.Serials)
                {
                    result = SaveUserSerials(user);
                    saveElement -= SaveUserElement.Serials;
                }

                // if the requested element was Repository we MUST NOT go down.
                if (saveElement == SaveUserElement.None)
                {
                    return result;
                }
            }

            bool? oldSetting = null;
            // A Profile-only save sets DisableSaveFailedCommands for the duration of the save. The
            // finally block restores the previous value even when the save throws.
            if (saveElement == SaveUserElement.Profile)
            {
                oldSetting = DisableSaveFailedCommands;
                DisableSaveFailedCommands = true;
            }

            try
            {
                // customData is cast with as, so any other custom-data type arrives as null and
                // DoSaveUserInfo returns None.
                return DoSaveUserInfo(user, editMode, password, customData as SaveUserInfoAdvancedCustomData, userGroupInfos);
            }
            finally
            {
                if (oldSetting.HasValue)
                {
                    DisableSaveFailedCommands = oldSetting.Value;
                }
            }
        }

        internal override string GetNameAlias(string user)
        {
            // Null or empty names come back unchanged. Any other host also leaves the name
            // unchanged.
            if (string.IsNullOrEmpty(user))
            {
                return user;
            }

            // Azure MySQL user name format = user@server_name
            if (DataSource.Host.Contains(".mysql.database.azure.com"))
            {
                return user.TrimAfter("@", true);
            }

            return user;
        }

        /// <summary>
        /// Normalises users loaded from storage. Roles are skipped. A user with no authentication
        /// type is treated as an Advanced (MySQL login) user. The assumed flag is cleared, and
        /// password changes are allowed only for non-integrated logins.
        /// </summary>
        protected override void MigrateUser(UserEntity user)
        {
            if (user == null)
            {
                return;
            }

            if (user is RoleEntity)
            {
                return;
            }

            if (user.UserSecurity.AuthenticationType == null)
            {
                user.UserSecurity.ServerUserType = ServerUserType.Advanced;
            }

            user.UserSecurity.IsServerUserTypeAssumed = false;

            user.UserAccount.IsChangePasswordAllowed =
                !user.UserSecurity.GetCustomSecurityObject().IntegratedSecurity;
        }

        /// <summary>
        /// Integrated logins are created under a MySQL name derived from the domain name and mapped
        /// to the original name through the Windows authentication plugin. Other logins get the
        /// password inline, with backticks and single quotes escaped by ProtectBacktick and
        /// ProtectSingleQuote. The failedCommands list goes to the helper so a failing statement
        /// can be recorded for the post-commit warning.
        /// </summary>
        private void AddLogin(string userName, string password, bool integratedSecurity, IDbTransaction dbTransaction, List<string> failedCommands)
        {
            string cmd;
            if (integratedSecurity)
            {
                var newUserName = MySQLConnectionDataSource.GetMySqlUserNameFromDomainName(userName);
                cmd = $"CREATE USER `{newUserName.ProtectBacktick()}` IDENTIFIED WITH authentication_windows AS `{userName.ProtectBacktick()}`;";
            }
            else
            {
                cmd = $"CREATE USER `{userName.ProtectBacktick()}` IDENTIFIED BY '{password.ProtectSingleQuote()}';";
            }

            ExecuteNonQueryWithFailedCommands(cmd, null, dbTransaction, failedCommands);
        }

        /// <summary>
        /// Custom and UseGlobalSettings change nothing. For the other options, the GRANT is tried
        /// first, and the ALTER USER runs only if the GRANT was recorded as failed. The GRANT's
        /// failure reaches failedCommands only when the ALTER fails as well. database and userName
        /// arrive already escaped by SetSecurity.
        /// </summary>
        private void ApplyTlsOption(IDbTransaction dbTransaction, string database, string userName, TlsOption tlsOption, List<string> failedCommands)
        {
            switch (tlsOption)
            {
                case TlsOption.Custom:
                    return;
                case TlsOption.X509:
                case TlsOption.SSL:
                case TlsOption.Any:
                {
                    //MySQL does not keep the option is the TLS option is set when the user is created so
                    //to set a TLS option when creating a user we should do two queries.
                    //1. Create user 
                    //2. If requireTLS property is set, do an alter user with require tls. this ensure the field TLS_OPTION will be correctly set in the database.
                    var failedCommandsUser = new List<string>();
                    // Any lets every connection in, which MySQL names NONE.
                    var require = tlsOption == TlsOption.Any ? "NONE" : tlsOption.ToString().ToUpper();
                    ExecuteWithLog(dbTransaction,
                        $"GRANT USAGE ON `{database}`.* TO `{userName}`@`%` REQUIRE {require}",
                        failedCommandsUser);

                    //skip second request of not need
                    if (failedCommandsUser.IsNullOrEmpty())
                    {
                        return;
                    }

                    var failedCommandAlter = new List<string>();
                    ExecuteWithLog(dbTransaction, $"ALTER USER `{userName}`@`%` REQUIRE {require};", failedCommandAlter);

                    if (failedCommandAlter.IsNullOrEmpty())
                        return;

                    failedCommands.AddRange(failedCommandsUser);
                    return;
                }
                case TlsOption.UseGlobalSettings:
                    return;
            }
        }

        /// <summary>
        /// Each attempt has its own transaction on one connection. Any exception from ALTER USER
        /// rolls back and falls through to SET PASSWORD. Both exceptions are logged only when the
        /// second attempt also fails. A null entity or missing MySQL parent returns false without
        /// touching the server.
        /// </summary>
        private bool ChangePassword(UserEntity userEntity, SecureString newPassword, bool forceForUser = false)
        {
            var dataSource = DataSource;
            if (dataSource == null)
            {
                return false;
            }

            if (userEntity == null)
            {
                return false;
            }

            //Connection need to be closed for the credentials to take effect.
            using (var dbConnection = dataSource.CreateDbConnection())
            {
                DataSource.OpenConnection(dbConnection);

                Exception lastException;

                //try with ALTER syntax (MySQL 5.7 and Newer)
                var transaction = dbConnection.BeginTransaction();
                try
                {
                    dataSource.ExecuteNonQuery($"ALTER USER `{userEntity.UserSecurity.Name.ProtectBacktick()}`@`%` IDENTIFIED BY '{newPassword.FromSecureString().ProtectSingleQuote()}';", transaction);
                    // FLUSH PRIVILEGES goes through ExecuteWithLog with no list, so a failure
                    // there is not added to any warning.
                    ExecuteWithLog(transaction, $"FLUSH PRIVILEGES;");
                    transaction.Commit();
                    return true;
                }
                catch (Exception e)
                {
                    DataSource.Rollback(transaction);
                    lastException = e;
                }

                //try with SET PASSWORD syntax (MySQL 5.6 and Older)
                transaction = dbConnection.BeginTransaction();
                try
                {
                    // Without forceForUser the FOR clause is left out, so the statement changes
                    // the password of the account that is connected, not necessarily userEntity.
                    var @for = $"FOR `{userEntity.UserSecurity.Name.ProtectBacktick()}`@`%`";
                    dataSource.ExecuteNonQuery($"SET PASSWORD {(forceForUser ? @for : string.Empty)} = PASSWORD('{newPassword.FromSecureString().ProtectSingleQuote()}');", transaction);
                    ExecuteWithLog(transaction, $"FLUSH PRIVILEGES;");
                    transaction.Commit();
                    return true;
                }
                catch (Exception e)
                {
                    DataSource.Rollback(transaction);
                    LogManager.LogSilentError(e, true);
                    LogManager.LogSilentError(lastException, true);
                    return false;
                }
            }
        }

        /// <summary>
        /// The duplicate login-email check runs before any connection is opened. Inside one
        /// transaction, the method may then create the MySQL login and upserts account, security,
        /// role and profile. It applies grants for server users, saves group links and, for
        /// standard users with changes, the password hash. Exceptions go to
        /// ProcessUnableToSaveUserInfo with the collected failed commands.
        /// </summary>
        private SaveDataRowResult DoSaveUserInfo(UserEntity user, bool editMode, string password, SaveUserInfoAdvancedCustomData customData, Guid[] userGroupInfos)
        {
            if (customData == null)
            {
                return SaveDataRowResult.None;
            }
            var isServerStandardUser = user.UserSecurity.ServerUserType == ServerUserType.Standard;

            if (IsLoginEmailSupported)
            {
                if (IsLoginEmailAlreadyInUsed(user.UserSecurity.ID.ToString(), user.UserSecurity.LoginEmail))
                {
                    UIManager.ShowMessage(MsgResources.UnableToSaveUserDuplicateLoginEmail);
                    return SaveDataRowResult.Failure;
                }
            }

            var failedCommands = new List<string>();

            using (var dbConnection = DataSource.CreateDbConnection())
            {
                DataSource.OpenConnection(dbConnection);
                var transaction = dbConnection.BeginTransaction();
                try
                {
                    var customSecurity = user.UserSecurity.GetCustomSecurityObject() ?? new CustomSecurity();
                    var name = user.UserSecurity.Name;
                    var isRoot = name.Equals("root", StringComparison.InvariantCultureIgnoreCase);
                    // Root and users with SQL management disabled count as existing without a
                    // query. Only other names are looked up in mysql.user, on a separate
                    // connection outside this transaction.
                    var userExists = isRoot || customSecurity.DisableSqlUserManagement || UserExists(name);
                    // A login is created only for a new, non-root, non-standard user that does not
                    // already exist on the server and whose SQL management is enabled.
                    if (!isRoot && !isServerStandardUser && !editMode && !userExists && !customSecurity.DisableSqlUserManagement)
                    {
                        // Returning here leaves the transaction uncommitted, so nothing from this
                        // save is written.
                        if (string.IsNullOrEmpty(password) && !customData.IntegratedSecurity)
                        {
                            UIManager.ShowValidationMessage(MsgResources.UnableToAddTheUserNoPasswordSpecified);
                            return SaveDataRowResult.None;
                        }

                        //add the MySQL login
                        AddLogin(name, password, customData.IntegratedSecurity, transaction, failedCommands);
                    }

                    //just in case someone has a normal login for root
                    if (isRoot)
                    {
                        user.UserSecurity.IsAdministrator = true;
                    }

                    // The flag returned here decides both the final Success or Failure result and
                    // whether a standard user's password is saved.
                    var anyChanges = UpsertUserAccount(user, transaction);

                    //Save security info
                    UpsertUserSecurity(user, transaction);

                    if (IsUserRoleSupported)
                    {
                        UpdateUserRole(user, transaction);
                    }

                    if (IsUserProfileSupported)
                    {
                        UpsertUserProfile(user, transaction);
                    }

                    // Standard users have no MySQL login of their own, so no GRANT or REVOKE is
                    // issued for them.
                    if (!isServerStandardUser && !customSecurity.DisableSqlUserManagement)
                    {
                        SetSecurity(user, customData.IntegratedSecurity, transaction, failedCommands);
                    }

                    SaveUserInfoGroups(user, userGroupInfos, transaction);

                    // For standard users the password lives only as a hash in UserAccount, written
                    // inside this transaction.
                    if (anyChanges && isServerStandardUser)
                    {
                        SavePassword(user, password, transaction);
                    }

                    transaction.Commit();

                    // The warning is shown only after a successful commit, listing statements that
                    // failed without aborting the save.
                    ShowFailedCommandsWarning(failedCommands);

                    // A password was supplied but the login already existed (including root or
                    // unmanaged users), so the server password was not set from it.
                    if (!string.IsNullOrEmpty(password) && userExists)
                    {
                        UIManager.ShowMessage(MsgResources.ThePasswordCantBeSetLoginAlreadyExistsButCreated);
                    }

                    // Even after a successful commit, Failure is reported when UpsertUserAccount
                    // saw no changes.
                    return anyChanges ? SaveDataRowResult.Success : SaveDataRowResult.Failure;
                }
                catch (Exception ex)
                {
                    return ProcessUnableToSaveUserInfo(transaction, ex, failedCommands);
                }
            }
        }

        /// <summary>
        /// With the format fixed at PBKDF2, every non-empty password is hashed by HashPassword.
        /// Null or empty input yields null.
        /// </summary>
        private string EncryptPassword(string password)
        {
            if (string.IsNullOrEmpty(password))
            {
                return null;
            }

            if (DefaultUserEntityPasswordFormat == UserEntityPasswordFormat.PBKDF2)
            {
                return UnsafeAdvancedEncryptionManager.HashPassword(password);
            }

            return null;
        }

        /// <summary>
        /// Passing null as the list means a failing statement is not added to any warning.
        /// </summary>
        private void ExecuteWithLog(IDbTransaction dbTransaction, string sql, List<string> failedCommands = null)
        {
            ExecuteNonQueryWithFailedCommands(sql, null, dbTransaction, failedCommands);
        }

        /// <summary>
        /// Exactly one of the two statements runs. For example, a non-administrator gets the REVOKE
        /// form. When revoking a privilege the user never had, the server error containing the
        /// quoted text is ignored. Other errors are logged and the statement is appended to
        /// failedCommands when a list is given.
        /// </summary>
        private void GrantOrRevoke(IDbTransaction dbTransaction, bool condition, string grant, string revoke, List<string> failedCommands)
        {
            var sql = condition ? grant : revoke;
            try
            {
                DataSource.ExecuteNonQuery(sql, dbTransaction);
            }
            catch (Exception ex)
            {
                if (ex.Message.Contains("There is no such grant defined for user"))
                {
                    // we have been revoking Super privilege, that should not be defined..
                    return;
                }

                LogManager.LogDebug(ex, false, true);
                failedCommands?.Add(sql);
            }
        }

        /// <summary>
        /// Checks Super_priv first and caches a true answer. Otherwise, an empty UserSecurity table
        /// also counts as administrator (count 0 gives true, count 3 gives false). If both queries
        /// throw, nothing is cached and the result is false, so the next call queries again.
        /// </summary>
        private bool IsMySqlAdministrator(string user)
        {
            // SystemAdministrator can be called many time hurting connection performance
            // For MySQL the the value is the same for the whole current connection, memory cache
            // is safe here.
            if (cachedIsSystemAdministrator != null) return cachedIsSystemAdministrator.Value;

            using (var dbConnection = DataSource.CreateDbConnection())
            {
                DataSource.OpenConnection(dbConnection);

                try
                {
                    IDbDataParameter[] sqlParameters =
                    {
                        DataSource.CreateParameter("@loginname", user)
                    };

                    var sql = "SELECT COUNT(*) FROM mysql.user WHERE Super_priv = 'Y' AND user = ?";

                    var count = DataSource.ExecuteScalar(sql, dbConnection, sqlParameters);
                    // A failure in the query above leaves the cache unchanged and falls through to
                    // the UserSecurity check.
                    cachedIsSystemAdministrator = count > 0;
                }
                catch (Exception e)
                {
                    LogManager.LogDebug(e, false, false);
                }

                // If we already get a valid we can return it
                if (cachedIsSystemAdministrator != null && cachedIsSystemAdministrator.Value) return cachedIsSystemAdministrator.Value;

                // If not, the UserSecurity table can be dropped so we might be the administrator
                try
                {
                    var sql = "SELECT COUNT(*) FROM UserSecurity;";

                    var count = DataSource.ExecuteScalar(sql, dbConnection);
                    // This overwrites an earlier false from the Super_priv check with the
                    // table-based result.
                    cachedIsSystemAdministrator = count == 0;
                }
                catch (Exception e)
                {
                    LogManager.LogDebug(e, false, false);
                }

                return cachedIsSystemAdministrator.GetValueOrDefault();
            }
        }

        /// <summary>
        /// Tries two probes, each on its own connection. The first row of SHOW STATUS for
        /// Ssl_cipher wins: a non-empty cipher name means secured, and the method returns at once.
        /// If that query has no rows or throws, the thread's CONNECTION_TYPE is read, and only
        /// "SSL/TLS" in any letter case counts as secured. If both fail, the result is an empty
        /// protocol and not secured.
        /// </summary>
        private bool LoadConnectionInformation()
        {
            try
            {
                using (var dbConnection = DataSource.CreateDbConnection())
                {
                    DataSource.OpenConnection(dbConnection);

                    using (var reader = DataSource.ExecuteReader("SHOW STATUS LIKE 'Ssl_cipher'", dbConnection))
                    {
                        while (reader.Read())
                        {
                            cachedConnectionProtocol = reader.ReadString(1);
                            // An empty cipher value still returns here, caching an empty protocol
                            // and an unsecured connection without trying the second probe.
                            cachedIsSecureConnection = !string.IsNullOrEmpty(cachedConnectionProtocol);

                            return true;
                        }
                    }
                }
            }
            catch
            {
                // this just means that we are using an old version of MySQL such as 5.5 which had no SSL support
                cachedConnectionProtocol = string.Empty;
                cachedIsSecureConnection = false;
            }

            try
            {
                using (var dbConnection = DataSource.CreateDbConnection())
                {
                    DataSource.OpenConnection(dbConnection);

                    // CONNECTION_ID() ties the performance_schema row to this specific connection.
                    cachedConnectionProtocol = DataSource.ExecuteScalar<string>("select CONNECTION_TYPE from performance_schema.threads where processlist_id = CONNECTION_ID();", dbConnection);
                    cachedIsSecureConnection = string.Compare(cachedConnectionProtocol, "SSL/TLS", StringComparison.InvariantCultureIgnoreCase) == 0;
                }
            }
            catch
            {
                cachedConnectionProtocol = string.Empty;
                cachedIsSecureConnection = false;
            }


            return true;
        }

        /// <summary>
        /// Administrators get three grants with GRANT OPTION: read access to mysql.user, all
        /// privileges on the vault database, and CREATE USER. Non-administrators have those three
        /// revoked and then receive plain DML and EXECUTE on the database. TLS requirements and
        /// FLUSH PRIVILEGES follow. Every statement targets the user at host '%'.
        /// </summary>
        private void SetSecurity(UserEntity user, bool integratedSecurity, IDbTransaction dbTransaction, List<string> failedCommands)
        {
            var userName = user.UserSecurity.Name;
            var database = DataSource.Database;

            if (integratedSecurity)
            {
                userName = MySQLConnectionDataSource.GetMySqlUserNameFromDomainName(userName);
            }

            // Names are escaped once here, and ApplyTlsOption relies on receiving these escaped
            // values.
            userName = userName.ProtectBacktick();
            database = database.ProtectBacktick();

            GrantOrRevoke(dbTransaction, user.UserSecurity.IsAdministrator, $"GRANT SELECT ON `mysql`.`user` TO `{userName}`@`%` WITH GRANT OPTION;", $"REVOKE SELECT ON `mysql`.`user` FROM `{userName}`@`%`;", failedCommands);
            GrantOrRevoke(dbTransaction, user.UserSecurity.IsAdministrator, $"GRANT ALL PRIVILEGES ON `{database}`.* TO `{userName}`@`%` WITH GRANT OPTION;", $"REVOKE ALL PRIVILEGES ON `{database}`.* FROM `{userName}`@`%`;", failedCommands);
            GrantOrRevoke(dbTransaction, user.UserSecurity.IsAdministrator, $"GRANT CREATE USER ON *.* TO `{userName}`@`%` WITH GRANT OPTION;", $"REVOKE CREATE USER ON *.* FROM `{userName}`@`%`;", failedCommands);

            if (!user.UserSecurity.IsAdministrator)
            {
                ExecuteWithLog(dbTransaction, $"GRANT SELECT, INSERT, DELETE, UPDATE ON `{database}`.* TO `{userName}`@`%`;", failedCommands);
                ExecuteWithLog(dbTransaction, $"GRANT EXECUTE ON `{database}`.* TO `{userName}`@`%`;", failedCommands);
            }

            //Apply TLs options
            var customSecurity = user.UserSecurity.GetCustomSecurityObject();
            // A null custom-security object skips TLS handling entirely, leaving the user's
            // current requirement as it is.
            if (customSecurity != null)
            {
                ApplyTlsOption(dbTransaction, database, userName, customSecurity.TlsOption, failedCommands);
            }

            ExecuteWithLog(dbTransaction, "FLUSH PRIVILEGES", failedCommands);
        }

        /// <summary>
        /// Matches on user name across every host entry. The check runs without a transaction, so
        /// it cannot see logins created earlier in a still-open transaction. A non-null scalar
        /// means at least one row matched.
        /// </summary>
        private bool UserExists(string userName)
        {
            var query = "select 1 from mysql.user where user = ?";

            IDbDataParameter[] param =
            {
                DataSource.CreateParameter("@UserName", userName)
            };

            return DataSource.ExecuteScalar<object>(query, param) != null;
        }
    }
}
