/*
 * A GTK settings page that edits an SQLite connection data source, built from a Builder with an
 * extra backup page added to its notebook. Loading copies the data source into widgets and into
 * private fields for the two-factor info and the advanced parameter string, and saving copies them
 * back, then lets the backup page write its own settings into the same object. Validation checks
 * the name, the database path and then the backup page, in that order. Event handlers open dialogs
 * for advanced settings, file browsing, password and two-factor setup. The diagnose and VACUUM
 * actions run on a fresh data source filled from the current, unsaved form values.
 */
namespace Client.Views.DataSources
{
    using System;
    using System.IO;
    using Daldevel.RemoteDesktopManager;
    using Daldevel.RemoteDesktopManager.Business;
    using Daldevel.RemoteDesktopManager.Business.DataSources;
    using Daldevel.RemoteDesktopManager.Kernel;
    using Daldevel.RemoteDesktopManager.Managers;
    using Daldevel.RemoteDesktopManager.Properties;
    using Daldevel.RemoteDesktopManager.Services;
    using Daldevel.Utils;
    using Client.Helpers;
    using Client.Windows;
    using Client.Windows.TwoFactorAuthentication;
    using Gtk;
    using UIManager = Daldevel.RemoteDesktopManager.Managers.UIManager;
    using Environment = System.Environment;

    public class SQLiteConnectionView : BaseDataSourceView
    {
        [Builder.Object] private readonly Image imgGeneral;
        [Builder.Object] private readonly Image imgAdvanced;

        [Builder.Object] private readonly Label lblTwoFactor;

        [Builder.Object] private readonly Entry txtName;
        [Builder.Object] private readonly Entry txtDatabase;
        [Builder.Object] private readonly Entry txtPassword;

        [Builder.Object] private readonly CheckButton ckbAlwaysAskPassword;

        [Builder.Object] private readonly SpinButton sbAutoRefresh;
        [Builder.Object] private readonly SpinButton sbCommandTimeout;

        [Builder.Object] private readonly Image imgManagePassword;

        [Builder.Object] private readonly CheckButton ckbDisableRevealPassword;
        [Builder.Object] private readonly CheckButton ckbDisableCaching;

        [Builder.Object] private readonly Button butTwoFactor;

        [Builder.Object] private readonly Notebook notebook;

        /// <summary>
        /// Setting names passed to the advanced settings dialog in OnAdvancedSettings.
        /// </summary>
        private readonly string[] availableSettings = { "UseUTF16Encoding", "Legacy Format", "Pooling", "Max Pool Size", "Read Only", "DateTimeFormat", "BinaryGUID",
            "Cache Size", "Page Size", "Enlist", "FailIfMissing", "Max Page Count", "Journal Mode", "Synchronous" };
        /// <summary>
        /// Created in the constructor only when a data source is given.
        /// </summary>
        private readonly BackupDataSourceView backupView;

        private bool backupConfirmed;
        /// <summary>
        /// Working copy of the two-factor settings: cloned on load, replaced by the two-factor
        /// dialog and written back on save.
        /// </summary>
        private TwoFactorInfo twoFactorInfo;
        /// <summary>
        /// Holds the advanced parameter string between load, the advanced settings dialog and save,
        /// since no widget on this page shows it.
        /// </summary>
        private string advancedParameters;

        /// <summary>
        /// Creates a fresh Builder and passes it to the private constructor, which takes its root
        /// widget from it.
        /// </summary>
        public SQLiteConnectionView(BaseConnectionDataSource dataSource, bool isReadOnly)
            : this(dataSource, isReadOnly, BuilderHelper.CreateBuilder())
        {
        }

        private SQLiteConnectionView(BaseConnectionDataSource dataSource, bool isReadOnly, Builder builder)
            : base(builder.GetRawOwnedObject("MainView"))
        {
            // Fills the [Builder.Object] fields and wires the handlers; it has to run before any
            // field below is touched.
            builder.Autoconnect(this);

            this.ConnectionDataSource = dataSource;

            // With no data source, the view stops here: no backup page, no translation or
            // read-only marking, and the widgets keep their builder defaults.
            if (this.ConnectionDataSource == null)
            {
                return;
            }

            this.backupView = new BackupDataSourceView(dataSource);
            // The backup page goes in at index 1, which ValidateDataSource relies on when it
            // switches to that page.
            this.notebook.InsertPage(this.backupView, new Label { Text = "[Backup]", Name = "gbBackup" }, 1);

            BuilderHelper.Translate(this);
            if (isReadOnly)
            {
                BuilderHelper.SetReadOnly(this);
            }

            // Loading runs last, after translation and read-only marking, once the backup page
            // exists.
            this.LoadDataSource(this.ConnectionDataSource);
        }

