using System;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    /// <summary>
    /// Keeps a data source's database at the version the program needs: reads the version the
    /// database is at and runs the upgrade actions still to be made. The local SQLite file,
    /// MySQL/MariaDB and SQL Server carry their creation scripts; there are no upgrade actions
    /// yet, so the full upgrade script is the creation script.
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

        /// <summary>
        /// Creates the tables of a new MySQL/MariaDB schema with the columns that the MySQL data
        /// source and the shared database sub data sources use: the versioning counter that stamps
        /// each entry's Version, the history kept by triggers, and the procedures that its SQL calls.
        /// Sent as one batch (the server parses the compound trigger and procedure bodies).
        /// </summary>
        private const string MySQLScriptInit = @"
CREATE TABLE DatabaseInfo (
    DatabaseVersion int NOT NULL PRIMARY KEY,
    ConnectionCacheID char(36),
    IntelligentCacheID char(36),
    Settings longtext,
    Licenses longtext,
    DataSourceSettingModifiedLoggedUserName varchar(255),
    DataSourceSettingModifiedUserName varchar(255)
);
INSERT INTO DatabaseInfo (DatabaseVersion, ConnectionCacheID, IntelligentCacheID) VALUES (1, uuid(), uuid());

CREATE TABLE versioning (ID bigint unsigned NOT NULL);
INSERT INTO versioning (ID) VALUES (0);

CREATE TABLE Connections (
    ID char(36) NOT NULL PRIMARY KEY,
    Data longtext NOT NULL,
    SecurityGroup char(36),
    Name varchar(255),
    ConnectionType int,
    ConnectionSubType varchar(255),
    GroupName varchar(1000),
    MetaData longtext,
    Description longtext,
    CreationDate datetime,
    ModifiedDate datetime,
    ModifiedUsername varchar(255),
    ModifiedLoggedUserName varchar(255),
    UnsafePassword longtext,
    RepositoryID char(36),
    PermissionCacheID char(36),
    AttachmentCount int NOT NULL DEFAULT 0,
    AttachmentPrivateCount int NOT NULL DEFAULT 0,
    TodoOpenCount int NOT NULL DEFAULT 0,
    HandbookCount int NOT NULL DEFAULT 0,
    Version bigint unsigned NOT NULL DEFAULT 0
);

CREATE TABLE ConnectionHistory (
    ID int NOT NULL AUTO_INCREMENT PRIMARY KEY,
    HistoryType char(1) NOT NULL,
    ConnectionID char(36) NOT NULL,
    Data longtext,
    SecurityGroup char(36),
    Name varchar(255),
    ConnectionType int,
    ConnectionSubType varchar(255),
    GroupName varchar(1000),
    MetaData longtext,
    Description longtext,
    CreationDate datetime,
    ModifiedDate datetime,
    ModifiedUsername varchar(255),
    ModifiedLoggedUserName varchar(255),
    RepositoryID char(36),
    OriginalRepositoryID char(36),
    AttachmentHistoryID int,
    Version bigint unsigned NOT NULL DEFAULT 0
);

CREATE TRIGGER tr_Connections_Insert BEFORE INSERT ON Connections FOR EACH ROW
BEGIN
    UPDATE versioning SET ID = ID + 1;
    SET NEW.Version = (SELECT ID FROM versioning);
END;

CREATE TRIGGER tr_Connections_Update BEFORE UPDATE ON Connections FOR EACH ROW
BEGIN
    UPDATE versioning SET ID = ID + 1;
    SET NEW.Version = (SELECT ID FROM versioning);
    INSERT INTO ConnectionHistory (HistoryType, ConnectionID, Data, SecurityGroup, Name, ConnectionType, ConnectionSubType, GroupName, MetaData, Description, CreationDate, ModifiedDate, ModifiedUsername, ModifiedLoggedUserName, RepositoryID, Version)
    VALUES ('U', OLD.ID, OLD.Data, OLD.SecurityGroup, OLD.Name, OLD.ConnectionType, OLD.ConnectionSubType, OLD.GroupName, OLD.MetaData, OLD.Description, OLD.CreationDate, OLD.ModifiedDate, OLD.ModifiedUsername, OLD.ModifiedLoggedUserName, OLD.RepositoryID, NEW.Version);
END;

CREATE TRIGGER tr_Connections_Delete AFTER DELETE ON Connections FOR EACH ROW
BEGIN
    UPDATE versioning SET ID = ID + 1;
    INSERT INTO ConnectionHistory (HistoryType, ConnectionID, Data, SecurityGroup, Name, ConnectionType, ConnectionSubType, GroupName, MetaData, Description, CreationDate, ModifiedDate, ModifiedUsername, ModifiedLoggedUserName, RepositoryID, Version)
    SELECT 'D', OLD.ID, OLD.Data, OLD.SecurityGroup, OLD.Name, OLD.ConnectionType, OLD.ConnectionSubType, OLD.GroupName, OLD.MetaData, OLD.Description, OLD.CreationDate, OLD.ModifiedDate, OLD.ModifiedUsername, OLD.ModifiedLoggedUserName, OLD.RepositoryID, ID FROM versioning;
END;

CREATE PROCEDURE pr_ExecuteGroupChanged()
BEGIN
    UPDATE DatabaseInfo SET ConnectionCacheID = uuid(), IntelligentCacheID = uuid();
END;

CREATE PROCEDURE run_script(IN script longtext)
BEGIN
    SET @script = script;
    PREPARE statement FROM @script;
    EXECUTE statement;
    DEALLOCATE PREPARE statement;
END;

