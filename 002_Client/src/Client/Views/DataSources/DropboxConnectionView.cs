/*
 * Edits a Dropbox connection data source in a form built from a GTK builder layout. The
 * constructor first fills the local path choices from the Dropbox client's info.json, then copies
 * the data source's fields into the widgets. Signal handlers rerun SetControlStates and
 * SetFullLocalPath whenever the mode, a check box, the token or a text field changes, so
 * visibility, sensitivity and the path preview follow the current input.
 * OnBtnValidateDropBoxClicked obtains a user token and keeps it in the userToken field, which Save
 * writes back unless confirmation is always asked. ValidateDataSource checks the fields that
 * matter for the chosen mode, and Save copies widget values onto the data source, blanking those
 * the mode does not use.
 */
using System;
using System.IO;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;
using Daldevel.Utils;
using DevUtils = Daldevel.Utils;
using Dropbox.Api;
using Dropbox.Api.Files;
using Gdk;
using Gtk;
using Newtonsoft.Json.Linq;
using Client.Helpers;

namespace Client.Views.DataSources
{
    using static Daldevel.RemoteDesktopManager.Kernel.Kernel;
    /// <summary>
    /// Form page for a DropBoxConnectionDataSource. The widgets come from the "MainView" object of
    /// the builder and are bound to the fields below by Autoconnect.
    /// </summary>
    public class DropboxConnectionView : BaseDataSourceView
    {
        /// <summary>
        /// Column indexes in the combo box models. Column 0 holds the shown text, which for
        /// cbLocalPath is the path itself, and column 1 holds the enum value behind a mode row.
        /// </summary>
        private const int COMBOBOX_COLUMN_NAME = 0;
        private const int COMBOBOX_COLUMN_VALUE = 1;

        /// <summary>
        /// Each widget field is filled by builder.Autoconnect from the layout object of the same
        /// name, so none of them can be used before the constructor has run Autoconnect.
        /// </summary>
        [Builder.Object]
        private readonly Notebook notebook;
        [Builder.Object]
        private readonly Gtk.Image imgGeneral;
        [Builder.Object]
        private readonly Box boxValidation;
        [Builder.Object]
        private readonly Label lblEmail;
        [Builder.Object]
        private readonly Label lblStatus;
        [Builder.Object]
        private readonly Label lblAccountStatus;
        [Builder.Object]
        private readonly Label lblLocalPath;
        [Builder.Object]
        private readonly Label lblFullLocalPath;
        [Builder.Object]
        private readonly Label lblMasterKey;
        [Builder.Object]
        private readonly Entry txtName;
        [Builder.Object]
        private readonly Entry txtEmail;
        [Builder.Object]
        private readonly Entry txtFullLocalPath;
        [Builder.Object]
        private readonly Entry txtDropBoxDirectory;
        [Builder.Object]
        private readonly Entry txtMasterKey;
        [Builder.Object]
        private readonly Entry txtFilename;
        [Builder.Object]
        private readonly ComboBox cbDropBoxMode;
        [Builder.Object]
        private readonly ComboBox cbLocalPath;
        [Builder.Object]
        private readonly CheckButton ckbAlwaysAskMasterKey;
        [Builder.Object]
        private readonly CheckButton ckbCompressDatabaseFile;
        [Builder.Object]
        private readonly Button btnValidateDropBox;
        [Builder.Object]
        private readonly Button butClearValidation;
        [Builder.Object]
        private readonly Gtk.Image imgAdvanced;
        [Builder.Object]
        private readonly CheckButton chkUseCurrentDropBoxSessionIfAvailable;
        [Builder.Object]
        private readonly CheckButton chkAlwaysAskForConfirmation;
        [Builder.Object]
        private readonly CheckButton ckbDisableRevealPassword;
        [Builder.Object]
        private readonly CheckButton ckbAllowOfflineMode;
        [Builder.Object]
        private readonly SpinButton sbAutoRefresh;
        [Builder.Object]
        private readonly Button btnManageCache;

        /// <summary>
        /// Token of the validated Dropbox account as this form sees it. Null or empty means not
        /// validated, which decides the account status text and whether the validate or the clear
        /// button shows. Save copies it to the data source unless confirmation is always asked.
        /// </summary>
        private string userToken;

        /// <summary>
        /// Creates a fresh builder, so each view owns its own widget tree.
        /// </summary>
        public DropboxConnectionView(BaseConnectionDataSource dataSource, bool isReadOnly) : this(dataSource, isReadOnly, BuilderHelper.CreateBuilder())
        {
        }

