/*
 * Shows and saves the startup options: window state, update mode and the check-at-startup flag.
 * Each combo box is backed by a ListStore with a label in column 0 and the enum value in column 1.
 * The rows are filled from EnumHelper.EachLocalizedValue, and the row matching the current option
 * is preselected. Save reads column 1 of the selected rows back into OptionManager.
 */
using Client.Helpers;
using Client.Interfaces;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Gtk;

namespace Client.Views.Preferences.GeneralPreferences
{
    public class ApplicationStartGeneralPreferencesView : BasePreferencesView, ISettingPage
    {
        [Builder.Object] private readonly CheckButton chkCheckUpdates;
        [Builder.Object] private readonly ComboBox cbWindowState;
        [Builder.Object] private readonly ComboBox cbUpdates;
        [Builder.Object] private readonly ListStore windowStateStore;
        [Builder.Object] private readonly ListStore updateStore;

        public ApplicationStartGeneralPreferencesView()
            : this(BuilderHelper.CreateBuilder())
        {
        }

        private ApplicationStartGeneralPreferencesView(Builder builder)
            : base(builder.GetRawOwnedObject("ApplicationStartGeneralPreferencesView"))
        {
            builder.Autoconnect(this);

            BuilderHelper.Translate(this);

            Name = "applicationStartGeneralGeneral";
            Title = UIResources.butApplicationStart;

            // The callback runs once for each value EnumHelper yields. Each call appends a
            // label/value row, and the row equal to the saved StartupFormState becomes active.
            EnumHelper.EachLocalizedValue<StartupFormState>((windowState, value) =>
                {
                    TreeIter iter = windowStateStore.AppendValues(value, windowState);

                    if (windowState == OptionManager.Options.StartupFormState)
                    {
                        cbWindowState.SetActiveIter(iter);
                    }
                }, StartupFormState.LastState
            );

            // Filled the same way as the window-state combo; the row matching CheckForUpdateType
            // is selected.
            EnumHelper.EachLocalizedValue<AutoUpdateType>((updateType, value) =>
                {
                    TreeIter iter = updateStore.AppendValues(value, updateType);

                    if (updateType == OptionManager.Options.CheckForUpdateType)
                    {
                        cbUpdates.SetActiveIter(iter);
                    }
                }, AutoUpdateType.CheckOnly, AutoUpdateType.AutomaticInstallScheduledAndCheck
            );

            chkCheckUpdates.Active = OptionManager.Options.CheckForUpdateAtStartup;
        }

        public bool Save()
        {
            // If no row is active, GetActiveIter returns false and the stored StartupFormState is
            // left as it was.
            if (cbWindowState.GetActiveIter(out TreeIter windowIter))
            {
                // Column 1 holds the enum value stored when the row was appended, so the cast back
                // to StartupFormState matches.
                OptionManager.Options.StartupFormState = (StartupFormState)windowStateStore.GetValue(windowIter, 1);
            }

            // The same rule applies: with no selection, CheckForUpdateType is not changed.
            if (cbUpdates.GetActiveIter(out TreeIter updateIter))
            {
                OptionManager.Options.CheckForUpdateType = (AutoUpdateType)updateStore.GetValue(updateIter, 1);
            }

            OptionManager.Options.CheckForUpdateAtStartup = chkCheckUpdates.Active;

            return true;
        }
    }
}
