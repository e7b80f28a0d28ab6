/*
 * Edits the minimum and maximum allowed client versions, optional messages, installer paths and
 * auto-update switch for three platforms, whose captions are built for Windows, Mac and Linux. The
 * three groups of controls mirror each other and are handled side by side in LoadSettings,
 * SetControlStates and Save. The constructor binds the widgets, sets the captions, loads the
 * settings and decides which entries are editable; OnToggle repeats that last step. Save validates
 * every version entry first and stores the settings only if all of them parse.
 */
using System;
using Client.Helpers;
using Client.Interfaces;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Kernel;
using Gtk;
using Builder = Gtk.Builder;
using UI = Gtk.Builder.ObjectAttribute;
using Action = System.Action;

namespace Client.Views.DataSourceSettings.ApplicationDataSourceSettings
{
    public class VersionManagementDataSourceSettingsView : Notebook, ISettingPage
    {
        /// <summary>
        /// Captions of the three platform sections, filled in the constructor.
        /// </summary>
        [UI] private readonly Label lblWindows = default;
        [UI] private readonly Label lblMac = default;
        [UI] private readonly Label lblLinux = default;

        /// <summary>
        /// Check flags for the group without a platform suffix; the Mac and Linux groups below
        /// repeat the same five checkboxes.
        /// </summary>
        [UI] private readonly CheckButton chkCheckMinimalVersion = default;
        [UI] private readonly CheckButton chkCheckMaximalVersion = default;
        [UI] private readonly CheckButton chkMinimalMessage = default;
        [UI] private readonly CheckButton chkMaximalMessage = default;
        [UI] private readonly CheckButton chkDisableAutoUpdate = default;

        [UI] private readonly CheckButton chkCheckMinimalVersionMac = default;
        [UI] private readonly CheckButton chkCheckMaximalVersionMac = default;
        [UI] private readonly CheckButton chkMinimalMacMessage = default;
        [UI] private readonly CheckButton chkMaximalMacMessage = default;
        [UI] private readonly CheckButton chkDisableAutoUpdateMac = default;

        [UI] private readonly CheckButton chkCheckMinimalVersionLinux = default;
        [UI] private readonly CheckButton chkCheckMaximalVersionLinux = default;
        [UI] private readonly CheckButton chkMinimalLinuxMessage = default;
        [UI] private readonly CheckButton chkMaximalLinuxMessage = default;
        [UI] private readonly CheckButton chkDisableAutoUpdateLinux = default;

        [UI] private readonly Entry txtMinimalMessage = default;
        [UI] private readonly Entry txtMaximalMessage = default;
        [UI] private readonly Entry txtInstallerPath = default;
        [UI] private readonly Entry txtMinimalVersion = default;
        [UI] private readonly Entry txtMaximalVersion = default;

        [UI] private readonly Entry txtMinimalMacMessage = default;
        [UI] private readonly Entry txtMaximalMacMessage = default;

        [UI] private readonly Entry txtInstallerPathMac = default;
        [UI] private readonly Entry txtMinimalVersionMac = default;
        [UI] private readonly Entry txtMaximalVersionMac = default;

        [UI] private readonly Entry txtMinimalLinuxMessage = default;
        [UI] private readonly Entry txtMaximalLinuxMessage = default;

        [UI] private readonly Entry txtInstallerPathLinux = default;
        [UI] private readonly Entry txtMinimalVersionLinux = default;
        [UI] private readonly Entry txtMaximalVersionLinux = default;

        /// <summary>
        /// Only the Linux group has buttons that fill in the running version.
        /// </summary>
        [UI] private readonly Button butMinimalCurrentLinux = default;
        [UI] private readonly Button butMaximalCurrentLinux = default;

        private readonly BaseConnectionDataSource dataSource;

        public VersionManagementDataSourceSettingsView(BaseConnectionDataSource dataSource) : this(dataSource,
            BuilderHelper.CreateBuilder())
        {
        }

