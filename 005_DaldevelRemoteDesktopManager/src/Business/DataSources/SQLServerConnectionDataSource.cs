/*
 * Holds the settings for one SQL Server or Azure SQL data source, builds a connection string for
 * each login mode, and opens connections with a limited retry on transient server errors. The
 * credential helpers may show login dialogs, fill the per-session ConnectionUserName and
 * ConnectionPassword, and record them with DataSourceManager. Reading ConnectionString calls those
 * helpers, so a property read can prompt the user or throw UserCancelConnectionException.
 * Maintenance work (schema diagnostics, index rebuild, duplicate folder removal, schema repair
 * before upgrade, batched re-encryption) sends SQL through the inherited execute helpers. Backups
 * run the database step and then the web file step, and both write one BackupLog row keyed by the
 * shared roundedDownDateTime field, which CreateFileName must set first.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Security;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using Daldevel.Analytics.EventInfos.DataSource;
using Daldevel.Cryptography;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Business.DataSources.SQLServer;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;
using Daldevel.Utils;
using Core;
using Core.Graphics;
using DataTable = System.Data.DataTable;
using DataRow = System.Data.DataRow;
using SecurityManager = Daldevel.RemoteDesktopManager.Managers.SecurityManager;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    using Daldevel.RemoteDesktopManager.Kernel;
    /// <summary>
    /// SQL Server flavour of the database data source. It picks images and names by SqlAzure, maps
    /// LoginMode to connection strings, creates the SQL Server sub data sources, and keeps backup
    /// job state in dbo.BackupJob and dbo.BackupLog. Instances are XML-serialized, so the
    /// ShouldSerialize methods and the XmlIgnore attributes decide which members are persisted.
    /// Secrets go into SafePassword and SafeForceConnectionString, which are encoded with Key().
    /// Their clear-text wrappers are never written.
    /// </summary>
    [Serializable]
    public class SQLServerConnectionDataSource : DatabaseConnectionDataSource
    {
        /// <summary>
        /// Scripts produced by PrepareIndexRebuild, in the same positions as the names it returns:
        /// entry 0 is always the statistics update. The field stays null until PrepareIndexRebuild
        /// has run, and until then IndexRebuild refuses every index.
        /// </summary>
        private string[] indexes = null;
        /// <summary>
        /// Shared timestamp for one backup run. CreateFileName sets it. CreateDatabaseBackupLog and
        /// CreateBackupLog use it as StartDate, so the database step and the web step find the same
        /// BackupLog row. Both Update*BackupLog methods compute EndDate as this value plus the
        /// elapsed time.
        /// </summary>
        private DateTime roundedDownDateTime = DateTime.UtcNow;
        /// <summary>
        /// Cache for IsDVLSEncryptedDatabase. It is null until the first call reads AppSettings,
        /// and no method shown here clears it, so later changes to that setting are not seen by
        /// this instance.
        /// </summary>
        private bool? isDVLSEncryptedDatabase = null;
        /// <summary>
        /// Single backing store for LoginMode, IntegratedSecurity and UseDBLogin. The two boolean
        /// properties are views over this enum, not separate flags.
        /// </summary>
        private SqlServerLoginMode loginMode = SqlServerLoginMode.SQLSPI;
        /// <summary>
        /// Produces one row per user table, and each row holds the text of a counting query. For a
        /// table named Connections in schema dbo, the row reads "select &lt;object_id&gt; as
        /// object_id, 'dbo.Connections' as Name, count(*) as [Count] from [dbo].[Connections]". The
        /// brackets are stripped only from the quoted name. GetSchemaXml joins these texts with
        /// union all and places the result into the {0} slot of DIAGNOS_SCHEMA.
        /// </summary>
        internal const string DIAGNOS_ROW_COUNT_SQL = @"with cteTable as (select object_id, '[' + s.Name + '].[' + t.Name + ']' as Name from sys.tables t inner join sys.schemas s on s.schema_id = t.schema_id)
select 'select ' + cast(object_id as nvarchar(10)) + ' as object_id, ''' + replace(replace(Name, '[', ''), ']', '') + ''' as Name, count(*) as [Count] from ' + Name from cteTable";
        internal const string DIAGNOS_SCHEMA = @"
select
    (select 
        @@servername as ServerName
        ,db_name() as DatabaseName
        ,user_name() as UserName
        ,suser_name() as SUserName
        ,@RDMVersion as RDMVersion
        ,(select DatabaseVersion from DatabaseInfo) as DatabaseVersion
        ,(select databasepropertyex(db_name(),'collation')) as Collation
        ,(SELECT
            serverproperty('productversion') AS [Product-Version] ,
            serverproperty('productlevel') AS [Product-Level],
            serverproperty('edition') AS Edition,
            (SELECT compatibility_level FROM sys.databases WHERE name = db_name()) AS [Compatibility-Level],
            @@VERSION AS [Version]
         FOR XML PATH(''), TYPE, ELEMENTS) as SQLServer
        ,(select
            (select max(version) from dbo.Connections) as 'dbo.Connections' , 
            (select max(version) from dbo.ConnectionHistory) as 'dbo.ConnectionHistory'
            ,@@DBTS as [DBTS]
         for xml path(''), type, elements) as Version
        ,(SELECT DATABASEPROPERTYEX(db_name(), 'RECOVERY')) AS RecoveryModel
    for xml PATH('Meta'), Type)
    -- Data
    ,(select * from (
        select 1 as Tag, null Parent, ID 'Repository!1!ID', null 'Root!2', cast(null as int) 'SessionCount!3', cast(null as binary(8)) 'Version!4' from dbo.Repository
        union
        select distinct 1, null, isnull(RepositoryID, '00000000-0000-0000-0000-000000000000'), null, null, null from dbo.Connections
        union
        select 1, null, '00000000-0000-0000-0000-000000000000', null, null, null
        union
        select 1, null, '00000000-0000-0000-0000-000000910BA1', null, null, null
        union
        select 2, 1, isnull(RepositoryID, '00000000-0000-0000-0000-000000000000'), ID, null, null from dbo.Connections where ConnectionType = 92
        union
        select 3, 1, isnull(RepositoryID, '00000000-0000-0000-0000-000000000000'), null, count(*), null from dbo.Connections group by isnull(RepositoryID, '00000000-0000-0000-0000-000000000000')
        union
        select 4, 1, isnull(RepositoryID, '00000000-0000-0000-0000-000000000000'), null, null, max(version) from dbo.Connections group by isnull(RepositoryID, '00000000-0000-0000-0000-000000000000')
    ) a order by 3, 4, 5, 6 for xml explicit, type) as Repositories
    -- stats
    ,(SELECT s.name as '@Schema', a.type_desc '@Name', count(distinct object_id) '@Count'
        FROM sys.all_objects a
            INNER JOIN sys.schemas s ON s.schema_id = a.schema_id AND s.name NOT IN ('sys', 'INFORMATION_SCHEMA')
        WHERE a.type_desc NOT IN ('SERVICE_QUEUE')
        GROUP BY a.type_desc, s.name
        ORDER BY s.name, a.type_desc
        for xml PATH('ObjectType'), ROOT('Summary'), Type)
    -- tables
    ,(
        select
            s.name as 'Schema', [Table].NAME as 'Name', isnull(c.[Count], 0) as [Count]
            -- columns
            ,(select COLUMN_NAME as Name, COLUMN_DEFAULT as [Default], d.Name as DefaultName, c.IS_NULLABLE as Nullable, c.DATA_TYPE as Type, case when CHARACTER_MAXIMUM_LENGTH = 2147483647 then null else CHARACTER_MAXIMUM_LENGTH end as Length, c.COLLATION_NAME as Collation
            from INFORMATION_SCHEMA.COLUMNS c
                inner join sys.columns c2 on c2.object_id = object_id(c.TABLE_SCHEMA + '.' + c.TABLE_NAME) and c2.name = c.COLUMN_NAME
                left outer join sys.default_constraints d on d.parent_object_id = c2.object_id and d.parent_column_id = c2.column_id
                    where c.TABLE_SCHEMA = s.name and c.TABLE_NAME = [Table].NAME
                    order by 1
                    for xml PATH('Column'), ROOT('Columns'), Type
            )
            -- constraints
            ,(select name as Name,
                (select (select 1 as Tag, null Parent, c.name as [Column!1!!ELEMENT], case when ic.is_included_column = 1 then 'Yes' else null end as [Column!1!Included]
                    from sys.index_columns ic
                        inner join sys.columns c on c.column_id = ic.column_id and c.object_id = ic.object_id
                    where
                        ic.object_id = i.object_id and ic.index_id = i.index_id
                    order by ic.is_included_column asc, ic.key_ordinal
                    for xml explicit, type).query('Column')) as [Columns],
                    lower(type_desc) as Type, case is_unique when 1 then 'YES' else 'NO'  end as [Unique], case is_primary_key when 1 then 'YES' else 'NO' end as PrimaryKey, case is_unique_constraint when 1 then 'YES' else 'NO' end as [UniqueConstraint], case is_disabled when 1 then 'YES' else 'NO' end as [Disabled]
                from sys.indexes i
                where i.object_id = [Table].object_id
                order by 1
                for xml PATH('Constraint'), ROOT('Constraints'), Type
            )
            -- FK
            ,(SELECT f.name AS ForeignKey, 
                   s.Name + '.' + object_name (f.referenced_object_id) AS ReferenceTableName, 
                   (select (select
                        col_name(fc.parent_object_id, fc.parent_column_id) AS [Column], 
                        col_name(fc.referenced_object_id, fc.referenced_column_id) AS Reference
                    from sys.foreign_key_columns as fc
                    where f.object_id = fc.constraint_object_id
                    order by 1, 2
                    for xml PATH('Column'), ROOT('Columns'), Type).query('Columns/Column')) as Columns
                FROM sys.foreign_keys AS f 
                    inner join sys.objects o on o.object_id = f.referenced_object_id
                    inner join sys.schemas s on s.schema_id = o.schema_id
                where f.parent_object_id = [Table].object_id
                order by 1
                for xml PATH('ForeignKey'), ROOT('ForeignKeys'), Type
            )
        from sys.tables [Table]
            inner join sys.schemas s on [Table].schema_id = s.schema_id
            left outer join ({0}) as c on c.object_id = [Table].object_id
        where [Table].Name not in ('sysdiagrams')
        order by Name
        for xml PATH('Table'), Type
    ) as [Tables]
    
    -- functions
    ,(SELECT * FROM (
                SELECT
                    1 AS Tag,
                    NULL AS Parent,
                    NULL AS 'Functions!1!',
                    NULL AS 'Function!2!Schema!ELEMENT',
                    NULL AS 'Function!2!Name!ELEMENT',
                    NULL AS 'Function!2!Code!cdata'
                UNION ALL
                SELECT 2, 1, null, s.name, o.name, definition
                FROM sys.sql_modules AS m 
                    INNER JOIN sys.objects o ON m.object_id = o.object_id
                    INNER JOIN sys.schemas s ON o.schema_id = s.schema_id
                WHERE type_desc like '%function%'
            ) a
        ORDER BY 5
        FOR XML EXPLICIT, TYPE)

    -- procedures
    ,(SELECT * FROM (
                SELECT
                    1 AS Tag,
                    NULL AS Parent,
                    NULL AS 'Procedures!1!',
                    NULL AS 'Procedure!2!Schema!ELEMENT',
                    NULL AS 'Procedure!2!Name!ELEMENT',
                    NULL AS 'Procedure!2!Code!cdata'
                UNION ALL
                SELECT 2, 1, null, s.Name, p.name, c.definition
                FROM sys.procedures AS p
                    LEFT OUTER JOIN sys.all_sql_modules c ON p.object_id = c.object_id
                    INNER JOIN sys.objects o ON p.object_id = o.object_id
                    INNER JOIN sys.schemas s ON o.schema_id = s.schema_id
                WHERE p.name NOT IN ('sp_creatediagram', 'sp_alterdiagram', 'sp_dropdiagram', 'sp_helpdiagramdefinition', 'sp_helpdiagrams', 'sp_renamediagram', 'sp_upgraddiagrams')
            ) a
        ORDER BY 5
        FOR XML EXPLICIT, TYPE)

    -- triggers
    ,(SELECT * FROM (
                SELECT
                    1 AS Tag,
                    NULL AS Parent,
                    NULL AS 'Triggers!1!',
                    NULL AS 'Trigger!2!Schema!ELEMENT',
                    NULL AS 'Trigger!2!Name!ELEMENT',
                    NULL AS 'Trigger!2!Code!cdata'
                UNION ALL
                SELECT 2, 1, null, s.name, t.name, c.definition
                FROM sys.triggers AS t
                    LEFT OUTER JOIN sys.all_sql_modules c ON t.object_id = c.object_id
                    INNER JOIN sys.objects o ON t.object_id = o.object_id
                    INNER JOIN sys.schemas s ON o.schema_id = s.schema_id
            ) a
        ORDER BY 5
        FOR XML EXPLICIT, TYPE)

    -- views
    ,(SELECT * FROM (
                SELECT
                    1 AS Tag,
                    NULL AS Parent,
                    NULL AS 'Views!1!',
                    NULL AS 'View!2!Schema!ELEMENT',
                    NULL AS 'View!2!Name!ELEMENT',
                    NULL AS 'View!2!Code!cdata'
                UNION ALL
                SELECT 2, 1, null, s.name, v.name, c.definition
                FROM sys.views AS v
                    LEFT OUTER JOIN sys.all_sql_modules c ON v.object_id = c.object_id
                    INNER JOIN sys.schemas s ON v.schema_id = s.schema_id
            ) a
        ORDER BY 5
        FOR XML EXPLICIT, TYPE)
FOR XML PATH('Schema'), TYPE";

        /// <summary>
        /// {0} is a table and {1} a column in dbo. The SELECT assigns the name of each matching
        /// foreign key, so if several constraints use the column, only one name is kept. When a
        /// name is found, a dynamic EXEC drops that constraint, and nothing happens otherwise. Both
        /// values are placed as raw text into string literals and into the ALTER statement, so
        /// callers must pass plain identifiers without quotes.
        /// </summary>
        internal const string DROP_CONSTRAINT_BY_FIELD_NAME = @"DECLARE @ConstraintName sysname;
SELECT 
    @ConstraintName = KCU.CONSTRAINT_NAME
FROM INFORMATION_SCHEMA.REFERENTIAL_CONSTRAINTS AS RC 
    INNER JOIN INFORMATION_SCHEMA.KEY_COLUMN_USAGE AS KCU ON KCU.CONSTRAINT_CATALOG = RC.CONSTRAINT_CATALOG AND KCU.CONSTRAINT_SCHEMA = RC.CONSTRAINT_SCHEMA  AND KCU.CONSTRAINT_NAME = RC.CONSTRAINT_NAME
WHERE
    KCU.TABLE_NAME = '{0}' AND
    KCU.COLUMN_NAME = '{1}' AND
    KCU.CONSTRAINT_SCHEMA = 'dbo';
IF @ConstraintName IS NOT NULL EXEC('alter table dbo.{0} drop constraint ' + @ConstraintName)";

        /// <summary>
        /// Defaults are a 5 second connect timeout, a 60 second command timeout and SQLSPI login.
        /// The empty SafeForceConnectionString makes ForceConnectionString read as empty, so
        /// ConnectionString builds from the login mode instead of a forced string.
        /// </summary>
        public SQLServerConnectionDataSource()
        {
            this.Timeout = 5;
            this.CommandTimeout = 60;
            this.SafeForceConnectionString = string.Empty;
            this.RememberCredentialsVisible = true;
            this.LoginMode = SqlServerLoginMode.SQLSPI;
        }

        /// <summary>
        /// Passing true switches SqlServerDataSourceType to AzureSqlDatabase. Passing false leaves
        /// the type as the parameterless constructor left it.
        /// </summary>
        public SQLServerConnectionDataSource(bool sqlAzure) : this()
        {
            this.SqlAzure = sqlAzure;
        }

        #region "Properties"

        /// <summary>
        /// This getter and ImageLarge, ImageSmall, SvgName and TypeName all branch only on
        /// SqlAzure: the Azure resource when the type is AzureSqlDatabase, and the SQL Server
        /// resource in every other case.
        /// </summary>
        public override IImage DashboardImageLarge
        {
            get
            {
                if (this.SqlAzure)
                {
                    return Managers.ImageResources.DashboardAzureLarge;
                }

                return Managers.ImageResources.DashboardSQLServerLarge;
            }
        }

        public override IImage ImageLarge
        {
            get
            {
                if (this.SqlAzure)
                {
                    return Managers.ImageResources.DataSourceAzureLarge;
                }

                return Managers.ImageResources.DataSourceSQLServerLarge;
            }
        }

        public override IImage ImageSmall
        {
            get
            {
                if (this.SqlAzure)
                {
                    return Managers.ImageResources.DataSourceAzureSmall;
                }

                return Managers.ImageResources.DataSourceSQLServerSmall;
            }
        }

        public override bool AllowDataSourceSettingsHistory => true;

        public override bool AttachmentHistorySupported => true;

        /// <summary>
        /// Kept only in memory, never serialized. Assign still copies it to the target instance.
        /// </summary>
        [XmlIgnore]
        public SecureString AuthenticationPassword { get; set; }

        public string AzureApplicationID { get; set; }

        public AzureInteractiveMode AzureInteractiveMode { get; set; }

        public string AzureRedirectUri { get; set; }

        /// <summary>
        /// Resolution order: in private vault mode the parent's string, then a non-empty
        /// ForceConnectionString, then a string built for LoginMode. The getter has side effects.
        /// The SQLSPI and Azure AD password modes call PrepareCredentials, which may show a login
        /// dialog and throws UserCancelConnectionException on cancel. Azure AD interactive mode
        /// stores a user name in session state. A mode not listed falls through to a string with
        /// empty credentials.
        /// </summary>
        public override string ConnectionString
        {
            get
            {
                if (this.PrivateVaultMode)
                {
                    var parent = this.PrivateVaultParentDataSource as SQLServerConnectionDataSource;
                    if (parent != null)
                    {
                        // A private vault reuses the parent's whole string, login mode included,
                        // so it connects to the parent's server and database with the parent's
                        // credentials.
                        return parent.ConnectionString; ;
                    }
                }

                if (!string.IsNullOrEmpty(ForceConnectionString))
                {
                    return ForceConnectionString;
                }

                switch (this.LoginMode)
                {
                    case SqlServerLoginMode.SQLServerAzureADPassword:
                        this.PrepareCredentials();
                        return this.BuildAzureADPasswordConnectionString();
                    case SqlServerLoginMode.SQLServerAzureADIntegrated:
                        return this.BuildAzureADIntegratedConnectionString();
                    case SqlServerLoginMode.SQLServerAzureADInteractive:
                        this.PrepareAzureActiveDirectoryInteractiveUsername();
                        return this.BuildAzureADInteractiveConnectionString();
                    case SqlServerLoginMode.SQLSPI:
                        this.PrepareCredentials();
                        // Uses the session fields that PrepareCredentials has just filled, not
                        // User and Password directly, so an answer typed into the prompt takes
                        // precedence over the saved values.
                        return this.BuildConnectionString(this.ConnectionUserName, String.Empty, this.ConnectionPassword.FromSecureString());
                    case SqlServerLoginMode.CustomAuth:
                        // CustomAuth logs into the server with the DBLogin fields. Authenticate
                        // separately checks the application user, whose name and password live in
                        // ConnectionUserName and ConnectionPassword.
                        return this.BuildConnectionString(VariableManager.ExpandVariables(this.DBLoginUserName), String.Empty, this.DBLoginPassword);
                    case SqlServerLoginMode.IntegratedSecurity:
                        return this.BuildIntegratedSecurityConnectionString();
                }

                // default
                return this.BuildConnectionString(String.Empty, String.Empty, String.Empty);
            }
        }

        /// <summary>
        /// In RDMS mode the version comes from the Upgrader, and is 0 when there is no upgrader.
        /// Otherwise the base value is used.
        /// </summary>
        public override int DatabaseVersion
        {
            get
            {
                if (this.IsRDMSMode)
                {
                    return Upgrader?.DatabaseVersion ?? 0;
                }

                return base.DatabaseVersion;
            }
        }

        public override DataSourceCategory DataSourceCategory => DataSourceCategory.Database;

        public override DataSourceType DataSourceType => DataSourceType.SQLServer;

        public override DataSourceUsage DataSourceUsage => DataSourceUsage.Databases;

        public override string DefaultPrivateVaultSecurityProvider
        {
            get
            {
                return SharedPasswordSecurityProvider.ProviderName;
            }
        }

        /// <summary>
        /// The third format argument describes the login. The two integrated modes show their
        /// localized enum text. Other modes show the session user name when one is set, and
        /// otherwise the stored User with variables expanded.
        /// </summary>
        public override string Description
        {
            get
            {
                string loginMode;
                if (this.LoginMode == SqlServerLoginMode.IntegratedSecurity)
                {
                    loginMode = LocalizationManager.GetEnumText(SqlServerLoginMode.IntegratedSecurity);
                }
                else if (this.LoginMode == SqlServerLoginMode.SQLServerAzureADIntegrated)
                {
                    loginMode = LocalizationManager.GetEnumText(SqlServerLoginMode.SQLServerAzureADIntegrated);
                }
                else if (!string.IsNullOrEmpty(this.ConnectionUserName))
                {
                    loginMode = this.ConnectionUserName;
                }
                else
                {
                    loginMode = VariableManager.ExpandVariables(this.User);
                }

                return string.Format(MsgResources.SQLServerConnectionDataSourceDescriptionFormat, base.Description, this.ResolvedDatabase, loginMode);
            }
        }

        public string Domain
        {
            get;
            set;
        }

        /// <summary>
        /// Serialized only in encoded form, as SafeForceConnectionString under Key(). Assigning
        /// null or empty clears the stored value, and an empty stored value reads back as empty
        /// without decoding. A non-empty value bypasses every login-mode branch in
        /// ConnectionString.
        /// </summary>
        [XmlIgnore]
        public string ForceConnectionString
        {
            get
            {
                if (string.IsNullOrEmpty(this.SafeForceConnectionString))
                {
                    return string.Empty;
                }

                return UnsafeEncryptionManager.Deobfuscate(this.SafeForceConnectionString, Key());
            }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    this.SafeForceConnectionString = string.Empty;
                    return;
                }

                this.SafeForceConnectionString = UnsafeEncryptionManager.Obfuscate(value, Key());
            }
        }

        /// <summary>
        /// Reads true only when LoginMode is IntegratedSecurity. Setting false does nothing; only
        /// another LoginMode value leaves integrated security. ShouldSerializeIntegratedSecurity
        /// returns false, so the property is never written, but reading true from XML still
        /// switches the mode.
        /// </summary>
        public bool IntegratedSecurity
        {
            get
            {
                return this.loginMode == SqlServerLoginMode.IntegratedSecurity;
            }
            set
            {
                if (value)
                {
                    this.loginMode = SqlServerLoginMode.IntegratedSecurity;
                }
            }
        }

        /// <summary>
        /// Azure AD interactive mode is ready once the database can be queried. Every other mode
        /// depends on whether credentials have been validated.
        /// </summary>
        public override bool IsAccessRequestReady
        {
            get
            {
                if (LoginMode == SqlServerLoginMode.SQLServerAzureADInteractive)
                {
                    return this.ReadyToQueryDatabase;
                }
                return HasValidatedCredentials;
            }
        }

        public override bool IsAdvancedDataSource => true;

        public override bool IsDisableSqlUserManagementSupported
        {
            get { return true; }
        }

        public override bool IsDuplicateFolderRemovalSupported
        {
            get { return true; }
        }

        public override bool IsIndexRebuildSupported
        {
            get { return true; }
        }

        public override bool IsOriginalRepositoryIDSupported
        {
            get
            {
                return true;
            }
        }

        public override bool IsPrivateVaultMigrationSupported => true;

        /// <summary>
        /// Not serialized. It also changes how DatabaseVersion is resolved.
        /// </summary>
        [XmlIgnore]
        public bool IsRDMSMode { get; set; }

        [DefaultValue(SqlServerLoginMode.SQLSPI)]
        public SqlServerLoginMode LoginMode
        {
            get
            {
                return this.loginMode;
            }
            set
            {
                this.loginMode = value;
            }
        }

        public override bool MasterPasswordEnabled => true;

        /// <summary>
        /// Clear-text view of SafePassword, encoded and decoded with Key(). Empty input clears the
        /// stored value, and an empty stored value reads as empty. Only SafePassword is written to
        /// XML.
        /// </summary>
        [XmlIgnore]
        public string Password
        {
            get
            {
                if (string.IsNullOrEmpty(this.SafePassword))
                {
                    return string.Empty;
                }

                return UnsafeEncryptionManager.Deobfuscate(this.SafePassword, Key());
            }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    this.SafePassword = string.Empty;
                    return;
                }

                this.SafePassword = UnsafeEncryptionManager.Obfuscate(value, Key());
            }
        }

        public override PrivateVaultConnectionType PrivateVaultConnectionTypeDefaultValue
        {
            get { return PrivateVaultConnectionType.SharedFile; }
        }

        [XmlIgnore]
        public bool RememberCredentialsVisible { get; set; }

        /// <summary>
        /// Expanded through VariableManager on every read, so a change to a variable's value is
        /// picked up without saving the data source again.
        /// </summary>
        public string ResolvedDatabase
        {
            get
            {
                return VariableManager.ExpandVariables(this.Database);
            }
        }

        public string ResolvedServer
        {
            get
            {
                return VariableManager.ExpandVariables(this.Server);
            }
        }

        [DefaultValue("")]
        public string SafeForceConnectionString { get; set; }

        public string SafePassword
        {
            get;
            set;
        }

        /// <summary>
        /// Extra XML that GetSchemaXml inserts right after the opening Schema tag of the diagnostic
        /// document.
        /// </summary>
        public string SchemaInfo
        {
            get;
            set;
        }

        /// <summary>
        /// Settable only through SetSecurityManagerOverride.
        /// </summary>
        [XmlIgnore]
        public ISecurityManager SecurityManagerOverride { get; private set; }

        public string Server
        {
            get;
            set;
        }

        public override ServerType ServerType => ServerType.SQLServer;

        /// <summary>
        /// True exactly when the type is AzureSqlDatabase. Setting true switches the type, while
        /// setting false keeps the current type, so assigning false never turns an Azure source
        /// back into Normal.
        /// </summary>
        [DefaultValue(false)]
        public bool SqlAzure
        {
            get { return this.SqlServerDataSourceType == SqlServerDataSourceType.AzureSqlDatabase; }
            set { this.SqlServerDataSourceType = value ? SqlServerDataSourceType.AzureSqlDatabase : this.SqlServerDataSourceType; }
        }

        /// <summary>
        /// Built only from stored settings, with no prompt and no session fields, unlike
        /// ConnectionString. The public TestConnection uses it when no string is passed. Every mode
        /// starts from the resolved server, the resolved database and Timeout. Azure sources then
        /// get their Data Source rewritten by FixConnectionStringDataSource, and the result passes
        /// through InjectAdvancedSettings.
        /// </summary>
        public string SqlServerConnectionString
        {
            get
            {
                var builder = new SqlConnectionStringBuilder();
                builder.DataSource = this.ResolvedServer.NullToEmpty();
                builder.InitialCatalog = this.ResolvedDatabase.NullToEmpty();
                builder.ConnectTimeout = this.Timeout;

                switch (this.LoginMode)
                {
                    case SqlServerLoginMode.SQLSPI:
                        builder.UserID = VariableManager.ExpandVariables(this.User).NullToEmpty();
                        builder.Password = this.Password.NullToEmpty();
                        break;
                    case SqlServerLoginMode.IntegratedSecurity:
                        builder.IntegratedSecurity = true;
                        // Integrated Security is set, but the helper also fills UserID with the
                        // domain-qualified user and Password with the stored password.
                        this.PrepareIntegratedSecuritySqlServerConnectionString(builder);
                        break;
                    case SqlServerLoginMode.CustomAuth:
                        builder.UserID = VariableManager.ExpandVariables(this.DBLoginUserName).NullToEmpty();
                        builder.Password = this.DBLoginPassword.NullToEmpty();
                        break;
                    case SqlServerLoginMode.SQLServerAzureADIntegrated:
                        builder.Authentication = SqlAuthenticationMethod.ActiveDirectoryIntegrated;
                        break;
                    case SqlServerLoginMode.SQLServerAzureADInteractive:
                        this.PrepareAzureADInteractiveSQLServerConnectionString(builder);
                        break;
                    case SqlServerLoginMode.SQLServerAzureADPassword:
                        builder.UserID = VariableManager.ExpandVariables(this.User).NullToEmpty();
                        builder.Password = this.Password.NullToEmpty();
                        builder.Authentication = SqlAuthenticationMethod.ActiveDirectoryPassword;
                        break;
                }

                if (this.SqlAzure)
                {
                    // For example, "srv1" becomes "tcp:srv1,1433". An empty server stays empty.
                    builder.DataSource = FixConnectionStringDataSource(builder.DataSource).NullToEmpty();
                }

                var ret = builder.ToString();
                return InjectAdvancedSettings(ret);
            }
        }

        [DefaultValue(SqlServerDataSourceType.Normal)]
        public SqlServerDataSourceType SqlServerDataSourceType
        {
            get;
            set;
        }

        public override string SQLTablePrefix
        {
            get
            {
                return "dbo.";
            }
        }

        public override bool SupportDatabaseDiagnostic => true;
        public override bool SupportDataSourceInfoHtml => true;

        public override bool SupportDynamicRootCreation
        {
            get
            {
                return false;
            }
        }

        public override bool SupportIntelligentCaching => true;

        public override bool SupportLastUsageLogs => true;

        public override bool SupportMultiVaultSearch => true;

        public override bool SupportPackDataSource => true;

        public override bool SupportPingOnline => true;

        public override bool SupportResetConnectionHistorySQL => true;

        public override bool SupportRoamingSettings => true;

        public override bool SupportTimeBasedAccess => true;

        public override bool SupportUserTimeBasedAccess => HasValidatedCredentials;

        public override string SvgName
        {
            get
            {
                if (SqlAzure)
                {
                    return SvgNames.Azure;
                }

                return SvgNames.SQLServer;
            }
        }

        [DefaultValue(5)]
        public int Timeout
        {
            get;
            set;
        }

        public override string TypeName
        {
            get
            {
                if (SqlAzure)
                {
                    return BusinessResources.DataSourceType_SQLAzure;
                }

                return BusinessResources.DataSourceType_SQLServer;
            }
        }

        public override bool UseDBLogin 
        {
            get { return this.loginMode == SqlServerLoginMode.CustomAuth; }
            set
            {
                if (value)
                {
                    this.loginMode = SqlServerLoginMode.CustomAuth;
                }
            }
        }

        public string User
        {
            get;
            set;
        }

        public string WebAppPhysicalPath
        {
            get;
            set;
        }

        /// <summary>
        /// Process-wide switch. Any non-zero value makes CreateDbConnection return a plain
        /// SqlConnection without retries, just like the matching user option.
        /// </summary>
        internal static int DisableResilientDatabaseConnectionHandling { get; set; } = 0;
        internal override string SQLIsNullSyntax => "ISNULL";

        protected override bool SupportAttachmentCount => true;
        protected override bool SupportHandbookCount => true;
        protected override bool SupportTodoOpenCount => true;

        #endregion

        #region Methods

        /// <summary>
        /// Opens a connection only to read the provider's Databases schema collection. The
        /// connection is disposed before the method returns, but the returned DataTable remains
        /// usable.
        /// </summary>
        public static DataTable GetDatabases(string connectionString)
        {
            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                conn.Open();
                return conn.GetSchema("Databases");
            }
        }

        /// <summary>
        /// Returns an exception instead of throwing one: null means success. At debug level 1 it
        /// shows the connection string with any password replaced by asterisks. Reading one row of
        /// dbo.Connections checks the login and the presence of the expected table together.
        /// </summary>
        public static Exception TestDatabaseConnection(string connectionString)
        {
            try
            {
                using (SqlConnection conn = new SqlConnection(connectionString))
                {
                    if (OptionManager.Options.IsDebugLevel(DebugLevel.Level1))
                    {
                        var builder = new SqlConnectionStringBuilder(connectionString);
                        if (!string.IsNullOrEmpty(builder.Password))
                        {
                            builder.Password = "*******";
                        }

                        Kernel.UIService.ShowMessage(string.Format(MsgResources.UsingConnectionStringX, builder));
                    }

                    conn.Open();
                    SqlCommand command = new SqlCommand("select top 1 * from dbo.Connections", conn);
                    command.ExecuteReader();
                    return null;
                }
            }
            catch (Exception ex)
            {
                return ex;
            }
        }

        /// <summary>
        /// Applies the initial settings to a database that was just created. A missing root
        /// connection is created. Lock-down changes the root's role override and replaces
        /// Engine.SecurityProvider before saving, so the save is not checked against the current
        /// security provider. AllowSubConnection is only ever forced to No, and pwned-password
        /// checking is only ever switched on. Other flags are copied as given, and the settings are
        /// saved through the same connection string.
        /// </summary>
        public void ApplyCreateDatabaseSettings(CreateDatabaseSettings settings, string connectionString)
        {
            if (settings == null)
            {
                return;
            }

            var root = this.GetInitialConnectionRoot(connectionString);
            if (root == null)
            {
                root = Connection.CreateRoot();
            }

            if (settings.IsLockedDownByDefault)
            {
                root.Security.RoleOverride = SecurityRoleOverride.LockDown;
                // Replaces the provider on the shared engine, so the change reaches beyond this
                // data source.
                Engine.SecurityProvider = new NoSecurityProvider();

                this.SaveConnection(root);
            }

            var dataSourceSettings = this.GetDataSourceSettings(connectionString);
            if (!settings.AllowSubConnection)
            {
                dataSourceSettings.AllowSubConnection = DefaultBoolean.No;
            }
            dataSourceSettings.AllowVirtualGroups = settings.AllowVirtualGroups;
            dataSourceSettings.AllowLocalPasswordTemplates = settings.AllowLocalPasswordTemplates;
            dataSourceSettings.AllowLocalTemplates = settings.AllowLocalTemplates;
            dataSourceSettings.IsLockedDownByDefault = settings.IsLockedDownByDefault;
            dataSourceSettings.UseLegacySecurity = settings.UseLegacySecurity;
            if (settings.EnablePwnedCheckByDefault)
            {
                dataSourceSettings.PasswordPwnedUsage = PasswordPwnedUsage.Enabled;
            }

            this.SaveDataSourceSettings(dataSourceSettings, connectionString);
        }

        /// <summary>
        /// Copies the values from this instance into the argument, after base.Assign has run. A
        /// target that is not a SQL Server source receives only the base fields.
        /// </summary>
        public override void Assign(BaseConnectionDataSource dataSource)
        {
            base.Assign(dataSource);

            var other = dataSource as SQLServerConnectionDataSource;
            if (other == null)
            {
                return;
            }

            other.Database = this.Database;
            other.Domain = this.Domain;
            other.LoginMode = this.LoginMode;
            other.SafePassword = this.SafePassword;
            other.Server = this.Server;
            other.User = this.User;
            other.AlwaysAskForPassword = this.AlwaysAskForPassword;
            other.SqlServerDataSourceType = this.SqlServerDataSourceType;
            other.AzureInteractiveMode = this.AzureInteractiveMode;
            other.AuthenticationPassword = this.AuthenticationPassword;
            other.ConnectionPassword = this.ConnectionPassword;
            other.ConnectionUserName = this.ConnectionUserName;
            other.Timeout = this.Timeout;
            other.CommandTimeout = this.CommandTimeout;
            other.UserNameEditable = this.UserNameEditable;
            other.AdvancedParameters = this.AdvancedParameters;
            other.PingOnlineMethod = this.PingOnlineMethod;
            other.AzureApplicationID = this.AzureApplicationID;
            other.AzureRedirectUri = this.AzureRedirectUri;
        }

        /// <summary>
        /// CustomAuth with supported security checks the application user against the database's
        /// user table. Every other mode uses the base check. After a successful login, a stored
        /// hash in an older format is rewritten, and a user who must change their password is
        /// prompted. The offline hash and user name are refreshed from the session credentials
        /// whether or not authentication succeeded.
        /// </summary>
        public override bool Authenticate()
        {
            bool auth;
            UserEntity sqlUser;

            if (this.LoginMode == SqlServerLoginMode.CustomAuth && this.Security.IsSupported)
            {
                this.PrepareCustomCredentials();

                auth = this.AuthenticateCustom(this.ConnectionUserName, this.ConnectionPassword);

                SQLServerSecuritySubDataSource sec = (SQLServerSecuritySubDataSource)this.Security;
                // force saving the password with the new algorithm
                sqlUser = this.Security.GetUser();
                // DefaultUserEntityPasswordFormat is set by DatabaseVersionInit. When the stored
                // format differs, the hash is saved again with the clear password just checked. A
                // failure is logged and rolled back, and the authentication result stays as it
                // was.
                if (auth && sqlUser != null && sqlUser.UserAccount.PasswordFormat != sec.DefaultUserEntityPasswordFormat)
                {
                    using (var dbc = this.CreateDbConnection())
                    {
                        IDbTransaction trans = null;
                        try
                        {
                            this.OpenConnection(dbc);
                            trans = dbc.BeginTransaction();
                            sec.SavePassword(sqlUser, this.ConnectionPassword.FromSecureString(), trans);

                            trans.Commit();
                        }
                        catch (Exception ex)
                        {
                            LogManager.LogDebug(ex);
                            if (trans != null)
                            {
                                this.Rollback(trans);
                            }
                        }
                    }
                }
            }
            else
            {
                auth = base.Authenticate();
                sqlUser = this.Security.GetUser();
            }

            // ChangePassword throws UserCancelConnectionException when the dialog is dismissed, so
            // the login is aborted rather than returning true.
            if (auth && sqlUser != null && sqlUser.UserAccount.UserMustChangePasswordAtNextLogon)
            {
                this.ChangePassword(sqlUser);
            }

            // The hash is taken from whatever ConnectionPassword holds at this point, so offline
            // mode later checks against the password used for this login.
            this.OfflineEngine.OfflineHash = UnsafeEncryptionManager.CreateHash(this.ConnectionPassword.FromSecureString());
            this.OfflineEngine.OfflineUserName = this.ConnectionUserName;

            return auth;
        }

        /// <summary>
        /// Returns false when the user has no login data or when Security is not the SQL Server
        /// implementation. Otherwise the password check belongs to SQLServerSecuritySubDataSource.
        /// </summary>
        public bool AuthenticateCustom(string username, SecureString password)
        {
            var entity = this.Security.GetUserLoginData(username);
            if (entity == null)
            {
                return false;
            }

            var security = this.Security as SQLServerSecuritySubDataSource;
            if (security == null)
            {
                return false;
            }

            return security.ValidateUserPassword(entity, password);
        }

        /// <summary>
        /// Only need to throw exceptions if this data source' database upgrade scripts depend on another data source
        /// being at a particular version.
        /// </summary>
        public override void BeforeUpgrade(bool silent)
        {
            // Before upgrade scripts run, known tables are moved into dbo, or empty duplicates
            // outside dbo are dropped, so that scripts addressing dbo.* find them.
            this.FixTablesInWrongSchema();
        }

        public override void ClearCredentials()
        {
            base.ClearCredentials();
            this.Password = string.Empty;
            this.User = string.Empty;
            this.Domain = string.Empty;
        }

        /// <summary>
        /// A private vault with a database parent opens connections through the parent, so it
        /// shares the parent's server and credentials.
        /// </summary>
        public override IDbConnection CreateDbConnection(bool master, int? connectTimeout = null)
        {
            if (PrivateVaultMode)
            {
                var parent = this.PrivateVaultParentDataSource as DatabaseConnectionDataSource;
                if (parent != null)
                {
                    return parent.CreateDbConnection(master, connectTimeout);
                }
            }

            return base.CreateDbConnection(master, connectTimeout);
        }

        public override IDbConnection CreateDbConnection(string connectionString)
        {
            return CreateDbConnection(connectionString, true);
        }

        /// <summary>
        /// Normal path: up to three attempts, with a retry only when the error number is in
        /// TRANSIENT_ERROR_NUMBERS. With openConnection false nothing is opened, so no error can
        /// occur and the first attempt returns. A successful open also sets IsReady.
        /// </summary>
        public IDbConnection CreateDbConnection(string connectionString, bool openConnection)
        {
            if (PrivateVaultMode)
            {
                var parent = this.PrivateVaultParentDataSource as SQLServerConnectionDataSource;
                if (parent != null)
                {
                    return parent.CreateDbConnection(connectionString, openConnection);
                }
            }

            if (OptionManager.Options.DisableResilientDatabaseConnectionHandling)
            {
                return new SqlConnection(connectionString);
            }

            if (DisableResilientDatabaseConnectionHandling != 0)
            {
                return new SqlConnection(connectionString);
            }

            // Adds the provider's own reconnect of an idle connection (2 tries, 10 seconds apart)
            // on top of the attempt loop below.
            var builder = new SqlConnectionStringBuilder(connectionString);
            builder.ConnectRetryCount = 2;
            builder.ConnectRetryInterval = 10;
            int maxRetry = 3;   // internal retry - not configurable - configure the builder.
            List<int> errors = null;

            // Sleep sequence: attempt 1 has no wait, attempt 2 waits 2500 ms, and attempt 3 waits
            // 1000 ms, because the interval is divided by 2.5 after each sleep.
            double retryInterval = 2.5;
            for (int index = 1; index <= maxRetry; index++)
            {
                try
                {
                    if (index > 1)
                    {
                        ProfileManager.LogDebug($"Transient error encountered {index} of {maxRetry} (Sleep: {(1000 * retryInterval)}ms)");
                        Thread.Sleep(Convert.ToInt32(1000 * retryInterval));
                        retryInterval /= 2.5;
                    }
                    // From the second attempt the connect timeout is a third of its value, with a
                    // floor of ConnectRetryInterval. For example, 30 becomes 10, and 5 becomes 1,
                    // which is then raised to 10.
                    if (index == 2)
                    {
                        builder.ConnectTimeout = builder.ConnectTimeout / 3;
                        if (builder.ConnectTimeout < builder.ConnectRetryInterval)
                        {
                            builder.ConnectTimeout = builder.ConnectRetryInterval;
                        }
                    }

                    var conn = new SqlConnection(builder.ToString());
                    if (openConnection)
                    {
                        conn.Open();
                        this.IsReady = true;
                    }

                    return conn;
                }
                catch (Exception sqlEx)
                {
                    if (errors == null)
                    {
                        // A private copy per call, because IsTransientError removes matched
                        // numbers. Each error number therefore earns at most one retry within this
                        // call: the same 40613 seen twice is rethrown the second time.
                        errors = TRANSIENT_ERROR_NUMBERS.ToList(); // always fetch a fresh array to not conflict with other thread
                    }

                    if (this.IsTransientError(errors, sqlEx))
                    {
                        // Empties every SqlClient pool, so the next attempt opens a fresh physical
                        // connection instead of reusing a broken pooled one.
                        SqlConnection.ClearAllPools();
                        continue;
                    }

                    throw;
                }
            }

            // Reached only when all three attempts failed with transient errors; callers then
            // receive null instead of an exception.
            return null;
        }

        /// <summary>
        /// The database version selects the hash format for new or re-saved passwords: 305 or lower
        /// gives PBKDF2, and 306 or higher gives Argon2. Authenticate compares stored accounts
        /// against this format.
        /// </summary>
        public override void DatabaseVersionInit(int dbVersion)
        {
            ((SQLServerSecuritySubDataSource)Security).DefaultUserEntityPasswordFormat = dbVersion < 306 ? UserEntityPasswordFormat.PBKDF2 : UserEntityPasswordFormat.Argon2;
        }

        /// <summary>
        /// Along with the base behaviour, it drops the saved password and forces a prompt on every
        /// connection.
        /// </summary>
        public override void DisableDataSourcePassword()
        {
            base.DisableDataSourcePassword();
            SafePassword = string.Empty;
            AlwaysAskForPassword = true;
        }

        /// <summary>
        /// Builds the command through CreateDbCommand with the given connection and timeout, and
        /// returns the provider's task for ExecuteNonQueryAsync. IndexRebuild polls this task until
        /// it completes.
        /// </summary>
        public Task<int> ExecuteNonQueryAsync(string sql, IDbConnection dbConnection, IDbDataParameter[] parameters, int commandTimeout = -1)
        {
            using (var dbCommand = (SqlCommand)this.CreateDbCommand(sql, dbConnection, parameters, commandTimeout, true))
            {
                return dbCommand.ExecuteNonQueryAsync();
            }
        }

        /// <summary>
        /// SQL and socket failures are rethrown as TryGoOfflineException, which carries only the
        /// message. Any other exception propagates unchanged.
        /// </summary>
        public override T ExecuteScalar<T>(string sql, IDbDataParameter[] parameters)
        {
            try
            {
                return base.ExecuteScalar<T>(sql, parameters);
            }
            catch (Exception e)
            {
                if (e is SqlException || e.IsExceptionOfType(typeof(SocketException)))
                {
                    // Throw this custom exception so we try to go offline
                    throw new TryGoOfflineException(e.Message);
                }

                throw;
            }
        }

        /// <summary>
        /// A message naming 'SQLNCLI' gets the native-client hint prefixed to the original text.
        /// When the base message contains an AADSTS code, it is replaced entirely by the Azure AD
        /// failure message.
        /// </summary>
        public override string GetConnectionErrorMessage(Exception exception, bool includeGenericMessage = true)
        {
            if (exception.Message.Contains("'SQLNCLI'"))
            {
                return MsgResources.UnableToConnectToTheServerNativeClientNotInstalled + exception.Message;
            }

            var errorMessage = base.GetConnectionErrorMessage(exception, includeGenericMessage);

            if (errorMessage != null && errorMessage.Contains("AADSTS"))
            {
                return MsgResources.AzureActiveDirectoryAuthenticationWithSqlServerFailed;
            }
            
            return errorMessage;
        }

        /// <summary>
        /// Looks up the resolved database in sys.databases, left-joined to its encryption key, so a
        /// database without a key yields a row with a null state and returns false. Any failure,
        /// including missing permission on the DMV, also gives false.
        /// </summary>
        public bool GetDatabaseTransparentDataEncryptionEnabled()
        {
            try
            {
                string sql = "SELECT db.name, dm.encryption_state AS is_encrypted\r\n" +
                "FROM \r\n" +
                "    sys.databases db\r\n" +
                "    LEFT OUTER JOIN sys.dm_database_encryption_keys dm\r\n" +
                "        ON db.database_id = dm.database_id\r\n" +
                "WHERE name = @databaseName";

                var parameters = new IDbDataParameter[]
                {
                    CreateParameter("@databaseName", ResolvedDatabase)
                };

                var dataTable = this.GetData(sql, parameters, ConnectionString);
                if (dataTable.Rows.Count > 0)
                {
                    // Check if the value of is_encrypted is 3 which is the TDE is enabled.
                    return DataRowHelper.GetIntField(dataTable.Rows[0], "is_encrypted", 0) == 3;
                }
            }
            catch
            {
                // swallow any error - default to not encrypted.
            }

            return false;
        }

        /// <summary>
        /// Reads the Settings column and the cache field named by CacheFieldName from DatabaseInfo
        /// on the given connection string, then hands the table to ProcessDataSourceSettings.
        /// </summary>
        public DataSourceSettings GetDataSourceSettings(string connectionString)
        {
            var sql = $"SELECT Settings, {this.CacheFieldName} as ConnectionCacheID FROM dbo.DatabaseInfo";
            var dataTable = GetData(sql, null, connectionString);
            return ProcessDataSourceSettings(dataTable);
        }

        public override string GetErrorMessageInformation()
        {
            string msg = "Database version: " + DatabaseVersion;
            return msg;
        }

        /// <summary>
        /// The repository count is reported only when usage sharing is on, and is 0 otherwise.
        /// </summary>
        public override DataSourceEventInfo GetEventInfo(int numberOfConnections)
        {
            int repositoryCount = !OptionManager.Options.ShareUsageData ? 0 : RepositoryManager.Repositories.Length;
            return new DataSourceEventInfo(this.DataSourceType.ToString(), numberOfConnections, new SQLServerEventInfo(this.LoginMode.ToString(), this.SqlAzure, repositoryCount));
        }

        public override string GetSchemaXml()
        {
            // Aggregate has no seed, so a database with no user tables throws
            // InvalidOperationException here.
            var sqlRowCount = Daldevel.Utils.SqlClientUtils.GetDataSet(DIAGNOS_ROW_COUNT_SQL, ConnectionString)
                .Tables[0]
                .AsEnumerable()
                .Select(dr => dr[0].ToString())
                .Aggregate((c, n) => c + @" union all " + n);

            var parameters = new IDbDataParameter[]
            {
                new SqlParameter()
                {
                    ParameterName = "@RDMVersion",
                    Value = SystemManager.AssemblyVersion
                }
            };

            var ret = Daldevel.Utils.SqlClientUtils.ExecuteScalar<string>(String.Format(DIAGNOS_SCHEMA, sqlRowCount), ConnectionString, parameters);

            if (!string.IsNullOrEmpty(SchemaInfo) && ret != null && ret.StartsWith("<Schema>"))
            {
                // "<Schema>" is 8 characters long, so SchemaInfo is inserted right after the
                // opening tag and becomes its first child.
                ret = ret.Insert(8, SchemaInfo);
            }

            return ret;
        }

        /// <summary>
        /// Runs the script at the given position in the array filled by PrepareIndexRebuild, where
        /// position 0 is sp_updatestats. A negative index, an index past the end, or an unprepared
        /// array returns false without touching the database.
        /// </summary>
        public override bool IndexRebuild(int index)
        {
            if (index < 0)
            {
                return false;
            }

            if (indexes.IsNullOrEmpty())
            {
                return false;
            }

            if (index >= this.indexes.Length)
            {
                return false;
            }

            try
            {
                using (var dbc = this.CreateDbConnection())
                {
                    this.OpenConnection(dbc);
                    var task = this.ExecuteNonQueryAsync(this.indexes[index], dbc, null);

                    // Blocks the calling thread, checking every 100 ms, so the connection stays
                    // open until the asynchronous command has finished.
                    while (!task.IsCompleted)
                    {
                        Thread.Sleep(100);
                    }

                    return true;
                }
            }
            catch (Exception ex)
            {
                LogManager.LogDebug(ex);
                return true;
            }
        }

        /// <summary>
        /// A data source saved with the Password offline mode is upgraded to PasswordAndProfile.
        /// </summary>
        public override void Migrate()
        {
            base.Migrate();

            if (this.OfflineMode == OfflineMode.Password)
            {
                this.OfflineMode = OfflineMode.PasswordAndProfile;
            }
        }

        /// <summary>
        /// The flag is raised first and cleared at the end only when every watched setting compares
        /// unchanged. Any comparison that reports a difference returns at once and leaves the
        /// offline cache marked dirty. A cache already dirty from the base check, or an original of
        /// another type, keeps the current flag.
        /// </summary>
        public override void OfflineCacheDirty(BaseConnectionDataSource original)
        {
            base.OfflineCacheDirty(original);

            if (this.IsOfflineCacheDirty)
            {
                // already dirty
                return;
            }

            var o = original as SQLServerConnectionDataSource;
            if (o == null)
            {
                return;
            }

            // set to dirty
            this.IsOfflineCacheDirty = true;

            // clean for specific changes
            if (OriginalCompare(o.ResolvedDatabase, this.ResolvedDatabase))
            {
                return;
            }

            if (o.LoginMode != this.LoginMode)
            {
                return;
            }

            if (OriginalCompare(o.SafePassword, this.SafePassword))
            {
                return;
            }

            if (OriginalCompare(o.ResolvedServer, this.ResolvedServer))
            {
                return;
            }

            if (OriginalCompare(o.User, this.User))
            {
                return;
            }

            if (OriginalCompare(o.ConnectionPassword, this.ConnectionPassword))
            {
                return;
            }

            if (OriginalCompare(o.ConnectionUserName, this.ConnectionUserName))
            {
                return;
            }

            if (o.UserNameEditable != this.UserNameEditable)
            {
                return;
            }

            if (OriginalCompare(o.AzureApplicationID, this.AzureApplicationID))
            {
                return;
            }

            if (OriginalCompare(o.AzureRedirectUri, this.AzureRedirectUri))
            {
                return;
            }

            // no dirty found
            this.IsOfflineCacheDirty = false;
        }

        /// <summary>
        /// Opens only a closed SqlConnection, and ignores null, other connection types and
        /// connections that are already open. UserCancelConnectionException always propagates. For
        /// a SQL connection-type error the open is tried exactly once more, and a second failure
        /// propagates.
        /// </summary>
        public override void OpenConnection(IDbConnection dbConnection)
        {
            if (dbConnection == null)
            {
                return;
            }

            var sqlConnection = dbConnection as SqlConnection;
            if (sqlConnection == null)
            {
                return;
            }
            
            if (dbConnection.State != ConnectionState.Closed)
            {
                return;
            }

            try
            {
                sqlConnection.Open();
                this.IsReady = true;
            }
            catch (Exception ex)
            {
                if (ex.IsException<UserCancelConnectionException>())
                {
                    throw;
                }

                // transient exceptions would have be handled by "CreateDbConnection()", all we able to handle is SQL Azure AAD token expiry.
                if (ErrorManager.IsSqlConnectionTypeException(ex))
                {
                    sqlConnection.Open();
                    this.IsReady = true;
                    return;
                }
                throw;
            }
        }

        /// <summary>
        /// Returns false when no server is set. It returns true without probing for DoNotCheck, for
        /// names starting with "." and for anything containing "localhost". Otherwise it probes one
        /// host and port by ping or TCP connect. Any exception is logged silently and reported as
        /// offline.
        /// </summary>
        public override bool PingOnline()
        {
            try
            {
                if (string.IsNullOrEmpty(this.ResolvedServer))
                {
                    return false;
                }

                if (this.PingOnlineMethod == PingOnlineMethod.DoNotCheck || this.ResolvedServer.StartsWith(".") || this.ResolvedServer.ToLower().Contains($"localhost"))
                {
                    return true;
                }

                // The instance name after a backslash is dropped, and a port after a comma
                // overrides 1433. "srv1,1500" probes srv1:1500 and "srv1\inst" probes srv1:1433.
                // In "srv1\inst,1500" the port goes away with the instance part, so 1433 is used.
                string host = this.ResolvedServer.Split('\\')[0].Trim();

                int port = 1433;

                if (host.Contains(","))
                {
                    var hostPort = host.Split(',');
                    host = hostPort[0].Trim();
                    if (hostPort.Length > 1)
                        port = hostPort[1].ToInt(port);
                }

                return PingManager.IsOnline(
                    new IsOnlineParameter(host)
                    {
                        Method = (this.PingOnlineMethod == PingOnlineMethod.Ping ? PingConnectionMethod.Ping : PingConnectionMethod.TcpConnect),
                        Port = port,
                        PacketCount = 1
                    });
            }
            catch (Exception ex)
            {
                LogManager.LogSilentError(ex);
                return false;
            }
        }

        /// <summary>
        /// Returns display names and stores matching scripts in indexes. Entry 0 is always the
        /// statistics update. Indexes fragmented at 15% or more are added: up to 30% they are
        /// reorganized, and above 30% they are rebuilt with fill factor 75. For example, 10% is
        /// skipped, 22% is reorganized and 45% is rebuilt. Heaps (index_id 0) are excluded.
        /// </summary>
        public override string[] PrepareIndexRebuild()
        {
            List<string> list = new List<string>();
            List<string> sqlscripts = new List<string>();
            list.Add("Update statistics");
            sqlscripts.Add("EXEC sp_updatestats;");
            using (var cn = this.CreateDbConnection())
            {
                this.OpenConnection(cn);
                using (IDataReader dr = this.ExecuteReader(@"select distinct idx.Name,
   case
     when pst.avg_fragmentation_in_percent <= 30 then
        'alter index [' + idx.Name + '] on [' + schema_name(o.schema_id) + '].[' + object_name(o.object_id) + '] reorganize;'
     when pst.avg_fragmentation_in_percent > 30 then
        'alter index [' + idx.Name + '] on [' + schema_name(o.schema_id) + '].[' + object_name(o.object_id) + '] rebuild with (fillfactor = 75, sort_in_tempdb = on, statistics_norecompute = off);'
     else null end
from sys.dm_db_index_physical_stats(db_id(), null, null, null, 'SAMPLED') as pst
    inner join sys.objects o on o.object_id = pst.object_id
    inner join sys.indexes idx on pst.object_id = idx.object_id and pst.index_id = idx.index_id
where pst.index_id != 0
    and pst.alloc_unit_type_desc IN ( N'IN_ROW_DATA', N'ROW_OVERFLOW_DATA')
    and pst.avg_fragmentation_in_percent >= 15
", cn))
                {
                    try
                    {
                        // A failure while reading keeps whatever was collected so far, so the
                        // caller still gets at least the statistics entry.
                        while (dr.Read())
                        {
                            list.Add(DataReaderUtils.ReadString(dr, 0));
                            sqlscripts.Add(DataReaderUtils.ReadString(dr, 1));
                        }
                    }
                    catch (Exception ex)
                    {
                        LogManager.LogDebug(ex);
                        // Return the result with just the statistics
                    }
                }
            }

            // Replaced on each call, so the positions handed to IndexRebuild always refer to the
            // latest prepared list.
            indexes = sqlscripts.ToArray();
            return list.ToArray();
        }

        /// <summary>
        /// Re-encrypts PAM credentials first and then PAM password history, each in its own read
        /// transaction. A table that does not exist is skipped.
        /// </summary>
        public void ReEncryptPamPasswords(byte[] oldKey, byte[] newKey)
        {
            this.ReEncryptPamCredentials(oldKey, newKey);
            this.ReEncryptPamPasswordHistory(oldKey, newKey);
        }

        /// <summary>
        /// Each LoginHistory row that has TokenInfo gets its session key decrypted with oldKey and
        /// encrypted with newKey. The row is written back by its CreationDate and UserName pair, in
        /// batches through ReadWriteBatch.
        /// </summary>
        public void ReEncryptTokens(byte[] oldKey, byte[] newKey)
        {
            this.ReadWriteBatch(
                @"
SELECT
    [UserName]
  , [CreationDate]
  , [TokenInfo]
FROM [dbo].[LoginHistory] AS lh
WHERE lh.[TokenInfo] IS NOT NULL;",
                (record, writeBatchSqlIndex, writeBatchSqlBuilder, writeParams) =>
                {
                    var userNameOrdinal = record.GetOrdinal("UserName");
                    var creationDateOrdinal = record.GetOrdinal("CreationDate");
                    var tokenInfoOrdinal = record.GetOrdinal("TokenInfo");

                    var userName = record.GetString(userNameOrdinal);
                    var creationDate = record.GetDateTime(creationDateOrdinal);
                    var tokenInfo = SerializationManager.LoadObjectFromString<RDMOTokenInfoEntity>(record.GetString(tokenInfoOrdinal));

                    // Returning false skips the row without advancing the batch index, so no
                    // parameter or statement is added for it.
                    if (tokenInfo == null)
                    {
                        LogManager.LogInfo($"Encryption Key could not be decrypted for TokenInfo with Username={userName}");
                        return false;
                    }

#pragma warning disable 612 // Used for the re-encryption step

                    // Only the hex-encoded session key changes. The rest of the token is
                    // re-serialized as it was loaded.
                    var encryptedSessionKey = tokenInfo.SafeSessionKey.HexStringToByteArray();
                    var decryptedSessionKey = UnsafeAdvancedEncryptionManager.AdvancedDecrypt(encryptedSessionKey, oldKey);
                    var newEncryptedSessionKey = UnsafeAdvancedEncryptionManager.AdvancedEncrypt(decryptedSessionKey, newKey);
                    tokenInfo.SafeSessionKey = newEncryptedSessionKey.ByteArrayToHexString();

#pragma warning restore 612

                    var updatedTokenInfo = SerializationManager.SaveObjectToString(tokenInfo);

                    #region Generate SQL Parameters and Statements

                    // The batch index is added to every parameter name so that up to 100 UPDATE
                    // statements can share one command, for example @tokenInfo0 through
                    // @tokenInfo99.
                    writeParams.Add(CreateParameter($"@tokenInfo{writeBatchSqlIndex}", updatedTokenInfo));
                    writeParams.Add(CreateParameter($"@creationDate{writeBatchSqlIndex}", creationDate));
                    writeParams.Add(CreateParameter($"@userName{writeBatchSqlIndex}", userName));

                    writeBatchSqlBuilder.AppendLine($@"
UPDATE [dbo].[LoginHistory]
SET
[TokenInfo] = @tokenInfo{writeBatchSqlIndex}
WHERE [CreationDate] = @creationDate{writeBatchSqlIndex} AND [UserName] = @userName{writeBatchSqlIndex};");

                    #endregion
                    
                    return true;
                });
        }

        /// <summary>
        /// Deletes duplicate folders, that is ConnectionType 25 rows that are not templates,
        /// keeping the oldest by CreationDate within each RepositoryID, GroupName and Name. Errors
        /// are shown to the user and not rethrown.
        /// </summary>
        public override void RemoveDuplicateFolders()
        {
            // Both user names are passed through ToDBString with a limit of 256 before being
            // written as the modifier.
            IDbDataParameter[] parameters =
            {
                CreateParameter("@Username", DatabaseConnectionDataSource.ToDBString(SecurityManager.CurrentWindowsUserName, 256)),
                CreateParameter("@LoggedUserName", DatabaseConnectionDataSource.ToDBString(SecurityManager.CurrentLoggedUserName, 256))
            };

            try
            {
                // Only duplicates that have at least one ConnectionHistory row reach #Duplicates,
                // each paired with its highest history ID. Each duplicate is first touched as
                // modified by the current user, which adds a new history row. History rows newer
                // than the recorded maximum are then deleted, followed by the connections
                // themselves. Both cache IDs are renewed last so that clients reload everything.
                ExecuteNonQuery(@"
WITH cteDuplicateGroups AS
(
    SELECT
        -- Keep the oldest folder + include Vault in the calculation - jdoe - 2020-07-02
        ID, GroupName, Name, ROW_NUMBER() OVER (Partition by RepositoryID, GroupName, Name ORDER BY CreationDate ASC) AS GroupIndex, CreationDate, RepositoryID
    FROM dbo.Connections
    WHERE ConnectionType = 25 AND IsTemplate = 0
)

SELECT d.ID, MAX(h.ID) AS HID
INTO #Duplicates
FROM cteDuplicateGroups d
    INNER JOIN dbo.ConnectionHistory h ON h.ConnectionID = d.ID
WHERE GroupIndex > 1
GROUP BY d.ID;

UPDATE c
SET ModifiedDate = GETUTCDATE(),
    ModifiedUsername = @UserName,
    ModifiedLoggedUserName = @LoggedUserName,
    Data = Data
FROM dbo.Connections c
    INNER JOIN #Duplicates d on c.ID = d.ID

DELETE h
FROM dbo.ConnectionHistory h
    INNER JOIN #Duplicates d on h.ConnectionID = d.ID AND h.ID > d.HID;

DELETE c
FROM dbo.Connections c
    INNER JOIN #Duplicates d on c.ID = d.ID

DROP TABLE #Duplicates;

-- Force full resfresh - jdoe - 2020-07-02
UPDATE dbo.DatabaseInfo SET ConnectionCacheID = NEWID(), IntelligentCacheID = NEWID();
", parameters);
            }
            catch (Exception ex)
            {
                UIManager.ShowErrorMessage(ex.Message);
            }
        }

        /// <summary>
        /// New cache IDs make clients treat their cached connections as stale.
        /// </summary>
        public override void ResetCacheIDSQL()
        {
            ExecuteNonQuery(String.Format("UPDATE {0}DatabaseInfo SET ConnectionCacheID = NEWID(), IntelligentCacheID = NEWID();", this.SQLTablePrefix));
        }

        /// <summary>
        /// Zeroes every history version and renews the cache IDs in a single batch. The
        /// int.MaxValue command timeout lets a large history table finish instead of timing out.
        /// </summary>
        public override void ResetConnectionHistorySQL()
        {
            LogManager.LogConnectionHistoryVersionReset();
            using (var dbc = this.CreateDbConnection())
            {
                this.OpenConnection(dbc);
                this.ExecuteNonQuery(String.Format("UPDATE {0}ConnectionHistory SET Version = 0x0000000000000000;\r\n" +
                                             "UPDATE {0}DatabaseInfo SET ConnectionCacheID = NEWID(), IntelligentCacheID = NEWID();", SQLTablePrefix), dbc,
                null, int.MaxValue); // helps to prevent timeout issues
            }
        }

        public void SetSecurityManagerOverride(ISecurityManager securityManager)
        {
            SecurityManagerOverride = securityManager;
        }

        /// <summary>
        /// These three Azure settings are written only for an Azure SQL database using AD
        /// interactive login, and only when they hold a non-default value.
        /// </summary>
        public bool ShouldSerializeAzureApplicationID()
        {
            return SqlServerDataSourceType == SqlServerDataSourceType.AzureSqlDatabase && LoginMode == SqlServerLoginMode.SQLServerAzureADInteractive && !string.IsNullOrEmpty(AzureApplicationID);
        }

        public bool ShouldSerializeAzureInteractiveMode()
        {
            return SqlServerDataSourceType == SqlServerDataSourceType.AzureSqlDatabase && LoginMode == SqlServerLoginMode.SQLServerAzureADInteractive && AzureInteractiveMode != AzureInteractiveMode.Default;
        }

        public bool ShouldSerializeAzureRedirectUri()
        {
            return SqlServerDataSourceType == SqlServerDataSourceType.AzureSqlDatabase && LoginMode == SqlServerLoginMode.SQLServerAzureADInteractive && !string.IsNullOrEmpty(AzureRedirectUri);
        }

        /// <summary>
        /// The DB login user name is kept only in CustomAuth mode, which is the only mode whose
        /// connection string uses it.
        /// </summary>
        public override bool ShouldSerializeDBLoginUserName()
        {
            return base.ShouldSerializeDBLoginUserName() && this.loginMode == SqlServerLoginMode.CustomAuth;
        }

        public bool ShouldSerializeIntegratedSecurity()
        {
            return false;
        }

        public override bool ShouldSerializeSafeDBLoginPassword()
        {
            return base.ShouldSerializeDBLoginUserName() && this.loginMode == SqlServerLoginMode.CustomAuth;
        }

        /// <summary>
        /// Always written, even when empty, so that a cleared password also clears the stored copy
        /// on reload.
        /// </summary>
        public bool ShouldSerializeSafePassword()
        {
            return true;
        }

        public bool ShouldSerializeUser()
        {
            return !string.IsNullOrEmpty(this.User);
        }

        /// <summary>
        /// Integrated security has no user name to edit, so the flag is dropped in that mode.
        /// </summary>
        public bool ShouldSerializeUserNameEditable()
        {
            return this.UserNameEditable && !this.IntegratedSecurity;
        }

        /// <summary>
        /// Opens and closes a connection. It returns an empty string on success and the exception
        /// message otherwise. Without an argument it uses SqlServerConnectionString, so it never
        /// prompts.
        /// </summary>
        public override string TestConnection(string connectionString = null)
        {
            try
            {
                using (SqlConnection conn = new SqlConnection(connectionString ?? this.SqlServerConnectionString))
                {
                    conn.Open();
                    return string.Empty;
                }
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// Checks that dbo holds at least one default constraint, foreign key, primary key, trigger
        /// and user table. A type with no object at all survives the left join as a row with count
        /// 0. If any count is 0, the upgrade-not-available dialog decides the result, and only
        /// Retry counts as valid.
        /// </summary>
        public override bool ValidateDatabase(Action<string> logInfo, IWindow parentWindow, bool showUpgrade)
        {
            var values = new Dictionary<string, int>();
            bool valid = true;

            using (var dbc = this.CreateDbConnection())
            {
                this.OpenConnection(dbc);
                using (IDataReader dr = this.ExecuteReader(@"SELECT o.type_desc Name, ISNULL(COUNT(DISTINCT a.object_id), 0) Count
FROM (SELECT 'DEFAULT_CONSTRAINT' AS type_desc UNION ALL
        SELECT 'FOREIGN_KEY_CONSTRAINT' UNION ALL
        SELECT 'PRIMARY_KEY_CONSTRAINT' UNION ALL
        SELECT 'SQL_TRIGGER' UNION ALL
        SELECT 'USER_TABLE') o
    LEFT OUTER JOIN sys.all_objects a ON o.type_desc = a.type_desc
    LEFT OUTER JOIN sys.schemas s ON s.schema_id = a.schema_id
WHERE a.object_id IS NULL OR s.name = 'dbo'
GROUP BY o.type_desc", dbc))
                {
                    while (dr.Read())
                    {
                        try
                        {
                            string name = DataReaderUtils.ReadString(dr, 0);
                            int count = DataReaderUtils.ReadInt(dr, 1, 0);
                            values.Add(name, count);
                            // Stays true only if every returned count is non-zero. A row that
                            // fails to read is logged and does not change the result.
                            valid &= count != 0;
                        }
                        catch (Exception ex)
                        {
                            LogManager.LogSilentError("ValidateDatabase failed with error:");
                            LogManager.LogSilentError(ex);
                        }
                    }
                }
            }

            if (!valid)
            {
                valid = this.ShowUpgradeNotAvailable(parentWindow, values, showUpgrade, false) == DialogResult.Retry;
            }

            return valid;
        }

        /// <summary>
        /// Private vaults of this source default to a shared-passphrase provider seeded with the
        /// given passphrase.
        /// </summary>
        internal override ISecurityProvider CreateDefaultPrivateVaultSecurityProvider(string defaultPassphrase)
        {
            return new SharedPasswordSecurityProvider
            {
                Passphrase = defaultPassphrase.ToSecureString(),
            };
        }

        /// <summary>
        /// Null or empty input is returned as it is. A database override also turns pooling off. A
        /// timeout override has a floor of 15 seconds: 5 becomes 15, while 30 stays 30.
        /// </summary>
        internal override string InjectConnectionString(string connectionString, string database = null, int? timeout = null)
        {
            if (string.IsNullOrEmpty(connectionString)) return connectionString;

            var builder = new SqlConnectionStringBuilder(connectionString);

            if (!string.IsNullOrEmpty(database))
            {
                builder.InitialCatalog = database;
                //When testing connection, since the database is different, force the pool to not be shared
                //so the connection will not be opened on the wrong database.
                builder.Pooling = false;
            }

            if (timeout != null)
            {
                builder.ConnectTimeout = Math.Max((int)timeout, 15); 
            }

            return builder.ToString();
        }

        /// <summary>
        /// Counts below 1 are raised to 1, so SQLTop(0) gives " TOP 1 ". The result has spaces on
        /// both sides so it can be dropped straight into a SELECT.
        /// </summary>
        internal override string SQLTop(int count = 1)
        {
            if (count < 1)
            {
                count = 1;
            }

            return String.Format(" TOP {0} ", count);
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Typed parameter factory. The overload below also sets the size, as needed for
        /// fixed-length columns.
        /// </summary>
        protected internal IDbDataParameter CreateParameter(string parameterName, SqlDbType dbType, object value)
        {
            return new SqlParameter(parameterName, dbType) { Value = value };
        }

        protected internal IDbDataParameter CreateParameter(string parameterName, SqlDbType dbType, object value, int size)
        {
            return new SqlParameter(parameterName, dbType, size) { Value = value };
        }

        protected override AttachmentSubDataSource CreateAttachmentSubDataSource()
        {
            return new SQLServerAttachmentSubDataSource();
        }

        protected override DatabaseUpdater CreateDatabaseUpdater()
        {
            return new SQLServerDatabaseUpdater(this);
        }

        protected override IDbDataAdapter CreateDbDataAdapter(IDbCommand dbCommand)
        {
            return new SqlDataAdapter() { SelectCommand = dbCommand as SqlCommand };
        }

        protected override HandbookSubDataSource CreateHandbookSubDataSource()
        {
            return new SQLServerHandbookSubDataSource();
        }

        protected override InformationSubDataSource CreateInformationSubDataSource()
        {
            return new SQLServerInformationSubDataSource();
        }

        protected override LogSubDataSource CreateLogSubDataSource()
        {
            return new SQLServerLogSubDataSource();
        }

        protected override IDbDataParameter CreateParameter()
        {
            return new SqlParameter();
        }

        protected override SecuritySubDataSource CreateSecuritySubDataSource()
        {
            return new SQLServerSecuritySubDataSource();
        }

        protected override StateSubDataSource CreateStateSubDataSource()
        {
            return new SQLServerStateSubDataSource();
        }

        protected override TodoSubDataSource CreateTodoSubDataSource()
        {
            return new SQLServerTodoSubDataSource();
        }

        /// <summary>
        /// Reads the EncryptData row of AppSettings once per instance. Convert.ToBoolean turns a
        /// missing value (null) into false, accepts "True" or "False" in any case, and throws
        /// FormatException on anything else, such as "1".
        /// </summary>
        protected override bool IsDVLSEncryptedDatabase()
        {
            if (isDVLSEncryptedDatabase == null)
            {
                isDVLSEncryptedDatabase = Convert.ToBoolean(this.ExecuteScalar<string>($"SELECT Value FROM {this.SQLTablePrefix}AppSettings WHERE Name='EncryptData'"));
            }

            return isDVLSEncryptedDatabase.Value;
        }

        /// <summary>
        /// Only Azure AD interactive login waits for ReadyToQueryDatabase. Every other mode is
        /// always ready.
        /// </summary>
        protected override bool IsReadyToQueryDatabase()
        {
            return ReadyToQueryDatabase || LoginMode != SqlServerLoginMode.SQLServerAzureADInteractive;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Decrypts with oldKey when one is given. On a crypto error, or when no old key is given,
        /// the input passes through unchanged. It then encrypts with newKey when encryptData is
        /// set. If that encryption fails, the intermediate content is returned unencrypted. With no
        /// keys the input comes back as it is.
        /// </summary>
        private static byte[] ApplyDataSecurity(byte[] oldKey, byte[] newKey, bool encryptData, byte[] input)
        {
            byte[] decryptedContent = null;

#pragma warning disable 612 // Used for the re-encryption step

            if (oldKey != null)
            {
                try
                {
                    decryptedContent = Managed.DecryptWithKey(input, oldKey);
                }
                catch (DaldevelCryptoException e)
                {
                    LogManager.LogDebug(e);
                }
            }

            if (decryptedContent == null)
            {
                decryptedContent = input;
            }

            if (newKey != null && encryptData)
            {
                try
                {
                    decryptedContent = Managed.EncryptWithKey(decryptedContent, newKey);
                }
                catch (DaldevelCryptoException e)
                {
                    LogManager.LogDebug(e);
                }
            }

#pragma warning restore 612

            return decryptedContent;
        }

        /// <summary>
        /// Uses the Windows identity against Azure AD, so no user or password is put in the string.
        /// The server is forced into tcp:host,1433 form.
        /// </summary>
        private string BuildAzureADIntegratedConnectionString()
        {
            var builder = new SqlConnectionStringBuilder
            {
                DataSource = FixConnectionStringDataSource(this.ResolvedServer),
                InitialCatalog = this.ResolvedDatabase,
                Authentication = SqlAuthenticationMethod.ActiveDirectoryIntegrated,
                ConnectTimeout = this.Timeout
            };

            return InjectAdvancedSettings(builder.ToString());
        }

        /// <summary>
        /// Sets the user name placed by PrepareAzureActiveDirectoryInteractiveUsername. Unlike the
        /// other Azure modes, it sets no Authentication keyword and does not rewrite the server
        /// name.
        /// </summary>
        private string BuildAzureADInteractiveConnectionString()
        {
            var connectionString = new SqlConnectionStringBuilder
            {
                ["Data Source"] = this.ResolvedServer,
                UserID = this.ConnectionUserName,
                ["Initial Catalog"] = this.ResolvedDatabase,
                ["Connect Timeout"] = this.Timeout,
                Pooling = true
            }.ToString();

            return InjectAdvancedSettings(connectionString);
        }

        /// <summary>
        /// Needs PrepareCredentials to have run, since the user and password come from the session
        /// fields.
        /// </summary>
        private string BuildAzureADPasswordConnectionString()
        {
            var builder = new SqlConnectionStringBuilder
            {
                DataSource = FixConnectionStringDataSource(this.ResolvedServer),
                InitialCatalog = this.ResolvedDatabase,
                Authentication = SqlAuthenticationMethod.ActiveDirectoryPassword,
                ConnectTimeout = this.Timeout,
                UserID = this.ConnectionUserName,
                Password = this.ConnectionPassword.FromSecureString()
            };

            return InjectAdvancedSettings(builder.ToString());
        }

        /// <summary>
        /// Integrated security overrides the given credentials completely. The domain argument is
        /// not placed in the string.
        /// </summary>
        private string BuildConnectionString(string userName, string domain, string password)
        {
            if (this.IntegratedSecurity)
            {
                return this.BuildIntegratedSecurityConnectionString();
            }

            string connectionString = string.Format("Server={0};Database={1};User id={2};Connect Timeout={3};", this.ResolvedServer, this.ResolvedDatabase, userName, this.Timeout);
            connectionString = InjectAdvancedSettings(connectionString);

            // The password is set through the builder rather than the format string, so characters
            // such as ';' or '=' in it are quoted correctly.
            return new SqlConnectionStringBuilder(connectionString) { Password = password }.ToString();
        }

        /// <summary>
        /// No Connect Timeout is set here, so the provider default applies instead of Timeout.
        /// </summary>
        private string BuildIntegratedSecurityConnectionString()
        {
            var builder = new SqlConnectionStringBuilder
            {
                DataSource = this.ResolvedServer,
                InitialCatalog = this.ResolvedDatabase,
                IntegratedSecurity = true
            };

            return InjectAdvancedSettings(builder.ToString());
        }

        /// <summary>
        /// A confirmed dialog clears the must-change flag on the in-memory user. Dismissing it
        /// aborts the login with UserCancelConnectionException.
        /// </summary>
        private void ChangePassword(UserEntity user)
        {
            if (Kernel.UIService.ShowChangePassword(this.Security, null, false, false))
            {
                user.UserAccount.UserMustChangePasswordAtNextLogon = false;
                return;
            }

            throw new UserCancelConnectionException();
        }

        /// <summary>
        /// Adds "tcp:" and ",1433" only when missing, so a value already in that form passes
        /// through unchanged. Null or empty input is returned as it is.
        /// </summary>
        private static string FixConnectionStringDataSource(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }

            value = value.Trim();
            if (!value.StartsWith("tcp:"))
            {
                value = "tcp:" + value;
            }

            if (!value.EndsWith(",1433"))
            {
                value += ",1433";
            }

            return value;
        }

        /// <summary>
        /// Fixed key shared by Password and ForceConnectionString. Values stored under it can only
        /// be read back with this same constant.
        /// </summary>
        private static string Key()
        {
            return "<obfuscation-key>";
        }

        /// <summary>
        /// Drops master, tempdb, model and msdb from a databases list that has a database_name
        /// column. Any other table shape is left alone.
        /// </summary>
        private static void RemoveSystemDatabases(DataTable sources)
        {
            if (sources == null)
            {
                return;
            }

            if (!sources.Columns.Contains("database_name"))
            {
                return;
            }

            // Walking backwards keeps the indexes still to visit valid when Delete removes an
            // added row from the collection at once.
            for (int i = sources.Rows.Count - 1; i >= 0; i--)
            {
                DataRow row = sources.Rows[i];
                string name = (string)row["database_name"];
                if (name != null)
                {
                    if (name == "master" || name == "tempdb" || name == "model" || name == "msdb")
                    {
                        row.Delete();
                    }
                }
            }
        }

        /// <summary>
        /// Each row pairs a known table name in dbo with the same name in another schema, using a
        /// full join. With no copy elsewhere the row is skipped. With no dbo copy the table is
        /// transferred into dbo. With both, the other copy is dropped only if it is empty. Errors
        /// are logged per row, so one failure does not stop the rest.
        /// </summary>
        private void FixTablesInWrongSchema()
        {
            DataTable dt = null;
            try
            {
                dt = this.GetData(@"select a.[Schema], b.[Schema] as OtherSchema, isnull(a.[Table], b.[Table]) as [Table]
from
(select s.Name as [Schema], o.Name as [Table] from sys.objects o
	inner join sys.schemas s on o.schema_id = s.schema_id
where o.Name in ('Attachment' ,'ConnectionGroup' ,'ConnectionHistory' ,'ConnectionLog' ,'Connections' ,'Credential' ,'CustomImage' ,'DatabaseInfo' ,'DataSourceSettingHistory' ,'Department' ,'DepartmentHistory' ,'Repository' ,'RepositoryHistory' ,'GroupInfo' ,'GroupInfoHistory' ,'Inventory' ,'LoginAttempt' ,'LoginHistory' ,'LogMessage' ,'Subscription' ,'SubscriptionEvent' ,'Todo' ,'TodoHistory' ,'TodoUsers' ,'UserAccount' ,'UserGroupInfo' ,'UserInfo' ,'UserInfoHistory' ,'UserProfile' ,'UserSecurity')
  and s.Name = 'dbo') a
full join (select s.Name as [Schema], o.Name as [Table] from sys.objects o
	inner join sys.schemas s on o.schema_id = s.schema_id
where o.Name in ('Attachment' ,'ConnectionGroup' ,'ConnectionHistory' ,'ConnectionLog' ,'Connections' ,'Credential' ,'CustomImage' ,'DatabaseInfo' ,'DataSourceSettingHistory' ,'Department' ,'DepartmentHistory' ,'Repository' ,'RepositoryHistory' ,'GroupInfo' ,'GroupInfoHistory' ,'Inventory' ,'LoginAttempt' ,'LoginHistory' ,'LogMessage' ,'Subscription' ,'SubscriptionEvent' ,'Todo' ,'TodoHistory' ,'TodoUsers' ,'UserAccount' ,'UserGroupInfo' ,'UserInfo' ,'UserInfoHistory' ,'UserProfile' ,'UserSecurity')
  and s.Name <> 'dbo') b on a.[Table] = b.[Table];", null);
            }
            catch (Exception ex)
            {
                LogManager.LogSilentError(ex);
            }

            if (dt == null)
            {
                return;
            }

            if (dt.Rows.Count == 0)
            {
                return;
            }

            foreach (DataRow row in dt.Rows)
            {
                try
                {
                    if (row.IsNull("OtherSchema"))
                    {
                        // no table with this name outside dbo, then there is no issue.
                        continue;
                    }

                    if (row.IsNull("Schema"))
                    {
                        // no table with this name in dbo, let fix it.
                        this.ExecuteNonQuery("alter schema [dbo] TRANSFER [" + row["OtherSchema"].ToString().Replace("]", "]]") + "].[" + row["Table"].ToString().Replace("]", "]]") + "]");
                        continue;
                    }

                    // A non-empty duplicate outside dbo is left in place, so no row is ever
                    // deleted here.
                    this.ExecuteNonQuery("if ((select count(*) from [" + row["OtherSchema"].ToString().Replace("]", "]]") + "].[" + row["Table"].ToString().Replace("]", "]]") + "]) = 0) begin drop table [" + row["OtherSchema"].ToString().Replace("]", "]]") + "].[" + row["Table"].ToString().Replace("]", "]]") + "]; end");
                }
                catch (Exception ex)
                {
                    LogManager.LogSilentError(ex);
                }
            }
        }

        /// <summary>
        /// Numbers treated as transient by CreateDbConnection. They are matched against
        /// SqlException.Number, or against ErrorCode when Number is -1. Adding a number here gives
        /// it one retry per connection attempt sequence.
        /// </summary>
        private static readonly int[] TRANSIENT_ERROR_NUMBERS = new int[] {
            -2146232060,    //-2146232060: 188104 or A severe error occurred on the current command -> resend
            10053,          //Software caused connection abort
            4060,           //Cannot open database requested by the login -> resend
            40197,          //0x00009D05: If error 40197 persists, open a support ticket by using the Web Support channel -> resend, related to 40501
            40501,          //0x00009D15: Service is currently busy, please retry the request in a few seconds -> resend
            40613,          //0x00009DE5: Database 'dbname' is not currently available. Please retry the connection later. If the problem persists, contact customer service support, and provide them the session tracing ID of...
            49918,          //0xC2BE: Cannot process request. Not enough resources to process request.
            49919,          //0xC2BF: Cannot process create or update request. Too many create or update operations in progress for subscription "guid".
            49920,          //0xC2C0: Cannot process request. Too many operations in progress for subscription "guid".
            4221,           //0x0000113d: login to read-secondary failed due to long wait on 'HADR_DATABASE_WAIT_FOR_TRANSITION_TO_VERSIONING'. The replica is not available for login because row versions are missing for transactions that were in-flight when the replica was recycled. The issue can be resolved by rolling back or committing the active transactions on the primar
            10928,          //Resource ID: %d. The %s minimum guarantee is %d, maximum limit is %d and the current usage for the database is %d. However, the server is currently too busy to support requests greater than %d for this database. For more information, see http://go.microsoft.com/fwlink/?LinkId=267637. See 'http://msdn.microsoft.com/en-US/library/dn338080.aspx' for additional details.
            10929,          //Resource ID: %d. The %s minimum guarantee is %d, maximum limit is %d and the current usage for the database is %d. However, the server is currently too busy to support requests greater than %d for this database. For more information, see http://go.microsoft.com/fwlink/?LinkId=267637. See 'http://msdn.microsoft.com/en-US/library/dn338080.aspx' for additional details.
            40544,          //The database 'DBName' has reached its size quota. Partition or delete data, drop indexes, or consult the documentation for possible resolutions.
            40549,          //Session is terminated because you have a long-running transaction. Try shortening your transaction.
            40551,          //The session has been terminated because of excessive TEMPDB usage. Try modifying your query to reduce the temporary table space usage.
            40552,          //The session has been terminated because of excessive transaction log space usage. Try modifying fewer rows in a single transaction.
            40553,          //The session has been terminated because of excessive memory usage. Try modifying your query to process fewer rows.
            1132,           //The elastic pool has reached its storage limit. The storage usage for the elastic pool cannot exceed (%d) MBs.
            40844,          //Database '%ls' on server '%ls' is a read-only replica. Your connection has been closed because database connection string or 'ApplicationIntent' property specifies read-only access. System administrator can resolve this issue by reconfiguring the database to enforce read-only access.
            40857,          //Global On-demand Database Migration is not enabled for server. login again to redirect to current location of server
            40858,          //Database specified in connection string is currently being moved to another region.  New server is not registered for On - demand database migration, login again to redirect to correct location of database
            40859,          //Database specified in connection string is currently is in failed state.  New server is not registered for on -demand database migration, login again to redirect to correct location of database
            40860,          //Database specified in connection string is currently being copied to another region.  New server is not registered for On - demand database migration, login again to redirect to correct location of database
            40861,          //Database specified in connection string is currently being unlinked to another Azure SQL DB logical server.  Login to new Azure SQL DB logical server is not registered for On-demand database migration, login again to repeat migration
            40862,          //Azure SQL DB specified in connection string is currently being failed over to another Azure SQL DB logical server.  This Logical Server is not registered for On-demand database migration, login again to repeat migration.
            40864,          //Unable to switch to the database in the middle of a connection attempt. Please close this connection and reconnect to the destination database.
            40865,          //You have tried to connect to a database that is not supported for the current server. Please close this connection and create a new one. When connecting to an Azure SQL Database that supports only TLS1.2.
            40867,          //The service at this connection is not supported for ADO.NET, Entity Framework, Power BI, or other SqlClient-dependent applications because SQLClient does not implement fallback.  Please use the ODBC or other native client stack provided for the service.
            40868,          //You have tried to connect to a database that is not supported for the current server.  Please close this connection and create a new one. Connections to Azure SQL Master Databases may not be redirected
            40870,          //Preview 2020-02-24 - Database '%.*ls' on server '%.*ls' is currently unavailable.  Please wait a few minutes and try again.
            40873,          //The proxy server is not registered for training session #%I64d -- from IP '%s'.
            40877,          //The proxy server is not registered for training session #%I64d.
            40881,          //Database specified in connection string is currently being moved to another region.  New server is not registered for On - demand database migration, login again to redirect to correct location of database
            40889,          //Elastic Pool Save Status Code: %d
            40891,          //The service at this connection is not supported for ADO.NET, Entity Framework, Power BI, or other SqlClient-dependent applications because SQLClient does not implement fallback.  Please use the ODBC or other native client stack provided for the service.

            11001,          //BUILTIN windows 10 dns
            18456           //Login failed
        };

        /// <summary>
        /// An AggregateException counts as transient if any inner exception does. All inner
        /// exceptions are still visited, so each matching number is removed from the list.
        /// Exceptions that are not SQL exceptions are never transient.
        /// </summary>
        private bool IsTransientError(List<int> errors, Exception exception)
        {
            bool transient = false;
            if (exception is AggregateException aggregateException)
            {
                foreach (var innerException in aggregateException.InnerExceptions)
                {
                    transient |= IsTransientError(errors, innerException);
                }

                return transient;
            }

            SqlException sqlException = exception as SqlException;
            if (sqlException != null)
            {
                if (IsTransientError(errors, sqlException.Number))
                {
                    return true;
                }

                // Number -1 carries no server error, so the HRESULT in ErrorCode is checked
                // against the same list, which lets the negative entries match.
                if (sqlException.Number == -1)
                {
                    if (IsTransientError(errors, sqlException.ErrorCode))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// A matched number is removed from the caller's copy, so it will not be treated as
        /// transient again during the same CreateDbConnection call.
        /// </summary>
        private bool IsTransientError(List<int> errors, int number)
        {
            if (errors.IsNullOrEmpty())
            {
                return false;
            }

            if (errors.Contains(number))
            {
                errors.Remove(number);
                ProfileManager.LogDebug($"{number}: transient occurred.");
                return true;
            }

            return false;
        }

        /// <summary>
        /// Picks the user name from existing session state first. If there is none and the name is
        /// editable but still empty, the user is prompted. Otherwise the stored User is used with
        /// variables expanded. The choice is then recorded as session state with no password.
        /// </summary>
        private void PrepareAzureActiveDirectoryInteractiveUsername()
        {
            var sessionState = DataSourceManager.CurrentSessionState;

            if (!string.IsNullOrEmpty(sessionState?.UserName))
            {
                this.ConnectionUserName = sessionState.UserName;
            }
            else if (this.UserNameEditable && string.IsNullOrEmpty(this.ConnectionUserName))
            {
                this.PromptForCredentials(this.User);
            }
            else
            {
                this.ConnectionUserName = VariableManager.ExpandVariables(this.User);
            }
            DataSourceManager.AddSessionState(new DataSourceSessionState(ID.ToString(), this.ConnectionUserName, string.Empty, null));
        }

        private void PrepareAzureADInteractiveSQLServerConnectionString(SqlConnectionStringBuilder builder)
        {
        }

        /// <summary>
        /// Prompts only when credentials are not yet validated and the password must be asked for,
        /// or when the user or password is missing. Otherwise the session password is filled from
        /// the stored one when empty. Missing user name and domain are taken from the stored
        /// settings, and the result is recorded in session state for this data source ID.
        /// </summary>
        private void PrepareCredentials()
        {
            if (this.HasValidatedCredentials == false && (this.AlwaysAskForPassword || string.IsNullOrEmpty(this.User) || string.IsNullOrEmpty(this.Password)))
            {
                this.PromptForCredentials(this.User);
            }
            else if (this.ConnectionPassword.IsNullOrEmpty())
            {
                this.ConnectionPassword = this.Password.ToSecureString();
            }

            if (string.IsNullOrEmpty(this.ConnectionUserName))
            {
                this.ConnectionUserName = VariableManager.ExpandVariables(this.User);
            }

            if (string.IsNullOrEmpty(this.ConnectionDomain))
            {
                this.ConnectionDomain = this.Domain;
            }

            DataSourceManager.AddSessionState(new DataSourceSessionState(ID.ToString(), this.ConnectionUserName, string.Empty, this.ConnectionPassword));
        }

        /// <summary>
        /// Credentials supplied through DataSourceManager's PowerShell lookup take priority.
        /// Without complete session credentials it prompts, or falls back to the stored password.
        /// The user name is always expanded afterwards and the result is recorded in session state.
        /// </summary>
        private void PrepareCustomCredentials()
        {
            var customCredentials = DataSourceManager.FindPowerShellCredentials(ID.ToString());
            if (customCredentials != null)
            {
                this.ConnectionUserName = customCredentials.UserName;
                this.ConnectionPassword = customCredentials.Password;
            }

            if (this.ConnectionPassword.IsNullOrEmpty() || string.IsNullOrEmpty(this.ConnectionUserName))
            {
                if (this.AlwaysAskForPassword || string.IsNullOrEmpty(this.User) || string.IsNullOrEmpty(this.Password))
                {
                    this.PromptForCustomCredentials(this.User);
                }
                else if (this.ConnectionPassword.IsNullOrEmpty())
                {
                    this.ConnectionPassword = this.Password.ToSecureString();
                }
            }

            if (string.IsNullOrEmpty(this.ConnectionUserName))
            {
                this.ConnectionUserName = this.User;
            }

            this.ConnectionUserName = VariableManager.ExpandVariables(ConnectionUserName);

            if (string.IsNullOrEmpty(this.ConnectionDomain))
            {
                this.ConnectionDomain = this.Domain;
            }

            DataSourceManager.AddSessionState(new DataSourceSessionState(ID.ToString(), this.ConnectionUserName, string.Empty, this.ConnectionPassword));
        }

        private void PrepareIntegratedSecuritySqlServerConnectionString(SqlConnectionStringBuilder builder)
        {
            builder.UserID = DomainManager.GetUserFullName(this.Domain, VariableManager.ExpandVariables(this.User)).NullToEmpty();
            builder.Password = this.Password;
        }

        /// <summary>
        /// Offers three tries. Credentials found through the PowerShell lookup end the loop with no
        /// dialog and no test. Each typed entry is tested by opening a connection. On success the
        /// session fields are filled. On failure Cancel aborts, Yes switches to offline with
        /// GoOfflineException, and anything else tries again. After the third failed test it throws
        /// UserCancelConnectionException.
        /// </summary>
        private void PromptForCredentials(string user)
        {
            int attempts = 3;
            do
            {
                attempts--;

                var customCredentials = DataSourceManager.FindPowerShellCredentials(ID.ToString());
                if (customCredentials != null)
                {
                    this.ConnectionUserName = customCredentials.UserName;
                    this.ConnectionPassword = customCredentials.Password;
                    return;
                }

                ISQLServerLoginResult loginResult = Kernel.UIService.ShowSQLServerLogin(VariableManager.ExpandVariables(this.User), this.UserNameEditable, this.Database, this.Domain, this.IntegratedSecurity, false, false, true);
                if (loginResult.Cancel)
                {
                    throw new UserCancelConnectionException();
                }

                // Remember copies the typed entries into User and the encoded Password, and stops
                // future prompts, before the entries are tested.
                if (loginResult.RememberCredentials)
                {
                    this.User = loginResult.UserName;
                    this.Password = loginResult.Password;
                    this.AlwaysAskForPassword = false;
                    this.UserNameEditable = false;
                }

                string errorMessage;
                // Goes through BuildConnectionString, so in integrated mode the typed user and
                // password are ignored by the test.
                if (this.TestConnection(loginResult.UserName, loginResult.Domain, loginResult.Password, out errorMessage))
                {
                    this.ConnectionUserName = loginResult.UserName;
                    this.ConnectionPassword = loginResult.Password.ToSecureString();
                    this.ConnectionDomain = loginResult.Domain;
                    return;
                }

                DialogResult result = Kernel.UIService.ShowUnableToConnectToDataSource(this, errorMessage, true);
                if (result == DialogResult.Cancel)
                {
                    throw new UserCancelConnectionException();
                }

                if (result == DialogResult.Yes)
                {
                    throw new GoOfflineException();
                }
            }
            while (attempts > 0);

            throw new UserCancelConnectionException();
        }

        /// <summary>
        /// Repeats the login dialog until AuthenticateCustom accepts the entries. Cancel aborts at
        /// once. A try is counted only after the dialog returns without cancel, so the third
        /// rejected entry throws UserCancelConnectionException. Remembering and session fields are
        /// applied only after success.
        /// </summary>
        private void PromptForCustomCredentials(string user)
        {
            int attempts = 3;
            ISQLServerLoginResult loginResult;
            while (true)
            {
                loginResult = Kernel.UIService.ShowSQLServerLogin(VariableManager.ExpandVariables(user), this.UserNameEditable, this.Database, this.Domain, this.IntegratedSecurity, false, false, true);
                if (loginResult.Cancel)
                {
                    throw new UserCancelConnectionException();
                }

                attempts--;
                if (this.AuthenticateCustom(loginResult.UserName, loginResult.Password.ToSecureString()))
                {
                    break;
                }

                if (attempts <= 0)
                {
                    throw new UserCancelConnectionException();
                }
            }

            if (loginResult.RememberCredentials)
            {
                this.User = loginResult.UserName;
                this.Password = loginResult.Password;
                this.AlwaysAskForPassword = false;
                this.UserNameEditable = false;
            }

            this.ConnectionUserName = loginResult.UserName;
            this.ConnectionPassword = loginResult.Password.ToSecureString();
            this.ConnectionDomain = loginResult.Domain;
        }

        /// <summary>
        /// Streams sqlRead inside a ReadCommitted transaction and hands each record to
        /// onDataRecord. The callback adds its statements and indexed parameters to the shared
        /// builder and list, and returns true when it wrote something. Every batchCount accepted
        /// records the batch is run and reset. For example, 250 accepted rows give batches of 100,
        /// 100 and 50. The transaction commits only after the last batch, and a null callback or
        /// empty query does nothing.
        /// </summary>
        private void ReadWriteBatch(string sqlRead, Func<IDataRecord, int, StringBuilder, List<IDbDataParameter>, bool> onDataRecord, int batchCount = 100)
        {
            if (onDataRecord == null || string.IsNullOrEmpty(sqlRead))
            {
                return;
            }

            using (var dbConnection = this.CreateDbConnection())
            {
                this.OpenConnection(dbConnection);

                // Will ensure that we aren't updating a row while reading
                using (var transaction = dbConnection.BeginTransaction(IsolationLevel.ReadCommitted))
                {
                    using (var readCommand = dbConnection.CreateCommand())
                    {
                        readCommand.Transaction = transaction;
                        readCommand.CommandType = CommandType.Text;
                        readCommand.CommandText = sqlRead;

                        using (var reader = readCommand.ExecuteReader())
                        {
                            if (reader.Read())
                            {
                                var writeBatchSqlIndex = 0;
                                var writeBatchSqlBuilder = new StringBuilder();
                                var writeParams = new List<IDbDataParameter>();

                                do
                                {
                                    // Only accepted records advance the index, so parameter
                                    // suffixes stay contiguous from 0 to batchCount - 1 within
                                    // each batch.
                                    if(onDataRecord.Invoke(reader, writeBatchSqlIndex, writeBatchSqlBuilder, writeParams))
                                    {
                                        writeBatchSqlIndex += 1;
                                        if (writeBatchSqlIndex >= batchCount)
                                        {
                                            this.ExecuteNonQuery(
                                                writeBatchSqlBuilder.ToString(),
                                                writeParams.ToArray());

                                            writeParams.Clear();
                                            writeBatchSqlBuilder.Clear();
                                            writeBatchSqlIndex = 0;
                                        }
                                    }
                                } while (reader.Read());
                                
                                // Runs the remainder that did not fill a full batch.
                                if (writeBatchSqlIndex > 0) 
                                {
                                    this.ExecuteNonQuery(
                                        writeBatchSqlBuilder.ToString(), 
                                        writeParams.ToArray());
                                }
                            }
                        }

                        transaction.Commit();
                    }
                }
            }
        }

        /// <summary>
        /// Re-encrypts EncryptedPassword and EncryptedData of every PamCredential row, keyed by ID.
        /// The table existence check runs first on a separate call, so databases without PAM tables
        /// are skipped.
        /// </summary>
        private void ReEncryptPamCredentials(byte[] oldKey, byte[] newKey)
        {
            if (SqlClientUtils.ExecuteScalar<int>(@"IF EXISTS (SELECT 1 FROM INFORMATION_SCHEMA.TABLES
                                             WHERE TABLE_TYPE='BASE TABLE'
                                             AND TABLE_NAME='PamCredential')
                                            SELECT 1 AS res ELSE SELECT 0 AS res;", null, ConnectionString) != 1)
            {
                return;
            }

            this.ReadWriteBatch(
                $@"
                                SELECT
                                    [ID],
                                    [EncryptedPassword],
                                    [EncryptedData]
                                FROM [dbo].[PamCredential] AS cred;",
                (record, writeBatchSqlIndex, writeBatchSqlBuilder, writeParams) =>
                {
                    var idOrdinal = record.GetOrdinal("ID");
                    var encryptedPasswordOrdinal = record.GetOrdinal("EncryptedPassword");
                    var encryptedDataOrdinal = record.GetOrdinal("EncryptedData");

                    var id = record.GetGuid(idOrdinal);

                    string encryptedPassword = null;
                    try
                    {
                        // GetString throws on a NULL column. The empty catch turns that case into
                        // null, so the value is written back as NULL instead of being
                        // re-encrypted.
                        encryptedPassword = record.GetString(encryptedPasswordOrdinal);
                    }
                    catch (Exception) { }

                    string encryptedData = null;
                    try
                    {
                        encryptedData = record.GetString(encryptedDataOrdinal);
                    }
                    catch (Exception) { }

                    var reEncryptedPassword = !string.IsNullOrEmpty(encryptedPassword) ? this.ReEncryptValue(encryptedPassword, oldKey, newKey) : null;
                    var reEncryptedData = !string.IsNullOrEmpty(encryptedData) ? this.ReEncryptValue(encryptedData, oldKey, newKey) : null;

                    writeParams.Add(CreateParameter($"@id{writeBatchSqlIndex}", id));
                    writeParams.Add(CreateParameter($"@encryptedPassword{writeBatchSqlIndex}", reEncryptedPassword));
                    writeParams.Add(CreateParameter($"@encryptedData{writeBatchSqlIndex}", reEncryptedData));

                    writeBatchSqlBuilder.AppendLine($@"
                                UPDATE [dbo].[PamCredential]
                                SET
                                [EncryptedPassword] = @encryptedPassword{writeBatchSqlIndex},
                                [EncryptedData] = @encryptedData{writeBatchSqlIndex}
                                WHERE [ID] = @id{writeBatchSqlIndex};");
                    return true;
                });
        }

        private void ReEncryptPamPasswordHistory(byte[] oldKey, byte[] newKey)
        {
            if (SqlClientUtils.ExecuteScalar<int>(@"IF EXISTS (SELECT 1 FROM INFORMATION_SCHEMA.TABLES
                                             WHERE TABLE_TYPE='BASE TABLE'
                                             AND TABLE_NAME='PamPasswordHistory')
                                            SELECT 1 AS res ELSE SELECT 0 AS res;", null, ConnectionString) != 1)
            {
                return;
            }

            this.ReadWriteBatch(
                $@"
                                SELECT
                                    [ID],
                                    [EncryptedPassword]
                                FROM [dbo].[PamPasswordHistory] AS cred;",
                (record, writeBatchSqlIndex, writeBatchSqlBuilder, writeParams) =>
                {
                    var idOrdinal = record.GetOrdinal("ID");
                    var encryptedPasswordOrdinal = record.GetOrdinal("EncryptedPassword");

                    var id = record.GetGuid(idOrdinal);

                    string encryptedPassword = null;
                    try
                    {
                        encryptedPassword = record.GetString(encryptedPasswordOrdinal);
                    }
                    catch (Exception) { }

                    var reEncryptedPassword = !string.IsNullOrEmpty(encryptedPassword) ? this.ReEncryptValue(encryptedPassword, oldKey, newKey) : null;

                    writeParams.Add(CreateParameter($"@id{writeBatchSqlIndex}", id));
                    writeParams.Add(CreateParameter($"@encryptedPassword{writeBatchSqlIndex}", reEncryptedPassword));

                    writeBatchSqlBuilder.AppendLine($@"
                                UPDATE [dbo].[PamPasswordHistory]
                                SET
                                [EncryptedPassword] = @encryptedPassword{writeBatchSqlIndex}
                                WHERE [ID] = @id{writeBatchSqlIndex};");
                    return true;
                });
        }

        /// <summary>
        /// Decrypts with the old key and encrypts the result with the new one. A failure in either
        /// step propagates to ReadWriteBatch and aborts the batch transaction.
        /// </summary>
        private string ReEncryptValue(string encryptedValue, byte[] oldKey, byte[] newKey)
        {
#pragma warning disable 612
#pragma warning disable 618
            return UnsafeAdvancedEncryptionManager.AdvancedEncrypt(UnsafeAdvancedEncryptionManager.AdvancedDecrypt(encryptedValue, oldKey), newKey);
#pragma warning restore 618
#pragma warning restore 612
        }

        private void ShowUpgradeNotAvailable(Dictionary<string, int> values)
        {
        }

        /// <summary>
        /// Builds a string with BuildConnectionString and opens it through the retrying
        /// CreateDbConnection path, which already opens it, so OpenConnection finds it open. The
        /// error message is returned through the out parameter, and is empty on success.
        /// </summary>
        private bool TestConnection(string userName, string domain, string password, out string errorMessage)
        {
            errorMessage = string.Empty;
            try
            {
                using (IDbConnection dbc = this.CreateDbConnection(this.BuildConnectionString(userName, domain, password)))
                {
                    this.OpenConnection(dbc);
                    return true;
                }
            }
            catch (Exception ex)
            {
                errorMessage = ex.Message;
                LogManager.LogDebug(ex);
                return false;
            }
        }

        /// <summary>
        /// Maps an AppSettings row to an entity, with Encrypt defaulting to false. A null row gives
        /// null.
        /// </summary>
        private AppSettingEntity ToAppSettingEntity(DataRow dataRow)
        {
            if (dataRow == null) return null;

            return new AppSettingEntity
            {
                Name = DataRowHelper.GetStringField(dataRow, "Name"),
                Value = DataRowHelper.GetStringField(dataRow, "Value"),
                Encrypt = DataRowHelper.GetBoolField(dataRow, "Encrypt", false),
                CreationDate = DataRowHelper.GetDateTimeField(dataRow, "CreationDate"),
                CreatedByLoggedUserName = DataRowHelper.GetStringField(dataRow, "CreatedByLoggedUserName"),
                CreatedByUserName = DataRowHelper.GetStringField(dataRow, "CreatedByUserName"),
                ModifiedDate = DataRowHelper.GetDateTimeField(dataRow, "ModifiedDate"),
                ModifiedLoggedUserName = DataRowHelper.GetStringField(dataRow, "ModifiedLoggedUserName"),
                ModifiedUserName = DataRowHelper.GetStringField(dataRow, "ModifiedUserName")
            };
        }

        #endregion

        #region Backup Jobs

        /// <summary>
        /// Fills DROP_CONSTRAINT_BY_FIELD_NAME with the table and column. The SQL is returned, not
        /// run.
        /// </summary>
        internal string DropConstraint(string table, string field)
        {
            return string.Format(DROP_CONSTRAINT_BY_FIELD_NAME, table, field);
        }

        /// <summary>
        /// Formats type, message and stack trace, then follows InnerException recursively, with
        /// each level separated by a dashed line. Null gives an empty string.
        /// </summary>
        public static string BuildErrorMessage(Exception exception)
        {
            if (exception == null)
            {
                return string.Empty;
            }

            string message = string.Format("{0} - {1}\r\n\r\n{2}", exception.GetType().Name, exception.Message, exception.StackTrace);
            if (exception.InnerException != null)
            {
                message = message + "\r\n\r\n------------------------------------------\r\n\r\n" + BuildErrorMessage(exception.InnerException);
            }

            return message;
        }

        /// <summary>
        /// Reads the single backup job and derives a file name stamped with the current UTC time.
        /// It runs the database backup and then the web backup, passing the database result along
        /// so the shared log row shows the combined outcome. Without a job nothing happens.
        /// </summary>
        public override void BackupNow()
        {
            var job = GetDatabaseBackupJob();
            if (job == null) return;

            var fileName = CreateFileName(job, true);

            var backupDatabaseSuccess = ExecuteDatabaseJob(job, fileName);
            ExecuteWebJob(job, fileName, backupDatabaseSuccess);
        }

        /// <summary>
        /// Deletes the .bak and zip files of every log row for the job outside the newest
        /// historyLength rows by StartDate. With historyLength 5 and 8 rows, the 3 oldest are
        /// targeted. A value of 0 targets every row. Missing files are skipped, and errors are
        /// swallowed.
        /// </summary>
        public void CleanupFiles(string backupJobId, int historyLength)
        {
            StringBuilder selectSql = new StringBuilder();
            selectSql.Append("select * from BackupLog where BackupJobID = @BackupJobID ");
            selectSql.Append("and id not in(select top (@historyLength) id from BackupLog where BackupJobID = @BackupJobID order by StartDate desc) ");

            IDbDataParameter[] parameters = 
            {
                CreateParameter("@historyLength", historyLength),
                CreateParameter("@BackupJobID",backupJobId)
            };

            try
            {
                var dataToCleanUp = this.GetData(selectSql.ToString(), parameters.ToArray());

                if (dataToCleanUp == null || dataToCleanUp.Rows.Count == 0) return;
                foreach (DataRow row in dataToCleanUp.Rows)
                {
                    var sqlBackupFile = row["DatabaseFileName"] as string;
                    var dvlsBackupFile = row["FileName"] as string;

                    if (!string.IsNullOrEmpty(sqlBackupFile) && FileUtils.FileIsValid(sqlBackupFile)) File.Delete(sqlBackupFile);
                    if (!string.IsNullOrEmpty(dvlsBackupFile) && FileUtils.FileIsValid(dvlsBackupFile)) File.Delete(dvlsBackupFile);
                }
            }
            catch { }
        }

        /// <summary>
        /// Zips folderName + "temp" into folderName + fileZipName. The two names are joined without
        /// a separator, so folderName must end with a path separator, and nothing happens if
        /// folderName does not exist.
        /// </summary>
        public void CreateZipFileFromFolder(string folderName, string fileZipName)
        {
            if (!System.IO.Directory.Exists(folderName))
            {
                return;
            }

            ZipHelper.CreateZipFileFromFolder(folderName + "temp", folderName + fileZipName);
        }

        /// <summary>
        /// Writes a BackupLog row first, so that every outcome can update it. It then runs BACKUP
        /// DATABASE for the catalog in ConnectionString into PathDatabase\fileName.bak and checks
        /// that the file exists. Failures update the log, notify the user when FailureNotification
        /// is set, and return false. Success trims old history and marks the row successful.
        /// </summary>
        public bool ExecuteDatabaseJob(BackupJobEntity job, string fileName)
        {
            // A disabled database step reports true, so it does not mark the web step's shared log
            // row as failed.
            if (!job.IsEnabledDatabase) return true;

            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(this.ConnectionString);

            Guid logId = CreateDatabaseBackupLog(job, roundedDownDateTime, fileName);

            Stopwatch watch = Stopwatch.StartNew();

            if (string.IsNullOrEmpty(fileName))
            {
                watch.Stop();
                UpdateDatabaseBackupLog(logId, false, $"{job.PathDatabase}\\{fileName}.bak", MsgResources.UnableToRetrieveBackupFileNameInformation, watch.Elapsed);
                return false;
            }

            using (IDbConnection dbConnection = this.CreateDbConnection())
            {
                try
                {
                    // The folder and the resulting file are checked from this process's view of
                    // PathDatabase, while the BACKUP statement is resolved by the SQL Server
                    // service.
                    if (!Directory.Exists(job.PathDatabase))
                    {
                        watch.Stop();
                        UpdateDatabaseBackupLog(logId, false, $"{job.PathDatabase}\\{fileName}.bak", MsgResources.InvalidBackupPath, watch.Elapsed);
                        if (job.FailureNotification)
                        {
                            UIManager.ShowErrorMessage(MsgResources.TheDatabaseBackupPathIsInvalid);
                        }

                        return false;
                    }
                    this.OpenConnection(dbConnection);
                    IDbCommand dbCmd = dbConnection.CreateCommand();

                    dbCmd.CommandTimeout = job.SQLBackupTimeout;

                    dbCmd.CommandType = CommandType.Text;
                    // COPY_ONLY leaves the server's backup chain untouched, and FORMAT overwrites
                    // the media at that path. The database, path, media and backup names are all
                    // passed as parameters.
                    dbCmd.CommandText = $"backup database @databaseName to disk = @backupFileName {(job.CopyOnly ? "with COPY_ONLY" : "with FORMAT")}, medianame = @mediaName, name = @backupName";
                    dbCmd.Parameters.Add(CreateParameter("@databaseName", builder.InitialCatalog));
                    dbCmd.Parameters.Add(CreateParameter("@backupFileName", $@"{job.PathDatabase}\{fileName}.bak"));
                    dbCmd.Parameters.Add(CreateParameter("@mediaName", builder.InitialCatalog));
                    dbCmd.Parameters.Add(CreateParameter("@backupName", $"Full backup of {builder.InitialCatalog}"));

                    dbCmd.ExecuteNonQuery();

                    if (!FileUtils.FileIsValid($@"{job.PathDatabase}\{fileName}.bak"))
                    {
                        watch.Stop();
                        UpdateDatabaseBackupLog(logId, false, $@"{job.PathDatabase}\{fileName}.bak", MsgResources.BackupFileNotCreated, watch.Elapsed);
                        if (job.FailureNotification)
                        {
                            UIManager.ShowErrorMessage(MsgResources.UnableToCreateDatabaseBackupFile);
                        }

                        return false;
                    }

                    // History is trimmed only after a verified backup, so a failed run never
                    // removes older good backups.
                    this.CleanUp(job.ID.ToString(), job.HistoryLength);
                }
                catch (Exception ex)
                {
                    watch.Stop();

                    UpdateDatabaseBackupLog(logId, false, $@"{job.PathDatabase}\{fileName}.bak", ex.Message, watch.Elapsed);

                    if (job.FailureNotification)
                    {
                        UIManager.ShowErrorMessage(ex.Message);
                    }

                    return false;
                }
                finally
                {
                    dbConnection.Close();
                }
            }

            watch.Stop();

            UpdateDatabaseBackupLog(logId, true, $@"{job.PathDatabase}\{fileName}.bak", MsgResources.DatabaseBackupCompleted, watch.Elapsed);

            return true;
        }

        /// <summary>
        /// Copies the web application folder into Path\temp, zips it to Path\fileName.zip, and
        /// updates the same log row as the database step. The temp folder is deleted in every case,
        /// and failures update the log and optionally notify the user.
        /// </summary>
        public void ExecuteWebJob(BackupJobEntity job, string fileName, bool databaseBackupJobSuccess)
        {
            if (!job.IsEnabled) return;

            var watch = Stopwatch.StartNew();

            // Finds the row the database step inserted with the same StartDate and adds the zip
            // name. It inserts a new row only when none exists.
            Guid logId = CreateBackupLog(job.ID, roundedDownDateTime, fileName);

            string tempFolder = FileUtils.Combine(job.Path, "temp");

            try
            {
                if (!Directory.Exists(tempFolder) && !FileUtils.CreateDirectory(tempFolder))
                {
                    UpdateWebBackupLog(logId, false, $@"{job.Path}\{fileName}.zip", MsgResources.InvalidBackupPath, watch.Elapsed);
                    watch.Stop();

                    if (job.FailureNotification)
                    {
                        UIManager.ShowErrorMessage(MsgResources.TheWebBackupPathIsInvalid);
                    }

                    return;
                }

                if (string.IsNullOrEmpty(fileName))
                {
                    watch.Stop();
                    UpdateWebBackupLog(logId, false, $@"{job.Path}\{fileName}.zip", MsgResources.UnableToRetrieveBackupFileNameInformation, watch.Elapsed);
                    return;
                }

                if (string.IsNullOrWhiteSpace(this.WebAppPhysicalPath))
                {
                    watch.Stop();
                    UpdateWebBackupLog(logId, false, $@"{job.Path}\{fileName}.zip", MsgResources.UnableToRetrieveWebApplicationPhysicalPath, watch.Elapsed);
                    return;
                }

                if (!FileUtils.CopyFiles(this.WebAppPhysicalPath, tempFolder))
                {
                    watch.Stop();

                    UpdateWebBackupLog(logId, false, $@"{job.Path}\{fileName}.zip", MsgResources.BackupFileNotCreated, watch.Elapsed);

                    if (job.FailureNotification)
                    {
                        UIManager.ShowErrorMessage(MsgResources.UnableToCreateDVLSBackupZipFiles);
                    }

                    return;
                }

                // The trailing separator makes CreateZipFileFromFolder look at the same Path\temp
                // folder that was filled above.
                this.CreateZipFileFromFolder(job.Path.EnsureTraillingSlash(), $"{fileName}{".zip"}");

                watch.Stop();

                // The database step's result is passed as success, and the SQL keeps an earlier
                // failure, so the row is successful only when both steps succeeded.
                UpdateWebBackupLog(logId, databaseBackupJobSuccess, $@"{job.Path}\{fileName}.zip", MsgResources.DPSBackupCompleted, watch.Elapsed);

                CleanUp(job.ID.ToString(), job.HistoryLength);
            }
            catch (Exception ex)
            {
                watch.Stop();

                UpdateWebBackupLog(logId, false, $@"{job.Path}\{fileName}.zip", ex.Message, watch.Elapsed);

                if (job.FailureNotification)
                {
                    UIManager.ShowErrorMessage(ex.Message);
                }
            }
            finally
            {
                // Delete temp folder
                FileUtils.DeleteDirectory(tempFolder);
            }

        }

        /// <summary>
        /// Returns the first row of dbo.BackupJob as an entity. It returns null when the table is
        /// empty, when the row has no ID, or after logging a failure to the server.
        /// </summary>
        public override BackupJobEntity GetBackupJob()
        {
            try
            {
                var data = this.GetData("select * from dbo.BackupJob", null);
                if (data == null || data.Rows.Count == 0) return null;

                return ToBackupJobEntity(data.Rows[0]);
            }
            catch (Exception ex)
            {
                string messageHeader = ex.GetType().Name + " - " + ex.Message;
                string message = BuildErrorMessage(ex);

                Log.LogToServer(new LogServerInfo(messageHeader, message, LogMessageCategory.DataSource, LogMessageType.Error));
            }

            return null;
        }

        /// <summary>
        /// Same query and mapping as GetBackupJob. BackupNow depends on this one.
        /// </summary>
        public BackupJobEntity GetDatabaseBackupJob()
        {
            try
            {
                var data = this.GetData("select * from dbo.BackupJob", null);
                if (data == null || data.Rows.Count == 0) return null;

                return ToBackupJobEntity(data.Rows[0]);
            }
            catch (Exception ex)
            {
                string messageHeader = ex.GetType().Name + " - " + ex.Message;
                string message = BuildErrorMessage(ex);

                Log.LogToServer(new LogServerInfo(messageHeader, message, LogMessageCategory.DataSource, LogMessageType.Error));
            }

            return null;
        }

        /// <summary>
        /// Returns the job's logs, newest first. Null means no job given, no rows, or a failure
        /// that was logged to the server.
        /// </summary>
        public override BackupLogEntity[] GetDatabaseBackupLogs(BackupJobEntity backupJobEntity)
        {
            if (backupJobEntity == null) return null;

            IDbDataParameter[] parameters =
                {
                    CreateParameter("@BackupJobID",backupJobEntity.ID)
                };

            try
            {
                var data = this.GetData("select * from dbo.BackupLog where BackupJobID = @BackupJobID order by startdate desc ", parameters);
                if (data == null || data.Rows.Count == 0) return null;

                var result = new List<BackupLogEntity>();

                foreach (DataRow row in data.Rows)
                {
                    result.Add(this.ToBackupLogEntity(row));
                }

                return result.ToArray();
            }
            catch (Exception ex)
            {
                string messageHeader = ex.GetType().Name + " - " + ex.Message;
                string message = BuildErrorMessage(ex);

                Log.LogToServer(new LogServerInfo(messageHeader, message, LogMessageCategory.DataSource, LogMessageType.Error));
            }

            return null;
        }

        /// <summary>
        /// Saved only when the update-or-insert touched at least one row. Exceptions are logged as
        /// warnings and reported as Error.
        /// </summary>
        public override BaseResultEntity SaveBackupJob(BackupJobEntity backupJobEntity)
        {
            if (backupJobEntity == null) return new SaveInfoEntity(SaveResult.Error);

            try
            {
                if (this.UpdateBackupJob(backupJobEntity) == 0)
                {
                    return new SaveInfoEntity(SaveResult.Error);
                }

                return new SaveInfoEntity(SaveResult.Saved);
            }
            catch (Exception ex)
            {
                string messageHeader = ex.GetType().Name + " - " + ex.Message;
                string message = BuildErrorMessage(ex);

                Log.LogToServer(new LogServerInfo(messageHeader, message, LogMessageCategory.DataSource, LogMessageType.Warning));
            }
            return new SaveInfoEntity(SaveResult.Error);
        }

        /// <summary>
        /// A row without an ID maps to null, so a placeholder row in BackupJob reads as no job.
        /// Missing numeric and boolean columns become 0 or false.
        /// </summary>
        public BackupJobEntity ToBackupJobEntity(DataRow dataRow)
        {
            if (dataRow == null) return null;

            if (string.IsNullOrEmpty(DataRowHelper.GetStringField(dataRow, "ID"))) return null;

            return new BackupJobEntity
            {
                ID = DataRowHelper.GetGuidField(dataRow, "ID"),
                StartDateTime = DataRowHelper.GetDateTimeField(dataRow, "StartDateTime"),
                Interval = DataRowHelper.GetDateTimeField(dataRow, "Interval"),
                HistoryLength = DataRowHelper.GetIntField(dataRow, "HistoryLength", 0),

                SuccessNotification = DataRowHelper.GetBoolField(dataRow, "SuccessNotification", false),
                FailureNotification = DataRowHelper.GetBoolField(dataRow, "FailureNotification", false),

                IsEnabled = DataRowHelper.GetBoolField(dataRow, "IsEnabled", false),
                Path = DataRowHelper.GetStringField(dataRow, "Path"),

                IsEnabledDatabase = DataRowHelper.GetBoolField(dataRow, "IsEnabledDatabase", false),
                PathDatabase = DataRowHelper.GetStringField(dataRow, "PathDatabase"),
                TruncateLog = DataRowHelper.GetBoolField(dataRow, "TruncateLog", false),
                CopyOnly = DataRowHelper.GetBoolField(dataRow, "CopyOnly", false),
                SQLBackupTimeout = DataRowHelper.GetIntField(dataRow, "SQLBackupTimeout", 0),

                CreationDate = DataRowHelper.GetDateTimeField(dataRow, "CreationDate"),
                CreationUsername = DataRowHelper.GetStringField(dataRow, "CreationUsername"),
                CreationLoggedUserName = DataRowHelper.GetStringField(dataRow, "CreationLoggedUserName"),
                ModifiedDate = DataRowHelper.GetDateTimeField(dataRow, "ModifiedDate"),
                ModifiedUsername = DataRowHelper.GetStringField(dataRow, "ModifiedUsername"),
                ModifiedLoggedUserName = DataRowHelper.GetStringField(dataRow, "ModifiedLoggedUserName")
            };
        }

        public BackupLogEntity ToBackupLogEntity(DataRow dataRow)
        {
            if (dataRow == null) return null;
            if (string.IsNullOrEmpty(DataRowHelper.GetStringField(dataRow, "ID"))) return null;

            return new BackupLogEntity
            {
                ID = DataRowHelper.GetGuidField(dataRow, "ID"),
                BackupJobID = DataRowHelper.GetGuidField(dataRow, "BackupJobID"),
                StartDate = DataRowHelper.GetDateTimeField(dataRow, "StartDate"),
                EndDate = DataRowHelper.GetDateTimeField(dataRow, "EndDate"),
                Notes = DataRowHelper.GetStringField(dataRow, "Notes"),
                Success = DataRowHelper.GetBoolField(dataRow, "Success", false),
                Archived = DataRowHelper.GetBoolField(dataRow, "Archived", false),
                FileName = DataRowHelper.GetStringField(dataRow, "FileName"),
                DatabaseFileName = DataRowHelper.GetStringField(dataRow, "DatabaseFileName")
            };
        }

        /// <summary>
        /// Files are deleted before the rows are archived. Both steps use the same historyLength
        /// window.
        /// </summary>
        private void CleanUp(string backupJobId, int historyLength)
        {
            this.CleanupFiles(backupJobId, historyLength);
            this.CleanupDatabaseLog(backupJobId, historyLength);
        }

        /// <summary>
        /// Marks as archived every log row of the job outside the newest historyLength by
        /// StartDate. Errors are swallowed.
        /// </summary>
        private void CleanupDatabaseLog(string backupJobId, int historyLength)
        {
            StringBuilder updateSql = new StringBuilder();
            updateSql.Append("update dbo.BackupLog set Archived = 1 where BackupJobID = @BackupJobID ");
            updateSql.Append("and id not in(select top (@historyLength) id from BackupLog where BackupJobID = @BackupJobID ");
            updateSql.Append("order by StartDate desc) ");

            IDbDataParameter[] parameters =
            {
                CreateParameter("@historyLength",historyLength),
                CreateParameter("@BackupJobID",backupJobId)
            };
            try
            {
                this.ExecuteNonQuery(updateSql.ToString(), parameters);
            }
            catch { }
        }

        /// <summary>
        /// Single round trip. It updates the row whose StartDate matches, and otherwise inserts a
        /// new row marked successful. Only the update branch returns the existing ID through the
        /// SELECT.
        /// </summary>
        private Guid CreateBackupLog(Guid backupJobId, DateTime startDateTime, string fileName)
        {

            // Wrote this to reduce the number of SQL trip from 2/3 to 1
            StringBuilder insertSql = new StringBuilder();
            insertSql.Append("update dbo.BackupLog ");
            insertSql.Append("set FileName = @FileName ");
            insertSql.Append("where StartDate = @StartDate ");
            insertSql.Append("if @@rowcount = 0 ");
            insertSql.Append("begin ");
            insertSql.Append("insert into dbo.BackupLog ");
            insertSql.Append("(ID, BackupJobID, StartDate, Success, Archived, FileName) ");
            insertSql.Append("values ");
            insertSql.Append("(@ID, @BackupJobID, @StartDate, @Success, @Archived, @FileName) ");
            insertSql.Append("end ");
            insertSql.Append("else ");
            insertSql.Append("begin ");
            insertSql.Append("select ID from dbo.BackupLog where StartDate = @StartDate ");
            insertSql.Append("end; ");

            Guid newId = Guid.NewGuid();

            IDbDataParameter[] parameters =
            {
                CreateParameter("@ID",newId),
                CreateParameter("@BackupJobID",backupJobId),
                CreateParameter("@StartDate",startDateTime),
                CreateParameter("@Success",true),
                CreateParameter("@Archived",false),
                CreateParameter("@FileName",fileName)
            };

            // The insert branch produces no result set, so ExecuteScalar yields null and the
            // freshly generated ID is returned.
            var res = this.ExecuteScalar<Guid?>(insertSql.ToString(), parameters);

            if (!res.HasValue)
            {
                return newId;
            }

            return res.Value;
        }

        /// <summary>
        /// Inserted with Success false, so the row stays failed unless UpdateDatabaseBackupLog
        /// later marks it successful.
        /// </summary>
        private Guid CreateDatabaseBackupLog(BackupJobEntity backupJob, DateTime startDateTime, string fileName)
        {
            Guid newId = Guid.NewGuid();

            IDbDataParameter[] parameters =
            {
                CreateParameter("@ID",newId),
                CreateParameter("@BackupJobID",backupJob.ID),
                CreateParameter("@StartDate",startDateTime),
                CreateParameter("@Success",false),
                CreateParameter("@Archived",false),
                CreateParameter("@DatabaseFileName",fileName)
            };

            this.ExecuteNonQuery("insert into dbo.BackupLog (ID, BackupJobID, StartDate, Success, Archived, DatabaseFileName) values (@ID, @BackupJobID, @StartDate, @Success, @Archived, @DatabaseFileName)", parameters);
            return newId;
        }

        /// <summary>
        /// Name pattern: catalog_ddMMyyyy_HHmmss in UTC. It returns null when ConnectionString is
        /// empty. For a manual run the time is now. A scheduled run rounds down to the interval and
        /// sets roundedDownDateTime as a side effect, so callers must call this before creating any
        /// log row.
        /// </summary>
        private string CreateFileName(BackupJobEntity job, bool backupNow)
        {
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(this.ConnectionString);

            if (string.IsNullOrEmpty(builder.ConnectionString))
            {
                return null;
            }

            // Characters that cannot appear in a file name are removed from the catalog, so
            // "my:db" becomes "mydb".
            var initialCatalog = new string(builder.InitialCatalog.Where(ch => !System.IO.Path.GetInvalidFileNameChars().Contains(ch)).ToArray());


            if (backupNow)
            {
                roundedDownDateTime = DateTime.UtcNow;
                return $"{initialCatalog}_{roundedDownDateTime.ToString("ddMMyyyy_HHmmss")}";
            }


            // new DateTime().Day is 1, so an Interval on day 1 counts as zero days and day 2 as
            // one day.
            int day = job.Interval.Day - (new DateTime()).Day;

            int hour, min;
            hour = job.Interval.TimeOfDay.Hours;
            min = job.Interval.TimeOfDay.Minutes;


            // A zero interval yields no name, and the backup steps then log a failure about the
            // missing file name.
            if (day == 0 && min == 0 && hour == 0)
            {
                return null;
            }

            // The minutes part wins. A 15 minute interval run at 10:47:30 is stamped 10:45:00.
            if (min > 0)
            {
                roundedDownDateTime = DateTime.UtcNow.RoundDown(TimeSpan.FromMinutes(min));
                return $"{initialCatalog}_{DateTime.UtcNow.RoundDown(TimeSpan.FromMinutes(min)).ToString("ddMMyyyy_HHmmss")}";
            }

            // With whole hours and no minutes, the time rounds down to the start of the hour.
            if (hour > 0)
            {
                roundedDownDateTime = DateTime.UtcNow.RoundDown(TimeSpan.FromHours(1));
                return $"{initialCatalog}_{DateTime.UtcNow.RoundDown(TimeSpan.FromHours(1)).ToString("ddMMyyyy_HHmmss")}";
            }

            roundedDownDateTime = DateTime.UtcNow.RoundDown(TimeSpan.FromDays(1));

            return $"{initialCatalog}_{DateTime.UtcNow.RoundDown(TimeSpan.FromHours(1)).ToString("ddMMyyyy_HHmmss")}";
        }

        /// <summary>
        /// Updates the job by ID, or inserts it when no row matched. It returns the affected row
        /// count. All four user fields are filled from ConnectionUserName, and creation fields are
        /// written only on insert.
        /// </summary>
        private int UpdateBackupJob(BackupJobEntity backupJob)
        {
            StringBuilder sql = new StringBuilder();

            sql.Append("update dbo.BackupJob ");
            sql.Append("set StartDateTime = @StartDateTime, ");
            sql.Append("Interval = @Interval, ");
            sql.Append("HistoryLength = @HistoryLength, ");
            sql.Append("SuccessNotification = @SuccessNotification, ");
            sql.Append("FailureNotification = @FailureNotification, ");
            sql.Append("IsEnabled = @IsEnabled, ");
            sql.Append("Path = @Path, ");
            sql.Append("IsEnabledDatabase = @IsEnabledDatabase, ");
            sql.Append("PathDatabase = @PathDatabase, ");
            sql.Append("TruncateLog = @TruncateLog, ");
            sql.Append("CopyOnly = @CopyOnly, ");
            sql.Append("SQLBackupTimeout = @SQLBackupTimeout, ");
            sql.Append("ModifiedDate = @ModifiedDate, ");
            sql.Append("ModifiedUsername = @ModifiedUsername, ");
            sql.Append("ModifiedLoggedUserName = @ModifiedLoggedUserName ");
            sql.Append("where id = @Id ");
            sql.Append("if @@rowcount = 0 ");
            sql.Append("begin ");
            sql.Append("INSERT INTO dbo.BackupJob ");
            sql.Append("(ID,StartDateTime,Interval,HistoryLength,SuccessNotification,FailureNotification ");
            sql.Append(",IsEnabled,Path,IsEnabledDatabase,PathDatabase,TruncateLog,CopyOnly ");
            sql.Append(",SQLBackupTimeout,CreationUsername,CreationLoggedUserName ");
            sql.Append(",ModifiedDate,ModifiedUsername,ModifiedLoggedUserName) ");
            sql.Append("VALUES ");
            sql.Append("(@Id,@StartDateTime,@Interval,@HistoryLength,@SuccessNotification ");
            sql.Append(",@FailureNotification,@IsEnabled,@Path,@IsEnabledDatabase ");
            sql.Append(",@PathDatabase,@TruncateLog,@CopyOnly,@SQLBackupTimeout ");
            sql.Append(",@CreationUsername,@CreationLoggedUserName ");
            sql.Append(",@ModifiedDate,@ModifiedUsername,@ModifiedLoggedUserName) ");
            sql.Append("end;");

            var parameters = new List<IDbDataParameter>();

            parameters.AddRange(new IDbDataParameter[]{
                CreateParameter("@StartDateTime",backupJob.StartDateTime),
                CreateParameter("@Interval",backupJob.Interval),
                CreateParameter("@HistoryLength",backupJob.HistoryLength),

                CreateParameter("@SuccessNotification",backupJob.SuccessNotification),
                CreateParameter("@FailureNotification",backupJob.FailureNotification),

                CreateParameter("@IsEnabled",backupJob.IsEnabled),
                CreateParameter("@Path",backupJob.Path),

                CreateParameter("@IsEnabledDatabase",backupJob.IsEnabledDatabase),
                CreateParameter("@PathDatabase",backupJob.PathDatabase),
                CreateParameter("@TruncateLog",backupJob.TruncateLog),
                CreateParameter("@CopyOnly",backupJob.CopyOnly),
                CreateParameter("@SQLBackupTimeout",backupJob.SQLBackupTimeout),

                CreateParameter("@ModifiedDate",DateTime.UtcNow),

                CreateParameter("@CreationUsername",ConnectionUserName),
                CreateParameter("@CreationLoggedUserName", ConnectionUserName),
                CreateParameter("@ModifiedUsername", ConnectionUserName),
                CreateParameter("@ModifiedLoggedUserName", ConnectionUserName),
                CreateParameter("@Id", backupJob.ID)
            });

            return ExecuteNonQuery(sql.ToString(), parameters.ToArray());
        }

        /// <summary>
        /// EndDate is the run's rounded start plus elapsed time, so 10:45:00 plus 42 seconds is
        /// stored as 10:45:42. The row's success, .bak path and notes are replaced outright.
        /// </summary>
        private void UpdateDatabaseBackupLog(Guid id, bool success, string databaseFileName, string notes, TimeSpan timeElapse)
        {
            DateTime endDate = roundedDownDateTime.Add(timeElapse);

            IDbDataParameter[] parameters =
            {
                CreateParameter("@endDate",endDate),
                CreateParameter("@success",success),
                CreateParameter("@databasefilename",databaseFileName),
                CreateParameter("@notes",notes),
                CreateParameter("@id",id)
            };

            this.ExecuteNonQuery("update dbo.BackupLog set endDate = @endDate, success = @success, databasefilename = @databasefilename, notes = @notes where ID = @id", parameters);
        }

        private void UpdateWebBackupLog(Guid id, bool success, string fileName, string notes, TimeSpan timeElapse)
        {
            DateTime endDate = roundedDownDateTime.Add(timeElapse);

            IDbDataParameter[] parameters =
            {
                CreateParameter("@endDate",endDate),
                CreateParameter("@success",success),
                CreateParameter("@filename",fileName),
                CreateParameter("@notes",notes),
                CreateParameter("@id",id)

            };

            // Do not update success of the log if the Web Backup completes
            this.ExecuteNonQuery("update dbo.BackupLog set endDate = @endDate, success = IIF(Success = 0, 0, @success), filename = @filename, notes = IIF(Notes is not null, Notes + ' | ', '') + @notes From dbo.BackupLog where ID = @id", parameters);
        }

        #endregion
    }
}