CREATE TABLE ConnectionLog (
    ID char(36) NOT NULL PRIMARY KEY,
    Username varchar(255),
    MachineName varchar(255),
    Message longtext,
    MessageType int,
    ConnectionName varchar(255),
    ConnectionTypeName varchar(255),
    ConnectionID char(36),
    ConnectionUserName varchar(255),
    StartDateTime datetime,
    EndDateTime datetime,
    StartDateTimeUTC datetime,
    EndDateTimeUTC datetime,
    ManualEndDateTime datetime,
    ManualClosedBy varchar(255),
    GroupName varchar(1000),
    Comment longtext,
    LoggedUserName varchar(255),
    Prompt longtext,
    ClosePrompt longtext,
    TicketNumber varchar(255),
    SecurityGroup char(36),
    Cost double,
    Data longtext,
    UserInfoID char(36),
    SupportClose tinyint(1),
    CloseMode int,
    OpenMode int,
    HostName varchar(255),
    Application varchar(255),
    Version varchar(50),
    IsEmbedded tinyint(1),
    ActiveTime varchar(50),
    Status varchar(255),
    RepositoryID char(36),
    OriginalRepositoryID char(36),
    CreationDate datetime,
    IsPrivate tinyint(1),
    HasRecording tinyint(1)
);

CREATE TABLE LogMessage (
    Message longtext,
    UserName varchar(255),
    Title varchar(255),
    Category int,
    MessageType int,
    ServerName varchar(255),
    UserID varchar(255),
    ContextID char(36),
    CreationDate datetime
);

CREATE TABLE SessionRecording (
    ID int NOT NULL AUTO_INCREMENT PRIMARY KEY,
    ConnectionLogID char(36),
    RecordingType int,
    FileSize bigint,
    ConnectionID char(36),
    ItemIndex int,
    Folder varchar(1000),
    StartTime datetime,
    Duration bigint,
    HashValue varchar(255),
    Flags int,
    StorageType int,
    CreationDate datetime
);

CREATE TABLE Attachment (
    ID char(36) NOT NULL PRIMARY KEY,
    ConnectionID char(36) NOT NULL,
    Data longtext,
    Description longtext,
    CreationDateTime datetime,
    CreationDate datetime,
    UserName varchar(255),
    AttachmentData longblob,
    FileSize bigint,
    Flags int,
    GroupName varchar(1000),
    SecurityGroup char(36),
    IsPrivate tinyint(1) NOT NULL DEFAULT 0,
    HistoryID char(36),
    PrivateSubType int,
    ModifiedDate datetime,
    ModifiedUsername varchar(255),
    ModifiedLoggedUserName varchar(255),
    IsDeletedByConnection tinyint(1) NOT NULL DEFAULT 0,
    TodoID char(36),
    EncryptionKey longtext
);

CREATE TABLE AttachmentHistory (
    ID int NOT NULL AUTO_INCREMENT PRIMARY KEY,
    HistoryType char(1) NOT NULL,
    AttachmentID char(36) NOT NULL,
    ConnectionID char(36) NOT NULL,
    Data longtext,
    Description longtext,
    CreationDate datetime,
    Username varchar(255),
    AttachmentData longblob,
    FileSize bigint,
    Flags int,
    GroupName varchar(1000),
    SecurityGroup char(36),
    IsPrivate tinyint(1) NOT NULL DEFAULT 0,
    HistoryID char(36),
    PrivateSubType int,
    ModifiedDate datetime,
    ModifiedUsername varchar(255),
    ModifiedLoggedUserName varchar(255),
    IsDeletedByConnection tinyint(1) NOT NULL DEFAULT 0,
    TodoID char(36),
    EncryptionKey longtext
);

CREATE TRIGGER tr_Attachment_Delete AFTER DELETE ON Attachment FOR EACH ROW
    INSERT INTO AttachmentHistory (HistoryType, AttachmentID, ConnectionID, Data, Description, CreationDate, Username, AttachmentData, FileSize, Flags, GroupName, SecurityGroup, IsPrivate, HistoryID, PrivateSubType, ModifiedDate, ModifiedUsername, ModifiedLoggedUserName, IsDeletedByConnection, TodoID, EncryptionKey)
    VALUES ('D', OLD.ID, OLD.ConnectionID, OLD.Data, OLD.Description, OLD.CreationDate, OLD.UserName, OLD.AttachmentData, OLD.FileSize, OLD.Flags, OLD.GroupName, OLD.SecurityGroup, OLD.IsPrivate, OLD.HistoryID, OLD.PrivateSubType, OLD.ModifiedDate, OLD.ModifiedUsername, OLD.ModifiedLoggedUserName, OLD.IsDeletedByConnection, OLD.TodoID, OLD.EncryptionKey);

CREATE TABLE Todo (
    ID char(36) NOT NULL PRIMARY KEY,
    ConnectionID char(36),
    DueDate datetime,
    Name varchar(255),
    Priority int,
    Data longtext,
    UserInfoID char(36),
    SecurityGroup char(36),
    ClosedDate datetime,
    IsPrivate tinyint(1),
    CustomField1 longtext,
    CustomField2 longtext,
    CustomField3 longtext,
    Comment longtext,
    Status int,
    AssignedToUserID char(36),
    CreationDate datetime,
    CreatedByUserName varchar(255),
    CreatedByLoggedUserName varchar(255),
    ModifiedDate datetime,
    ModifiedUsername varchar(255),
    ModifiedLoggedUserName varchar(255)
);

CREATE TABLE ConnectionState (
    ID char(36) NOT NULL PRIMARY KEY,
    ConnectionID char(36) NOT NULL,
    RepositoryID char(36),
    UserID varchar(255),
    State int,
    Comment longtext,
    ExpirationDate datetime,
    MachineName varchar(255),
    CreationDate datetime,
    CreationUsername varchar(255),
    CreationLoggedUserName varchar(255)
);