        /// <summary>
        /// Autoconnect fills the [UI] fields and attaches the handlers, so it must come before
        /// every other step, since all of them touch those fields.
        /// </summary>
        private VersionManagementDataSourceSettingsView(BaseConnectionDataSource dataSource, Builder builder) : base(
            builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);

            this.Translate();

            this.dataSource = dataSource;

            // Each platform caption is two resource strings joined by a hyphen with a space on
            // each side.
            lblWindows.Text = UIResources.lblRDMWindows + " - " + UIResources.lblRemoteDesktopManager;
            lblMac.Text = UIResources.lblRDMMac + " - " + UIResources.lblRemoteDesktopManager;
            lblLinux.Text = UIResources.lblRDMLinux + " - " + UIResources.lblRemoteDesktopManager;

            LoadSettings();
            SetControlStates();
        }

        /// <summary>
        /// Returns false without saving when no settings object is available or when
        /// ValidateControls rejects a version; in the second case the user has already seen an
        /// error message.
        /// </summary>
        public bool Save()
        {
            var dataSourceSettings = dataSource.GetDataSourceSettings().Clone();

            if (dataSourceSettings == null)
                return false;

            // Validation runs before any field of the clone is set, so a failed save leaves
            // nothing half-written.
            if (!ValidateControls())
                return false;

            dataSourceSettings.CheckMinimalVersion = chkCheckMinimalVersion.Active;
            dataSourceSettings.CheckMaximalVersion = chkCheckMaximalVersion.Active;
            // An unchecked message box stores an empty string instead of the entry text, and
            // LoadSettings reads an empty message back as unchecked, so the two stay in step. The
            // version check flags, by contrast, do not decide whether the version text is saved.
            dataSourceSettings.MinimalVersionMessage =
                chkMinimalMessage.Active ? txtMinimalMessage.Text : string.Empty;
            dataSourceSettings.MaximalVersionMessage =
                chkMaximalMessage.Active ? txtMaximalMessage.Text : string.Empty;
            dataSourceSettings.DisableAutoUpdate = chkDisableAutoUpdate.Active;
            dataSourceSettings.RDMInstallerPath = txtInstallerPath.Text;
            dataSourceSettings.RDMMinimalVersion = txtMinimalVersion.Text;
            dataSourceSettings.RDMMaximalVersion = txtMaximalVersion.Text;

            dataSourceSettings.CheckMinimalVersionMac = chkCheckMinimalVersionMac.Active;
            dataSourceSettings.CheckMaximalVersionMac = chkCheckMaximalVersionMac.Active;
            dataSourceSettings.MinimalMacVersionMessage =
                chkMinimalMacMessage.Active ? txtMinimalMacMessage.Text : string.Empty;
            dataSourceSettings.MaximalMacVersionMessage =
                chkMaximalMacMessage.Active ? txtMaximalMacMessage.Text : string.Empty;
            dataSourceSettings.DisableAutoUpdateMac = chkDisableAutoUpdateMac.Active;
            dataSourceSettings.RDMInstallerPathMac = txtInstallerPathMac.Text;
            dataSourceSettings.RDMMinimalVersionMac = txtMinimalVersionMac.Text;
            dataSourceSettings.RDMMaximalVersionMac = txtMaximalVersionMac.Text;

            dataSourceSettings.CheckMinimalVersionLinux = chkCheckMinimalVersionLinux.Active;
            dataSourceSettings.CheckMaximalVersionLinux = chkCheckMaximalVersionLinux.Active;
            dataSourceSettings.MinimalLinuxVersionMessage =
                chkMinimalLinuxMessage.Active ? txtMinimalLinuxMessage.Text : string.Empty;
            dataSourceSettings.MaximalLinuxVersionMessage =
                chkMaximalLinuxMessage.Active ? txtMaximalLinuxMessage.Text : string.Empty;
            dataSourceSettings.DisableAutoUpdateLinux = chkDisableAutoUpdateLinux.Active;
            dataSourceSettings.RDMInstallerPathLinux = txtInstallerPathLinux.Text;
            dataSourceSettings.RDMMinimalVersionLinux = txtMinimalVersionLinux.Text;
            dataSourceSettings.RDMMaximalVersionLinux = txtMaximalVersionLinux.Text;

            DataSourceManager.SaveDataSourceSettings(dataSource, dataSourceSettings);

            return true;
        }

