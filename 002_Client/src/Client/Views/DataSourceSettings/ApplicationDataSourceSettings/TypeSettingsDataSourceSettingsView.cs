/*
 * Edits a data source's session-related flags and the delay for automatically closing sessions.
 * The constructor loads the checkboxes and the spin button from the current settings and then sets
 * the spin button's sensitivity. Toggling the close checkbox repeats that step through
 * OnAutomaticallyClose. Save copies each control onto a cloned settings object and stores it.
 */
using System;
using Client.Helpers;
using Client.Interfaces;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Managers;
using Gtk;
using Builder = Gtk.Builder;
using UI = Gtk.Builder.ObjectAttribute;
using Action = System.Action;

namespace Client.Views.DataSourceSettings.ApplicationDataSourceSettings
{
    public class TypeSettingsDataSourceSettingsView : Frame, ISettingPage
    {
        [UI] private readonly SpinButton sbAutomaticallyClose = default;
        [UI] private readonly CheckButton chkEnableConnectionAfterExpiration = default;
        [UI] private readonly CheckButton chkLoadCredentialsInSessions = default;
        [UI] private readonly CheckButton chkLoadSessionToolInSessions = default;
        [UI] private readonly CheckButton chkAutomaticallyClose = default;
        [UI] private readonly CheckButton chkEnableSynchronizationByNonAdministrators = default;

        private readonly BaseConnectionDataSource dataSource;

        public TypeSettingsDataSourceSettingsView(BaseConnectionDataSource dataSource) : this(dataSource,
            BuilderHelper.CreateBuilder())
        {
        }

        private TypeSettingsDataSourceSettingsView(BaseConnectionDataSource dataSource, Builder builder) : base(
            builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);

            this.Translate();

            this.dataSource = dataSource;

            LoadSettings();
            SetControlStates();
        }

        public bool Save()
        {
            var dataSourceSettings = dataSource.GetDataSourceSettings().Clone();

            dataSourceSettings.EnableConnectionAfterExpiration = chkEnableConnectionAfterExpiration.Active;
            dataSourceSettings.LoadCredentialsInSessions = chkLoadCredentialsInSessions.Active;
            dataSourceSettings.LoadSessionToolInSessions = chkLoadSessionToolInSessions.Active;
            dataSourceSettings.IsAutomaticCloseSessionAfter = chkAutomaticallyClose.Active;
            dataSourceSettings.EnableSynchronizationByNonAdministrators =
                chkEnableSynchronizationByNonAdministrators.Active;

            // When automatic closing is off, the stored delay is reset to 30 instead of taking the
            // spin button's value, so turning the option off and saving discards any custom delay.
            dataSourceSettings.AutomaticallyCloseSessionAfter =
                chkAutomaticallyClose.Active ? sbAutomaticallyClose.ValueAsInt : 30;

            DataSourceManager.SaveDataSourceSettings(dataSource, dataSourceSettings);

            return true;
        }

        private void LoadSettings()
        {
            var dataSourceSettings = dataSource.GetDataSourceSettings();

            chkEnableConnectionAfterExpiration.Active = dataSourceSettings.EnableConnectionAfterExpiration;
            chkLoadCredentialsInSessions.Active = dataSourceSettings.LoadCredentialsInSessions;
            chkLoadSessionToolInSessions.Active = dataSourceSettings.LoadSessionToolInSessions;
            chkAutomaticallyClose.Active = dataSourceSettings.IsAutomaticCloseSessionAfter;
            chkEnableSynchronizationByNonAdministrators.Active =
                dataSourceSettings.EnableSynchronizationByNonAdministrators;

            // When automatic close is off, the stored delay is not copied in, so the spin button
            // keeps the value the builder gave it.
            if (dataSourceSettings.IsAutomaticCloseSessionAfter)
                sbAutomaticallyClose.Value = dataSourceSettings.AutomaticallyCloseSessionAfter;

            // Once credential loading is enabled, its checkbox is hidden, so this page can switch
            // the option on but does not offer it for switching off. Save still writes the hidden
            // checkbox's Active, which stays true.
            chkLoadCredentialsInSessions.Visible = !dataSourceSettings.LoadCredentialsInSessions;
        }

        private void SetControlStates()
        {
            // Runs after LoadSettings in the constructor, so the spin button starts out matching
            // the loaded checkbox state.
            sbAutomaticallyClose.Sensitive = chkAutomaticallyClose.Active;
        }

        private void OnAutomaticallyClose(object sender, EventArgs args)
        {
            SetControlStates();
        }
    }
}
