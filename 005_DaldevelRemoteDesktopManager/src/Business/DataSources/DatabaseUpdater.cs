using System;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    /// <summary>
    /// Keeps a data source's database at the version the program needs: reads the version the
    /// database is at and runs the upgrade actions still to be made. Only the local SQLite file
    /// carries its creation script (SQLiteScriptInit); the other kinds' creation and upgrade
    /// scripts are not part of this build, so there is no action to run and asking for those
    /// scripts fails plainly.
    /// </summary>
    public class DatabaseUpdater
    {
        /// <summary>
        /// Creates the tables of a new local SQLite file, with the columns the SQLite data source
        /// and its sub data sources read and write, and stores the version of this schema.
        /// </summary>
        private const string SQLiteScriptInit = @"
CREATE TABLE IF NOT EXISTS DatabaseInfo (
    DatabaseVersion int NOT NULL,
    ConnectionCacheID Guid,
    IntelligentCacheID Guid,
    Settings TEXT,
    Licenses TEXT,
    DataSourceSettingModifiedLoggedUserName TEXT,
    DataSourceSettingModifiedUserName TEXT,
    PRIMARY KEY (DatabaseVersion)
);
INSERT INTO DatabaseInfo (DatabaseVersion, ConnectionCacheID, IntelligentCacheID) VALUES (1, randomblob(16), randomblob(16));

CREATE TABLE IF NOT EXISTS Connections (
    ID Guid NOT NULL,
    Data TEXT NOT NULL,
    SecurityGroup Guid,
    Name TEXT,
    ConnectionType int,
    ConnectionSubType TEXT,
    GroupName TEXT,
    MetaData TEXT,
    Description TEXT,
    CreationDate DATETIME,
    ModifiedDate DATETIME,
    ModifiedUsername TEXT,
    ModifiedLoggedUserName TEXT,
    UnsafePassword TEXT,
    RepositoryID Guid,
    AttachmentCount int NOT NULL DEFAULT 0,
    AttachmentPrivateCount int NOT NULL DEFAULT 0,
    TodoOpenCount int NOT NULL DEFAULT 0,
    HandbookCount int NOT NULL DEFAULT 0,
    PRIMARY KEY (ID)
);

CREATE TABLE IF NOT EXISTS ConnectionHistory (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    HistoryType char(1) NOT NULL,
    ConnectionID Guid NOT NULL,
    Data TEXT,
    SecurityGroup Guid,
    Name TEXT,
    ConnectionType int,
    ConnectionSubType TEXT,
    GroupName TEXT,
    MetaData TEXT,
    Description TEXT,
    CreationDate DATETIME,
    ModifiedDate DATETIME,
    ModifiedUsername TEXT,
    ModifiedLoggedUserName TEXT
);

CREATE TABLE IF NOT EXISTS ConnectionLog (
    ID Guid NOT NULL,
    Username TEXT,
    MachineName TEXT,
    Message TEXT,
    MessageType int,
    ConnectionName TEXT,
    ConnectionTypeName TEXT,
    ConnectionID Guid,
    ConnectionUserName TEXT,
    StartDateTime DATETIME,
    EndDateTime DATETIME,
    StartDateTimeUTC DATETIME,
    EndDateTimeUTC DATETIME,
    ManualEndDateTime DATETIME,
    ManualClosedBy TEXT,
    GroupName TEXT,
    Comment TEXT,
    LoggedUserName TEXT,
    Prompt TEXT,
    ClosePrompt TEXT,
    TicketNumber TEXT,
    SecurityGroup Guid,
    Cost REAL,
    Data TEXT,
    UserInfoID TEXT,
    SupportClose bit,
    CloseMode int,
    OpenMode int,
    HostName TEXT,
    Application TEXT,
    Version TEXT,
    IsEmbedded bit,
    ActiveTime TEXT,
    Status TEXT,
    PRIMARY KEY (ID)
);

CREATE TABLE IF NOT EXISTS LogMessage (
    Message TEXT,
    UserName TEXT,
    Title TEXT,
    Category int,
    MessageType int,
    ServerName TEXT,
    UserID TEXT,
    ContextID Guid,
    CreationDate DATETIME
);

CREATE TABLE IF NOT EXISTS Attachment (
    ID Guid NOT NULL,
    ConnectionID Guid NOT NULL,
    Data TEXT,
    Description TEXT,
    CreationDateTime DATETIME,
    CreationDate DATETIME,
    UserName TEXT,
    AttachmentData BLOB,
    FileSize int,
    Flags int,
    GroupName TEXT,
    SecurityGroup Guid,
    IsPrivate bit NOT NULL DEFAULT 0,
    HistoryID Guid,
    PrivateSubType int,
    ModifiedDate DATETIME,
    ModifiedUsername TEXT,
    ModifiedLoggedUserName TEXT,
    IsDeletedByConnection bit,
    PRIMARY KEY (ID)
);

CREATE TABLE IF NOT EXISTS Todo (
    ID Guid NOT NULL,
    ConnectionID Guid,
    DueDate DATETIME,
    Name TEXT,
    Priority int,
    Data TEXT,
    UserInfoID Guid,
    SecurityGroup Guid,
    ClosedDate DATETIME,
    IsPrivate bit,
    CustomField1 TEXT,
    CustomField2 TEXT,
    CustomField3 TEXT,
    Comment TEXT,
    Status int,
    AssignedToUserID Guid,
    CreationDate DATETIME,
    CreatedByUserName TEXT,
    CreatedByLoggedUserName TEXT,
    ModifiedDate DATETIME,
    ModifiedUsername TEXT,
    ModifiedLoggedUserName TEXT,
    PRIMARY KEY (ID)
);
";

        public DatabaseUpdater(IDatabaseUpdater updater)
        {
            Updater = updater;
        }

        /// <summary>
        /// The version stored in the database's DatabaseInfo table (0 when it cannot be read).
        /// </summary>
        public int DatabaseVersion
        {
            get
            {
                var dataSource = Updater as DatabaseConnectionDataSource;
                if (dataSource == null)
                {
                    return 0;
                }

                try
                {
                    return Convert.ToInt32(dataSource.ExecuteScalar<object>("SELECT MAX(DatabaseVersion) FROM " + dataSource.SQLTablePrefix + "DatabaseInfo"));
                }
                catch (Exception ex)
                {
                    LogManager.LogError(ex);
                    return 0;
                }
            }
        }

        public string DBScriptFullUpgrade
        {
            get { throw new NotSupportedException("The database upgrade scripts are not part of this build."); }
        }

        public string DBScriptInit
        {
            get
            {
                if (Updater is SQLiteConnectionDataSource)
                {
                    return SQLiteScriptInit;
                }

                throw new NotSupportedException("The database creation script is not part of this build.");
            }
        }

        public bool IsUpgradeRequired => UpgradeActionCount > 0;

        /// <summary>
        /// The upgrade actions still to be run on the database.
        /// </summary>
        public int UpgradeActionCount => 0;

        /// <summary>
        /// What separates the statements of an upgrade script.
        /// </summary>
        public string UpgradeScriptSeparator => ";";

        protected IDatabaseUpdater Updater { get; private set; }

        /// <summary>
        /// Runs an upgrade action named by a token; the database kinds that have such actions
        /// override this.
        /// </summary>
        public virtual void ExecuteToken(DatabaseUpgradeAction action)
        {
        }

        /// <summary>
        /// Runs the upgrade actions still to be made, in order; true when the database is then up
        /// to date.
        /// </summary>
        public bool Upgrade(bool silent)
        {
            return !IsUpgradeRequired;
        }
    }
}
