/*
 * Presents the offline settings of one data source: a mode combo, an expiration spinner and prompt
 * options. The constructor does all the loading itself. It adds two InfoTextView warnings into
 * builder boxes and shows each option or warning according to flags on the data source's Security
 * object. Save writes the selected mode and the other controls into a cloned settings object, and
 * OnOfflineModeChange hides the expiration box whenever the selected mode is None.
 */
using System;
using Client.Helpers;
using Client.Interfaces;
using Client.Views.Controls;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Gtk;

namespace Client.Views.DataSourceSettings.ApplicationDataSourceSettings
{
    using DataSourceSettings = Daldevel.RemoteDesktopManager.Business.DataSourceSettings;

    public class OfflineDataSourceSettingsView : Box, ISettingPage
    {
        /// <summary>
        /// Column indexes in storeOfflineMode: 0 holds the display name, and 1 holds the
        /// OfflineMode value read back in Save and OnOfflineModeChange.
        /// </summary>
        private const int COMBO_BOX_NAME = 0;
        private const int COMBO_BOX_VALUE = 1;
#pragma warning disable 0169, 0649
        [Builder.Object] private readonly ScrolledWindow scrolledWindowWarning;
        [Builder.Object] private readonly Box boxExpiration;
        [Builder.Object] private readonly Box boxCredentialWarning;
        [Builder.Object] private readonly Box boxTwoFactorWarning;
        [Builder.Object] private readonly ComboBox cbOfflineMode;
        [Builder.Object] private readonly ListStore storeOfflineMode;
        [Builder.Object] private readonly SpinButton sbExpiration;
        [Builder.Object] private readonly CheckButton chkPromptRefreshAllVaultsOnStartup;
        [Builder.Object] private readonly CheckButton chkPromptForCredentialsBeforeGoingOffline;
        [Builder.Object] private readonly CheckButton chkPromptForTwoFactorBeforeGoingOffline;
#pragma warning restore 0169, 0649
        private readonly InfoTextView credentialWarning;
        private readonly InfoTextView twoFactorWarning;

        private readonly BaseConnectionDataSource dataSource;

        public OfflineDataSourceSettingsView(BaseConnectionDataSource dataSource) : this(dataSource, BuilderHelper.CreateBuilder()) { }

        private OfflineDataSourceSettingsView(BaseConnectionDataSource dataSource, Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);
            this.dataSource = dataSource;
            // The warnings are created in code, so they are added to their builder boxes here
            // rather than bound by Autoconnect.
            credentialWarning = new InfoTextView { Text = this.dataSource.Security.OfflinePasswordValidationWarning };
            twoFactorWarning = new InfoTextView { Text = UIResources.lblPromptForTwoFactorWarning };
            boxCredentialWarning.Add(credentialWarning);
            boxTwoFactorWarning.Add(twoFactorWarning);
            DataSourceSettings settings = dataSource.GetDataSourceSettings();
            // The credential prompt and the warning scroll area share one visibility flag, taken
            // from IsOfflinePasswordValidationSupported.
            chkPromptForCredentialsBeforeGoingOffline.Visible = scrolledWindowWarning.Visible = this.dataSource.Security.IsOfflinePasswordValidationSupported;
            // A null or empty warning text hides the view even when the scroll area is shown.
            credentialWarning.Visible = !string.IsNullOrEmpty(credentialWarning.Text);
            chkPromptForTwoFactorBeforeGoingOffline.Visible = this.dataSource.Security.IsOfflineTwoFactorSupported;
            // The two-factor warning appears when server-side two-factor is not supported, whether
            // or not its check box is visible.
            twoFactorWarning.Visible = !this.dataSource.Security.IsTwoFactorServerSideSupported;
            chkPromptRefreshAllVaultsOnStartup.Visible = this.dataSource.Security.IsPromptRefreshAllVaultsOnStartupSupported;
            // One row for each setting the offline rights are masked with: none, read-only and
            // read-write; the saved mode is selected.
            cbOfflineMode.PopulateLocalizedFromList(new[] { OfflineMode.None, OfflineMode.Enabled, OfflineMode.All }, value => value == settings.OfflineMode);
            sbExpiration.Value = settings.OfflineModeExpiration;
            chkPromptRefreshAllVaultsOnStartup.Active = settings.PromptRefreshAllVaultsOnStartup;
            // Any PromptForOfflinePassword value other than True loads as unchecked, and Save
            // writes only True or False.
            chkPromptForCredentialsBeforeGoingOffline.Active = settings.PromptForOfflinePassword == PromptForOfflinePassword.True;
            chkPromptForTwoFactorBeforeGoingOffline.Active = settings.PromptForTwoFactorBeforeGoingOffline;
        }

        ///<inheritdoc/>
        public bool Save()
        {
            DataSourceSettings dataSourceSettings = dataSource.GetDataSourceSettings().Clone();
            // With no active combo row nothing is saved and false is returned, the only path that
            // reports failure.
            if (!cbOfflineMode.GetActiveIter(out TreeIter iter))
                return false;
            dataSourceSettings.OfflineMode = (OfflineMode)storeOfflineMode.GetValue(iter, COMBO_BOX_VALUE);
            // ValueAsInt rounds the spinner value to an integer.
            dataSourceSettings.OfflineModeExpiration = sbExpiration.ValueAsInt;
            dataSourceSettings.PromptRefreshAllVaultsOnStartup = chkPromptRefreshAllVaultsOnStartup.Active;
            dataSourceSettings.PromptForOfflinePassword = chkPromptForCredentialsBeforeGoingOffline.Active ? PromptForOfflinePassword.True : PromptForOfflinePassword.False;
            dataSourceSettings.PromptForTwoFactorBeforeGoingOffline = chkPromptForTwoFactorBeforeGoingOffline.Active;
            // Saves to the data source passed to the constructor.
            DataSourceManager.SaveDataSourceSettings(dataSource, dataSourceSettings);
            return true;
        }

        private void OnOfflineModeChange(object sender, EventArgs args)
        {
            if (!cbOfflineMode.GetActiveIter(out TreeIter iter))
                return;
            // Expiration is hidden only for None; Enabled and All both show it.
            boxExpiration.Visible = (OfflineMode)storeOfflineMode.GetValue(iter, COMBO_BOX_VALUE) != OfflineMode.None;
        }
    }
}