        private DropboxConnectionView(BaseConnectionDataSource dataSource, bool isReadOnly, Builder builder) : base(builder.GetRawOwnedObject("MainView"))
        {
            // Must run before any widget field is touched, because it is what fills them.
            builder.Autoconnect(this);

            ConnectionDataSource = dataSource;

            // With no data source the view is neither translated nor loaded, and the widgets keep
            // their layout defaults.
            if (ConnectionDataSource == null)
            {
                return;
            }
            BuilderHelper.Translate(this);
            if (isReadOnly)
            {
                BuilderHelper.SetReadOnly(this);
            }

            // Local paths are loaded first so that the LocalPath setter, called from
            // LoadDataSource, can select a stored path already in the list instead of appending it
            // again.
            LoadLocalPaths();
            LoadDataSource(ConnectionDataSource);
        }

        /// <summary>
        /// Mode chosen in cbDropBoxMode, read from column 1 of the active row, or None when no row
        /// is active.
        /// </summary>
        private DropboxMode DropboxMode
        {
            get
            {
                return cbDropBoxMode.GetActiveIter(out var iter) ? (DropboxMode)cbDropBoxMode.Model.GetValue(iter, COMBOBOX_COLUMN_VALUE) : DropboxMode.None;
            }
        }

        /// <summary>
        /// Local path shown by cbLocalPath, read from column 0, or null when nothing is selected.
        /// Setting it selects the first row whose name equals the value. When no row matches, the
        /// value is appended as a new row and selected. For example, a stored path that info.json
        /// did not list becomes an extra row.
        /// </summary>
        private String LocalPath
        {
            get
            {
                return cbLocalPath.GetActiveIter(out var iter) ? cbLocalPath.Model.GetValue(iter, COMBOBOX_COLUMN_NAME) as string : null;
            }
            set
            {
                // An empty value first selects row 0. Rows with empty names are skipped below, so
                // an empty value is then also appended as a row and selected.
                if (value == string.Empty)
                {
                    cbLocalPath.Active = 0;
                }

                var isFound = false;
                (cbLocalPath.Model as ListStore)?.Foreach((model, path, iter) =>
                {
                    var name = model.GetValue(iter, COMBOBOX_COLUMN_NAME) as string;

                    // Rows with a null or empty name never count as a match.
                    if (string.IsNullOrEmpty(name))
                    {
                        return false;
                    }

                    if (name != value)
                    {
                        return false;
                    }

                    cbLocalPath.SetActiveIter(iter);
                    isFound = true;
                    // Returning true stops the Foreach walk at the first matching row.
                    return true;
                });

                if (!isFound)
                {
                    // If the model is not a ListStore nothing is appended, and TreeIter.Zero
                    // leaves the selection unchanged.
                    var iter = (cbLocalPath.Model as ListStore)?.AppendValues(value) ?? TreeIter.Zero;
                    if (!iter.Equals(TreeIter.Zero))
                    {
                        cbLocalPath.SetActiveIter(iter);
                    }
                }
            }
        }

        /// <summary>
        /// Save the modification here.
        /// </summary>
        public override void Save()
        {
            // Base fields are saved first. The rest applies only when the data source is a Dropbox
            // one.
            base.Save();

            if (!(ConnectionDataSource is DropBoxConnectionDataSource dropBoxDataSource))
            {
                return;
            }

            // When confirmation is always asked, both token and secret are stored empty. Otherwise
            // the token held by the form is stored.
            if (!chkAlwaysAskForConfirmation.Active)
            {
                dropBoxDataSource.UserToken = userToken;
            }
            else
            {
                dropBoxDataSource.UserToken = string.Empty;
                dropBoxDataSource.UserSecret = string.Empty;
            }

            var mode = DropboxMode;
            dropBoxDataSource.Mode = mode;

            dropBoxDataSource.Name = txtName.Text;
            dropBoxDataSource.FileName = txtFilename.Text;
            dropBoxDataSource.Directory = txtDropBoxDirectory.Text;
            // Only the field for the active mode keeps its value: LocalPath in LocalPath mode,
            // Email in Personal mode. The other is saved empty.
            dropBoxDataSource.LocalPath = mode == DropboxMode.LocalPath ? LocalPath : string.Empty;
            dropBoxDataSource.Email = mode == DropboxMode.Personal ? txtEmail.Text : string.Empty;
            // The spin button value is a double, and the cast drops any fraction.
            dropBoxDataSource.AutoRefreshInterval = (int)sbAutoRefresh.Value;
            dropBoxDataSource.AlwaysAskForPassword = chkAlwaysAskForConfirmation.Active;
            // A checked box maps to Download and an unchecked one to None. LoadDataSource checks
            // the box only for Download, so any other stored offline mode reloads unchecked and is
            // saved back as None.
            dropBoxDataSource.OfflineMode = ckbAllowOfflineMode.Active ? OfflineMode.Download : OfflineMode.None;
            dropBoxDataSource.DisableRevealPassword = ckbDisableRevealPassword.Active;
            dropBoxDataSource.UseCurrentDropBoxSession = chkUseCurrentDropBoxSessionIfAvailable.Active;
            dropBoxDataSource.CompressContent = ckbCompressDatabaseFile.Active;
            dropBoxDataSource.PromptForMasterKeyPassword = ckbAlwaysAskMasterKey.Active;
            // The master key text is stored only when it is not asked for each time.
            dropBoxDataSource.MasterKeyPassword = ckbAlwaysAskMasterKey.Active ? string.Empty : txtMasterKey.Text;
        }

