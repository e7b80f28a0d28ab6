/*
 * Provides the settings page for an RDM Server data source, built from a Gtk Builder layout whose
 * widgets are bound to the fields marked with Builder.Object. The constructor wires the widgets
 * and inserts a private vault sub-view as notebook page 2. It then fills the controls from the
 * data source and applies widget sensitivity. Toggle and combo events call SetControlStates again
 * so dependent controls follow the checkboxes. Save copies control values back through
 * SaveDataSource and hands the previous clone to OfflineCacheDirty. Test Connection copies the
 * same values into a fresh data source object and tests that object.
 */
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using RDMCore = Daldevel.RemoteDesktopManager.Business.DataSources.RDMSConnectionDataSource;
using Gtk;
using System;
using System.Collections.Generic;
using System.Linq;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;
using Client.Helpers;

namespace Client.Views.DataSources
{
    using static Daldevel.RemoteDesktopManager.Kernel.Kernel;
    public class RDMSConnectionView : BaseDataSourceView
    {
        /// <summary>
        /// Column index in each combo ListStore from which the enum value of the active row is read
        /// and cast by the Current* properties.
        /// </summary>
        private const int STORE_OBJECT_COLUMN = 1;

        [Builder.Object] private readonly Image imgGeneral;
        [Builder.Object] private readonly Image imgAdvanced;
        [Builder.Object] private readonly Image imgSettings;
        [Builder.Object] private readonly Label lblUserName, lblPassword;
        [Builder.Object] private readonly Entry txtName, txtPassword;
        [Builder.Object] private readonly ComboBox cbHost, cbUsername;
        [Builder.Object] private readonly Button butManageCache;
        [Builder.Object] private readonly CheckButton ckbOffice365, chkPromptForCredentials,
            chkAlwaysAskPassword, ckbAutoOffline, ckbPromptOfflineMode;
        [Builder.Object] private readonly SpinButton sbAutoRefresh, sbConnectionTimeout;
        [Builder.Object] private readonly ComboBox cbAzureInteractiveMode, cbCachingMode, cbPingOnlineMethod, cbRemoteToolsAccessMode;
        [Builder.Object] private readonly ListStore storeAzureInteractiveMode, cachingModeStore, pingOnlineMethodStore, hostStore,
            remoteToolsAccessModeStore, usernameStore;
        [Builder.Object] private readonly Notebook notebook;

        /// <summary>
        /// Created only when a data source is supplied, and every load, save, validate and
        /// sensitivity step is forwarded to it after this view's own work.
        /// </summary>
        private readonly PrivateVaultDataSourceView privateVaultView;
        private RDMSConnectionDataSource dataSourceTemp;

        /// <summary>
        /// Values offered in the username combo, loaded into usernameStore by LoadDataSource.
        /// </summary>
        private static IEnumerable<string> AvailableUserNames => new[] { "%username%" };

        /// <summary>
        /// Reads the enum stored in the active row of the Azure mode combo, falling back to
        /// AzureInteractiveMode.Default when no row is active.
        /// </summary>
        private AzureInteractiveMode CurrentAzureInteractiveMode
        {
            get
            {
                if (cbAzureInteractiveMode.GetActiveIter(out var iter))
                {
                    return (AzureInteractiveMode)storeAzureInteractiveMode.GetValue(iter, STORE_OBJECT_COLUMN);
                }

                return AzureInteractiveMode.Default;
            }
        }

        /// <summary>
        /// Falls back to the caching type already stored on the connection data source when the
        /// combo has no active row, so an unselected combo keeps the saved setting.
        /// </summary>
        private SessionCachingType CurrentCachingMode
        {
            get
            {
                if (cbCachingMode.GetActiveIter(out var iter))
                {
                    return (SessionCachingType)cachingModeStore.GetValue(iter, STORE_OBJECT_COLUMN);
                }

                return ConnectionDataSource.SessionCachingType;
            }
        }

        /// <summary>
        /// With no active row, returns the ping method stored on the RDMS data source.
        /// </summary>
        private PingOnlineMethod CurrentPingMethod
        {
            get
            {
                if (cbPingOnlineMethod.GetActiveIter(out var iter))
                {
                    return (PingOnlineMethod)pingOnlineMethodStore.GetValue(iter, STORE_OBJECT_COLUMN);
                }

                return DataSource.PingOnlineMethod;
            }
        }

        /// <summary>
        /// With no active row, returns RemoteCommandMode.Default rather than a stored value.
        /// </summary>
        private RemoteCommandMode CurrentRemoteToolsAccessMode
        {
            get
            {
                if (cbRemoteToolsAccessMode.GetActiveIter(out var iter))
                {
                    return (RemoteCommandMode)remoteToolsAccessModeStore.GetValue(iter, STORE_OBJECT_COLUMN);
                }

                return RemoteCommandMode.Default;
            }
        }