CREATE TABLE ConnectionHandbook (
    ID char(36) NOT NULL PRIMARY KEY,
    ConnectionID char(36) NOT NULL,
    Name varchar(255),
    Data longtext,
    SortPriority int,
    IsDefault tinyint(1),
    CreationDate datetime,
    CreationUsername varchar(255),
    CreationLoggedUserName varchar(255),
    ModifiedDate datetime,
    ModifiedUsername varchar(255),
    ModifiedLoggedUserName varchar(255)
);

CREATE TABLE ConnectionHandbookHistory (
    ID int NOT NULL AUTO_INCREMENT PRIMARY KEY,
    HistoryType char(1) NOT NULL,
    ConnectionHandbookID char(36) NOT NULL,
    ConnectionID char(36) NOT NULL,
    Name varchar(255),
    Data longtext,
    SortPriority int,
    IsDefault tinyint(1),
    CreationDate datetime,
    CreationUsername varchar(255),
    CreationLoggedUserName varchar(255),
    ModifiedDate datetime,
    ModifiedUsername varchar(255),
    ModifiedLoggedUserName varchar(255)
);

CREATE TRIGGER tr_ConnectionHandbook_Update AFTER UPDATE ON ConnectionHandbook FOR EACH ROW
    INSERT INTO ConnectionHandbookHistory (HistoryType, ConnectionHandbookID, ConnectionID, Name, Data, SortPriority, IsDefault, CreationDate, CreationUsername, CreationLoggedUserName, ModifiedDate, ModifiedUsername, ModifiedLoggedUserName)
    VALUES ('U', OLD.ID, OLD.ConnectionID, OLD.Name, OLD.Data, OLD.SortPriority, OLD.IsDefault, OLD.CreationDate, OLD.CreationUsername, OLD.CreationLoggedUserName, OLD.ModifiedDate, OLD.ModifiedUsername, OLD.ModifiedLoggedUserName);

CREATE TABLE Repository (
    ID char(36) NOT NULL PRIMARY KEY,
    Name varchar(255) NOT NULL,
    Description longtext,
    ImageBytes longblob,
    ImageName varchar(255),
    IsAllowedOffline tinyint(1) NOT NULL DEFAULT 1,
    RepositorySettings longtext,
    CreationDate datetime,
    ModifiedDate datetime,
    ModifiedUserName varchar(255),
    ModifiedLoggedUserName varchar(255)
);
INSERT INTO Repository (ID, Name, CreationDate) VALUES ('00000000-0000-0000-0000-000000000000', 'Default', utc_timestamp());

CREATE TABLE UserAccount (
    ID char(36) NOT NULL PRIMARY KEY,
    FullName varchar(255),
    IsTemplate tinyint(1) NOT NULL DEFAULT 0,
    Email varchar(255),
    Data longtext,
    Password longtext,
    PasswordFormat int,
    SecurityKey longtext,
    PersonalConnections longtext,
    PersonalConnectionCacheID char(36),
    ConnectionOverrides longtext,
    ConnectionOverridesCacheID char(36),
    UserSettings longtext,
    UserMustChangePasswordAtNextLogon tinyint(1) NOT NULL DEFAULT 0,
    CreationDate datetime,
    CreatedByUserName varchar(255),
    CreatedByLoggedUserName varchar(255),
    ModifiedDate datetime,
    ModifiedUserName varchar(255),
    ModifiedLoggedUserName varchar(255)
);

CREATE TABLE UserSecurity (
    ID char(36) NOT NULL PRIMARY KEY,
    Name varchar(255) NOT NULL,
    UserType int NOT NULL DEFAULT 0,
    IsAdministrator tinyint(1) NOT NULL DEFAULT 0,
    IsEnabled tinyint(1) NOT NULL DEFAULT 1,
    IsLockedOut tinyint(1) NOT NULL DEFAULT 0,
    CanAdd tinyint(1) NOT NULL DEFAULT 0,
    CanDelete tinyint(1) NOT NULL DEFAULT 0,
    CanEdit tinyint(1) NOT NULL DEFAULT 0,
    CustomSecurity longtext,
    AuthenticationType int,
    HasAccessRDM tinyint(1) NOT NULL DEFAULT 1,
    HasAccessPVM tinyint(1) NOT NULL DEFAULT 0,
    HasAccessWeb tinyint(1) NOT NULL DEFAULT 0,
    HasAccessWebLogin tinyint(1) NOT NULL DEFAULT 0,
    HasAccessLauncher tinyint(1) NOT NULL DEFAULT 0,
    UPN varchar(255),
    LoginEmail varchar(255),
    Repositories longtext,
    Assigned longtext,
    UserLicenceTypeMode int,
    CreationDate datetime,
    CreatedByUserName varchar(255),
    CreatedByLoggedUserName varchar(255),
    ModifiedDate datetime,
    ModifiedUserName varchar(255),
    ModifiedLoggedUserName varchar(255),
    FOREIGN KEY (ID) REFERENCES UserAccount (ID) ON DELETE CASCADE
);

CREATE TABLE UserProfile (
    ID char(36) NOT NULL PRIMARY KEY,
    UserID char(36) NOT NULL,
    Name varchar(255),
    FirstName varchar(100),
    LastName varchar(100),
    CompanyName varchar(100),
    JobTitle varchar(100),
    Department varchar(100),
    Phone varchar(50),
    Workphone varchar(50),
    CellPhone varchar(50),
    Fax varchar(50),
    State varchar(50),
    Address varchar(100),
    CountryCode varchar(5),
    CountryName varchar(100),
    GravatarEmail varchar(255),
    Culture varchar(50),
    CreationDate datetime
);

CREATE TABLE UserInfoHistory (
    ID int NOT NULL AUTO_INCREMENT PRIMARY KEY,
    UserInfoID char(36) NOT NULL,
    Name varchar(255),
    Data longtext,
    ModifiedDate datetime,
    ModifiedUsername varchar(255),
    ModifiedLoggedUserName varchar(255)
);

