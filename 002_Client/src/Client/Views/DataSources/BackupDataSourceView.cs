/*
 * Edits the backup settings of a connection data source in a GTK grid built from a Builder
 * definition. LoadDataSource fills the mode combo with backup types and copies the source's backup
 * fields into the entries. SaveDataSource writes the fields back, keeping only those of the chosen
 * mode. SetControlStates switches the stack between the file page and the online page whenever the
 * mode changes. ValidateDataSource saves into a throwaway data source, may ask the user whether to
 * configure a backup, and otherwise hands the check to the descriptor of the selected mode. The
 * backupConfirmed flag carries the user's answer between load, validation and save, and the button
 * handlers fill the folder, master key and online backup name from pickers.
 */
#pragma warning disable 1591
using System;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Services;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Gtk;
using Client.Helpers;
using SystemWindowsUIManager = Daldevel.RemoteDesktopManager.Managers.UIManager;
using BusinessDataSources = Daldevel.RemoteDesktopManager.Business.DataSources;

// ReSharper disable once CheckNamespace
namespace Client.Views.DataSources
{
    public class BackupDataSourceView : Gtk.Grid
    {
#pragma warning disable 649
        /// <summary>
        /// These fields are filled by builder.Autoconnect in the constructor from the Builder
        /// objects of the same names, which is why warning 649 is silenced. They stay null until
        /// then.
        /// </summary>
        [Builder.Object] private readonly Image imgBackup;
        [Builder.Object] private readonly ListStore backupStore;
        [Builder.Object] private readonly ComboBox cbBackupMode;
        [Builder.Object] private readonly Stack stackBackup;
        [Builder.Object] private readonly Entry txtFolder;
        [Builder.Object] private readonly Entry txtFilename;
        [Builder.Object] private readonly Entry txtMasterKey;
        [Builder.Object] private readonly Entry txtBackupName;
        [Builder.Object] private readonly Image imgViewMasterKey;
        [Builder.Object] private readonly Image imgGenerateMasterKey;
        [Builder.Object] private readonly Button butFolder;
        [Builder.Object] private readonly Button butFilename;
        [Builder.Object] private readonly Button butMasterKeyView;
        [Builder.Object] private readonly Button butMasterKey;
        [Builder.Object] private readonly Button butVariables;
        [Builder.Object] private readonly Button butBackupName;
        [Builder.Object] private readonly LinkButton lnkOnlineBackup;
#pragma warning restore 649

        /// <summary>
        /// Records whether the user has already answered the no-backup prompt. LoadDataSource and
        /// ValidateDataSource set it, and SaveDataSource copies it into BackupConfirmed.
        /// </summary>
        private bool backupConfirmed;

        public BackupDataSourceView(BusinessDataSources.BaseConnectionDataSource dataSource) : this(dataSource, BuilderHelper.CreateBuilder())
        {
            
        }

        /// <summary>
        /// Wraps the builder's BackupDataSourceView object as this grid. Autoconnect must run
        /// before the image and link assignments below, because they use fields it fills.
        /// </summary>
        private BackupDataSourceView(BusinessDataSources.BaseConnectionDataSource dataSource, Gtk.Builder builder) : base(builder.GetRawOwnedObject("BackupDataSourceView"))
        {
            builder.Autoconnect(this);
            this.Translate();

            this.imgViewMasterKey.Pixbuf = ImageResources.RibbonViewSmall;
            this.imgGenerateMasterKey.Pixbuf = ImageResources.RibbonPasswordGeneratorSmall;
            this.lnkOnlineBackup.Uri = "https://helpcloud.example/onlinebackup_introduction.htm";

            
        }

        /// <summary>
        /// Reads the descriptor from column 1 of the active combo row, which is the column
        /// LoadDataSource fills. With no active row the mode is None.
        /// </summary>
        private BackupConnectionType BackupConnectionType
        {
            get
            {
                if (this.cbBackupMode.GetActiveIter(out TreeIter iter))
                {
                    return ((Daldevel.RemoteDesktopManager.Business.BackupDescriptor)this.cbBackupMode.Model.GetValue(iter, 1)).BackupConnectionType;
                }

                return BackupConnectionType.None;
            }
        }

        /// <summary>
        /// Falls back to NoBackupDescriptor when Find has no match, so ValidateDataSource can call
        /// the result directly.
        /// </summary>
        private Daldevel.RemoteDesktopManager.Business.BackupDescriptor CurrentBackupDescriptor
        {
            get
            {
                var descriptor = BackupManager.Find(this.BackupConnectionType);

                if (descriptor == null)
                {
                    return BackupManager.NoBackupDescriptor;
                }

                return descriptor;
            }
        }