        /// <summary>
        /// Loads all three groups without any validation; version text is copied as stored even
        /// when its check flag is off.
        /// </summary>
        private void LoadSettings()
        {
            var dataSourceSettings = dataSource.GetDataSourceSettings();

            chkCheckMinimalVersion.Active = dataSourceSettings.CheckMinimalVersion;
            chkCheckMaximalVersion.Active = dataSourceSettings.CheckMaximalVersion;
            // The message checkboxes have no stored flag of their own and are derived from whether
            // a message exists: a null or empty MinimalVersionMessage leaves chkMinimalMessage
            // unchecked.
            chkMinimalMessage.Active = !string.IsNullOrEmpty(dataSourceSettings.MinimalVersionMessage);
            chkMaximalMessage.Active = !string.IsNullOrEmpty(dataSourceSettings.MaximalVersionMessage);
            txtMinimalMessage.Text = dataSourceSettings.MinimalVersionMessage;
            txtMaximalMessage.Text = dataSourceSettings.MaximalVersionMessage;

            txtInstallerPath.Text = dataSourceSettings.RDMInstallerPath;
            txtMinimalVersion.Text = dataSourceSettings.RDMMinimalVersion;
            txtMaximalVersion.Text = dataSourceSettings.RDMMaximalVersion;
            chkDisableAutoUpdate.Active = dataSourceSettings.DisableAutoUpdate;

            chkCheckMinimalVersionMac.Active = dataSourceSettings.CheckMinimalVersionMac;
            chkCheckMaximalVersionMac.Active = dataSourceSettings.CheckMaximalVersionMac;
            chkMinimalMacMessage.Active = !string.IsNullOrEmpty(dataSourceSettings.MinimalMacVersionMessage);
            chkMaximalMacMessage.Active = !string.IsNullOrEmpty(dataSourceSettings.MaximalMacVersionMessage);
            txtMinimalMacMessage.Text = dataSourceSettings.MinimalMacVersionMessage;
            txtMaximalMacMessage.Text = dataSourceSettings.MaximalMacVersionMessage;

            txtInstallerPathMac.Text = dataSourceSettings.RDMInstallerPathMac;
            txtMinimalVersionMac.Text = dataSourceSettings.RDMMinimalVersionMac;
            txtMaximalVersionMac.Text = dataSourceSettings.RDMMaximalVersionMac;
            chkDisableAutoUpdateMac.Active = dataSourceSettings.DisableAutoUpdateMac;

            chkCheckMinimalVersionLinux.Active = dataSourceSettings.CheckMinimalVersionLinux;
            chkCheckMaximalVersionLinux.Active = dataSourceSettings.CheckMaximalVersionLinux;
            chkMinimalLinuxMessage.Active = !string.IsNullOrEmpty(dataSourceSettings.MinimalLinuxVersionMessage);
            chkMaximalLinuxMessage.Active = !string.IsNullOrEmpty(dataSourceSettings.MaximalLinuxVersionMessage);
            txtMinimalLinuxMessage.Text = dataSourceSettings.MinimalLinuxVersionMessage;
            txtMaximalLinuxMessage.Text = dataSourceSettings.MaximalLinuxVersionMessage;

            txtInstallerPathLinux.Text = dataSourceSettings.RDMInstallerPathLinux;
            txtMinimalVersionLinux.Text = dataSourceSettings.RDMMinimalVersionLinux;
            txtMaximalVersionLinux.Text = dataSourceSettings.RDMMaximalVersionLinux;
            chkDisableAutoUpdateLinux.Active = dataSourceSettings.DisableAutoUpdateLinux;
        }

