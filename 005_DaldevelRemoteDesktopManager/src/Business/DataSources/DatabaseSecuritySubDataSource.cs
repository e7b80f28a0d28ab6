/*
 * Reads and writes the security records of a database-backed data source: users, roles, user
 * groups, repositories, personal connections and user settings. Nearly every operation builds SQL
 * with the parent's table prefix formatted into it and runs it through the parent
 * DatabaseConnectionDataSource. Write operations open their own connection and transaction, run an
 * existence check followed by an insert or an update, then commit. On any exception they roll
 * back, log, show a message and return false or SaveDataRowResult.Cancel. Optional columns are
 * appended to statements only when the matching capability flag is set. The logged-in user is
 * loaded once and kept in cachedUserEntity until the cache is reset.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Data;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    /// <summary>
    /// Expects Parent to be a DatabaseConnectionDataSource. The DataSource property casts with as,
    /// and most methods use it without a null check, so any other parent type makes them throw
    /// rather than return a failure value.
    /// </summary>
    public class DatabaseSecuritySubDataSource : SecuritySubDataSource
    {
        /// <summary>
        /// These capability answers are constants for this data source type and do not depend on
        /// what the database contains: content encryption is reported as supported, and a user
        /// email is not required.
        /// </summary>
        public override bool IsContentEncryptionSupported { get { return true; } }

        public override bool IsUserEmailRequired { get { return false; } }

        /// <summary>
        /// Holds the user that GetUser last loaded, so repeated calls for the same login skip the
        /// database. SetCachedUserOverrides changes it in place. ResetUserCache clears it, and
        /// UpdateUserSettings calls ResetUserCache after each successful save.
        /// </summary>
        private UserEntity cachedUserEntity;

        /// <summary>
        /// Resolves to null when Parent is not a DatabaseConnectionDataSource.
        /// ChangeSecurityProvider and GetUserCount check for that case; the other members do not.
        /// </summary>
        private DatabaseConnectionDataSource DataSource => Parent as DatabaseConnectionDataSource;

        /// <summary>
        /// Accepts null and swallows any exception from Rollback. A failing rollback, for example
        /// on an already broken connection, therefore cannot hide the original error that the
        /// caller is about to log and show.
        /// </summary>
        public static void Rollback(IDbTransaction dbTransaction)
        {
            if (dbTransaction == null) return;

            try
            {
                dbTransaction.Rollback();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Re-saves every repository's connections under the new security provider inside one
        /// transaction, then stores the provider name and its configuration in the data source
        /// settings. Returns false without changing anything when the parent has the wrong type,
        /// the configuration result is null or no connection can be created. Any exception during
        /// the work rolls everything back, shows the error text and returns false.
        /// </summary>
        public override bool ChangeSecurityProvider(ISecurityProvider securityProvider, SecurityProviderConfigurationResult configurationResult)
        {
            var dataSource = Parent as DatabaseConnectionDataSource;
            if (dataSource == null || configurationResult == null) return false;
            using (var dbConnection = dataSource.CreateDbConnection())
            {
                if (dbConnection == null) return false;

                // Passing true includes the default repository. The global repository ID is added
                // on top of that, so its entries are re-saved as well.
                var repositories = dataSource.Security.GetRepositories(true).Select(r => r.ID).ToList();
                repositories.Add(BusinessManager.RepositoryService.GlobalRepositoryID);

                DataSource.OpenConnection(dbConnection);
                using (var dbTransaction = dbConnection.BeginTransaction())
                {
                    try
                    {
                        // The provider is initialized before any entry is saved, because
                        // SaveConnections below is handed this provider for each repository.
                        securityProvider.Initialize(Parent, configurationResult);

                        // The current repository ID is remembered here because the loop switches
                        // dataSource.RepositoryID to each repository in turn, presumably for
                        // SaveConnections to use. It is put back once the loop ends.
                        var repositoryId = dataSource.RepositoryID;

                        foreach (var repository in repositories)
                        {
                            // The entries are read with the old repository ID still in effect, and
                            // only then is RepositoryID switched. For example, with repositories
                            // A, B and the global repository, the loop reads and saves A, then B,
                            // then the global one, all inside the same transaction.
                            var connections = dataSource.GetAllRepositoryEntries(repository, dbTransaction);
                            dataSource.RepositoryID = repository.ToString();
                            dataSource.SaveConnections(connections, dbTransaction, securityProvider, repository);
                        }

                        dataSource.RepositoryID = repositoryId;

                        // When no settings row exists yet, a fresh DataSourceSettings is created,
                        // so the provider name and configuration are still persisted.
                        var settings = dataSource.GetDataSourceSettings(dbTransaction);
                        if (settings == null)
                        {
                            settings = new DataSourceSettings();
                        }

                        settings.SecurityProviderName = securityProvider.Name;
                        settings.SecurityProviderSettings = configurationResult.Configuration;

                        dataSource.SaveDataSourceSettings(settings, dbTransaction);
                        // The engine's provider is assigned before the commit, and
                        // EngineCurrencyManager is told only after the commit succeeds.
                        dataSource.Engine.SecurityProvider = securityProvider;

                        dbTransaction.Commit();
                        EngineCurrencyManager.SetSecurityProvider(dataSource.Engine, securityProvider);

                        return true;
                    }
                    catch (Exception ex)
                    {
                        DataSource.Rollback(dbTransaction);
                        UIManager.ShowErrorMessage(ex.ToString());
                        return false;
                    }
                }
            }
        }

        /// <summary>
        /// Creates the user account, security and profile rows for the current login in one
        /// transaction. This gives users without a stored record a UserInfo row to attach personal
        /// connections and settings to. The new user is an administrator when the login is a system
        /// administrator or a database administrator. Returns true on commit. On failure it rolls
        /// back, logs, shows the error and returns false.
        /// </summary>
        public override bool CreateInternalUserInfo()
        {
            using (var dbConnection = DataSource.CreateDbConnection())
            {
                DataSource.OpenConnection(dbConnection);
                using (var dbTransaction = dbConnection.BeginTransaction())
                {
                    try
                    {
                        var user = UserEntity.Create();

                        user.UserSecurity.Name = CurrentLoggedUserName;
                        user.UserSecurity.IsAdministrator = IsSystemAdministrator || IsDatabaseAdministrator;
                        // The account row is inserted first, then the security row, then the
                        // profile row. All three share the transaction, so a failure in any of
                        // them leaves none behind.
                        InsertUserAccount(user, dbTransaction);
                        InsertUserSecurity(user, dbTransaction);
                        InsertUserProfile(user, dbTransaction);

                        dbTransaction.Commit();
                        return true;
                    }
                    catch (Exception ex)
                    {
                        Rollback(dbTransaction);
                        Parent.LogError(ex);
                        UIManager.ShowValidationMessage(MsgResources.UnableToSaveUser + "\r\n\r\n" + ex.Message);
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Inserts the UserAccount row. The UserMustChangePasswordAtNextLogon column is written
        /// only when the schema supports it, so each branch has its own column list with matching
        /// parameters. Values are listed in the same order as the ? placeholders. CreationDate and
        /// ModifiedDate both take the current UTC time, and the creator and modifier fields both
        /// take the current Windows and logged-in user names.
        /// </summary>
        protected virtual void InsertUserAccount(UserEntity user, IDbTransaction dbTransaction)
        {
            string sql;
            IDbDataParameter[] parameters;
            if (IsUserMustChangePasswordAtNextLogonSupported)
            {
                sql = @"INSERT INTO {0}UserAccount (ID, FullName, IsTemplate, Email, Data, CreationDate, CreatedByUserName, CreatedByLoggedUserName, ModifiedDate, ModifiedUserName, ModifiedLoggedUserName, UserMustChangePasswordAtNextLogon) VALUES (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?);";
                parameters = new[]
                {
                    DataSource.CreateParameter("@ID", DataSource.GetGuidValue(user.UserAccount.ID)),
                    DataSource.CreateParameter("@FullName", GetFullName(user)),
                    DataSource.CreateParameter("@IsTemplate", user.UserAccount.IsTemplate),
                    DataSource.CreateParameter("@Email", user.UserAccount.Email),
                    DataSource.CreateParameter("@Data", user.GetMetaData().ToXml()),
                    DataSource.CreateParameter("@CreationDate", DateTime.UtcNow),
                    DataSource.CreateParameter("@CreatedByUserName", ToDBString(CurrentWindowsUserName)),
                    DataSource.CreateParameter("@CreatedByLoggedUserName", ToDBString(CurrentLoggedUserName)),
                    DataSource.CreateParameter("@ModifiedDate", DateTime.UtcNow),
                    DataSource.CreateParameter("@ModifiedUsername", ToDBString(CurrentWindowsUserName)),
                    DataSource.CreateParameter("@ModifiedLoggedUserName", ToDBString(CurrentLoggedUserName)),
                    DataSource.CreateParameter("@UserMustChangePasswordAtNextLogon", user.UserAccount.UserMustChangePasswordAtNextLogon)
                };
            }
            else
            {
                sql = @"INSERT INTO {0}UserAccount (ID, FullName, IsTemplate, Email, Data, CreationDate, CreatedByUserName, CreatedByLoggedUserName, ModifiedDate, ModifiedUserName, ModifiedLoggedUserName) VALUES (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?);";
                parameters = new[]
                {
                    DataSource.CreateParameter("@ID", DataSource.GetGuidValue(user.UserAccount.ID)),
                    DataSource.CreateParameter("@FullName", GetFullName(user)),
                    DataSource.CreateParameter("@IsTemplate", user.UserAccount.IsTemplate),
                    DataSource.CreateParameter("@Email", user.UserAccount.Email),
                    DataSource.CreateParameter("@Data", user.GetMetaData().ToXml()),
                    DataSource.CreateParameter("@CreationDate", DateTime.UtcNow),
                    DataSource.CreateParameter("@CreatedByUserName", ToDBString(CurrentWindowsUserName)),
                    DataSource.CreateParameter("@CreatedByLoggedUserName", ToDBString(CurrentLoggedUserName)),
                    DataSource.CreateParameter("@ModifiedDate", DateTime.UtcNow),
                    DataSource.CreateParameter("@ModifiedUsername", ToDBString(CurrentWindowsUserName)),
                    DataSource.CreateParameter("@ModifiedLoggedUserName", ToDBString(CurrentLoggedUserName))
                };
            }

            // Insert UserAccount
            DataSource.ExecuteNonQuery(string.Format(sql, DataSource.SQLTablePrefix), dbTransaction, parameters);
        }

        /// <summary>
        /// Inserts the UserSecurity row. It starts from 22 fixed columns and adds LoginEmail,
        /// Repositories, Assigned and UserLicenceTypeMode only when each is supported. Placeholder
        /// {1} receives the extra column names and {2} the matching extra ? markers. For example,
        /// with only login email and repositories supported, {1} becomes ", LoginEmail,
        /// Repositories" and {2} becomes ", ?, ?", and two parameters are appended in that same
        /// order.
        /// </summary>
        protected virtual void InsertUserSecurity(UserEntity user, IDbTransaction dbTransaction)
        {
            var sql = @"INSERT INTO {0}UserSecurity (ID, Name, UserType, IsAdministrator, IsEnabled, CanAdd, CanDelete, CanEdit, CustomSecurity, CreationDate, CreatedByUserName, CreatedByLoggedUserName, ModifiedDate, ModifiedUserName, ModifiedLoggedUserName, AuthenticationType, HasAccessRDM, HasAccessPVM, HasAccessWeb, HasAccessWebLogin, HasAccessLauncher, UPN{1}) VALUES (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?{2});";

            // ServerUserType is boxed to object here and written into the AuthenticationType
            // column.
            object authenticationType = user.UserSecurity.ServerUserType;

            var parameters = new List<IDbDataParameter>
            {
                DataSource.CreateParameter("@ID", DataSource.GetGuidValue(user.UserSecurity.ID)),
                DataSource.CreateParameter("@Name", user.UserSecurity.Name),
                DataSource.CreateParameter("@UserType", user.UserSecurity.UserType),
                DataSource.CreateParameter("@IsAdministrator", user.UserSecurity.IsAdministrator),
                DataSource.CreateParameter("@IsEnabled", user.UserSecurity.IsEnabled),
                DataSource.CreateParameter("@CanAdd", user.UserSecurity.CanAdd),
                DataSource.CreateParameter("@CanDelete", user.UserSecurity.CanDelete),
                DataSource.CreateParameter("@CanEdit", user.UserSecurity.CanEdit),
                DataSource.CreateParameter("@CustomSecurity", user.UserSecurity.GetProtectCustomSecurity()),
                DataSource.CreateParameter("@CreationDate", DateTime.UtcNow),
                DataSource.CreateParameter("@CreatedByUserName", ToDBString(CurrentWindowsUserName)),
                DataSource.CreateParameter("@CreatedByLoggedUserName", ToDBString(CurrentLoggedUserName)),
                DataSource.CreateParameter("@ModifiedDate", DateTime.UtcNow),
                DataSource.CreateParameter("@ModifiedUsername", ToDBString(CurrentWindowsUserName)),
                DataSource.CreateParameter("@ModifiedLoggedUserName", ToDBString(CurrentLoggedUserName)),
                DataSource.CreateParameter("@AuthenticationType", authenticationType),
                DataSource.CreateParameter("@HasAccessRDM", user.UserSecurity.HasAccessRDM),
                DataSource.CreateParameter("@HasAccessPVM", user.UserSecurity.HasAccessRDM),
                DataSource.CreateParameter("@HasAccessWeb", user.UserSecurity.HasAccessWeb),
                DataSource.CreateParameter("@HasAccessWebLogin", user.UserSecurity.HasAccessWebLogin),
                DataSource.CreateParameter("@HasAccessLauncher", user.UserSecurity.HasAccessLauncher),
                DataSource.CreateParameter("@UPN", user.UserSecurity.UPN.Length == 0 ? null : user.UserSecurity.UPN)
            };

            var additionalFields = string.Empty;
            var additionalParameterFields = string.Empty;

            if (IsLoginEmailSupported)
            {
                // The login email is trimmed before it is stored. A null, empty or all-blank value
                // is written as DBNull, so users without a login email all get NULL in that
                // column.
                string trimmedEmail = string.Empty;
                if (string.IsNullOrEmpty(user.UserSecurity.LoginEmail) == false)
                    trimmedEmail = user.UserSecurity.LoginEmail.Trim();

                additionalFields += ", LoginEmail";
                additionalParameterFields += ", ?";
                parameters.Add(DataSource.CreateParameter("@LoginEmail", string.IsNullOrEmpty(trimmedEmail) ? DBNull.Value : trimmedEmail));
            }

            if (IsRepositorySupported)
            {
                additionalFields += ", Repositories";
                additionalParameterFields += ", ?";
                parameters.Add(DataSource.CreateParameter("@Repositories", user.UserSecurity.Repositories));
            }

            if (IsLicensesSupported)
            {
                additionalFields += ", Assigned";
                additionalParameterFields += ", ?";
                parameters.Add(DataSource.CreateParameter("@Assigned", user.UserSecurity.Assigned));
            }

            if (IsUserLicenceTypeModeSupported)
            {
                additionalFields += ", UserLicenceTypeMode";
                additionalParameterFields += ", ?";
                parameters.Add(DataSource.CreateParameter("@UserLicencetypeMode", user.UserSecurity.UserLicenceType));
            }

            // Insert UserSecurity
            sql = string.Format(sql, DataSource.SQLTablePrefix, additionalFields, additionalParameterFields);
            DataSource.ExecuteNonQuery(sql, dbTransaction, parameters.ToArray());
        }

        /// <summary>
        /// Inserts the UserProfile row. Its Name column is copied from the security name. Text
        /// values pass through ToDBString with a per-column length: 100 for names, company,
        /// address, country name and gravatar email; 50 for phone, fax and state; 5 for country
        /// code; 15 for culture. The phone-number and job-title column pairs are appended only when
        /// supported, using the same {1}/{2} scheme as InsertUserSecurity.
        /// </summary>
        protected virtual void InsertUserProfile(UserEntity user, IDbTransaction dbTransaction)
        {
            var sql = @"INSERT INTO {0}UserProfile (ID, UserID, Name, FirstName, LastName, CompanyName, Phone, Fax, State, Address, CountryCode, CountryName, GravatarEmail, CreationDate, Culture{1}) VALUES (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?{2});";
            var parameters = new List<IDbDataParameter>
            {
                DataSource.CreateParameter("@ID", DataSource.GetGuidValue(user.UserProfile.ID)),
                DataSource.CreateParameter("@UserID", DataSource.GetGuidValue(user.UserProfile.UserID)),
                DataSource.CreateParameter("@Name", ToDBString(user.UserSecurity.Name, 100)),
                DataSource.CreateParameter("@FirstName", ToDBString(user.UserProfile.FirstName, 100)),
                DataSource.CreateParameter("@LastName", ToDBString(user.UserProfile.LastName, 100)),
                DataSource.CreateParameter("@CompanyName", ToDBString(user.UserProfile.CompanyName, 100)),
                DataSource.CreateParameter("@Phone", ToDBString(user.UserProfile.Phone, 50)),
                DataSource.CreateParameter("@Fax", ToDBString(user.UserProfile.Fax, 50)),
                DataSource.CreateParameter("@State", ToDBString(user.UserProfile.State, 50)),
                DataSource.CreateParameter("@Address", ToDBString(user.UserProfile.Address, 100)),
                DataSource.CreateParameter("@CountryCode", ToDBString(user.UserProfile.CountryCode, 5)),
                DataSource.CreateParameter("@CountryName", ToDBString(user.UserProfile.CountryName, 100)),
                DataSource.CreateParameter("@GravatarEmail", ToDBString(user.UserProfile.GravatarEmail, 100)),
                DataSource.CreateParameter("@CreationDate", DateTime.UtcNow),
                DataSource.CreateParameter("@Culture", ToDBString(user.UserProfile.Culture, 15))
            };

            // Both optional blocks may run. The first assigns and the second appends, so with both
            // supported the extra columns become ", Workphone, CellPhone, JobTitle, Department"
            // with four ? markers.
            string additionalFields = string.Empty, additionalParameterFields = string.Empty;
            if (IsUserProfilePhoneNumbersSupported)
            {
                additionalFields = ", Workphone, CellPhone";
                additionalParameterFields = ", ?, ?";

                parameters.Add(DataSource.CreateParameter("@Workphone", ToDBString(user.UserProfile.Workphone, 50)));
                parameters.Add(DataSource.CreateParameter("@CellPhone", ToDBString(user.UserProfile.CellPhone, 50)));
            }

            if (IsUserProfileJobTitleSupported)
            {
                additionalFields += ", JobTitle, Department";
                additionalParameterFields += ", ?, ?";

                parameters.Add(DataSource.CreateParameter("@JobTitle", ToDBString(user.UserProfile.JobTitle, 200)));
                parameters.Add(DataSource.CreateParameter("@Department", ToDBString(user.UserProfile.Department, 200)));
            }

            // Insert UserProfile
            sql = string.Format(sql, DataSource.SQLTablePrefix, additionalFields, additionalParameterFields);
            DataSource.ExecuteNonQuery(sql, dbTransaction, parameters.ToArray());
        }

        /// <summary>
        /// Deletes a user group in one transaction. Connections that point to the group are first
        /// set to have no security group, then user memberships are removed, and finally the group
        /// itself is deleted. Returns true on commit. On failure it rolls back, logs and shows the
        /// delete-failure message with the exception text, then returns false.
        /// </summary>
        public override bool DeleteGroupInfo(Guid groupInfoId)
        {
            using (var dbConnection = DataSource.CreateDbConnection())
            {
                DataSource.OpenConnection(dbConnection);
                using (var dbTransaction = dbConnection.BeginTransaction())
                {
                    try
                    {
                        var sql = "update {0}Connections set SecurityGroup = null where SecurityGroup = ?";
                        var parameters = new[] { DataSource.CreateParameter("@GroupInfoID", DataSource.GetGuidValue(groupInfoId)) };
                        DataSource.ExecuteNonQuery(string.Format(sql, DataSource.SQLTablePrefix), dbTransaction, parameters);

                        sql = "delete from {0}UserGroupInfo where GroupInfoID = ?";
                        parameters = new[] { DataSource.CreateParameter("@GroupInfoID", DataSource.GetGuidValue(groupInfoId)) };
                        DataSource.ExecuteNonQuery(string.Format(sql, DataSource.SQLTablePrefix), dbTransaction, parameters);

                        // This is a single batch. It stores the highest GroupInfoHistory ID for
                        // the group in a variable, declared with the dialect keyword placed at
                        // {1}, and then deletes the group. Any history rows for the group with a
                        // higher ID, meaning rows that appear during the delete, are stamped with
                        // the modification date and the current user names. The three copies of
                        // the group ID fill the three ? markers in that order.
                        sql = "{1} @HistoryID int;\r\nselect @HistoryID = max(ID) from {0}GroupInfoHistory where GroupInfoID = ?;\r\ndelete from {0}GroupInfo where ID = ?;\r\nupdate {0}GroupInfoHistory set ModifiedDate = ?, ModifiedUsername = ?, ModifiedLoggedUserName = ? where ID > @HistoryID and GroupInfoID = ?;";
                        parameters = new[]
                                {
                                    DataSource.CreateParameter("@GroupInfoID", DataSource.GetGuidValue(groupInfoId)),
                                    DataSource.CreateParameter("@GroupInfoID2", DataSource.GetGuidValue(groupInfoId)),
                                    DataSource.CreateParameter("@ModifiedDate", DateTime.UtcNow),
                                    DataSource.CreateParameter("@ModifiedUsername", ToDBString(SecurityManager.CurrentWindowsUserName)),
                                    DataSource.CreateParameter("@ModifiedLoggedUserName", ToDBString(SecurityManager.CurrentLoggedUserName)),
                                    DataSource.CreateParameter("@GroupInfoID3", DataSource.GetGuidValue(groupInfoId))
                                };
                        DataSource.ExecuteNonQuery(string.Format(sql, DataSource.SQLTablePrefix, DataSource.SQLVariableDeclare), dbTransaction, parameters);

                        dbTransaction.Commit();

                        return true;
                    }
                    catch (Exception ex)
                    {
                        DataSource.Rollback(dbTransaction);
                        Parent.LogError(ex);
                        UIManager.ShowValidationMessage(string.Format(MsgResources.UnableToDeleteTheUserX, ex.Message));
                    }
                }
            }

            return false;
        }

        public override bool DeleteRepository(Guid repositoryId, Guid? newRepositoryID)
        {
            using (var dbConnection = DataSource.CreateDbConnection())
            {
                DataSource.OpenConnection(dbConnection);
                using (var dbTransaction = dbConnection.BeginTransaction())
                {
                    try
                    {
                        // A target ID that is not found in the Repository table is treated as
                        // null, so the method falls through to the delete branch instead of moving
                        // entries to a missing repository. This lookup is passed no transaction.
                        if (newRepositoryID != null)
                        {
                            var parameters = new IDbDataParameter[] { DataSource.CreateParameter("@newRepositoryID", DataSource.GetGuidValue(newRepositoryID)) };
                            const string sql = "select 1 from {0}Repository where ID = @newRepositoryID";

                            if (DataSource.ExecuteScalar<object>(String.Format(sql, DataSource.SQLTablePrefix), parameters) == null)
                            {
                                newRepositoryID = null;
                            }
                        }

                        string deleteSql;
                        if (newRepositoryID != null)
                        {
                            // Move mode: entries of connection type 92 in the old repository are
                            // deleted rather than moved. All other entries, their ConnectionState
                            // rows and the ConnectionHistory rows of type 'D' are reassigned to
                            // the new repository ID.
                            deleteSql = @"
delete from {0}Connections where RepositoryID = @RepositoryID and ConnectionType = 92;

update {0}Connections
set RepositoryID = @NewRepositoryID,
    ModifiedDate = @ModifiedDate,
    ModifiedUsername = @ModifiedUsername,
    ModifiedLoggedUserName = @ModifiedLoggedUserName
where RepositoryID = @RepositoryID;

update {0}ConnectionState
set RepositoryID = @NewRepositoryID
where RepositoryID = @RepositoryID;

update {0}ConnectionHistory
set RepositoryID = @NewRepositoryID
where HistoryType = 'D' and RepositoryID = @RepositoryID;";
                        }
                        else
                        {
                            deleteSql = @"
update {0}Connections
set ModifiedDate = @ModifiedDate,
    ModifiedUsername = @ModifiedUsername,
    ModifiedLoggedUserName = @ModifiedLoggedUserName
where RepositoryID = @RepositoryID;

delete t 
from {0}Todo t
    inner join {0}Connections c on c.ID = t.ConnectionID
where c.RepositoryID = @RepositoryID;

delete a 
from {0}Attachment a
    inner join {0}Connections c on c.ID = a.ConnectionID
where c.RepositoryID = @RepositoryID;

delete from {0}ConnectionState where RepositoryID = @RepositoryID;

delete from {0}Connections where RepositoryID = @RepositoryID;
";
                        }

                        deleteSql += @"

update {0}Repository
set ModifiedDate = @ModifiedDate,
    ModifiedUsername = @ModifiedUsername,
    ModifiedLoggedUserName = @ModifiedLoggedUserName
where ID = @RepositoryID;

delete from {0}Repository where ID = @RepositoryID;";
                        // These parameters are named and used as @ names in the batch.
                        // @newRepositoryID is always supplied, even as null in delete mode, where
                        // the SQL does not reference it.
                        IDbDataParameter[] deleteParameters =
                        {
                            DataSource.CreateParameter("@RepositoryID", DataSource.GetGuidValue(repositoryId)),
                            DataSource.CreateParameter("@newRepositoryID", DataSource.GetGuidValue(newRepositoryID)),
                            DataSource.CreateParameter("@ModifiedDate", DateTime.UtcNow),
                            DataSource.CreateParameter("@ModifiedUsername", ToDBString(SecurityManager.CurrentWindowsUserName)),
                            DataSource.CreateParameter("@ModifiedLoggedUserName", ToDBString(SecurityManager.CurrentLoggedUserName))
                        };
                        DataSource.ExecuteNonQuery(string.Format(deleteSql, DataSource.SQLTablePrefix), dbTransaction, deleteParameters);

                        dbTransaction.Commit();

                        return true;
                    }
                    catch (Exception ex)
                    {
                        DataSource.Rollback(dbTransaction);
                        Parent.LogError(ex);
                        UIManager.ShowValidationMessage(MsgResources.UnableToDeleteTheRoleCrLfCrLf + ex.Message);
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Deletes a role: its group memberships, every UserRole row that grants it, and its
        /// UserAccount row. History rows for the role that appear after the captured maximum
        /// history ID get the modifier details, following the same batch pattern as
        /// DeleteGroupInfo. Returns true on commit and false after a rollback and message.
        /// </summary>
        public override bool DeleteRole(RoleEntity role)
        {
            using (var dbConnection = DataSource.CreateDbConnection())
            {
                DataSource.OpenConnection(dbConnection);
                using (var dbTransaction = dbConnection.BeginTransaction())
                {
                    try
                    {
                        //UserGroupInfo
                        var sql = $"delete from {DataSource.SQLTablePrefix}UserGroupInfo where UserInfoID = ?";
                        var parameters = new[] { DataSource.CreateParameter("@UserInfoID", DataSource.GetGuidValue(role.UserAccount.ID)) };
                        DataSource.ExecuteNonQuery(sql, dbTransaction, parameters);

                        sql = "{1} @HistoryID int;\r\nselect @HistoryID = max(ID) from {0}UserInfoHistory where UserInfoID = @UserID;\r\ndelete from {0}UserRole where RoleID = @UserID;\r\ndelete from {0}UserAccount where ID = @UserID;\r\nupdate {0}UserInfoHistory\r\nset ModifiedDate = @ModifiedDate\r\n   ,ModifiedUsername = @ModifiedUsername\r\n   ,ModifiedLoggedUserName = @ModifiedLoggedUserName\r\nwhere ID > @HistoryID and UserInfoID = @UserID;";
                        parameters = new[]
                                {
                                    DataSource.CreateParameter("@UserID", DataSource.GetGuidValue(role.UserAccount.ID)),
                                    DataSource.CreateParameter("@ModifiedDate", DateTime.UtcNow),
                                    DataSource.CreateParameter("@ModifiedUsername", ToDBString(SecurityManager.CurrentWindowsUserName)),
                                    DataSource.CreateParameter("@ModifiedLoggedUserName", ToDBString(SecurityManager.CurrentLoggedUserName))
                                };
                        DataSource.ExecuteNonQuery(string.Format(sql, DataSource.SQLTablePrefix, DataSource.SQLVariableDeclare), dbTransaction, parameters);

                        dbTransaction.Commit();

                        return true;
                    }
                    catch (Exception ex)
                    {
                        DataSource.Rollback(dbTransaction);
                        Parent.LogError(ex);
                        UIManager.ShowValidationMessage(MsgResources.UnableToDeleteTheRoleCrLfCrLf + ex.Message);
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Returns null when security is not supported. Otherwise it returns every user-to-group
        /// link row as a raw DataTable.
        /// </summary>
        public override DataTable GetAllUserGroupInfos()
        {
            if (!IsSupported) return null;
            return DataSource.GetData($@"SELECT * FROM {DataSource.SQLTablePrefix}UserGroupInfo;", null);
        }

        /// <summary>
        /// Reads the stored connection overrides text of the account whose ID is UserID. The result
        /// is null when the row or the value is missing.
        /// </summary>
        public override string GetConnectionOverrides()
        {
            var parameters = new[] { DataSource.CreateParameter("@ID", DataSource.GetGuidValue(UserID)) };
            return DataSource.ExecuteScalar<string>($"SELECT ConnectionOverrides FROM {DataSource.SQLTablePrefix}UserAccount WHERE ID = ?;", parameters);
        }

        /// <summary>
        /// Returns null when there is no current user. The cache ID is read from the current user's
        /// account row. If that query throws, the base class value is returned instead of an error.
        /// </summary>
        public override string GetConnectionOverridesHash()
        {
            var user = GetUser();
            if (user == null) return null;

            try
            {
                var sql = "select ConnectionOverridesCacheID from {0}UserAccount where ID = ?";
                var parameters = new[] { DataSource.CreateParameter("@UserInfoID", DataSource.GetGuidValue(user.UserAccount.ID)) };
                return DataSource.ExecuteScalar<string>(string.Format(sql, DataSource.SQLTablePrefix), parameters);
            }
            catch
            {
                return base.GetConnectionOverridesHash();
            }
        }

        /// <summary>
        /// Returns null when security is not supported. Otherwise it maps every GroupInfo row to an
        /// entity.
        /// </summary>
        public override GroupInfoEntity[] GetGroupInfos()
        {
            var sql = "select * from {0}GroupInfo";
            if (!IsSupported) return null;
            sql = string.Format(sql, DataSource.SQLTablePrefix);
            return DataSource.GetData(sql).Rows.Cast<DataRow>().Select(GroupInfoEntity.ToEntity).ToArray();
        }

        /// <summary>
        /// Returns only the groups that the given user or role belongs to, found by joining
        /// GroupInfo with the UserGroupInfo link table.
        /// </summary>
        public override GroupInfoEntity[] GetGroupInfos(Guid userInfoId)
        {
            if (!IsSupported) return null;

            var sql = @"
select * 
from {0}GroupInfo G
    inner join {0}UserGroupInfo U on G.ID = U.GroupInfoID
where U.UserInfoID = ?";
            sql = string.Format(sql, DataSource.SQLTablePrefix);
            return DataSource.GetData(sql, new[] { DataSource.CreateParameter("@UserInfoID", DataSource.GetGuidValue(userInfoId)) }).Rows.Cast<DataRow>().Select(GroupInfoEntity.ToEntity).ToArray();
        }

        /// <summary>
        /// Returns the personal connection cache ID stored for the current user. When the column is
        /// null, the user's own ID as a string is returned instead. A new cache ID is written by
        /// every UpdatePersonalConnections. Errors are logged silently and give null.
        /// </summary>
        public override string GetPrivateConnectionCacheID()
        {
            try
            {
                string sql = "SELECT PersonalConnectionCacheID FROM {0}UserAccount WHERE ID = @ID;";
                sql = string.Format(sql, DataSource.SQLTablePrefix);

                var parameters = new[]
                {
                    DataSource.CreateParameter("@ID", DataSource.GetGuidValue(SecurityManager.UserInfoID ?? null))
                };

                return DataSource.ExecuteScalar<string>(sql, parameters) ?? DataSource.GetGuidValue(SecurityManager.UserInfoID ?? null)?.ToString();
            }
            catch (Exception ex)
            {
                LogManager.LogSilentErrorWithoutErrorHandling(ex);
                return null;
            }
        }

        /// <summary>
        /// Returns the current user's stored personal connections content, null when absent, or
        /// null after silently logging an error.
        /// </summary>
        public override string GetPrivateConnections()
        {
            try
            {
                string sql = "select PersonalConnections from {0}UserAccount where ID = ?;";
                sql = string.Format(sql, DataSource.SQLTablePrefix);

                var parameters = new[]
                {
                    DataSource.CreateParameter("@ID", DataSource.GetGuidValue(SecurityManager.UserInfoID ?? null))
                };

                return DataSource.ExecuteScalar<string>(sql, parameters);
            }
            catch (Exception ex)
            {
                LogManager.LogSilentErrorWithoutErrorHandling(ex);
                return null;
            }
        }

        /// <summary>
        /// Returns null when repositories are not supported. Otherwise it loads all repositories
        /// and removes the default repository unless includeDefault is true.
        /// </summary>
        public override RepositoryEntity[] GetRepositories(bool includeDefault = false)
        {
            if (!IsRepositorySupported)
                return null;

            var entry = GetRepositories(null);
            if (!includeDefault)
            {
                return entry.Where(r => r.ID != ConnectionDefinitionManager.DefaultRepositoryID).ToArray();
            }

            return entry;
        }

        /// <summary>
        /// The empty-ID guard matters here: GetRepositories(string) with an empty ID returns all
        /// repositories, and without this guard the first of them would be returned.
        /// </summary>
        public override RepositoryEntity GetRepository(string repositoryID)
        {
            if (!IsRepositorySupported) return null;

            if (string.IsNullOrEmpty(repositoryID)) return null;

            var entries = GetRepositories(repositoryID);
            if (entries.IsNullOrEmpty()) return null;

            return entries.FirstOrDefault();
        }

        /// <summary>
        /// Roles are the rows with UserType 1. GetUsers reads with type 0, and RoleExists also
        /// checks for UserType 1.
        /// </summary>
        public override RoleEntity[] GetRoles()
        {
            return GetUsers<RoleEntity>(1);
        }

        public override RoleEntity[] GetRolesSummaries()
        {
            return GetRoles();
        }

        /// <summary>
        /// Reads the account's SecurityKey text and deserializes it into SecurityKeyInfo to get its
        /// two-factor part. Returns null when the key is empty or when loading or parsing fails,
        /// and such failures are logged only at debug level.
        /// </summary>
        public override TwoFactorInfo GetTwoFactorInfo(Guid userInfoID)
        {
            try
            {
                var parameters = new[] { DataSource.CreateParameter("@ID", DataSource.GetGuidValue(userInfoID)) };
                string securityKey = DataSource.ExecuteScalar<string>(string.Format("select SecurityKey from {0}UserAccount where ID = @ID", DataSource.SQLTablePrefix), parameters);

                if (string.IsNullOrEmpty(securityKey))
                    return null;

                SecurityKeyInfo securityKeyInfo = SerializationManager.LoadObjectFromString<SecurityKeyInfo>(securityKey, false);
                return securityKeyInfo.TwoFactorInfo;
            }
            catch (Exception ex)
            {
                LogManager.LogDebug(ex);
            }

            return null;
        }

        /// <summary>
        /// Returns the user record for the current login. The cached entity is reused when its name
        /// matches the login or the login's alias, ignoring case. Otherwise two result sets are
        /// queried: the matching user rows with account, security and profile columns, and their
        /// group links. The selected user is migrated, cached and has its groups preloaded.
        /// </summary>
        public override UserEntity GetUser()
        {
            if (!IsSupported) return base.GetUser();

            var login = CurrentLoggedUserName;
            var loginAlias = GetNameAlias(login);

            if (cachedUserEntity != null)
            {
                if (cachedUserEntity.UserSecurity.Name.Equals(login, StringComparison.InvariantCultureIgnoreCase) || cachedUserEntity.UserSecurity.Name.Equals(loginAlias, StringComparison.InvariantCultureIgnoreCase))
                {
                    return cachedUserEntity;
                }
            }

            // Both the login and its alias are sent as parameters. In the base class GetNameAlias
            // returns the login itself, so both comparisons test the same value unless a subclass
            // supplies a different alias.
            var parameters = new[] { DataSource.CreateParameter("@Name", login), DataSource.CreateParameter("@Alias", loginAlias) };

            // Names are compared through UPPER on both sides, so the match is case-insensitive
            // whatever the database collation. s.UserType = 0 restricts the lookup to users and
            // excludes roles.
            var ds = DataSource.GetDataSet($@"SELECT a.*, s.*, p.*, p.ID AS 'UserProfile.ID'
FROM {DataSource.SQLTablePrefix}UserAccount a
    INNER JOIN {DataSource.SQLTablePrefix}UserSecurity s ON a.ID = s.ID
    LEFT OUTER JOIN {DataSource.SQLTablePrefix}UserProfile p ON p.UserID = a.ID
WHERE s.UserType = 0
 AND (UPPER(s.Name) = UPPER(@Name) OR UPPER(s.Name) = UPPER(@Alias));

SELECT g.UserInfoID, g.GroupInfoID
FROM {DataSource.SQLTablePrefix}UserGroupInfo g
    INNER JOIN {DataSource.SQLTablePrefix}UserSecurity s ON g.UserInfoID = s.ID
WHERE s.UserType = 0
 AND (UPPER(s.Name) = UPPER(@Name) OR UPPER(s.Name) = UPPER(@Alias));", parameters);

            var dataTable = ds.Tables[0];

            UserEntity userEntity = null;

            if (dataTable.Rows.Count > 0)
            {
                var selectedDataRow = dataTable.Rows[0];



                // Several rows can match when both the login and the alias exist as separate
                // users. The row whose Name equals the login, ignoring case, is preferred. Without
                // such a row, the first row returned is kept. At Info debug level the chosen name
                // and all candidate names are logged.
                if (dataTable.Rows.Count > 1)
                {
                    foreach (DataRow r in dataTable.Rows)
                    {
                        if (((string)r["Name"]).Equals(login, StringComparison.OrdinalIgnoreCase))
                        {
                            selectedDataRow = r;
                            break;
                        }
                    }

                    if (OptionManager.Options.IsDebugLevel(DebugLevel.Info))
                    {
                        var names = string.Empty;

                        foreach (DataRow r in dataTable.Rows)
                        {
                            names += Environment.NewLine + (string)r["Name"];
                        }

                        LogManager.LogDebug($"SecuritySubDataSource.GetUser() returned multiple rows for value [{CurrentLoggedUserName}].\r\nUsing: {(string)selectedDataRow["Name"]}\r\nNames:{names}");
                    }
                }

                var userAccountEntity = UserAccountEntity.ToEntity(selectedDataRow);
                var userSecurity = UserSecurityEntity.ToEntity(selectedDataRow);
                // When profiles are not supported, an empty profile carrying the security ID is
                // created, so UserEntity always receives a non-null profile.
                var userProfile = IsUserProfileSupported
                    ? UserProfileEntity.ToEntity(selectedDataRow)
                    :
                    new UserProfileEntity
                    {
                        ID = userSecurity.ID
                    };

                userEntity = new UserEntity(userAccountEntity, userSecurity, userProfile);
                MigrateUser(userEntity);
                cachedUserEntity = userEntity;
            }
            else
            {
                LogManager.LogDebug($"SecuritySubDataSource.GetUser() no rows returned value [{CurrentLoggedUserName}].");
            }

            // The group links from the second result set are attached only when a user was built.
            if (userEntity != null)
                PreLoadGroups(ds.Tables[1], new[] { userEntity });

            return cachedUserEntity;
        }

        /// <summary>
        /// Loads users of type 0 filtered by this ID. The FirstOrDefault then confirms the ID again
        /// and yields null when no user matches.
        /// </summary>
        public override UserEntity GetUser(Guid userId)
        {
            return GetUsers<UserEntity>(0, userId).FirstOrDefault(u => u.UserSecurity.ID == userId);
        }

        /// <summary>
        /// Counts user rows only (UserType 0), excluding roles. Returns -1 when the parent is not a
        /// database data source.
        /// </summary>
        public override int GetUserCount()
        {
            if (DataSource == null) return -1;

            return DataSource.ExecuteScalar<int>(string.Format("select count(*) from {0}UserSecurity where UserType = 0;", DataSource.SQLTablePrefix));
        }

        /// <summary>
        /// Returns an empty array rather than null when security is not supported. Otherwise it
        /// reads the group IDs of the given user with a data reader, skipping NULL values.
        /// </summary>
        public override Guid[] GetUserGroupInfos(Guid userInfoId)
        {
            if (!IsSupported) return new Guid[0];

            var parameters = new[] { DataSource.CreateParameter("@UserInfoID", DataSource.GetGuidValue(userInfoId)) };
            using (var dbConnection = DataSource.CreateDbConnection())
            {
                DataSource.OpenConnection(dbConnection);
                var dataReader = DataSource.ExecuteReader($"select GroupInfoID from {DataSource.SQLTablePrefix}UserGroupInfo where UserInfoID = ?", dbConnection, parameters);
                var groupInfoIds = new List<Guid>();
                while (dataReader.Read())
                {
                    if (!dataReader.IsDBNull(0))
                    {
                        groupInfoIds.Add(StringUtils.ToGuid(dataReader[0]));
                    }
                }

                return groupInfoIds.ToArray();
            }
        }

        public override UserEntity[] GetUsers()
        {
            return GetUsers<UserEntity>(0);
        }

        /// <summary>
        /// Lists the names of locked-out users (UserType 0 with IsLockedOut = 1). The result is an
        /// empty array when none are locked.
        /// </summary>
        public override string[] GetUsersLocked()
        {
            var sql = $@"select Name from {DataSource.SQLTablePrefix}UserSecurity where UserType = 0 and IsLockedOut = 1";
            var dataTable = DataSource.GetData(sql);
            var ret = new List<string>();
            foreach (DataRow row in dataTable.Rows)
            {
                ret.Add(row["Name"].ToString());
            }

            return ret.ToArray();
        }

        /// <summary>
        /// A repository counts as empty when it holds no entry other than those of connection type
        /// 92. Entries of that type alone still make it report true.
        /// </summary>
        public override bool IsRepositoryEmpty(Guid repositoryID)
        {
            var sql = @"select 1 from {0}Connections where RepositoryID = @RepositoryID and ConnectionType != 92;";

            var parameters = new[] { DataSource.CreateParameter("@RepositoryID", DataSource.GetGuidValue(repositoryID)) };

            return DataSource.ExecuteScalar<object>(string.Format(sql, DataSource.SQLTablePrefix), parameters) == null;
        }

        public override void ResetUserCache()
        {
            cachedUserEntity = null;
        }

        /// <summary>
        /// Saves a group. A different group with the same name cancels the save with an error
        /// message. Otherwise the group is updated when its ID exists and inserted when it does
        /// not. The return value is Modified or Added to match, or Cancel after any failure.
        /// </summary>
        public override SaveDataRowResult SaveGroupInfo(GroupInfoEntity groupInfo)
        {
            using (var dbConnection = DataSource.CreateDbConnection())
            {
                DataSource.OpenConnection(dbConnection);
                using (var dbTransaction = dbConnection.BeginTransaction())
                {
                    try
                    {
                        if (GroupInfoIsDuplicate(groupInfo, dbTransaction))
                        {
                            DataSource.Rollback(dbTransaction);
                            UIManager.ShowErrorMessage(MsgResources.TheGroupAlreadyExists);
                            return SaveDataRowResult.Cancel;
                        }

                        var exists = GroupInfoExists(groupInfo, dbTransaction);
                        if (exists)
                        {
                            UpdateGroupInfo(groupInfo, dbTransaction);
                        }
                        else
                        {
                            AddGroupInfo(groupInfo, dbTransaction);
                        }

                        dbTransaction.Commit();

                        return exists ? SaveDataRowResult.Modified : SaveDataRowResult.Added;
                    }
                    catch (Exception ex)
                    {
                        DataSource.Rollback(dbTransaction);
                        Parent.LogError(ex);
                        UIManager.ShowValidationMessage(MsgResources.UnableToSaveTheGroupCrLfCrLf + ex.Message);
                        return SaveDataRowResult.Cancel;
                    }
                }
            }
        }

        /// <summary>
        /// Stores the current user's personal connections. A user with no UserInfoID first gets an
        /// internal user record, and security is reloaded so SecurityManager.UserInfoID refers to
        /// the new row before the update runs. Returns false only when that record cannot be
        /// created. Failures of the update itself are reported inside UpdatePersonalConnections,
        /// and true is still returned.
        /// </summary>
        public override bool SavePersonalConnections(string content)
        {
            if (!SecurityManager.UserInfoID.HasValue)
            {
                if (!CreateInternalUserInfo())
                {
                    return false;
                }

                SecurityManager.LoadSecurity(DataSource);
            }

            UpdatePersonalConnections(content);
            return true;
        }

        /// <summary>
        /// The Data column holds XML of a reduced copy of the group that carries only ID, name and
        /// description, so other properties of the passed entity are not serialized.
        /// </summary>
        protected void AddGroupInfo(GroupInfoEntity groupInfo, IDbTransaction dbTransaction)
        {
            var groupInfoCleaned = new GroupInfoEntity
            {
                ID = groupInfo.ID,
                Name = groupInfo.Name,
                Description = groupInfo.Description
            };

            IDbDataParameter[] parameters =
            {
                DataSource.CreateParameter("@ID", DataSource.GetGuidValue(groupInfo.ID)),
                DataSource.CreateParameter("@Name", groupInfo.Name),
                DataSource.CreateParameter("@Description", groupInfo.Description),
                DataSource.CreateParameter("@CreationDate",DateTime.UtcNow),
                DataSource.CreateParameter("@CreatedByLoggedUserName", ToDBString(CurrentWindowsUserName)),
                DataSource.CreateParameter("@CreatedByUserName", ToDBString(CurrentLoggedUserName)),
                DataSource.CreateParameter("@Data", groupInfoCleaned.ToXml())
            };

            // Insert GroupInfo
            var sql = string.Format("INSERT INTO {0}GroupInfo (ID, Name, Description, CreationDate, CreatedByLoggedUserName, CreatedByUserName, Data) VALUES (?, ?, ?, ?, ?, ?, ?);", DataSource.SQLTablePrefix);
            DataSource.ExecuteNonQuery(sql, dbTransaction, parameters);
        }

        /// <summary>
        /// Inserts one UserGroupInfo link per group ID, each with a newly generated link ID. A null
        /// or empty array inserts nothing.
        /// </summary>
        protected void AddUserGroupInfos(Guid userInfoID, Guid[] userGroupInfos, IDbTransaction dbTransaction)
        {
            if (ArrayUtils.IsNullOrEmpty(userGroupInfos)) return;
            foreach (var groupInfo in userGroupInfos)
            {
                IDbDataParameter[] parameters =
                {
                    DataSource.CreateParameter("@ID", DataSource.GetGuidValue(Guid.NewGuid())),
                    DataSource.CreateParameter("@UserInfoID", userInfoID),
                    DataSource.CreateParameter("@GroupInfoID", groupInfo),
                    DataSource.CreateParameter("@CreationDate",DateTime.UtcNow)
                };

                // Insert UserGroupInfo
                var sql = string.Format("INSERT INTO {0}UserGroupInfo (ID, UserInfoID, GroupInfoID, CreationDate) VALUES (?, ?, ?, ?)", DataSource.SQLTablePrefix);
                DataSource.ExecuteNonQuery(sql, dbTransaction, parameters);
            }
        }

        /// <summary>
        /// Two update modes are used. When user accounts are supported, the row is found by ID, and
        /// the name, description, modifier details and Data XML are written. Otherwise the row is
        /// found by the group's original name and only the name and description change, so renaming
        /// works without relying on the ID. A null group does nothing.
        /// </summary>
        protected void UpdateGroupInfo(GroupInfoEntity groupInfo, IDbTransaction dbTransaction)
        {
            if (groupInfo == null) return;

            string sql;
            IDbDataParameter[] parameters;
            if (IsUserAccountSupported)
            {
                var groupInfoCleaned = new GroupInfoEntity
                {
                    Name = groupInfo.Name,
                    Description = groupInfo.Description,
                    ID = groupInfo.ID
                };

                sql = "update {0}GroupInfo set Name = ?, Description = ?, ModifiedDate = ?, ModifiedUsername = ?, ModifiedLoggedUserName = ?, Data = ? where ID = ?;";
                parameters = new[]
                {
                    DataSource.CreateParameter("@Name", groupInfo.Name),
                    DataSource.CreateParameter("@Description", groupInfo.Description),
                    DataSource.CreateParameter("@ModifiedDate", DateTime.UtcNow),
                    DataSource.CreateParameter("@ModifiedUsername", ToDBString(SecurityManager.CurrentWindowsUserName)),
                    DataSource.CreateParameter("@ModifiedLoggedUserName", ToDBString(SecurityManager.CurrentLoggedUserName)),
                    DataSource.CreateParameter("@Data", groupInfoCleaned.ToXml()),
                    DataSource.CreateParameter("@ID", DataSource.GetGuidValue(groupInfo.ID))
                };
            }
            else
            {
                sql = "update {0}GroupInfo set Name = ?, Description = ? where Name = ?;";
                parameters = new[]
                {
                    DataSource.CreateParameter("@Name", groupInfo.Name),
                    DataSource.CreateParameter("@Description", groupInfo.Description),
                    DataSource.CreateParameter("@OldName", groupInfo.OriginalName)
                };
            }

            // Update GroupInfo
            DataSource.ExecuteNonQuery(string.Format(sql, DataSource.SQLTablePrefix), dbTransaction, parameters);
        }

        /// <summary>
        /// Loads every user or role of the given type, or only the one with userId when it is
        /// given. The query from GetUsersSQL excludes authentication type 9 and returns two result
        /// sets: the user rows and their group links. Each row is turned into a T through
        /// Activator, so T needs a public constructor taking account, security and profile
        /// entities. Returns null when security is not supported.
        /// </summary>
        protected virtual T[] GetUsers<T>(int userType, Guid? userId = null) where T: UserEntity
        {
            if (!IsSupported) return null;

            var sql = GetUsersSQL(userId);
            var users = new List<T>();

            using (var dbConnection = DataSource.CreateDbConnection())
            {
                DataSource.OpenConnection(dbConnection);

                var parameters = new List<IDbDataParameter>
                {
                    DataSource.CreateParameter("@UserType", userType),
                    DataSource.CreateParameter("@AuthenticationType", 9)
                };

                if (userId != null)
                {
                    parameters.Add(DataSource.CreateParameter("@UserId", DataSource.GetGuidValue(userId.Value)));
                }

                var dataSet = DataSource.GetDataSet(sql, parameters.ToArray(), dbConnection);

                var dataTable = dataSet.Tables[0];
                foreach (DataRow row in dataTable.Rows)
                {
                    var userSecurity = UserSecurityEntity.ToEntity(row);
                    var userAccount = UserAccountEntity.ToEntity(row);
                    var userProfile = IsUserProfileSupported
                        ? UserProfileEntity.ToEntity(row)
                        :
                        new UserProfileEntity
                        {
                            ID = userSecurity.ID
                        };

                    // Each entity is migrated before it is added, so callers always see the
                    // migrated server user type.
                    var user = (T)Activator.CreateInstance(typeof(T), userAccount, userSecurity, userProfile);
                    MigrateUser(user);
                    users.Add(user);
                }

                PreLoadGroups(dataSet.Tables[1], users);

                return users.ToArray();
            }
        }

        /// <summary>
        /// Builds the two-statement user query. {0} takes the column list, {1} an optional extra
        /// filter and {2} the table prefix. Both statements share the same UserType and
        /// AuthenticationType filter, so the group links in the second set belong to exactly the
        /// users in the first set.
        /// </summary>
        protected virtual string GetUsersSQL(Guid? userId = null)
        {
            const string sql = @"
SELECT
    {0},
    p.ID as 'UserProfile.ID'
FROM {2}UserAccount a
    INNER JOIN {2}UserSecurity s ON a.ID = s.ID
    LEFT OUTER JOIN {2}UserProfile p ON p.UserID = a.ID
WHERE s.UserType = @UserType AND (s.AuthenticationType IS NULL OR s.AuthenticationType != @AuthenticationType){1};

SELECT g.UserInfoID, g.GroupInfoID
FROM {2}UserGroupInfo g
    INNER JOIN {2}UserAccount a ON g.UserInfoID = a.ID
    INNER JOIN {2}UserSecurity s ON a.ID = s.ID
WHERE s.UserType = @UserType AND (s.AuthenticationType IS NULL OR s.AuthenticationType != @AuthenticationType){1};";
            var additionalWhereClause = string.Empty;

            // ConnectionOverrides and PersonalConnections are replaced by the marker '[VALUE]' or
            // by NULL. A list therefore shows whether each user has content without loading the
            // content itself. The trailing {0} leaves room for one more column.
            string fields = @"case when a.ConnectionOverrides is null then null else '[VALUE]' end as ConnectionOverrides,
    case when a.PersonalConnections is null then null else '[VALUE]' end as PersonalConnections,
    a.ID, a.FullName, a.IsTemplate, a.Email, a.IsOwner, a.Data, a.SecurityKey, a.ResetTwoFactor, a.PasswordFormat, a.UserMustChangePasswordAtNextLogon,
    s.Name, s.UserType, s.IsAdministrator, s.IsEnabled, s.IsLockedOut, s.Departments, s.SecurityKey, s.AccountSettings, s.CanAdd, s.CanDelete, s.CanEdit, s.CustomSecurity, s.CanAddCredentials, s.CanAddDataEntry, s.CanEditCredentials, s.CanEditDataEntry, s.CanDeleteCredentials, s.CanDeleteDataEntry, s.UPN, s.AuthenticationType, s.LoginEmail, s.Repositories, s.HasAccessRDM, s.HasAccessPVM, s.HasAccessWeb, s.HasAccessWebLogin, s.HasAccessLauncher, s.UserLicenceTypeMode,
    p.FirstName, p.LastName, p.CompanyName, p.Phone, p.Fax, p.State, p.Address, p.CountryCode, p.CountryName, p.GravatarEmail, p.SubscribeToNewsletter, p.UserID, p.Workphone, p.CellPhone, p.JobTitle, p.Department, p.Serial, p.Culture{0}";

            // For a single user with account support, every column of the three tables is
            // selected. In the list case with licenses supported, s.Assigned is appended; for
            // example the column list then ends with "p.Culture, s.Assigned". Without license
            // support the trailing {0} is simply removed.
            if (userId != null)
            {
                if (IsUserAccountSupported)
                {
                    fields = "a.*, s.*, p.*";
                }

                additionalWhereClause = " and a.ID = @UserId";
            }
            else if (IsLicensesSupported)
            {
                fields = string.Format(fields, ", s.Assigned");
            }
            else
            {
                fields = string.Format(fields, string.Empty);
            }

            return string.Format(sql, fields, additionalWhereClause, DataSource.SQLTablePrefix);
        }

        /// <summary>
        /// Existence is tested by ID alone. Any non-null scalar means a row was found.
        /// </summary>
        protected virtual bool GroupInfoExists(GroupInfoEntity groupInfo, IDbTransaction dbTransaction)
        {
            var parameters = new[] { DataSource.CreateParameter("@ID", groupInfo.ID) };
            var ret = DataSource.ExecuteScalar<object>(string.Format("SELECT 1 FROM {0}GroupInfo WHERE ID = ?", DataSource.SQLTablePrefix), dbTransaction, parameters);
            return ret != null;
        }

        /// <summary>
        /// Finds another group, one with a different ID, that already uses this name. A group saved
        /// under its own unchanged name is therefore not reported as a duplicate.
        /// </summary>
        protected virtual bool GroupInfoIsDuplicate(GroupInfoEntity groupInfo, IDbTransaction dbTransaction)
        {
            var parameters = new[]
            {
                DataSource.CreateParameter("@Name", groupInfo.Name),
                DataSource.CreateParameter("@ID", groupInfo.ID)
            };

            var ret = DataSource.ExecuteScalar<object>(string.Format("SELECT 1 FROM {0}GroupInfo WHERE Name = ? AND ID <> ?", DataSource.SQLTablePrefix), dbTransaction, parameters);
            return ret != null;
        }

        /// <summary>
        /// Roles keep the FullName stored on their account. For users the name is built from the
        /// profile: FirstName "Ann" and LastName "Lee" give "Ann Lee"; an empty first name gives
        /// "Lee"; an empty last name gives "Ann"; both empty give the last name's value.
        /// </summary>
        protected static string GetFullName(UserEntity user)
        {
            if (user.UserSecurity.UserType == UserType.Role)
            {
                return user.UserAccount.FullName;
            }

            var returnValue = user.UserProfile.FirstName;
            if (string.IsNullOrEmpty(returnValue))
            {
                returnValue = user.UserProfile.LastName;
            }
            else if (!string.IsNullOrEmpty(user.UserProfile.LastName))
            {
                returnValue += " " + user.UserProfile.LastName;
            }

            return returnValue;
        }

        /// <summary>
        /// Runs a statement on the transaction when one is given, and on the bare connection
        /// otherwise. A SqlException whose error number is listed in errorCodes is rethrown. Every
        /// other failure is logged at debug level, and the statement text is added to
        /// failedCommands when a list is given. With no error codes every failure is swallowed, and
        /// ShowFailedCommandsWarning can later report the collected statements.
        /// </summary>
        internal void ExecuteNonQueryWithFailedCommands(string sql, IDbConnection dbConnection, IDbTransaction dbTransaction, List<string> failedCommands, params int[] errorCodes)
        {
            try
            {
                if (dbTransaction == null)
                {
                    DataSource.ExecuteNonQuery(sql, dbConnection);
                }
                else
                {
                    DataSource.ExecuteNonQuery(sql, dbTransaction);
                }
            }
            catch (System.Data.SqlClient.SqlException ex)
            {
                if (!errorCodes.IsNullOrEmpty() && errorCodes.Contains(ex.Number))
                {
                    throw;
                }
                else
                {
                    LogManager.LogDebugErrorWithoutErrorHandling(ex);
                    failedCommands?.Add(sql);
                }
            }
            catch (Exception ex)
            {
                LogManager.LogDebugErrorWithoutErrorHandling(ex);
                failedCommands?.Add(sql);
            }
        }

        /// <summary>
        /// Returns the login unchanged here. Subclasses can override it to supply a second name
        /// that GetUser matches against.
        /// </summary>
        internal virtual string GetNameAlias(string user)
        {
            return user;
        }

        /// <summary>
        /// Users stored with the SqlServer server type are switched to Database, and the type is
        /// marked as not assumed. Roles and null are left untouched. Only the in-memory entity
        /// changes; nothing is written back here.
        /// </summary>
        protected virtual void MigrateUser(UserEntity user)
        {
            if (user == null) return;
            if (user is RoleEntity) return;

            if (user.UserSecurity.ServerUserType == ServerUserType.SqlServer)
            {
                user.UserSecurity.ServerUserType = ServerUserType.Database;
                user.UserSecurity.IsServerUserTypeAssumed = false;
            }
        }

        /// <summary>
        /// A role exists only when a security row with its ID has UserType 1. A user row that
        /// happens to have the same ID does not count.
        /// </summary>
        protected virtual bool RoleExists(RoleEntity role, IDbTransaction dbTransaction)
        {
            var sql = @"select 1 from {0}UserSecurity where ID = ? and UserType = 1";
            var parameters = new[] { DataSource.CreateParameter("@ID", DataSource.GetGuidValue(role.UserSecurity.ID)) };
            return DataSource.ExecuteScalar<object>(String.Format(sql, DataSource.SQLTablePrefix), dbTransaction, parameters) != null;
        }

        /// <summary>
        /// Updates only the Repositories value and the modifier details of one security row, in its
        /// own transaction. Failures go through ProcessUnableToSaveUserInfo.
        /// </summary>
        protected virtual SaveDataRowResult SaveUserRepository(UserEntity user)
        {
            using(var conn = DataSource.CreateDbConnection())
            {
                DataSource.OpenConnection(conn);
                using(var dbTransaction = conn.BeginTransaction())
                {
                    try
                    {
                        var sql = $"update {DataSource.SQLTablePrefix}UserSecurity set Repositories = ?, ModifiedDate = ?, ModifiedUserName = ?, ModifiedLoggedUserName = ? where ID = ?;";
                        var parameters = new[]
                        {
                            DataSource.CreateParameter("@Repositories", user.UserSecurity.Repositories),
                            DataSource.CreateParameter("@ModifiedDate", DateTime.UtcNow),
                            DataSource.CreateParameter("@ModifiedUsername", ToDBString(CurrentWindowsUserName)),
                            DataSource.CreateParameter("@ModifiedLoggedUserName", ToDBString(CurrentLoggedUserName)),
                            DataSource.CreateParameter("@ID", DataSource.GetGuidValue(user.UserSecurity.ID)),
                        };
                        DataSource.ExecuteNonQuery(sql, dbTransaction, parameters.ToArray());
                        dbTransaction.Commit();
                        return SaveDataRowResult.Modified;
                    }
                    catch(Exception ex)
                    {
                        return ProcessUnableToSaveUserInfo(dbTransaction, ex);
                    }

                }
            }

        }

        /// <summary>
        /// Same pattern as SaveUserRepository, for the Assigned value only.
        /// </summary>
        protected virtual SaveDataRowResult SaveUserSerials(UserEntity user)
        {
            using(var conn = DataSource.CreateDbConnection())
            {
                DataSource.OpenConnection(conn);
                using(var dbTransaction = conn.BeginTransaction())
                {
                    try
                    {
                        var sql = $"UPDATE {DataSource.SQLTablePrefix}UserSecurity SET Assigned = ?, ModifiedDate = ?, ModifiedUserName = ?, ModifiedLoggedUserName = ? WHERE ID = ?;";
                        var parameters = new[]
                        {
                            DataSource.CreateParameter("@Assigned", user.UserSecurity.Assigned),
                            DataSource.CreateParameter("@ModifiedDate", DateTime.UtcNow),
                            DataSource.CreateParameter("@ModifiedUsername", ToDBString(CurrentWindowsUserName)),
                            DataSource.CreateParameter("@ModifiedLoggedUserName", ToDBString(CurrentLoggedUserName)),
                            DataSource.CreateParameter("@ID", DataSource.GetGuidValue(user.UserSecurity.ID)),
                        };
                        DataSource.ExecuteNonQuery(sql, dbTransaction, parameters);
                        dbTransaction.Commit();
                        return SaveDataRowResult.Modified;
                    }
                    catch(Exception ex)
                    {
                        return ProcessUnableToSaveUserInfo(dbTransaction, ex);
                    }
                }
            }
        }

        /// <summary>
        /// Rolls back, logs and shows the user-save failure message, then returns Cancel.
        /// </summary>
        protected SaveDataRowResult ProcessUnableToSaveRepository(IDbTransaction dbTransaction, Exception e)
        {
            DataSource.Rollback(dbTransaction);
            Parent.LogError(e);
            UIManager.ShowValidationMessage(MsgResources.UnableToSaveTheUserInTheDatabaseCrLfCrLf + e.Message);
            return SaveDataRowResult.Cancel;
        }

        /// <summary>
        /// Rolls back first. A SqlException number 2601 whose message mentions LoginEmail shows the
        /// duplicate login email message. Every other error is logged and shown after a prefix
        /// chosen by the data source. The failedCommands list is cleared in that case, so a later
        /// ShowFailedCommandsWarning has nothing to report for a save that failed.
        /// </summary>
        protected SaveDataRowResult ProcessUnableToSaveUserInfo(IDbTransaction dbTransaction, Exception e, List<string> failedCommands = null)
        {
            DataSource.Rollback(dbTransaction);

            var sqlEx = e as System.Data.SqlClient.SqlException;
            if (sqlEx != null && sqlEx.Number == 2601 && sqlEx.Message.Contains("LoginEmail")) //unique index violation
            {
                UIManager.ShowValidationMessage(MsgResources.UnableToSaveUserDuplicateLoginEmail);
                return SaveDataRowResult.Modified;
            }
            else
            {
                Parent.LogError(e);

                var prefix = DataSource.GetProcessUnableToSaveUserInfoMesage(e);
                failedCommands?.Clear();
                UIManager.ShowValidationMessage(prefix + " " + e.Message);
            }

            return SaveDataRowResult.Cancel;
        }

        /// <summary>
        /// Does nothing for a null or empty list or when DisableSaveFailedCommands is set.
        /// Otherwise the statements are joined and indented with a tab: ["A", "B"] becomes "\tA"
        /// and "\tB" on separate lines. They are shown between the partial-success message and the
        /// privileges hint.
        /// </summary>
        protected void ShowFailedCommandsWarning(List<string> failedCommands)
        {
            if (ArrayUtils.IsNullOrEmpty(failedCommands)) return;

            if (DisableSaveFailedCommands) return;

            var ex = failedCommands.Aggregate((p, n) => p + Environment.NewLine + n);
            ex = "\t" + ex.Replace(Environment.NewLine, Environment.NewLine + "\t");
            ex = MsgResources.SaveSuccessfulButCommandsFailed + "\r\n\r\n" + ex +
                 "\r\n\r\n" + MsgResources.PleaseMakeSureUserHasRequiredPrivileges;

            UIManager.ShowAsteriskMessage(ex, null);
        }

        /// <summary>
        /// Saves a repository. Another repository with the same name cancels the save with an
        /// error. A repository that did not exist before also gets a root entry saved in the same
        /// transaction, locked down when the data source settings lock down by default. Returns
        /// Modified or Added. Failures are logged and return Cancel without a message.
        /// </summary>
        public override SaveDataRowResult SaveRepository(RepositoryEntity repository)
        {
            using(var dbConnection = DataSource.CreateDbConnection())
            {
                DataSource.OpenConnection(dbConnection);
                using(var dbTransaction = dbConnection.BeginTransaction())
                {
                    try
                    {
                        if(RepositoryNameExists(repository, dbTransaction))
                        {
                            DataSource.Rollback(dbTransaction);
                            UIManager.ShowErrorMessage(MsgResources.TheRepositoryAlreadyExists);
                            return SaveDataRowResult.Cancel;
                        }

                        var exists = UpsertRepository(repository, dbTransaction);
                        if(!exists)
                        {
                            var connection = Connection.CreateRoot();
                            if (DataSource.Engine.DataSourceSettings.IsLockedDownByDefault)
                                connection.Security.RoleOverride = SecurityRoleOverride.LockedDown;
                            DataSource.SaveConnections(new[] { connection }, dbTransaction, DataSource.Engine.SecurityProvider, repository.ID);
                        }
                        dbTransaction.Commit();

                        return exists ? SaveDataRowResult.Modified : SaveDataRowResult.Added;
                    }
                    catch(Exception ex)
                    {
                        DataSource.Rollback(dbTransaction);
                        Parent.LogError(ex);
                        return SaveDataRowResult.Cancel;
                    }
                }
            }
        }

        /// <summary>
        /// saveElement is a flag set. Anything other than All first saves repositories through
        /// SaveUserRepository when that flag is present, then removes the flag. If nothing is left,
        /// that separate result is returned. For example, Repositories alone returns
        /// SaveUserRepository's result, while Repositories plus any other flag also runs the full
        /// upsert below, whose result is returned instead.
        /// </summary>
        public override SaveDataRowResult SaveRole(RoleEntity role, Guid[] userGroupInfos, SaveRoleElement saveElement = SaveRoleElement.All)
        {
            if(saveElement != SaveRoleElement.All)
            {
                var result = SaveDataRowResult.Cancel;
                if((saveElement & SaveRoleElement.Repositories) == SaveRoleElement.Repositories)
                {
                    result = SaveUserRepository(role);
                    saveElement -= SaveRoleElement.Repositories;
                }

                if(saveElement == SaveRoleElement.None)
                    return result;
            }

            using(var dbConnection = DataSource.CreateDbConnection())
            {
                DataSource.OpenConnection(dbConnection);
                using(var dbTransaction = dbConnection.BeginTransaction())
                {
                    try
                    {
                        // The account and security rows are upserted and the group links are
                        // replaced in the same transaction. The result is Modified when the role's
                        // security row already existed and Added otherwise.
                        var exists = UpsertRole(role, dbTransaction);
                        SaveRoleInfoGroups(role, userGroupInfos, dbTransaction);

                        dbTransaction.Commit();

                        return exists ? SaveDataRowResult.Modified : SaveDataRowResult.Added;
                    }
                    catch(Exception ex)
                    {
                        DataSource.Rollback(dbTransaction);
                        Parent.LogError(ex);
                        UIManager.ShowValidationMessage(MsgResources.UnableToSaveRole + Environment.NewLine + Environment.NewLine + ex.Message);
                        return SaveDataRowResult.Cancel;
                    }
                }
            }
        }

        /// <summary>
        /// Replaces the role's group links: all existing links are deleted, then the given ones are
        /// inserted. A null or empty array therefore leaves the role in no group. Always returns
        /// true; failures surface as exceptions.
        /// </summary>
        public bool SaveRoleInfoGroups(RoleEntity role, Guid[] userGroupInfos, IDbTransaction dbTransaction)
        {
            var sql = "delete from {0}UserGroupInfo where UserInfoID = ?";
            var userId = role.UserSecurity.ID;
            var parameters = new[] { DataSource.CreateParameter("@UserInfoID", DataSource.GetGuidValue(userId)) };
            DataSource.ExecuteNonQuery(string.Format(sql, DataSource.SQLTablePrefix), dbTransaction, parameters);
            AddUserGroupInfos(userId, userGroupInfos, dbTransaction);
            return true;
        }

        /// <summary>
        /// Same replace-all behavior for a user. Membership is keyed on the user's security ID.
        /// </summary>
        public virtual bool SaveUserInfoGroups(UserEntity user, Guid[] userGroupInfos, IDbTransaction dbTransaction)
        {
            var parameters = new[] { DataSource.CreateParameter("@UserInfoID", DataSource.GetGuidValue(user.UserSecurity.ID)) };
            DataSource.ExecuteNonQuery(string.Format("delete from {0}UserGroupInfo where UserInfoID = ?", DataSource.SQLTablePrefix), dbTransaction, parameters);
            AddUserGroupInfos(user.UserSecurity.ID, userGroupInfos, dbTransaction);
            return true;
        }

        /// <summary>
        /// A user with no stored record gets one created first; if that fails, nothing is saved.
        /// The settings themselves are written by UpdateUserSettings.
        /// </summary>
        public override void SaveUserSettings()
        {
            if (!SecurityManager.UserInfoID.HasValue && !CreateInternalUserInfo()) return;

            UpdateUserSettings();
        }

        /// <summary>
        /// Only the in-memory cached user is updated. Without a cached user the call does nothing.
        /// </summary>
        public override void SetCachedUserOverrides(string value)
        {
            if (cachedUserEntity == null) return;

            cachedUserEntity.UserAccount.ConnectionOverrides = value;
        }

        /// <summary>
        /// Only the Database server user type is supported. UpdateUserSecurity checks this list
        /// before writing AuthenticationType.
        /// </summary>
        public override ServerUserType[] SupportedServerUserTypes()
        {
            return new[] { ServerUserType.Database };
        }

        /// <summary>
        /// Updates the UserAccount row by ID with the same two column sets as InsertUserAccount,
        /// depending on password-change support. The ID parameter comes last to match the trailing
        /// "where ID = ?".
        /// </summary>
        public virtual void UpdateUserAccount(UserEntity user, IDbTransaction dbTransaction)
        {
            string sql;
            IDbDataParameter[] parameters;
            if (IsUserMustChangePasswordAtNextLogonSupported)
            {
                sql = @"update {0}UserAccount 
set
    FullName = ?, IsTemplate = ?, Email = ?, Data = ?, ModifiedDate = ?, ModifiedUserName = ?, ModifiedLoggedUserName = ?, UserMustChangePasswordAtNextLogon = ?
where ID = ?";

                parameters = new[]
                {
                    DataSource.CreateParameter("@FullName", GetFullName(user)),
                    DataSource.CreateParameter("@IsTemplate", user.UserAccount.IsTemplate),
                    DataSource.CreateParameter("@Email", user.UserAccount.Email),
                    DataSource.CreateParameter("@Data", user.GetMetaData().ToXml()),
                    DataSource.CreateParameter("@ModifiedDate", DateTime.UtcNow),
                    DataSource.CreateParameter("@ModifiedUsername", ToDBString(SecurityManager.CurrentWindowsUserName)),
                    DataSource.CreateParameter("@ModifiedLoggedUserName", ToDBString(SecurityManager.CurrentLoggedUserName)),
                    DataSource.CreateParameter("@UserMustChangePasswordAtNextLogon", user.UserAccount.UserMustChangePasswordAtNextLogon), 
                    DataSource.CreateParameter("@ID", DataSource.GetGuidValue(user.UserAccount.ID))
                };
            }
            else
            {
                sql = @"update {0}UserAccount 
set
    FullName = ?, IsTemplate = ?, Email = ?, Data = ?, ModifiedDate = ?, ModifiedUserName = ?, ModifiedLoggedUserName = ?
where ID = ?";

                parameters = new[]
                {
                    DataSource.CreateParameter("@FullName", GetFullName(user)),
                    DataSource.CreateParameter("@IsTemplate", user.UserAccount.IsTemplate),
                    DataSource.CreateParameter("@Email", user.UserAccount.Email),
                    DataSource.CreateParameter("@Data", user.GetMetaData().ToXml()),
                    DataSource.CreateParameter("@ModifiedDate", DateTime.UtcNow),
                    DataSource.CreateParameter("@ModifiedUsername", ToDBString(SecurityManager.CurrentWindowsUserName)),
                    DataSource.CreateParameter("@ModifiedLoggedUserName", ToDBString(SecurityManager.CurrentLoggedUserName)),
                    DataSource.CreateParameter("@ID", DataSource.GetGuidValue(user.UserAccount.ID))
                };
            }

            // Update UserAccount
            DataSource.ExecuteNonQuery(string.Format(sql, DataSource.SQLTablePrefix), dbTransaction, parameters);
        }

        /// <summary>
        /// Synchronizes the UserRole rows of a user with the custom roles in its custom security.
        /// Every custom row is first cleared to IsCustom 0. Each listed role is then re-marked as
        /// custom when a row exists, or inserted. Finally, rows still not custom and not domain are
        /// deleted. Roles dropped from the list disappear, and domain rows remain. A null user,
        /// transaction or custom security object does nothing.
        /// </summary>
        internal virtual void UpdateUserRole(UserEntity user, IDbTransaction dbTransaction)
        {
            if (user == null) return;
            if (dbTransaction == null) return;

            var cs = user.UserSecurity.GetCustomSecurityObject();
            if (cs == null)
            {
                return;
            }

            var sql = @"update {0}UserRole set IsCustom = 0, ModifiedDate = {1} where UserID = @UserID and IsCustom = 1;";
            DataSource.ExecuteNonQuery(String.Format(sql, DataSource.SQLTablePrefix, DataSource.SQLGetUtcDate), dbTransaction, new[] { DataSource.CreateParameter("@UserID", DataSource.GetGuidValue(user.UserSecurity.ID)) });

            sql = @"select 1 from {0}UserRole where UserID = @UserID and RoleID = @RoleID";
            // The three commands are prepared once and reused for every role. Their @RoleID
            // parameters start with a throwaway GUID and receive the real role ID at the start of
            // each loop pass.
            var existsCheck = DataSource.CreateDbCommand(string.Format(sql, DataSource.SQLTablePrefix), dbTransaction.Connection);
            existsCheck.Transaction = dbTransaction;
            existsCheck.Parameters.Add(DataSource.CreateParameter("@UserID", DataSource.GetGuidValue(user.UserSecurity.ID)));
            var roleIdParam = DataSource.CreateParameter("@RoleID", DataSource.GetGuidValue(Guid.NewGuid()));
            existsCheck.Parameters.Add(roleIdParam);
            DataSource.PrepareDbCommand(existsCheck);

            sql = @"update {0}UserRole set IsCustom = 1, ModifiedDate = {1} where UserID = @UserID and RoleID = @RoleID and IsCustom = 0";
            var update = DataSource.CreateDbCommand(string.Format(sql, DataSource.SQLTablePrefix, DataSource.SQLGetUtcDate), dbTransaction.Connection);
            update.Transaction = dbTransaction;
            update.Parameters.Add(DataSource.CreateParameter("@UserID", DataSource.GetGuidValue(user.UserSecurity.ID)));
            var updateRoleIdParam = DataSource.CreateParameter("@RoleID", DataSource.GetGuidValue(Guid.NewGuid()));
            update.Parameters.Add(updateRoleIdParam);
            DataSource.PrepareDbCommand(update);

            sql = @"INSERT INTO {0}UserRole (UserID, RoleID, IsCustom, CreationDate) VALUES (@UserID, @RoleID, 1, {1});";
            var insert = DataSource.CreateDbCommand(string.Format(sql, DataSource.SQLTablePrefix, DataSource.SQLGetUtcDate), dbTransaction.Connection);
            insert.Transaction = dbTransaction;
            insert.Parameters.Add(DataSource.CreateParameter("@UserID", DataSource.GetGuidValue(user.UserSecurity.ID)));
            var insertRoleIdParam = DataSource.CreateParameter("@RoleID", DataSource.GetGuidValue(Guid.NewGuid()));
            insert.Parameters.Add(insertRoleIdParam);
            DataSource.PrepareDbCommand(insert);

            // Example: with rows for roles A (custom) and B (custom) and a custom list of B and C,
            // the first update clears both rows. B exists and is re-marked custom, C is inserted
            // as custom, and A, left non-custom, is deleted by the final statement unless it is a
            // domain row.
            foreach (var cusRole in cs.CustomRoles)
            {
                roleIdParam.Value = DataSource.GetGuidValue(cusRole);
                updateRoleIdParam.Value = DataSource.GetGuidValue(cusRole);
                insertRoleIdParam.Value = DataSource.GetGuidValue(cusRole);

                if (existsCheck.ExecuteScalar() == null)
                {
                    insert.ExecuteNonQuery();
                }
                else
                {
                    update.ExecuteNonQuery();
                }
            }

            sql = @"delete from {0}UserRole where UserID = @UserID and IsCustom = 0 and IsDomain = 0;";
            DataSource.ExecuteNonQuery(String.Format(sql, DataSource.SQLTablePrefix), dbTransaction, new[] { DataSource.CreateParameter("@UserID", DataSource.GetGuidValue(user.UserSecurity.ID)) });
        }

        protected virtual void UpdateUserProfile(UserEntity user, IDbTransaction dbTransaction)
        {
            string sql = @"update {0}UserProfile set FirstName = ?, LastName = ?, CompanyName = ?, Phone = ?, Fax = ?, State = ?, Address = ?, CountryCode = ?, CountryName = ?, GravatarEmail = ?, Culture = ?{1} where ID = ?;";

            var parameters = new List<IDbDataParameter>();
            parameters.Add(DataSource.CreateParameter("@FirstName", ToDBString(user.UserProfile.FirstName, 100)));
            parameters.Add(DataSource.CreateParameter("@LastName", ToDBString(user.UserProfile.LastName, 100)));
            parameters.Add(DataSource.CreateParameter("@CompanyName", ToDBString(user.UserProfile.CompanyName, 100)));
            parameters.Add(DataSource.CreateParameter("@Phone", ToDBString(user.UserProfile.Phone, 50)));
            parameters.Add(DataSource.CreateParameter("@Fax", ToDBString(user.UserProfile.Fax, 50)));
            parameters.Add(DataSource.CreateParameter("@State", ToDBString(user.UserProfile.State, 50)));
            parameters.Add(DataSource.CreateParameter("@Address", ToDBString(user.UserProfile.Address, 100)));
            parameters.Add(DataSource.CreateParameter("@CountryCode", ToDBString(user.UserProfile.CountryCode, 5)));
            parameters.Add(DataSource.CreateParameter("@CountryName", ToDBString(user.UserProfile.CountryName, 100)));
            parameters.Add(DataSource.CreateParameter("@GravatarEmail", ToDBString(user.UserProfile.GravatarEmail, 100)));
            parameters.Add(DataSource.CreateParameter("@Culture", ToDBString(user.UserProfile.Culture, 15)));

            string additionalParam = string.Empty;

            if (IsUserProfilePhoneNumbersSupported)
            {
                additionalParam += ", Workphone = ?, CellPhone = ?";
                parameters.Add(DataSource.CreateParameter("@Workphone", ToDBString(user.UserProfile.Workphone, 50)));
                parameters.Add(DataSource.CreateParameter("@CellPhone", ToDBString(user.UserProfile.CellPhone, 50)));
            }

            if (IsUserProfileJobTitleSupported)
            {
                additionalParam += ", JobTitle = ?, Department = ?";
                parameters.Add(DataSource.CreateParameter("@JobTitle", ToDBString(user.UserProfile.JobTitle, 200)));
                parameters.Add(DataSource.CreateParameter("@Department", ToDBString(user.UserProfile.Department, 200)));
            }

            // Update UserProfile
            sql = string.Format(sql, DataSource.SQLTablePrefix, additionalParam);
            parameters.Add(DataSource.CreateParameter("@ID", DataSource.GetGuidValue(user.UserProfile.ID)));
            DataSource.ExecuteNonQuery(sql, dbTransaction, parameters.ToArray());
        }

        /// <summary>
        /// Updates the security row by ID. For roles the name is also written. For users,
        /// AuthenticationType is written only when authentication types are supported and the
        /// user's server type is in SupportedServerUserTypes, and LoginEmail is written when
        /// supported. Repositories, Assigned and UserLicenceTypeMode follow when supported. For
        /// example, a role with repository and license support gets ", Name = ?, Repositories = ?,
        /// Assigned = ?" and the matching parameters in that order.
        /// </summary>
        protected virtual void UpdateUserSecurity(UserEntity user, IDbTransaction dbTransaction)
        {
            var sql = @"update {0}UserSecurity set IsAdministrator = ?, CanAdd = ?, CanDelete = ?, CanEdit = ?, IsEnabled = ?, CustomSecurity = ?, ModifiedDate = ?, ModifiedUserName = ?, ModifiedLoggedUserName = ?, HasAccessRDM = ?, HasAccessPVM = ?, HasAccessWeb = ?, HasAccessWebLogin = ?, HasAccessLauncher = ?, UPN = ?{1} where ID = ?;";

            var parameters = new List<IDbDataParameter>();

            parameters.AddRange(new[]
            {
                DataSource.CreateParameter("@IsAdministrator", user.UserSecurity.IsAdministrator),
                DataSource.CreateParameter("@CanAdd", user.UserSecurity.CanAdd),
                DataSource.CreateParameter("@CanDelete", user.UserSecurity.CanDelete),
                DataSource.CreateParameter("@CanEdit", user.UserSecurity.CanEdit),
                DataSource.CreateParameter("@IsEnabled", user.UserSecurity.IsEnabled),
                DataSource.CreateParameter("@CustomSecurity", user.UserSecurity.GetProtectCustomSecurity()),
                DataSource.CreateParameter("@ModifiedDate", DateTime.UtcNow),
                DataSource.CreateParameter("@ModifiedUsername", ToDBString(SecurityManager.CurrentWindowsUserName)),
                DataSource.CreateParameter("@ModifiedLoggedUserName", ToDBString(SecurityManager.CurrentLoggedUserName)),
                DataSource.CreateParameter("@HasAccessRDM", user.UserSecurity.HasAccessRDM),
                DataSource.CreateParameter("@HasAccessPVM", user.UserSecurity.HasAccessRDM),
                DataSource.CreateParameter("@HasAccessWeb", user.UserSecurity.HasAccessWeb),
                DataSource.CreateParameter("@HasAccessWebLogin", user.UserSecurity.HasAccessWebLogin),
                DataSource.CreateParameter("@HasAccessLauncher", user.UserSecurity.HasAccessLauncher),
                DataSource.CreateParameter("@UPN", user.UserSecurity.UPN)
            });

            var isRole = user.UserSecurity.UserType == UserType.Role;

            var additionalParam = string.Empty;

            if (isRole)
            {
                additionalParam += ", Name = ?";
                parameters.Add(DataSource.CreateParameter("@Name", user.UserSecurity.Name));
            }
            else
            {
                if (IsAuthenticationTypeSupported)
                {
                    var supportedTypes = DataSource.Security.SupportedServerUserTypes();
                    if (!supportedTypes.IsNullOrEmpty() && supportedTypes.Contains(user.UserSecurity.ServerUserType /* possibly assumed but the saved one is the one that matter */))
                    {
                        // This assignment runs before any append for a user, so nothing is
                        // overwritten. A blank or whitespace-only login email is stored as DBNull,
                        // whereas InsertUserSecurity stores a trimmed value.
                        additionalParam = ", AuthenticationType = ?";
                        parameters.Add(DataSource.CreateParameter("@AuthenticationType", user.UserSecurity.ServerUserType));
                    }
                }

                if (IsLoginEmailSupported)
                {
                    additionalParam += ", LoginEmail = ?";
                    var loginEmail = user.UserSecurity.LoginEmail.IsNullOrEmptyTrim() ? (object)DBNull.Value : user.UserSecurity.LoginEmail;
                    parameters.Add(DataSource.CreateParameter("@LoginEmail", loginEmail));
                }
            }

            if (IsRepositorySupported)
            {
                additionalParam += ", Repositories = ?";
                parameters.Add(DataSource.CreateParameter("@Repositories", user.UserSecurity.Repositories));
            }

            if (IsLicensesSupported)
            {
                additionalParam += ", Assigned = ?";
                parameters.Add(DataSource.CreateParameter("@Assigned", user.UserSecurity.Assigned));
            }

            if (IsUserLicenceTypeModeSupported)
            {
                additionalParam += ", UserLicenceTypeMode = ?";
                parameters.Add(DataSource.CreateParameter("@UserLicenceTypeMode", user.UserSecurity.UserLicenceType));
            }

            // Update UserSecurity
            sql = String.Format(sql, DataSource.SQLTablePrefix, additionalParam);
            parameters.Add(DataSource.CreateParameter("@ID", DataSource.GetGuidValue(user.UserSecurity.ID)));
            DataSource.ExecuteNonQuery(sql, dbTransaction, parameters.ToArray());
        }

        /// <summary>
        /// Never accepts without prompting, and Always fails for a null SecurityInfo and otherwise
        /// prompts. Any other setting returns false.
        /// </summary>
        public override bool ValidateOfflinePassword(SecurityInfo securityInfo)
        {
            switch (DataSource.Engine.DataSourceSettings.PromptForOfflinePassword)
            {
                case PromptForOfflinePassword.Never:
                    {
                        return true;
                    }
                case PromptForOfflinePassword.Always:
                    {
                        if (securityInfo == null) return false;
                        return PromptOfflinePassword(securityInfo);
                    }
            }

            return false;
        }

        /// <summary>
        /// Always accepts here. Subclasses can override it to really prompt for the offline
        /// password.
        /// </summary>
        internal virtual bool PromptOfflinePassword(SecurityInfo securityInfo)
        {
            return true;
        }

        public override bool ValidateUserName(string userName, bool integratedSecurity, bool isNew)
        {
            if (string.IsNullOrEmpty(userName))
            {
                return false;
            }

            if (!integratedSecurity && userName.Contains("\\") && isNew)
            {
                UIManager.ShowErrorMessage(MsgResources.TheUserNameIsInvalidUseTheWindowsAuthentication);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns true when the account row was inserted and false when an existing row was
        /// updated, which is the opposite sense to UpsertRepository.
        /// </summary>
        protected virtual bool UpsertUserAccount(UserEntity user, IDbTransaction dbTransaction)
        {
            var exists = UserAccountExists(user, dbTransaction);
            if (exists)
            {
                UpdateUserAccount(user, dbTransaction);
            }
            else
            {
                InsertUserAccount(user, dbTransaction);
            }

            return !exists;
        }

        /// <summary>
        /// Reports whether a different user (one with a different ID) already has this login email.
        /// An empty email is never considered in use.
        /// </summary>
        protected bool IsLoginEmailAlreadyInUsed(string userId, string loginEmail)
        {
            if (string.IsNullOrEmpty(loginEmail)) return false;

            var parameters = new[]
            {
                 DataSource.CreateParameter("@LoginEmail", loginEmail)
                ,DataSource.CreateParameter("@ID", DataSource.GetGuidValue(userId))
            };

            var sql = $@"select 1 from {DataSource.SQLTablePrefix}UserSecurity where LoginEmail = ? and ID <> ?;";

            return DataSource.ExecuteScalar<object>(String.Format(sql), parameters) != null;
        }

        /// <summary>
        /// Chooses the update or the insert from an existence check by security ID within the same
        /// transaction.
        /// </summary>
        protected virtual void UpsertUserSecurity(UserEntity user, IDbTransaction dbTransaction)
        {
            if (UserSecurityExists(user, dbTransaction))
            {
                UpdateUserSecurity(user, dbTransaction);
            }
            else
            {
                InsertUserSecurity(user, dbTransaction);
            }
        }

        /// <summary>
        /// Same choice for the profile, keyed on the profile ID rather than the user ID.
        /// </summary>
        protected virtual void UpsertUserProfile(UserEntity user, IDbTransaction dbTransaction)
        {
            if (UserProfileExists(user, dbTransaction))
            {
                UpdateUserProfile(user, dbTransaction);
            }
            else
            {
                InsertUserProfile(user, dbTransaction);
            }
        }

        /// <summary>
        /// The three existence checks below each test only the ID in their own table and run inside
        /// the caller's transaction, so rows inserted earlier in that transaction are seen.
        /// </summary>
        protected virtual bool UserAccountExists(UserEntity user, IDbTransaction dbTransaction)
        {
            var sql = @"select 1 from {0}UserAccount where ID = ?";
            var parameters = new[] { DataSource.CreateParameter("@ID", DataSource.GetGuidValue(user.UserAccount.ID)) };
            return DataSource.ExecuteScalar<object>(string.Format(sql, DataSource.SQLTablePrefix), dbTransaction, parameters) != null;
        }

        protected virtual bool UserProfileExists(UserEntity user, IDbTransaction dbTransaction)
        {
            var sql = @"select 1 from {0}UserProfile where ID = ?";
            var parameters = new[] { DataSource.CreateParameter("@ID", DataSource.GetGuidValue(user.UserProfile.ID)) };
            return DataSource.ExecuteScalar<object>(string.Format(sql, DataSource.SQLTablePrefix), dbTransaction, parameters) != null;
        }

        protected virtual bool UserSecurityExists(UserEntity user, IDbTransaction dbTransaction)
        {
            var sql = @"select 1 from {0}UserSecurity where ID = ?";
            var parameters = new[] { DataSource.CreateParameter("@ID", DataSource.GetGuidValue(user.UserSecurity.ID)) };
            return DataSource.ExecuteScalar<object>(string.Format(sql, DataSource.SQLTablePrefix), dbTransaction, parameters) != null;
        }

        /// <summary>
        /// Groups the link rows by user ID, then gives each user its group IDs merged with any
        /// groups it already held, with duplicates removed. Users with no link rows get an empty
        /// array, replacing whatever they held. For example, rows (u1, g1) and (u1, g2) and
        /// existing groups [g2] give u1 the groups [g1, g2].
        /// </summary>
        private static void PreLoadGroups<T>(DataTable dataTable, IEnumerable<T> entities) where T : UserEntity
        {
            var dicGroups = new Dictionary<Guid, List<string>>();
            foreach (DataRow row in dataTable.Rows)
            {
                var userInfoId = DataRowHelper.GetGuidField(row, "UserInfoID");
                if (!dicGroups.ContainsKey(userInfoId))
                {
                    dicGroups.Add(userInfoId, new List<string>());
                }

                dicGroups[userInfoId].Add(DataRowHelper.GetStringField(row, "GroupInfoID"));
            }

            foreach (T user in entities)
            {
                var id = user.UserSecurity.ID;
                if (!dicGroups.ContainsKey(id))
                {
                    user.Groups = new string[0];
                }
                else
                {
                    var groups = dicGroups[id];
                    if (user.Groups != null)
                    {
                        groups.AddRange(user.Groups);
                    }

                    user.Groups = groups.Distinct().ToArray();
                }
            }
        }

        /// <summary>
        /// Loads all repositories, or only one when repositoryID is a non-empty valid GUID. An
        /// empty or non-GUID value adds no filter and so returns every repository.
        /// </summary>
        private RepositoryEntity[] GetRepositories(string repositoryID)
        {
            var returnValue = new List<RepositoryEntity>();

            using (var conn = DataSource.CreateDbConnection())
            {
                DataSource.OpenConnection(conn);
                var parameters = new List<IDbDataParameter>();
                var hasRepositoryId = !string.IsNullOrEmpty(repositoryID) && StringUtils.IsGuid(repositoryID);

                var sql = @"select * from {0}Repository{1};"; 
                var whereClause = string.Empty;

                if(hasRepositoryId)
                {
                    whereClause = " where ID = @RepositoryID";
                    parameters.Add(DataSource.CreateParameter("@RepositoryID", DataSource.GetGuidValue(repositoryID)));
                }

                sql = string.Format(sql, DataSource.SQLTablePrefix, whereClause);
                var query = DataSource.GetData(sql, parameters.ToArray(), conn);

                foreach(DataRow row in query.Rows)
                {
                    returnValue.Add(RepositoryEntity.ToEntity(row));
                }

                return returnValue.ToArray();

            }
        }

        /// <summary>
        /// Inserts a repository row. Empty image bytes and missing settings are stored as DBNull,
        /// and the settings are stored as XML. Both dates take the current UTC time.
        /// </summary>
        private void InsertRepository(RepositoryEntity repository, IDbTransaction dbTransaction)
        {
            IDbDataParameter[] parameters = 
            { 
                DataSource.CreateParameter("@ID", DataSource.GetGuidValue(repository.ID)),
                DataSource.CreateParameter("@Name", repository.Name),
                DataSource.CreateParameter("@Description", repository.Description),
                DataSource.CreateParameter("@ImageBytes", DbType.Binary, repository.ImageBytes.IsNullOrEmpty() ? DBNull.Value : repository.ImageBytes),
                DataSource.CreateParameter("@ImageName", ToDBString(repository.ImageName)),
                DataSource.CreateParameter("@IsAllowedOffline", repository.IsAllowedOffline),
                DataSource.CreateParameter("@RepositorySettings", DbType.String, repository.RepositorySettings == null ? DBNull.Value : repository.RepositorySettings.ToXML()),
                DataSource.CreateParameter("@CreationDate", DateTime.UtcNow),
                DataSource.CreateParameter("@ModifiedDate", DateTime.UtcNow),
                DataSource.CreateParameter("@ModifiedUserName", ToDBString(CurrentLoggedUserName)),
                DataSource.CreateParameter("@ModifiedLoggedUserName", ToDBString(CurrentWindowsUserName))
            };

            var sql = @"INSERT INTO {0}Repository (ID, Name, Description, ImageBytes, ImageName, IsAllowedOffline, RepositorySettings, CreationDate, ModifiedDate, ModifiedUserName, ModifiedLoggedUserName) VALUES (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?);";

            DataSource.ExecuteNonQuery(string.Format(sql, DataSource.SQLTablePrefix), dbTransaction, parameters);
        }

        /// <summary>
        /// A null repository counts as not existing.
        /// </summary>
        private bool RepositoryExists(RepositoryEntity repository, IDbTransaction dbTransaction)
        {
            if(repository == null) return false;

            var parameters = new IDbDataParameter[] { DataSource.CreateParameter("@ID", DataSource.GetGuidValue(repository.ID)) };
            var sql = @"SELECT 1 FROM {0}Repository WHERE ID = ?";

            return DataSource.ExecuteScalar<object>(String.Format(sql, DataSource.SQLTablePrefix), dbTransaction, parameters) != null;
        }

        /// <summary>
        /// Looks for another repository, one with a different ID, already using this name. Renaming
        /// a repository to its own current name is therefore allowed.
        /// </summary>
        private bool RepositoryNameExists(RepositoryEntity repository, IDbTransaction dbTransaction)
        {
            if(repository == null) return false;

            var sql = @"SELECT 1 FROM {0}Repository WHERE ID <> ? AND Name = ?";
            var parameters = new[] { DataSource.CreateParameter("@ID", DataSource.GetGuidValue(repository.ID)), DataSource.CreateParameter("@Name", repository.Name) };


            return DataSource.ExecuteScalar<object>(string.Format(sql, DataSource.SQLTablePrefix), dbTransaction, parameters) != null;
        }

        /// <summary>
        /// Writes the content together with a freshly generated PersonalConnectionCacheID in its
        /// own transaction. Every save thus changes the ID returned by GetPrivateConnectionCacheID.
        /// Failures are rolled back, logged and shown, but not rethrown.
        /// </summary>
        private void UpdatePersonalConnections(string content)
        {
            using (var conn = DataSource.CreateDbConnection())
            {
                DataSource.OpenConnection(conn);

                using (var dbTransaction = conn.BeginTransaction())
                {
                    try
                    {
                        var sql = @"
UPDATE {0}UserAccount
SET PersonalConnections = ?,
    PersonalConnectionCacheID = ?
WHERE ID = ?;";
                        var parameters = new[] 
                        {
                            DataSource.CreateParameter("@PersonalConnections", content),
                            DataSource.CreateParameter("@PersonalConnectionCacheID", DataSource.GetGuidValue(Guid.NewGuid())),
                            DataSource.CreateParameter("@ID", DataSource.GetGuidValue(SecurityManager.UserInfoID))
                        };

                        DataSource.ExecuteNonQuery(String.Format(sql, DataSource.SQLTablePrefix), dbTransaction, parameters);

                        dbTransaction.Commit();
                    }
                    catch (Exception e)
                    {
                        Rollback(dbTransaction);
                        Parent.LogError(e, false);
                        UIManager.ShowValidationMessage(MsgResources.UnableToSavePersonalConnectionsCrLfCrLf + e.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Updates all editable repository columns by ID, storing images and settings as DBNull
        /// when absent, exactly as InsertRepository does. A null repository does nothing.
        /// </summary>
        private void UpdateRepository(RepositoryEntity repository, IDbTransaction dbTransaction)
        {
            if(repository == null) return;
            IDbDataParameter[] parameters = 
            { 
                DataSource.CreateParameter("@Name", repository.Name),
                DataSource.CreateParameter("@Description", repository.Description),
                DataSource.CreateParameter("@ImageBytes", DbType.Binary, repository.ImageBytes.IsNullOrEmpty() ? DBNull.Value : repository.ImageBytes),
                DataSource.CreateParameter("@ImageName", ToDBString(repository.ImageName)),
                DataSource.CreateParameter("@IsAllowedOffline", repository.IsAllowedOffline),
                DataSource.CreateParameter("@RepositorySettings", DbType.String, repository.RepositorySettings == null ? DBNull.Value : repository.RepositorySettings.ToXML()),
                DataSource.CreateParameter("@ModifiedDate", DateTime.UtcNow),
                DataSource.CreateParameter("@ModifiedUsername", ToDBString(CurrentWindowsUserName)),
                DataSource.CreateParameter("@ModifiedLoggedUserName", ToDBString(CurrentLoggedUserName)),
                DataSource.CreateParameter("@ID", DataSource.GetGuidValue(repository.ID))
            };

            var sql = @"UPDATE {0}Repository SET Name = ?, Description = ?, ImageBytes = ?, ImageName = ?, IsAllowedOffline = ?, RepositorySettings = ?, ModifiedDate = ?, ModifiedUsername = ?, ModifiedLoggedUserName = ? WHERE ID = ?;";

            DataSource.ExecuteNonQuery(string.Format(sql, DataSource.SQLTablePrefix), dbTransaction, parameters);
        }

        private void UpdateUserSettings()
        {
            using (var dbConnection = DataSource.CreateDbConnection())
            {
                DataSource.OpenConnection(dbConnection);

                using (var dbTransaction = dbConnection.BeginTransaction())
                {
                    try
                    {
                        // The settings value is protected with the user's ID as input before it is
                        // stored; Guid.Empty is used when there is no UserInfoID. The cache is
                        // reset only after a successful commit, so the next GetUser reloads the
                        // saved state.
                        var protectedContent = UserSecurityEntity.ProtectUserInformation(SecurityManager.UserInfoID ?? Guid.Empty, SecurityManager.CustomSecurity.UserSettingsValue);

                        var sql = @"
UPDATE {0}UserAccount
SET UserSettings = ?
WHERE ID = ?;";
                        var parameters = new[]
                        {
                            DataSource.CreateParameter("@UserSettings", protectedContent), DataSource.CreateParameter("@ID", DataSource.GetGuidValue(SecurityManager.UserInfoID))
                        };

                        DataSource.ExecuteNonQuery(string.Format(sql, DataSource.SQLTablePrefix), dbTransaction, parameters);

                        dbTransaction.Commit();

                        ResetUserCache();
                    }
                    catch (Exception ex)
                    {
                        Rollback(dbTransaction);
                        Parent.LogError(ex, false);
                        UIManager.ShowValidationMessage("{0}\r\n\r\n{1}".F(MsgResources.UnableToSaveUser, ex.Message));
                    }
                }
            }
        }

        /// <summary>
        /// Returns true when an existing repository was updated and false when a new one was
        /// inserted. SaveRepository uses false to add a root entry.
        /// </summary>
        private bool UpsertRepository(RepositoryEntity repository, IDbTransaction dbTransaction)
        {
            bool exists = RepositoryExists(repository, dbTransaction);

            if(exists)
            {
                UpdateRepository(repository, dbTransaction);
                return true;
            }
            else
            {
                InsertRepository(repository, dbTransaction);
                return false;
            }
        }

        /// <summary>
        /// Upserts the role's account row, then its security row. The return value comes from the
        /// security check (a row with UserType 1), not from the account check. It is true when the
        /// role already existed.
        /// </summary>
        private bool UpsertRole(RoleEntity role, IDbTransaction dbTransaction)
        {
            if (UserAccountExists(role, dbTransaction))
            {
                UpdateUserAccount(role, dbTransaction);
            }
            else
            {
                InsertUserAccount(role, dbTransaction);
            }

            if (RoleExists(role, dbTransaction))
            {
                UpdateUserSecurity(role, dbTransaction);
                return true;
            }
            else
            {
                InsertUserSecurity(role, dbTransaction);
                return false;
            }
        }
    }
}