CREATE TRIGGER tr_UserSecurity_Update AFTER UPDATE ON UserSecurity FOR EACH ROW
    INSERT INTO UserInfoHistory (UserInfoID, Name, Data, ModifiedDate, ModifiedUsername, ModifiedLoggedUserName)
    VALUES (OLD.ID, OLD.Name, OLD.CustomSecurity, OLD.ModifiedDate, OLD.ModifiedUserName, OLD.ModifiedLoggedUserName);

CREATE TABLE UserRole (
    UserID char(36) NOT NULL,
    RoleID char(36) NOT NULL,
    IsCustom tinyint(1) NOT NULL DEFAULT 0,
    IsDomain tinyint(1) NOT NULL DEFAULT 0,
    CreationDate datetime,
    ModifiedDate datetime,
    PRIMARY KEY (UserID, RoleID)
);

CREATE TABLE GroupInfo (
    ID char(36) NOT NULL PRIMARY KEY,
    Name varchar(255) NOT NULL,
    Description longtext,
    Data longtext,
    CreationDate datetime,
    CreatedByUserName varchar(255),
    CreatedByLoggedUserName varchar(255),
    ModifiedDate datetime,
    ModifiedUsername varchar(255),
    ModifiedLoggedUserName varchar(255)
);

CREATE TABLE GroupInfoHistory (
    ID int NOT NULL AUTO_INCREMENT PRIMARY KEY,
    GroupInfoID char(36) NOT NULL,
    Name varchar(255),
    Data longtext,
    ModifiedDate datetime,
    ModifiedUsername varchar(255),
    ModifiedLoggedUserName varchar(255)
);

CREATE TRIGGER tr_GroupInfo_Update AFTER UPDATE ON GroupInfo FOR EACH ROW
    INSERT INTO GroupInfoHistory (GroupInfoID, Name, Data, ModifiedDate, ModifiedUsername, ModifiedLoggedUserName)
    VALUES (OLD.ID, OLD.Name, OLD.Data, OLD.ModifiedDate, OLD.ModifiedUsername, OLD.ModifiedLoggedUserName);

CREATE TABLE UserGroupInfo (
    ID char(36) NOT NULL PRIMARY KEY,
    UserInfoID char(36) NOT NULL,
    GroupInfoID char(36) NOT NULL,
    CreationDate datetime,
    FOREIGN KEY (GroupInfoID) REFERENCES GroupInfo (ID) ON DELETE CASCADE
);

CREATE TABLE AccessRequest (
    ID char(36) NOT NULL PRIMARY KEY,
    ConnectionID char(36),
    RequestedAction int,
    RequestMessage longtext,
    RequestedDate datetime,
    RequestedExpirationDate datetime,
    RequestedUserID char(36),
    RequestedUserName varchar(255),
    RequestedLoggedUserName varchar(255),
    RequestedToID char(36),
    Status int,
    Locked tinyint(1) NOT NULL DEFAULT 0,
    LockedByID char(36),
    AuthorizationDate datetime,
    AuthorizationMessage longtext,
    AuthorizationExpirationDate datetime,
    AuthorizedUserID char(36),
    AuthorizedUserName varchar(255),
    AuthorizedLoggedUserName varchar(255)
);

CREATE TABLE UserRoamingSettings (
    UserID varchar(255) NOT NULL,
    SettingType int NOT NULL,
    Setting longtext,
    CacheID char(36),
    CreationDate datetime,
    CreatedByUserName varchar(255),
    CreatedByLoggedUserName varchar(255),
    ModifiedUserName varchar(255),
    ModifiedLoggedUserName varchar(255),
    PRIMARY KEY (UserID, SettingType)
);

CREATE TABLE DataSourceSettingHistory (
    ID int NOT NULL AUTO_INCREMENT PRIMARY KEY,
    Data longtext,
    ModifiedDate datetime,
    ModifiedUserName varchar(255),
    ModifiedLoggedUserName varchar(255),
    EventProcessed tinyint(1) NOT NULL DEFAULT 0
);

CREATE TRIGGER tr_DatabaseInfo_Update AFTER UPDATE ON DatabaseInfo FOR EACH ROW
    INSERT INTO DataSourceSettingHistory (Data, ModifiedDate, ModifiedUserName, ModifiedLoggedUserName)
    SELECT OLD.Settings, utc_timestamp(), NEW.DataSourceSettingModifiedUserName, NEW.DataSourceSettingModifiedLoggedUserName FROM DUAL
    WHERE NOT (OLD.Settings <=> NEW.Settings);
";

        /// <summary>
        /// Creates the tables of a new SQL Server database with the columns that the SQL Server
        /// data source and the shared database sub data sources use: Version is the row version
        /// that the cache compares, the history is kept by triggers. Run one batch per GO.
        /// </summary>
        private const string SQLServerScriptInit = @"
CREATE TABLE dbo.DatabaseInfo (
    DatabaseVersion int NOT NULL PRIMARY KEY,
    ConnectionCacheID uniqueidentifier,
    IntelligentCacheID uniqueidentifier,
    Settings nvarchar(max),
    Licenses nvarchar(max),
    DataSourceSettingModifiedLoggedUserName nvarchar(255),
    DataSourceSettingModifiedUserName nvarchar(255)
);
INSERT INTO dbo.DatabaseInfo (DatabaseVersion, ConnectionCacheID, IntelligentCacheID) VALUES (1, NEWID(), NEWID());
GO

