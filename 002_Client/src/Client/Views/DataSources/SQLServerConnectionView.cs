/*
 * Edits one SQL Server or Azure SQL data source in a GTK view whose widgets come from a Glade
 * builder, with a private vault page added to its notebook. LoadDataSource copies the source's
 * settings into widgets and private fields. SaveDataSourceObject and SaveDataSource copy them
 * back, and SetControlStates recomputes visibility and sensitivity after loading and after each
 * change. Server actions such as testing, browsing, creating, validating and upgrading a database
 * each build a fresh SQLServerConnectionDataSource from the current widget values through
 * SaveDataSource, so they see unsaved edits without altering the edited source. Custom login and
 * Azure application values are held in private fields that their popovers commit or revert, and
 * the validation, readiness and save paths read those fields rather than the popover entries.
 */
using System;
using System.Data;
using System.Linq;
using System.Security;
using Client.Helpers;
using Client.Windows;
using Client.Windows.TwoFactorAuthentication;
using Daldevel.Utils;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.AddOn;
using Daldevel.RemoteDesktopManager.AddOn.Controls;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;
using Gdk;
using Gtk;
using Dialog = Gtk.Dialog;

namespace Client.Views.DataSources
{
    using static Daldevel.RemoteDesktopManager.Kernel.Kernel;
    public partial class SQLServerConnectionView : BaseDataSourceView
    {
        /// <summary>
        /// Database names that ValidateDataSource refuses, compared without regard to case; a data
        /// source may not point its database at any of them.
        /// </summary>
        private static readonly string[] systemDatabases = { "master", "tempdb", "msdb", "model" };
        /// <summary>
        /// Model column that holds the enum value in every enum combo box here; each getter below
        /// casts the value found at this column of the active row.
        /// </summary>
        private const int COMBOBOX_COLUMN_VALUE = 1;

        /// <summary>
        /// Connection string keys offered by the advanced settings dialog in OnAdvancedSettings;
        /// filled once in the constructor.
        /// </summary>
        private readonly string[] availableSettings;

        #region UI (Glade)
        [Builder.Object]
        private readonly Notebook notebook;
        [Builder.Object]
        private readonly Image imgGeneral;
        [Builder.Object]
        private readonly Label lblUserName;
        [Builder.Object]
        private readonly Label lblPassword;
        [Builder.Object]
        private readonly Label lblAzureAppSettings;
        [Builder.Object]
        private readonly Label lblTwoFactor;
        [Builder.Object]
        private readonly Entry txtName;
        [Builder.Object]
        private readonly Entry txtHost;
        [Builder.Object]
        private readonly Entry txtUser;
        [Builder.Object]
        private readonly Entry txtPassword;
        [Builder.Object]
        private readonly Entry txtDatabase;
        [Builder.Object]
        private readonly CheckButton chkAlwaysAskPassword;
        [Builder.Object]
        private readonly CheckButton chkAllowChangeUserName;
        [Builder.Object]
        private readonly ComboBox cbSqlServerDataSourceType;
        [Builder.Object]
        private readonly ComboBox cbLoginMode;
        [Builder.Object]
        private readonly ComboBox cbAzureInteractiveMode;
        [Builder.Object]
        private readonly Button butSettings;
        [Builder.Object]
        private readonly Button butAzureAppSettings;
        [Builder.Object]
        private readonly Button butBrowseDatabase;
        [Builder.Object]
        private readonly Button butTwoFactor;
        [Builder.Object]
        private readonly Button butTestHost2;


        [Builder.Object]
        private readonly Image imgSettings;
        [Builder.Object]
        private readonly Entry txtDepartment;
        [Builder.Object]
        private readonly CheckButton chkAutoGoOffline;
        [Builder.Object]
        private readonly ComboBox cbPingMethod;
        [Builder.Object]
        private readonly Button butTestHost;
        [Builder.Object]
        private readonly Button butCreateDatabase;
        [Builder.Object]
        private readonly Button butUpdateDatabase;
        [Builder.Object]
        private readonly Button butTestDatabase;
        [Builder.Object]
        private readonly Button butEmailSchema;
        [Builder.Object]
        private readonly Button butViewUpgradeScript;


        [Builder.Object]
        private readonly Image imgAdvanced;
        [Builder.Object]
        private readonly CheckButton chkPromptOfflineOnStartup;
        [Builder.Object]
        private readonly ComboBox cbCachingMode;
        [Builder.Object]
        private readonly SpinButton sbConnectionTimeout;
        [Builder.Object]
        private readonly SpinButton sbCommandTimeout;
        [Builder.Object]
        private readonly SpinButton sbAutoRefresh;
        [Builder.Object]
        private readonly CheckButton chkAllowBetaUpgrade;
        [Builder.Object]
        private readonly Button butManageCache;


        /// <summary>
        /// Popover for the custom database login; its entries reach dbLoginUserName and
        /// dbLoginPassword only when OnCustomLoginClose is raised by the connect button.
        /// </summary>
        [Builder.Object]
        private readonly Popover popCustomLogin;
        [Builder.Object]
        private readonly Entry txtCustomUsername;
        [Builder.Object]
        private readonly Entry txtCustomPassword;
        [Builder.Object]
        private readonly Button butCustomCancel;
        [Builder.Object]
        private readonly Button butCustomLoginConnect;


        /// <summary>
        /// Popover for the Azure application id and redirect URI; its entries are committed to the
        /// private fields only when OnAzureAppClose is raised by the Done button.
        /// </summary>
        [Builder.Object]
        private readonly Popover popAzureAppSettings;
        [Builder.Object]
        private readonly Entry txtApplicationId;
        [Builder.Object]
        private readonly Entry txtRedirectUri;
        [Builder.Object]
        private readonly Button butAzureAppCancel;
        [Builder.Object]
        private readonly Button butAzureAppDone;
        #endregion

        /// <summary>
        /// Committed Azure application values; the popover entries copy into these only on Done,
        /// and validation, readiness and saving read these fields, not the entries.
        /// </summary>
        private string azureApplicationID;
        private string azureRedirectUri;
        /// <summary>
        /// Committed custom login password, held as a SecureString and turned back into plain text
        /// when written to a data source or a popover entry.
        /// </summary>
        private SecureString dbLoginPassword;
        /// <summary>
        /// Committed custom login user name; replaces the regular user in the connection strings
        /// built for CustomLogin mode.
        /// </summary>
        private string dbLoginUserName;

        /// <summary>
        /// Passed to EnumHelper.PopulateLocalized when the login mode combo is filled for a
        /// non-Azure source or a new one.
        /// </summary>
        private readonly SqlServerLoginMode[] rejectedLoginModes;
        /// <summary>
        /// Passed to EnumHelper.PopulateLocalized when the ping method combo is filled.
        /// </summary>
        private readonly PingOnlineMethod[] rejectPings;
        /// <summary>
        /// Working copy of the two-factor settings, cloned on load; it reaches the data source only
        /// in Save, so the dialog can change it freely.
        /// </summary>
        private TwoFactorInfo twoFactorInfo;
        /// <summary>
        /// Private vault page; it is loaded, saved, validated and refreshed together with this
        /// view, so any path that does one of these for the SQL settings does it here too.
        /// </summary>
        private PrivateVaultDataSourceView privateVaultView;

