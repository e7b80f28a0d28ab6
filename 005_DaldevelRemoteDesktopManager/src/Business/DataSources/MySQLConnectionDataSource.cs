/*
 * Provides a MySQL data source on top of DatabaseConnectionDataSource. It builds MySqlConnector
 * connection strings from Host, Port, Database and credentials, and supplies MySQL spellings for
 * SQL fragments, commands, readers, adapters and sub data sources. Passwords are held only in
 * encoded form in SafePassword and SafeBeforeConnectSSHPassword; the plain properties convert
 * through UnsafeEncryptionManager with Key(). In private vault mode, ConnectionString and
 * CreateDbConnection hand off to the parent data source. Reading ConnectionString can prompt for
 * credentials, and it fills ConnectionUserName and ConnectionPassword, which Authenticate,
 * Description and Assign later read.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Serialization;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources.MySQL;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
	[Serializable()]
	public class MySQLConnectionDataSource : DatabaseConnectionDataSource
	{
		#region Constructors
		/// <summary>
		/// Sets the defaults: a 5 second connect timeout, a 60 second command timeout and MySQL's
		/// usual port 3306. The SSH strings start empty, which matches their DefaultValue("") so
		/// XmlSerializer leaves them out until they change.
		/// </summary>
		public MySQLConnectionDataSource()
		{
			Timeout = 5;
			CommandTimeout = 60;
			Port = 3306;
			BeforeConnectSSHFileName = string.Empty;
			BeforeConnectSSHUsername = string.Empty;
			BeforeConnectSSHDomain = string.Empty;
			BeforeConnectSSHPassword = string.Empty;
		}

		#endregion


		#region Properties

		public override Core.Graphics.IImage DashboardImageLarge
		{
			get
			{
				return Daldevel.RemoteDesktopManager.Managers.ImageResources.DashboardMySQLLarge;
			}
		}

		public override Core.Graphics.IImage ImageLarge
		{
			get
			{
				return Daldevel.RemoteDesktopManager.Managers.ImageResources.DataSourceMySQLLarge;
			}
		}

		public override Core.Graphics.IImage ImageSmall
		{
			get
			{
				return Daldevel.RemoteDesktopManager.Managers.ImageResources.DataSourceMySQLSmall;
			}
		}

		public override bool AllowDataSourceSettingsHistory
		{
			get
			{
				return true;
			}
		}

		public override bool AttachmentHistorySupported
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// The BeforeConnectSSH* settings and ConnectViaSSH are only initialised and copied in this
		/// class, in the constructor and in Assign.
		/// </summary>
		[DefaultValue("")]
		public string BeforeConnectSSHDomain
		{
			get;
			set;
		}

		[DefaultValue("")]
		public string BeforeConnectSSHFileName
		{
			get;
			set;
		}

		[DefaultValue(false)]
		public bool BeforeConnectSSHOverrideCredentials
		{
			get;
			set;
		}

		/// <summary>
		/// Marked XmlIgnore, so only SafeBeforeConnectSSHPassword is persisted. A null or empty
		/// value maps to an empty stored string in both directions, without calling the encoder.
		/// </summary>
		[XmlIgnore()]
		public string BeforeConnectSSHPassword
		{
			get
			{
				if (string.IsNullOrEmpty(this.SafeBeforeConnectSSHPassword))
				{
					return string.Empty;
				}

				return UnsafeEncryptionManager.Deobfuscate(this.SafeBeforeConnectSSHPassword, Key());
			}

			set
			{
				if (string.IsNullOrEmpty(value))
				{
					this.SafeBeforeConnectSSHPassword = string.Empty;
					return;
				}

				this.SafeBeforeConnectSSHPassword = UnsafeEncryptionManager.Obfuscate(value, Key());
			}
		}

		[DefaultValue("")]
		public string BeforeConnectSSHUsername
		{
			get;
			set;
		}

		/// <summary>
		/// Reading this getter has side effects. It may hide the wait progress, open a login dialog
		/// or throw UserCancelConnectionException from ShowLogin, and it writes ConnectionUserName
		/// and ConnectionPassword.
		/// </summary>
		public override string ConnectionString
		{
			get
			{
				// A private vault reuses the parent's string only when the parent is also a MySQL
				// source; otherwise it falls through and builds its own.
				if (this.PrivateVaultMode)
				{
					var mySQLConnectionDataSource = this.PrivateVaultParentDataSource as MySQLConnectionDataSource;
					if (mySQLConnectionDataSource != null)
					{
						return mySQLConnectionDataSource.ConnectionString;
					}
				}

				var builder = new MySqlConnector.MySqlConnectionStringBuilder
				{
					Server = this.Host,
					Database = this.Database,
					ConnectionTimeout = (uint)this.Timeout
				};

				// Port 0 is treated like the default, so neither 0 nor 3306 adds a Port key. For
				// example, 3307 gives Port=3307.
				if (this.Port != 3306 && this.Port != 0)
				{
					builder.Port = Convert.ToUInt32(this.Port);
				}

				if (!this.IntegratedSecurity)
				{
					// Credentials are asked for once: after HasValidatedCredentials turns true,
					// later reads skip straight to the fallbacks below.
					if (this.AlwaysAskForPassword && !this.HasValidatedCredentials)
					{
						UIManager.HideWaitProgress();
						// PowerShell-supplied credentials registered under this data source's ID
						// take priority over showing the login dialog.
						var credentials = DataSourceManager.FindPowerShellCredentials(this.ID.ToString());

						if (credentials != null)
						{
							this.ConnectionUserName = credentials.UserName;
							this.ConnectionPassword = credentials.Password;
						}
						else
						{
							LogManager.LogDebug($"new FrmMySQLLogin() : \r\n{new StackTrace()}");
							{
								this.ShowLogin();
							}
						}
					}

					// These fallbacks fill anything still empty, whether after a failed or skipped
					// prompt or when AlwaysAskForPassword is off. They use the stored Password and
					// User.
					if (this.ConnectionPassword.IsNullOrEmpty())
					{
						this.ConnectionPassword = this.Password.ToSecureString();
					}

					if (string.IsNullOrEmpty(this.ConnectionUserName))
					{
						this.ConnectionUserName = this.User;
					}

					if (!this.ConnectionPassword.IsNullOrEmpty())
					{
						builder.Password = this.ConnectionPassword.FromSecureString();
					}

					if (!string.IsNullOrEmpty(this.ConnectionUserName))
					{
						builder.UserID = this.ConnectionUserName;
					}
				}

				// AllowUserVariables lets SQL such as UpdateConnection's @HistoryID assignment use
				// MySQL user variables, which MySqlConnector would otherwise treat as missing
				// parameters.
				builder.AllowUserVariables = true;

				String finalResult = builder.ToString();
				// The integrated security keys are appended as raw text after the builder output,
				// with uid derived from the current Windows user name.
				if (this.IntegratedSecurity)
				{
					var mySqlUserNameFromDomainName = GetMySqlUserNameFromDomainName(SecurityManager.CurrentWindowsUserName);
					finalResult = $"{finalResult};IntegratedSecurity=yes;uid={mySqlUserNameFromDomainName};";
				}

				finalResult = this.InjectAdvancedSettings(finalResult);

				// Pooling=false is added only when neither the settings so far nor the advanced
				// parameters contain the text "Pooling". The check is a case-sensitive substring
				// test.
				if (!finalResult.Contains("Pooling"))
				{
					finalResult = finalResult.EnsureTraillingString(";");
					finalResult += "Pooling=false;";
				}

				return finalResult;
			}
		}

		[DefaultValue(false)]
		public bool ConnectViaSSH
		{
			get;
			set;
		}

		public override DataSourceCategory DataSourceCategory
		{
			get
			{
				return DataSourceCategory.Database;
			}
		}

		public override DataSourceType DataSourceType
		{
			get
			{
				return DataSourceType.MySQL;
			}
		}

		public override DataSourceUsage DataSourceUsage
		{
			get
			{
				return DataSourceUsage.Database;
			}
		}

		public override string DefaultPrivateVaultSecurityProvider
		{
			get
			{
				return SharedPasswordSecurityProvider.ProviderName;
			}
		}

		/// <summary>
		/// Chooses the user label in this order: the integrated security text, then the session's
		/// ConnectionUserName, then the stored User.
		/// </summary>
		public override string Description
		{
			get
			{
				string user;
				if (this.IntegratedSecurity)
				{
					user = LocalizationManager.GetEnumText(SqlServerLoginMode.IntegratedSecurity);
				}
				else if (!string.IsNullOrEmpty(this.ConnectionUserName))
				{
					user = this.ConnectionUserName;
				}
				else
				{
					user = this.User;
				}

				return string.Format(Daldevel.RemoteDesktopManager.Properties.MsgResources.MySQLConnectionDataSourceDescriptionFormat,
									 base.Description, this.Database, user
									);
			}
		}

		public string Host
		{
			get;
			set;
		}

		[DefaultValue(false)]
		public bool IntegratedSecurity
		{
			get;
			set;
		}

		public override bool IsAdvancedDataSource
		{
			get
			{
				return true;
			}
		}

		public override bool IsDisableSqlUserManagementSupported
		{
			get
			{
				return true;
			}
		}

		public override bool IsDuplicateFolderRemovalSupported
		{
			get
			{
				return true;
			}
		}

		public override bool IsOriginalRepositoryIDSupported
		{
			get
			{
				return true;
			}
		}

		public override bool IsPrivateVaultMigrationSupported
		{
			get
			{
				return true;
			}
		}

		public override bool IsSystemAdministrator
		{
			get
			{
				return this.Security.IsSystemAdministrator;
			}
		}

		public override bool MasterPasswordEnabled
		{
			get
			{
				return true;
			}
		}

		public override int MaxUpgradeRetry
		{
			get
			{
				return 1;
			}
		}

		/// <summary>
		/// Builds a second connection string without prompting and without private vault hand-off.
		/// It uses the stored User and Password directly and adds no Pooling default; integrated
		/// security clears both before the uid key is appended.
		/// </summary>
		public string MySqlConnectionString
		{
			get
			{
				var builder = new MySqlConnector.MySqlConnectionStringBuilder
				{
					Server = this.GetResolvedHost(),
					UserID = this.User,
					Password = this.Password,
					Database = this.Database,
					ConnectionTimeout = (uint)this.Timeout
				};

				if (this.IntegratedSecurity)
				{
					builder.Password = null;
					builder.UserID = null;
				}

				if (this.Port != 3306 && this.Port != 0)
				{
					builder.Port = Convert.ToUInt32(this.Port);
				}

				builder.AllowUserVariables = true;

				String finalResult = builder.ToString();
				if (this.IntegratedSecurity)
				{
					var mySqlUserNameFromDomainName = GetMySqlUserNameFromDomainName(SecurityManager.CurrentWindowsUserName);
					finalResult = $"{finalResult};IntegratedSecurity=yes;uid={mySqlUserNameFromDomainName};";
				}

				finalResult = this.InjectAdvancedSettings(finalResult);

				return finalResult;
			}
		}

		/// <summary>
		/// Same scheme as BeforeConnectSSHPassword: only SafePassword is serialized, and empty
		/// input is stored as empty without encoding.
		/// </summary>
		[XmlIgnore()]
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

		[DefaultValue(3306)]
		public int Port
		{
			get;
			set;
		}

		public override PrivateVaultConnectionType PrivateVaultConnectionTypeDefaultValue
		{
			get
			{
				return PrivateVaultConnectionType.SQLServer;
			}
		}

		public string SafeBeforeConnectSSHPassword
		{
			get;
			set;
		}

		public string SafePassword
		{
			get;
			set;
		}


		public override ServerType ServerType
		{
			get
			{
				return ServerType.MySQL;
			}
		}

		public override bool SupportDatabaseDiagnostic
		{
			get
			{
				return true;
			}
		}

		public override bool SupportDataSourceInfoHtml
		{
			get
			{
				return true;
			}
		}

		public override bool SupportIntelligentCaching
		{
			get
			{
				return true;
			}
		}

		public override bool SupportLastUsageLogs
		{
			get
			{
				return true;
			}
		}

		public override bool SupportMultiVaultSearch
		{
			get
			{
				return true;
			}
		}

		public override bool SupportPingOnline
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// Time-based user access is reported only after credentials have been validated in this
		/// session.
		/// </summary>
		public override bool SupportUserTimeBasedAccess
		{
			get
			{
				return this.HasValidatedCredentials;
			}
		}

		public override string SvgName
		{
			get
			{
				return Daldevel.RemoteDesktopManager.Managers.SvgNames.MySQL;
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
				return BusinessResources.DataSourceType_MySQL;
			}
		}

		public string User
		{
			get;
			set;
		}


		#endregion

		#region Internal Properties

		/// <summary>
		/// The MySQL spellings for dialect fragments requested by the base class are the UTC time
		/// function, the null-coalescing function and UUID generation.
		/// </summary>
		internal override string SQLGetUtcDate
		{
			get
			{
				return "utc_timestamp()";
			}
		}

		internal override string SQLIsNullSyntax
		{
			get
			{
				return "ifnull";
			}
		}

		internal override string SQLNewGuid
		{
			get
			{
				return "UUID()";
			}
		}

		internal override string SQLVariableDeclare
		{
			get
			{
				return "#";
			}
		}

		protected override string SQLConcatSeparator
		{
			get
			{
				return ",";
			}
		}

		/// <summary>
		/// The current schema version comes from a subquery on the ID column of the versioning
		/// table.
		/// </summary>
		protected override string SQLServerCurrentVersion
		{
			get
			{
				return "(select ID from versioning)";
			}
		}

		protected override bool SupportAttachmentCount
		{
			get
			{
				return true;
			}
		}

		protected override bool SupportHandbookCount
		{
			get
			{
				return true;
			}
		}

		protected override bool SupportTodoOpenCount
		{
			get
			{
				return true;
			}
		}

		#endregion

		#region Methods

		/// <summary>
		/// Opens a throwaway connection with the given string and returns its "Databases" schema
		/// table. The connection is disposed on return, while the DataTable remains usable.
		/// </summary>
		public static DataTable GetDatabases(string connectionString)
		{
			using (var connection = MySQLHelper.NewConnectionSafe(connectionString))
			{
				MySQLHelper.OpenConnectionSafe(connection);
				return connection.GetSchema("Databases");
			}
		}

		/// <summary>
		/// Strips backslashes and dots, then keeps the last 16 characters. For example,
		/// "DOMAIN\build.agent.svc" becomes "DOMAINbuildagentsvc" (19 characters) and then
		/// "AINbuildagentsvc". Null or empty input is returned unchanged.
		/// </summary>
		public static string GetMySqlUserNameFromDomainName(string userName)
		{
			if (string.IsNullOrEmpty(userName))
			{
				return userName;
			}

			var finalUserName = userName.Replace("\\", string.Empty).Replace(".", string.Empty);

			if (finalUserName.Length > 16)
			{
				finalUserName = finalUserName.Substring(finalUserName.Length - 16, 16);
			}

			return finalUserName;

		}

		/// <summary>
		/// Counts tables, triggers, routines other than run_script, constraints and key columns in
		/// the current schema; any zero count marks the database invalid. If the query returns no
		/// rows, the database stays valid. An invalid database becomes valid only if the upgrade
		/// dialog returns Retry.
		/// </summary>
		public override bool ValidateDatabase(Action<string> logInfo, Core.IWindow parentWindow, bool showUpgrade)
		{
			var objectCounts = new Dictionary<string, int>();
			var isValid = true;

			using (var connection = this.CreateDbConnection((int?)null))
			{
				this.OpenConnection(connection);

				using (var reader = this.ExecuteReader(
					"SELECT 'TABLES' AS 'ObjectName', COUNT(*) AS 'Count' FROM INFORMATION_SCHEMA.TABLES WHERE table_schema = database()\r\n" +
					"UNION ALL\r\n" +
					"SELECT 'TRIGGERS', COUNT(*) FROM INFORMATION_SCHEMA.TRIGGERS WHERE trigger_schema = database()\r\n" +
					"UNION ALL\r\n" +
					"SELECT 'ROUTINES', COUNT(*) FROM INFORMATION_SCHEMA.ROUTINES WHERE routine_schema = database() AND ROUTINE_NAME <> 'run_script'\r\n" +
					"UNION ALL\r\n" +
					"-- SELECT 'VIEWS', COUNT(*) FROM INFORMATION_SCHEMA.VIEWS WHERE table_schema = database()\r\n" +
					"-- UNION ALL\r\n" +
					"SELECT 'CONSTRAINTS', COUNT(*) FROM INFORMATION_SCHEMA.TABLE_CONSTRAINTS WHERE CONSTRAINT_SCHEMA = database()\r\n" +
					"UNION ALL\r\n" +
					"SELECT 'KEYS', COUNT(*) FROM INFORMATION_SCHEMA.KEY_COLUMN_USAGE WHERE CONSTRAINT_SCHEMA = database();",
					connection, null))
				{
					while (reader.Read())
					{
						// A row that fails to read is logged and skipped. It then adds no entry to
						// objectCounts and cannot clear isValid.
						try
						{
							var objectName = DataReaderUtils.ReadString(reader, 0);
							var count = DataReaderUtils.ReadInt(reader, 1, 0);
							objectCounts.Add(objectName, count);
							isValid &= count != 0;
						}
						catch (Exception ex)
						{
							LogManager.LogSilentError("ValidateDatabase failed with error:");
							LogManager.LogSilentError(ex);
						}
					}
				}
			}

			if (!isValid)
			{
				isValid = this.ShowUpgradeNotAvailable(parentWindow, objectCounts, showUpgrade, true) == DialogResult.Retry;
			}

			return isValid;
		}

		/// <summary>
		/// Filters out the server's system schemas, listed in RemoveSystemDatabases, from the
		/// GetDatabases result before returning it.
		/// </summary>
		public DataTable GetDatabasesWithRemovedSystemDatabases(string connectionString)
		{
			var databases = GetDatabases(connectionString);
			RemoveSystemDatabases(databases);
			return databases;
		}

		/// <summary>
		/// Values flow from this instance into the argument. A non-MySQL argument receives only the
		/// base part. Passwords are copied in their stored encoded form, and session credentials
		/// travel with them.
		/// </summary>
		public override void Assign(BaseConnectionDataSource dataSource)
		{
			base.Assign(dataSource);

			var mysql = dataSource as MySQLConnectionDataSource;
			if (mysql == null)
			{
				return;
			}

			mysql.Database = this.Database;
			mysql.IntegratedSecurity = this.IntegratedSecurity;
			mysql.SafePassword = this.SafePassword;
			mysql.Host = this.Host;
			mysql.User = this.User;
			mysql.AlwaysAskForPassword = this.AlwaysAskForPassword;
			mysql.ConnectionPassword = this.ConnectionPassword;
			mysql.ConnectionUserName = this.ConnectionUserName;
			mysql.Timeout = this.Timeout;
			mysql.CommandTimeout = this.CommandTimeout;
			mysql.UserNameEditable = this.UserNameEditable;
			mysql.AdvancedParameters = this.AdvancedParameters;
			mysql.Port = this.Port;
			mysql.ConnectViaSSH = this.ConnectViaSSH;
			mysql.BeforeConnectSSHFileName = this.BeforeConnectSSHFileName;
			mysql.BeforeConnectSSHUsername = this.BeforeConnectSSHUsername;
			mysql.BeforeConnectSSHDomain = this.BeforeConnectSSHDomain;
			mysql.SafeBeforeConnectSSHPassword = this.SafeBeforeConnectSSHPassword;
			mysql.BeforeConnectSSHOverrideCredentials = this.BeforeConnectSSHOverrideCredentials;
		}

		/// <summary>
		/// Records a hash of the session password and the user name for offline use. When no
		/// session user name exists, it falls back to the security layer's logged user. It returns
		/// true without contacting the server.
		/// </summary>
		public override bool Authenticate()
		{
			OfflineEngine.OfflineHash = UnsafeEncryptionManager.CreateHash(this.ConnectionPassword.FromSecureString());
			OfflineEngine.OfflineUserName = this.ConnectionUserName;

			if (string.IsNullOrEmpty(OfflineEngine.OfflineUserName) && this.Security != null)
			{
				OfflineEngine.OfflineUserName = this.Security.CurrentLoggedUserName;
			}

			return true;
		}

		/// <summary>
		/// Also wipes the stored User and Password, not only the base-class credentials.
		/// </summary>
		public override void ClearCredentials()
		{
			base.ClearCredentials();
			this.Password = string.Empty;
			this.User = string.Empty;
		}

		/// <summary>
		/// The database stores versions big-endian, so the bytes are reversed before BitConverter
		/// reads them on a little-endian host. For example, 00 00 00 00 00 00 00 01 reads as 1.
		/// Fewer than 8 bytes makes BitConverter throw.
		/// </summary>
		public override object ConvertVersionFromBytes(byte[] bytes)
		{
			// Db uses BigEndian
			return BitConverter.ToUInt64(Enumerable.Reverse(bytes).ToArray(), 0);
		}

		/// <summary>
		/// This is the inverse of ConvertVersionFromBytes for UInt64 values; any other type is left
		/// to the base class.
		/// </summary>
		public override byte[] ConvertVersionToBytes(object value)
		{
			// Db uses BigEndian
			if (value is UInt64)
			{
				var ulongValue = (UInt64)value;
				return Enumerable.Reverse(BitConverter.GetBytes(ulongValue)).ToArray();
			}

			return base.ConvertVersionToBytes(value);
		}

		/// <summary>
		/// In private vault mode the parent database source opens the connection whenever it is any
		/// DatabaseConnectionDataSource, not only a MySQL one.
		/// </summary>
		public override IDbConnection CreateDbConnection(bool master, int? connectTimeout = null)
		{
			if (this.PrivateVaultMode)
			{
				var dbDataSource = this.PrivateVaultParentDataSource as DatabaseConnectionDataSource;
				if (dbDataSource != null)
				{
					return dbDataSource.CreateDbConnection(master, connectTimeout);
				}
			}

			return base.CreateDbConnection(master, connectTimeout);
		}

		/// <summary>
		/// IsReady is set only when the connection comes back already open.
		/// </summary>
		public override IDbConnection CreateDbConnection(string connectionString)
		{
			var conn = MySQLHelper.NewConnectionSafe(connectionString, this);
			if (conn.State == ConnectionState.Open)
			{
				this.IsReady = true;
			}

			return conn;
		}

		/// <summary>
		/// Drops the stored password and forces a prompt on the next connection.
		/// </summary>
		public override void DisableDataSourcePassword()
		{
			base.DisableDataSourcePassword();
			this.SafePassword = string.Empty;
			this.AlwaysAskForPassword = true;
		}

		/// <summary>
		/// The stopwatch times only command execution, not the reading of rows. The command goes to
		/// MySqlDataReader together with its reader and is disposed here only when execution
		/// throws.
		/// </summary>
		public override IDataReader ExecuteReader(string sql, IDbConnection dbConnection,  IDbDataParameter[] parameters = null)
		{
			using (DebugStopwatchManager.Create(FormatLogSQL(sql)))
			{

				var command = this.CreateDbCommand(sql, dbConnection, parameters);
				try
				{
					return new MySqlDataReader(command, command.ExecuteReader());
				}
				catch
				{
					command?.Dispose();
					throw;
				}
			}
		}

		public override IDataReader ExecuteReader(string sql, IDbTransaction dbTransaction, IDbDataParameter[] parameters = null)
		{
			using (DebugStopwatchManager.Create(FormatLogSQL(sql)))
			{

				var command = this.CreateDbCommand(sql, dbTransaction, parameters);
				try
				{
					return new MySqlDataReader(command, command.ExecuteReader());
				}
				catch
				{
					command?.Dispose();
					throw;
				}
			}
		}

		public override int ExecuteScript(string script, IDbConnection dbConnection)
		{
			return this.InternalExecuteScript(script, dbConnection, null);
		}

		/// <summary>
		/// The connection is taken from the transaction so that both reach InternalExecuteScript.
		/// </summary>
		public override int ExecuteScript(string script, IDbTransaction dbTransaction)
		{
			var dbConnection = dbTransaction.Connection;
			return this.InternalExecuteScript(script, dbConnection, dbTransaction);
		}

		public override string GetErrorMessageInformation()
		{
			return "Database version: " + this.DatabaseVersion;
		}

		/// <summary>
		/// Uses ConnectionString, so it can trigger the same credential prompt.
		/// </summary>
		public override string GetSchemaXml()
		{
			return MySQLHelper.GetDatabaseSchema(this.ConnectionString);
		}

		/// <summary>
		/// If the base class already found a change, nothing more is checked. Otherwise the flag is
		/// set first, so each early return on an OriginalCompare hit or a differing flag leaves it
		/// dirty. Only when every check passes is the flag cleared again.
		/// </summary>
		public override void OfflineCacheDirty(BaseConnectionDataSource original)
		{
			base.OfflineCacheDirty(original);

			if (IsOfflineCacheDirty)
			{
				return;
			}

			var mysql = original as MySQLConnectionDataSource;
			if (mysql == null)
			{
				return;
			}

			IsOfflineCacheDirty = true;

			if (OriginalCompare(mysql.Database, Database))
			{
				return;
			}

			if (OriginalCompare(mysql.SafePassword, SafePassword))
			{
				return;
			}

			if (OriginalCompare(mysql.Host, Host))
			{
				return;
			}

			if (OriginalCompare(mysql.User, User))
			{
				return;
			}

			if (OriginalCompare(mysql.ConnectionPassword, ConnectionPassword))
			{
				return;
			}

			if (OriginalCompare(mysql.ConnectionUserName, ConnectionUserName))
			{
				return;
			}

			if (mysql.UserNameEditable != UserNameEditable)
			{
				return;
			}

			if (mysql.IntegratedSecurity != IntegratedSecurity)
			{
				return;
			}

			IsOfflineCacheDirty = false;
		}

		/// <summary>
		/// IsReady is set only when OpenConnectionSafe reports success.
		/// </summary>
		public override void OpenConnection(IDbConnection dbConnection)
		{
			if (MySQLHelper.OpenConnectionSafe(dbConnection, this))
			{
				IsReady = true;
			}
		}

		/// <summary>
		/// An empty host counts as offline. A disabled ping method or a host containing "localhost"
		/// (any case) counts as online without a probe. Anything else is probed on Host and Port.
		/// Any exception is logged and reported as offline.
		/// </summary>
		public override bool PingOnline()
		{
			try
			{
				if (string.IsNullOrEmpty(this.Host))
				{
					return false;
				}

				if (this.PingOnlineMethod == PingOnlineMethod.None || this.Host.ToLower().Contains("localhost"))
				{
					return true;
				}

				return PingManager.IsOnline(new IsOnlineParameter(this.Host, this.Port));
			}
			catch (Exception ex)
			{
				LogManager.LogSilentError(ex);
				return false;
			}
		}

		/// <summary>
		/// Among ConnectionType 25 rows with the same GroupName and Name, the one with the highest
		/// ID is kept. The UPDATE first stamps the modified date and both user names on every other
		/// copy, then the DELETE removes those copies. Errors are shown to the user, not rethrown.
		/// </summary>
		public override void RemoveDuplicateFolders()
		{
			// Both user names go through ToDBString with a length of 256 before binding.
			IDbDataParameter[] parameters =
				{
					this.CreateParameter("@Username", ToDBString(SecurityManager.CurrentWindowsUserName, 256))
					,
								this.CreateParameter("@LoggedUserName", ToDBString(SecurityManager.CurrentLoggedUserName, 256))
				};

			try
			{
				this.ExecuteNonQuery(@"
UPDATE Connections c
INNER JOIN (
	SELECT MAX(ID) AS ID, COUNT(*), GroupName, Name
	FROM Connections
	WHERE ConnectionType = 25
	GROUP BY GroupName, Name) a ON a.ID <> c.ID AND a.GroupName = c.GroupName AND a.Name = c.Name
SET
    ModifiedDate = utc_timestamp(),
	ModifiedUsername = @Username,
    ModifiedLoggedUserName = @LoggedUserName
WHERE ConnectionType = 25;

DELETE c
FROM Connections c
	INNER JOIN (
		SELECT MAX(ID) AS ID, COUNT(*), GroupName, Name
		FROM Connections
		WHERE ConnectionType = 25
		GROUP BY GroupName, Name) a ON a.ID <> c.ID AND a.GroupName = c.GroupName AND a.Name = c.Name
WHERE ConnectionType = 25;
", parameters);
			}
			catch (Exception ex)
			{
				UIManager.ShowErrorMessage(ex.Message);
			}
		}

		/// <summary>
		/// Writes fresh UUIDs into both cache IDs of the prefixed DatabaseInfo table.
		/// </summary>
		public override void ResetCacheIDSQL()
		{
			this.ExecuteNonQuery(string.Format("UPDATE {0}DatabaseInfo SET ConnectionCacheID = uuid(), IntelligentCacheID = uuid();", SQLTablePrefix));
		}

		/// <summary>
		/// XmlSerializer calls these ShouldSerialize methods; with integrated security, the stored
		/// password, user and UserNameEditable are left out of the XML.
		/// </summary>
		public bool ShouldSerializeSafePassword()
		{
			return !this.IntegratedSecurity;
		}

		public bool ShouldSerializeUser()
		{
			return !this.IntegratedSecurity && !string.IsNullOrEmpty(this.User);
		}

		public bool ShouldSerializeUserNameEditable()
		{
			return UserNameEditable && !this.IntegratedSecurity;
		}
		/// <summary>
		/// The arguments are placed in the order expression, count, unit; for example, ("DAY", 7,
		/// "utc_timestamp()") gives "date_add(utc_timestamp(), INTERVAL 7 DAY)".
		/// </summary>
		public override string SQLGetDateAdd(string datepart, int number, string dateString)
		{
			return string.Format("date_add({2}, INTERVAL {1} {0})", datepart, number, dateString);
		}

		/// <summary>
		/// Returns an empty string on success and a message otherwise. Without an argument it reads
		/// ConnectionString, which may prompt first.
		/// </summary>
		public override string TestConnection(string connectionString = null)
		{
			try
			{
				using (var connection = MySQLHelper.NewConnectionSafe(connectionString ?? this.ConnectionString))
				{
					if (MySQLHelper.OpenConnectionSafe(connection))
					{
						return string.Empty;
					}

					return Properties.MsgResources.ConnectionFailed;
				}
			}
			catch (Exception ex)
			{
				return ex.Message;
			}
		}

		/// <summary>
		/// Both password properties pass this same value when encoding and decoding, so it has to
		/// match between writing and reading a stored value.
		/// </summary>
		private static string Key()
		{
			return "{OBFUSCATION-KEY-PLACEHOLDER}";
		}
		/// <summary>
		/// A null table or one without a SCHEMA_NAME column is left alone. Rows are visited from
		/// the end so that removing one never shifts an index still to be visited.
		/// </summary>
		private static void RemoveSystemDatabases(DataTable sources)
		{
			if (sources == null)
			{
				return;
			}

			if (!sources.Columns.Contains("SCHEMA_NAME"))
			{
				return;
			}

			for (var i = sources.Rows.Count - 1; i >= 0; i--)
			{
				var row = sources.Rows[i];

				switch ((string)row["SCHEMA_NAME"])
				{
					case "base":
					case "innodb":
					case "mysql":
					case "information_schema":
					case "performance_schema":
					case "sys":
						{
							row.Delete();
							break;
						}
				}
			}
		}

		/// <summary>
		/// Sets only the parts that are non-empty. Unlike ConnectionString, only port 3306 is
		/// skipped here. Advanced settings are then added, but no Pooling or AllowUserVariables
		/// keys.
		/// </summary>
		private string BuildConnectionString(string userName, string password)
		{
			var builder = new MySqlConnector.MySqlConnectionStringBuilder();

			if (!string.IsNullOrEmpty(this.Database))
			{
				builder.Database = this.Database;
			}

			if (!string.IsNullOrEmpty(this.Host))
			{
				builder.Server = this.GetResolvedHost();
			}

			if (!string.IsNullOrEmpty(userName))
			{
				builder.UserID = userName;
			}

			if (!string.IsNullOrEmpty(password))
			{
				builder.Password = password;
			}

			if (this.Port != 3306)
			{
				builder.Port = (uint)this.Port;
			}

			builder.ConnectionTimeout = (uint)this.Timeout;

			return InjectAdvancedSettings(builder.ConnectionString);
		}

		/// <summary>
		/// Returns Host unchanged.
		/// </summary>
		private string GetResolvedHost()
		{
			return this.Host;
		}

		/// <summary>
		/// Split with a char array breaks the script at any single character of
		/// UpgradeScriptSeparator, not only at the full separator. One command is reused for every
		/// non-blank piece. It returns the affected row count of the last piece run, or -1 if none
		/// ran. The casts require MySqlConnector connection and transaction objects.
		/// </summary>
		private int InternalExecuteScript(string script, IDbConnection dbConnection, IDbTransaction dbTransaction)
		{
			var splitScripts = script.Split(Upgrader.UpgradeScriptSeparator.ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

			var noRows = -1;

			using (var command = new MySqlConnector.MySqlCommand())
			{
				command.Connection = (MySqlConnector.MySqlConnection)dbConnection;

				if (dbTransaction != null)
				{
					command.Transaction = (MySqlConnector.MySqlTransaction)dbTransaction;
				}

				foreach (var sql in splitScripts)
				{
					if (!string.IsNullOrWhiteSpace(sql))
					{
						command.CommandText = sql;
						noRows = command.ExecuteNonQuery();
					}
				}

				return noRows;
			}
		}

		/// <summary>
		/// Cancelling throws UserCancelConnectionException, which escapes from the ConnectionString
		/// getter. Credentials that fail the test are reported and not kept, so ConnectionString
		/// falls back to the stored User and Password.
		/// </summary>
		private void ShowLogin()
		{
			var mySqlLoginResult = UIService.ShowMySQLLogin(this.User, this.UserNameEditable, this.Database, false);

			if (mySqlLoginResult.Cancel)
			{
				throw new UserCancelConnectionException();
			}

			// try to login: 
			var loginException = this.TestConnection(mySqlLoginResult.UserName, mySqlLoginResult.Password.FromSecureString());
			if (loginException == null)
			{
				this.ConnectionUserName = mySqlLoginResult.UserName;
				this.ConnectionPassword = mySqlLoginResult.Password;
			}
			else
			{
				UIService.ShowUnableToConnectToDataSource(this, loginException.Message, true);
			}
		}

		/// <summary>
		/// Returns null when opening succeeds and the caught exception otherwise. The connection
		/// string comes from BuildConnectionString with the entered credentials.
		/// </summary>
		private System.Exception TestConnection(string userName, string password)
		{
			try
			{
				using (var connection = CreateDbConnection(this.BuildConnectionString(userName, password)))
				{
					this.OpenConnection(connection);
					return null;
				}
			}
			catch (System.Exception exception)
			{
				return exception;
			}
		}

		#endregion

		#region Overrides
		/// <summary>
		/// Each Create*SubDataSource override returns the MySQL variant of that sub data source.
		/// </summary>
		protected override AttachmentSubDataSource CreateAttachmentSubDataSource()
		{
			return new MySQLAttachmentSubDataSource();
		}

		/// <summary>
		/// SelectCommand is set through the IDbDataAdapter interface because the incoming command
		/// is typed only as IDbCommand.
		/// </summary>
		protected override IDbDataAdapter CreateDbDataAdapter(IDbCommand dbCommand)
		{
			var adapter = new MySqlConnector.MySqlDataAdapter();
			((IDbDataAdapter)adapter).SelectCommand = dbCommand;
			return adapter;
		}


		protected override HandbookSubDataSource CreateHandbookSubDataSource()
		{
			return new MySQLHandbookSubDataSource();
		}

		protected override InformationSubDataSource CreateInformationSubDataSource()
		{
			return new MySQLInformationSubDataSource();
		}

		protected override LogSubDataSource CreateLogSubDataSource()
		{
			return new MySQLLogSubDataSource();

		}

		protected override IDbDataParameter CreateParameter()
		{
			return new MySqlConnector.MySqlParameter();
		}

		protected override SecuritySubDataSource CreateSecuritySubDataSource()
		{
			return new MySQLSecuritySubDataSource();

		}

		protected override StateSubDataSource CreateStateSubDataSource()
		{
			return new MySQLStateSubDataSource();
		}

		protected override TodoSubDataSource CreateTodoSubDataSource()
		{
			return new MySQLTodoSubDataSource();
		}

		/// <summary>
		/// Runs only inside a transaction. It calls the stored procedure pr_ExecuteGroupChanged
		/// after connections are saved.
		/// </summary>
		internal override void AfterSaveConnections(IEnumerable<Connection> connections, IDbTransaction dbTransaction)
		{
			if (dbTransaction == null)
			{
				return;
			}

			ExecuteNonQuery("CALL pr_ExecuteGroupChanged();", dbTransaction);
		}

		internal override ISecurityProvider CreateDefaultPrivateVaultSecurityProvider(string defaultPassphrase)
		{
			return new SharedPasswordSecurityProvider
			{
				Passphrase = defaultPassphrase.ToSecureString()
			};
		}

		/// <summary>
		/// Shows the MySQL-specific text only when the error message contains both "SELECT" and
		/// "'user'"; otherwise the base message is used.
		/// </summary>
		internal override string GetProcessUnableToSaveUserInfoMesage(Exception exception)
		{
			if (exception != null && exception.Message.Contains("SELECT") && exception.Message.Contains("'user'"))
			{
				return string.Format(Properties.MsgResources.MySQLUnableToSaveTheUserInTheDatabase, ApplicationManager.ApplicationName);
			}

			return base.GetProcessUnableToSaveUserInfoMesage(exception);
		}

		/// <summary>
		/// Null or empty input is returned as is. Overriding the database also turns pooling off.
		/// </summary>
		internal override string InjectConnectionString(string connectionString, string database = null, int? timeout = null)
		{
			if (string.IsNullOrEmpty(connectionString))
			{
				return connectionString;
			}

			var builder = new MySqlConnector.MySqlConnectionStringBuilder(connectionString);

			if (!string.IsNullOrEmpty(database))
			{
				builder.Database = database;
				builder.Pooling = false;
			}

			if (timeout != null)
			{
				// The timeout, in seconds, has a floor of 15. Example: 30 stays 30, and 5 gives
				// 15. The command timeout is set to the same value,
				// and pooling is disabled for these one-off connections.
				builder.ConnectionTimeout = Convert.ToUInt32(Math.Max(timeout.Value, 15));
				builder.DefaultCommandTimeout = builder.ConnectionTimeout;
				builder.Pooling = false;
			}

			return builder.ToString();
		}

		/// <summary>
		/// The count is raised to at least 1; for example, 0 or -5 gives " LIMIT 1 ".
		/// </summary>
		internal override string SQLLimit(int count = 1)
		{
			if (count < 1)
			{
				count = 1;
			}

			return string.Format(" LIMIT {0} ", count);
		}

		/// <summary>
		/// Base advanced settings are applied first, so CharSet or UseCompression values given
		/// there are kept. Only missing keys are appended after a ';'; for example, "Server=h"
		/// becomes "Server=h;CharSet=utf8;UseCompression=true;".
		/// </summary>
		protected override string InjectAdvancedSettings(string connectionString)
		{
			connectionString = base.InjectAdvancedSettings(connectionString);

			if (!connectionString.Contains("CharSet="))
			{
				connectionString = connectionString.EnsureTraillingString(";");
				connectionString += "CharSet=utf8;";
			}

			if (!connectionString.Contains("UseCompression="))
			{
				connectionString = connectionString.EnsureTraillingString(";");
				connectionString += "UseCompression=true;";
			}

			return connectionString;
		}

		/// <summary>
		/// A non-MySqlConnector command yields no commands at all. Text with one piece returns the
		/// original command itself. Otherwise each piece between semicolons gets its own Clone of
		/// the original; for example, "A;B;" gives two clones. Whitespace-only pieces are kept as
		/// commands.
		/// </summary>
		protected override IEnumerable<IDbCommand> SplitCommands(IDbCommand dbCommand)
		{
			var mySqlCommand = dbCommand as MySqlConnector.MySqlCommand;
			if (mySqlCommand == null)
			{
				return new IDbCommand[0];
			}

			var commands = dbCommand.CommandText.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);

			if (commands.Length == 1)
			{
				return new IDbCommand[] { dbCommand };
			}

			var list = new List<IDbCommand>();
			foreach (var command in commands)
			{
				var c = mySqlCommand.Clone();
				c.CommandText = command;
				list.Add(c);
			}

			return list;
		}

		/// <summary>
		/// If the provider produces no encrypted data, nothing is written. The positional ? markers
		/// are bound in the order parameters are added, so every Add below must follow the order of
		/// the markers in the final text.
		/// </summary>
		protected override void UpdateConnection(Connection connection, IDbTransaction dbTransaction, ISecurityProvider provider, Guid? repositoryID)
		{
			// Do not serialize credentials
			connection.SerializationMode = SerializationMode.Standard;

			var encryptData = provider.Encrypt(this, connection);

			if (string.IsNullOrEmpty(encryptData))
			{
				return;
			}

			string update;
			var parameters = new List<IDbDataParameter>();

			// IsAdvancedDataSource is always true in this class, so this Data-only form is
			// replaced by the wider update below.
			update = "update {TABLE-PREFIX}Connections set Data=? where ID = ?";
			parameters.Add(this.CreateParameter("@Data", encryptData));

			var updateRepositoryID = true;

			if (this.IsAdvancedDataSource)
			{
				update = "update {TABLE-PREFIX}Connections set Data = ?, SecurityGroup = ?, Name = ? , ConnectionType = ?, ConnectionSubType = ?, GroupName = ?, MetaData = ?, ModifiedDate = ?, ModifiedUsername = ?, ModifiedLoggedUserName = ?, UnsafePassword = ?{PERMISSION_CHANGED}{REPOSITORY} where ID = ?;";

				// An empty security group GUID is stored as NULL.
				object securityGroup = connection.SecurityGroup;
				if (securityGroup.ToGuid() == Guid.Empty)
				{
					securityGroup = DBNull.Value;
				}

				parameters.Add(this.CreateParameter("@SecurityGroup", securityGroup));
				parameters.Add(this.CreateParameter("@Name", connection.Name));
				parameters.Add(this.CreateParameter("@ConnectionType", connection.ConnectionType));
				parameters.Add(this.CreateParameter("@ConnectionSubType", connection.ConnectionSubType));
				parameters.Add(this.CreateParameter("@GroupName", connection.Group));
				parameters.Add(this.CreateParameter("@MetaData", RDMOBusinessHelper.GetMetaDataString(connection)));
				parameters.Add(this.CreateParameter("@ModifiedDate", DateTime.UtcNow));
				parameters.Add(this.CreateParameter("@ModifiedUsername", ToDBString(SecurityManager.CurrentWindowsUserName, 0)));
				parameters.Add(this.CreateParameter("@ModifiedLoggedUserName", ToDBString(SecurityManager.CurrentLoggedUserName, 0)));
				// SetUnsafePasswordParameter supplies the value for the UnsafePassword marker,
				// which comes right after ModifiedLoggedUserName.
				this.SetUnsafePasswordParameter(connection, parameters);

				// A permission change adds a fresh PermissionCacheID marker and its parameter
				// ahead of RepositoryID and ID.
				if (this.Security != null && this.Security.IsPermissionChangedSupported && connection.PermissionChanged)
				{
					update = update.Replace("{PERMISSION_CHANGED}", string.Format(", {0} = ? ", "PermissionCacheID"));
					parameters.Add(this.CreateParameter("@PermissionCacheID", this.GetGuidValue(Guid.NewGuid())));
				}
				else
				{
					update = update.Replace("{PERMISSION_CHANGED}", string.Empty);
				}

				if (this.Security != null && this.Security.IsRepositorySupported)
				{
					var dup = new List<IDbDataParameter>();

					dup.Add(this.CreateParameter("@RepositoryID", this.GetRepositoryID(connection, repositoryID)));
					dup.Add(this.CreateParameter("@ID", this.GetGuidValue(connection.ID)));

					// No row means the connection is not yet in the target repository. The update
					// is then wrapped in a script that refreshes ConnectionCacheID and marks the
					// latest history row as 'M'. The script also moves history and logs to the new
					// repository, and coalesce keeps the first known repository in
					// OriginalRepositoryID.
					if (this.ExecuteScalar<object>($"select 1 from {SQLTablePrefix}Connections where ID = @ID and RepositoryID = @RepositoryID", dbTransaction, dup.ToArray()) == null)
					{
						// Change the user repository (update)
						// Manually add history of Master
						update = @"
{UPDATE}

update {TABLE-PREFIX}DatabaseInfo set ConnectionCacheID = uuid();

select @HistoryID := max(ID) from {TABLE-PREFIX}ConnectionHistory where ConnectionID = @ID;

update {TABLE-PREFIX}ConnectionHistory set HistoryType = 'M' where ID = @HistoryID;

update {TABLE-PREFIX}ConnectionHistory
set
    RepositoryID = @RepositoryID,
    OriginalRepositoryID = coalesce(OriginalRepositoryID, RepositoryID, @DefaultRepositoryID)
where ConnectionID = @ID;

update {TABLE-PREFIX}ConnectionLog
set
    RepositoryID = @RepositoryID,
    OriginalRepositoryID = coalesce(OriginalRepositoryID, RepositoryID, @DefaultRepositoryID)
where ConnectionID = @ID;
".Replace("{UPDATE}", update);
					}

					// RepositoryID and ID are added here in marker order, and clearing
					// updateRepositoryID stops ID from being added a second time.
					// DefaultRepositoryID is only referenced by the wrapped script.
					update = update.Replace("{REPOSITORY}", string.Format(", {0} = ?", "RepositoryID"));
					parameters.Add(this.CreateParameter("@RepositoryID", this.GetRepositoryID(connection, repositoryID)));
					parameters.Add(this.CreateParameter("@ID", this.GetGuidValue(connection.ID)));
					updateRepositoryID = false; // always add and update the right repository
					parameters.Add(this.CreateParameter("@DefaultRepositoryID", ConnectionDefinitionManager.DefaultRepositoryID));
				}
				else
				{
					update = update.Replace("{REPOSITORY}", string.Empty);
				}
			}

			// Without repository support, ID is the last marker and is bound here.
			if (updateRepositoryID)
			{
				parameters.Add(this.CreateParameter("@ID", this.GetGuidValue(connection.ID)));
			}

			// The prefix is replaced last so that it also covers the table names inside the
			// wrapped repository script.
			update = update.Replace("{TABLE-PREFIX}", SQLTablePrefix);

			this.ExecuteNonQuery(update, dbTransaction, parameters.ToArray());
		}
		#endregion
	}
}