CREATE TABLE dbo.Connections (
    ID uniqueidentifier NOT NULL PRIMARY KEY,
    Data nvarchar(max) NOT NULL,
    SecurityGroup uniqueidentifier,
    Name nvarchar(255),
    ConnectionType int,
    ConnectionSubType nvarchar(255),
    GroupName nvarchar(1000),
    MetaData nvarchar(max),
    Description nvarchar(max),
    CreationDate datetime,
    ModifiedDate datetime,
    ModifiedUsername nvarchar(255),
    ModifiedLoggedUserName nvarchar(255),
    UnsafePassword nvarchar(max),
    RepositoryID uniqueidentifier,
    PermissionCacheID uniqueidentifier,
    AttachmentCount int NOT NULL DEFAULT 0,
    AttachmentPrivateCount int NOT NULL DEFAULT 0,
    TodoOpenCount int NOT NULL DEFAULT 0,
    HandbookCount int NOT NULL DEFAULT 0,
    Version rowversion NOT NULL,
    IsTemplate bit NOT NULL DEFAULT 0
);
GO

CREATE TABLE dbo.ConnectionHistory (
    ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    HistoryType char(1) NOT NULL,
    ConnectionID uniqueidentifier NOT NULL,
    Data nvarchar(max),
    SecurityGroup uniqueidentifier,
    Name nvarchar(255),
    ConnectionType int,
    ConnectionSubType nvarchar(255),
    GroupName nvarchar(1000),
    MetaData nvarchar(max),
    Description nvarchar(max),
    CreationDate datetime,
    ModifiedDate datetime,
    ModifiedUsername nvarchar(255),
    ModifiedLoggedUserName nvarchar(255),
    RepositoryID uniqueidentifier,
    OriginalRepositoryID uniqueidentifier,
    AttachmentHistoryID int,
    Version binary(8) NULL
);
GO

CREATE TABLE dbo.ConnectionLog (
    ID uniqueidentifier NOT NULL PRIMARY KEY,
    Username nvarchar(255),
    MachineName nvarchar(255),
    Message nvarchar(max),
    MessageType int,
    ConnectionName nvarchar(255),
    ConnectionTypeName nvarchar(255),
    ConnectionID uniqueidentifier,
    ConnectionUserName nvarchar(255),
    StartDateTime datetime,
    EndDateTime datetime,
    StartDateTimeUTC datetime,
    EndDateTimeUTC datetime,
    ManualEndDateTime datetime,
    ManualClosedBy nvarchar(255),
    GroupName nvarchar(1000),
    Comment nvarchar(max),
    LoggedUserName nvarchar(255),
    Prompt nvarchar(max),
    ClosePrompt nvarchar(max),
    TicketNumber nvarchar(255),
    SecurityGroup uniqueidentifier,
    Cost float,
    Data nvarchar(max),
    UserInfoID uniqueidentifier,
    SupportClose bit,
    CloseMode int,
    OpenMode int,
    HostName nvarchar(255),
    Application nvarchar(255),
    Version nvarchar(50),
    IsEmbedded bit,
    ActiveTime nvarchar(50),
    Status nvarchar(255),
    RepositoryID uniqueidentifier,
    OriginalRepositoryID uniqueidentifier,
    CreationDate datetime,
    IsPrivate bit,
    HasRecording bit
);
GO

CREATE TABLE dbo.LogMessage (
    Message nvarchar(max),
    UserName nvarchar(255),
    Title nvarchar(255),
    Category int,
    MessageType int,
    ServerName nvarchar(255),
    UserID nvarchar(255),
    ContextID uniqueidentifier,
    CreationDate datetime
);
GO

CREATE TABLE dbo.SessionRecording (
    ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    ConnectionLogID uniqueidentifier,
    RecordingType int,
    FileSize bigint,
    ConnectionID uniqueidentifier,
    ItemIndex int,
    Folder nvarchar(1000),
    StartTime datetime,
    Duration bigint,
    HashValue nvarchar(255),
    Flags int,
    StorageType int,
    CreationDate datetime
);
GO

CREATE TABLE dbo.Attachment (
    ID uniqueidentifier NOT NULL PRIMARY KEY,
    ConnectionID uniqueidentifier NOT NULL,
    Data nvarchar(max),
    Description nvarchar(max),
    CreationDateTime datetime,
    CreationDate datetime,
    UserName nvarchar(255),
    AttachmentData varbinary(max),
    FileSize bigint,
    Flags int,
    GroupName nvarchar(1000),
    SecurityGroup uniqueidentifier,
    IsPrivate bit NOT NULL DEFAULT 0,
    HistoryID uniqueidentifier,
    PrivateSubType int,
    ModifiedDate datetime,
    ModifiedUsername nvarchar(255),
    ModifiedLoggedUserName nvarchar(255),
    IsDeletedByConnection bit NOT NULL DEFAULT 0,
    TodoID uniqueidentifier,
    EncryptionKey nvarchar(max)
);
GO

CREATE TABLE dbo.AttachmentHistory (
    ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    HistoryType char(1) NOT NULL,
    AttachmentID uniqueidentifier NOT NULL,
    ConnectionID uniqueidentifier NOT NULL,
    Data nvarchar(max),
    Description nvarchar(max),
    CreationDate datetime,
    Username nvarchar(255),
    AttachmentData varbinary(max),
    FileSize bigint,
    Flags int,
    GroupName nvarchar(1000),
    SecurityGroup uniqueidentifier,
    IsPrivate bit NOT NULL DEFAULT 0,
    HistoryID uniqueidentifier,
    PrivateSubType int,
    ModifiedDate datetime,
    ModifiedUsername nvarchar(255),
    ModifiedLoggedUserName nvarchar(255),
    IsDeletedByConnection bit NOT NULL DEFAULT 0,
    TodoID uniqueidentifier,
    EncryptionKey nvarchar(max)
);
GO