        /// <summary>
        /// Null when the connection data source is not an RDMSConnectionDataSource, which selects
        /// the empty-defaults branch in LoadDataSource.
        /// </summary>
        private RDMSConnectionDataSource DataSource => ConnectionDataSource as RDMSConnectionDataSource;

        public override DataSourceType DataSourceType => DataSourceType.RDMServer;

        /// <summary>
        /// Public entry point; creates a Builder and defers to the private constructor so the same
        /// builder supplies both the root widget and the autoconnected fields.
        /// </summary>
        public RDMSConnectionView(BaseConnectionDataSource dataSource, bool isReadOnly)
            : this(dataSource, isReadOnly, BuilderHelper.CreateBuilder())
        {
        }

        private RDMSConnectionView(BaseConnectionDataSource dataSource, bool isReadOnly, Builder builder)
            : base(builder.GetRawOwnedObject("MainView"))
        {
            // Must run before any field is used, since it assigns the widget fields and connects
            // the event handlers named in the layout.
            builder.Autoconnect(this);

            ConnectionDataSource = dataSource;
            // With no data source the widgets stay unfilled and the private vault view is never
            // created.
            if (ConnectionDataSource == null)
            {
                return;
            }

            privateVaultView = new PrivateVaultDataSourceView(dataSource);
            // Inserted at index 2, the page that ValidateDataSource switches to when vault
            // validation fails.
            notebook.InsertPage(privateVaultView, new Label { Text = "[Private Vault]", Name = "gbPrivateVault"}, 2);

            this.Translate();

            if (isReadOnly)
            {
                // Applied before LoadDataSource, so loading still writes values into the controls.
                this.SetReadOnly();
            }

            LoadDataSource(ConnectionDataSource);
        }

        public override void Save()
        {
            // The clone is taken before SaveDataSource overwrites the fields, so OfflineCacheDirty
            // receives the settings as they were before this save.
            BaseConnectionDataSource oldDataSource = DataSource.Clone();
            SaveDataSource(DataSource);
            DataSource.OfflineCacheDirty(oldDataSource);
        }