        public override DataSourceType DataSourceType => DataSourceType.SQLite;

        public override void Save()
        {
            // The base save runs first; the fields of this page are only written when the data
            // source really is an SQLite one.
            base.Save();

            if (!(this.ConnectionDataSource is SQLiteConnectionDataSource dataSource))
            {
                return;
            }

            this.SaveDataSource(dataSource);
        }

        /// <summary>
        /// Copies the widgets and private fields into the given object and returns it, or returns
        /// null for anything that is not an SQLite data source. It does not touch the backup
        /// settings; SaveDataSource adds those.
        /// </summary>
        public override BaseConnectionDataSource SaveDataSourceObject(BaseConnectionDataSource dataSource)
        {
            if (!(dataSource is SQLiteConnectionDataSource sqLiteDataSource))
            {
                return null;
            }

            sqLiteDataSource.Name = this.txtName.Text;
            sqLiteDataSource.Database = this.txtDatabase.Text;

            // ValueAsInt stores the spin values as whole numbers.
            sqLiteDataSource.CommandTimeout = this.sbCommandTimeout.ValueAsInt;
            sqLiteDataSource.AutoRefreshInterval = this.sbAutoRefresh.ValueAsInt;
            // A checked box means caching is disabled, so the checkbox is the inverse of Enabled.
            sqLiteDataSource.SessionCachingType = this.ckbDisableCaching.Active ? SessionCachingType.Disabled : SessionCachingType.Enabled;
            sqLiteDataSource.DisableRevealPassword = this.ckbDisableRevealPassword.Active;
            sqLiteDataSource.AlwaysAskForPassword = this.ckbAlwaysAskPassword.Active;

            sqLiteDataSource.Password = this.txtPassword.Text;
            sqLiteDataSource.AdvancedParameters = this.advancedParameters;
            // The working copy itself is stored, not a clone of it.
            sqLiteDataSource.TwoFactorInfo = this.twoFactorInfo;

            return sqLiteDataSource;
        }