CREATE TABLE dbo.Todo (
    ID uniqueidentifier NOT NULL PRIMARY KEY,
    ConnectionID uniqueidentifier,
    DueDate datetime,
    Name nvarchar(255),
    Priority int,
    Data nvarchar(max),
    UserInfoID uniqueidentifier,
    SecurityGroup uniqueidentifier,
    ClosedDate datetime,
    IsPrivate bit,
    CustomField1 nvarchar(max),
    CustomField2 nvarchar(max),
    CustomField3 nvarchar(max),
    Comment nvarchar(max),
    Status int,
    AssignedToUserID uniqueidentifier,
    CreationDate datetime,
    CreatedByUserName nvarchar(255),
    CreatedByLoggedUserName nvarchar(255),
    ModifiedDate datetime,
    ModifiedUsername nvarchar(255),
    ModifiedLoggedUserName nvarchar(255)
);
GO

CREATE TABLE dbo.ConnectionState (
    ID uniqueidentifier NOT NULL PRIMARY KEY,
    ConnectionID uniqueidentifier NOT NULL,
    RepositoryID uniqueidentifier,
    UserID nvarchar(255),
    State int,
    Comment nvarchar(max),
    ExpirationDate datetime,
    MachineName nvarchar(255),
    CreationDate datetime,
    CreationUsername nvarchar(255),
    CreationLoggedUserName nvarchar(255)
);
GO

CREATE TABLE dbo.ConnectionHandbook (
    ID uniqueidentifier NOT NULL PRIMARY KEY,
    ConnectionID uniqueidentifier NOT NULL,
    Name nvarchar(255),
    Data nvarchar(max),
    SortPriority int,
    IsDefault bit,
    CreationDate datetime,
    CreationUsername nvarchar(255),
    CreationLoggedUserName nvarchar(255),
    ModifiedDate datetime,
    ModifiedUsername nvarchar(255),
    ModifiedLoggedUserName nvarchar(255)
);
GO

CREATE TABLE dbo.ConnectionHandbookHistory (
    ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    HistoryType char(1) NOT NULL,
    ConnectionHandbookID uniqueidentifier NOT NULL,
    ConnectionID uniqueidentifier NOT NULL,
    Name nvarchar(255),
    Data nvarchar(max),
    SortPriority int,
    IsDefault bit,
    CreationDate datetime,
    CreationUsername nvarchar(255),
    CreationLoggedUserName nvarchar(255),
    ModifiedDate datetime,
    ModifiedUsername nvarchar(255),
    ModifiedLoggedUserName nvarchar(255)
);
GO

CREATE TABLE dbo.Repository (
    ID uniqueidentifier NOT NULL PRIMARY KEY,
    Name nvarchar(255) NOT NULL,
    Description nvarchar(max),
    ImageBytes varbinary(max),
    ImageName nvarchar(255),
    IsAllowedOffline bit NOT NULL DEFAULT 1,
    RepositorySettings nvarchar(max),
    CreationDate datetime,
    ModifiedDate datetime,
    ModifiedUserName nvarchar(255),
    ModifiedLoggedUserName nvarchar(255)
);
INSERT INTO dbo.Repository (ID, Name, CreationDate) VALUES ('00000000-0000-0000-0000-000000000000', N'Default', GETUTCDATE());
GO

CREATE TABLE dbo.UserAccount (
    ID uniqueidentifier NOT NULL PRIMARY KEY,
    FullName nvarchar(255),
    IsTemplate bit NOT NULL DEFAULT 0,
    Email nvarchar(255),
    Data nvarchar(max),
    Password nvarchar(max),
    PasswordFormat int,
    PasswordSalt nvarchar(max),
    ResetTwoFactor bit NOT NULL DEFAULT 0,
    SecurityKey nvarchar(max),
    PersonalConnections nvarchar(max),
    PersonalConnectionCacheID uniqueidentifier,
    ConnectionOverrides nvarchar(max),
    ConnectionOverridesCacheID uniqueidentifier,
    UserSettings nvarchar(max),
    UserMustChangePasswordAtNextLogon bit NOT NULL DEFAULT 0,
    CreationDate datetime,
    CreatedByUserName nvarchar(255),
    CreatedByLoggedUserName nvarchar(255),
    ModifiedDate datetime,
    ModifiedUserName nvarchar(255),
    ModifiedLoggedUserName nvarchar(255)
);
GO

CREATE TABLE dbo.UserSecurity (
    ID uniqueidentifier NOT NULL PRIMARY KEY,
    Name nvarchar(255) NOT NULL,
    UserType int NOT NULL DEFAULT 0,
    IsAdministrator bit NOT NULL DEFAULT 0,
    IsEnabled bit NOT NULL DEFAULT 1,
    IsLockedOut bit NOT NULL DEFAULT 0,
    FailedPasswordAttemptCount int NOT NULL DEFAULT 0,
    CanAdd bit NOT NULL DEFAULT 0,
    CanDelete bit NOT NULL DEFAULT 0,
    CanEdit bit NOT NULL DEFAULT 0,
    CustomSecurity nvarchar(max),
    AuthenticationType int,
    HasAccessRDM bit NOT NULL DEFAULT 1,
    HasAccessPVM bit NOT NULL DEFAULT 0,
    HasAccessWeb bit NOT NULL DEFAULT 0,
    HasAccessWebLogin bit NOT NULL DEFAULT 0,
    HasAccessLauncher bit NOT NULL DEFAULT 0,
    UPN nvarchar(255),
    LoginEmail nvarchar(255),
    Repositories nvarchar(max),
    Assigned nvarchar(max),
    UserLicenceTypeMode int,
    CreationDate datetime,
    CreatedByUserName nvarchar(255),
    CreatedByLoggedUserName nvarchar(255),
    ModifiedDate datetime,
    ModifiedUserName nvarchar(255),
    ModifiedLoggedUserName nvarchar(255),
    FOREIGN KEY (ID) REFERENCES dbo.UserAccount (ID) ON DELETE CASCADE
);
GO

