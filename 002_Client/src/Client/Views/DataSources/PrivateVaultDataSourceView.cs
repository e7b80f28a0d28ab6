/*
 * Edits the Private Vault settings of a connection data source in a Grid built from the
 * "PrivateVaultDataSourceView" builder object. LoadDataSource fills the widgets and decides which
 * connection types the combo box offers. SaveDataSource writes the values back, keeping the file
 * name and master key only for OnlineStorage. ValidateDataSource checks the OnlineStorage file
 * name and appends ".dod" when it is missing. OnFilenameBrowse lets the user pick a name from the
 * online drive, logging in first if needed, and the toggle and type handlers rerun
 * SetControlStates.
 */
using System;
using System.Collections.Generic;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;
using Daldevel.Utils;
using DevUtils = Daldevel.Utils;
using Gtk;
using Client.Helpers;
using Client.Windows.Select;

namespace Client.Views.DataSources
{
    public class PrivateVaultDataSourceView : Grid
    {
        [Builder.Object]
        private readonly Image imgPrivateVault;
        [Builder.Object]
        private readonly Label lblMasterKey;
        [Builder.Object]
        private readonly Entry txtFilename;
        [Builder.Object]
        private readonly Entry txtMasterKey;
        [Builder.Object]
        private readonly CheckButton ckbAlwaysAskMasterKey;
        [Builder.Object]
        private readonly ComboBox cbConnectionType;
        /// <summary>
        /// Model behind cbConnectionType. Column 1 holds the PrivateVaultConnectionType of each
        /// row.
        /// </summary>
        [Builder.Object]
        private readonly ListStore connectionTypeStore;
        /// <summary>
        /// Groups the widgets that are shown only for OnlineStorage.
        /// </summary>
        [Builder.Object]
        private readonly SizeGroup sgConnectionType;

        public PrivateVaultDataSourceView(BaseConnectionDataSource dataSource) : this(dataSource, BuilderHelper.CreateBuilder())
        {
        }

        /// <summary>
        /// Only builds and translates the widgets. They get their values from LoadDataSource.
        /// </summary>
        private PrivateVaultDataSourceView(BaseConnectionDataSource dataSource, Builder builder) : base(builder.GetRawOwnedObject("PrivateVaultDataSourceView"))
        {
            builder.Autoconnect(this);
            Helpers.BuilderHelper.Translate(this);
        }

        /// <summary>
        /// Type stored in column 1 of the active row, or None when nothing is selected.
        /// </summary>
        private PrivateVaultConnectionType CurrentConnectionType
        {
            get
            {
                return cbConnectionType.GetActiveIter(out var iter) ? (PrivateVaultConnectionType)connectionTypeStore.GetValue(iter, 1) : PrivateVaultConnectionType.None;
            }
        }

        /// <summary>
        /// Writes the chosen type, then keeps the file name and master key fields for OnlineStorage
        /// and clears them for any other type. For NewConnectionDataSource, the vault data source
        /// points at the edited data source itself. Otherwise it is set to null.
        /// </summary>
        public void SaveDataSource(BaseConnectionDataSource connectionDataSource)
        {
            var type = CurrentConnectionType;
            connectionDataSource.PrivateVaultConnectionType = type;
            connectionDataSource.PrivateVaultConnectionType = type;
            connectionDataSource.PrivateVaultFileName = type == PrivateVaultConnectionType.OnlineStorage ? txtFilename.Text : string.Empty;
            connectionDataSource.PrivateVaultPromptForMasterKeyPassword = type == PrivateVaultConnectionType.OnlineStorage && ckbAlwaysAskMasterKey.Active;
            // The password is kept only for OnlineStorage when it is not asked for each time.
            connectionDataSource.PrivateVaultMasterKeyPassword = type == PrivateVaultConnectionType.OnlineStorage && !ckbAlwaysAskMasterKey.Active ? txtMasterKey.Text : string.Empty;
            connectionDataSource.PrivateVaultDataSource = type == PrivateVaultConnectionType.NewConnectionDataSource ? connectionDataSource : null;
        }