        private string Folder
        {
            get => this.txtFolder.Text;
            set => this.txtFolder.Text = value;
        }

        private string Filename
        {
            get => this.txtFilename.Text;
            set => this.txtFilename.Text = value;
        }

        private string MasterKey
        {
            get => this.txtMasterKey.Text;
            set => this.txtMasterKey.Text = value;
        }

        private string BackupName
        {
            get => this.txtBackupName.Text;
            set => this.txtBackupName.Text = value;
        }

        /// <summary>
        /// For a non-null source this fills the mode combo and copies the source's backup settings
        /// into the controls. For a null source it adds no modes, clears the entries and marks the
        /// backup as confirmed, so ValidateDataSource will not prompt.
        /// </summary>
        public void LoadDataSource(BusinessDataSources.BaseConnectionDataSource connectionDataSource)
        {
            this.imgBackup.Pixbuf = ImageResources.GetSectionImage(SvgNames.Backup).ToPixbuf();

            if (connectionDataSource != null)
            {
                EnumHelper.EachValue<BackupConnectionType>(backupType=>
                                                           {
                                                               var descriptor = BackupManager.Find(backupType);
                                                               // Column 0 holds the display name and column 1 the
                                                               // descriptor that the BackupConnectionType property
                                                               // reads back. If the store is missing, TreeIter.Zero
                                                               // is used instead.
                                                               var iter = this.backupStore?.AppendValues(descriptor.Name, descriptor) ?? TreeIter.Zero;

                                                               // Selects the row whose type matches the stored one.
                                                               // If none matches, no row becomes active and the
                                                               // mode reads as None.
                                                               if (backupType == connectionDataSource.BackupConnectionType)
                                                               {
                                                                   this.cbBackupMode.SetActiveIter(iter);
                                                               }
                                                           },
                                                           BackupConnectionType.Legacy);

                this.backupConfirmed = connectionDataSource.BackupConfirmed;
                this.BackupName = connectionDataSource.OnlineBackupDataSourceName;
                this.Filename = connectionDataSource.BackupFileName;
                this.Folder = connectionDataSource.BackupDirectory;
                this.MasterKey = connectionDataSource.BackupMasterkey;
            }
            else
            {
                this.backupConfirmed = true;
                this.BackupName = string.Empty;
                this.Filename = string.Empty;
                this.Folder = string.Empty;
                this.MasterKey = string.Empty;
            }

            // Runs last so the stack shows the page for the mode just selected.
            this.SetControlStates();
        }

        public void SaveDataSource(BusinessDataSources.BaseConnectionDataSource connectionDataSource)
        {
            if (connectionDataSource == null) return;

            connectionDataSource.BackupConnectionType = this.BackupConnectionType;

            // All four backup fields are cleared before only the selected mode's fields are copied
            // back. Switching from File to Online, for example, leaves no stale folder, filename
            // or master key in the source. None, and any other mode, stores none of them.
            connectionDataSource.OnlineBackupDataSourceName = string.Empty;
            connectionDataSource.BackupFileName = string.Empty;
            connectionDataSource.BackupDirectory = string.Empty;
            connectionDataSource.BackupMasterkey = string.Empty;
            connectionDataSource.BackupConfirmed = this.backupConfirmed;

            switch (this.BackupConnectionType)
            {
                case BackupConnectionType.File:
                    connectionDataSource.BackupFileName = this.Filename;
                    connectionDataSource.BackupDirectory = this.Folder;
                    connectionDataSource.BackupMasterkey = this.MasterKey;
                    break;
                case BackupConnectionType.Online:
                    connectionDataSource.OnlineBackupDataSourceName = this.BackupName;
                    break;
            }
            
        }

        /// <summary>
        /// Shows the file or online page of the stack for the selected mode and hides the stack for
        /// every other mode, which has no fields of its own.
        /// </summary>
        public void SetControlStates()
        {
            switch (this.BackupConnectionType)
            {
                default:
                    this.stackBackup.Visible = false;
                    break;

                case BackupConnectionType.File:
                    this.stackBackup.SetVisibleChildFull("FileStack", this.stackBackup.TransitionType);
                    this.stackBackup.Visible = true;
                    break;

                case BackupConnectionType.Online:
                    this.stackBackup.SetVisibleChildFull("OnlineStack", this.stackBackup.TransitionType);
                    this.stackBackup.Visible = true;
                    break;
            }
        }