CREATE TABLE dbo.UserProfile (
    ID uniqueidentifier NOT NULL PRIMARY KEY,
    UserID uniqueidentifier NOT NULL,
    Name nvarchar(255),
    FirstName nvarchar(100),
    LastName nvarchar(100),
    CompanyName nvarchar(100),
    JobTitle nvarchar(100),
    Department nvarchar(100),
    Phone nvarchar(50),
    Workphone nvarchar(50),
    CellPhone nvarchar(50),
    Fax nvarchar(50),
    State nvarchar(50),
    Address nvarchar(100),
    CountryCode nvarchar(5),
    CountryName nvarchar(100),
    GravatarEmail nvarchar(255),
    Culture nvarchar(50),
    CreationDate datetime
);
GO

CREATE TABLE dbo.UserInfoHistory (
    ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    UserInfoID uniqueidentifier NOT NULL,
    Name nvarchar(255),
    Data nvarchar(max),
    ModifiedDate datetime,
    ModifiedUsername nvarchar(255),
    ModifiedLoggedUserName nvarchar(255)
);
GO

CREATE TABLE dbo.UserRole (
    UserID uniqueidentifier NOT NULL,
    RoleID uniqueidentifier NOT NULL,
    IsCustom bit NOT NULL DEFAULT 0,
    IsDomain bit NOT NULL DEFAULT 0,
    CreationDate datetime,
    ModifiedDate datetime,
    PRIMARY KEY (UserID, RoleID)
);
GO

CREATE TABLE dbo.GroupInfo (
    ID uniqueidentifier NOT NULL PRIMARY KEY,
    Name nvarchar(255) NOT NULL,
    Description nvarchar(max),
    Data nvarchar(max),
    CreationDate datetime,
    CreatedByUserName nvarchar(255),
    CreatedByLoggedUserName nvarchar(255),
    ModifiedDate datetime,
    ModifiedUsername nvarchar(255),
    ModifiedLoggedUserName nvarchar(255)
);
GO

CREATE TABLE dbo.GroupInfoHistory (
    ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    GroupInfoID uniqueidentifier NOT NULL,
    Name nvarchar(255),
    Data nvarchar(max),
    ModifiedDate datetime,
    ModifiedUsername nvarchar(255),
    ModifiedLoggedUserName nvarchar(255)
);
GO

CREATE TABLE dbo.UserGroupInfo (
    ID uniqueidentifier NOT NULL PRIMARY KEY,
    UserInfoID uniqueidentifier NOT NULL,
    GroupInfoID uniqueidentifier NOT NULL,
    CreationDate datetime,
    FOREIGN KEY (GroupInfoID) REFERENCES dbo.GroupInfo (ID) ON DELETE CASCADE
);
GO

CREATE TABLE dbo.AccessRequest (
    ID uniqueidentifier NOT NULL PRIMARY KEY,
    ConnectionID uniqueidentifier,
    RequestedAction int,
    RequestMessage nvarchar(max),
    RequestedDate datetime,
    RequestedExpirationDate datetime,
    RequestedUserID uniqueidentifier,
    RequestedUserName nvarchar(255),
    RequestedLoggedUserName nvarchar(255),
    RequestedToID uniqueidentifier,
    Status int,
    Locked bit NOT NULL DEFAULT 0,
    LockedByID uniqueidentifier,
    AuthorizationDate datetime,
    AuthorizationMessage nvarchar(max),
    AuthorizationExpirationDate datetime,
    AuthorizedUserID uniqueidentifier,
    AuthorizedUserName nvarchar(255),
    AuthorizedLoggedUserName nvarchar(255)
);
GO

CREATE TABLE dbo.UserRoamingSettings (
    UserID nvarchar(255) NOT NULL,
    SettingType int NOT NULL,
    Setting nvarchar(max),
    CacheID uniqueidentifier,
    CreationDate datetime,
    CreatedByUserName nvarchar(255),
    CreatedByLoggedUserName nvarchar(255),
    ModifiedUserName nvarchar(255),
    ModifiedLoggedUserName nvarchar(255),
    PRIMARY KEY (UserID, SettingType)
);
GO

CREATE TABLE dbo.DataSourceSettingHistory (
    ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    Data nvarchar(max),
    ModifiedDate datetime,
    ModifiedUserName nvarchar(255),
    ModifiedLoggedUserName nvarchar(255),
    EventProcessed bit NOT NULL DEFAULT 0
);
GO

CREATE TABLE dbo.BackupJob (
    ID uniqueidentifier NOT NULL PRIMARY KEY,
    StartDateTime datetime,
    Interval int,
    HistoryLength int,
    SuccessNotification nvarchar(max),
    FailureNotification nvarchar(max),
    IsEnabled bit NOT NULL DEFAULT 0,
    Path nvarchar(1000),
    IsEnabledDatabase bit NOT NULL DEFAULT 0,
    PathDatabase nvarchar(1000),
    TruncateLog bit NOT NULL DEFAULT 0,
    CopyOnly bit NOT NULL DEFAULT 0,
    SQLBackupTimeout int,
    CreationUsername nvarchar(255),
    CreationLoggedUserName nvarchar(255),
    ModifiedDate datetime,
    ModifiedUsername nvarchar(255),
    ModifiedLoggedUserName nvarchar(255)
);
GO

CREATE TABLE dbo.BackupLog (
    ID uniqueidentifier NOT NULL PRIMARY KEY,
    BackupJobID uniqueidentifier NOT NULL,
    StartDate datetime,
    EndDate datetime,
    Success bit NOT NULL DEFAULT 0,
    Archived bit NOT NULL DEFAULT 0,
    FileName nvarchar(1000),
    DatabaseFileName nvarchar(1000),
    Notes nvarchar(max)
);
GO

