/*
 * Edits a MySQL connection data source in a GTK form loaded from a builder layout. The constructor
 * wires the widgets, inserts a private-vault tab and fills the controls through LoadDataSource.
 * SaveDataSourceObject copies the controls back into a MySQLConnectionDataSource, and
 * SaveDataSource adds password handling and the private-vault settings. Most actions (testing,
 * creating, updating, validating, emailing) fill a fresh scratch MySQLConnectionDataSource through
 * SaveDataSource, so they use the values on screen and leave the stored source untouched.
 * SetControlStates recomputes which controls are enabled or visible, and the toggle and text
 * handlers rerun it. The twoFactorInfo and advancedParameters fields hold edits made in
 * sub-dialogs until they are copied out on save.
 */
using Client.Helpers;
using Client.Views.Login;
using System;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using Client.Windows;
using Client.Windows.Select;
using Client.Windows.TwoFactorAuthentication;
using Core.Graphics;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;
using Daldevel.Utils;
using Gtk;

namespace Client.Views.DataSources
{
    using static Daldevel.RemoteDesktopManager.Kernel.Kernel;
    /// <summary>
    /// Editor view for MySQL connection data sources, built on BaseDataSourceView; the stored
    /// source is ConnectionDataSource, and DataSource is that same object cast to
    /// MySQLConnectionDataSource.
    /// </summary>
    public class MySQLConnectionView : BaseDataSourceView
    {
        /// <summary>
        /// Model column from which the SessionCachingType and PingOnlineMethod properties read the
        /// selected enum value; both combo boxes must keep the value in this column.
        /// </summary>
        private const int COMBOBOX_COLUMN_VALUE = 1;

#pragma warning disable 649
        /// <summary>
        /// Builder.Object fields are assigned by builder.Autoconnect in the private constructor, so
        /// they are null until that call has run.
        /// </summary>
        [Builder.Object] private readonly Gtk.Image imgGeneral;
        [Builder.Object] private readonly Gtk.Image imgAdvanced;
        [Builder.Object] private readonly Gtk.Label lblUserName;
        [Builder.Object] private readonly Gtk.Label lblPassword;
        [Builder.Object] private readonly Gtk.Label lblTwoFactor;
        [Builder.Object] private readonly Gtk.Button butTwoFactor;
        [Builder.Object] private readonly Gtk.Button butCustomLogin;
        [Builder.Object] private readonly Gtk.Button btnCreateDatabase;
        [Builder.Object] private readonly Gtk.Button btnUpdateDatabase;
        [Builder.Object] private readonly Gtk.Button butBrowseDatabase;
        [Builder.Object] private readonly Gtk.Button butTestServer;
        [Builder.Object] private readonly Gtk.Button butTestServer2;
        [Builder.Object] private readonly Gtk.Button butTestDatabase;
        [Builder.Object] private readonly Gtk.Button butTestDatabase2;
        [Builder.Object] private readonly Gtk.Button butUpgradeScript;
        [Builder.Object] private readonly Gtk.Button butManageCache;
        [Builder.Object] private readonly Gtk.CheckButton chkAllowChangeUserName;
        [Builder.Object] private readonly Gtk.CheckButton chkAlwaysAskPassword;
        [Builder.Object] private readonly Gtk.CheckButton chkAutoGoOffline;
        [Builder.Object] private readonly Gtk.CheckButton chkPromptOfflineOnStartup;
        [Builder.Object] private readonly Gtk.CheckButton chkIntegratedSecurity;
        [Builder.Object] private readonly Gtk.ComboBox cbIsAzure;
        [Builder.Object] private readonly Gtk.ComboBox cbLogin;
        [Builder.Object] private readonly Gtk.ComboBox cbPingMethod;
        [Builder.Object] private readonly Gtk.ComboBox cbCachingMode;
        [Builder.Object] private readonly Gtk.Entry txtName;
        [Builder.Object] private readonly Gtk.Entry txtHost;
        [Builder.Object] private readonly Gtk.Entry txtUsername;
        [Builder.Object] private readonly Gtk.Entry txtPassword;
        [Builder.Object] private readonly Gtk.Entry txtDatabase;
        [Builder.Object] private readonly Gtk.Notebook notebook;
        [Builder.Object] private readonly Gtk.SpinButton sbAutoRefresh;
        [Builder.Object] private readonly Gtk.SpinButton sbCommandTimeout;
        [Builder.Object] private readonly Gtk.SpinButton sbConnectionTimeout;
        [Builder.Object] private readonly Gtk.SpinButton sbPort;
#pragma warning restore 649

        /// <summary>
        /// Setting names offered by DatabaseAdvancedSettingsWindow; the chosen values come back as
        /// text in advancedParameters, which SetControlStates splits into lines on "\n".
        /// </summary>
        private readonly string[] availableSettings =
        {
            "Encrypt",
            "SslMode",
            "CertificateFile",
            "CertificatePassword",
            "Certificate Store Location",
            "Certificate Thumbprint",
            "AllowBatch",
            "AllowUserVariables",
            "AllowZeroDateTime",
            "ConvertZeroDateTime",
            "AutoEnlist",
            "CheckParameters",
            "UseProcedureBodies",
            "TableCache",
            "DefaultTableCacheAge",
            "UseAffectedRows",
            "UseCompression",
            "UseUsageAdvisor",
            "UsePerformanceMonitor",
            "Pooling",
            "MinimumPoolSize",
            "MaximumPoolSize",
            "ConnectionReset",
            "ConnectionLifeTime",
            "CacheServerProperties",
            "Keepalive",
            "ProcedureCacheSize",
            "Default Command Timeout",
            "Ignore Prepare",
            "Protocol",
            "PipeName",
            "Shared Memory Name",
            "CharSet"
        };