        /// <summary>
        /// Checks run in order and stop at the first failure, showing its message. They require a
        /// non-blank name, then a file name, then an email in Personal mode unless confirmation is
        /// always asked, and in LocalPath mode an expanded path that is non-empty and exists as a
        /// directory.
        /// </summary>
        public override bool ValidateDataSource()
        {
            if (string.IsNullOrWhiteSpace(txtName.Text))
            {
                UIManager.ShowErrorMessage(MsgResources.TheNameIsRequired);
                return false;
            }

            if (string.IsNullOrEmpty(txtFilename.Text))
            {
                UIManager.ShowErrorMessage(MsgResources.TheFilenameIsRequired);
                return false;
            }

            if (string.IsNullOrEmpty(txtEmail.Text) && !chkAlwaysAskForConfirmation.Active && DropboxMode == DropboxMode.Personal)
            {
                UIManager.ShowErrorMessage(MsgResources.YourDropboxAccountEmailIsRequired);
                return false;
            }

            // LocalPath is expanded through VariableManager, so a stored %USERPROFILE% form is
            // turned back into a real path before checking.
            if (string.IsNullOrEmpty(VariableManager.ExpandVariables(LocalPath)) && DropboxMode == DropboxMode.LocalPath)
            {
                UIManager.ShowErrorMessage(MsgResources.TheLocalPathIsRequired);
                return false;
            }

            // This failure is shown as a validation message rather than an error message.
            if (!Directory.Exists(VariableManager.ExpandVariables(LocalPath)) && DropboxMode == DropboxMode.LocalPath)
            {
                UIManager.ShowValidationMessage(MsgResources.UnableToFindTheLocalPathFolder);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Sets both section images, then fills the widgets from a Dropbox data source or clears
        /// them for any other type, and finally refreshes the control states.
        /// </summary>
        private void LoadDataSource(BaseConnectionDataSource connectionDataSource)
        {
            imgGeneral.Pixbuf = ImageResources.GetSectionImage(SvgNames.DropBox).ToPixbuf();
            imgAdvanced.Pixbuf = ImageResources.GetSectionImage(SvgNames.DropBox).ToPixbuf();

            if (connectionDataSource is DropBoxConnectionDataSource dataSource)
            {
                // The token is only held in the field. The form shows just the account status
                // derived from it.
                userToken = dataSource.UserToken;
                txtName.Text = dataSource.Name;
                txtFilename.Text = dataSource.FileName;
                txtDropBoxDirectory.Text = dataSource.Directory;
                txtEmail.Text = dataSource.Email;
                LocalPath = dataSource.LocalPath;
                sbAutoRefresh.Value = dataSource.AutoRefreshInterval;
                chkAlwaysAskForConfirmation.Active = dataSource.AlwaysAskForPassword;
                ckbAllowOfflineMode.Active = dataSource.OfflineMode == OfflineMode.Download;
                ckbDisableRevealPassword.Active = dataSource.DisableRevealPassword;
                chkUseCurrentDropBoxSessionIfAvailable.Active = dataSource.UseCurrentDropBoxSession;
                ckbCompressDatabaseFile.Active = dataSource.CompressContent;

                // The predicate picks the row to select: the stored mode, or LocalPath when the
                // stored mode is None.
                if (dataSource.Mode != DropboxMode.None)
                {
                    EnumHelper.PopulateLocalized<DropboxMode>(cbDropBoxMode, mode => mode == dataSource.Mode, DropboxMode.None);
                }
                else
                {
                    EnumHelper.PopulateLocalized<DropboxMode>(cbDropBoxMode, mode => mode == DropboxMode.LocalPath, DropboxMode.None);

                }

                ckbAlwaysAskMasterKey.Active = dataSource.PromptForMasterKeyPassword;
                txtMasterKey.Text = dataSource.MasterKeyPassword;
            }
            else
            {
                // Without a Dropbox data source the texts are cleared and the master key defaults
                // to being asked for each time.
                txtName.Text = string.Empty;
                txtFilename.Text = string.Empty;
                txtDropBoxDirectory.Text = string.Empty;
                txtEmail.Text = string.Empty;
                LocalPath = string.Empty;
                ckbAlwaysAskMasterKey.Active = true;
                txtMasterKey.Text = string.Empty;
            }

            SetControlStates();
        }

        /// <summary>
        /// Reads the Dropbox client's info.json in the user's personal folder and appends the
        /// personal and business paths it lists to cbLocalPath. A path that starts with the
        /// expanded %USERPROFILE% gets that part replaced by the placeholder, so with a profile of
        /// /home/u, /home/u/Dropbox becomes %USERPROFILE%/Dropbox. A missing or empty file leaves
        /// the list as it is.
        /// </summary>
        private void LoadLocalPaths()
        {
            var infoJsonContent = string.Empty;
            var jsonConfigFile = VariableManager.ExpandVariables(Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "/.dropbox/info.json");

            if (File.Exists(jsonConfigFile))
            {
                infoJsonContent = File.ReadAllText(jsonConfigFile);
            }

            if (string.IsNullOrEmpty(infoJsonContent))
            {
                return;
            }

            try
            {
                var jsonObj = JObject.Parse(infoJsonContent);

                if ((jsonObj["personal"] != null) && (jsonObj["personal"]["path"] != null))
                {
                    var personalPath = jsonObj["personal"]["path"].Value<string>();

                    var userProfilePath = VariableManager.ExpandVariables("%USERPROFILE%");

                    // The StartsWith check leaves paths outside the profile unchanged.
                    if (!string.IsNullOrEmpty(userProfilePath) && personalPath.StartsWith(userProfilePath))
                    {
                        personalPath = personalPath.Replace(userProfilePath, "%USERPROFILE%");
                    }

                    ((ListStore)cbLocalPath.Model).AppendValues(personalPath);
                }

                if ((jsonObj["business"] != null) && (jsonObj["business"]["path"] != null))
                {
                    var businessPath = jsonObj["business"]["path"].Value<string>();

                    var userProfilePath = VariableManager.ExpandVariables("%USERPROFILE%");

                    if (!string.IsNullOrEmpty(userProfilePath) && businessPath.StartsWith(userProfilePath))
                    {
                        businessPath = businessPath.Replace(userProfilePath, "%USERPROFILE%");
                    }

                    ((ListStore)cbLocalPath.Model).AppendValues(businessPath);
                }
            }
            catch (Exception ex)
            {
                // The error is logged but not shown. Any path appended before the failure stays in
                // the list.
                LogManager.LogSilentError(ex, true);
            }
        }

        /// <summary>
        /// Recomputes visibility, sensitivity and status text from the current widgets and
        /// userToken.
        /// </summary>
        private void SetControlStates()
        {
            // Personal mode shows the email and account validation widgets. Any other mode shows
            // the local path widgets instead.
            var isPersonal = DropboxMode == DropboxMode.Personal;
            lblStatus.Visible = isPersonal;
            lblAccountStatus.Visible = isPersonal;
            lblEmail.Visible = isPersonal;
            txtEmail.Visible = isPersonal;
            boxValidation.Visible = isPersonal;
            chkAlwaysAskForConfirmation.Visible = isPersonal;

            lblLocalPath.Visible = !isPersonal;
            cbLocalPath.Visible = !isPersonal;
            lblFullLocalPath.Visible = !isPersonal;
            txtFullLocalPath.Visible = !isPersonal;

            // With confirmation always asked, both validation buttons are disabled and the status
            // says no validation is needed.
            btnValidateDropBox.Sensitive = !chkAlwaysAskForConfirmation.Active;
            butClearValidation.Sensitive = !chkAlwaysAskForConfirmation.Active;
            if (chkAlwaysAskForConfirmation.Active)
            {
                lblAccountStatus.Text = MsgResources.NoValidationRequired;
            }
            else
            {
                lblAccountStatus.Text = string.IsNullOrEmpty(userToken) ? MsgResources.TheAccountNotValidatedYet : string.Format(MsgResources.TheAccountHasBeenValidatedShouldWorkProperly, txtEmail.Text);
            }
            // Only one of the two buttons is visible at a time: validate while there is no token,
            // and clear once there is one.
            btnValidateDropBox.Visible = string.IsNullOrEmpty(userToken);
            butClearValidation.Visible = !string.IsNullOrEmpty(userToken);
            // The cache button appears only with offline mode on and the file system offline
            // engine selected in the options.
            btnManageCache.Visible = ckbAllowOfflineMode.Active && OptionManager.Options.OfflineEngineType == Daldevel.RemoteDesktopManager.Business.OfflineEngineType.FileSystem;

            txtMasterKey.Sensitive = !ckbAlwaysAskMasterKey.Active;
            lblMasterKey.Sensitive = txtMasterKey.Sensitive;
        }

        /// <summary>
        /// Shows where the file sits by joining the directory and file name with FileUtils.Combine.
        /// With an empty directory, only the file name is shown.
        /// </summary>
        private void SetFullLocalPath()
        {
            txtFullLocalPath.Text = !string.IsNullOrEmpty(txtDropBoxDirectory.Text) ? FileUtils.Combine(txtDropBoxDirectory.Text, txtFilename.Text) : txtFilename.Text;
        }

        private void OnAlwaysAskConfirmation(object sender, EventArgs args)
        {
            SetControlStates();
        }

        private void OnAlwaysAskMasterKeyCheck(object sender, EventArgs args)
        {
            SetControlStates();
        }

        /// <summary>
        /// While the stored token fails ValidateAccessToken, asks DropBoxManager for a new one and
        /// keeps it in both the data source and userToken. An empty result ends the click at once,
        /// without refreshing the control states.
        /// </summary>
        private void OnBtnValidateDropBoxClicked(object sender, EventArgs args)
        {
            if (!(ConnectionDataSource is DropBoxConnectionDataSource dataSource))
            {
                return;
            }

            while (!DropBoxConnectionDataSource.ValidateAccessToken(dataSource.UserToken))
            {
                dataSource.UserToken = DropBoxManager.GetAccessToken();
                userToken = dataSource.UserToken;

                if (string.IsNullOrEmpty(dataSource.UserToken))
                {
                    return;
                }
            }

            try
            {
                // The async account call is waited on through .Result, so a failure arrives
                // wrapped in an AggregateException, and the message of its base exception is
                // shown.
                var acct = DropBoxManager.GetDropBoxClient(dataSource.UserToken).Users.GetCurrentAccountAsync().Result;

                txtEmail.Text = acct.Email;
            }
            catch (AggregateException ex)
            {
                LogManager.LogSilentError(ex, true);
                UIManager.ShowErrorMessage(ex.GetBaseException().Message);
            }

            SetControlStates();
        }

        /// <summary>
        /// Drops the token and secret from both the form and the data source and clears the email,
        /// so the validate button shows again.
        /// </summary>
        private void OnClearValidation(object sender, EventArgs args)
        {
            userToken = null;
            txtEmail.Text = string.Empty;
            if (ConnectionDataSource is DropBoxConnectionDataSource dataSource)
            {
                dataSource.UserToken = string.Empty;
                dataSource.UserSecret = string.Empty;
            }
   
            SetControlStates();
        }

        private void OnLocalPathChanged(object sender, EventArgs args)
        {
            SetFullLocalPath();
        }

        private void OnManageCache(object sender, EventArgs args)
        {
            ActionService.DiagnoseOfflineCache(ConnectionDataSource);
        }

        /// <summary>
        /// A mode change switches between the personal and local path widgets and refreshes the
        /// path preview.
        /// </summary>
        private void OnModeValueChanged(object sender, EventArgs args)
        {
            SetControlStates();
            SetFullLocalPath();
        }

        private void OnTxtDropBoxDirectoryChanged(object sender, EventArgs args)
        {
            SetFullLocalPath();
        }

        private void OnTxtFileNameChanged(object sender, EventArgs args)
        {
            SetFullLocalPath();
        }
    }
}
