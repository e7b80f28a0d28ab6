/*
 * Stores connection data in a single SQLite database file, and handles where that file lives,
 * whether it is password-encrypted, and how it is created, copied or migrated. The
 * ConnectionString getter is the hub: it resolves the password, prompting through UIService
 * dialogs and checking each candidate with TestPassword, then hands it to BuildConnectionString.
 * Initialize must run before the data source is used. For an existing file it detects encryption
 * and switches to prompting; otherwise it creates and upgrades a new file through
 * InitializeDatabase. The cached ConnectionPassword is shared by every path that opens the
 * database, so ResetCredentialCache and ManagePassword decide what the next connection uses.
 */
using Daldevel.RemoteDesktopManager.Business.DataSources.SQLite;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Core.Graphics;
using Mono.Data.Sqlite;
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Serialization;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Services;
using Daldevel.Utils;


namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    using static Daldevel.RemoteDesktopManager.Kernel.Kernel;
    /// <summary>
    /// File-based data source whose settings (Database path, SafePassword, RequiresPassword,
    /// AlwaysAskForPassword) are persisted with the options, while the in-memory ConnectionPassword
    /// caches the password resolved for the current session.
    /// </summary>
    [Serializable]
    public sealed class SQLiteConnectionDataSource : DatabaseConnectionDataSource
    {
        /// <summary>
        /// Describes copying the SQLite file into the folder of the current options file during an
        /// edition migration, and repoints the data source at the copy.
        /// </summary>
        public class SQLiteEditionMigrationFileInformation : EditionMigrationFileInformation
        {
            /// <summary>
            /// Source and Destination are filled only when the data source is SQLite and both the
            /// options directory and the database file name are non-empty; otherwise they stay
            /// unset and Migrate does nothing.
            /// </summary>
            public SQLiteEditionMigrationFileInformation(BaseConnectionDataSource dataSource) : base(dataSource)
            {
                if (!(Datasource is SQLiteConnectionDataSource ds))
                    return;


                string directory = Path.GetDirectoryName(FileManager.CurrentOptionFileName);
                string fileName = Path.GetFileName(ds.Database);

                if (string.IsNullOrEmpty(directory) || string.IsNullOrEmpty(fileName))
                    return;

                Destination = Path.Combine(directory, fileName);
                Source = ds.Database;
            }

            /// <summary>
            /// Copies Source to Destination and switches Database to the copy, asking the user
            /// first when the destination already exists.
            /// </summary>
            public override void Migrate()
            {
                base.Migrate();

                if (Datasource == null || string.IsNullOrEmpty(Source) || string.IsNullOrEmpty(Destination))
                    return;

                if (Source == Destination)
                    return;

                // IsConflicted is captured before the dialog, so a conflicted file is skipped
                // unless the user explicitly answers Yes; Cancel and No both count as skip.
                bool overwrite = false;
                bool originalIsConflicted = IsConflicted;
                if (IsConflicted)
                {
                    string msg = string.Format(MsgResources.TheFileXAlreadyExistsInTheDestinationFolderWhatWillYouDoWithIt, Path.GetFileName(Source));

                    if (UIManager.ShowYesNoCancelMessage(null, msg, MsgResources.OverwriteTheFile, MsgResources.SkipTheFile) == DialogResult.Yes)
                    {
                        overwrite = true;
                    }
                }

                if (originalIsConflicted && !overwrite)
                    return;

                // When there was no conflict, overwrite stays false, so File.Copy throws if the
                // destination appeared in the meantime instead of silently replacing it.
                File.Copy(Source, Destination, overwrite);

                if (!(Datasource is SQLiteConnectionDataSource ds))
                    return;
                // Database is only changed after a successful copy, so a failed copy leaves the
                // data source pointing at the original file.
                ds.Database = Destination;
            }

        }

        /// <summary>
        /// Result of the last Initialize call: true once the file exists or was created
        /// successfully.
        /// </summary>
        private bool initialized;

        /// <summary>
        /// Characters a database password may not contain; checked by ValidatePassword and listed
        /// for the user by ForbiddenCharacters.
        /// </summary>
        private readonly static string[] forbiddenPasswordCharacters = { ";" };
        
        /// <summary>
        /// Quotes each forbidden character and joins them with commas; with the single ";" entry
        /// the loop builds "';' ", which TrimEnd turns into "';'". With two entries, Replace would
        /// turn "';' '='" into "';', '='".
        /// </summary>
        public static string ForbiddenCharacters
        {
            get
            {
                string result = string.Empty;

                foreach (string character in forbiddenPasswordCharacters)
                    result += $"'{character}' ";

                return result.TrimEnd().Replace(" ", ", ");
            }
        }

        #region Properties

        /// <summary>
        /// Getter with side effects: it can hide the wait progress, show login dialogs, and set
        /// ConnectionPassword before building the string.
        /// </summary>
        public override string ConnectionString
        {
            get
            {
                if (RequiresPassword)
                {
                    // Prompting happens only when the user must always type the password and
                    // nothing is cached yet for this session; once a valid password is cached,
                    // later reads reuse it.
                    if (AlwaysAskForPassword && StringUtils.IsNullOrEmpty(ConnectionPassword))
                    {
                        // Don't show the progress bar yet
                        UIManager.HideWaitProgress();

                        // Repeats until a password passes TestPassword; the only way out without
                        // one is the UserCancelConnectionException thrown when a dialog is
                        // cancelled.
                        while (true)
                        {
                            string password;

                            // A missing file means a new database, so the user picks a password
                            // through the change-password dialog instead of the login dialog, and
                            // it is not tested because there is nothing to open yet.
                            if (!File.Exists(DatabasePathExpanded))
                                password = ManagePassword();
                            else
                                password = PromptPassword();

                            string invalid = string.Empty;
                            if (File.Exists(DatabasePathExpanded)) 
                                invalid = TestPassword(password);
                            
                            if (!string.IsNullOrEmpty(invalid))
                            {
                                // Detailed SQLite error text is appended only at Warning debug
                                // level or on a development computer; otherwise just the generic
                                // message is shown.
                                if (OptionManager.Options.IsDebugLevel(DebugLevel.Warning) || SystemManager.IsDevelopmentComputer)
                                    UIManager.ShowErrorMessage(MsgResources.TheDatabasePasswordIsInvalid + EnvironmentUtils.NewLine + EnvironmentUtils.NewLine + invalid);
                                else
                                    UIManager.ShowErrorMessage(MsgResources.TheDatabasePasswordIsInvalid);
                            }
                            else
                            {
                                ConnectionPassword = password.ToSecureString();
                                break;
                            }
                        }
                    }
                    else if (StringUtils.IsNullOrEmpty(ConnectionPassword))
                    {
                        // Without always-ask, the stored Password is decoded once and cached for
                        // the rest of the session.
                        ConnectionPassword = Password.ToSecureString();
                    }
                }

                // When RequiresPassword is false, whatever is cached in ConnectionPassword is
                // still used; an empty value means BuildConnectionString adds no password.
                return BuildConnectionString(ConnectionPassword.FromSecureString());
            }
        }

        /// <summary>
        /// Uses the local machine clock, since a file database has no server clock to query.
        /// </summary>
        public override DateTime CurrentUtcTime => DateTime.UtcNow;

        /// <summary>
        /// Database may contain variables that VariableManager expands, so file-system checks and
        /// the connection string use this form, not the raw Database value.
        /// </summary>
        public string DatabasePathExpanded => VariableManager.ExpandEnvironmentVariables(Database);
        
        public override DataSourceCategory DataSourceCategory => DataSourceCategory.File;

        public override DataSourceType DataSourceType => DataSourceType.SQLite;

        public override DataSourceUsage DataSourceUsage => DataSourceUsage.Writable;

        /// <summary>
        /// True while no database path is set, so SetDefaultSettings must supply one before use.
        /// </summary>
        [XmlIgnore]
        public override bool DefaultSettingsRequired => string.IsNullOrWhiteSpace(Database);

        public override string Description => String.Format(MsgResources.SQLiteConnectionDataSourceDescriptionFormat, base.Description, this.Database);

        public override bool IsAccessRequestSupported => false;

        public override bool IsAdvancedDataSource => true;

        public override bool IsDataSourceSettingsSupported => false;

        public override IImage DashboardImageLarge => ImageResources.DashboardSQLiteLarge;

        public override IImage ImageLarge => ImageResources.DataSourceSQLiteLarge;

        public override IImage ImageSmall => ImageResources.DataSourceSQLiteSmall;

        [XmlIgnore]
        public string Password
        {
            // The plain password is never stored; SafePassword holds the encoded form, produced
            // and read back through UnsafeEncryptionManager with Key(). An empty string clears it
            // instead of encoding.
            get => string.IsNullOrEmpty(SafePassword) ? String.Empty : UnsafeEncryptionManager.Deobfuscate(SafePassword, Key());
            set
            {
                if (string.IsNullOrEmpty(value))
                    SafePassword = string.Empty;
                else
                    SafePassword = UnsafeEncryptionManager.Obfuscate(value, Key());
            }
        }

        // This is deprecated, but the database password can be either blank or required, RequiresPassword will 
        // determine if the database is accessed using a password.
        public bool RequiresPassword { get; set; } = false;

        public string SafePassword { get; set; }
        
        public override ServerType ServerType => ServerType.DataBase;

        public override bool SupportBackup => true;

        public override bool SupportDatabaseDiagnostic => true;

        public override bool SupportDataSourceInfoHtml => true;

        public override bool SupportLastUsageLogs => true;

        public override bool SupportOfflineMode => false;

        public override bool SupportPackDataSource => true;

        public override bool SupportStoredDataSourceSettings => false;

        public override string SvgName => SvgNames.SQLite;

        public override string TypeName => BusinessResources.DataSourceType_SQLite;

        protected override bool SupportAttachmentCount => true;

        #endregion

        /// <summary>
        /// Used only when the file does not exist yet: lets the user choose the password for the
        /// new database, and cancelling aborts the connection attempt.
        /// </summary>
        private string ManagePassword()
        {
            ISQLiteLoginResult result = UIService.ShowSQLiteChangePassword(true);
             
            if (result.Cancel)
                throw new UserCancelConnectionException();

            return result.Password;
        }

        /// <summary>
        /// Asks for the password of an existing file; cancelling aborts the connection attempt with
        /// UserCancelConnectionException.
        /// </summary>
        private string PromptPassword()
        {
            ISQLiteLoginResult result = UIService.ShowSQLiteLogin();

            if (result.Cancel)
                throw new UserCancelConnectionException();

            return result.Password;
        }

        #region Methods       

        /// <summary>
        /// New data sources update silently, allow 60 seconds per command and are never in offline
        /// mode, which this type does not support.
        /// </summary>
        public SQLiteConnectionDataSource()
        {
            SilentUpdate = true;
            CommandTimeout = 60;
            OfflineMode = OfflineMode.None;
        }

        /// <summary>
        /// Builds the provider connection string for the expanded path, adding the password only
        /// when it is non-empty, then lets InjectAdvancedSettings apply the user's advanced
        /// parameters.
        /// </summary>
        private string BuildConnectionString(string password)
        {
            var connectionStringBuilder = new SqliteConnectionStringBuilder 
            {
                DataSource = DatabasePathExpanded
            };

            InitializeDateTime(connectionStringBuilder);
            
            if (!string.IsNullOrEmpty(password))
                connectionStringBuilder.Password = password;
                
            return InjectAdvancedSettings(connectionStringBuilder.ConnectionString);
        }

        private void InitializeDateTime(SqliteConnectionStringBuilder builder)
        {
        }

        /// <summary>
        /// Changes the password of an existing database from the UI. Reading ds.ConnectionString
        /// may itself prompt for the current password first. Cancelling the dialog returns without
        /// touching any state.
        /// </summary>
        public static void ManagePassword(BaseConnectionDataSource baseConnectionDataSource)
        {
            if(!(baseConnectionDataSource is SQLiteConnectionDataSource ds))
                return;
            
            ISQLiteLoginResult result = UIService.ShowSQLiteChangePassword(false);

            if (result.Cancel)
                return;

            var newPassword = result.Password.ToSecureString();

            // Settings are updated only when SQLiteHelper reports that the file's password really
            // changed, so a failure leaves the stored and cached passwords consistent with the
            // file.
            if (SQLiteHelper.ChangePassword(ds.ConnectionString, newPassword))
            {
                // An empty new password removes encryption, so RequiresPassword follows whether
                // the new password is empty.
                ds.RequiresPassword = !string.IsNullOrEmpty(newPassword.FromSecureString());
                ds.ConnectionPassword = newPassword;

                // With always-ask, the stored password is cleared so only the session cache holds
                // it; otherwise it is persisted for automatic use.
                if (!ds.AlwaysAskForPassword)
                    ds.Password = newPassword.FromSecureString();
                else
                    ds.Password = null; //clean up the deprecated password;

                if (newPassword == StringUtils.EmptySecureString)
                {
                    //in the case the password is blank, user can not have the 
                    //AlwaysAskForPassword sticky on a blank password.
                    ds.AlwaysAskForPassword = false;
                }

                OptionManager.SaveOptions();
            }

            // Control states are refreshed whether or not the change succeeded, but not after a
            // cancel.
            UIService.FrmMain.SetControlStates();
        }

        /// <summary>
        /// Returns an empty string when the connection opens and the exception message otherwise,
        /// so callers test for emptiness rather than catching.
        /// </summary>
        public static string TestConnectionString(string connectionString)
        {
            using (var conn = new SqliteConnection(connectionString))
            {
                try
                {
                    conn.Open();
                    return string.Empty;
                }
                catch (Exception e)
                {
                    return e.Message;
                }
            }
        }

        /// <summary>
        /// Rejects a password containing any forbidden character; for example "a;b" returns false.
        /// </summary>
        public static bool ValidatePassword(string password)
        {
            return !forbiddenPasswordCharacters.Any(password.Contains);
        }

        /// <summary>
        /// Copies this instance's settings into the given data source (from this to the argument),
        /// including the cached session password; a non-SQLite target gets only the base settings.
        /// </summary>
        public override void Assign(BaseConnectionDataSource dataSource)
        {
            base.Assign(dataSource);

            if (!(dataSource is SQLiteConnectionDataSource ds))
                return;
            
            ds.Database = Database;
            ds.SafePassword = SafePassword;
            ds.AlwaysAskForPassword = AlwaysAskForPassword;
            ds.ConnectionPassword = ConnectionPassword;
            ds.CommandTimeout = CommandTimeout;
            ds.AdvancedParameters = AdvancedParameters;
            ds.RequiresPassword = RequiresPassword;
        }

        /// <summary>
        /// Clears the stored password in addition to the base credentials, leaving RequiresPassword
        /// unchanged.
        /// </summary>
        public override void ClearCredentials()
        {
            base.ClearCredentials();
            Password = string.Empty;
        }

        public override IDbConnection CreateDbConnection(string connectionString) => new SqliteConnection(connectionString);

        /// <summary>
        /// Removes the stored password and forces a prompt on the next connection.
        /// </summary>
        public override void DisableDataSourcePassword()
        {
            base.DisableDataSourcePassword();

            SafePassword = string.Empty;
            AlwaysAskForPassword = true;
        }

        /// <summary>
        /// Reads the ConnectionCacheID GUID from the first DatabaseInfo row and returns it as text.
        /// </summary>
        public override string GetConnectionCacheID()
        {
            return ExecuteScalar<Guid>("SELECT ConnectionCacheID FROM DatabaseInfo LIMIT 1").ToString();
        }

        public override string GetDataSourceFileName()
        {
            return DatabasePathExpanded;
        }

        public override string GetErrorMessageInformation()
        {
            return "Database path: " + DatabasePathExpanded;
        }
        /// <summary>
        /// Returns the helper that copies this file during an edition migration.
        /// </summary>
        public override BaseConnectionDataSource.EditionMigrationFileInformation GetMigrationInformation()
        {
            return new SQLiteEditionMigrationFileInformation(this);
        }


        public override byte[][] GetServerVersions()
        {
            return null;
        }

        /// <summary>
        /// A SqliteException while loading is logged and reported to the user, and true tells the
        /// caller the error is handled; other exceptions go to the base handler.
        /// </summary>
        public override bool HandleLoadError(Exception ex)
        {
            if (ex is SqliteException)
            {
                LogManager.LogDebug(ex, false, true);
                UIManager.ShowErrorMessage(MsgResources.UnableToLoadTheSQLiteDataSourceTheSavedMasterKeyIsInvalid);
                
                return true;
            }

            return base.HandleLoadError(ex);
        }

        /// <summary>
        /// Must run before the data source is used: an existing file is accepted as is, a missing
        /// one is created.
        /// </summary>
        public override bool Initialize()
        {
            base.Initialize();

            if (File.Exists(DatabasePathExpanded))
            {
                initialized = true;
                // Opens the file with an empty password; SQLite's "file is encrypted or is not a
                // database" error means the file is encrypted, so both flags are switched on and
                // ConnectionString will prompt.
                if (!RequiresPassword && TestPassword(string.Empty).Contains("file is encrypted or is not a database")) {
                    //password is required
                    RequiresPassword = true;
                    AlwaysAskForPassword = true;
                }
            }
            else
            {
                // Creation failures, including a user cancel, leave initialized false.
                initialized = InitializeDatabase();
            }

            return initialized;
        }

        /// <summary>
        /// Offline mode is reset to None after the base migration because this type reports no
        /// offline support.
        /// </summary>
        public override void Migrate()
        {
            base.Migrate();

            if (OfflineMode != OfflineMode.None)
            {
                OfflineMode = OfflineMode.None;
            }
        }
        /// <summary>
        /// Copies the file into the local application directory under the same name and repoints
        /// Database; returns false when CanMigrateStandardFile refuses or the copy fails.
        /// </summary>
        public override bool MigrateStandardEdition()
        {
            string currentDatabasePath = Path.GetFullPath(VariableManager.ExpandEnvironmentVariables(DatabasePathExpanded));
            string newDatabasePath = Path.GetFullPath(VariableManager.ExpandEnvironmentVariables(FileUtils.Combine(FileManager.LocalApplicationDirectory, Path.GetFileName(Database))));

            if (!CanMigrateStandardFile(currentDatabasePath, newDatabasePath))
                return false;
            try
            {
                // File.Copy does not overwrite, so an existing file at the new path makes the copy
                // fail, which is logged silently and reported as false.
                File.Copy(currentDatabasePath, newDatabasePath);
                this.Database = newDatabasePath;
                return true;
            }
            catch (Exception e)
            {
                LogManager.LogSilentError(e, true);
                return false;
            }
        }
        /// <summary>
        /// Rewrites all given connections inside one transaction, so either all are saved or, after
        /// a rollback, none are.
        /// </summary>
        public override bool ReSaveConnections(Connection[] connections, DataSourceSettings dataSourceSettings)
        {
            using (IDbConnection conn = CreateDbConnection())
            {
                if (conn == null)
                    return false;

                // Opening happens outside the try block, so a failure to open propagates to the
                // caller instead of returning false.
                OpenConnection(conn);

                IDbTransaction trans = conn.BeginTransaction();

                try
                {
                    SaveConnections(connections, trans, Engine.SecurityProvider);

                    trans.Commit();

                    return true;
                }
                catch (Exception e)
                {
                    // The full exception text, not just its message, is shown to the user.
                    Rollback(trans);
                    UIManager.ShowErrorMessage(e.ToString());
                    return false;

                }
                finally
                {
                    trans?.Dispose();
                }

            }
        }

        /// <summary>
        /// Drops the session password and the cache ID, so the next ConnectionString read prompts
        /// again or reloads the stored Password.
        /// </summary>
        public override void ResetCredentialCache()
        {
            ConnectionPassword = StringUtils.EmptySecureString;
            ConnectionCacheID = string.Empty;
        }

        /// <summary>
        /// Empties the Connections table and then saves the given connections one by one; returns
        /// false if the table cannot be cleared.
        /// </summary>
        public override bool? RestoreConnections(Connection[] connections)
        {
            using (IDbConnection conn = CreateDbConnection())
            {
                if (conn == null) return false;

                OpenConnection(conn);
                try
                {
                    // The delete runs on its own connection, which is disposed before the saves
                    // start, so the saves are not part of the same transaction.
                    ExecuteNonQuery(@"
    DELETE FROM Connections ", conn);
                }
                catch
                {
                    return false;
                }
            }

            foreach (var connection in connections)
                SaveConnection(connection);

            return true;
        }

        /// <summary>
        /// Places the database in the default data source directory, picking the first free name:
        /// Connections.db, then Connections1.db, Connections2.db and so on.
        /// </summary>
        public override void SetDefaultSettings()
        {
            base.SetDefaultSettings();

            string expandedFilename = 
                Path.Combine(FileManager.DataSourceDefaultDirectory, "Connections.db");

            int renameAttempts = 0;

            // Each existence check expands variables in the candidate path, so a file already
            // present under the expanded name is never reused.
            while (File.Exists(VariableManager.ExpandEnvironmentVariables(expandedFilename)))
            {
                expandedFilename = 
                    Path.Combine(FileManager.DataSourceDefaultDirectory, $"Connections{++renameAttempts}.db");
            }

            Database = expandedFilename;
        }

        /// <summary>
        /// SQLite limits rows with a trailing LIMIT clause; a count below 1 is raised to 1, so
        /// SQLLimit(0) yields " LIMIT 1 ".
        /// </summary>
        internal override string SQLLimit(int count = 1)
        {
            if (count < 1)
                count = 1;

            return $" LIMIT {count} ";
        }

        protected override HandbookSubDataSource CreateHandbookSubDataSource()
        {
            return new SQLiteHandbookSubDataSource();
        }

        protected override AttachmentSubDataSource CreateAttachmentSubDataSource() => new SQLiteAttachmentSubDataSource();
        
        protected override IDbDataAdapter CreateDbDataAdapter(IDbCommand dbCommand)
        {
            // In case the project references Microsoft.Data.Sqlite package in addition to
            // Mono.Data.SQlite this cast to SqliteCommand will fail. If you put a breakpoint in Microsoft.Data.Sqlite
            // and you catch it it means the project is referencing the wrong Sqlite dll.
            return new SqliteDataAdapter { SelectCommand = dbCommand as SqliteCommand };
        }

        protected override InformationSubDataSource CreateInformationSubDataSource() => new SQLiteInformationSubDataSource();

        protected override LogSubDataSource CreateLogSubDataSource() => new SQLiteLogSubDataSource();

        protected override IDbDataParameter CreateParameter()
        {
            return new SqliteParameter();
        }

        protected override SecuritySubDataSource CreateSecuritySubDataSource() => new SQLiteSecuritySubDataSource();

        protected override TodoSubDataSource CreateTodoSubDataSource() => new SQLiteTodoSubDataSource();

        #endregion

        #region Private Methods
        /// <summary>
        /// Supplies the key used to encode and decode SafePassword; a different key would no longer
        /// decode previously saved values to the same password.
        /// </summary>
        private static string Key()
        {
            return "OBFUSCATION_KEY_PLACEHOLDER";
        }

        /// <summary>
        /// Creates and sets up a new database file, reporting problems to the user and returning
        /// false rather than throwing.
        /// </summary>
        private bool InitializeDatabase()
        {
            try
            {
                if (string.IsNullOrEmpty(Database))
                {
                    UIManager.ShowErrorMessage(MsgResources.TheDatabaseFilenameIsRequired);
                    return false;
                }

                // Refuses to create over an existing database, so an existing file is never
                // reinitialized.
                if (SQLiteHelper.DatabaseExists(Database, ConnectionString))
                {
                    UIManager.ShowValidationMessage(MsgResources.DatabaseAlreadyExists);
                    return false;
                }

                // The empty file must exist before SetPassword and the init script can connect to
                // it.
                SqliteConnection.CreateFile(DatabasePathExpanded);

                if(RequiresPassword)
                    SQLiteHelper.SetPassword(ConnectionString);
                
                //Init databes need to be without encryption (to support password set but never use it)
                SQLiteHelper.ExecuteNonQuery(ConnectionString, Upgrader.DBScriptInit, false);
                // After the init script, Upgrader brings the new schema up to the current version.
                Upgrader.Upgrade(true);
                return true;
            }
            catch (Exception e)
            {
                // A user cancel, for example from a password dialog reached through
                // ConnectionString, ends quietly without logging or a message.
                if (ErrorManager.IsException<UserCancelConnectionException>(e))
                    return false;

                LogManager.LogError(e);
                UIManager.ShowValidationMessage(MsgResources.UnableToCreateDatabaseCrLfCrLf + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Tries a password against the existing file and returns an empty string on success or the
        /// error message on failure; Initialize and the ConnectionString getter rely on this
        /// convention.
        /// </summary>
        private string TestPassword(string password)
        {
            try
            {
                using (IDbConnection conn = CreateDbConnection(BuildConnectionString(password)))
                {
                    // Opening the connection may succeed even with a wrong key; the query forces
                    // SQLite to read the file, which is where a wrong password or corruption
                    // surfaces.
                    conn.Open();
                    //Check password
                    ExecuteScalar("SELECT 1 FROM sqlite_master limit 1;", conn);
                    
                    return string.Empty;
                }
            }
            catch(Exception e)
            {
                // A password might be required with a different password or the db is corrupted
                LogManager.LogDebug(e, false, true);
                return e.Message;
            }
        }
        #endregion
    }
}