        /// <summary>
        /// Only changes what is editable or visible, never stored values. Each entry is editable
        /// only while its checkbox is active, and the two Linux current-version buttons follow the
        /// Linux check flags.
        /// </summary>
        private void SetControlStates()
        {
            // The chained assignment gives both Linux buttons the same visibility, taken from an
            // ApplicationManager flag.
            butMaximalCurrentLinux.Visible = butMinimalCurrentLinux.Visible = ApplicationManager.IsRemoteDesktopManager;
            butMinimalCurrentLinux.Sensitive = chkCheckMinimalVersionLinux.Active;
            butMaximalCurrentLinux.Sensitive = chkCheckMaximalVersionLinux.Active;

            txtMinimalVersion.Sensitive = chkCheckMinimalVersion.Active;
            txtMaximalVersion.Sensitive = chkCheckMaximalVersion.Active;
            txtMinimalMessage.Sensitive = chkMinimalMessage.Active;
            txtMaximalMessage.Sensitive = chkMaximalMessage.Active;

            txtMaximalMacMessage.Sensitive = chkMaximalMacMessage.Active;
            txtMinimalMacMessage.Sensitive = chkMinimalMacMessage.Active;

            txtMinimalVersionMac.Sensitive = chkCheckMinimalVersionMac.Active;
            txtMaximalVersionMac.Sensitive = chkCheckMaximalVersionMac.Active;

            txtMaximalLinuxMessage.Sensitive = chkMaximalLinuxMessage.Active;
            txtMinimalLinuxMessage.Sensitive = chkMinimalLinuxMessage.Active;

            txtMinimalVersionLinux.Sensitive = chkCheckMinimalVersionLinux.Active;
            txtMaximalVersionLinux.Sensitive = chkCheckMaximalVersionLinux.Active;
        }

        /// <summary>
        /// All six version entries are checked, including those whose check flag is off, because
        /// Save stores their text either way. The &amp;&amp; chain stops at the first failure, and
        /// only one error message is shown however many entries are bad.
        /// </summary>
        private bool ValidateControls()
        {
            var valid = ValidateVersion(txtMinimalVersion.Text) && ValidateVersion(txtMaximalVersion.Text)
                                                                && ValidateVersion(txtMinimalVersionMac.Text) &&
                                                                ValidateVersion(txtMaximalVersionMac.Text)
                                                                && ValidateVersion(txtMinimalVersionLinux.Text) &&
                                                                ValidateVersion(txtMaximalVersionLinux.Text);

            if (!valid)
                UIManager.ShowErrorMessage(MsgResources.PleaseEnterAValidVersion);

            return valid;
        }

        private bool ValidateVersion(string versionString)
        {
            try
            {
                if (!string.IsNullOrEmpty(versionString))
                {
                    var version = new Version(versionString);

                    return version.Major >= 0;
                }
            }
            catch
            {
                // Any exception from the Version constructor ends up here, for example a format
                // error or an overflow from a component such as "99999999999".
                return false;
            }

            // Reached only for null or empty text.
            return true;
        }

        /// <summary>
        /// Both Linux buttons share this handler, and sender decides which entry receives the
        /// running assembly version from Kernel.SystemService. That text is then saved like typed
        /// text and still goes through ValidateVersion.
        /// </summary>
        private void OnCurrent(object sender, EventArgs args)
        {
            if (sender == butMinimalCurrentLinux)
                txtMinimalVersionLinux.Text = Kernel.SystemService.AssemblyVersion;

            if (sender == butMaximalCurrentLinux)
                txtMaximalVersionLinux.Text = Kernel.SystemService.AssemblyVersion;
        }

        /// <summary>
        /// Re-applies every sensitivity rule at once, not only the one for the control that was
        /// toggled.
        /// </summary>
        private void OnToggle(object sender, EventArgs args)
        {
            SetControlStates();
        }
    }
}