        /// <summary>
        /// Works on a throwaway XmlConnectionDataSource filled by SaveDataSource, so the check
        /// never changes the real source.
        /// </summary>
        public bool ValidateDataSource()
        {
            BusinessDataSources.BaseConnectionDataSource tempDataSource = new BusinessDataSources.XmlConnectionDataSource();

            this.SaveDataSource(tempDataSource);

            // Only an unconfirmed source with mode None prompts. Yes returns false, so validation
            // fails. No marks the choice as confirmed. Cancel leaves it unconfirmed, so the
            // question comes again on the next validation. Any other result passes. The changed
            // flag reaches a data source only through a later SaveDataSource call.
            if (this.backupConfirmed == false && tempDataSource.BackupConnectionType == BackupConnectionType.None)
            {
                switch (SystemWindowsUIManager.ShowYesNoCancelMessage(ImageResources.GetSectionImage(SvgNames.Backup),
                    MsgResources.YouDontHaveBackupConfiguredConfigureNow,
                    UIResources.butConfigureNow,
                    UIResources.butDontConfigure,
                    UIResources.butAskLater)) 
                {
                    case System.Windows.Forms.DialogResult.Yes:
                        return false;
                    case System.Windows.Forms.DialogResult.No:
                        this.backupConfirmed = true;
                        return true;
                    case System.Windows.Forms.DialogResult.Cancel:
                        this.backupConfirmed = false;
                        return true;
                    default:
                        return true;
                }
            }

            // When a mode is chosen, or the prompt was already answered, the result comes from the
            // mode's descriptor checking the saved copy.
            return this.CurrentBackupDescriptor.ValidateDataSource(tempDataSource);

        }

        /// <summary>
        /// Keeps the visible stack page in step with the combo selection.
        /// </summary>
        private void OnBackupModeChange(object sender, EventArgs args)
        {
            this.SetControlStates();
        }

        private void OnFolderSetting(object sender, EventArgs args)
        {
            // The folder picker starts in the user's profile folder. Only Accept copies the choice
            // into the folder entry, and the dialog is destroyed whichever way it closes.
            var chooser = new Gtk.FileChooserDialog(string.Empty, SystemWindowsUIManager.GetCurrentModalWindow(), Gtk.FileChooserAction.SelectFolder, UIResources.lblCancel, Gtk.ResponseType.Cancel, UIResources.lblOpen, Gtk.ResponseType.Accept);

            chooser.SetCurrentFolder(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile));

            if (chooser.Run() == (int)Gtk.ResponseType.Accept)
            {
                this.txtFolder.Text = chooser.Filename;
            }

            chooser.Destroy();
        }

        private void OnMasterKeyView(object sender, EventArgs args)
        {
            // Toggles whether the master key shows as text. The icon becomes a lock while the key
            // is visible and the view icon while it is masked.
            this.txtMasterKey.Visibility = !this.txtMasterKey.Visibility;
            this.imgViewMasterKey.Pixbuf = this.txtMasterKey.Visibility ? ImageResources.RibbonLockSmall : ImageResources.RibbonViewSmall;
        }

        private void OnGenerateMasterKey(object sender, EventArgs args)
        {
            // Replaces the master key with whatever the password generator returns.
            this.MasterKey = SystemWindowsUIManager.ShowPasswordGenerator(true, null);
        }

        private void OnVariables(object sender, EventArgs args)
        {
            var parameters = new Daldevel.RemoteDesktopManager.Business.SelectVariableParameter(false)
            {
                IncludeGlobal = true, 
                IncludeEnvironment = true
            };

            var variable = Daldevel.RemoteDesktopManager.Kernel.Kernel.UIService.SelectVariable(parameters);

            // A null, empty or blank selection leaves the master key unchanged. Otherwise the
            // variable replaces the whole key.
            if (!string.IsNullOrWhiteSpace(variable))
            {
                this.txtMasterKey.Text = variable;
            }

        }

        private void OnBackupName(object sender, EventArgs args)
        {
            var backupDataSourceNames = RDMOManager.GetBackupDataSources();

            // Stops without opening the selector when IsLogged is false.
            if (RDMOManager.IsLogged == false) return;

            var window = new Client.Windows.Select.OnlineBackupSelectorWindow(backupDataSourceNames);

            // Only Accept copies the chosen name into the backup name entry. The window is
            // destroyed either way.
            if ((Gtk.ResponseType)window.Run() == Gtk.ResponseType.Accept)
            {
                this.BackupName = window.BackupDataSourceName;
            }

            window.Destroy();
        }
    }
}