CREATE TABLE dbo.LoginHistory (
    ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    UserName nvarchar(255),
    CreationDate datetime,
    TokenInfo nvarchar(max)
);
GO

CREATE TABLE dbo.Subscription (
    ID uniqueidentifier NOT NULL PRIMARY KEY,
    UserID uniqueidentifier NOT NULL,
    IsActive bit NOT NULL DEFAULT 0
);
GO

CREATE TABLE dbo.AppSettings (
    Name nvarchar(255) NOT NULL PRIMARY KEY,
    Value nvarchar(max)
);
GO

CREATE TRIGGER dbo.tr_Connections_Update ON dbo.Connections AFTER UPDATE AS
    INSERT INTO dbo.ConnectionHistory (HistoryType, ConnectionID, Data, SecurityGroup, Name, ConnectionType, ConnectionSubType, GroupName, MetaData, Description, CreationDate, ModifiedDate, ModifiedUsername, ModifiedLoggedUserName, RepositoryID, Version)
    SELECT 'U', ID, Data, SecurityGroup, Name, ConnectionType, ConnectionSubType, GroupName, MetaData, Description, CreationDate, ModifiedDate, ModifiedUsername, ModifiedLoggedUserName, RepositoryID, MIN_ACTIVE_ROWVERSION() FROM deleted;
GO

CREATE TRIGGER dbo.tr_Connections_Delete ON dbo.Connections AFTER DELETE AS
    INSERT INTO dbo.ConnectionHistory (HistoryType, ConnectionID, Data, SecurityGroup, Name, ConnectionType, ConnectionSubType, GroupName, MetaData, Description, CreationDate, ModifiedDate, ModifiedUsername, ModifiedLoggedUserName, RepositoryID, Version)
    SELECT 'D', ID, Data, SecurityGroup, Name, ConnectionType, ConnectionSubType, GroupName, MetaData, Description, CreationDate, ModifiedDate, ModifiedUsername, ModifiedLoggedUserName, RepositoryID, MIN_ACTIVE_ROWVERSION() FROM deleted;
GO

CREATE TRIGGER dbo.tr_Attachment_Delete ON dbo.Attachment AFTER DELETE AS
    INSERT INTO dbo.AttachmentHistory (HistoryType, AttachmentID, ConnectionID, Data, Description, CreationDate, Username, AttachmentData, FileSize, Flags, GroupName, SecurityGroup, IsPrivate, HistoryID, PrivateSubType, ModifiedDate, ModifiedUsername, ModifiedLoggedUserName, IsDeletedByConnection, TodoID, EncryptionKey)
    SELECT 'D', ID, ConnectionID, Data, Description, CreationDate, UserName, AttachmentData, FileSize, Flags, GroupName, SecurityGroup, IsPrivate, HistoryID, PrivateSubType, ModifiedDate, ModifiedUsername, ModifiedLoggedUserName, IsDeletedByConnection, TodoID, EncryptionKey FROM deleted;
GO

CREATE TRIGGER dbo.tr_ConnectionHandbook_Update ON dbo.ConnectionHandbook AFTER UPDATE AS
    INSERT INTO dbo.ConnectionHandbookHistory (HistoryType, ConnectionHandbookID, ConnectionID, Name, Data, SortPriority, IsDefault, CreationDate, CreationUsername, CreationLoggedUserName, ModifiedDate, ModifiedUsername, ModifiedLoggedUserName)
    SELECT 'U', ID, ConnectionID, Name, Data, SortPriority, IsDefault, CreationDate, CreationUsername, CreationLoggedUserName, ModifiedDate, ModifiedUsername, ModifiedLoggedUserName FROM deleted;
GO

CREATE TRIGGER dbo.tr_UserSecurity_Update ON dbo.UserSecurity AFTER UPDATE AS
    INSERT INTO dbo.UserInfoHistory (UserInfoID, Name, Data, ModifiedDate, ModifiedUsername, ModifiedLoggedUserName)
    SELECT ID, Name, CustomSecurity, ModifiedDate, ModifiedUserName, ModifiedLoggedUserName FROM deleted;
GO

CREATE TRIGGER dbo.tr_GroupInfo_Update ON dbo.GroupInfo AFTER UPDATE AS
    INSERT INTO dbo.GroupInfoHistory (GroupInfoID, Name, Data, ModifiedDate, ModifiedUsername, ModifiedLoggedUserName)
    SELECT ID, Name, Data, ModifiedDate, ModifiedUsername, ModifiedLoggedUserName FROM deleted;
GO

CREATE TRIGGER dbo.tr_DatabaseInfo_Update ON dbo.DatabaseInfo AFTER UPDATE AS
    INSERT INTO dbo.DataSourceSettingHistory (Data, ModifiedDate, ModifiedUserName, ModifiedLoggedUserName)
    SELECT d.Settings, GETUTCDATE(), i.DataSourceSettingModifiedUserName, i.DataSourceSettingModifiedLoggedUserName
    FROM deleted d INNER JOIN inserted i ON i.DatabaseVersion = d.DatabaseVersion
    WHERE ISNULL(CAST(d.Settings AS nvarchar(max)), N'') <> ISNULL(CAST(i.Settings AS nvarchar(max)), N'');
GO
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
            get { return DBScriptInit; }
        }

        public string DBScriptInit
        {
            get
            {
                if (Updater is SQLiteConnectionDataSource)
                {
                    return SQLiteScriptInit;
                }

                if (Updater is MySQLConnectionDataSource)
                {
                    return MySQLScriptInit;
                }

                if (Updater is SQLServerConnectionDataSource)
                {
                    return SQLServerScriptInit;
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
