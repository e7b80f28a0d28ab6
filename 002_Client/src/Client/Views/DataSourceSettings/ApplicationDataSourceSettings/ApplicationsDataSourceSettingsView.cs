/*
 * Maps the application-level settings of one data source onto check boxes, an idle timeout spinner
 * and a welcome-page entry loaded from a builder layout. Construction binds the widgets, copies
 * the stored values into them through LoadSettings, and then sets visibility and sensitivity
 * through SetControlStates, which OnToggle reruns on each toggle. Nothing is written until Save
 * reads every control back into a clone of the stored settings and passes it to DataSourceManager.
 */
using System;
using Client.Helpers;
using Client.Interfaces;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Gtk;
using Daldevel.RemoteDesktopManager.Business;

namespace Client.Views.DataSourceSettings.ApplicationDataSourceSettings
{
    using DataSourceSettings = Daldevel.RemoteDesktopManager.Business.DataSourceSettings;

    public class ApplicationsDataSourceSettingsView : Frame, ISettingPage
    {
#pragma warning disable 0169, 0649
        /// <summary>
        /// Shown beside the idle timeout spinner and hidden together with it while idle locking is
        /// off.
        /// </summary>
        [Builder.Object] private readonly Label lblMinutes;
        [Builder.Object] private readonly Entry txtUseWebOrHtmlWelcomePage;
        [Builder.Object] private readonly Button butNavigate;
        [Builder.Object] private readonly SpinButton sbLockOnIdleTimeOut;
        /// <summary>
        /// Per-platform access switches; the Windows one is made insensitive when
        /// ApplicationManager.IsRemoteDesktopManager is true.
        /// </summary>
        [Builder.Object] private readonly CheckButton chkRDMWindows, chkRDMAndroid, chkRDMLinux, chkRDMMac, chkRDMiOS;
        [Builder.Object] private readonly CheckButton chkAllowLocalSpecificSettings;
        [Builder.Object] private readonly CheckButton chkDisableQuickConnect;
        [Builder.Object] private readonly CheckButton chkAllowLocalTemplates;
        [Builder.Object] private readonly CheckButton chkDisableRdmAgentAndJump;
        [Builder.Object] private readonly CheckButton chkDisableDragAndDrop;
        [Builder.Object] private readonly CheckButton chkDisableDefaultTemplatesEditing;
        [Builder.Object] private readonly CheckButton chkDisableStackTrace;
        [Builder.Object] private readonly CheckButton chkAllowLocalPasswordTemplate;
        [Builder.Object] private readonly CheckButton chkDisableDataSourcePassword;
        [Builder.Object] private readonly CheckButton chkDisableLocalPassword;
        [Builder.Object] private readonly CheckButton chkUseWebOrHtmlWelcomePage;
        [Builder.Object] private readonly CheckButton chkForceApplicationPasswordWindows;
        [Builder.Object] private readonly CheckButton chkForceApplicationPasswordGoogle;
        [Builder.Object] private readonly CheckButton chkOnMinimize;
        [Builder.Object] private readonly CheckButton chkOnWindowsLock;
        [Builder.Object] private readonly CheckButton chkOnGoOffline;
        [Builder.Object] private readonly CheckButton chkOnIdle;
        [Builder.Object] private readonly CheckButton chkOnStandby;
        [Builder.Object] private readonly CheckButton chkGoOfflineIfAvailable;
        [Builder.Object] private readonly CheckButton chkAutomaticallyReconnectOnActivity;
#pragma warning restore 0169, 0649

        private readonly BaseConnectionDataSource dataSource;

        /// <summary>
        /// Creates a fresh builder and forwards to the private constructor, which needs it both for
        /// the base widget and for binding the fields.
        /// </summary>
        public ApplicationsDataSourceSettingsView(BaseConnectionDataSource dataSource) : this(dataSource, BuilderHelper.CreateBuilder()) { }

        private ApplicationsDataSourceSettingsView(BaseConnectionDataSource dataSource, Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            // Must run before any field is used: it fills the [Builder.Object] fields by name, and
            // LoadSettings and SetControlStates dereference them.
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);
            this.dataSource = dataSource;
            // dataSource is assigned before LoadSettings reads it, and SetControlStates comes last
            // because it reads the check boxes LoadSettings has just set.
            LoadSettings();
            SetControlStates();
        }

