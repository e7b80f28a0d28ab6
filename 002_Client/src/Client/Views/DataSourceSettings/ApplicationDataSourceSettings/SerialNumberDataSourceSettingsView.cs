/*
 * Shows either a data source's serial number and registration-hiding option or a
 * license-management button, depending on whether licenses are handled per data source. The
 * constructor binds the widgets, fills them from the current settings and then picks which
 * controls are visible. Save copies the entry and checkbox onto a cloned settings object and
 * stores it through DataSourceManager. OnInsert reformats the serial as the user types.
 */
using System;
using System.Linq;
using Client.Helpers;
using Client.Interfaces;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Managers;
using Gtk;
using Builder = Gtk.Builder;
using UI = Gtk.Builder.ObjectAttribute;
using Action = System.Action;

namespace Client.Views.DataSourceSettings.ApplicationDataSourceSettings
{
    public class SerialNumberDataSourceSettingsView : Frame, ISettingPage
    {
        [UI] private readonly Label lblSerialSiteGlobal = default;
        [UI] private readonly Button butManageLicenses = default;
        [UI] private readonly Entry txtSerial = default;
        [UI] private readonly CheckButton chkHideRegistration = default;

        private readonly BaseConnectionDataSource dataSource;

        public SerialNumberDataSourceSettingsView(BaseConnectionDataSource dataSource) : this(dataSource, BuilderHelper.CreateBuilder())
        {
        }

        /// <summary>
        /// Autoconnect must run first: until it does, every [UI] field is null and no handler is
        /// attached, so Translate, LoadSettings and SetControlStates would all fail.
        /// </summary>
        private SerialNumberDataSourceSettingsView(BaseConnectionDataSource dataSource, Builder builder) : base(
            builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);

            this.Translate();

            this.dataSource = dataSource;

            LoadSettings();
            SetControlStates();
        }

        /// <summary>
        /// Always returns true. The new values go onto the clone, not onto the object
        /// GetDataSourceSettings returned, and are stored through SaveDataSourceSettings.
        /// </summary>
        public bool Save()
        {
            var dataSourceSettings = dataSource.GetDataSourceSettings().Clone();

            dataSourceSettings.Serial = txtSerial.Text;
            dataSourceSettings.HideRegistration = chkHideRegistration.Active;

            DataSourceManager.SaveDataSourceSettings(dataSource, dataSourceSettings);

            return true;
        }

        private void LoadSettings()
        {
            var dataSourceSettings = dataSource.GetDataSourceSettings();

            txtSerial.Text = dataSourceSettings.Serial;
            chkHideRegistration.Active = dataSourceSettings.HideRegistration;
        }

        private void SetControlStates()
        {
            var dataSourceSettings = dataSource.GetDataSourceSettings();

            // && binds tighter than ||, so global mode means one of two cases: licenses are
            // unsupported, or a serial is set that matches no entry in Licenses. For example,
            // licenses supported with an empty serial gives false, and only the manage-licenses
            // button is shown.
            var globalMode = !dataSource.Security.IsLicensesSupported ||
                             !string.IsNullOrEmpty(dataSourceSettings.Serial) &&
                             dataSourceSettings.Licenses.All(l => l.Serial != dataSourceSettings.Serial);

            txtSerial.Visible = globalMode;
            lblSerialSiteGlobal.Visible = globalMode;
            chkHideRegistration.Visible = globalMode;
            butManageLicenses.Visible = !globalMode;

            // Enabled only when the ConnectionManager data source supports both security and
            // licenses, the client is not offline, and the current role has the CanManageLicenses
            // right.
            if (!globalMode)
                butManageLicenses.Sensitive = ConnectionManager.DataSource?.Security?.IsSupported == true &&
                                              !OfflineManager.IsOffline &&
                                              ConnectionManager.DataSource?.Security?.IsLicensesSupported == true &&
                                              SecurityRoleManager.HasAccess(SecurityRoleDataSourceRight
                                                  .CanManageLicenses);
        }

        private void OnInsert(object sender, TextInsertedArgs args)
        {
            var serial = sender as Entry;
            if (serial == null)
                return;

            // The whole text is reformatted, so the caret shift equals the change in length: if
            // formatting makes the text two characters longer, Position moves forward by two and
            // the caret stays after what was typed.
            int originalLenght = serial.Text.Length;

            serial.Text = SerialFormatter.FormatSerial(serial.Text);

            if (originalLenght != serial.Text.Length)
                args.Position += serial.Text.Length - originalLenght;
        }

        private void OnManageLicenses(object sender, EventArgs args)
        {
            ActionManager.ManageLicenses();
        }
    }
}
