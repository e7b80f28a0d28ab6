/*
 * Shows the advanced preferences page. The constructor loads the layout, binds the widgets and
 * copies the auto-close-on-disconnect flag and the local log type from OptionManager.Options into
 * them. Save writes those two values back.
 */
#pragma warning disable 0169, 0649
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Client.Helpers;
using Gtk;

namespace Client.Views.Preferences.AdvancedPreferences
{
    public class AdvancedPreferencesView : Client.Views.Preferences.BasePreferencesView, Client.Interfaces.ISettingPage
    {
        [Gtk.Builder.ObjectAttribute]
		#pragma warning disable 0169, 0649
        readonly Gtk.ComboBox cbLogTypes;
        [Gtk.Builder.ObjectAttribute]
		#pragma warning disable 0169, 0649
        readonly Gtk.CheckButton chkAutoCloseTabOnDisconnect;
        [Gtk.Builder.ObjectAttribute]
		#pragma warning disable 0169, 0649
        readonly Gtk.CheckButton chkUseSecretServerLegacyInterface;
        [Gtk.Builder.ObjectAttribute]
		#pragma warning disable 0169, 0649
        readonly Gtk.CheckButton chkDisableLogoffConfirmationMessage;

        public AdvancedPreferencesView() : this(BuilderHelper.CreateBuilder("/opt/daldevel/daldevel/Linux/RemoteDesktopManager/Core/Client/Views/Preferences/AdvancedPreferences/AdvancedPreferencesView.cs"))
        {
        }

        private AdvancedPreferencesView(Gtk.Builder builder) : base(builder.GetRawOwnedObject("AdvancedPreferencesView"))
        {
            // Fills the fields marked Gtk.Builder.Object from the builder by name; it has to run
            // before any of them is used below, or they would still be null.
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            this.Name = "advancedPreferences";
            this.Title = UIResources.lblAdvanced;

            this.chkAutoCloseTabOnDisconnect.Active = OptionManager.Options.AutoCloseTabOnDisconnect;

            // Fills the combo from the LocalLogRecordType values; the predicate picks the entry
            // equal to the stored option.
            this.cbLogTypes.PopulateLocalized<LocalLogRecordType>(value => value == OptionManager.Options.LocalLogRecord);
        }

        public bool Save()
        {
            OptionManager.Options.AutoCloseTabOnDisconnect = this.chkAutoCloseTabOnDisconnect.Active;


            // With no active entry the stored log type is left as it was; the enum value is read
            // from column 1.
            if (this.cbLogTypes.GetActiveIter(out TreeIter iter))
                OptionManager.Options.LocalLogRecord = (LocalLogRecordType)this.cbLogTypes.Model.GetValue(iter, 1);


            // Nothing here is validated, so this page always reports success.
            return true;
        }
    }
}