        /// <summary>
        /// Starts as MYSQL_Database and is overwritten by LoadDataSource with the loaded source's
        /// type; it decides whether integrated security can be shown or kept on.
        /// </summary>
        private DataSourceType dataSourceType = DataSourceType.MYSQL_Database;

        /// <summary>
        /// Handles access to the general tab controls
        /// </summary>
        private MySQLConnectionView(BaseConnectionDataSource dataSource, bool isReadOnly, Builder builder) : base(
            builder.GetRawOwnedObject("MainView"))
        {
            // Must come first, because every later step reads builder-bound widgets.
            builder.Autoconnect(this);

            ConnectionDataSource = dataSource;

            // With a null data source the view stays unloaded: no private-vault tab is created,
            // nothing is translated and no control is filled, so privateVaultView stays null.
            if (ConnectionDataSource == null) return;

            privateVaultView = new PrivateVaultDataSourceView(dataSource);
            // The vault tab goes in at page index 2, which is the page ValidateDataSource selects
            // when vault validation fails.
            notebook.InsertPage(privateVaultView, new Gtk.Label { Text = "[Private Vault]", Name = "gbPrivateVault" }, 2);

            BuilderHelper.Translate(this);

            // Read-only mode is applied after translation and before the values are loaded.
            if (isReadOnly) BuilderHelper.SetReadOnly(this);

            // LoadDataSource ends with SetControlStates, so the enabled states match the loaded
            // values as soon as construction finishes.
            LoadDataSource(ConnectionDataSource);
        }

        /// <summary>
        /// Reports the type copied from the loaded source, not a fixed MySQL value.
        /// </summary>
        public override DataSourceType DataSourceType => dataSourceType;

        private SessionCachingType SessionCachingType
        {
            get
            {
                // Falls back to Default when no row is active, so an empty or unset combo box
                // never throws here.
                if (cbCachingMode.GetActiveIter(out var iter))
                {
                    return (SessionCachingType)cbCachingMode.Model.GetValue(iter, COMBOBOX_COLUMN_VALUE);
                }

                return SessionCachingType.Default;
            }
        }
        
        private PingOnlineMethod PingOnlineMethod
        {
            get
            {
                // With no active row the result is Ping, which is also the value preselected for a
                // new source.
                if (cbPingMethod.GetActiveIter(out var iter))
                {
                    return (PingOnlineMethod)cbPingMethod.Model.GetValue(iter, COMBOBOX_COLUMN_VALUE);
                }

                return PingOnlineMethod.Ping;
            }
        }

        #region Properties

        /// <summary>
        /// Null whenever ConnectionDataSource is not a MySQLConnectionDataSource; LoadDataSource
        /// uses this to choose between loading values and applying defaults.
        /// </summary>
        private MySQLConnectionDataSource DataSource => ConnectionDataSource as MySQLConnectionDataSource;

        #endregion

        #region Members

        /// <summary>
        /// Manages two factor authentication handling
        /// </summary>
        private TwoFactorInfo twoFactorInfo;

        /// <summary>
        /// Manages database connection advanced settings
        /// </summary>
        private string advancedParameters;

        #endregion

        #region Constructors

        /// <summary>
        /// Public entry point: creates the builder from the view's layout resource and hands it to
        /// the private constructor.
        /// </summary>
        public MySQLConnectionView(BaseConnectionDataSource dataSource, bool isReadOnly) :
            this(dataSource, isReadOnly, BuilderHelper.CreateBuilder("/opt/daldevel/daldevel/Linux/RemoteDesktopManager/Core/Client/Views/DataSources/MySQLConnectionView.cs"))
        {
        }

        #endregion Constructors

        #region Object

        /// <summary>
        /// Set only when a data source is given, and never replaced afterwards; vault loading,
        /// saving, validation and control states are all forwarded to it.
        /// </summary>
        private PrivateVaultDataSourceView privateVaultView { get; }

        /// <summary>
        /// Saves the edited data source
        /// </summary>
        public override void Save()
        {
            // The clone is taken before the controls overwrite the stored source, so
            // OfflineCacheDirty can compare the settings from before and after the edit.
            var previousDataSource = ConnectionDataSource.Clone();
            // Passing true means an always-ask password is cleared and flagged instead of opening
            // a password prompt.
            SaveDataSource(DataSource, true);
            ConnectionDataSource.OfflineCacheDirty(previousDataSource);
        }

