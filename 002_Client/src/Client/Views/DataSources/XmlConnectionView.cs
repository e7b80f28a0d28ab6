/*
 * Editor for an XML file data source, with a general tab and a backup tab inserted as the second
 * page. The constructor stops early when no data source is given. Otherwise it adds the backup
 * page, applies read-only mode and loads the values into the controls. Save copies them back only
 * for an XmlConnectionDataSource. ValidateDataSource checks name, file name and backup settings in
 * that order. The browse handler fills the file name from a file chooser, keeping a file name
 * taken from the current entry when a folder is picked.
 */
using Client.Helpers;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;
using Gtk;
using System;
using System.IO;
using System.Linq;

namespace Client.Views.DataSources
{
    public class XmlConnectionView : BaseDataSourceView
    {
        #region Controls
        [Builder.Object] private readonly Image imgGeneral;
        [Builder.Object] private readonly Image imgAdvanced;
        [Builder.Object] private readonly Label lblMasterKey;
        [Builder.Object] private readonly Entry txtName;
        [Builder.Object] private readonly Entry txtMasterKey;
        [Builder.Object] private readonly Entry txtFilename;
        [Builder.Object] private readonly CheckButton ckbAlwaysAskMasterKey;
        [Builder.Object] private readonly CheckButton ckbAutoRefresh;
        [Builder.Object] private readonly CheckButton ckbReadOnly;
        [Builder.Object] private readonly CheckButton ckbDisableRevealPassword;
        [Builder.Object] private readonly CheckButton ckbAllowCustomImages;
        [Builder.Object] private readonly Notebook notebook;
        #endregion
        #region Custom Controls
        /// <summary>
        /// Created only when the constructor receives a data source.
        /// </summary>
        private readonly BackupDataSourceView backupView;
        #endregion
        #region Constructors
        public XmlConnectionView(BaseConnectionDataSource dataSource, bool isReadOnly) : this(dataSource, isReadOnly, BuilderHelper.CreateBuilder()) { }
        /// <summary>
        /// A null data source returns right after binding. The backup page, translation, read-only
        /// mode and loading are then all skipped.
        /// </summary>
        private XmlConnectionView(BaseConnectionDataSource dataSource, bool isReadOnly, Builder builder) : base(builder.GetRawOwnedObject("MainView"))
        {
            builder.Autoconnect(this);

            ConnectionDataSource = dataSource;

            if (ConnectionDataSource == null)
                return;

            this.backupView = new BackupDataSourceView(dataSource);
            // Inserted at index 1 as the second tab. ValidateDataSource switches to page 1 on a
            // backup error, so both must agree.
            notebook.InsertPage(backupView,new Label() { Text = "[Backup]" ,Name = "gbBackup" },1);

            // Runs after the backup page is inserted, so that page exists when the view is
            // translated.
            this.Translate();

            if (isReadOnly)
                this.SetReadOnly();

            LoadDataSource(ConnectionDataSource); }
        #endregion
        #region Properties
        public override DataSourceType DataSourceType => DataSourceType.XML_FILE;
        #endregion
        #region Setup methods
        public override void Save()
        {
            // The base save runs first, whatever the data source type. The field copy below runs
            // only for an XML data source.
            base.Save();

            if (!(ConnectionDataSource is XmlConnectionDataSource dataSource))
                return;

            dataSource.Name = this.txtName.Text;
            dataSource.FileName = this.txtFilename.Text;
            dataSource.AutoRefresh = this.ckbAutoRefresh.Active;
            dataSource.IsReadOnly = this.ckbReadOnly.Active;
            dataSource.PromptForMasterKeyPassword = this.ckbAlwaysAskMasterKey.Active;
            // When the key is always prompted for, the stored key is blanked. For example, box
            // checked with "abc" typed saves an empty string.
            dataSource.MasterKeyPassword = this.ckbAlwaysAskMasterKey.Active ? String.Empty : this.txtMasterKey.Text;
            dataSource.DisableRevealPassword = this.ckbDisableRevealPassword.Active;
            // Only True or False is ever written. A source loaded as Default comes back as False
            // after a save.
            dataSource.AllowCustomImage = this.ckbAllowCustomImages.Active ? DefaultBoolean.True : DefaultBoolean.False;
            backupView.SaveDataSource(dataSource);
        }
        #endregion

        /// <summary>
        /// The checks run in order and stop at the first failure. The name must contain
        /// non-whitespace, but the file name only has to be non-empty, so a file name of spaces
        /// passes.
        /// </summary>
        public override bool ValidateDataSource()
        {
            if (String.IsNullOrWhiteSpace(this.txtName.Text))
            {
                UIManager.ShowErrorMessage(MsgResources.TheNameIsRequired);

                return false;
            }

            if (String.IsNullOrEmpty(this.txtFilename.Text))
            {
                UIManager.ShowErrorMessage(MsgResources.TheDataSourceFilenameIsRequired);

                return false;
            }

            if (!backupView.ValidateDataSource())
            {
                // Brings the backup tab (index 1) forward so the failing settings are visible.
                notebook.Page = 1;
                return false;
            }

            return true;
        }