        /// <summary>
        /// Checks run in order and stop at the first failure, which shows a message and returns
        /// false.
        /// </summary>
        public override bool ValidateDataSource()
        {
            if (string.IsNullOrWhiteSpace(txtName.Text))
            {
                UIManager.ShowErrorMessage(MsgResources.TheNameIsRequired);
                return false;
            }

            if (string.IsNullOrEmpty(cbHost.Entry.Text))
            {
                UIManager.ShowErrorMessage(MsgResources.TheUrlIsRequired);
                return false;
            }

            // The helper shows its own message, so no message is shown here.
            if (!ValidationHelper.IsValidWebUrlWithMessage(cbHost.Entry.Text))
            {
                return false;
            }

            // Plain HTTP only triggers a warning; validation continues and can still succeed.
            if (cbHost.Entry.Text.StartsWith("http://"))
            {
                UIManager.ShowWarningMessage(MsgResources.HttpConnectionsAreInsecureItWouldCompromiseSecurity);
            }

            if (this.privateVaultView.ValidateDataSource() == false)
            {
                // Switches to the private vault tab inserted at index 2 so the user sees the
                // failing fields.
                notebook.Page = 2;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Sets section icons, fills the combos and entries from the RDMS data source or with fixed
        /// defaults, then loads the vault view and applies sensitivity.
        /// </summary>
        private void LoadDataSource(BaseConnectionDataSource connectionDataSource)
        {
            imgGeneral.Pixbuf = ImageResources.GetSectionImage(SvgNames.DPS).ToPixbuf();
            imgAdvanced.Pixbuf = ImageResources.GetSectionImage(SvgNames.DPS).ToPixbuf();
            imgSettings.Pixbuf = ImageResources.GetSectionImage(SvgNames.DPS).ToPixbuf();

            var azureInteractiveModes = new List<AzureInteractiveMode>() { AzureInteractiveMode.AvailableOnServer };
            // The AvailableOnServer entry is always in the list, and the policy flag appends
            // NotAvailableOnServer; the list is passed to PopulateLocalized for the Azure mode
            // combo.
            if (PolicyManager.Policy.DisableAzureInteractivePersistentLogin)
            {
                azureInteractiveModes.Add(AzureInteractiveMode.NotAvailableOnServer);
            }

            foreach (var userName in AvailableUserNames)
            {
                usernameStore.AppendValues(userName);
            }

            if (DataSource != null)
            {
                txtName.Text = DataSource.Name;
                cbUsername.Entry.Text = DataSource.UserName;
                txtPassword.Text = DataSource.Password;
                chkAlwaysAskPassword.Active = DataSource.PromptForPassword;
                chkPromptForCredentials.Active = DataSource.PromptForUserName;
                ckbOffice365.Active = DataSource.UseAzureADAuthentication;
                cbHost.Entry.Text = DataSource.Server;
                
                // The lambda decides which value the combo selects, matched against the stored
                // SessionCachingType.
                cbCachingMode.PopulateLocalized<SessionCachingType>(
                    value => value == DataSource.SessionCachingType,
                    SessionCachingType.Automatically);

                cbPingOnlineMethod.PopulateLocalized(
                    value => value == DataSource.PingOnlineMethod,
                    PingOnlineMethod.WaykNow, PingOnlineMethod.Tcp);

                cbRemoteToolsAccessMode.PopulateLocalized(
                    value => value == DataSource.RemoteCommandMode,
                    RemoteCommandMode.Ask, RemoteCommandMode.AlwaysAllow);

                ckbPromptOfflineMode.Active = DataSource.PromptForOfflineMode;

                // An empty stored server is replaced by RDMCore.DefaultServerName in the entry.
                if (string.IsNullOrEmpty(cbHost.Entry.Text))
                {
                    cbHost.Entry.Text = RDMCore.DefaultServerName;
                }

                sbConnectionTimeout.Value = DataSource.Timeout;
                sbAutoRefresh.Value = DataSource.AutoRefreshInterval;
                ckbAutoOffline.Active = DataSource.AutoGoOffline;

                cbAzureInteractiveMode.PopulateLocalized(
                    value => value == DataSource.AzureInteractiveMode,
                    azureInteractiveModes.ToArray());
            }
            else
            {
                // Defaults for a data source that is not an RDMS one, for example a five-second
                // timeout, no auto refresh, caching Enabled and ping Icmp.
                txtName.Text = string.Empty;
                cbUsername.Entry.Text = string.Empty;
                txtPassword.Text = string.Empty;
                chkAlwaysAskPassword.Active = false;
                chkPromptForCredentials.Active = false;

                cbCachingMode.PopulateLocalized(
                    value => value == SessionCachingType.Enabled,
                    SessionCachingType.Automatically);

                cbPingOnlineMethod.PopulateLocalized(
                    value => value == PingOnlineMethod.Icmp,
                    PingOnlineMethod.WaykNow, PingOnlineMethod.Tcp);

                ckbPromptOfflineMode.Active = false;
                sbConnectionTimeout.Value = 5;
                sbAutoRefresh.Value = 0;
                ckbAutoOffline.Active = false;

                cbRemoteToolsAccessMode.PopulateLocalized(
                    value => value == RemoteCommandMode.Disabled,
                    RemoteCommandMode.Ask, RemoteCommandMode.AlwaysAllow);

                cbAzureInteractiveMode.PopulateLocalized(
                    value => value == AzureInteractiveMode.Default,
                    azureInteractiveModes.ToArray());
            }

            // Receives the original connection data source, not the cast, so the vault view loads
            // even when DataSource is null.
            privateVaultView.LoadDataSource(connectionDataSource);
            // Runs last so sensitivity reflects the values just loaded.
            SetControlStates();
        }

        private void SetControlStates()
        {
            // Example: with Office 365 off, passwords savable and prompt-for-credentials off, the
            // always-ask checkbox is enabled; turning on either checkbox disables it.
            chkAlwaysAskPassword.Sensitive = (ckbOffice365.Active == false)
                && DataSourceManager.CanSaveDataSourcePassword(ConnectionDataSource)
                && !chkPromptForCredentials.Active;

            chkPromptForCredentials.Sensitive = ckbOffice365.Active == false;
            cbUsername.Sensitive = chkPromptForCredentials.Active == false;
            lblUserName.Sensitive = chkPromptForCredentials.Active == false;
            // The password entry and its label share one rule: enabled only when neither
            // always-ask, Office 365 nor prompt-for-credentials is on and the manager allows
            // saving a password.
            txtPassword.Sensitive = chkAlwaysAskPassword.Active == false
                && ckbOffice365.Active == false
                && DataSourceManager.CanSaveDataSourcePassword(ConnectionDataSource)
                && !chkPromptForCredentials.Active;
            lblPassword.Sensitive = chkAlwaysAskPassword.Active == false
                && ckbOffice365.Active == false
                && DataSourceManager.CanSaveDataSourcePassword(ConnectionDataSource)
                && !chkPromptForCredentials.Active;

            // Offline prompting only makes sense when session caching is not Disabled.
            ckbPromptOfflineMode.Sensitive = (CurrentCachingMode != SessionCachingType.Disabled);

            butManageCache.Visible = OfflineManager.IsManageCacheSupported;
            // The Azure mode combo is shown only while Office 365 authentication is checked.
            cbAzureInteractiveMode.Visible = ckbOffice365.Active;

            privateVaultView.SetControlStates();
        }

        /// <summary>
        /// Copies every control value onto the given object; used for the real data source in Save
        /// and for a temporary one in OnTestConnection.
        /// </summary>
        private void SaveDataSource(RDMCore dataSource)
        {
            if (dataSource == null)
            {
                return;
            }

            dataSource.Name = txtName.Text;

            // Prompting for credentials clears the saved user name instead of keeping the entry
            // text.
            if (chkPromptForCredentials.Active)
            {
                dataSource.UserName = string.Empty;
            }
            else
            {
                dataSource.UserName = cbUsername.Entry.Text;
            }
            // Either always-ask or Office 365 clears the stored password.
            if (chkAlwaysAskPassword.Active || ckbOffice365.Active)
            {
                dataSource.Password = string.Empty;
            }
            else
            {
                dataSource.Password = txtPassword.Text;
            }

            dataSource.PromptForUserName = chkPromptForCredentials.Active;
            // The checkbox counts only while enabled, so a checked but disabled box, such as with
            // Office 365 on, stores false.
            dataSource.PromptForPassword = chkAlwaysAskPassword.Active && chkAlwaysAskPassword.Sensitive;

            dataSource.Server = cbHost.Entry.Text;
            dataSource.SessionCachingType = CurrentCachingMode;
            // Derived from caching: Disabled maps to OfflineMode.None, any other caching type to
            // OfflineMode.Online.
            dataSource.OfflineMode = CurrentCachingMode == SessionCachingType.Disabled ? OfflineMode.None : OfflineMode.Online;
            dataSource.PromptForOfflineMode = ckbPromptOfflineMode.Active;

            dataSource.PingOnlineMethod = CurrentPingMethod;

            dataSource.Timeout = sbConnectionTimeout.ValueAsInt;
            dataSource.AutoRefreshInterval = sbAutoRefresh.ValueAsInt;
            dataSource.AutoGoOffline = ckbAutoOffline.Active;

            dataSource.RemoteCommandMode = CurrentRemoteToolsAccessMode;

            dataSource.UseAzureADAuthentication = ckbOffice365.Active;
            dataSource.AzureInteractiveMode = CurrentAzureInteractiveMode;

            // The vault view writes its own fields onto the same object after this view.
            privateVaultView.SaveDataSource(dataSource);
        }

        /// <summary>
        /// A reduced ValidateDataSource for testing: the name is not required and no HTTP warning
        /// is shown.
        /// </summary>
        private bool ValidateDataSourceTestConnection()
        {
            if (string.IsNullOrEmpty(cbHost.Entry.Text))
            {
                UIManager.ShowErrorMessage(MsgResources.TheUrlIsRequired);
                return false;
            }

            if (!ValidationHelper.IsValidWebUrlWithMessage(cbHost.Entry.Text))
            {
                return false;
            }

            if (!privateVaultView.ValidateDataSource())
            {
                return false;
            }

            return true;
        }

        #region Events

        private void OnAzureInteractiveModeChanged(object sender, EventArgs args)
        {
        }

        /// <summary>
        /// Caching mode affects whether offline prompting is enabled, so sensitivity is recomputed.
        /// </summary>
        private void OnCachingModeChange(object sender, EventArgs args)
        {
            SetControlStates();
        }

        /// <summary>
        /// Shared by the general-tab checkboxes; each toggle recomputes the dependent widgets.
        /// </summary>
        private void OnGeneralTabCheckButtonToggle(object sender, EventArgs args)
        {
            SetControlStates();
        }

        private void OnHostBrowse(object sender, EventArgs args)
        {
            // Opens whatever text is currently in the host entry, saved or not.
            WebBrowserService.OpenBrowser(cbHost.Entry.Text);
        }

        private void OnManageCache(object sender, EventArgs args)
        {
            ActionService.DiagnoseOfflineCache(ConnectionDataSource);
        }

        private void OnTestConnection(object sender, EventArgs args)
        {
            if (ValidateDataSourceTestConnection())
            {
                // A fresh object receives the form values, so testing never changes the data
                // source being edited.
                RDMCore tmpSource = new RDMCore();
                SaveDataSource(tmpSource);
                // On failure the message returned by TestConnection is shown to the user.
                if (tmpSource.TestConnection(out string message))
                {
                    UIManager.ShowMessage(MsgResources.ConnectionSuccessful);
                }
                else
                {
                    UIManager.ShowErrorMessage(message);
                }
            }
        }
        #endregion
    }
}