        public void LoadDataSource(BaseConnectionDataSource connectionDataSource)
        {
            imgPrivateVault.Pixbuf = ImageResources.GetSectionImage(SvgNames.Backup).ToPixbuf();
            txtFilename.Text = connectionDataSource.PrivateVaultFileName;
            txtMasterKey.Text = connectionDataSource.PrivateVaultMasterKeyPassword;
            ckbAlwaysAskMasterKey.Active = connectionDataSource.PrivateVaultPromptForMasterKeyPassword;

            // Hide Data Source where Private Vault is not compatible(i.e. Remote Session Vault)
            if (connectionDataSource.DataSourceType == DataSourceType.PrivateVault)
            {
                // The predicate selects the row of the stored type.
                Helpers.EnumHelper.PopulateLocalized(cbConnectionType, t => t == connectionDataSource.PrivateVaultConnectionType, PrivateVaultConnectionType.None, PrivateVaultConnectionType.Cloud, PrivateVaultConnectionType.NewConnectionDataSource);
            }
            else
            {
                Helpers.EnumHelper.PopulateLocalized(cbConnectionType, t => t == connectionDataSource.PrivateVaultConnectionType, PrivateVaultConnectionType.Cloud, PrivateVaultConnectionType.NewConnectionDataSource);
            }

            SetControlStates();
        }

        public void SetControlStates()
        {
            var currentConnectionType = CurrentConnectionType;
            // Every widget in the size group is shown for OnlineStorage and hidden for any other
            // type.
            sgConnectionType.Widgets.ForEach(widget => widget.Visible = currentConnectionType == PrivateVaultConnectionType.OnlineStorage);

            txtMasterKey.Sensitive = !ckbAlwaysAskMasterKey.Active;
            lblMasterKey.Sensitive = !ckbAlwaysAskMasterKey.Active;
        }

        /// <summary>
        /// Only OnlineStorage is checked. The file name must be non-empty and a valid path. ".dod"
        /// is then appended to the text box when missing, so "vault" becomes "vault.dod" before the
        /// save reads it. This suffix test is case sensitive, unlike the one in OnFilenameBrowse.
        /// </summary>
        public bool ValidateDataSource()
        {
            if (CurrentConnectionType == PrivateVaultConnectionType.OnlineStorage)
            {
                if (string.IsNullOrEmpty(txtFilename.Text))
                {
                    UIManager.ShowErrorMessage(MsgResources.TheFilenameIsRequired);
                    return false;
                }

                if (!FileUtils.IsFilePathValid(txtFilename.Text))
                {
                    UIManager.ShowErrorMessage(MsgResources.TheFileNameIsInvalid);
                    return false;
                }

                if (!txtFilename.Text.EndsWith(".dod"))
                {
                    txtFilename.Text += ".dod";
                }
            }

            return true;
        }

        private void OnAlwaysAskMasterKeyToggle(object sender, EventArgs args)
        {
            SetControlStates();
        }

        private void OnConnectionTypeChange(object sender, EventArgs args)
        {
            SetControlStates();
        }

        /// <summary>
        /// Logs in when not logged in yet and stops if login fails. It then lists the drive data
        /// sources and offers their names in OnlineDriveSelectorWindow. A null list opens the
        /// window with no names.
        /// </summary>
        private void OnFilenameBrowse(object sender, EventArgs args)
        {
            if (!RDMOManager.IsLogged)
            {
                if (!RDMOManager.Login(false, false))
                {
                    return;
                }
            }

            var dataSourceInfoList = RDMOManager.WebProxy.GetDriveDataSources();
            List<string> names = new List<string>();
            if (dataSourceInfoList != null)
            {
                foreach (var dataSourceInfo in dataSourceInfoList)
                {
                    // Names arrive URL-encoded, so "my%20vault" is listed as "my vault".
                    var name = System.Web.HttpUtility.UrlDecode(dataSourceInfo.Name);
                    names.Add(name);
                }
            }
            OnlineDriveSelectorWindow window = new OnlineDriveSelectorWindow(names.ToArray());
            try
            {
                // Select with no row chosen gives no name: the file name is then left as it is.
                if (window.Run() != (int)ResponseType.Accept || window.DataSourceInfoName == null)
                {
                    return;
                }

                // Adds ".dod" unless the picked name already ends with it in any letter case.
                txtFilename.Text = window.DataSourceInfoName + (window.DataSourceInfoName.EndsWith(".dod", StringComparison.CurrentCultureIgnoreCase) ? string.Empty : ".dod");
            }
            finally {
                // The window is destroyed on every path, including the early return.
                window.Destroy();
            }
        }
    }
}