        private void LoadDataSource(BaseConnectionDataSource connectionDataSource)
        {
            // Both the general and advanced sections use the same XML section image.
            imgGeneral.Pixbuf = ImageResources.GetSectionImage(SvgNames.XML).ToPixbuf();
            imgAdvanced.Pixbuf = ImageResources.GetSectionImage(SvgNames.XML).ToPixbuf();
            // Yields null when the source is not an XmlConnectionDataSource. The backup view is
            // still handed that null before the branch below.
            var dataSource = ConnectionDataSource as XmlConnectionDataSource;

            backupView.LoadDataSource(dataSource);
            
            if (dataSource != null)
            {
                txtName.Text = dataSource.Name;
                txtFilename.Text = dataSource.FileName;
                ckbAutoRefresh.Active = dataSource.AutoRefresh;
                ckbReadOnly.Active = dataSource.IsReadOnly;
                ckbAlwaysAskMasterKey.Active = dataSource.PromptForMasterKeyPassword;
                ckbDisableRevealPassword.Active = dataSource.DisableRevealPassword;
                txtMasterKey.Text = dataSource.MasterKeyPassword;

                // Default displays like False: the box is unchecked.
                switch (dataSource.AllowCustomImage)
                {
                    case DefaultBoolean.False:
                        ckbAllowCustomImages.Active = false;
                        break;
                    case DefaultBoolean.True:
                        ckbAllowCustomImages.Active = true;
                        break;
                    case DefaultBoolean.Default:
                        ckbAllowCustomImages.Active = false;
                        break;
                }
            }
            else
            {
                // Defaults for a missing XML source: always ask for the master key, disable
                // password reveal, and leave everything else empty or off.
                txtName.Text = String.Empty;
                txtFilename.Text = String.Empty;
                ckbAutoRefresh.Active = false;
                ckbReadOnly.Active = false;
                ckbAlwaysAskMasterKey.Active = true;
                ckbDisableRevealPassword.Active = true;
                txtMasterKey.Text = String.Empty;
                ckbAllowCustomImages.Active = false;
            }

            // Called after the checkbox values are set, so the master key controls start in step
            // with the always-ask box.
            this.SetControlStates();
        }

        private void SetControlStates()
        {
            // The key entry and its label are greyed out while the key is prompted for each time,
            // matching Save discarding the typed key then.
            txtMasterKey.Sensitive = !ckbAlwaysAskMasterKey.Active;
            lblMasterKey.Sensitive = !ckbAlwaysAskMasterKey.Active;
            backupView.SetControlStates();
        }

        #region Events

        private void OnAlwaysAskMasterKeyCheck(object sender, EventArgs args)
        {
            SetControlStates();
        }

        /// <summary>
        /// Works out a default file name first. For "/home/u/data/my.xml", LastIndexOf gives 12,
        /// plus one is 13, and Substring yields "my.xml".
        /// </summary>
        private void OnBrowseFile(object sender, EventArgs args)
        {
            var filename = "Connections.xml";
            var filePath = txtFilename.Text;
            var lastSlashIndex = filePath.LastIndexOf("/", StringComparison.Ordinal) + 1;

            try
            {
                // GetAttributes throws for an empty or non-existent path, and the catch then keeps
                // "Connections.xml". A directory, or a path ending in "/", also keeps it.
                if ((File.GetAttributes(filePath) & FileAttributes.Directory) != FileAttributes.Directory && lastSlashIndex < filePath.Length)
                {
                    filename = filePath.Substring(lastSlashIndex);
                }
            }
            catch { }

            // Union merges the two extension lists and drops duplicates.
            var extensions = FilterConsts.XML_CONNECTION_FILTER.Union(FilterConsts.RTS_FILTER).ToArray();

            var dialog = new FileChooserDialog(String.Empty, UIManager.GetCurrentModalWindow(), FileChooserAction.Open, 
                UIResources.lblCancel, ResponseType.Cancel, 
                UIResources.lblOpen, ResponseType.Accept)
            {
                Filter = new FileFilter()
            };

            // The chooser always opens in the user's home folder, not the folder of the current
            // path.
            dialog.SetCurrentFolder(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile));

            // All extensions go into one filter as "*.ext" patterns, so every allowed type is
            // listed together.
            Array.ForEach(extensions, ext => dialog.Filter.AddPattern("*." + ext));

            if (dialog.Run() == (int)ResponseType.Accept)
            {
                var chosenPath = dialog.Filename;

                // Picking a folder appends the remembered file name. Choosing "/home/u/docs" gives
                // "/home/u/docs/my.xml".
                if ((File.GetAttributes(chosenPath) & FileAttributes.Directory) == FileAttributes.Directory)
                {
                    chosenPath = System.IO.Path.Combine(chosenPath, filename);
                }

                txtFilename.Text = chosenPath;
            }

            // Destroyed whatever the response, so a cancelled dialog does not linger.
            dialog.Destroy();
        }
        #endregion
    }
}