        /// <summary>
        /// Reads the enum stored in the active row; with no active row, for example before the
        /// combo is populated, it falls back to Default.
        /// </summary>
        private AzureInteractiveMode AzureInteractiveMode
        {
            get
            {
                if (cbAzureInteractiveMode.GetActiveIter(out var iter))
                {
                    return (AzureInteractiveMode)cbAzureInteractiveMode.Model.GetValue(iter, COMBOBOX_COLUMN_VALUE);
                }
                else
                {
                    return AzureInteractiveMode.Default;
                }
            }
        }

        /// <summary>
        /// Falls back to AllSessions only when no row is active; new sources select
        /// AllServerSessions during load.
        /// </summary>
        private SessionCachingType SessionCachingType
        {
            get
            {
                if (cbCachingMode.GetActiveIter(out var iter))
                {
                    return (SessionCachingType)cbCachingMode.Model.GetValue(iter, COMBOBOX_COLUMN_VALUE);
                }
                else
                {
                    return SessionCachingType.AllSessions;
                }
            }
        }

        /// <summary>
        /// Falls back to SQLServerAuthentication when no row is active, which makes validation
        /// require a user name and password.
        /// </summary>
        private SqlServerLoginMode LoginMode
        {
            get
            {
                if (cbLoginMode.GetActiveIter(out var iter))
                {
                    return (SqlServerLoginMode)cbLoginMode.Model.GetValue(iter, COMBOBOX_COLUMN_VALUE);
                }
                else
                {
                    return SqlServerLoginMode.SQLServerAuthentication;
                }
            }
        }

        /// <summary>
        /// Falls back to None when no row is active.
        /// </summary>
        private PingOnlineMethod PingOnlineMethod
        {
            get
            {
                if (cbPingMethod.GetActiveIter(out var iter))
                {
                    return (PingOnlineMethod)cbPingMethod.Model.GetValue(iter, COMBOBOX_COLUMN_VALUE);
                }
                else
                {
                    return PingOnlineMethod.None;
                }
            }
        }

        /// <summary>
        /// Falls back to plain SQL Server when no row is active, so IsAzure is false until a row is
        /// chosen.
        /// </summary>
        private SqlServerDataSourceType SqlServerDataSourceType
        {
            get
            {
                if (cbSqlServerDataSourceType.GetActiveIter(out var iter))
                {
                    return (SqlServerDataSourceType)cbSqlServerDataSourceType.Model.GetValue(iter, COMBOBOX_COLUMN_VALUE);
                }
                else
                {
                    return SqlServerDataSourceType.SqlServer;
                }
            }
        }

        /// <summary>
        /// Drives the icons, hides the server test buttons and routes database creation through the
        /// Azure dialog.
        /// </summary>
        private bool IsAzure => SqlServerDataSourceType == SqlServerDataSourceType.AzureSql;
        /// <summary>
        /// Null when the edited source is not a SQL Server data source.
        /// </summary>
        private SQLServerConnectionDataSource DataSource => ConnectionDataSource as SQLServerConnectionDataSource;

        public override DataSourceType DataSourceType => DataSourceType.SQLServer;

        /// <summary>
        /// Creates a new builder for every view, so each instance gets its own widget tree.
        /// </summary>
        public SQLServerConnectionView(BaseConnectionDataSource dataSource, bool isReadOnly) : this(dataSource, isReadOnly, Client.Helpers.BuilderHelper.CreateBuilder())
        {

        }

        /// <summary>
        /// The private vault page goes in at index 2, like the other database views'; the
        /// advanced settings offer the SQL Server connection string keys.
        /// </summary>
        private SQLServerConnectionView(BaseConnectionDataSource dataSource, bool isReadOnly, Builder builder) : base(builder.GetRawOwnedObject("MainView"))
        {
            // Binds the [Builder.Object] fields and the signal handlers by name; it must run
            // before any widget field is touched.
            builder.Autoconnect(this);

            availableSettings = new[]
            {
                "Encrypt",
                "TrustServerCertificate",
                "Connect Timeout",
                "Application Name",
                "Workstation ID",
                "Pooling",
                "Min Pool Size",
                "Max Pool Size",
                "MultipleActiveResultSets",
                "MultiSubnetFailover",
                "Failover Partner",
                "ApplicationIntent",
                "Packet Size"
            };

            // The base class keeps the source; every later step reads it through
            // ConnectionDataSource or DataSource.
            ConnectionDataSource = dataSource;

            // With no source the view stops here: no private vault page, no translation, no
            // read-only state and no loading, so the widgets keep their Glade values.
            if (ConnectionDataSource == null) return;

            // Created before translation and loading, because LoadDataSource and SetControlStates
            // call into it.
            privateVaultView = new PrivateVaultDataSourceView(dataSource);
            notebook.InsertPage(privateVaultView, new Gtk.Label { Text = "[Private Vault]", Name = "gbPrivateVault" }, 2);

            // Runs after the vault page is inserted and before values are loaded.
            BuilderHelper.Translate(this);

            // Applied after translation, once all pages exist, so the inserted vault page is
            // included in the widget tree it walks.
            if (isReadOnly) BuilderHelper.SetReadOnly(this);

            // Fills every widget and ends with SetControlStates, so the view opens in a consistent
            // state.
            LoadDataSource(ConnectionDataSource);
        }

        public override void Save()
        {
            // Cloned before anything is written, so OfflineCacheDirty receives the settings as
            // they were before this save.
            BaseConnectionDataSource previousDatasource = DataSource.Clone();

            // masterMode false: the password is stored only when it is not always asked and the
            // data source manager allows saving it.
            SaveDataSource(DataSource, false);
            // Written separately because SaveDataSourceObject does not copy the two-factor info,
            // so temporary sources built for server actions never carry it.
            DataSource.TwoFactorInfo = twoFactorInfo;

            DataSource.OfflineCacheDirty(previousDatasource);
        }

        /// <summary>
        /// Copies widget and field values onto a SQL Server source and returns the same object; for
        /// any other type it changes nothing and returns null. Password and the always-ask flag are
        /// left to SaveDataSource.
        /// </summary>
        public override BaseConnectionDataSource SaveDataSourceObject(BaseConnectionDataSource dataSource)
        {
            if (dataSource is SQLServerConnectionDataSource SQLServerConnectiondataSource)
            {
                SQLServerConnectiondataSource.Name = txtName.Text;
                SQLServerConnectiondataSource.Server = txtHost.Text;
                SQLServerConnectiondataSource.Database = txtDatabase.Text;

                SQLServerConnectiondataSource.LoginMode = LoginMode;
                SQLServerConnectiondataSource.User = txtUser.Text;
                SQLServerConnectiondataSource.AutoGoOffline = chkAutoGoOffline.Active;
                SQLServerConnectiondataSource.PingOnlineMethod = PingOnlineMethod;

                SQLServerConnectiondataSource.SessionCachingType = SessionCachingType;
                // Derived from the caching choice: CurrentSessionOnly gives OfflineMode.Undefined,
                // every other choice gives OfflineMode.On; SetControlStates disables the startup
                // prompt box for the same case.
                SQLServerConnectiondataSource.OfflineMode = SessionCachingType == SessionCachingType.CurrentSessionOnly ? OfflineMode.Undefined : OfflineMode.On;
                SQLServerConnectiondataSource.PromptForOfflineMode = chkPromptOfflineOnStartup.Active;
                SQLServerConnectiondataSource.Timeout = sbConnectionTimeout.ValueAsInt;
                SQLServerConnectiondataSource.CommandTimeout = sbCommandTimeout.ValueAsInt;
                SQLServerConnectiondataSource.AutoRefreshInterval = sbAutoRefresh.ValueAsInt;

                SQLServerConnectiondataSource.SqlServerDataSourceType = SqlServerDataSourceType;
                SQLServerConnectiondataSource.AzureInteractiveMode = AzureInteractiveMode;
                SQLServerConnectiondataSource.UserNameEditable = chkAllowChangeUserName.Active;
                SQLServerConnectiondataSource.AllowBetaDatabaseUpgrade = chkAllowBetaUpgrade.Active;
                // The committed custom login values are saved, not whatever is still typed in the
                // popover.
                SQLServerConnectiondataSource.DBLoginUserName = dbLoginUserName;
                SQLServerConnectiondataSource.DBLoginPassword = dbLoginPassword.FromSecureString();
                SQLServerConnectiondataSource.AzureApplicationID = azureApplicationID;
                SQLServerConnectiondataSource.AzureRedirectUri = azureRedirectUri;
                // Semicolons split the entry: "Sales;IT" becomes two departments, and an empty
                // entry stores an empty array instead of one empty name.
                SQLServerConnectiondataSource.Filters.Departments = string.IsNullOrEmpty(txtDepartment.Text) ? ArrayUtils.Empty : txtDepartment.Text.Split(';');
                return SQLServerConnectiondataSource;
            }

            return null;
        }