        /// <summary>
        /// Copies the control values into a data source
        /// </summary>
        /// <param name="dataSource">Data source to fill</param>
        /// <returns>The filled data source, or null if it is not a MySQL data source</returns>
        public override BaseConnectionDataSource SaveDataSourceObject(BaseConnectionDataSource dataSource)
        {
            // Only a MySQLConnectionDataSource can be filled; any other type returns null, and
            // SaveDataSource then stops without touching passwords or vault settings.
            var mySqlDataSource = dataSource as MySQLConnectionDataSource;

            if (mySqlDataSource == null) return null;

            // This assigns the view's own TwoFactorInfo instance, the clone made in LoadDataSource
            // or the value read back in OnTwoFactor. Password is not set here; SaveDataSource
            // handles it.
            mySqlDataSource.TwoFactorInfo = twoFactorInfo;
            mySqlDataSource.Name = txtName.Text;
            mySqlDataSource.Host = txtHost.Text;
            mySqlDataSource.Port = sbPort.ValueAsInt;
            mySqlDataSource.User = txtUsername.Text;
            mySqlDataSource.Database = txtDatabase.Text;
            mySqlDataSource.UserNameEditable = chkAllowChangeUserName.Active;
            mySqlDataSource.IntegratedSecurity = chkIntegratedSecurity.Active;
            mySqlDataSource.AutoRefreshInterval = sbAutoRefresh.ValueAsInt;
            mySqlDataSource.AutoGoOffline = chkAutoGoOffline.Active;
            mySqlDataSource.PingOnlineMethod = PingOnlineMethod;
            mySqlDataSource.SessionCachingType = SessionCachingType;
            mySqlDataSource.PromptForOfflineMode = chkPromptOfflineOnStartup.Active;
            mySqlDataSource.Timeout = sbConnectionTimeout.ValueAsInt;
            mySqlDataSource.CommandTimeout = sbCommandTimeout.ValueAsInt;
            mySqlDataSource.AdvancedParameters = advancedParameters;
            // OfflineMode is derived from the caching choice: False gives None, while Default and
            // True both give ReadWrite.
            mySqlDataSource.OfflineMode = SessionCachingType == SessionCachingType.False
                ? OfflineMode.None
                : OfflineMode.ReadWrite;

            return mySqlDataSource;
        }

        /// <summary>
        /// Validates the data source settings
        /// </summary>
        /// <returns>true if the data source can be saved</returns>
        public override bool ValidateDataSource()
        {
            // The name rejects whitespace-only text, but the host and database checks below reject
            // only empty text, so a host of a single space passes.
            if (string.IsNullOrWhiteSpace(txtName.Text))
            {
                UIManager.ShowErrorMessage(MsgResources.TheNameIsRequired, null, null);
                return false;
            }

            if (string.IsNullOrEmpty(txtHost.Text))
            {
                UIManager.ShowErrorMessage(MsgResources.TheHostIsRequired, null, null);
                return false;
            }

            if (string.IsNullOrEmpty(txtDatabase.Text))
            {
                UIManager.ShowErrorMessage(MsgResources.TheSchemaNameIsRequired, null, null);
                return false;
            }

            // A failed vault check switches the notebook to the vault tab (index 2) so the user
            // sees the problem.
            if (!privateVaultView.ValidateDataSource())
            {
                notebook.Page = 2;
                return false;
            }

            // A scratch source is used so the connection test never alters the stored source.
            // Because savingForReal is false, an always-ask password opens the login prompt here.
            var datasource = new MySQLConnectionDataSource();
            SaveDataSource(datasource);
            // ConnectionPassword is taken from the Password that SaveDataSource put on the data
            // source.
            datasource.ConnectionPassword = StringUtils.ToSecureString(datasource.Password);

            var connectionString = datasource.MySqlConnectionString;
            var errorMessage = datasource.TestConnection(connectionString);

            // On a connection error the user chooses: confirming saves anyway, declining blocks
            // the save. Either way the schema check and upgrade below are skipped.
            if (!string.IsNullOrEmpty(errorMessage))
            {
                return UIManager.ShowConfirmationMessage(
                    errorMessage + Environment.NewLine + Environment.NewLine + UIResources.butContinue + "?", false,
                    MessageBoxIcon.Asterisk);
            }

            // SchemaExists is given the connection string that still names the schema in
            // txtDatabase.
            if (!MySQLHelper.SchemaExists(txtDatabase.Text, connectionString))
            {
                // Declining to create the schema returns true, so the data source is saved even
                // though its schema is missing.
                if (!UIManager.ShowConfirmationMessage(MsgResources.SchemaDoesNotExistCrLfCrLfCreateItNow, false,
                        MessageBoxIcon.Asterisk))
                    return true;

                if (!CreateSchema())
                    return false;
            }

            // A pending upgrade runs during validation. If it is still required afterwards, only a
            // warning is shown and validation still succeeds.
            var upgrader = datasource.Upgrader;
            if (upgrader != null && upgrader.IsUpgradeRequired)
            {
                upgrader.Upgrade(true);

                if (upgrader.IsUpgradeRequired)
                {
                    UIManager.ShowWarningMessage(string.Format(MsgResources.AnUnexpectedErrorOccuredDuringTheSchemaUpgradeContactXSupport));
                }
            }

            return true;
        }