        /// <summary>
        /// Checks run in order and the first failure ends the check. The name must hold a
        /// non-whitespace character, but the database only has to be non-empty, so "  " passes.
        /// </summary>
        public override bool ValidateDataSource()
        {
            if (string.IsNullOrWhiteSpace(this.txtName.Text))
            {
                UIManager.ShowErrorMessage(MsgResources.TheNameIsRequired);
                return false;
            }

            if (string.IsNullOrEmpty(this.txtDatabase.Text))
            {
                UIManager.ShowErrorMessage(MsgResources.TheDataSourceIsRequired);
                return false;
            }

            if (!this.backupView.ValidateDataSource())
            {
                // Switches to the backup page inserted at index 1, so the failing settings are in
                // view.
                this.notebook.Page = 1;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Both section images use the same SQLite image. A data source of another type casts to
        /// null and takes the default branch, and the backup page is loaded with that same value.
        /// </summary>
        private void LoadDataSource(BaseConnectionDataSource connectionDataSource)
        {
            this.imgGeneral.Pixbuf = ImageResources.GetSectionImage(SvgNames.SQLite).ToPixbuf();
            this.imgAdvanced.Pixbuf = ImageResources.GetSectionImage(SvgNames.SQLite).ToPixbuf();

            var dataSource = connectionDataSource as SQLiteConnectionDataSource;

            this.backupView.LoadDataSource(dataSource);

            if (dataSource != null)
            {
                // Cloned so that edits in the two-factor dialog leave the stored data source
                // unchanged until the form is saved.
                this.twoFactorInfo = dataSource.TwoFactorInfo.Clone();
                // Must follow the assignment above, since the label is chosen from twoFactorInfo.
                this.SetTwoFactorButtonLabel();

                this.txtName.Text = dataSource.Name;
                this.txtDatabase.Text = dataSource.Database;
                this.ckbAlwaysAskPassword.Active = dataSource.AlwaysAskForPassword;
                this.txtPassword.Text = dataSource.Password;

                this.sbCommandTimeout.Value = dataSource.CommandTimeout;
                this.sbAutoRefresh.Value = dataSource.AutoRefreshInterval;
                this.ckbDisableCaching.Active = dataSource.SessionCachingType == SessionCachingType.Disabled;
                this.ckbDisableRevealPassword.Active = dataSource.DisableRevealPassword;

                this.advancedParameters = dataSource.AdvancedParameters;
                this.backupConfirmed = dataSource.BackupConfirmed;
            }
            else
            {
                this.txtName.Text = string.Empty;
                this.txtDatabase.Text = string.Empty;
                this.txtPassword.Text = string.Empty;
                this.ckbAlwaysAskPassword.Active = false;

                // Defaults for a new source: a command timeout of 60 and an auto refresh value of
                // 0.
                this.sbCommandTimeout.Value = 60;
                this.sbAutoRefresh.Value = 0;
                this.ckbDisableCaching.Active = false;
                this.ckbDisableRevealPassword.Active = false;
                this.advancedParameters = string.Empty;
            }

            // Runs for both branches, after the fields are filled.
            this.SetControlStates();
        }

        /// <summary>
        /// Reuses SaveDataSourceObject for the page fields, then has the backup page write its
        /// settings into the same object. A null result stops before the backup page is asked.
        /// </summary>
        private void SaveDataSource(SQLiteConnectionDataSource dataSource)
        {
            dataSource = (SQLiteConnectionDataSource)this.SaveDataSourceObject(dataSource);

            if (dataSource == null)
            {
                return;
            }

            this.backupView.SaveDataSource(dataSource);
        }

        private void SetControlStates()
        {
            // The two-factor button and its label are shown only in the enterprise edition.
            this.butTwoFactor.Visible = RegistrationManager.IsEnterpriseEdition;
            this.lblTwoFactor.Visible = RegistrationManager.IsEnterpriseEdition;

            this.backupView.SetControlStates();
        }

        /// <summary>
        /// Maps the authentication type to a translated button label; any type other than the three
        /// listed, None included, gets the None text.
        /// </summary>
        private void SetTwoFactorButtonLabel()
        {
            switch (this.twoFactorInfo.AuthenticationType)
            {
                case TwoFactorAuthenticationType.GoogleAuthenticator:
                    this.butTwoFactor.Label = LocalizationManager.Source.GetTranslationWithNull(
                        nameof(Daldevel.RemoteDesktopManager.Properties.Resources.LastPassTwoFactorAuthenticationType_GoogleAuthenticator),
                        LocalizationManager.UICulture);

                    break;
                case TwoFactorAuthenticationType.YubiKey:
                    this.butTwoFactor.Label = LocalizationManager.Source.GetTranslationWithNull(
                        nameof(Daldevel.RemoteDesktopManager.Properties.Resources.LastPassTwoFactorAuthenticationType_Yubikey),
                        LocalizationManager.UICulture);

                    break;
                case TwoFactorAuthenticationType.Duo:
                    this.butTwoFactor.Label = LocalizationManager.Source.GetTranslationWithNull(
                        nameof(Daldevel.RemoteDesktopManager.Properties.Resources.LastPassTwoFactorAuthenticationType_Duo),
                        LocalizationManager.UICulture);

                    break;
                default:
                    this.butTwoFactor.Label = LocalizationManager.Source.GetTranslationWithNull(
                        nameof(Daldevel.RemoteDesktopManager.Properties.Resources.LastPassTwoFactorAuthenticationType_None),
                        LocalizationManager.UICulture);

                    break;
            }
        }

        #region Event Handling

        private void OnAdvancedSettings(object sender, EventArgs args)
        {
            // The dialog starts from the current string, and its result is kept only on Ok; it is
            // destroyed either way.
            DatabaseAdvancedSettingsWindow window = new DatabaseAdvancedSettingsWindow(this.availableSettings) { AdvancedSettings = this.advancedParameters };
            if ((ResponseType)window.Run() == ResponseType.Ok)
            {
                this.advancedParameters = window.AdvancedSettings;
            }

            window.Destroy();
        }

        /// <summary>
        /// Works out a default file name from the current text. For "/home/u/data/my.db" the index
        /// points past the last '/', so file becomes "my.db". An empty or missing path makes
        /// GetAttributes throw, and the exception is swallowed, keeping "Connections.db". A path
        /// ending in '/' gives index == Length, which also keeps the default.
        /// </summary>
        private void OnBrowseDatabase(object sender, EventArgs args)
        {
            var file = "Connections.db";
            var path = this.txtDatabase.Text.Trim();
            var index = path.LastIndexOf("/", StringComparison.Ordinal) + 1;

            try
            {
                if ((File.GetAttributes(path) & FileAttributes.Directory) != FileAttributes.Directory && index < path.Length)
                {
                    file = path.Substring(index);
                }
            }
            catch
            {
                // ignored
            }

            // An Open dialog, filtered to "*.db", that always starts in the user profile folder
            // rather than at the current path.
            var saveFile = new FileChooserDialog(string.Empty, UIManager.GetCurrentModalWindow(), FileChooserAction.Open,
                UIResources.lblCancel, ResponseType.Cancel, UIResources.lblOpen, ResponseType.Accept) { Filter = new FileFilter() };

            saveFile.SetCurrentFolder(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile));

            saveFile.Filter.AddPattern("*.db");

            if ((ResponseType)saveFile.Run() == ResponseType.Accept)
            {
                var pathSave = saveFile.Filename;

                // When a folder is chosen, the default file name is appended: choosing
                // "/home/u/dbs" with file "my.db" gives "/home/u/dbs/my.db".
                if ((File.GetAttributes(pathSave) & FileAttributes.Directory) == FileAttributes.Directory)
                {
                    pathSave = System.IO.Path.Combine(pathSave, file);
                }

                this.txtDatabase.Text = pathSave;
            }

            saveFile.Destroy();
        }

        private void OnManageFile(object sender, EventArgs args)
        {
            // A throwaway data source filled from the form, so the diagnostic sees unsaved edits
            // without changing the data source being edited.
            var dataSource = new SQLiteConnectionDataSource();
            this.SaveDataSource(dataSource);

            Kernel.UIService.ShowDiagnoseSQLiteOfflineCache(dataSource, false);
        }

        private void OnManagePassword(object sender, EventArgs args)
        {
            ManagePasswordWindow window = new ManagePasswordWindow();
            // The password from the dialog goes into the entry only on Ok.
            if ((ResponseType)window.Run() == ResponseType.Ok)
            {
                this.txtPassword.Text = window.Password;
            }

            window.Destroy();
        }

        private void OnTwoFactor(object sender, EventArgs args)
        {
            TwoFactorConfigurationWindow window = new TwoFactorConfigurationWindow(this.ConnectionDataSource, this.twoFactorInfo);
            // The info is taken from the window only when it was applied or closed with Close, so
            // cancelling it keeps the earlier value.
            var response = (ResponseType)window.Run();
            if (response == ResponseType.Apply || response == ResponseType.Close)
            {
                this.twoFactorInfo = window.Info;
            }

            window.Destroy();
            // Refreshed in every case, since Apply or Close may have changed the authentication
            // type.
            this.SetTwoFactorButtonLabel();
        }
        private void OnVacuum(object sender, EventArgs args)
        {
            // As in OnManageFile, it works on a fresh data source built from the current form
            // values.
            SQLiteConnectionDataSource dataSource = new SQLiteConnectionDataSource();
            this.SaveDataSource(dataSource);

            // Environment variables in the stored path are expanded before the file is checked; a
            // path that does not exist ends the action without a message.
            var fileName = Environment.ExpandEnvironmentVariables(dataSource.Database);

            if (!File.Exists(fileName))
            {
                return;
            }

            // Sizes are in decimal megabytes: 12,500,000 bytes gives 12.5.
            var before = FileUtils.GetFileSize(fileName) / 1000000.0;

            Kernel.UIService.ShowWaitProgress(MsgResources.ProcessingFile, () =>
            {
                try
                {
                    SQLiteHelper.ExecuteNonQuery(dataSource.ConnectionString, "VACUUM;", false);

                    var after = FileUtils.GetFileSize(fileName) / 1000000.0;

                    // Reports the new size and the reduction: with 12.5 before and 8.0 after, it
                    // shows 8.0 and a reduction of 4.5.
                    UIManager.ShowErrorMessage(string.Format(MsgResources.TheFileCompressionVacuumOperationWasSuccessfulCurrentFileSizeIsXMBReductionOfYMB, after, before - after));
                }
                catch (UserCancelConnectionException)
                {
                    // Ignore
                }
                catch (Exception ex)
                {
                    // The error is logged and a message is shown, then it is rethrown so it still
                    // reaches ShowWaitProgress.
                    LogManager.LogSilentError(ex);
                    UIManager.ShowErrorMessage(string.Format(MsgResources.VacuumOperationFailedContactXSupport, ApplicationManager.Descriptor.ApplicationName));
                    throw;
                }
            });
        }

        #endregion
    }
}