        public override bool ValidateDataSource()
        {
            // The public override always checks the name as well.
            return ValidateDataSource(false);
        }

        /// <summary>
        /// Checks run in a fixed order and stop at the first failure after one error message;
        /// skipName lets the database test check the connection fields without requiring a name.
        /// </summary>
        public bool ValidateDataSource(bool skipName)
        {
            if (!skipName && string.IsNullOrWhiteSpace(txtName.Text))
            {
                UIManager.ShowErrorMessage(MsgResources.TheNameIsRequired);
                return false;
            }

            if (String.IsNullOrEmpty(txtHost.Text))
            {
                UIManager.ShowErrorMessage(MsgResources.TheHostIsRequired);
                return false;
            }

            if (String.IsNullOrEmpty(txtDatabase.Text))
            {
                UIManager.ShowErrorMessage(MsgResources.TheDatabaseNameIsRequired);
                return false;
            }

            // The raw entry text is compared, before variable expansion; "Master" or "TEMPDB" is
            // rejected just like the lower-case names.
            if (systemDatabases.Any(d => string.Compare(txtDatabase.Text, d, StringComparison.InvariantCultureIgnoreCase) == 0))
            {
                UIManager.ShowErrorMessage(MsgResources.ThisDatabaseIsASystemReservedDatabase);
                return false;
            }

            // Integrated and Credential modes take no user name or password from these fields, so
            // both checks below are skipped for them.
            bool noCredentialsButtonAsk = LoginMode == SqlServerLoginMode.Integrated || LoginMode == SqlServerLoginMode.Credential;

            if (!noCredentialsButtonAsk)
            {
                // An empty user name is accepted only when users may change it at connection time.
                if (string.IsNullOrEmpty(txtUser.Text) && !chkAllowChangeUserName.Active)
                {
                    UIManager.ShowErrorMessage(MsgResources.TheUserNameIsRequired);
                    return false;
                }

                // The password is required unless it is always asked or the mode is Azure
                // interactive, which signs in without one.
                if (!chkAlwaysAskPassword.Active && !noCredentialsButtonAsk && LoginMode != SqlServerLoginMode.AzureActiveDirectoryInteractive)
                {
                    if (string.IsNullOrEmpty(txtPassword.Text))
                    {
                        UIManager.ShowErrorMessage(MsgResources.ThePasswordIsRequired);
                        return false;
                    }
                }
            }

            // Checks the committed fields; values typed into the popover without pressing Done do
            // not count.
            if (LoginMode == SqlServerLoginMode.AzureActiveDirectoryInteractive)
            {
                if (string.IsNullOrEmpty(azureApplicationID) || string.IsNullOrEmpty(azureRedirectUri))
                {
                    UIManager.ShowErrorMessage(MsgResources.ApplicationIdRedirectUriRequiredAzureActiveDirectoryInteractive);
                    return false;
                }
            }

            if (LoginMode == SqlServerLoginMode.CustomLogin)
            {
                // Both the committed custom user name and password must be set; an empty
                // SecureString counts as missing.
                if (string.IsNullOrEmpty(dbLoginUserName) || dbLoginPassword.IsNullOrEmpty())
                {
                    UIManager.ShowErrorMessage(MsgResources.DatabaseLoginUsernameAndPasswordArerequiredWhenUsingCustomLogin);
                    return false;
                }
            }

            // The vault page is validated last; on failure the notebook moves to page index 3 and
            // this view shows no message of its own.
            if (!privateVaultView.ValidateDataSource())
            {
                notebook.Page = 3;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Asks for the Azure database options and creates the database; any response other than OK
        /// returns false with nothing created. An exception from the creation call passes through
        /// to CreateDatabase's catch.
        /// </summary>
        private bool CreateAzureDatabase(SQLServerConnectionDataSource sqlServerConnectionDataSource)
        {
            // Variables in the entry are expanded, the same way CreateDatabase expands them.
            string dbNameParse = VariableManager.ExpandVariables(this.txtDatabase.Text);
            DataSourceAzureDatabaseCreationWindow createAzureDatabaseWindow = new DataSourceAzureDatabaseCreationWindow();

            try
            {
                int response = createAzureDatabaseWindow.Run();

                if (response != (int)ResponseType.Ok)
                {
                    return false;
                }

                // Uses the size, edition and service objective chosen in the dialog and a
                // server-level connection string whose database was cleared by the caller.
                SqlClientUtils.CreateAzureDatabase(dbNameParse, sqlServerConnectionDataSource.SqlServerConnectionString, createAzureDatabaseWindow.MaxSize, createAzureDatabaseWindow.Edition, createAzureDatabaseWindow.ServiceObjective);

                return true;
            }
            finally
            {
                // Destroyed in finally so the dialog goes away on cancel, success or exception.
                createAzureDatabaseWindow.Destroy();
            }
        }

        /// <summary>
        /// Checks the server, asks for a name if needed, collects creation settings, rejects names
        /// with file-name characters or that already exist, creates the database, then runs the
        /// init script and the upgrade. Errors after the name checks are logged and shown instead
        /// of thrown.
        /// </summary>
        private void CreateDatabase()
        {
            // A throwaway source runs the test; an empty result means the server answered.
            string connMasterCheck = new SQLServerConnectionDataSource().TestConnection(GetMasterConnectionString());

            if (!string.IsNullOrEmpty(connMasterCheck))
            {
                UIManager.ShowValidationMessage(MsgResources.UnableToConnectToTheServerCrLfCrLf + connMasterCheck);
                return;
            }

            string dbNameParse = VariableManager.ExpandVariables(this.txtDatabase.Text);

            // An empty name after expansion prompts for one; the answer is written back to the
            // entry and used as given, without expansion.
            if (string.IsNullOrEmpty(dbNameParse))
            {
                NewNameWindow newNameWindow = new NewNameWindow()
                {
                    HeaderTitle = UIResources.lblSQLServer,
                    HeaderImage = ImageResources.RibbonDataSourcesLarge.ToPixbuf(),
                    Label = UIResources.lblDatabaseName + ":"
                };

                try
                {
                    if (newNameWindow.Run() != (int)ResponseType.Ok)
                    {
                        return;
                    }

                    txtDatabase.Text = newNameWindow.NewName;
                    dbNameParse = newNameWindow.NewName;
                }
                finally
                {
                    newNameWindow.Destroy();
                }
            }

            // Filled by the dialog and applied only after the upgrade succeeds.
            CreateDatabaseSettings settings = new CreateDatabaseSettings();
            CreateDatabaseWindow window = new CreateDatabaseWindow(settings);

            // Only Cancel aborts; any other response, closing the dialog for instance, goes on to
            // creation.
            if (window.Run() == (int)ResponseType.Cancel)
            {
                window.Destroy();
                return;
            }
            window.Destroy();

            // Rejects any invalid file-name character, e.g. "crm:prod" or "a/b", after all dialogs
            // have been answered.
            if (!string.IsNullOrEmpty(dbNameParse) && dbNameParse.IndexOfAny(System.IO.Path.GetInvalidFileNameChars()) != -1)
            {
                var invalidChar = "<, >, :, \", /, \\, |, ?, *"; //Path.GetInvalidFileNameChars Return \0 also
                UIManager.ShowValidationMessage(string.Format(MsgResources.DatabaseNameContainsInvalidCharactersX, invalidChar));
                return;
            }

            // Built in master mode so the typed password is used even when the edited source may
            // not save it; Database is cleared so the connection targets the server rather than a
            // database that does not exist yet.
            var connectiondataSource = new SQLServerConnectionDataSource();
            SaveDataSource(connectiondataSource, true);
            connectiondataSource.Database = string.Empty;

            try
            {
                // The existence check runs on the master connection string, which drops failover
                // parameters.
                if (SqlClientUtils.DatabaseExists(dbNameParse, GetMasterConnectionString()))
                {
                    UIManager.ShowValidationMessage(MsgResources.DatabaseAlreadyExists);
                    return;
                }

                if (IsAzure)
                {
                    if (!CreateAzureDatabase(connectiondataSource))
                    {
                        return;
                    }

                    // The wait progress covers only the readiness polling; the Azure creation
                    // dialog has already closed.
                    UIManager.ShowWaitProgress(MsgResources.CreatingDatabase + "...");

                    // Same connection but pointed at the new database, which is what the readiness
                    // check needs.
                    string connectionString = SqlClientUtils.ChangeConnectionStringDatabase(connectiondataSource.SqlServerConnectionString, dbNameParse);

                    // Polls up to 90 times with a 1000 ms pause between tries; if the database
                    // never reports ready, the loop simply ends after about 90 s and the next
                    // steps run anyway, failing into the catch if it is still unavailable.
                    for (int i = 0; i < 90; i++) //Try 1s*90
                    {
                        if (SqlClientUtils.CheckAzureDatabaseReady(dbNameParse, connectionString))
                        {
                            break;
                        }

                        UIManager.Sleep(1000);
                    }

                    UIManager.HideWaitProgress();
                }
                else
                {
                    SqlClientUtils.CreateDatabase(dbNameParse, connectiondataSource.SqlServerConnectionString);
                    UIManager.Sleep(1000); //System database tables could be missing in the newly created test database when switching connection to it (System pages could not be loaded)
                }

                // Writes the entry back into Database, so the init script and upgrade run against
                // the new database rather than the server.
                SaveDataSource(connectiondataSource, true);
                // The init script runs before the upgrade, which expects its objects to exist.
                SqlClientUtils.ExecuteNonQuery(connectiondataSource.Upgrader.DBScriptInit, connectiondataSource.SqlServerConnectionString);
                // Set before Upgrade is called.
                connectiondataSource.SilentUpdate = true;

                // The creation settings and success message follow only a true upgrade result; a
                // false result ends quietly.
                if (connectiondataSource.Upgrader.Upgrade(true))
                {
                    connectiondataSource.ApplyCreateDatabaseSettings(settings, connectiondataSource.SqlServerConnectionString);
                    UIManager.ShowMessage(MsgResources.DatabaseCreationSuccessful);
                }
            }
            catch (Exception ex)
            {
                // Every exception after the name checks ends here, including one thrown by the
                // Azure creation call.
                LogManager.LogError(ex);
                UIManager.ShowValidationMessage(MsgResources.UnableToCreateDatabaseCrLfCrLf + ex.Message);
            }
        }

        /// <summary>
        /// Builds a server-level connection string from the current widgets, used for server tests,
        /// browsing and existence checks.
        /// </summary>
        private string GetMasterConnectionString()
        {
            SQLServerConnectionDataSource connectiondataSource = new SQLServerConnectionDataSource();
            // Master mode keeps the typed password; Database is then cleared so the string targets
            // the server.
            SaveDataSource(connectiondataSource, true);
            connectiondataSource.Database = string.Empty;
            // Set from the entry whatever the always-ask state, so a test can still use what the
            // user typed.
            connectiondataSource.ConnectionPassword = txtPassword.Text.ToSecureString();

            // Custom login replaces the regular user and password with the committed custom login
            // values.
            if (LoginMode == SqlServerLoginMode.CustomLogin)
            {
                connectiondataSource.User = dbLoginUserName;
                connectiondataSource.Password = dbLoginPassword.FromSecureString();
            }

            if (ConnectionDataSource is SQLServerConnectionDataSource SQLServerConnectionDataSource)
            {
                // Advanced parameters are one setting per line; empty lines are dropped.
                string[] allSettings = SQLServerConnectionDataSource.AdvancedParameters.Split(new[] { "\n" }, StringSplitOptions.RemoveEmptyEntries);
                // Lines starting with FAILOVER in any case are removed: "Encrypt=True\nFailover
                // Partner=srv2" becomes "Encrypt=True".
                connectiondataSource.AdvancedParameters = StringUtils.Concat(allSettings.Where(item => !item.ToUpper().StartsWith("FAILOVER")).ToArray(), "\n");
            }

            return connectiondataSource.SqlServerConnectionString;
        }

        /// <summary>
        /// Same as the master string but targets the expanded database and keeps every advanced
        /// parameter, failover lines included.
        /// </summary>
        private string GetTestConnectionString()
        {
            SQLServerConnectionDataSource connectiondataSource = new SQLServerConnectionDataSource();
            SaveDataSource(connectiondataSource, true);
            connectiondataSource.Database = VariableManager.ExpandVariables(txtDatabase.Text);
            connectiondataSource.ConnectionPassword = txtPassword.Text.ToSecureString();

            if (LoginMode == SqlServerLoginMode.CustomLogin)
            {
                connectiondataSource.User = dbLoginUserName;
                connectiondataSource.Password = dbLoginPassword.FromSecureString();
            }

            if (ConnectionDataSource is SQLServerConnectionDataSource SQLServerConnectionDataSource)
            {
                // Copied as is from the edited source, since SaveDataSourceObject does not write
                // AdvancedParameters.
                connectiondataSource.AdvancedParameters = SQLServerConnectionDataSource.AdvancedParameters;
            }

            return connectiondataSource.SqlServerConnectionString;
        }

        /// <summary>
        /// Decides whether the connection-dependent buttons are enabled; a host is always needed,
        /// and the extra needs depend on the login mode.
        /// </summary>
        private bool IsReadyToConnect()
        {
            bool ready = !string.IsNullOrEmpty(txtHost.Text);

            if (!ready)
            {
                return false;
            }

            // Modes with no case here, Integrated and Credential among them, keep ready true, so
            // the host alone is enough.
            switch (LoginMode)
            {
                case SqlServerLoginMode.SQLServerAuthentication:
                case SqlServerLoginMode.ActiveDirectoryPassword:
                    // User "sa" with a typed password gives true, but checking always-ask gives
                    // false, because no stored password would be available to connect with.
                    ready = !string.IsNullOrEmpty(txtUser.Text) && !string.IsNullOrEmpty(txtPassword.Text) && !chkAlwaysAskPassword.Active;
                    break;
                case SqlServerLoginMode.AzureActiveDirectoryInteractive:
                    // Needs the user plus both committed Azure values; no password is involved.
                    ready = !string.IsNullOrEmpty(txtUser.Text) && !string.IsNullOrEmpty(azureApplicationID) && !string.IsNullOrEmpty(azureRedirectUri);
                    break;
                case SqlServerLoginMode.CustomLogin:
                    // Only the committed custom login counts; the regular user fields are ignored.
                    ready = !string.IsNullOrEmpty(dbLoginUserName) && !dbLoginPassword.IsNullOrEmpty();
                    break;
            }

            return ready;
        }

        /// <summary>
        /// Fills widgets from the edited source, or with defaults when it is not a SQL Server
        /// source, then loads the vault page and refreshes control states.
        /// </summary>
        private void LoadDataSource(BaseConnectionDataSource connectionDataSource)
        {
            // Set from the passed source first; SetControlStates at the end replaces all three
            // with the SQL Server or Azure image.
            imgGeneral.Pixbuf = connectionDataSource.ImageLarge.ToPixbuf();
            imgAdvanced.Pixbuf = connectionDataSource.ImageLarge.ToPixbuf();
            imgSettings.Pixbuf = connectionDataSource.ImageLarge.ToPixbuf();

            SQLServerConnectionDataSource dataSource = DataSource;

            if (dataSource != null)
            {
                // Cloned so the two-factor dialog edits a copy until Save.
                twoFactorInfo = dataSource.TwoFactorInfo.Clone();

                SetTwoFactorButtonLabel();


                txtName.Text = dataSource.Name;
                txtHost.Text = dataSource.Server;
                txtDatabase.Text = dataSource.Database;
                txtUser.Text = dataSource.User;
                chkAlwaysAskPassword.Active = dataSource.AlwaysAskForPassword;
                txtPassword.Text = dataSource.Password;

                dbLoginUserName = dataSource.DBLoginUserName;
                // Kept as a SecureString in the field; turned back to text only for the popover
                // entry below.
                dbLoginPassword = dataSource.DBLoginPassword.ToSecureString();
                txtCustomUsername.Text = dbLoginUserName ?? string.Empty;
                // The popover entries start with the committed values, so opening them shows what
                // is saved.
                txtCustomPassword.Text = dbLoginPassword.FromSecureString();

                azureApplicationID = dataSource.AzureApplicationID;
                azureRedirectUri = dataSource.AzureRedirectUri;
                // The button label reflects the committed Azure values loaded above.
                SetAzureAppSettingsText();

                EnumHelper.PopulateLocalized(cbPingMethod, (value) => value == dataSource.PingOnlineMethod, rejectPings);
                chkPromptOfflineOnStartup.Active = dataSource.PromptForOfflineMode;
                sbConnectionTimeout.Value = dataSource.Timeout;
                sbCommandTimeout.Value = dataSource.CommandTimeout;
                sbAutoRefresh.Value = dataSource.AutoRefreshInterval;
                EnumHelper.PopulateLocalized<SessionCachingType>(cbCachingMode, (value) => value == dataSource.SessionCachingType, null);
                // Selects the row whose integer value is 1 when the source is Azure and 0
                // otherwise; the Azure enum value is left out of the list.
                EnumHelper.PopulateLocalized<SqlServerDataSourceType>(cbSqlServerDataSourceType, (value) => (int)value == (dataSource.SqlAzure ? 1 : 0), (SqlServerDataSourceType.Azure));

                // Auto and Browser are left out of the interactive mode choices.
                EnumHelper.PopulateLocalized(cbAzureInteractiveMode, (value) => value == dataSource.AzureInteractiveMode, AzureInteractiveMode.Auto, AzureInteractiveMode.Browser);

                //Need to clear first
                if (dataSource.SqlAzure)
                {
                    (cbLoginMode.Model as ListStore)?.Clear();
                    // For Azure sources, Integrated is left out of the login modes.
                    EnumHelper.PopulateLocalized<SqlServerLoginMode>(cbLoginMode, (value) => value == dataSource.LoginMode, SqlServerLoginMode.Integrated);
                }
                else
                {
                    (cbLoginMode.Model as ListStore)?.Clear();
                    EnumHelper.PopulateLocalized(cbLoginMode, (value) => value == dataSource.LoginMode, rejectedLoginModes);
                }

                chkAllowChangeUserName.Active = dataSource.UserNameEditable;
                chkAutoGoOffline.Active = dataSource.AutoGoOffline;
                // Cleared first, so a source with no departments shows an empty entry.
                txtDepartment.Text = null;

                if (!ArrayUtils.IsNullOrEmpty(dataSource.Filters.Departments))
                {
                    // Joins the department list back into one semicolon-separated string, matching
                    // the split in SaveDataSourceObject.
                    txtDepartment.Text = dataSource.Filters.Departments.Aggregate((p, n) => p + ";" + n, string.Empty);
                }

                chkAllowBetaUpgrade.Active = dataSource.AllowBetaDatabaseUpgrade;

            }
            else
            {
                txtName.Text = string.Empty;
                txtHost.Text = string.Empty;
                txtDatabase.Text = string.Empty;
                txtPassword.Text = string.Empty;
                txtUser.Text = string.Empty;
                // A new source starts with always-ask following the policy setting.
                chkAlwaysAskPassword.Active = PolicyManager.AllowRDPLocalPasswordPolicy;
                EnumHelper.PopulateLocalized(cbPingMethod, (value) => value == PingOnlineMethod.None, rejectPings);
                chkPromptOfflineOnStartup.Active = false;

                // New source defaults: connection timeout 30, command timeout 60, auto refresh 0.
                sbConnectionTimeout.Value = 30;
                sbCommandTimeout.Value = 60;
                sbAutoRefresh.Value = 0;

                EnumHelper.PopulateLocalized<SqlServerDataSourceType>(cbSqlServerDataSourceType, (value) => value == SqlServerDataSourceType.SqlServer, SqlServerDataSourceType.Azure);
                EnumHelper.PopulateLocalized(cbAzureInteractiveMode, (value) => value == AzureInteractiveMode.Default, AzureInteractiveMode.Auto, AzureInteractiveMode.Browser);
                // New sources select AllServerSessions, not the AllSessions getter fallback.
                EnumHelper.PopulateLocalized<SessionCachingType>(cbCachingMode, (value) => value == SessionCachingType.AllServerSessions, null);
                EnumHelper.PopulateLocalized(cbLoginMode, (value) => value == SqlServerLoginMode.SQLServerAuthentication, rejectedLoginModes);
                chkAllowChangeUserName.Active = false;
                chkAutoGoOffline.Active = false;
                chkAllowBetaUpgrade.Active = false;
            }

            // Receives null when the edited source is not a SQL Server source.
            privateVaultView.LoadDataSource(dataSource);

            SetControlStates();
        }

        /// <summary>
        /// Writes view values onto the given source and applies the password rule. masterMode true
        /// is used for temporary sources built for server actions: they keep the typed password
        /// even when saving passwords is not allowed for the edited source.
        /// </summary>
        private void SaveDataSource(SQLServerConnectionDataSource dataSource, bool masterMode)
        {
            // Null returns only for a null argument, since the parameter type already matches;
            // then nothing is written.
            dataSource = (SQLServerConnectionDataSource)SaveDataSourceObject(dataSource);

            if (dataSource == null)
            {
                return;
            }

            // Example: always-ask unchecked and saving not allowed gives a blank password and
            // always-ask in Save, but the typed password in master mode.
            if (!chkAlwaysAskPassword.Active && (DataSourceManager.CanSaveDataSourcePassword(ConnectionDataSource) || masterMode))
            {
                dataSource.Password = txtPassword.Text;
                dataSource.AlwaysAskForPassword = false;
            }
            else
            {
                dataSource.Password = string.Empty;
                dataSource.AlwaysAskForPassword = true;
            }

            // The vault page writes its settings onto the same object, so temporary sources carry
            // them too.
            privateVaultView.SaveDataSource(dataSource);
        }

        /// <summary>
        /// Shows "configured" only when both committed Azure values are non-empty.
        /// </summary>
        private void SetAzureAppSettingsText()
        {
            butAzureAppSettings.Label = !string.IsNullOrEmpty(azureApplicationID) && !string.IsNullOrEmpty(azureRedirectUri)
                ? UIResources.lblConfigured
                : UIResources.lblNone;
        }

        /// <summary>
        /// Recomputes every visibility and sensitivity rule from the current widget values and
        /// committed fields; runs after load, on each change and after either popover closes.
        /// </summary>
        private void SetControlStates()
        {
            SQLServerConnectionDataSource dataSource = ConnectionDataSource as SQLServerConnectionDataSource;

            if (IsAzure)
            {
                imgGeneral.Pixbuf = ImageResources.DataSourceAzureLarge.ToPixbuf();
                imgAdvanced.Pixbuf = ImageResources.DataSourceAzureLarge.ToPixbuf();
                imgSettings.Pixbuf = ImageResources.DataSourceAzureLarge.ToPixbuf();
            }
            else
            {
                imgGeneral.Pixbuf = ImageResources.DataSourceSQLServerLarge.ToPixbuf();
                imgAdvanced.Pixbuf = ImageResources.DataSourceSQLServerLarge.ToPixbuf();
                imgSettings.Pixbuf = ImageResources.DataSourceSQLServerLarge.ToPixbuf();
            }

            // Two-factor controls are shown only for the enterprise edition.
            butTwoFactor.Visible = RegistrationManager.IsEnterpriseEdition;
            lblTwoFactor.Visible = RegistrationManager.IsEnterpriseEdition;

            // Shown only for CustomLogin.
            butSettings.Visible = LoginMode == SqlServerLoginMode.CustomLogin;

            // Integrated and Credential hide the user controls, matching the validation rule that
            // asks them for no credentials.
            var userCredentialVisible = LoginMode != SqlServerLoginMode.Integrated && LoginMode != SqlServerLoginMode.Credential;

            // upgradeDatabaseMode locks name, type, host and database so they cannot change.
            txtName.Sensitive = !upgradeDatabaseMode;
            cbSqlServerDataSourceType.Sensitive = !upgradeDatabaseMode;
            txtHost.Sensitive = !upgradeDatabaseMode;

            lblUserName.Visible = userCredentialVisible;
            txtUser.Visible = userCredentialVisible;

            chkAllowChangeUserName.Visible = userCredentialVisible;
            // Allowing the user name to change is enabled only when the password is asked at
            // connect time or the mode is Azure interactive.
            chkAllowChangeUserName.Sensitive = chkAlwaysAskPassword.Active || LoginMode == SqlServerLoginMode.AzureActiveDirectoryInteractive;

            // Azure interactive shows a user name but no password controls.
            var canAskForPasswordOnly = userCredentialVisible && LoginMode != SqlServerLoginMode.AzureActiveDirectoryInteractive;

            lblPassword.Visible = canAskForPasswordOnly;
            txtPassword.Visible = canAskForPasswordOnly;
            // The password can be typed only if it is not always asked and saving it is allowed.
            txtPassword.Sensitive = !chkAlwaysAskPassword.Active && DataSourceManager.CanSaveDataSourcePassword(ConnectionDataSource);
            lblPassword.Sensitive = !chkAlwaysAskPassword.Active && DataSourceManager.CanSaveDataSourcePassword(ConnectionDataSource);

            chkAlwaysAskPassword.Visible = canAskForPasswordOnly;
            // Unchecking always-ask is blocked when passwords cannot be saved.
            chkAlwaysAskPassword.Sensitive = DataSourceManager.CanSaveDataSourcePassword(ConnectionDataSource);

            lblAzureAppSettings.Visible = LoginMode == SqlServerLoginMode.AzureActiveDirectoryInteractive;
            butAzureAppSettings.Visible = LoginMode == SqlServerLoginMode.AzureActiveDirectoryInteractive;
            cbAzureInteractiveMode.Visible = LoginMode == SqlServerLoginMode.AzureActiveDirectoryInteractive;

            // Disabled for CurrentSessionOnly, the caching choice that SaveDataSourceObject maps
            // to OfflineMode.Undefined.
            chkPromptOfflineOnStartup.Sensitive = SessionCachingType != SessionCachingType.CurrentSessionOnly;

            bool readyToConnect = IsReadyToConnect();

            // Database browsing is offered only for plain SQL Server, not Azure.
            butBrowseDatabase.Visible = SqlServerDataSourceType == SqlServerDataSourceType.SqlServer;
            txtDatabase.Sensitive = !upgradeDatabaseMode;
            butBrowseDatabase.Sensitive = !upgradeDatabaseMode && !string.IsNullOrEmpty(txtHost.Text) && readyToConnect;

            var azure = IsAzure;
            // Server test buttons appear only for an existing SQL Server source that is not Azure,
            // since OnTestServer calls through DataSource.
            butTestHost.Visible = dataSource != null && !azure;
            butTestHost2.Visible = dataSource != null && !azure;
            butTestHost.Sensitive = readyToConnect && dataSource != null && !azure;
            butTestHost2.Sensitive = readyToConnect && dataSource != null && !azure;
            // Also needs a SQL Server source, because OnEmailSchema uses this view's connection
            // settings.
            butEmailSchema.Sensitive = readyToConnect && dataSource != null; 

            butCreateDatabase.Sensitive = readyToConnect;
            // Update and test need a database name as well as a ready connection; creation can
            // prompt for the name.
            butUpdateDatabase.Sensitive = readyToConnect && !string.IsNullOrEmpty(txtDatabase.Text);
            butTestDatabase.Sensitive = readyToConnect && !string.IsNullOrEmpty(txtDatabase.Text);
            butManageCache.Visible = OfflineManager.IsManageCacheSupported;

            privateVaultView.SetControlStates();


            butViewUpgradeScript.Visible = SystemService.IsDevelopmentComputer;
            // Done is enabled only when both popover entries are non-empty, and it refreshes
            // whenever this method runs.
            butAzureAppDone.Sensitive = !string.IsNullOrEmpty(txtApplicationId.Text) && !string.IsNullOrEmpty(txtRedirectUri.Text);
        }

        /// <summary>
        /// Picks a localized label by authentication type; any type not listed falls to the default
        /// "none" label.
        /// </summary>
        private void SetTwoFactorButtonLabel()
        {
            switch (twoFactorInfo.AuthenticationType)
            {
                case (TwoFactorAuthenticationType.GoogleAuth):
                    butTwoFactor.Label = LocalizationManager.Source.GetTranslationWithNull("LastPassTwoFactorAuthenticationType_GoogleAuthenticator", LocalizationManager.UICulture);
                    break;

                case (TwoFactorAuthenticationType.Yubikey):
                    butTwoFactor.Label = LocalizationManager.Source.GetTranslationWithNull("LastPassTwoFactorAuthenticationType_Yubikey", LocalizationManager.UICulture);
                    break;

                case (TwoFactorAuthenticationType.OneTouchApprove):
                    butTwoFactor.Label = LocalizationManager.Source.GetTranslationWithNull("LastPassTwoFactorAuthenticationType_Duo", LocalizationManager.UICulture);
                    break;

                default:
                    butTwoFactor.Label = LocalizationManager.Source.GetTranslationWithNull("LastPassTwoFactorAuthenticationType_None", LocalizationManager.UICulture);
                    break;
            }
        }

        /// <summary>
        /// Runs the source's own validation under a wait indicator. False means the validation
        /// failed or threw; the exception is logged and shown. silent hides the success message,
        /// and showUpgrade is passed to the source.
        /// </summary>
        private bool ValidateDatabase(DatabaseConnectionDataSource datasource, string databaseOrSchema, bool silent = false, bool showUpgrade = false)
        {
            UIManager.ShowWaitProgress(string.Format(MsgResources.ValidatingX, databaseOrSchema));

            try
            {
                // Gets no first argument and this view's window as owner.
                bool State = datasource.ValidateDatabase(null, this.Window.ToIWindow(), showUpgrade);

                if (!State)
                {
                    return false;
                }

                if (!silent)
                {
                    UIManager.ShowMessage(string.Format(MsgResources.XPassedBasicValidation, databaseOrSchema));
                }

                return true;
            }
            catch (Exception ex)
            {
                LogManager.LogError(ex);
                UIManager.ShowValidationMessage(string.Format(MsgResources.UnableToUpdateXCrLfCrLf, databaseOrSchema) + ex.Message);
                return false;
            }
            finally
            {
                // Hidden in finally, so every return and the exception path close the indicator.
                UIManager.HideWaitProgress();
            }
        }

        #region Actions
        /// <summary>
        /// Edits the advanced parameters of the edited source itself, not a copy: OK changes the
        /// source at once, before Save, and Cancel leaves it as it was.
        /// </summary>
        private void OnAdvancedSettings(object sender, EventArgs args)
        {
            // Does nothing when the edited source is not a SQL Server source.
            if (!(ConnectionDataSource is SQLServerConnectionDataSource dataSource))
            {
                return;
            }

            DatabaseAdvancedSettingsWindow advancedSettingsWindow = new DatabaseAdvancedSettingsWindow(availableSettings)
            {
                AdvancedSettings = dataSource.AdvancedParameters
            };

            if (advancedSettingsWindow.Run() == (int)ResponseType.Ok)
            {
                dataSource.AdvancedParameters = advancedSettingsWindow.AdvancedSettings;
            }

            advancedSettingsWindow.Destroy();
        }

        private void OnAzureAppSettings(object sender, EventArgs args)
        {
            popAzureAppSettings.Show();
        }

        /// <summary>
        /// Shared by Done and the cancel button; the sender decides whether the entries are
        /// committed or reverted.
        /// </summary>
        private void OnAzureAppClose(object sender, EventArgs args)
        {
            popAzureAppSettings.Hide();

            if (sender == butAzureAppDone)
            {
                azureApplicationID = txtApplicationId.Text;
                azureRedirectUri = txtRedirectUri.Text;
            }
            else
            {
                // Cancelling puts the committed values back into the entries, so reopening the
                // popover shows what is saved.
                txtApplicationId.Text = azureApplicationID ?? string.Empty;
                txtRedirectUri.Text = azureRedirectUri ?? string.Empty;
            }

            SetAzureAppSettingsText();
            // Refreshed because readiness and the test buttons depend on the committed Azure
            // values.
            SetControlStates();
        }

        private void OnAzureAppSettingsHelp(object sender, EventArgs args)
        {
            // Opens the help page through the tracking manager, tagged with its help campaign.
            TrackingManager.OpenUrl("https://api.vendor.example/redirection/8aeef957-e3ec-47fc-8c3a-fa305865cb7a", TrackingManager.CampaignHelp);
        }

        /// <summary>
        /// Tests the server, lists its databases and writes the chosen name into the database
        /// entry; any failure or cancel leaves the entry unchanged.
        /// </summary>
        private void OnBrowseDatabase(object sender, EventArgs args)
        {
            string connMaster = GetMasterConnectionString();

            string connMasterCheck = new SQLServerConnectionDataSource().TestConnection(connMaster);

            // A non-empty result is the error text from the connection test.
            if (!string.IsNullOrEmpty(connMasterCheck))
            {
                UIManager.ShowValidationMessage(MsgResources.UnableToConnectToTheServerCrLfCrLf + connMasterCheck);
                return;
            }

            // A null table ends the action without a message.
            DataTable databasesTable = SQLServerConnectionDataSource.GetDatabases(connMaster);

            if (databasesTable == null)
            {
                return;
            }

            // Shows one column bound to the database_name field of the returned table.
            ColumnBinding[] columnsBinding =
            {
                new ColumnBinding {
                    Name = "colDatabaseName",
                    HeaderText = UIResources.gbDatabaseName,
                    DataPropertyName = "database_name",
                    Width = 250
                }
            };

            Client.Windows.Select.SelectFromListWindow listZone = new Client.Windows.Select.SelectFromListWindow(databasesTable, columnsBinding);

            // Each exit destroys the list window before returning.
            if (listZone.Run() == (int)ResponseType.Cancel)
            {
                listZone.Destroy();
                return;
            }

            // Null when the window closed without a selected row.
            DataRow databaseRow = listZone.Database;

            if (databaseRow == null)
            {
                listZone.Destroy();
                return;
            }

            txtDatabase.Text = (string)databaseRow["database_name"];
            listZone.Destroy();
        }

        private void OnChanged(object sender, EventArgs args)
        {
            // Shared change handler; every state rule is recomputed from the current values.
            SetControlStates();
        }

        private void OnCreateDatabase(object sender, EventArgs args)
        {
            CreateDatabase();
        }

        private void OnCustomLogin(object sender, EventArgs args)
        {
            popCustomLogin.Show();
        }

        private void OnCustomLoginClose(object sender, EventArgs args)
        {
            // Hidden first; the sender then decides whether the entries are committed or reverted.
            popCustomLogin.Hide();

            if (sender == butCustomLoginConnect)
            {
                dbLoginUserName = txtCustomUsername.Text;
                // Committed only from the connect button; readiness and validation read these
                // fields.
                dbLoginPassword = txtCustomPassword.Text.ToSecureString();
            }
            else
            {
                txtCustomUsername.Text = dbLoginUserName ?? string.Empty;
                // Cancelling restores the committed values, with an empty string when none are
                // set.
                txtCustomPassword.Text = dbLoginPassword.FromSecureString() ?? string.Empty;
            }

            // Refreshed because readiness for CustomLogin depends on the committed values.
            SetControlStates();
        }

        private void OnEmailSchema(object sender, EventArgs args)
        {
            Exception ex;

            // The wait cursor covers only the connection test; returning inside the using still
            // restores it.
            using (new WaitCursor())
            {
                ex = SQLServerConnectionDataSource.TestDatabaseConnection(GetTestConnectionString());

                // A user-cancelled connection ends the action silently.
                if (ErrorManager.IsException<UserCancelConnectionException>(ex))
                {
                    return;
                }
            }

            // Any other exception stops the action with the connection error.
            if (ex != null)
            {
                UIService.ShowValidationMessage(MsgResources.UnableToConnectToTheDatabaseCrLfCrLf + ex.Message);
                return;
            }
            
            // The schema is sent from a throwaway source in master mode, so the typed password is
            // used.
            var connectiondataSource = new SQLServerConnectionDataSource();
            SaveDataSource(connectiondataSource, true);
            connectiondataSource.SendSchemaToSupport();
        }

        private void OnManageCache(object sender, EventArgs args)
        {
            // Checks the cache of the edited source, not a temporary copy.
            ActionService.DiagnoseOfflineCache(ConnectionDataSource);
        }

        private void OnTestDataBase(object sender, EventArgs args)
        {
            // skipName true: the connection fields are checked without requiring a name.
            if (!ValidateDataSource(true))
            {
                return;
            }

            // Uses the expanded database and every advanced parameter; null means success.
            Exception ex = SQLServerConnectionDataSource.TestDatabaseConnection(GetTestConnectionString());

            if (ex == null)
            {
                UIManager.ShowMessage(MsgResources.ConnectionToTheDatabaseSuccessful);
                return;
            }

            // A user-cancelled connection shows no error.
            if (ErrorManager.IsException<UserCancelConnectionException>(ex))
            {
                return;
            }

            UIManager.ShowErrorMessage(MsgResources.UnableToConnectToTheDatabaseCrLfCrLf + ex.Message);
        }

        private void OnTestServer(object sender, EventArgs args)
        {
            // The edited source runs the test with the master string; an empty result means
            // success. The buttons that raise this are hidden when the source is not a SQL Server
            // source.
            string connAdmin = DataSource.TestConnection(GetMasterConnectionString());

            if (string.IsNullOrEmpty(connAdmin))
            {
                UIManager.ShowMessage(MsgResources.ConnectionSuccessful);
                return;
            }

            UIManager.ShowErrorMessage(MsgResources.UnableToConnectToTheServerCrLfCrLf + connAdmin);
        }

        /// <summary>
        /// The dialog's info replaces the current one only when it was applied or closed with
        /// Close, so cancelling it keeps the earlier value.
        /// </summary>
        private void OnTwoFactor(object sender, EventArgs args)
        {
            // The dialog receives the working copy, not the source's stored info.
            TwoFactorConfigurationWindow window = new TwoFactorConfigurationWindow(ConnectionDataSource, twoFactorInfo);

            var response = (ResponseType)window.Run();
            if (response == ResponseType.Apply || response == ResponseType.Close)
                twoFactorInfo = window.Info;
            // Destroyed whatever the response.
            window.Destroy();

            // Label refreshed even after cancel, showing the working copy.
            SetTwoFactorButtonLabel();
        }

        /// <summary>
        /// Checks the server and that the database exists, then upgrades it when required. Ctrl
        /// held at the click or a database version below 500 skips the pre-upgrade validation;
        /// errors are logged and shown.
        /// </summary>
        private void OnUpdateDatabase(object sender, EventArgs args)
        {
            // Read before any dialog, so the key state at the click decides.
            var control = UIService.ControlPressed;

            var connectiondataSource = new SQLServerConnectionDataSource();

            // The edited source tests the master connection string; a non-empty result is the
            // error text.
            string connMasterCheck = DataSource.TestConnection(GetMasterConnectionString());

            if (!string.IsNullOrEmpty(connMasterCheck))
            {
                UIManager.ShowValidationMessage(MsgResources.UnableToConnectToTheServerCrLfCrLf + connMasterCheck);
                return;
            }

            try
            {
                // Master mode keeps the typed password; Database is cleared so the existence check
                // connects at server level.
                SaveDataSource(connectiondataSource, true);
                connectiondataSource.Database = string.Empty;

                // Checks the expanded name, e.g. an entry whose variables expand to "crm_dev".
                if (!SqlClientUtils.DatabaseExists(VariableManager.ExpandVariables(txtDatabase.Text), connectiondataSource.SqlServerConnectionString))
                {
                    UIManager.ShowErrorMessage(MsgResources.TheDatabaseDoesNotExist);
                    return;
                }

                // Now pointed at the real database so the upgrader inspects it.
                connectiondataSource.Database = VariableManager.ExpandVariables(txtDatabase.Text);

                // A database that needs no upgrade ends the action with no message.
                if (!connectiondataSource.Upgrader.IsUpgradeRequired)
                {
                    return;
                }

                // The init script runs before validation and the upgrade.
                SqlClientUtils.ExecuteNonQuery(connectiondataSource.Upgrader.DBScriptInit, connectiondataSource.SqlServerConnectionString);
                connectiondataSource.SilentUpdate = true;

                // Version 480 skips validation; version 600 without Ctrl runs a silent validation
                // that may show the upgrade, and a failure stops here.
                if (!(control || connectiondataSource.Upgrader.DatabaseVersion < 500) && !ValidateDatabase(connectiondataSource, UIResources.lblDatabase.ToLower(), true, true))
                {
                    return;
                }

                // The success message is shown only for a true upgrade result.
                if (connectiondataSource.Upgrader.Upgrade(true))
                {
                    UIManager.ShowMessage(string.Format(MsgResources.XUpdateSuccessful, UIResources.lblDatabase));
                }
            }
            catch (Exception ex)
            {
                LogManager.LogError(ex);
                UIService.ShowValidationMessage(MsgResources.UnableToUpdateDatabaseCrLfCrLf + ex.Message);
            }
        }

        /// <summary>
        /// Tests the connection with the current widget values, then runs a full validation that
        /// reports success; the database name is used as typed, without expansion.
        /// </summary>
        private void OnValidateDatabase(object sender, EventArgs args)
        {
            SQLServerConnectionDataSource connectiondataSource = new SQLServerConnectionDataSource();
            // Master mode keeps the typed password but leaves the entry's database in place.
            SaveDataSource(connectiondataSource, true);

            string connecTest = DataSource.TestConnection(connectiondataSource.SqlServerConnectionString); //ajout du test de connection pour ne pas avoir une erreure custom

            if (!string.IsNullOrEmpty(connecTest))
            {
                UIManager.ShowValidationMessage(MsgResources.UnableToConnectToTheDatabaseCrLfCrLf + connecTest);
                return;
            }

            // Not silent, so success is reported; showUpgrade is false.
            ValidateDatabase(connectiondataSource, UIResources.lblDatabase.ToLower(), false, false);
        }

        /// <summary>
        /// Shows the full upgrade script for a throwaway source built from the widgets; the button
        /// is visible only on development computers.
        /// </summary>
        private void OnViewScript(object sender, EventArgs args)
        {
            var connectiondataSource = new SQLServerConnectionDataSource();
            // masterMode false, so the password follows the normal saving rule.
            SaveDataSource(connectiondataSource, false);

            UIManager.ShowLogFile(connectiondataSource.Upgrader.DBScriptFullUpgrade, string.Empty, false, false);
        }
        #endregion
    }
}