        ///<inheritdoc/>
        public bool Save()
        {
            // Edits a Clone rather than the object GetDataSourceSettings returns; the edited copy
            // reaches the data source only through SaveDataSourceSettings below.
            DataSourceSettings dataSourceSettings = dataSource.GetDataSourceSettings().Clone();
            // With idle locking off the timeout is stored as 0 whatever the spinner shows; for
            // example, idle checked with 15 saves 15, and unchecked saves 0.
            dataSourceSettings.AutoLockTimeOut = chkOnIdle.Active ? (int)sbLockOnIdleTimeOut.Value : 0; //Needs to be set first
            dataSourceSettings.AutoLockOnIdle = chkOnIdle.Active ? DefaultBoolean.True : DefaultBoolean.False;
            dataSourceSettings.AutoLockOnMinimize = chkOnMinimize.Active ? DefaultBoolean.True : DefaultBoolean.False;
            dataSourceSettings.AutoLockOnWindowsLock = chkOnWindowsLock.Active ? DefaultBoolean.True : DefaultBoolean.False;
            dataSourceSettings.AutoLockOnStandby = chkOnStandby.Active ? DefaultBoolean.True : DefaultBoolean.False;
            dataSourceSettings.AutoLockOnGoOffline = chkOnGoOffline.Active ? DefaultBoolean.True : DefaultBoolean.False;
            dataSourceSettings.AutoLockGoOfflineIfAvailable = chkGoOfflineIfAvailable.Active ? DefaultBoolean.True : DefaultBoolean.False;
            // Saved as True only when its box is checked, at least one of idle, minimize, standby
            // or Windows-lock is checked, and go-offline-if-available is unchecked.
            // SetControlStates uses the same test for sensitivity, so a box left checked but
            // greyed out is stored as False. Lock on go-offline is not part of the test.
            dataSourceSettings.AutoLockAutomaticallyReconnectOnActivity = chkAutomaticallyReconnectOnActivity.Active && (chkOnIdle.Active || chkOnMinimize.Active || chkOnStandby.Active || chkOnWindowsLock.Active) && !chkGoOfflineIfAvailable.Active ? DefaultBoolean.True : DefaultBoolean.False;
            dataSourceSettings.ForceApplicationPasswordWindows = chkForceApplicationPasswordWindows.Active;
            dataSourceSettings.ForceApplicationGoogleAuthentification = chkForceApplicationPasswordGoogle.Active;
            dataSourceSettings.DisableStackTrace = chkDisableStackTrace.Active;
            dataSourceSettings.DisableLocalPassword = chkDisableLocalPassword.Active;
            dataSourceSettings.DisableDataSourcePassword = chkDisableDataSourcePassword.Active;
            dataSourceSettings.DisableQuickConnect = chkDisableQuickConnect.Active;
            dataSourceSettings.AllowLocalTemplates = chkAllowLocalTemplates.Active;
            dataSourceSettings.DisableDefaultTemplatesEditing = chkDisableDefaultTemplatesEditing.Active;
            dataSourceSettings.DisableDragAndDrop = chkDisableDragAndDrop.Active;
            dataSourceSettings.AllowLocalSpecificSettings = chkAllowLocalSpecificSettings.Active;
            dataSourceSettings.ForceDefaultHtmlWelcomePage = chkUseWebOrHtmlWelcomePage.Active;
            dataSourceSettings.DisableRdmAgentAndJump = chkDisableRdmAgentAndJump.Active;
            dataSourceSettings.AllowAccessWindowsRDM = chkRDMWindows.Active;
            dataSourceSettings.AllowAccessMacRDM = chkRDMMac.Active;
            dataSourceSettings.AllowAccessAndroidRDM = chkRDMAndroid.Active;
            dataSourceSettings.AllowAccessIOSRDM = chkRDMiOS.Active;
            dataSourceSettings.AllowAccessLinuxRDM = chkRDMLinux.Active;
            // The address is kept only while forcing the welcome page is on; otherwise an empty
            // string is stored and the entry text is dropped.
            dataSourceSettings.DefaultHtmlWelcomePage = chkUseWebOrHtmlWelcomePage.Active ? txtUseWebOrHtmlWelcomePage.Text : string.Empty;
            dataSourceSettings.AllowLocalPasswordTemplates = chkAllowLocalPasswordTemplate.Active;
            DataSourceManager.SaveDataSourceSettings(dataSource, dataSourceSettings);
            // Always reports success once SaveDataSourceSettings returns.
            return true;
        }

