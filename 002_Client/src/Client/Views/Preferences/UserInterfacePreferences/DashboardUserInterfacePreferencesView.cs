/*
 * Shows and saves the auto-focus-dashboard preference. The constructor reads the current value
 * from OptionManager into one check box, and Save writes it back, always returning true.
 */
using Client.Helpers;
using Client.Interfaces;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Gtk;

namespace Client.Views.Preferences.UserInterfacePreferences
{
    public class DashboardUserInterfacePreferencesView : BasePreferencesView, ISettingPage
    {
        [Builder.Object] private readonly CheckButton chkAutoFocusDashboard;

        public DashboardUserInterfacePreferencesView()
            : this(BuilderHelper.CreateBuilder())
        {
        }

        private DashboardUserInterfacePreferencesView(Builder builder)
            : base(builder.GetRawOwnedObject("DashboardUserInterfacePreferencesView"))
        {
            builder.Autoconnect(this);

            BuilderHelper.Translate(this);

            // Name is the key PagedPreferencesView uses when it adds the page to its stack.
            Name = "dashboard";
            Title = UIResources.butDashboard;

            chkAutoFocusDashboard.Active = OptionManager.Options.AutoFocusDashboard;
        }

        /// <summary>
        /// Save has no validation, so it always returns true.
        /// </summary>
        public bool Save()
        {
            OptionManager.Options.AutoFocusDashboard = chkAutoFocusDashboard.Active;
            return true;
        }
    }
}
