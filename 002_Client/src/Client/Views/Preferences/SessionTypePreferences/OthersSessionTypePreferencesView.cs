/*
 * Shows the page for other session types, which holds one setting: the default VNC
 * display-selection mode. The constructor puts each localized mode into screenDisplayStore, with
 * the lambda's second argument in column 0 and the enum value in column 1, and selects the row
 * that matches OptionManager.Options. Save copies the enum from the selected row back.
 */
#pragma warning disable 0169, 0649
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Client.Helpers;
using Gtk;

namespace Client.Views.Preferences.SessionTypePreferences
{
    public class OthersSessionTypePreferencesView : Client.Views.Preferences.BasePreferencesView, Client.Interfaces.ISettingPage
    {
        [Gtk.Builder.ObjectAttribute]
		#pragma warning disable 0169, 0649
        readonly ComboBox cbScreenDisplay;
        [Gtk.Builder.ObjectAttribute]
		#pragma warning disable 0169, 0649
        readonly ListStore screenDisplayStore;

        public OthersSessionTypePreferencesView() : this(BuilderHelper.CreateBuilder("/opt/daldevel/daldevel/Linux/RemoteDesktopManager/Core/Client/Views/Preferences/SessionTypePreferences/OthersSessionTypePreferencesView.cs"))
        {
        }

        private OthersSessionTypePreferencesView(Gtk.Builder builder) : base(builder.GetRawOwnedObject("OthersSessionTypePreferencesView"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            this.Name = "others";
            this.Title = UIResources.butOthers;
            
            EnumHelper.EachLocalizedValue<VNCSelectDisplayMode>((screenDisplayMode, value) =>
            {
                // AppendValues returns the new row's iter, which is kept so the matching row can
                // be made active at once.
                var iter = this.screenDisplayStore.AppendValues(value, screenDisplayMode);

                // If no appended value equals the stored mode, no row is active and Save leaves
                // the option unchanged.
                if (screenDisplayMode == OptionManager.Options.DefaultVNCSelectDisplayMode)
                    this.cbScreenDisplay.SetActiveIter(iter);
                    
            }, VNCSelectDisplayMode.FullDistort, VNCSelectDisplayMode.None);
        }

        public bool Save()
        {
            if (this.cbScreenDisplay.GetActiveIter(out TreeIter iter))
                OptionManager.Options.DefaultVNCSelectDisplayMode = (VNCSelectDisplayMode)this.screenDisplayStore.GetValue(iter, 1);

            return true;
        }
    }
}