        /// <summary>
        /// Creates the database schema
        /// </summary>
        /// <returns>true if the schema exists or was created</returns>
        private bool CreateSchema()
        {
            // Tests the server without a schema first, because the schema itself may not exist
            // yet.
            var datasource = new MySQLConnectionDataSource();
            var errorMessage = datasource.TestConnection(GetServerConnectionString());

            if (!string.IsNullOrEmpty(errorMessage))
            {
                ShowHostError(errorMessage, txtHost.Text);
                return false;
            }

            // Database is blanked after SaveDataSource so the connection string targets the server
            // rather than the schema being checked or created.
            SaveDataSource(datasource);
            datasource.Database = string.Empty;

            try
            {
                // A schema that already exists counts as success, and no init script or upgrade is
                // run.
                if (MySQLHelper.SchemaExists(txtDatabase.Text, datasource.MySqlConnectionString))
                {
                    UIManager.ShowValidationMessage(MsgResources.SchemaAlreadyExists);
                    return true;
                }

                MySQLHelper.CreateSchema(txtDatabase.Text, datasource.MySqlConnectionString);
                // SaveDataSource sets Database back to txtDatabase.Text, so the init script below
                // runs against the newly created schema.
                SaveDataSource(datasource);
                MySQLHelper.ExecuteNonQuery(datasource.Upgrader.DBScriptInit, datasource.MySqlConnectionString);
                datasource.Database = txtDatabase.Text;
                // SilentUpdate is set before Upgrade. An upgrade returning false ends creation
                // with false and shows no message here.
                datasource.SilentUpdate = true;

                if (!datasource.Upgrader.Upgrade(true))
                    return false;

                UIManager.ShowMessage(string.Format(MsgResources.XCreationSuccessful, UIResources.lblSchema));
                return true;
            }
            catch (Exception ex)
            {
                // Any exception during creation is logged and shown with the schema label, and the
                // method returns false.
                LogManager.LogError(ex);
                UIManager.ShowValidationMessage(String.Format(MsgResources.UnableToCreateXCrLfCrLf,
                                                    UIResources.lblSchema.ToLower()) + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Builds a connection string to the server without a schema
        /// </summary>
        /// <returns>The server connection string</returns>
        private string GetServerConnectionString()
        {
            // Builds a scratch source from the current controls and blanks Database. When "always
            // ask password" is checked, each call opens the password prompt through
            // SaveDataSource.
            var datasource = new MySQLConnectionDataSource();
            SaveDataSource(datasource);
            datasource.Database = string.Empty;
            return datasource.MySqlConnectionString;
        }

        /// <summary>
        /// Loads a data source
        /// </summary>
        /// <param name="connectionDataSource">Data source to load</param>
        private void LoadDataSource(BaseConnectionDataSource connectionDataSource)
        {
            // Both tab images use the same large image of the source.
            imgGeneral.Pixbuf = connectionDataSource.ImageLarge.ToPixbuf();
            imgAdvanced.Pixbuf = connectionDataSource.ImageLarge.ToPixbuf();

            // Read from the base ConnectionDataSource so the type is known even when the source is
            // not a MySQL one.
            dataSourceType = ConnectionDataSource.DataSourceType;

            if (!(DataSource is null))
            {
                // Cloned so that changes made in the two-factor dialog reach the stored source
                // only through SaveDataSourceObject on save.
                twoFactorInfo = DataSource.TwoFactorInfo.Clone();
                SetTwoFactorButtonLabel();

                // advanced parameters
                advancedParameters = DataSource.AdvancedParameters;

                txtName.Text = DataSource.Name;
                txtHost.Text = DataSource.Host;
                txtDatabase.Text = DataSource.Database;
                txtUsername.Text = DataSource.User;
                // Integrated security is kept only when the type is MYSQL_Database; for any other
                // type the box is forced off even if the stored flag is set.
                chkIntegratedSecurity.Active =
                    DataSource.IntegratedSecurity && dataSourceType == DataSourceType.MYSQL_Database;
                chkAlwaysAskPassword.Active = DataSource.AlwaysAskForPassword;
                txtPassword.Text = DataSource.Password;
                // The predicate marks the stored ping method; the same form is used for the
                // caching combo box below.
                cbPingMethod.PopulateLocalized(value => value == DataSource.PingOnlineMethod,
                    PingOnlineMethod.Default,
                    PingOnlineMethod.Tcp);
                chkPromptOfflineOnStartup.Active = DataSource.PromptForOfflineMode;
                cbCachingMode.PopulateLocalized(value => value == DataSource.SessionCachingType,
                    SessionCachingType.Default);
                chkAllowChangeUserName.Active = DataSource.UserNameEditable;
                sbPort.Value = DataSource.Port;
                sbConnectionTimeout.Value = DataSource.Timeout;
                sbCommandTimeout.Value = DataSource.CommandTimeout;
                sbAutoRefresh.Value = DataSource.AutoRefreshInterval;
                chkAutoGoOffline.Active = DataSource.AutoGoOffline;
            }
            else
            {
                // Defaults for a source that is not a MySQLConnectionDataSource: empty texts,
                // standard MySQL port 3306, a 60-second command timeout and a 30-second connection
                // timeout.
                txtName.Text = String.Empty;
                txtHost.Text = String.Empty;
                txtDatabase.Text = String.Empty;
                txtPassword.Text = String.Empty;
                txtUsername.Text = String.Empty;
                // "Always ask password" starts from the local password policy rather than from a
                // stored value.
                chkAlwaysAskPassword.Active = PolicyManager.AllowRDPLocalPasswordPolicy;
                chkPromptOfflineOnStartup.Active = false;
                // New sources start with caching set to True, which enables the offline prompt and
                // sets OfflineMode to ReadWrite on save.
                cbCachingMode.PopulateLocalized(value => value == SessionCachingType.True, SessionCachingType.Default);
           
                cbPingMethod.PopulateLocalized(value => value == PingOnlineMethod.Ping,
                    PingOnlineMethod.Default,
                    PingOnlineMethod.Tcp);

                chkAllowChangeUserName.Active = false;
                sbPort.Value = 3306;
                sbCommandTimeout.Value = 60;
                sbConnectionTimeout.Value = 30;
                sbAutoRefresh.Value = 0;
                chkAutoGoOffline.Active = false;
            }

            // Runs in both branches; in the default branch DataSource is null, and that null is
            // what the vault view receives.
            privateVaultView.LoadDataSource(DataSource);
            // Control states must be computed after every field is filled, because they read the
            // text boxes and check boxes.
            SetControlStates();
        }

        /// <summary>
        /// Saves a data source
        /// </summary>
        /// <param name="dataSource">Data source to save</param>
        /// <param name="savingForReal">Save to file</param>
        private void SaveDataSource(MySQLConnectionDataSource dataSource, bool savingForReal = false)
        {
            // SaveDataSourceObject returns null for a non-MySQL object, and the null check below
            // then ends the method.
            dataSource = (MySQLConnectionDataSource)SaveDataSourceObject(dataSource);

            if (dataSource == null) return;
            if (chkAlwaysAskPassword.Active)
            {
                // On a real save the password is blanked and the flag kept, so the persisted
                // source asks for it each time it connects.
                if (savingForReal)
                {
                    dataSource.Password = string.Empty;
                    dataSource.AlwaysAskForPassword = true;
                }
                else
                {
                    // For a test or scratch save the user is prompted for a password. If the
                    // dialog is cancelled, Password and AlwaysAskForPassword keep the values the
                    // object already had.
                    var window = new LoginPasswordView(UIResources.FrmUserLogin_WizardTitle, ImageResources.RibbonCredentialsLarge);
                    if (window.Run() == (int)ResponseType.Ok)
                    {
                        dataSource.Password = window.Password;
                        dataSource.AlwaysAskForPassword = false;
                    }

                    window.Destroy();
                }
            }
            else
            {
                // With "always ask" unchecked, the text box password is used as it stands,
                // including an empty one.
                dataSource.Password = txtPassword.Text;
                dataSource.AlwaysAskForPassword = false;
            }

            // Vault settings are copied last, onto the same object that was just filled.
            privateVaultView.SaveDataSource(dataSource);
        }

        /// <summary>
        /// Sets the two factor authentication button label
        /// </summary>
        private void SetTwoFactorButtonLabel()
        {
            // Picks a localized label keyed by the authentication type; any type not listed here,
            // including none, uses the "None" key.
            switch (twoFactorInfo.AuthenticationType)
            {
                case TwoFactorAuthenticationType.GoogleAuthenticator:
                {
                    this.butTwoFactor.Label = LocalizationManager.Source.GetTranslationWithNull("LastPassTwoFactorAuthenticationType_GoogleAuthenticator", LocalizationManager.UICulture);
                    break;
                }
                case TwoFactorAuthenticationType.Yubikey:
                {
                    this.butTwoFactor.Label = LocalizationManager.Source.GetTranslationWithNull("LastPassTwoFactorAuthenticationType_Yubikey", LocalizationManager.UICulture);
                    break;
                }
                case TwoFactorAuthenticationType.Duo:
                {
                    this.butTwoFactor.Label = LocalizationManager.Source.GetTranslationWithNull("LastPassTwoFactorAuthenticationType_Duo", LocalizationManager.UICulture);
                    break;
                }
                default:
                {
                    this.butTwoFactor.Label = LocalizationManager.Source.GetTranslationWithNull("LastPassTwoFactorAuthenticationType_None", LocalizationManager.UICulture);
                    break;
                }
            }
        }

        /// <summary>
        /// Sets the state of controls
        /// </summary>
        private void SetControlStates()
        {
            // Two-factor controls are shown only in the enterprise edition.
            this.butTwoFactor.Visible = RegistrationManager.IsEnterpriseEdition;
            this.lblTwoFactor.Visible = RegistrationManager.IsEnterpriseEdition;

            txtUsername.Sensitive = !chkIntegratedSecurity.Active;
            // The password can be edited only when integrated security is off, "always ask" is off
            // and DataSourceManager allows saving a password for this source.
            txtPassword.Sensitive = !chkIntegratedSecurity.Active &&
                                    (!chkAlwaysAskPassword.Active &&
                                     DataSourceManager.CanSaveDataSourcePassword(ConnectionDataSource));
            lblUserName.Sensitive = !chkIntegratedSecurity.Active;
            lblPassword.Sensitive = !chkIntegratedSecurity.Active &&
                                    (!chkAlwaysAskPassword.Active &&
                                     DataSourceManager.CanSaveDataSourcePassword(ConnectionDataSource));
            chkAlwaysAskPassword.Sensitive =
                !chkIntegratedSecurity.Active && DataSourceManager.CanSaveDataSourcePassword(ConnectionDataSource);
            // Letting the user change the user name makes sense only when the password is asked
            // for at connect time, so it depends on "always ask".
            chkAllowChangeUserName.Sensitive = !chkIntegratedSecurity.Active && chkAlwaysAskPassword.Active;
            // The offline prompt is pointless when caching is False.
            chkPromptOfflineOnStartup.Sensitive = SessionCachingType != SessionCachingType.False;

            // Evaluates as ((user and (password or always-ask)) or integrated security) and host.
            // Example: user "root", empty password, always-ask off, host set gives false; turning
            // always-ask on gives true. Integrated security with a host gives true without a user.
            var supportsAdvancedParameters = (!String.IsNullOrEmpty(txtUsername.Text) &&
                                              (!String.IsNullOrEmpty(txtPassword.Text) ||
                                               chkAlwaysAskPassword.Active) || chkIntegratedSecurity.Active) &&
                                             !String.IsNullOrEmpty(txtHost.Text);

            // Advanced parameters can also enable the buttons: any non-empty line that does not
            // end in "=" is enough, even without a host. A line "Server=db1" gives true, while
            // "SslMode=" alone leaves the result unchanged.
            supportsAdvancedParameters |= !String.IsNullOrEmpty(advancedParameters) &&
                                          advancedParameters.Split(new[] {"\n"}, StringSplitOptions.RemoveEmptyEntries)
                                              .Any(p => !p.EndsWith("="));

            butBrowseDatabase.Sensitive = supportsAdvancedParameters;
            butTestServer.Sensitive = supportsAdvancedParameters;
            // Creating, updating and testing the schema also need a schema name, while browsing
            // and the server test do not.
            btnCreateDatabase.Sensitive = supportsAdvancedParameters && !String.IsNullOrEmpty(txtDatabase.Text);
            btnUpdateDatabase.Sensitive = supportsAdvancedParameters && !String.IsNullOrEmpty(txtDatabase.Text);
            butTestDatabase.Sensitive = supportsAdvancedParameters && !String.IsNullOrEmpty(txtDatabase.Text);
            
            chkIntegratedSecurity.Visible = DataSourceType == DataSourceType.MYSQL_Database;

            // The cache-management button appears only when caching is not False and the offline
            // engine option is Db4O.
            butManageCache.Visible = SessionCachingType != SessionCachingType.False &&
                                     OptionManager.Options.OfflineEngineType == OfflineEngineType.Db4O;

            // The upgrade-script button is shown only on development machines.
            butUpgradeScript.Visible = SystemService.IsDevelopmentComputer;

            // The vault tab refreshes its own controls whenever this view does.
            privateVaultView.SetControlStates();
        }

        /// <summary>Shows a host connection issue</summary>
        /// <param name="errorMessage">The error message to display.</param>
        /// <param name="host">The host that triggered the error.</param>
        private void ShowHostError(string errorMessage, string host)
        {
            // The format puts the "unable to connect to host" text first, then a blank line (the
            // newline twice), then the driver's error message.
            UIManager.ShowValidationMessage(string.Format("{0}{1}{1}{2}",
                string.Format(MsgResources.UnableToConnectToHostX, host), Environment.NewLine, errorMessage));
        }

        /// <summary>
        /// Updates the database schema
        /// </summary>
        private void UpdateSchema()
        {
            // Holding Control when the update starts skips the pre-upgrade validation below.
            var forceUpgrade = UIService.ControlPressed;
            var datasource = new MySQLConnectionDataSource();
            var errorMessage = datasource.TestConnection(GetServerConnectionString());

            if (!string.IsNullOrEmpty(errorMessage))
            {
                ShowHostError(errorMessage, txtHost.Text);
                return;
            }

            try
            {
                SaveDataSource(datasource);
                // The existence check runs at server level; Database is restored to the schema
                // name only once the schema is found.
                datasource.Database = string.Empty;

                if (!MySQLHelper.SchemaExists(txtDatabase.Text, datasource.MySqlConnectionString))
                {
                    UIManager.ShowValidationMessage(MsgResources.TheSchemaDoesNotExist);
                }
                else
                {
                    datasource.Database = txtDatabase.Text;

                    // When no upgrade is needed the method returns without any message.
                    if (!datasource.Upgrader.IsUpgradeRequired)
                    {
                        return;
                    }

                    // The init script runs before the upgrade, against the named schema.
                    MySQLHelper.ExecuteNonQuery(datasource.Upgrader.DBScriptInit, datasource.MySqlConnectionString);
                    datasource.SilentUpdate = true;

                    // Validation runs only when the schema version is 200 or higher and the update
                    // is not forced; a failed validation stops before Upgrade.
                    if (!forceUpgrade && datasource.Upgrader.DatabaseVersion >= 200)
                    {
                        if (
                            !ValidateDatabase(datasource, UIResources.lblSchema.ToLower(), true,
                                true)
                        )
                            return;
                    }

                    // A successful upgrade shows a message; a false result ends silently here.
                    if (datasource.Upgrader.Upgrade(true)
                    )
                    {
                        UIManager.ShowMessage(string.Format(MsgResources.XUpdateSuccessful,
                            UIResources.lblSchema));
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.LogError(ex);
                UIManager.ShowValidationMessage(String.Format(MsgResources.UnableToUpdateXCrLfCrLf,
                                                    UIResources.lblSchema.ToLower()) + ex.Message);
            }
        }

        /// <summary>Validates the database.</summary>
        /// <param name="databaseOrSchema">The database or schema.</param>
        /// <param name="silent">if set to <c>true</c> [silent].</param>
        /// <param name="showUpgrade">if set to <c>true</c> [show upgrade].</param>
        /// <returns>true if there are no errors found.</returns>
        private bool ValidateDatabase(DatabaseConnectionDataSource datasource, string databaseOrSchema, bool silent = false, bool showUpgrade = false)
        {
            // The wait indicator is shown before validation, and the finally block hides it on
            // every return path and after exceptions.
            UIManager.ShowWaitProgress(string.Format(MsgResources.ValidatingX, databaseOrSchema));

            try
            {
                // A false result from the source's own validation returns false with no extra
                // message here, and the upgrade offer is passed through showUpgrade.
                if (!datasource.ValidateDatabase(null, base.Window.ToIWindow(), showUpgrade))
                    return false;
                // When silent is true the success message is suppressed, as UpdateSchema requests.
                if (!silent)
                    UIManager.ShowMessage(string.Format(MsgResources.XPassedBasicValidation, databaseOrSchema));

                return true;
            }
            catch (Exception ex)
            {
                LogManager.LogError(ex);
                UIManager.ShowValidationMessage(String.Format(MsgResources.UnableToUpdateXCrLfCrLf,
                                                    databaseOrSchema) + ex.Message);
                return false;
            }
            finally
            {
                UIManager.HideWaitProgress();
            }
        }

        #endregion Object

        #region Event

        #region Events Members

        /// <summary>
        /// User is requesting advanced connection settings
        /// </summary>
        /// <param name="sender">Event source</param>
        /// <param name="e">Event arguments</param>
        private void OnAdvancedSettings(object sender, EventArgs args)
        {
            // The dialog starts from the current advancedParameters, and its edits are kept only
            // when it closes with Ok. They reach the data source on the next save.
            var settingsWindow = new DatabaseAdvancedSettingsWindow(availableSettings)
            {
                AdvancedSettings = advancedParameters
            };

            if (settingsWindow.Run() == (int)ResponseType.Ok)
            {
                advancedParameters = settingsWindow.AdvancedSettings;
            }

            // SetControlStates is not called here, so buttons that depend on advanced parameters
            // are refreshed on the next toggle or text change.
            settingsWindow.Destroy();
        }

        /// <summary>
        /// User has toggle ask password checkbox
        /// </summary>
        /// <param name="sender">Event source</param>
        /// <param name="e">Event arguments</param>
        private void OnAskPasswordToggle(object sender, EventArgs args)
        {
            SetControlStates();
        }
        
        /// <summary>
        /// User is requesting to browse the database schema
        /// </summary>
        /// <param name="sender">Event source</param>
        /// <param name="e">Event arguments</param>
        private void OnBrowseDatabase(object sender, EventArgs args)
        {
            // The connection string comes from the on-screen values without a schema, but the test
            // and the database listing are run through the stored DataSource object.
            var connectionString = GetServerConnectionString();
            var errorMessage = DataSource.TestConnection(connectionString);

            if (!string.IsNullOrEmpty(errorMessage))
            {
                UIManager.ShowValidationMessage(MsgResources.UnableToConnectToTheServerCrLfCrLf + errorMessage);
            }
            else
            {
                // Get the schema
                var databases = DataSource.GetDatabasesWithRemovedSystemDatabases(connectionString);

                // A null result shows nothing and reports no error.
                if (databases != null)
                {
                    // Build columns
                    ColumnBinding[] columns = new[]
                    {
                        new ColumnBinding
                        {
                            Name = "colDatabaseName",
                            HeaderText = UIResources.gbDatabaseName,
                            DataPropertyName = "SCHEMA_NAME",
                            Width = 250f
                        }
                    };

                    // Launch the window to search and select a database
                    var window = new SelectFromListWindow(databases, columns);
                    try
                    {
                        if (window.Run() == (int)ResponseType.Ok)
                        {
                            // If the window returns no selected row, the null-conditional leaves
                            // txtDatabase set to null.
                            txtDatabase.Text = (string)window.Database?["SCHEMA_NAME"];
                        }
                    }
                    finally
                    {
                        window.Destroy();
                    }
                }
            }
        }

        /// <summary>
        /// User has toggle caching type
        /// </summary>
        /// <param name="sender">Event soure</param>
        /// <param name="e">Event data</param>
        private void OnCachingModeChanged(object sender, EventArgs args)
        {
            SetControlStates();
        }

        /// <summary>
        /// User is requesting to create the database schema
        /// </summary>
        /// <param name="sender">Event source</param>
        /// <param name="e">Event data</param>
        private void OnCreateDatabase(object sender, EventArgs args)
        {
            // The result is ignored; CreateSchema reports success and failure itself.
            CreateSchema();
        }

        /// <summary>
        /// User is requesting to mail the schema to support
        /// </summary>
        /// <param name="sender">Event source</param>
        /// <param name="e">Event arguments</param>
        private void OnEmailSchema(object sender, EventArgs args)
        {
            var datasource = new MySQLConnectionDataSource();
            SaveDataSource(datasource);

            // The schema is tested before anything is sent, and a failed test shows the error
            // instead.
            var errorMessage = MySQLHelper.TestSchemaConnection(datasource);
            if (!string.IsNullOrEmpty(errorMessage))
            {
                UIManager.ShowValidationMessage(MsgResources.UnableToConnectToSchemaCrLfCrLf + errorMessage);
            }
            else
            {
                datasource.SendSchemaToSupport(null);
            }
        }

        /// <summary>
        /// User has toggle integrated security
        /// </summary>
        /// <param name="sender">Event source</param>
        /// <param name="e">Event arguments</param>
        private void OnIntegratedSecurity(object sender, EventArgs args)
        {
            SetControlStates();
        }

        /// <summary>
        /// User is requesting to manage the database cache
        /// </summary>
        /// <param name="sender">Event source</param>
        /// <param name="e">Event arguments</param>
        private void OnManageCache(object sender, EventArgs args)
        {
            // Works on the stored ConnectionDataSource, not on unsaved control values.
            ActionService.DiagnoseOfflineCache(ConnectionDataSource);
        }

        /// <summary>
        /// User is requesting to test the database schema
        /// </summary>
        /// <param name="sender">Event source</param>
        /// <param name="e">Event arguments</param>
        private void OnTestDataBase(object sender, EventArgs args)
        {
            var datasource = new MySQLConnectionDataSource();
            SaveDataSource(datasource);
            // Tests the schema named on screen through a scratch source.
            var errorMessage = MySQLHelper.TestSchemaConnection(datasource);

            if (string.IsNullOrEmpty(errorMessage))
            {
                UIManager.ShowMessage(MsgResources.ConnectionToTheSchemaSuccessful);
            }
            else
            {
                // An error mentioning ".Connections'" is treated as a sign of an incomplete
                // schema, and the user is offered UpdateSchema; any other error is only shown.
                if (errorMessage.Contains(".Connections'"))
                {
                    if (UIManager.ShowConfirmationMessage(
                            MsgResources.ItLooksLikeTheSchemaIsIncompletDoYouWantToUpgradeTheSchema +
                            Environment.NewLine + Environment.NewLine + MsgResources.ErrorColon + Environment.NewLine +
                            errorMessage, false, MessageBoxIcon.Asterisk))
                        UpdateSchema();
                }
                else
                {
                    UIManager.ShowValidationMessage(MsgResources.UnableToConnectToSchemaCrLfCrLf + errorMessage);
                }
            }
        }

        /// <summary>
        /// User is requesting to test a server connection
        /// </summary>
        /// <param name="sender">Event source</param>
        /// <param name="e">Event arguments</param>
        private void OnTestServer(object sender, EventArgs args)
        {
            // Uses the server-level connection string, so this succeeds even when the schema does
            // not exist.
            var errorMessage = DataSource.TestConnection(GetServerConnectionString());
            if (string.IsNullOrEmpty(errorMessage))
            {
                UIManager.ShowMessage(MsgResources.ConnectionSuccessful);
            }
            else
            {
                ShowHostError(errorMessage, txtHost.Text);
            }
        }

        /// <summary>
        /// Text fields have been updated
        /// </summary>
        /// <param name="sender">Event source</param>
        /// <param name="e">Event arguments</param>
        private void OnTextChanged(object sender, EventArgs args) => SetControlStates();


        /// <summary>
        /// User is requesting two factor authentication configuration management
        /// </summary>
        /// <param name="sender">Event source</param>
        /// <param name="e">Event data</param>
        private void OnTwoFactor(object sender, EventArgs args)
        {
            // The dialog is given the current twoFactorInfo and the stored data source.
            var configure = new TwoFactorConfigurationWindow(ConnectionDataSource, twoFactorInfo);
            var response = (ResponseType)configure.Run();
            // Info is read back only when the dialog was applied or closed with Close, so
            // cancelling it keeps the earlier value.
            if (response == ResponseType.Apply || response == ResponseType.Close)
                twoFactorInfo = configure.Info;
            configure.Destroy();
            // The label is refreshed after every dialog exit, including a cancel, which leaves it
            // unchanged.
            SetTwoFactorButtonLabel();
        }


        /// <summary>
        /// User is requesting to update the database schema
        /// </summary>
        /// <param name="sender">Event source</param>
        /// <param name="e">Event arguments</param>
        private void OnUpdateDatabase(object sender, EventArgs args)
        {
            UpdateSchema();
        }

        /// <summary>
        /// User is requesting to validate the database schema
        /// </summary>
        /// <param name="sender">Event source</param>
        /// <param name="e">Event arguments</param>
        private void OnValidateDatabase(object sender, EventArgs args)
        {
                // Test the connection
                var datasource = new MySQLConnectionDataSource();
                // Builds the scratch source from screen values, which opens the password prompt
                // when "always ask" is checked.
                SaveDataSource(datasource);
                var validationMessage = datasource.TestConnection(null);

                // Connection is ok
                if (string.IsNullOrEmpty(validationMessage))
                {
                    // Validation is not silent here, so a pass shows the "passed basic validation"
                    // message.
                    ValidateDatabase(datasource, UIResources.lblSchema.ToLower());
                }
                else
                {
                    ShowHostError(validationMessage, txtHost.Text);
                }
        }

        /// <summary>
        /// User is requesting to view the database upgrade script
        /// </summary>
        /// <param name="sender">Event source</param>
        /// <param name="e">Event arguments</param>
        private void OnViewScript(object sender, EventArgs args)
        {
            var datasource = new MySQLConnectionDataSource();
            SaveDataSource(datasource);
            // Shows the full upgrade script of a scratch source built from the current controls;
            // no connection is tested first.
            UIManager.ShowLogFile(datasource.Upgrader.DBScriptFullUpgrade, string.Empty, false, false);
        }

        #endregion Events Members

        #endregion Event
    }
}