        private void LoadSettings()
        {
            DataSourceSettings dataSourceSettings = dataSource.GetDataSourceSettings();
            chkDisableLocalPassword.Active = dataSourceSettings.DisableLocalPassword;
            chkDisableDataSourcePassword.Active = dataSourceSettings.DisableDataSourcePassword;
            chkDisableQuickConnect.Active = dataSourceSettings.DisableQuickConnect;
            chkAllowLocalTemplates.Active = dataSourceSettings.AllowLocalTemplates;
            chkDisableDragAndDrop.Active = dataSourceSettings.DisableDragAndDrop;
            chkDisableDefaultTemplatesEditing.Active = dataSourceSettings.DisableDefaultTemplatesEditing;
            chkAllowLocalSpecificSettings.Active = dataSourceSettings.AllowLocalSpecificSettings;
            chkForceApplicationPasswordWindows.Active = dataSourceSettings.ForceApplicationPasswordWindows;
            chkForceApplicationPasswordGoogle.Active = dataSourceSettings.ForceApplicationGoogleAuthentification;
            // Any DefaultBoolean value other than True leaves the box unchecked.
            chkOnMinimize.Active = dataSourceSettings.AutoLockOnMinimize == DefaultBoolean.True;
            // The timeout is loaded even when idle locking is off, so the last saved value
            // reappears when the box is checked. GTK shows a value outside the spinner's
            // adjustment range clamped to that range.
            sbLockOnIdleTimeOut.Value = dataSourceSettings.AutoLockTimeOut;
            chkOnIdle.Active = dataSourceSettings.AutoLockOnIdle == DefaultBoolean.True;
            chkOnWindowsLock.Active = dataSourceSettings.AutoLockOnWindowsLock == DefaultBoolean.True;
            chkOnStandby.Active = dataSourceSettings.AutoLockOnStandby == DefaultBoolean.True;
            chkOnGoOffline.Active = dataSourceSettings.AutoLockOnGoOffline == DefaultBoolean.True;
            chkGoOfflineIfAvailable.Active = dataSourceSettings.AutoLockGoOfflineIfAvailable == DefaultBoolean.True;
            chkAutomaticallyReconnectOnActivity.Active = dataSourceSettings.AutoLockAutomaticallyReconnectOnActivity == DefaultBoolean.True;
            chkDisableStackTrace.Active = dataSourceSettings.DisableStackTrace;
            // The address is loaded even when forcing is off, though SetControlStates then makes
            // the entry insensitive.
            txtUseWebOrHtmlWelcomePage.Text = dataSourceSettings.DefaultHtmlWelcomePage;
            chkUseWebOrHtmlWelcomePage.Active = dataSourceSettings.ForceDefaultHtmlWelcomePage;
            chkDisableRdmAgentAndJump.Active = dataSourceSettings.DisableRdmAgentAndJump;
            chkRDMWindows.Active = dataSourceSettings.AllowAccessWindowsRDM;
            chkRDMMac.Active = dataSourceSettings.AllowAccessMacRDM;
            chkRDMAndroid.Active = dataSourceSettings.AllowAccessAndroidRDM;
            chkRDMiOS.Active = dataSourceSettings.AllowAccessIOSRDM;
            chkRDMLinux.Active = dataSourceSettings.AllowAccessLinuxRDM;
            chkAllowLocalPasswordTemplate.Active = dataSourceSettings.AllowLocalPasswordTemplates;
        }

        /// <summary>
        /// Derives visibility and sensitivity only from the current check boxes and data source
        /// capabilities, and holds no state of its own, so it can be rerun at any time.
        /// </summary>
        private void SetControlStates()
        {
            chkDisableRdmAgentAndJump.Sensitive = true;
            chkDisableQuickConnect.Sensitive = true;
            // Reads the capability of ConnectionManager.DataSource rather than of the dataSource
            // field.
            chkDisableDefaultTemplatesEditing.Visible = ConnectionManager.DataSource.SupportDisablingDefaultTemplateEditing;
            // The address entry and navigate button are editable only while forcing the welcome
            // page is checked.
            txtUseWebOrHtmlWelcomePage.Sensitive = chkUseWebOrHtmlWelcomePage.Active;
            butNavigate.Sensitive = chkUseWebOrHtmlWelcomePage.Active;
            // The spinner and its unit label are hidden, not just disabled, while idle locking is
            // off.
            lblMinutes.Visible = chkOnIdle.Active;
            sbLockOnIdleTimeOut.Visible = chkOnIdle.Active;
            sbLockOnIdleTimeOut.Sensitive = chkOnIdle.Active;
            chkRDMWindows.Sensitive = !ApplicationManager.IsRemoteDesktopManager;
            chkAutomaticallyReconnectOnActivity.Sensitive = (chkOnIdle.Active || chkOnMinimize.Active || chkOnStandby.Active || chkOnWindowsLock.Active) && !chkGoOfflineIfAvailable.Active;
        }

        /// <summary>
        /// Reruns SetControlStates so dependent controls follow the boxes immediately.
        /// </summary>
        private void OnToggle(object sender, EventArgs args)
        {
            SetControlStates();
        }

        private void OnNavigate(object sender, EventArgs args)
        {
            // Opens whatever is in the entry, saved or not.
            WebBrowserService.OpenBrowser(txtUseWebOrHtmlWelcomePage.Text);
        }
    }
}
