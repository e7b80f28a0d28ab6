/*
 * Edits the settings of an online drive connection data source in a GTK form built from a builder
 * definition, with a backup tab inserted next to the general page. The constructor loads the data
 * source into the widgets. Save writes the widget values back onto that same object.
 * ValidateDataSource checks the name and filename and then hands off to the backup view.
 * SetControlStates works out visibility and sensitivity from the chosen connection mode and the
 * checkboxes, and the change handlers run it again. OnBrowseFile signs in to the drive service
 * through a cached manager, lists its drives and lets the user pick one as the filename.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gtk;
using Client.Helpers;
using Client.Windows.Select;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;
using Daldevel.Utils;

namespace Client.Views.DataSources
{
    using static Daldevel.RemoteDesktopManager.Kernel.Kernel;
    public class DODConnectionView : BaseDataSourceView
    {
        /// <summary>
        /// Index of the combo box model column that holds the RDMOConnectionMode value; the
        /// ConnectionMode getter casts the object it reads from this column to the enum.
        /// </summary>
        private const int CONNECTION_MODE_COLUMN_VALUE = 1;

        #region Fields

#pragma warning disable 169, 649
        /// <summary>
        /// builder.Autoconnect fills these fields from the builder objects with matching names; no
        /// code here assigns them, which is why the unused and never-assigned warnings are
        /// silenced.
        /// </summary>
        [Builder.Object] private readonly Image imgGeneral;
        [Builder.Object] private readonly Image imgAdvanced;
        [Builder.Object] private readonly ComboBox cbConnectionMode;
        [Builder.Object] private readonly CheckButton chkAllowCustomImages;
        [Builder.Object] private readonly CheckButton chkAllowOfflineMode;
        [Builder.Object] private readonly CheckButton chkAutoRefresh;
        [Builder.Object] private readonly CheckButton chkDisableRevealPassword;
        [Builder.Object] private readonly CheckButton chkPromptForCredentials;
        [Builder.Object] private readonly CheckButton chkPromptMasterKey;
        [Builder.Object] private readonly Label createFreeAccount;
        [Builder.Object] private readonly Label lblApplicationPassword;
        [Builder.Object] private readonly Label lblMasterKey;
        [Builder.Object] private readonly Label lblServer;
        [Builder.Object] private readonly Label lblSec;
        [Builder.Object] private readonly SpinButton sbAutoRefreshInterval;
        [Builder.Object] private readonly Entry txtApplicationPassword;
        [Builder.Object] private readonly Entry txtFilename;
        [Builder.Object] private readonly Entry txtMasterKey;
        [Builder.Object] private readonly Entry txtName;
        [Builder.Object] private readonly Entry txtServer;
        [Builder.Object] private readonly Entry txtUsername;
        [Builder.Object] private readonly Button butNavigate;
        [Builder.Object] private readonly Notebook notebook;
#pragma warning restore 169, 649

        /// <summary>
        /// Created only after the constructor's null check passes, and Save, ValidateDataSource,
        /// LoadDataSource and SetControlStates all use it.
        /// </summary>
        private readonly BackupDataSourceView backupView;
        /// <summary>
        /// Cached by OnBrowseFile and reused as long as the server, username, application password
        /// and prompt flag in the form are unchanged, so repeated browsing does not build a new
        /// manager each time.
        /// </summary>
        private DaldevelOnlineDriveManager daldevelOnlineDriveManager;

        #endregion

        /// <summary>
        /// Creates a fresh builder and passes it to the private constructor, which needs it both
        /// for the base widget and for Autoconnect.
        /// </summary>
        public DODConnectionView(BaseConnectionDataSource dataSource, bool isReadOnly)
            : this(dataSource, isReadOnly, BuilderHelper.CreateBuilder())
        {
        }

        private DODConnectionView(BaseConnectionDataSource dataSource, bool isReadOnly, Builder builder)
            : base(builder.GetRawOwnedObject("MainView"))
        {
            // Must run before any field is used, because Autoconnect is what fills the
            // [Builder.Object] fields.
            builder.Autoconnect(this);

            //Important to set ConnectionDataSource before calling any method
            ConnectionDataSource = dataSource;

            // With no data source the view is left as built: backupView is never created and
            // nothing is translated or loaded.
            if (ConnectionDataSource == null)
            {
                return;
            }

            this.backupView = new BackupDataSourceView(dataSource);
            // Puts the backup tab at index 1, the page ValidateDataSource switches to when backup
            // validation fails; this happens before Translate and SetReadOnly run over the view.
            this.notebook.InsertPage(backupView, new Label() { Text = "[Backup]",Name = "gbBackup" }, 1);
            BuilderHelper.Translate(this);

            if (isReadOnly)
            {
                BuilderHelper.SetReadOnly(this);
            }


            // Setting Markup replaces the label's text, so the current text is read first and then
            // wrapped in anchor markup to make it a clickable link.
            string linkText = this.createFreeAccount.Text;
            createFreeAccount.Markup = "<a href=\"dummy\">" + linkText + "</a>";
            // Runs last because LoadDataSource also loads backupView and ends by calling
            // SetControlStates.
            LoadDataSource(ConnectionDataSource);
        }

        public override DataSourceType DataSourceType => DataSourceType.DaldevelOnlineDrive;

        /// <summary>
        /// Returns RDMOConnectionMode from the gui
        /// </summary>
        private RDMOConnectionMode ConnectionMode
        {
            get
            {
                // Returns Demo when nothing is selected, for example when the combo was never
                // populated, so Save and SetControlStates always get a mode.
                if (cbConnectionMode.GetActiveIter(out TreeIter value))
                {
                    return (RDMOConnectionMode)cbConnectionMode.Model.GetValue(value, CONNECTION_MODE_COLUMN_VALUE);
                }

                return RDMOConnectionMode.Demo;
            }
        }

        #region Base Methods

        public override void Save()
        {
            base.Save();

            // Data sources of any other type get only the base save.
            if (!(ConnectionDataSource is DaldevelOnlineDriveConnectionDataSource daldevelOnlineDriveConnectionDataSource))
            {
                return;
            }

            // Must run before FileName and OfflineMode are overwritten below, because it compares
            // the stored values with the widgets; the |= keeps a cache that is already dirty
            // marked as dirty.
            daldevelOnlineDriveConnectionDataSource.IsOfflineCacheDirty |= IsOfflineCacheDirty(daldevelOnlineDriveConnectionDataSource);
            daldevelOnlineDriveConnectionDataSource.Name = txtName.Text;
            daldevelOnlineDriveConnectionDataSource.UserName = txtUsername.Text;
            var connectionMode = ConnectionMode;

            daldevelOnlineDriveConnectionDataSource.FileName = txtFilename.Text;
            daldevelOnlineDriveConnectionDataSource.ConnectionMode = connectionMode;
            // The application password is kept only in Account mode and AlwaysAskForPassword only
            // in Demo mode, matching the controls SetControlStates shows for each mode; any other
            // mode clears them.
            daldevelOnlineDriveConnectionDataSource.ApplicationPassword =
                connectionMode == RDMOConnectionMode.Account ? txtApplicationPassword.Text : string.Empty;
            daldevelOnlineDriveConnectionDataSource.AlwaysAskForPassword =
                connectionMode == RDMOConnectionMode.Demo && chkPromptForCredentials.Active;
            daldevelOnlineDriveConnectionDataSource.OfflineMode = chkAllowOfflineMode.Active
                        ? OfflineMode.On
                        : OfflineMode.None;
            daldevelOnlineDriveConnectionDataSource.DisableRevealPassword = chkDisableRevealPassword.Active;
            daldevelOnlineDriveConnectionDataSource.UseDefaultDaldevelOnlineCredentials = true;
            daldevelOnlineDriveConnectionDataSource.AllowCustomImage = chkAllowCustomImages.Active ? DefaultBoolean.True : DefaultBoolean.False;
            // Zero stands for auto refresh off, and LoadDataSource reads it back the same way:
            // with the box checked and the spinner at 30 the stored value is 30 and the box loads
            // checked, while an unchecked box stores 0.
            daldevelOnlineDriveConnectionDataSource.AutoRefreshInterval =
                chkAutoRefresh.Active ? (int)sbAutoRefreshInterval.Value : 0;
            daldevelOnlineDriveConnectionDataSource.Server = this.txtServer.Text;
            daldevelOnlineDriveConnectionDataSource.PromptForMasterKeyPassword = chkPromptMasterKey.Active;
            // When the key is prompted for, an empty string is stored instead of the typed key.
            daldevelOnlineDriveConnectionDataSource.MasterKeyPassword =
                chkPromptMasterKey.Active ? string.Empty : txtMasterKey.Text;
            // Backup settings are written last, onto the same data source object.
            backupView.SaveDataSource(daldevelOnlineDriveConnectionDataSource);
        }

        public override bool ValidateDataSource()
        {
            if (string.IsNullOrWhiteSpace(txtName.Text))
            {
                UIManager.ShowErrorMessage(MsgResources.TheDataSourceNameIsRequired);
                return false;
            }

            // The name is rejected when blank or whitespace, but the filename is only tested for
            // null or empty here before the path check.
            if (string.IsNullOrEmpty(txtFilename.Text))
            {
                UIManager.ShowErrorMessage(MsgResources.TheDataSourceFilenameIsRequired);
                return false;
            }

            if (!FileUtils.IsFilePathValid(txtFilename.Text))
            {
                UIManager.ShowErrorMessage(MsgResources.TheFileNameIsInvalid);
                return false;
            }

            // Validation also changes the filename by appending the extension, so "team" becomes
            // "team.dod". EndsWith is case-sensitive here, so "team.DOD" becomes "team.DOD.dod".
            if (!txtFilename.Text.EndsWith(".dod"))
            {
                txtFilename.Text += ".dod";
            }

            if (!backupView.ValidateDataSource())
            {
                // Switches to the backup tab that the constructor inserted at index 1, so the
                // failing backup settings are in view.
                notebook.Page = 1;
                return false;
            }

            return true;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Returns true only when the filename or the offline switch differs from the stored
        /// values; other edits, such as the name, do not mark the cache dirty.
        /// </summary>
        private bool IsOfflineCacheDirty(DaldevelOnlineDriveConnectionDataSource dataSource)
        {
            if (dataSource.FileName != txtFilename.Text)
            {
                return true;
            }

            if ((dataSource.OfflineMode == OfflineMode.On) != chkAllowOfflineMode.Active)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Load the selected data source and fill the gui
        /// </summary>
        /// <param name="connectionDataSource">The connection data source</param>
        private void LoadDataSource(BaseConnectionDataSource connectionDataSource)
        {
            this.imgGeneral.Pixbuf = ImageResources.GetSectionImage(SvgNames.DOD).ToPixbuf();
            this.imgAdvanced.Pixbuf = ImageResources.GetSectionImage(SvgNames.DOD).ToPixbuf();

            // A data source of another type casts to null, and the form then shows the defaults
            // for a new source.
            var dataSource = connectionDataSource as DaldevelOnlineDriveConnectionDataSource;

            // The backup view is loaded before the null check, so it also receives null.
            backupView.LoadDataSource(dataSource);

            if (dataSource != null)
            {
                txtName.Text = dataSource.Name;
                txtUsername.Text = dataSource.UserName;
                txtFilename.Text = dataSource.FileName;
                txtApplicationPassword.Text = dataSource.ApplicationPassword;
                chkPromptForCredentials.Active = dataSource.AlwaysAskForPassword;
                // The checkbox is on only for OfflineMode.On; any other stored mode loads
                // unchecked, and Save then writes it back as None.
                chkAllowOfflineMode.Active = dataSource.OfflineMode == OfflineMode.On;
                chkDisableRevealPassword.Active = dataSource.DisableRevealPassword;
                chkAutoRefresh.Active = dataSource.AutoRefreshInterval != 0;
                sbAutoRefreshInterval.Value = dataSource.AutoRefreshInterval;
                this.txtMasterKey.Text = dataSource.MasterKeyPassword;
                this.chkPromptMasterKey.Active = dataSource.PromptForMasterKeyPassword;

                // Fills the combo with the localized enum values and selects the stored mode; the
                // SetControlStates call at the end reads this selection.
                EnumHelper.PopulateLocalized<RDMOConnectionMode>(cbConnectionMode, mode => mode == dataSource.ConnectionMode);


                switch (dataSource.AllowCustomImage)
                {
                    case DefaultBoolean.False: chkAllowCustomImages.Active = false; break;
                    case DefaultBoolean.True: chkAllowCustomImages.Active = true; break;
                    // Inherited is shown unchecked, so saving without a change turns it into an
                    // explicit False.
                    case DefaultBoolean.Inherited: chkAllowCustomImages.Active = false; break;
                }

                this.txtServer.Text = dataSource.Server;
            }
            else
            {
                // Defaults for a new source. The combo is not populated in this branch, and the
                // username, application password and auto-refresh widgets keep their builder
                // values.
                txtName.Text = string.Empty;
                txtFilename.Text = string.Empty;
                chkPromptMasterKey.Active = true;
                chkAllowCustomImages.Active = false;
                this.txtMasterKey.Text = string.Empty;
                txtServer.Text = "https://cloud.service.example";
            }
            SetControlStates();
        }


        /// <summary>
        /// Works purely from the current widget values, so every handler simply runs it again in
        /// full after a change.
        /// </summary>
        private void SetControlStates()
        {
            RDMOConnectionMode connectionMode = ConnectionMode;

            chkPromptForCredentials.Visible = connectionMode == RDMOConnectionMode.Demo;
            txtApplicationPassword.Visible = connectionMode == RDMOConnectionMode.Account;
            lblApplicationPassword.Visible = connectionMode == RDMOConnectionMode.Account;
            sbAutoRefreshInterval.Sensitive = chkAutoRefresh.Active;
            lblSec.Sensitive = chkAutoRefresh.Active;
            this.txtMasterKey.Sensitive = !chkPromptMasterKey.Active;
            this.lblMasterKey.Sensitive = !chkPromptMasterKey.Active;
            // The server field and its navigate button are shown only on a development computer;
            // elsewhere the server keeps its loaded or default value, and Save still writes it.
            this.lblServer.Visible = SystemService.IsDevelopmentComputer;
            this.txtServer.Visible = SystemService.IsDevelopmentComputer;
            this.butNavigate.Visible = SystemService.IsDevelopmentComputer;

            // Lets the backup tab update its own controls as well.
            backupView.SetControlStates();
        }

        #endregion

        #region Events

        private void OnAutoRefresh(object sender, EventArgs args)
        {
            // Enables or disables the interval spinner and its label to match the checkbox.
            SetControlStates();
        }

        private void OnBrowseFile(object sender, EventArgs args)
        {
            // Checked first because the drive manager is built from the username.
            if (string.IsNullOrEmpty(txtUsername.Text))
            {
                UIManager.ShowErrorMessage(MsgResources.TheUserNameIsRequired);
                return;
            }

            try
            {
                // Uses the same Account-only rule as Save, so the cached manager is compared with
                // the password that would be saved.
                var applicationPassword = ConnectionMode == RDMOConnectionMode.Account ? txtApplicationPassword.Text : String.Empty;
                // A new manager is built when there is none or when any of these settings differs
                // from the form; otherwise the earlier manager, and its session, is reused.
                if (this.daldevelOnlineDriveManager == null
                      || this.daldevelOnlineDriveManager.Server != this.txtServer.Text
                      || this.daldevelOnlineDriveManager.ApplicationPassword != applicationPassword
                      || this.daldevelOnlineDriveManager.UserName != this.txtUsername.Text
                      || this.daldevelOnlineDriveManager.AlwaysAskForPassword != this.chkPromptForCredentials.Active)
                {
                    this.daldevelOnlineDriveManager = new DaldevelOnlineDriveManager(this.txtUsername.Text, this.txtServer.Text, chkPromptForCredentials.Active, applicationPassword);
                }

                RDMODriveDataSourceInfo[] drives = this.daldevelOnlineDriveManager.GetDriveDataSources();

                // If the manager is not logged in after the listing call, browsing ends with no
                // message.
                if (!this.daldevelOnlineDriveManager.IsLogged)
                {
                    return;
                }

                List<string> driveNames = new List<string>();

                if (drives != null)
                {
                    // Drive names are URL-decoded for display; a null listing opens the selector
                    // with no entries.
                    driveNames.AddRange(drives.Select(dataSourceInfo => System.Web.HttpUtility.UrlDecode(dataSourceInfo.Name)));
                }

                OnlineDriveSelectorWindow onlineDriveSelectorDialog = new OnlineDriveSelectorWindow(driveNames.ToArray());
                try
                {
                    // Any response other than Accept leaves the filename unchanged, and the
                    // finally block destroys the dialog on every path.
                    if (onlineDriveSelectorDialog.Run() != (int)ResponseType.Accept)
                    {
                        return;
                    }

                    this.txtFilename.Text = onlineDriveSelectorDialog.DataSourceInfoName;
                }
                finally
                {
                    onlineDriveSelectorDialog.Destroy();
                }
            }
            catch (Exception exception)
            {
                // Errors from building the manager, listing drives or the dialog are logged
                // without any message to the user.
                LogManager.LogSilentError(exception);
            }
        }

        private void OnClearOfflineCache(object sender, EventArgs args)
        {
            // Acts at once on the current data source, separately from Save.
            ActionManager.DeleteOnlineDriveFile(ConnectionDataSource);
        }

        private void OnConnectionModeChanged(object sender, EventArgs args)
        {
            // Shows the mode-dependent controls, such as the application password in Account mode
            // and the credentials prompt in Demo mode.
            SetControlStates();
        }

        /// <summary>
        /// ConnectBefore makes this handler run before the label's default handling of the link.
        /// </summary>
        [GLib.ConnectBefore]
        private void OnCreateFreeAccount(object sender, Gtk.ActivateLinkArgs args)
        {
            ActionManager.CreateRDMOAccount();
        }

        private void OnNavigate(object sender, EventArgs args)
        {
            // Opens whatever is typed in the server field, which may differ from the saved value.
            WebBrowserService.OpenBrowser(this.txtServer.Text);
        }
        #endregion
    }
}
